/*
 * Appends timestamped lines to the session log, and for a registered serial to that device's log
 * as well, one writer at a time.
 */
using System;
using System.IO;

namespace DataClasses
{
    /// <summary>
    ///     Журнал сеанса и журналы приборов
    /// </summary>
    public static class Logger
    {
        static readonly object Sync = new object();

        public static void Log(string message, string serial = null)
        {
            // Formatted before the lock, so the time is when the call was made, not when the line
            // was written.
            string line = string.Format("{0:dd.MM.yyyy HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine);

            // Прибор пишет из задач: по одному
            lock (Sync)
            {
                File.AppendAllText(AppConstanst.SessionLogFile, line);

                string deviceLog;
                // A null or unregistered serial writes only to the session log.
                if (serial != null && AppConstanst.LogFilePathDictionary.TryGetValue(serial, out deviceLog))
                {
                    File.AppendAllText(deviceLog, line);
                }
            }
        }

        /// <summary>
        /// Prefixes the sender's class name and writes only to the session log; a null sender
        /// throws.
        /// </summary>
        public static void Log(object sender, string message)
        {
            Log(sender.GetType().Name + ": " + message);
        }
    }
}
