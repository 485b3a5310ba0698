using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;

namespace GingerEx.Reports
{
    /// <summary>
    /// Syncs a target's data into its table (made by DBTableCreator.CreateExchangeDBTable) and records
    /// when (GEReportTask): each target reads its source in its own method, in the file of its kind
    /// (Planner: ExchangeData.Planner.cs; the targets read through PowerShell: ExchangeData.Directory.cs);
    /// a view over another target's data (TargetDetail.SyncTarget) syncs that target; a target with no source
    /// (neither of those nor a PowerShell command) only gets its table.
    /// </summary>
    public static partial class ExchangeData
    {
        public static void UpdateExchangeData(ScopeConfig scope, TargetDetail targetDetail, ReportOptions options = null)
        {
            if (targetDetail.SyncTarget != null)
            {
                // A view over another target's data: that target's sync fills it.
                DBTableCreator.CreateExchangeDBTable(targetDetail);
                UpdateExchangeData(scope, TargetDetail.GetTargetDetail(targetDetail.SyncTarget, scope?.OrganizationName ?? targetDetail.OrganisationName), options);
            }
            else if (targetDetail.TargetName == Target.PlannerTask.ToString())
            {
                UpdatePlannerTasks(targetDetail);
            }
            else if (targetDetail.TargetName == Target.PlannerPlan.ToString())
            {
                UpdatePlannerPlans(targetDetail);
            }
            else if (targetDetail.TargetName == Target.O365Channel.ToString())
            {
                UpdateVideoChannels(targetDetail);
            }
            else if (targetDetail.PSModule != null || targetDetail.CloudPSModule != null)
            {
                UpdateDirectoryData(scope, targetDetail, options, null);
            }
            else
            {
                // A target kept only here (PlanTemplate) has no source to read: its table is its data.
                DBTableCreator.CreateExchangeDBTable(targetDetail);
            }
            GEReportTask.SetReportTaskSyncTime(scope?.OrganizationName ?? targetDetail.OrganisationName, targetDetail.TargetName);
        }
    }
}
