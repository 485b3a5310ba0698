namespace GingerExLib.Settings
{
    /// <summary>The settings of the OneDrive export task: a backup whose file is uploaded to StorageLocation.</summary>
    public class OneDriveScheduleDetail : BackupScheduleDetail
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
