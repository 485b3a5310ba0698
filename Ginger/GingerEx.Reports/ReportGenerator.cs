using GingerEx.Database;
using GingerEx.GExManager;
using GingerEx.Settings;
using GingerEx.Utilities;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;

namespace GingerEx.Reports
{
    /// <summary>Reads a report's data from its target's table in the local database, or runs a PowerShell report.</summary>
    public static class ReportGenerator
    {
        /// <summary>In a report's query, the scope's view and table of the report's target.</summary>
        public const string ViewNameMacro = "{ViewName}";
        public const string TableNameMacro = "{TableName}";

        /// <summary>
        /// Runs the report's query, with each argument's macro (an input macro "{...}" of the query)
        /// replaced by its value, as the report windows give it (e.g. quoted dates, a "('a','b')"
        /// list), and {ViewName}/{TableName} standing for the scope's view and table of the target. The target's table is created when missing, so a target never synced
        /// gives no rows; IsSyncNow syncs the target's data first. A non-empty column list keeps
        /// only those of its columns that the data has, in the list's order, and the hidden
        /// columns ("Hidden." + name: what an action is given of a row).
        /// </summary>
        public static ReportDetailData GetReportData(ScopeConfig scope, GingerExReport report, List<GExArgument> arguments, List<string> columns, ReportOptions options)
        {
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(report.Target, scope?.OrganizationName);
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            if (options != null && options.IsSyncNow)
            {
                ExchangeData.UpdateExchangeData(scope, targetDetail, options);
            }
            string query = report.Query.Replace(ViewNameMacro, targetDetail.ViewName).Replace(TableNameMacro, targetDetail.TableName);
            foreach (GExArgument argument in arguments ?? new List<GExArgument>())
            {
                query = query.Replace(argument.Macro, argument.Value);
            }
            DataTable data = DBManager.GetData(targetDetail.DatabaseName, query);
            if (columns != null && columns.Count > 0)
            {
                data = new DataView(data).ToTable(false, columns.Where(c => data.Columns.Contains(c)).Concat(data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c.StartsWith(ReportConstants.RealName))).Distinct().ToArray());
            }
            return new ReportDetailData { Report = report, Data = data, LicenseMessage = GetLicenseMessage(scope) };
        }

        /// <summary>The trial's message when no full licence covers the scope (the report viewers' rule), else null.</summary>
        private static string GetLicenseMessage(ScopeConfig scope)
        {
            return LicenseUtil.IsTrialVersion(scope, true) ? LicenseUtil.TrialMessage : null;
        }

        /// <summary>
        /// Runs a PowerShell report's script (each argument's macro replaced by its value) in a
        /// session of the report's module for the scope; each output object is a row, each of
        /// their properties a column (a plain value is a "Value" column).
        /// </summary>
        public static ReportDetailData GetPSReportData(ScopeConfig scope, GingerExReport report, List<GExArgument> arguments, string query)
        {
            foreach (GExArgument argument in arguments ?? new List<GExArgument>())
            {
                query = query.Replace(argument.Macro, argument.Value);
            }
            DataTable data = new DataTable(report.ReportName);
            using (PowerShell ps = PSRunspaceUtil.OpenSession(scope, report.PSModule))
            {
                ps.Commands.Clear();
                foreach (PSObject item in ps.AddScript(query).Invoke())
                {
                    List<PSPropertyInfo> properties = item.Properties.Any() ? item.Properties.ToList() : new List<PSPropertyInfo> { new PSPropertyInfo("Value", item.BaseObject) };
                    foreach (PSPropertyInfo property in properties.Where(p => !data.Columns.Contains(p.Name)))
                    {
                        data.Columns.Add(property.Name);
                    }
                    DataRow row = data.NewRow();
                    properties.ForEach(p => row[p.Name] = p.Value is System.Collections.IEnumerable list && !(p.Value is string) ? string.Join(", ", list.Cast<object>()) : p.Value?.ToString());
                    data.Rows.Add(row);
                }
                if (ps.HadErrors && data.Rows.Count == 0)
                {
                    throw new RuntimeException(ps.Streams.Error.First().ToString());
                }
            }
            return new ReportDetailData { Report = report, Data = data, LicenseMessage = GetLicenseMessage(scope) };
        }

        /// <summary>Syncs all the data the report reads (its required targets, else its target) again.</summary>
        public static void ReloadExchangeData(ScopeConfig scope, GingerExReport report, List<Dictionary<string, string>> selectedObjects)
        {
            List<string> targets = report.RequiredTargets.Count > 0 ? report.RequiredTargets : new List<string> { report.Target };
            foreach (string target in targets)
            {
                ExchangeData.UpdateExchangeData(scope, TargetDetail.GetTargetDetail(target, scope.OrganizationName));
            }
        }
    }
}
