using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx
{
    /// <summary>The columns a user chose for a report, kept in UserReportColumns.json in the storage folder.</summary>
    public class UserReportColumn
    {
        private const string FileName = "UserReportColumns.json";

        public string ReportID { get; set; }
        public List<string> Columns { get; set; } = new List<string>();

        /// <summary>Keeps the columns (in their order) as the report's.</summary>
        public static void SavedReportColumns(string reportId, List<string> columns)
        {
            JsonStore.AddOrReplace(FileName, new UserReportColumn { ReportID = reportId, Columns = columns.ToList() }, s => string.Equals(s.ReportID, reportId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The report's chosen columns, or an empty list.</summary>
        public static List<string> GetSavedColumns(string reportId)
        {
            lock (typeof(UserReportColumn))
            {
                return JsonStore.Load<UserReportColumn>(FileName).FirstOrDefault(s => string.Equals(s.ReportID, reportId, StringComparison.OrdinalIgnoreCase))?.Columns ?? new List<string>();
            }
        }
    }
}
