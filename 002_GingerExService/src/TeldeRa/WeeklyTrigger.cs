/*
 * Schedules a job on chosen weekdays at the time of day of the start time. With a step of 1 it
 * uses one UTC cron trigger; with any other step it uses one calendar-interval trigger per
 * weekday, repeating every N weeks. Constructors fill the day list (all seven days when none is
 * given) and the week step (1 unless passed), then validate. SetTrigger registers the job with its
 * triggers and returns the next fire time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;

namespace TeldeRa
{
    public class WeeklyTrigger : ElreVanTrigger
    {
        DateTimeOffset StartTimeUTC;
        DateTimeOffset? ExpireTimeUTC;

        List<DayOfWeek> RunOnWeekDays;

        int RunOnEveryNWeek;

        /// <summary>
        /// Enum.GetValues yields all seven DayOfWeek values, so this form fires every day.
        /// </summary>
        public WeeklyTrigger(DateTimeOffset startTimeUTC, DateTimeOffset? expireTimeUTC)
        {
            StartTimeUTC = startTimeUTC;
            ExpireTimeUTC = expireTimeUTC;
            RunOnWeekDays = new List<DayOfWeek>();

            foreach (DayOfWeek dayOfWeek in Enum.GetValues(typeof(DayOfWeek)))
            {
                RunOnWeekDays.Add(dayOfWeek);
            }
            RunOnEveryNWeek = 1;
            Validate();
        }

        public WeeklyTrigger(DateTimeOffset startTimeUTC, List<DayOfWeek> runOnWeekDays, DateTimeOffset? expireTimeUTC)
        {
            StartTimeUTC = startTimeUTC;
            RunOnWeekDays = runOnWeekDays;
            ExpireTimeUTC = expireTimeUTC;

            RunOnEveryNWeek = 1;

            Validate();
        }

        public WeeklyTrigger(DateTimeOffset startTimeUTC, List<DayOfWeek> runOnWeekDays, int runOnEveryNWeek, DateTimeOffset? expireTimeUTC)
        {
            StartTimeUTC = startTimeUTC;
            RunOnWeekDays = runOnWeekDays;
            RunOnEveryNWeek = runOnEveryNWeek;
            ExpireTimeUTC = expireTimeUTC;
            Validate();
        }

        /// <summary>
        /// DayOfWeek has Sunday as 0, while Quartz cron uses 1 for Sunday, so each day is shifted
        /// up by one: Monday and Friday give "2,6".
        /// </summary>
        string GetJoinedDayNumbers()
        {
            List<string> selectedNumbers = new List<string>();

            foreach (DayOfWeek selectedValue in RunOnWeekDays)
            {
                selectedNumbers.Add((selectedValue.GetHashCode() + 1).ToString());
            }
            return string.Join(",", selectedNumbers.ToArray());
        }

        internal override DateTimeOffset? SetTrigger(string schedulerId, Type jobType)
        {
            DateTimeOffset? NextFireTime = null;
            IScheduler sched = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            sched.Start().GetAwaiter().GetResult();

            string jobGroupName = string.Format("Group_{0}", schedulerId);
            string jobName = string.Format("Job_{0}", schedulerId);

            string triggerGroupName = string.Empty;
            string triggerName = string.Empty;

            JobDetailImpl job = new JobDetailImpl(jobName, jobGroupName, jobType);

            // A step of 1 fits in a single cron expression; any other value takes the per-day
            // calendar-interval branch.
            if (RunOnEveryNWeek == 1)
            {
                triggerName = string.Format("Trigger_{0}", schedulerId);
                triggerGroupName = string.Format("TriggerGroup_{0}", schedulerId);

                // A start of 08:30:00 with Monday and Friday gives "0 30 8 ? * 2,6": any month,
                // with day-of-month left unspecified.
                string triggerCronText = string.Format("{0} {1} {2} ? * {3}",
                                                        StartTimeUTC.Second,
                                                        StartTimeUTC.Minute,
                                                        StartTimeUTC.Hour,
                                                        GetJoinedDayNumbers());

                // This trigger is keyed by the bare scheduler id, used as both its name and its
                // group.
                CronTriggerImpl trigger = new CronTriggerImpl(
                   schedulerId,
                   schedulerId,
                   jobName,
                   jobGroupName,
                   triggerCronText);

                trigger.MisfireInstruction = MisfireInstruction.CronTrigger.DoNothing;
                trigger.TimeZone = TimeZoneInfo.Utc;

                if (ExpireTimeUTC.HasValue)
                {
                    trigger.EndTimeUtc = ExpireTimeUTC.Value;
                }

                // Returns the first fire time, in local time.
                NextFireTime = sched.ScheduleJob(job, trigger).GetAwaiter().GetResult().ToLocalTime();
            }
            else
            {
                Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>> JobDict = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>>();

                HashSet<ITrigger> triggers = new HashSet<ITrigger>();

                List<DateTimeOffset> NextRuns = new List<DateTimeOffset>();

                // One trigger per weekday, each repeating every RunOnEveryNWeek weeks from its own
                // first day.
                foreach (DayOfWeek dayOfWeek in RunOnWeekDays)
                {
                    triggerName = string.Format("Trigger_{0}_{1}", schedulerId, dayOfWeek.ToString());
                    CalendarIntervalTriggerImpl trigger = new CalendarIntervalTriggerImpl(
                       string.Format("TriggerGroup_{0}_{1}", schedulerId, dayOfWeek.ToString()),
                       triggerName,
                       IntervalUnit.Week,
                       RunOnEveryNWeek);

                    trigger.JobName = jobName;
                    trigger.JobGroup = jobGroupName;

                    trigger.MisfireInstruction = MisfireInstruction.CalendarIntervalTrigger.DoNothing;

                    // Moves the start to the chosen weekday within the start's Sunday-based week
                    // and keeps the time of day. A Wednesday (3) start with Monday (1) shifts by
                    // -2 days; with Friday (5) it shifts by +2.
                    trigger.StartTimeUtc = StartTimeUTC.AddDays(dayOfWeek.GetHashCode() - StartTimeUTC.DayOfWeek.GetHashCode());

                    if (ExpireTimeUTC.HasValue)
                    {
                        trigger.EndTimeUtc = ExpireTimeUTC.Value;
                    }

                    triggers.Add(trigger);
                }

                JobDict.Add(job, triggers);

                // Schedules the job and all its triggers together, without replacing existing
                // keys.
                sched.ScheduleJobs(JobDict, false).GetAwaiter().GetResult();

                // Keeps the fire times later than now and returns the earliest, in UTC; if none
                // qualify, the last trigger's value remains.
                foreach (ITrigger trigger in triggers)
                {
                    NextFireTime = trigger.GetNextFireTimeUtc();
                    if (NextFireTime.HasValue)
                    {
                        if (NextFireTime.Value.ToLocalTime() > DateTime.Now)
                        {
                            NextRuns.Add(NextFireTime.Value);
                        }
                    }
                }

                if (NextRuns.Count > 0)
                {
                    NextFireTime = NextRuns.Min();
                }
            }
            
            return NextFireTime;
        }

        internal override void Validate()
        {
            // At least one weekday is required; an expiry, when given, must be strictly after the
            // start.
            if (RunOnWeekDays.Count < 1)
            {
                throw new ArgumentException("Timely trigger model runOnWeekDays");
            }
            if ((ExpireTimeUTC.HasValue) && StartTimeUTC >= ExpireTimeUTC.Value)
            {
                throw new ArgumentException("Timely trigger model exception", "StartTime should be prior to ExpireTime");
            }
        }
    }
}
