using ElreVan.Utilities;
using System;

namespace GingerEx.Settings
{
    /// <summary>The tracer's levels, as log4net names them.</summary>
    public enum LogLevel
    {
        Off,
        Fatal,
        Error,
        Warn,
        Info,
        Debug,
        All
    }

    /// <summary>The app's own settings, kept as AdvancedSettings.json in the storage folder.</summary>
    public class AdvancedSettings
    {
        private const string FileName = "AdvancedSettings.json";

        /// <summary>Microsoft Edge, which opens the Gantt, Power BI and Planner pages.</summary>
        public static string EdgeAppLocation => "msedge";

        public LogLevel DebugLevel { get; set; } = LogLevel.Info;
        /// <summary>How many objects an action works on at once.</summary>
        public int NoOfThreads { get; set; } = 5;
        /// <summary>Whether PowerShell's execution policy has been set for the app.</summary>
        public bool IsPSExecPolicySet { get; set; }
        /// <summary>The name of the grids' theme (ThemeManager.FromName).</summary>
        public string TelerikTheme { get; set; } = "Summer";
        public bool SkipGanttExtInstallCheck { get; set; }
        public bool SkipPowerBIExtInstallCheck { get; set; }
        public bool SkipPMExtInstallCheck { get; set; }

        /// <summary>The stored settings, or the defaults when none are stored.</summary>
        public static AdvancedSettings Load()
        {
            return PlannerAddIn.BE.Common.ReadSettings<AdvancedSettings>(FileName) ?? new AdvancedSettings();
        }

        public static void Save(AdvancedSettings settings)
        {
            PlannerAddIn.BE.Common.WriteSettings(FileName, settings);
        }

        /// <summary>The level the tracer logs at now (Info when it is one that LogLevel does not name).</summary>
        public static LogLevel GetTracerLogLevel()
        {
            LogLevel level;
            return Enum.TryParse(Tracer.GetLogLevel()?.Name, true, out level) ? level : LogLevel.Info;
        }

        /// <summary>Makes the tracer log at the stored level.</summary>
        public static void SetTracerLogLevel()
        {
            Tracer.SetLogLevel(log4net.LogManager.GetRepository().LevelMap[Load().DebugLevel.ToString().ToUpperInvariant()]);
        }
    }
}
