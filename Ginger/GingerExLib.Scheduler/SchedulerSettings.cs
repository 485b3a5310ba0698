using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerExLib.Scheduler
{
    /// <summary>
    /// The stored report schedules. A schedule is looked up by its id or by its name, as the
    /// service's routes and jobs use either.
    /// </summary>
    public static class SchedulerSettings
    {
        private const string FileName = "SchedulerSettings.json";

        public static List<GExScheduleInfo> GetAllSchedulerDetails()
        {
            lock (typeof(GExScheduleInfo))
            {
                return JsonStore.Load<GExScheduleInfo>(FileName);
            }
        }

        /// <summary>The schedule with this id or name, or null.</summary>
        public static GExScheduleInfo Load(string scheduleIdOrName)
        {
            return GetAllSchedulerDetails().FirstOrDefault(s => IsSchedule(s, scheduleIdOrName));
        }

        /// <summary>Adds the schedule or replaces the stored one with the same id.</summary>
        public static void Save(GExScheduleInfo schedule)
        {
            JsonStore.AddOrReplace(FileName, schedule, s => s.ScheduleId == schedule.ScheduleId);
        }

        public static void Remove(string scheduleIdOrName)
        {
            JsonStore.Remove<GExScheduleInfo>(FileName, s => IsSchedule(s, scheduleIdOrName));
        }

        private static bool IsSchedule(GExScheduleInfo schedule, string scheduleIdOrName)
        {
            return string.Equals(schedule.ScheduleId, scheduleIdOrName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(schedule.ScheduleName, scheduleIdOrName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
