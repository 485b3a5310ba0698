namespace GingerEx.Settings
{
    /// <summary>
    /// The SMTP server that reports are mailed through, kept as MailServerSettings.json in the
    /// storage folder, with the outcome of the last sending ("1" when it succeeded).
    /// </summary>
    public class MailServerSettings
    {
        private const string FileName = "MailServerSettings.json";

        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServerName { get; set; }
        public int Port { get; set; }
        public bool UseSSL { get; set; }
        /// <summary>Seconds to wait for the server.</summary>
        public int TimeOut { get; set; }
        public bool isHighPriority { get; set; }
        public string LastRunStatus { get; set; }

        /// <summary>The stored settings, or empty settings when none are stored.</summary>
        public static MailServerSettings Load()
        {
            return PlannerAddIn.BE.Common.ReadSettings<MailServerSettings>(FileName) ?? new MailServerSettings();
        }

        public static void Save(MailServerSettings settings)
        {
            lock (typeof(MailServerSettings))
            {
                PlannerAddIn.BE.Common.WriteSettings(FileName, settings);
            }
        }

        public static bool IsMailServerSettingsExist()
        {
            return !string.IsNullOrEmpty(Load().ServerName);
        }

        public static void UpdateLastRunStatus(string status)
        {
            lock (typeof(MailServerSettings))
            {
                MailServerSettings settings = Load();
                settings.LastRunStatus = status;
                Save(settings);
            }
        }

        public static bool IsMailServerLastRunSuccess()
        {
            return Load().LastRunStatus == "1";
        }
    }
}
