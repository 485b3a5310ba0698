using System.Collections.Generic;

namespace GingerExLib.Settings
{
    /// <summary>The settings of the backup task, kept as JSON in its ScheduleTaskInfo.Configuration.</summary>
    public class BackupScheduleDetail
    {
        private List<string> planIds = new List<string>();

        /// <summary>The plans to back up; empty (stored as null) means all plans.</summary>
        public List<string> PlanIds
        {
            get { return planIds; }
            set { planIds = value ?? new List<string>(); }
        }

        public List<string> Columns { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        /// <summary>A composite format for the time stamp added to the name, e.g. "{0:yyyyMMddHHmm}".</summary>
        public string FileTimeStampFormat { get; set; }
        public bool DoNotOverwriteFile { get; set; }
        public string StorageLocation { get; set; }
    }
}
