using GExService.Scheduler;
using GingerEx.Utilities;
using System;

namespace GingerExLib.Scheduler
{
    /// <summary>
    /// A stored report schedule: when it runs (TriggerDetail), what it produces (ScheduleDetail)
    /// and how its last run went.
    /// </summary>
    public class GExScheduleInfo
    {
        private string scheduleId;

        /// <summary>The scheduler job id; a schedule saved without one is known by its name.</summary>
        public string ScheduleId
        {
            get { return scheduleId ?? ScheduleName; }
            set { scheduleId = value; }
        }

        public string ScheduleName { get; set; }
        public string description { get; set; }
        public bool Enable { get; set; }
        public string Status { get; set; }
        public DateTime LastRunTime { get; set; }
        public DateTime NextRunTime { get; set; }
        public GExScheduleTrigger TriggerDetail { get; set; }
        public GExScheduleDetail ScheduleDetail { get; set; }
    }
}
