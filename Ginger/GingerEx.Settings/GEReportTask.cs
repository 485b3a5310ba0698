/*
 * Keeps, per organisation and target, the UTC time of the last sync in ReportTasks.json through
 * JsonStore. Getting a time and setting one both match entries with IsFor, so an organisation and
 * target pair differing only in case count as one entry.
 */
using GingerEx.Utilities;
using System;
using System.Linq;

namespace GingerEx.Settings
{
    /// <summary>
    /// When a target's data of an organisation was last synced (ExchangeData), kept in
    /// ReportTasks.json: the report windows show it.
    /// </summary>
    public class GEReportTask
    {
        const string FileName = "ReportTasks.json";

        public string OrganizationName { get; set; }
        public string TargetName { get; set; }
        /// <summary>In UTC.</summary>
        public DateTime SyncTime { get; set; }

        public static DateTime? GetReportTaskSyncTime(string organizationName, string targetName)
        {
            lock (typeof(GEReportTask))
            {
                // FirstOrDefault takes the first matching entry; a pair never synced gives null.
                return JsonStore.Load<GEReportTask>(FileName).FirstOrDefault(task => task.IsFor(organizationName, targetName))?.SyncTime;
            }
        }

        public static void SetReportTaskSyncTime(string organizationName, string targetName)
        {
            // The time is taken as UtcNow to keep SyncTime in UTC.
            GEReportTask synced = new GEReportTask { OrganizationName = organizationName, TargetName = targetName, SyncTime = DateTime.UtcNow };
            JsonStore.AddOrReplace(FileName, synced, task => task.IsFor(organizationName, targetName));
        }

        bool IsFor(string organizationName, string targetName)
        {
            // Ordinal, case-ignoring comparison: "Contoso" matches "contoso", and a null name
            // matches only null.
            return string.Equals(OrganizationName, organizationName, StringComparison.OrdinalIgnoreCase) && string.Equals(TargetName, targetName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
