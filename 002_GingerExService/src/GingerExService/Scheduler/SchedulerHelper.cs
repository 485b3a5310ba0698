/*
 * Reads every stored report schedule and builds a trigger for it in ElreVanScheduler, with the
 * trigger kind chosen by the schedule type (daily, interval, once, weekly or monthly). Start times
 * that have already passed are first moved forward by ResolveStartTime. After registration, the
 * next fire time from the scheduler is written back into the stored settings. Whether to add or
 * update a job is decided by querying Quartz directly for triggers under the
 * "Job_{id}"/"Group_{id}" key. RunScheduleNow runs the report steps for one schedule at once and
 * records its status, last run and next run. RemoveScheduler deletes stored settings only.
 */
using GingerEx.Utilities;
using GingerExLib.Scheduler;
using ElreVan.Utilities;
using TeldeRa;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GingerExService.Scheduler
{
    /// <summary>
    /// Loads stored report schedules and registers each one as a job with ElreVanScheduler, keeping
    /// the saved next run time in step with the scheduler.
    /// </summary>
    class SchedulerHelper
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Start()
        {
            StartScheduler();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartScheduler()
        {
            // Each schedule has its own try, so an exception from one schedule (e.g. bad trigger
            // data) is logged and the schedules after it are still registered.
            try
            {
                // If loading the list itself throws, the outer catch logs it and no schedule is
                // registered.
                List<GExScheduleInfo> schedulerDetails = SchedulerSettings.GetAllSchedulerDetails();
                foreach (GExScheduleInfo scheduler in schedulerDetails)
                {
                    try
                    {
                        AddorUpdateScheduler(scheduler);
                    }
                    catch (Exception ex)
                    {
                        Tracer.LogException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddorUpdateScheduler(GExScheduleInfo scheduler)
        {
            // The existence check happens once, before the trigger is built, and every case below
            // uses it to choose AddSchedule or UpdateSchedule.
            bool isScheduleJobExits = IsScheduleJobExists(scheduler.ScheduleId);
            #region SchedulerService
            GExScheduleTrigger trigger = scheduler.TriggerDetail;
            // DateTime.MinValue marks an unset time. It becomes default(DateTimeOffset) here, and
            // an unset expiry is later passed to the triggers as null.
            DateTimeOffset startTimeUTC = trigger.startTimeUTC.Equals(DateTime.MinValue) ? default(DateTimeOffset) : new DateTimeOffset(trigger.startTimeUTC);
            DateTimeOffset endTimeUTC = trigger.expireTimeUTC.Equals(DateTime.MinValue) ? default(DateTimeOffset) : new DateTimeOffset(trigger.expireTimeUTC);

            // Must run before the triggers are built, so that a past start time is replaced before
            // any trigger uses it.
            ResolveStartTime(trigger, ref startTimeUTC);

            // A schedule type outside these five cases registers nothing, but the settings are
            // still saved below.
            switch (trigger.scheduleType)
            {
                case ScheduleType.Daily:
                    DailyTrigger dailyTrigger = trigger.expireTimeUTC.Equals(DateTime.MinValue) ?
                        new DailyTrigger(startTimeUTC, trigger.scheduleForEveryNdays, null) :
                        new DailyTrigger(startTimeUTC, trigger.scheduleForEveryNdays, endTimeUTC);
                    if (!isScheduleJobExits)
                    {
                        ElreVanScheduler.AddSchedule(scheduler.ScheduleId, typeof(GExJob), dailyTrigger);
                    }
                    else
                    {
                        ElreVanScheduler.UpdateSchedule(scheduler.ScheduleId, typeof(GExJob), dailyTrigger);
                    }
                    break;
                case ScheduleType.Interval:
                    TimelyTrigger timelyTrigger = trigger.expireTimeUTC.Equals(DateTime.MinValue) ?
                        new TimelyTrigger(startTimeUTC, GetQuartzIntervalUnit(trigger.intervalUnit), trigger.scheduleForEveryNInterval, null) :
                         new TimelyTrigger(startTimeUTC, GetQuartzIntervalUnit(trigger.intervalUnit), trigger.scheduleForEveryNInterval, endTimeUTC);
                    if (!isScheduleJobExits)
                    {
                        ElreVanScheduler.AddSchedule(scheduler.ScheduleId, typeof(GExJob), timelyTrigger);
                    }
                    else
                    {
                        ElreVanScheduler.UpdateSchedule(scheduler.ScheduleId, typeof(GExJob), timelyTrigger);
                    }
                    break;
                case ScheduleType.Once:
                    // A one-time trigger takes no expiry, so expireTimeUTC is ignored for this
                    // type.
                    OnceTrigger onceTrigger = new OnceTrigger(startTimeUTC);
                    if (!isScheduleJobExits)
                    {
                        ElreVanScheduler.AddSchedule(scheduler.ScheduleId, typeof(GExJob), onceTrigger);
                    }
                    else
                    {
                        ElreVanScheduler.UpdateSchedule(scheduler.ScheduleId, typeof(GExJob), onceTrigger);
                    }
                    break;
                case ScheduleType.Weekly:
                    WeeklyTrigger weeklyTrigger = trigger.expireTimeUTC.Equals(DateTime.MinValue) ?
                        new WeeklyTrigger(startTimeUTC, trigger.days, trigger.scheduleForEveryNweeks, null) :
                        new WeeklyTrigger(startTimeUTC, trigger.days, trigger.scheduleForEveryNweeks, endTimeUTC);
                    if (!isScheduleJobExits)
                    {
                        ElreVanScheduler.AddSchedule(scheduler.ScheduleId, typeof(GExJob), weeklyTrigger);
                    }
                    else
                    {
                        ElreVanScheduler.UpdateSchedule(scheduler.ScheduleId, typeof(GExJob), weeklyTrigger);
                    }
                    break;
                case ScheduleType.Monthly:
                    List<int> months = trigger.months.Select(m => m.GetHashCode()).ToList();
                    MonthlyTrigger monthlyTrigger;
                    // Date mode fires on one day of the month. Otherwise one week index and one
                    // weekday are passed, for example 2 and Tuesday.
                    if (trigger.monthlyType.Equals(MonthlyType.Date))
                    {
                        List<int> date = new List<int> { trigger.scheduleForEveryDateOfMonth };
                        monthlyTrigger = trigger.expireTimeUTC.Equals(DateTime.MinValue) ?
                      new MonthlyTrigger(startTimeUTC, months, date, null) :
                      new MonthlyTrigger(startTimeUTC, months, date, endTimeUTC);
                    }
                    else
                    {
                        List<int> ofTheMonth = new List<int> { trigger.scheduleForEveryNthWeekOfMonth };
                        List<DayOfWeek> daysInMonth = new List<DayOfWeek> { trigger.dayofWeek };
                        monthlyTrigger = trigger.expireTimeUTC.Equals(DateTime.MinValue) ?
                        new MonthlyTrigger(startTimeUTC, months, ofTheMonth, daysInMonth, null) :
                        new MonthlyTrigger(startTimeUTC, months, ofTheMonth, daysInMonth, endTimeUTC);
                    }
                    if (!isScheduleJobExits)
                    {
                        ElreVanScheduler.AddSchedule(scheduler.ScheduleId, typeof(GExJob), monthlyTrigger);
                    }
                    else
                    {
                        ElreVanScheduler.UpdateSchedule(scheduler.ScheduleId, typeof(GExJob), monthlyTrigger);
                    }
                    break;
            }
            // The next fire time is read back after registration so the stored value matches the
            // scheduler. When none is returned, the previous NextRunTime is kept.
            DateTimeOffset? nextFireTime = ElreVanScheduler.GetNextRunTime(scheduler.ScheduleId);
            if (nextFireTime.HasValue)
            {
                scheduler.NextRunTime = nextFireTime.Value.DateTime;
            }
            SchedulerSettings.Save(scheduler);
            #endregion
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveScheduler(string scheduleId)
        {
            // Entry and exit are logged even when the removal throws, because the exception is
            // caught and logged in between.
            Tracer.LogEntrace(scheduleId);
            try
            {
                // This removes only the stored settings; no call is made to ElreVanScheduler.
                SchedulerSettings.Remove(scheduleId);
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunScheduleNow(string scheduleID)
        {
            bool result = true;
            // An unknown id returns false. A disabled schedule still returns true, with its status
            // set to "Disabled".
            GExScheduleInfo sinfo = SchedulerSettings.Load(scheduleID);

            if (sinfo != null)
            {
                if (sinfo.Enable)
                {
                    // The steps run in order: generate the reports, send them, store them, send
                    // the path, then update the status. Any exception escapes this method, so the
                    // status and times below are not saved.
                    SchdedulerRunNow srn = new SchdedulerRunNow(sinfo, sinfo.ScheduleName);
                    srn.GenerateReports();
                    srn.SendReports(sinfo.ScheduleName);
                    srn.StoreReports();
                    srn.SendPath(sinfo.ScheduleName);
                    srn.UpdateScheduleStatus(sinfo.ScheduleName);
                    sinfo.Status = "Sucess";
                }
                else
                {
                    sinfo.Status = "Disabled";
                    Tracer.Log("Disabled");
                }
                // LastRunTime is set for disabled schedules as well.
                sinfo.LastRunTime = DateTime.Now;
                DateTimeOffset? nextFireTime = ElreVanScheduler.GetNextRunTime(sinfo.ScheduleId);
                if (nextFireTime.HasValue)
                {
                    sinfo.NextRunTime = nextFireTime.Value.DateTime;
                }
                else
                {
                    // MinValue is stored when the scheduler has no upcoming fire for this id, for
                    // example when no job was registered.
                    sinfo.NextRunTime = DateTime.MinValue;
                }
                SchedulerSettings.Save(sinfo);
            }

            else
            {
                Tracer.Log("Run Schedule now failed as failure to locate schedule id: " + scheduleID);
                result = false;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsScheduleJobExists(string jobId)
        {
            bool result = false;
            // The job key is "Job_{id}" in the group "Group_{id}", as TeldeRa registers it. A job
            // counts as existing only when at least one trigger is attached to it.
            string jobGroup = string.Format("Group_{0}", jobId);
            string handlerKey = string.Format("Job_{0}", jobId);
            // Blocks on the asynchronous Quartz calls. A job with no triggers counts as absent, so
            // callers add it rather than update it.
            IScheduler sched = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            if (sched.GetTriggersOfJob(new JobKey(handlerKey, jobGroup)).GetAwaiter().GetResult().Count > 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResolveStartTime(GExScheduleTrigger trigger, ref DateTimeOffset startTimeUTC)
        {
            // For interval schedules, a past start is replaced with now plus one interval. For
            // example, every 30 minutes with a start yesterday becomes now plus 30 minutes.
            if (trigger.scheduleType.Equals(ScheduleType.Interval))
            {
                if (DateTime.Now > startTimeUTC.DateTime)
                {
                    startTimeUTC = trigger.intervalUnit.Equals(TimeFormat.Seconds) ? DateTime.Now.AddSeconds(trigger.scheduleForEveryNInterval) :
                    trigger.intervalUnit.Equals(TimeFormat.Minutes) ? DateTime.Now.AddMinutes(trigger.scheduleForEveryNInterval) :
                    trigger.intervalUnit.Equals(TimeFormat.Hours) ? DateTime.Now.AddHours(trigger.scheduleForEveryNInterval) :
                    trigger.intervalUnit.Equals(TimeFormat.Days) ? DateTime.Now.AddDays(trigger.scheduleForEveryNInterval) :
                    DateTime.Now.AddHours(trigger.scheduleForEveryNInterval);
                }
            }
            else
            {
                // For the other types, a start date before today keeps only its hour and minute.
                // It moves to today if that time is still ahead, otherwise to tomorrow, and
                // seconds are dropped. For example, a start of 09:30 three days ago gives tomorrow
                // 09:30 at 10:15, or today 09:30 at 08:00.
                if (DateTime.Today.Date > startTimeUTC.Date)
                {
                    if (DateTime.Now.Hour > startTimeUTC.Hour)
                    {
                        startTimeUTC = DateTime.Today.AddDays(1).AddHours(startTimeUTC.Hour).AddMinutes(startTimeUTC.Minute);
                    }
                    else if ((DateTime.Now.Hour == startTimeUTC.Hour) && (DateTime.Now.Minute >= startTimeUTC.Minute))
                    {
                        startTimeUTC = DateTime.Today.AddDays(1).AddHours(startTimeUTC.Hour).AddMinutes(startTimeUTC.Minute);
                    }
                    else
                    {
                        startTimeUTC = DateTime.Today.AddHours(startTimeUTC.Hour).AddMinutes(startTimeUTC.Minute);
                    }
                }
                else if (DateTime.Now >= startTimeUTC)
                {
                    startTimeUTC = DateTime.Today.AddDays(1).AddHours(startTimeUTC.Hour).AddMinutes(startTimeUTC.Minute);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IntervalUnit GetQuartzIntervalUnit(TimeFormat unit)
        {
            // Unmatched units fall back to Day here, while ScheduleTaskHelper falls back to hours.
            return (unit.Equals(TimeFormat.Seconds)) ? IntervalUnit.Second : (
                unit.Equals(TimeFormat.Minutes) ? IntervalUnit.Minute : (
                unit.Equals(TimeFormat.Hours) ? IntervalUnit.Hour : (unit.Equals(TimeFormat.Days) ? IntervalUnit.Day : IntervalUnit.Day)));
        }
    }
}
