using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections.Generic;

namespace GingerEx.Reports
{
    /// <summary>Reads a report's data. Written with the scheduled-reports work.</summary>
    public static class ReportGenerator
    {
        public static ReportDetailData GetReportData(ScopeConfig scope, GingerExReport report, List<GExArgument> arguments, List<string> columns, ReportOptions options) => throw new NotImplementedException();
    }
}
