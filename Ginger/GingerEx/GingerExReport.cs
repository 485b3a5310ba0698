using GingerEx.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GingerEx
{
    /// <summary>
    /// A report of the catalogue: the query it runs on its target's table (or, for a PowerShell
    /// report, the script it runs on the scope). The catalogue ships with the program as
    /// GingerExReports.json, a JSON list of these reports; the user's reports (custom PowerShell
    /// reports, saved views shown as reports) and changed reports (favourites) are kept in
    /// UserReports.json in the storage folder and stand over the shipped ones of the same id.
    /// </summary>
    public class GingerExReport
    {
        private const string FileName = "GingerExReports.json";
        private const string UserReportsFileName = "UserReports.json";
        /// <summary>The sub-category of the saved views shown as reports.</summary>
        public const string OAV = "Saved views";
        /// <summary>The tile viewer's categories for all reports and for the favourite ones.</summary>
        public const string AllCategory = "All";
        public const string FavouriteCategory = "Favourite reports";

        private string reportID;

        /// <summary>A report saved without an id (a new custom report) is known by its name.</summary>
        public string ReportID
        {
            get { return reportID ?? ReportName; }
            set { reportID = value; }
        }

        public string ReportName { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; } = string.Empty;
        public string Description { get; set; }
        /// <summary>The target (a TargetDetail's TargetName) whose database the query reads.</summary>
        public string Target { get; set; }
        /// <summary>The targets whose data the report needs synced.</summary>
        public List<string> RequiredTargets { get; set; } = new List<string>();
        public string Query { get; set; }
        public string Office365Query { get; set; }
        /// <summary>The page that lists the report; a new (custom) report is on the reports page.</summary>
        public Feature Feature { get; set; } = Feature.Report;
        public ScopeType ScopeType { get; set; }
        public PowershellModule PSModule { get; set; }
        /// <summary>The columns shown first; empty shows the target's columns.</summary>
        public List<string> ColumnstoLoad { get; set; } = new List<string>();
        public List<string> SupportedActions { get; set; } = new List<string>();
        public List<string> SupportedEditActions { get; set; } = new List<string>();
        public bool IsPowershellReport { get; set; }
        public bool IsFavouriteReport { get; set; }
        /// <summary>A saved view shown as a report of its own.</summary>
        public bool IsClientFilterReport { get; set; }
        public bool AddRemoveColumnEnable { get; set; } = true;

        /// <summary>The shipped reports, with the user's reports standing over those of the same id.</summary>
        public static List<GingerExReport> Load()
        {
            return JsonStore.LoadOverShipped<GingerExReport>(FileName, UserReportsFileName, report => report.ReportID);
        }

        /// <summary>The report with this id, or null.</summary>
        public static GingerExReport GetReport(string reportId)
        {
            return Load().FirstOrDefault(report => IsReport(report, reportId));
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

        /// <summary>The categories of the feature's reports, in catalogue order.</summary>
        public static List<string> GetReportCategories(Feature feature)
        {
            return Load().Where(report => report.Feature == feature).Select(report => report.Category).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The feature's reports of the category; "All" gives all of them, "Favourite reports" the favourites.</summary>
        public static List<GingerExReport> GetReportsForThisCategory(Feature feature, string category)
        {
            return Load().Where(report => report.Feature == feature
                && (category == AllCategory || (category == FavouriteCategory ? report.IsFavouriteReport : string.Equals(report.Category, category, StringComparison.OrdinalIgnoreCase)))).ToList();
        }

        /// <summary>The input macros of the report's query ("{...}", but {ViewName} and {TableName}), in order.</summary>
        public static List<string> GetReportInputs(GingerExReport report)
        {
            return Regex.Matches(report?.Query ?? string.Empty, @"\{[^{}]+\}").Cast<Match>().Select(m => m.Value)
                .Except(new[] { Reports.ReportGenerator.ViewNameMacro, Reports.ReportGenerator.TableNameMacro }).Distinct().ToList();
        }

        public static List<string> GetReportInputs(string reportId)
        {
            return GetReportInputs(GetReport(reportId));
        }

        /// <summary>The address of the Exchange server's remote PowerShell, for a report's {PSUrl}.</summary>
        public static string GetEWSCommonQuery(string exchangeServer)
        {
            return "http://" + exchangeServer + "/PowerShell/";
        }

        /// <summary>Keeps the report as the user's: a new one is added, one of the same id replaced.</summary>
        public static void UpdateReport(GingerExReport report)
        {
            JsonStore.AddOrReplace(UserReportsFileName, report, userReport => IsReport(userReport, report.ReportID));
        }

        /// <summary>Removes the user's report of this id (a shipped report stays).</summary>
        public static void RemoveReport(string reportId)
        {
            JsonStore.Remove<GingerExReport>(UserReportsFileName, userReport => IsReport(userReport, reportId));
        }

        private static bool IsReport(GingerExReport report, string reportId)
        {
            return string.Equals(report.ReportID, reportId, StringComparison.OrdinalIgnoreCase);
        }
    }
}
