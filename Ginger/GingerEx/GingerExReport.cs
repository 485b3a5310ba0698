using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GingerEx.Utilities;

namespace GingerEx
{
    /// <summary>
    /// A report of the catalogue: the query it runs on its target's table. The catalogue ships
    /// with the program as GingerExReports.json, a JSON list of these reports.
    /// </summary>
    public class GingerExReport
    {
        private const string FileName = "GingerExReports.json";

        public string ReportID { get; set; }
        public string ReportName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        /// <summary>The target (a TargetDetail's TargetName) whose database the query reads.</summary>
        public string Target { get; set; }
        public string Query { get; set; }

        public static List<GingerExReport> Load()
        {
            return JsonConvert.DeserializeObject<List<GingerExReport>>(File.ReadAllText(Path.Combine(StringResolver.ExecutingPath, FileName)));
        }

        /// <summary>The report with this id, or null.</summary>
        public static GingerExReport GetReport(string reportId)
        {
            return Load().FirstOrDefault(report => string.Equals(report.ReportID, reportId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The report with this name, or null.</summary>
        public static GingerExReport GetReportByName(string reportName)
        {
            return Load().FirstOrDefault(report => string.Equals(report.ReportName, reportName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A copy whose changes leave the catalogue's report as it is.</summary>
        public static GingerExReport CloneReport(GingerExReport report)
        {
            return JsonConvert.DeserializeObject<GingerExReport>(JsonConvert.SerializeObject(report));
        }
    }
}
