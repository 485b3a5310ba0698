/*
 * Loads the stored schedule task list, adds and saves a cleanup task if no entry has the
 * CleanupOldResults id, then registers every enabled task as a repeating GExScheduleTask trigger
 * in ElreVanScheduler. For each task, UpdateElreVanScheduler derives the first run time and the
 * repeat span from the same unit and count. It then asks SchedulerHelper.IsScheduleJobExists
 * whether the job already has triggers, and updates or adds the job to match. Units other than
 * seconds, minutes, hours or days fall back to hours in both calculations.
 */
using GingerEx.Utilities;
using GingerExLib.Scheduler;
using ElreVan.Utilities;
using TeldeRa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GingerExService.Scheduler
{
    public class ScheduleTaskHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartAllTasks()
        {
            List<ScheduleTaskInfo> scheduleTasks = ScheduleTaskInfo.Load();

            //Add cleanup task if it is missing
            if (scheduleTasks.FirstOrDefault(a => a.TaskId.Equals(GETask.CleanupOldResults.ToString())) == null)
            {
                // The default cleanup entry repeats every 4 hours; saving it right away means the
                // next Load already contains it, so it is added only once.
                ScheduleTaskInfo cleanupTask = new ScheduleTaskInfo
                {
                    Interval = 4,
                    IntervalUnit = TimeFormat.Hours,
                    TaskId = GETask.CleanupOldResults.ToString(),
                    TaskName = GETask.CleanupOldResults.ToString(),
                    DomainName = "Cleanup"
                };
                scheduleTasks.Add(cleanupTask);
                ScheduleTaskInfo.Save(cleanupTask);
            }

            Tracer.LogCriticalInfo("Found Ginger.Ex Schedule task: " + scheduleTasks.Count.ToString());
            foreach (ScheduleTaskInfo sti in scheduleTasks)
            {
                // Disabled tasks are only logged here, and this method does not remove a job that
                // is already registered under that id.
                if (sti.IsEnabled)
                {
                    UpdateElreVanScheduler(sti.TaskId, sti.IntervalUnit, sti.Interval);
                }
                else
                {
                    Tracer.LogCriticalInfo(sti.TaskName + " Task disbled");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool UpdateElreVanScheduler(string taskId, TimeFormat timeForamt, long interval)
        {
            // Failures are logged and give false instead of an exception, so one bad task does not
            // stop StartAllTasks from registering the rest.
            try
            {
                // Locking on the type object serializes the existence check and the add or update,
                // so two concurrent calls for one id cannot both take the add path.
                lock (typeof(ScheduleTaskHelper))
                {
                    // The first run is one full interval from now, not immediate. For example,
                    // Minutes with 15 fires at now plus 15 minutes and then every 15 minutes.
                    DateTime firstRunTime = GetNextRunTime(timeForamt, interval);
                    TimeSpan repeatInterval = GetTimeSpanFromInterval(timeForamt, interval);

                    bool isScheduleJobExits = SchedulerHelper.IsScheduleJobExists(taskId);
                    CustomTrigger ct = new CustomTrigger(new DateTimeOffset(firstRunTime), null, repeatInterval, -1);

                    if (isScheduleJobExits)
                    {
                        ElreVanScheduler.UpdateSchedule(taskId, typeof(GExScheduleTask), ct);
                    }
                    else
                    {
                        ElreVanScheduler.AddSchedule(taskId, typeof(GExScheduleTask), ct);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Tracer.LogCriticalInfo("Error in scheduling task: " + taskId);
                Tracer.LogException(ex);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetNextRunTime(TimeFormat timeFormat, long interval)
        {
            // Uses local DateTime.Now. An unmatched unit is treated as hours, so interval 2 gives
            // now plus 2 hours.
            return timeFormat.Equals(TimeFormat.Seconds) ? DateTime.Now.AddSeconds(interval) :
                                timeFormat.Equals(TimeFormat.Minutes) ? DateTime.Now.AddMinutes(interval) :
                                timeFormat.Equals(TimeFormat.Hours) ? DateTime.Now.AddHours(interval) :
                                timeFormat.Equals(TimeFormat.Days) ? DateTime.Now.AddDays(interval) :
                                DateTime.Now.AddHours(interval);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static TimeSpan GetTimeSpanFromInterval(TimeFormat unit, long interval)
        {
            // The fallback to hours matches GetNextRunTime, so the first delay and the repeat span
            // always use the same unit.
            return (unit.Equals(TimeFormat.Seconds)) ? TimeSpan.FromSeconds(interval) : (
                      unit.Equals(TimeFormat.Minutes) ? TimeSpan.FromMinutes(interval) : (
                      unit.Equals(TimeFormat.Hours) ? TimeSpan.FromHours(interval) : (unit.Equals(TimeFormat.Days) ? TimeSpan.FromDays(interval) : TimeSpan.FromHours(interval))));
        }
    }

}
