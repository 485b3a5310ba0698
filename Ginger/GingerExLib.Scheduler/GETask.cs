namespace GingerExLib.Scheduler
{
    /// <summary>The maintenance tasks; each name is stored as the task's TaskId and TaskName.</summary>
    public enum GETask
    {
        CleanupOldResults,
        SyncData,
        BundleOneDrive,
        DBBackUp
    }
}
