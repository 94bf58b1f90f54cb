/*
 * Wraps one device, either reached over TCP with one JSON object per line each way, or opened from
 * a file with its type and serial given up front. Controls are registered as IParam objects and
 * grouped into named sets of object ids. Reads fill a value dictionary keyed by object id. Writes
 * send either the controls' own values or values queued with SetParam. Every exchange goes through
 * Request under _sync, and the batch methods run inside Busy, which holds the same lock, so no
 * other thread's request can cut into a batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALDAFEN.Primitives.model;

namespace DataClasses
{
    /// <summary>
    ///     Прибор: подключённый по TCP ("host:port") или открытый из файла ("[File]").
    ///     Обмен: по одному JSON-объекту в строке, запрос {"cmd", "id", ...} -> ответ {"value"} или {"error"}
    /// </summary>
    public class Device
    {
        readonly string _connectionString;
        readonly TcpClient _client;
        readonly StreamReader _reader;
        readonly StreamWriter _writer;
        /// <summary>
        /// Guards the stream exchange and _valueDictionary. Busy and Request both take it, which
        /// works because C# locks are reentrant on the same thread.
        /// </summary>
        readonly object _sync = new object();

        string _deviceType;
        string _serialNo;

        /// <summary>
        /// Not readonly, because SetParamList replaces the whole list.
        /// </summary>
        List<IParam> _paramList = new List<IParam>();
        /// <summary>
        /// Maps a set name to object ids kept as strings, which are matched against
        /// GetObjectId().ToString().
        /// </summary>
        readonly Dictionary<string, List<string>> _paramSets = new Dictionary<string, List<string>>();
        readonly Dictionary<int, string> _valueDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Pending writes by object id, guarded by their own lock; a later SetParam for the same id
        /// replaces the earlier value.
        /// </summary>
        readonly Dictionary<string, string> _setParams = new Dictionary<string, string>();

        /// <summary>
        ///     Идёт чтение или запись
        /// </summary>
        public bool IsBusy { get; private set; }

        public Device(string connectionString)
        {
            _connectionString = connectionString;
            string[] address = connectionString.Split(':');
            _client = new TcpClient(address[0], int.Parse(address[1]));
            _reader = new StreamReader(_client.GetStream());
            // AutoFlush sends each request line before Request blocks on ReadLine for the answer;
            // without it the line could stay buffered while both sides wait.
            _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
        }

        public Device(string deviceType, string serial)
        {
            // No client, reader or writer is created here; type and serial are set so the lazy
            // getters need not ask a device.
            _connectionString = "[File]";
            _deviceType = deviceType;
            _serialNo = serial;
        }

        public string GetConnectionString() => _connectionString;

        /// <summary>
        /// The first call asks for object 0 and caches the answer; a null answer is not cached, so
        /// the next call asks again (SerialNo does the same with object 1).
        /// </summary>
        public string GetDeviceType() => _deviceType ?? (_deviceType = Get("0"));

        public string SerialNo() => _serialNo ?? (_serialNo = Get("1"));

        public void Disconnect()
        {
            // Null-conditional because devices opened from a file have no client.
            _client?.Close();
        }

        #region Params

        public void SetParamList(List<IParam> paramList) => _paramList = paramList;

        public List<IParam> GetParamList() => _paramList;

        public void AddParam(IParam param) => _paramList.Add(param);

        public void AddParamSet(string name, List<string> objectIds) => _paramSets[name] = objectIds;

        public void ParamSetClear() => _paramSets.Clear();

        /// <summary>
        /// Filters at call time, so params added after the set was defined still count. Order
        /// follows _paramList, and an unknown set name throws from the dictionary indexer.
        /// </summary>
        IEnumerable<IParam> ParamSet(string name) => _paramList.Where(param => _paramSets[name].Contains(param.GetObjectId().ToString()));

        /// <summary>
        ///     2: текстовые поля блока с неверными данными (errorParams); 1: пустое текстовое поле; 0: всё верно
        /// </summary>
        public int CheckParamSet(string name, out List<IParam> errorParams)
        {
            // Only text boxes are checked; toggles and other params in the set are ignored.
            List<UTextBoxModel> textBoxes = ParamSet(name).OfType<UTextBoxModel>().ToList();

            errorParams = textBoxes.Where(textBox => textBox.IsDataCorrect == 2).ToList<IParam>();
            // Wrong data outranks empty: a set with one box marked 2 and another empty returns 2.
            // When 1 or 0 is returned, errorParams is an empty list.
            if (errorParams.Count > 0) return 2;

            return textBoxes.Any(textBox => string.IsNullOrEmpty(textBox.Value)) ? 1 : 0;
        }

        public Dictionary<int, string> ValueDictionary()
        {
            // Returns a copy taken under the lock, so the caller's dictionary is not changed by a
            // later Read.
            lock (_sync) return new Dictionary<int, string>(_valueDictionary);
        }

        #endregion

        #region Read, write

        public void ReadParamSet(string name) => Read(_paramSets[name]);

        /// <summary>
        /// Distinct, so an object shown by several controls is read only once.
        /// </summary>
        public void ReadAllParam() => Read(_paramList.Select(param => param.GetObjectId().ToString()).Distinct().ToList());

        void Read(List<string> objectIds) => Busy(() =>
        {
            // Cleared first, so after ReadParamSet only that set's values remain.
            _valueDictionary.Clear();
            foreach (string id in objectIds)
            {
                string value = Get(id);
                // Objects the device rejects come back as null and are left out; ids must be
                // numeric strings or int.Parse throws.
                if (value != null) _valueDictionary[int.Parse(id)] = value;
            }
        });

        public void WriteParamSet(string name) => Busy(() =>
        {
            // Sends each param's raw stored value; replies are not checked, so a rejected write
            // does not throw.
            foreach (IParam param in ParamSet(name).ToList()) Set(param.GetObjectId().ToString(), param.GetValue());
        });

        /// <summary>
        ///     Запомнить значение для WriteAllParam
        /// </summary>
        public void SetParam(string id, string value)
        {
            lock (_setParams) _setParams[id] = value;
        }

        public void WriteAllParam() => Busy(() =>
        {
            lock (_setParams)
            {
                foreach (var param in _setParams) Set(param.Key, param.Value);
                // Cleared only after every Set returns, so if one throws, all queued values stay
                // queued, including those already sent.
                _setParams.Clear();
            }
        });

        void Busy(Action action)
        {
            lock (_sync)
            {
                // IsBusy is raised inside the lock and reset in finally, so it falls back even
                // when the action throws.
                IsBusy = true;
                try
                {
                    action();
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        ///     Перезапуск прибора с записанными настройками
        /// </summary>
        public void Reload() => Request(new JObject { ["cmd"] = "reload" });

        /// <summary>
        /// The id goes as a JSON string here, while SetRequest sends its id as a number.
        /// </summary>
        public void Action(string id) => Request(new JObject { ["cmd"] = "action", ["id"] = id });

        public void ClearTarget(string id) => Request(new JObject { ["cmd"] = "clear", ["id"] = id });

        /// <summary>
        ///     USSD-запрос, возвращает ответ прибора
        /// </summary>
        public string SetRequest(int id, string text) => Request(new JObject { ["cmd"] = "request", ["id"] = id, ["text"] = text });

        string Get(string id) => Request(new JObject { ["cmd"] = "get", ["id"] = id });

        void Set(string id, string value) => Request(new JObject { ["cmd"] = "set", ["id"] = id, ["value"] = value });

        string Request(JObject request)
        {
            lock (_sync)
            {
                string line = request.ToString(Formatting.None);
                // _serialNo is passed as it stands, so requests made before SerialNo has cached it
                // pass null.
                Logger.Log("-> " + line, _serialNo);
                _writer.WriteLine(line);

                string answer = _reader.ReadLine();
                Logger.Log("<- " + answer, _serialNo);
                // A reply carrying only "error" has no "value" key, so the cast yields null; Read
                // relies on this to skip rejected objects.
                return (string)JObject.Parse(answer)["value"];
            }
        }

        #endregion
    }
}
