/*
 * Exercises Device end to end against an in-process DeviceHost that loads AgsmDevice.json from the
 * test output folder and listens on a free loopback port. xUnit builds a new instance per test, so
 * each test gets its own host, device and three params, and Dispose tears them down. Expected
 * values such as "AGSM", "100001", "+79001234567" and "01" come from that file. With
 * parallelization off, tests touching the static DeviceContainer and the log files run one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AgsmDevice;
using DataClasses;
using VALDAFEN.Primitives.model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataClasses.Tests
{
    public class DeviceTests : IDisposable
    {
        readonly DeviceHost _host;
        readonly Device _device;
        readonly UTextBoxModel _phone = new UTextBoxModel { ObjectId = 10 };
        readonly UToggleSwitchModel _sms = new UToggleSwitchModel { ObjectId = 11 };

        public DeviceTests()
        {
            Directory.CreateDirectory(AppConstanst.LogFilePath);
            // Port 0 lets the system pick a free port; _host.Port reads the bound port for the
            // connection string.
            _host = new DeviceHost(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgsmDevice.json"));
            _device = new Device("127.0.0.1:" + _host.Port);

            // как MainWindow.ActionWithChild: параметры и блок "Settings" из них
            _device.AddParam(_phone);
            _device.AddParam(_sms);
            // Object 20 is registered but kept out of "Settings", so it shows what ReadParamSet
            // leaves out.
            _device.AddParam(new ULabelModel { ObjectId = 20 });
            _device.AddParamSet("Settings", new List<string> { "10", "11" });
        }

        public void Dispose()
        {
            // The client closes first; Stop then makes AcceptTcpClient throw, which ends the
            // host's accept loop.
            _device.Disconnect();
            _host.Stop();
        }

        [Fact]
        public void Connect_ReadsTypeAndSerial()
        {
            Assert.Equal("AGSM", _device.GetDeviceType());
            Assert.Equal("100001", _device.SerialNo());
        }

        [Fact]
        public void ReadParamSet_ReadsOnlyTheBlock()
        {
            _device.ReadParamSet("Settings");

            var values = _device.ValueDictionary();
            Assert.Equal("+79001234567", values[10]);
            Assert.Equal("01", values[11]);
            // Read clears the dictionary and asks only for ids 10 and 11.
            Assert.False(values.ContainsKey(20));
        }

        [Fact]
        public void WriteParamSet_IsReadBack()
        {
            _phone.SetValue("+79007654321");
            // Setting IsOn to false stores "00", which the device must return after the round
            // trip.
            _sms.IsOn = false;

            _device.WriteParamSet("Settings");
            _device.ReadParamSet("Settings");

            Assert.Equal("+79007654321", _device.ValueDictionary()[10]);
            Assert.Equal("00", _device.ValueDictionary()[11]);
        }

        [Fact]
        public void WriteAllParam_WritesEveryParam()
        {
            _phone.SetValue("+79001112233");
            _sms.SetValue("00");
            // Index 2 is the label with id 20, added third in the constructor.
            _device.GetParamList()[2].SetValue("1");

            // как MainWindow.WriteAll_OnExecuted
            foreach (IParam param in _device.GetParamList()) _device.SetParam(param.GetObjectId().ToString(), param.GetValue());
            _device.WriteAllParam();
            // The host's reload only appends to its log object, so the written values survive it.
            _device.Reload();
            _device.ReadAllParam();

            var values = _device.ValueDictionary();
            Assert.Equal("+79001112233", values[10]);
            Assert.Equal("00", values[11]);
            Assert.Equal("1", values[20]);
        }

        [Fact]
        public void ActionAndClearTarget()
        {
            // Id 30 must be the logObject in AgsmDevice.json, where the host appends noted
            // actions.
            var log = new UTextBlokModel { ObjectId = 30 };
            _device.AddParam(log);
            _device.AddParamSet("Log", new List<string> { "30" });

            _device.Action("40");
            _device.ReadParamSet("Log");
            Assert.Contains("action 40", _device.ValueDictionary()[30]);

            _device.ClearTarget("30");
            _device.ReadParamSet("Log");
            // ClearTarget makes the host store an empty string, which Get returns as a value, not
            // as null.
            Assert.Equal("", _device.ValueDictionary()[30]);
        }

        [Fact]
        public void SetRequest_ReturnsTheAnswer()
        {
            Assert.Equal("USSD *100#: accepted", _device.SetRequest(50, "*100#"));
        }

        [Fact]
        public void CheckParamSet_FindsEmptyAndWrongTextBoxes()
        {
            // A file-opened device makes no connection, and CheckParamSet does not need one.
            var device = new Device("AGSM", "7");
            var phone = new UTextBoxModel { ObjectId = 10, Value = "+79001234567" };
            var relay = new UTextBoxModel { ObjectId = 15, Value = "" };
            device.AddParam(phone);
            device.AddParam(new UToggleSwitchModel { ObjectId = 11 });
            device.AddParamSet("Settings", new List<string> { "10", "11" });
            device.AddParamSet("Relay", new List<string> { "15" });
            // Added after "Relay" was defined, yet still found, because ParamSet filters at call
            // time.
            device.AddParam(relay);

            List<IParam> errors;
            // The toggle in "Settings" is ignored, so only the filled phone box counts.
            Assert.Equal(0, device.CheckParamSet("Settings", out errors));
            Assert.Equal(1, device.CheckParamSet("Relay", out errors));

            phone.IsDataCorrect = 2;
            Assert.Equal(2, device.CheckParamSet("Settings", out errors));
            Assert.Same(phone, Assert.Single(errors));
        }

        [Fact]
        public void DeviceContainer_RefusesAHeldSerial()
        {
            string errMsg;
            Assert.True(DeviceContainer.AddDevice(new Device("AGSM", "9"), out errMsg));
            try
            {
                Assert.False(DeviceContainer.AddDevice(new Device("AGSM", "9"), out errMsg));
                Assert.NotEqual("9", ErrorNameHelper.GetSerial());
            }
            finally
            {
                // Removed in finally so the static container does not keep serial 9 for later
                // tests.
                DeviceContainer.RemoveDevice("9");
            }
        }
    }
}
