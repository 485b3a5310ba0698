using System;
using System.Collections.Generic;

namespace GingerEx
{
    /// <summary>A report of the catalogue. The catalogue is written with the scheduled-reports work.</summary>
    public class GingerExReport
    {
        public string ReportID { get; set; }
        public string ReportName { get; set; }
        public string Query { get; set; }

        public static List<GingerExReport> Load() => throw new NotImplementedException();

        public static GingerExReport GetReportByName(string reportName) => throw new NotImplementedException();

        public static GingerExReport CloneReport(GingerExReport report) => throw new NotImplementedException();
    }
}
