// Stand-in for the VALDAFEN AGSM device, which can't be had here: not the device's firmware,
// only a plain host that lets DevConfig's Device run. It listens on 127.0.0.1 at the given port,
// holds the device's objects (id -> string) loaded from AgsmDevice.json beside it, and answers
// one JSON object a line: {"cmd": get|set|clear|action|request|reload, "id", "value", "text"}
// -> {"value": ...} or {"error": ...}. Objects 0 (type) and 1 (serial) are read-only;
// actions and reloads are noted in the log object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AgsmDevice
{
    public class DeviceHost
    {
        readonly TcpListener _listener;
        readonly Dictionary<int, string> _objects;
        readonly int _logObject;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <param name="port">0: any free port</param>
        public DeviceHost(int port, string objectsFile)
        {
            var file = JObject.Parse(File.ReadAllText(objectsFile));
            _objects = file["objects"].ToObject<Dictionary<int, string>>();
            _logObject = (int)file["logObject"];

            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop() => _listener.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop()
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null) writer.WriteLine(Answer(JObject.Parse(line)).ToString(Formatting.None));
                }
                catch (IOException)
                {
                    // the program disconnected
                }
            }
        }

        JObject Answer(JObject request)
        {
            lock (_objects)
            {
                string command = (string)request["cmd"];
                int id = (int?)request["id"] ?? -1;

                switch (command)
                {
                    case "reload":
                        Note("reload");
                        return Value("ok");
                    case "action":
                        Note("action " + id);
                        return Value("ok");
                    case "request":
                        return Value("USSD " + request["text"] + ": accepted");
                }

                if (!_objects.ContainsKey(id)) return new JObject { ["error"] = "unknown object " + id };

                switch (command)
                {
                    case "get":
                        return Value(_objects[id]);
                    case "set" when id <= 1:
                        return new JObject { ["error"] = "object " + id + " is read-only" };
                    case "set":
                        _objects[id] = (string)request["value"];
                        return Value("ok");
                    case "clear":
                        _objects[id] = "";
                        return Value("ok");
                    default:
                        return new JObject { ["error"] = "unknown command " + command };
                }
            }
        }

        void Note(string text)
        {
            _objects[_logObject] += DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + text + Environment.NewLine;
        }

        static JObject Value(string value) => new JObject { ["value"] = value };

        static void Main(string[] args)
        {
            var host = new DeviceHost(int.Parse(args[0]), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgsmDevice.json"));
            Console.WriteLine("AGSM stand-in listens on 127.0.0.1:" + host.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
