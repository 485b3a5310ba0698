using System;
using System.Collections.Generic;

namespace GingerEx.Utilities
{
    /// <summary>When a report schedule runs. Times left at DateTime.MinValue are unset.</summary>
    public class GExScheduleTrigger
    {
        public ScheduleType scheduleType { get; set; }
        public DateTime startTimeUTC { get; set; }
        public DateTime expireTimeUTC { get; set; }
        public int scheduleForEveryNdays { get; set; }
        public int scheduleForEveryNInterval { get; set; }
        public TimeFormat intervalUnit { get; set; }
        public int scheduleForEveryNweeks { get; set; }
        public List<DayOfWeek> days { get; set; } = new List<DayOfWeek>();
        /// <summary>Months 1 to 12.</summary>
        public List<int> months { get; set; } = new List<int>();
        public MonthlyType monthlyType { get; set; }
        public int scheduleForEveryDateOfMonth { get; set; }
        public int scheduleForEveryNthWeekOfMonth { get; set; }
        public DayOfWeek dayofWeek { get; set; }
    }

    public enum ScheduleType
    {
        Once,
        Daily,
        Weekly,
        Monthly,
        Interval,
        ScheduleOnTime,
        scheduleForEveryNdays
    }

    /// <summary>A monthly schedule runs on a date, or on the nth given weekday of the month.</summary>
    public enum MonthlyType
    {
        Date,
        WeekDay
    }
}
