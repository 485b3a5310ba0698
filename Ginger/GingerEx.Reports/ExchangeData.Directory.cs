using ElreVan.Utilities;
using GingerEx.Database;
using GingerEx.GExManager;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace GingerEx.Reports
{
    /// <summary>The targets read through PowerShell (Office 365, Exchange, AD): see TargetDetail.</summary>
    public static partial class ExchangeData
    {
        /// <summary>The column that identifies an Exchange object (a mailbox, a group) in its rows.</summary>
        public const string GUIDIdentifier = "Guid";

        /// <summary>
        /// Reads the given objects (grid rows, by the target's IdentityColumn) again into the table;
        /// an object that is gone leaves it. A target that cannot pick one object is synced whole.
        /// </summary>
        public static void UpdateSelectedObjects(ScopeConfig scope, TargetDetail targetDetail, List<Dictionary<string, string>> selectedObjects, ReportOptions options = null)
        {
            if (string.IsNullOrEmpty(targetDetail.IdentityParameter))
            {
                UpdateExchangeData(scope, targetDetail, options);
                return;
            }
            List<string> identities = selectedObjects.Where(o => o.ContainsKey(targetDetail.IdentityColumn) && !string.IsNullOrEmpty(o[targetDetail.IdentityColumn])).Select(o => o[targetDetail.IdentityColumn]).ToList();
            UpdateDirectoryData(scope, targetDetail, options, identities);
        }

        /// <summary>
        /// Runs the target's PowerShell command for the scope (the on-premises one for an Exchange
        /// or AD scope, the Office 365 one for an Office 365 scope, both for a Hybrid) and writes
        /// its objects' columns to the scope's table: all of them (replacing the table's rows), or
        /// those of the given identities. An Exchange target's on-premises command runs on the
        /// scope's Exchange server, which an AD domain or a SharePoint farm does not name: a scope
        /// that holds no source of the target, like a target with no source, only gets its table.
        /// </summary>
        private static void UpdateDirectoryData(ScopeConfig scope, TargetDetail targetDetail, ReportOptions options, List<string> identities)
        {
            targetDetail.OrganisationName = scope.OrganizationName;
            List<Tuple<PowershellModule, string>> sources = new List<Tuple<PowershellModule, string>>();
            if (scope.ScopeType != ScopeType.Office365 && targetDetail.PSModule != null && !(targetDetail.PSModule == PowershellModule.Exchange_On_Prem && string.IsNullOrEmpty(scope.ExchangeServer)))
            {
                sources.Add(Tuple.Create(targetDetail.PSModule.Value, targetDetail.PSCommand));
            }
            if ((scope.ScopeType == ScopeType.Office365 || scope.ScopeType == ScopeType.Hybrid) && targetDetail.CloudPSModule != null)
            {
                sources.Add(Tuple.Create(targetDetail.CloudPSModule.Value, targetDetail.CloudPSCommand));
            }
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            List<string> gone = new List<string>();
            foreach (Tuple<PowershellModule, string> source in sources)
            {
                options?.ReportProgress("Reading " + targetDetail.Name + " of " + scope.OrganizationName + "...");
                using (PowerShell ps = PSRunspaceUtil.OpenSession(scope, source.Item1))
                {
                    foreach (string identity in identities ?? new List<string> { null })
                    {
                        ps.Commands.Clear();
                        ps.AddScript(identity == null ? source.Item2 : source.Item2 + " -" + targetDetail.IdentityParameter + " '" + identity.Replace("'", "''") + "'");
                        List<Dictionary<string, object>> found = ps.Invoke().Select(o => ToRow(o, targetDetail)).ToList();
                        if (identity != null && found.Count == 0)
                        {
                            gone.Add(identity);
                        }
                        rows.AddRange(found);
                    }
                }
            }
            string table = DBManager.QuoteName(targetDetail.TableName);
            if (identities == null)
            {
                DBManager.RunQuery(targetDetail.DatabaseName, "DELETE FROM " + table);
            }
            foreach (string identity in gone.Where(g => !rows.Any(r => string.Equals(Convert.ToString(r[targetDetail.IdentityColumn]), g, StringComparison.OrdinalIgnoreCase))))
            {
                DBManager.RunQuery(targetDetail.DatabaseName, "DELETE FROM " + table + " WHERE " + DBManager.QuoteName(targetDetail.IdentityColumn) + " = @identity", new Dictionary<string, object> { { "@identity", identity } });
            }
            if (rows.Count > 0)
            {
                DBManager.UpdateExistingData(targetDetail, targetDetail.IdentityColumn, rows);
            }
            options?.ReportProgress(rows.Count + " " + targetDetail.Name + " of " + scope.OrganizationName + " synced.");
            Tracer.Log(rows.Count + " " + targetDetail.Name + " of " + scope.OrganizationName + " synced.");
        }

        /// <summary>
        /// The object's values of the target's columns (each from its property, Properties naming
        /// one of another name); a list becomes "a, b" (by the target's ListSeparator), a missing
        /// value an empty text, as the readers of the rows take it; a truth value stays one in a
        /// BOOLEAN column only.
        /// </summary>
        private static Dictionary<string, object> ToRow(PSObject item, TargetDetail targetDetail)
        {
            Dictionary<string, object> row = new Dictionary<string, object>();
            foreach (string column in targetDetail.Columns.Keys)
            {
                object value = item.Properties[targetDetail.Properties.TryGetValue(column, out string property) ? property : column]?.Value ?? string.Empty;
                if (value is IEnumerable list && !(value is string))
                {
                    value = string.Join(targetDetail.ListSeparator, list.Cast<object>());
                }
                else if (value is Guid || value is bool && targetDetail.Columns[column] != "BOOLEAN")
                {
                    value = value.ToString();
                }
                row[column] = value;
            }
            return row;
        }
    }
}
