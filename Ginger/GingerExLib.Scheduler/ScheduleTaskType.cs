namespace GingerExLib.Scheduler
{
    /// <summary>The task names that ScheduleTaskUtil runs: the GETask names the app stores.</summary>
    public static class ScheduleTaskType
    {
        public const string PlannerDataSync = nameof(GETask.SyncData);
        public const string ExportData = nameof(GETask.BundleOneDrive);
        public const string BackupData = nameof(GETask.DBBackUp);
    }
}
