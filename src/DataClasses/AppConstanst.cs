/*
 * Holds process-wide settings read once when the type is first used: the interface language from
 * settings/UserSettings.json and the Common.json strings for that language. It also holds the
 * paths of this run's log folder and session log. Logger writes to these paths and finds
 * per-device logs in LogFilePathDictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataClasses
{
    /// <summary>
    /// Static field initializers run in the order written, so CurrentCulture must stay above
    /// LocalizationInterfaceAdapter, which reads it.
    /// </summary>
    public static class AppConstanst
    {
        /// <summary>
        ///     Язык из settings/UserSettings.json (папка в localization/)
        /// </summary>
        public static string CurrentCulture = ReadLanguage();

        /// <summary>
        ///     Раздел -> ключ -> текст. До SetLocalization: Common.json текущего языка
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> LocalizationInterfaceAdapter = ReadCommon(CurrentCulture);

        /// <summary>
        /// Resolved against the working directory; LogFilePath makes one subfolder per start
        /// second, so two runs begun in the same second share it.
        /// </summary>
        public static readonly string LogFolder = Path.GetFullPath("Logs");

        /// <summary>
        ///     Папка журналов этого запуска
        /// </summary>
        public static readonly string LogFilePath = Path.Combine(LogFolder, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

        public static readonly string SessionLogFile = Path.Combine(LogFilePath, "Session.txt");

        /// <summary>
        ///     Серийный номер -> журнал прибора
        /// </summary>
        public static Dictionary<string, string> LogFilePathDictionary = new Dictionary<string, string>();

        static string ReadLanguage()
        {
            const string settings = "settings/UserSettings.json";
            // Null when the file is missing or has no Language key.
            return File.Exists(settings) ? (string)JObject.Parse(File.ReadAllText(settings))["Language"] : null;
        }

        static Dictionary<string, Dictionary<string, string>> ReadCommon(string culture)
        {
            string common = "localization/" + culture + "/Common.json";
            // A missing file yields an empty dictionary, and so does a null culture, which gives
            // the path localization//Common.json.
            return File.Exists(common)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(common))
                : new Dictionary<string, Dictionary<string, string>>();
        }
    }
}
