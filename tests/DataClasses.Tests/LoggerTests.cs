/*
 * Checks that a message logged with a key registered in AppConstanst.LogFilePathDictionary lands
 * in both the session log and that key's file. A message logged with a sender object reaches only
 * the session log, prefixed by the sender's type name.
 */
using System.IO;
using Xunit;

namespace DataClasses.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void Log_WritesSessionLogAndThatDevicesLog()
        {
            Directory.CreateDirectory(AppConstanst.LogFilePath);
            string deviceLog = Path.Combine(AppConstanst.LogFilePath, "AGSM_L1.txt");
            AppConstanst.LogFilePathDictionary["L1"] = deviceLog;

            Logger.Log("to device", "L1");
            Logger.Log(this, "from sender");

            string session = File.ReadAllText(AppConstanst.SessionLogFile);
            Assert.Contains("to device", session);
            Assert.Contains("LoggerTests: from sender", session);
            Assert.Contains("to device", File.ReadAllText(deviceLog));
            Assert.DoesNotContain("from sender", File.ReadAllText(deviceLog));
        }
    }
}
