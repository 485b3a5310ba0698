using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GingerEx.Reports
{
    /// <summary>Reads a report's data from its target's table in the local database.</summary>
    public static class ReportGenerator
    {
        /// <summary>
        /// Runs the report's query, with each argument bound as the parameter its Macro names
        /// (e.g. "@PlanId"). The target's table is created when missing, so a target never synced
        /// gives no rows; IsSyncNow syncs the target's data first. A non-empty column list keeps
        /// only those of its columns that the data has, in the list's order.
        /// </summary>
        public static ReportDetailData GetReportData(ScopeConfig scope, GingerExReport report, List<GExArgument> arguments, List<string> columns, ReportOptions options)
        {
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(report.Target, scope?.OrganizationName);
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            if (options != null && options.IsSyncNow)
            {
                ExchangeData.UpdateExchangeData(scope, targetDetail, options);
            }
            DataTable data = DBManager.GetData(targetDetail.DatabaseName, report.Query, arguments?.ToDictionary(a => a.Macro, a => (object)a.Value));
            if (columns != null && columns.Count > 0)
            {
                data = new DataView(data).ToTable(false, columns.Where(c => data.Columns.Contains(c)).Distinct().ToArray());
            }
            return new ReportDetailData { Report = report, Data = data };
        }
    }
}
