/*
 * Schedules a Quartz job that fires in chosen months at the time of day taken from the start time.
 * It fires either on listed dates of the month or on chosen weekdays of chosen weeks. A
 * constructor picks the mode and runs Validate, so bad lists or times fail when the object is
 * built. SetTrigger later builds UTC cron expressions, registers one job with one or many triggers
 * on the scheduler, and returns the next fire time. All job and trigger keys are derived from the
 * scheduler id passed to SetTrigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;

namespace TeldeRa
{
    public class MonthlyTrigger : ElreVanTrigger
    {
        DateTimeOffset StartTimeUTC;
        DateTimeOffset? ExpireTimeUTC;

        List<int> SelectedMonths;
        List<int> SelectedDates;

        List<int> SelectedWeeks;
        List<DayOfWeek> SelectedDays;

        /// <summary>
        /// Set only by the week-based constructor; it selects which cron layout SetTrigger builds
        /// and which lists Validate requires.
        /// </summary>
        bool triggerByWeek = false;

        /// <summary>
        /// Date mode: fires on each listed day of the month in each listed month.
        /// </summary>
        public MonthlyTrigger(DateTimeOffset startTimeUTC, List<int> selectedMonths, List<int> selectedDates, DateTimeOffset? expireTimeUTC)
        {
            StartTimeUTC = startTimeUTC;
            SelectedMonths = selectedMonths;
            SelectedDates = selectedDates;
            ExpireTimeUTC = expireTimeUTC;
            Validate();
        }

        /// <summary>
        /// Week mode: each weekday is paired with each week entry, and SetTrigger makes one trigger
        /// per pair.
        /// </summary>
        public MonthlyTrigger(DateTimeOffset startTimeUTC, List<int> selectedMonths, List<int> selectedWeeks, List<DayOfWeek> selectedDays, DateTimeOffset? expireTimeUTC)
        {
            triggerByWeek = true;

            StartTimeUTC = startTimeUTC;

            SelectedMonths = selectedMonths;
            SelectedWeeks = selectedWeeks;
            SelectedDays = selectedDays;

            ExpireTimeUTC = expireTimeUTC;
            Validate();
        }

        /// <summary>
        /// Joins the values with commas for a cron list field, so [1, 4, 7] gives "1,4,7" and an
        /// empty list gives an empty string.
        /// </summary>
        string GetJoinedNumbers(List<int> arg)
        {
            List<string> selectedNumbers = new List<string>();

            foreach (int selectedValue in arg)
            {
                selectedNumbers.Add(selectedValue.ToString());
            }
            return string.Join(",", selectedNumbers.ToArray());
        }

        internal override DateTimeOffset? SetTrigger(string schedulerId, Type jobType)
        {
            DateTimeOffset? NextFireTime = null;
            // Gets the scheduler from a new StdSchedulerFactory and starts it before anything is
            // scheduled on it.
            IScheduler sched = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            sched.Start().GetAwaiter().GetResult();

            // Job keys are Job_{id} in Group_{id}; SchedulerJob cuts the job name after its first
            // '_' to get the id back.
            string jobGroupName = string.Format("Group_{0}", schedulerId);
            string jobName = string.Format("Job_{0}", schedulerId);
            string triggerGroupName = string.Empty;
            string triggerName = string.Empty;

            JobDetailImpl job = new JobDetailImpl(jobName, jobGroupName, jobType);

            if (triggerByWeek)
            {
                List<DateTimeOffset> NextRuns = new List<DateTimeOffset>();
                Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>> JobDict = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>>();

                HashSet<ITrigger> triggers = new HashSet<ITrigger>();

                foreach (DayOfWeek selectedDay in SelectedDays)
                {
                    foreach (int selectedWeek in SelectedWeeks)
                    {
                        // The day name and week number go into the trigger keys, so each day/week
                        // pair gets its own key.
                        triggerGroupName = string.Format("TriggerGroup_{0}_{1}_{2}", schedulerId, selectedDay.ToString(), selectedWeek);
                        triggerName = string.Format("Trigger_{0}_{1}_{2}", schedulerId, selectedDay.ToString(), selectedWeek);

                        // Quartz numbers weekdays from 1 (Sunday) to 7, while DayOfWeek has Sunday
                        // = 0, hence the +1. Monday with week 3 gives "2#3", the third Monday of
                        // the month; a week of -1 gives the slash form "2/7" instead.
                        string daysOfWeek = selectedWeek == -1 ? string.Format("{0}/7", selectedDay.GetHashCode() + 1) : string.Format("{0}#{1}", selectedDay.GetHashCode() + 1, selectedWeek);

                        // Day-of-month is '?' because the weekday field carries the choice; a
                        // start of 08:30:00 UTC with months [1,6], Monday and week 3 gives "0 30 8
                        // ? 1,6 2#3".
                        string triggerCronText = string.Format("{0} {1} {2} ? {3} {4}",
                                                                StartTimeUTC.Second,
                                                                StartTimeUTC.Minute,
                                                                StartTimeUTC.Hour,
                                                                GetJoinedNumbers(SelectedMonths),
                                                                daysOfWeek);

                        CronTriggerImpl trigger = new CronTriggerImpl(triggerName, triggerGroupName, jobName, jobGroupName, triggerCronText);

                        // DoNothing skips missed firings and waits for the next scheduled time;
                        // the UTC zone makes the hour taken from StartTimeUTC count as a UTC hour.
                        trigger.MisfireInstruction = MisfireInstruction.CronTrigger.DoNothing;
                        trigger.TimeZone = TimeZoneInfo.Utc;

                        if (ExpireTimeUTC.HasValue)
                        {
                            trigger.EndTimeUtc = ExpireTimeUTC.Value;
                        }

                        // The start time is set only in week mode, and no firing happens before
                        // it.
                        trigger.StartTimeUtc = StartTimeUTC;

                        triggers.Add(trigger);
                    }
                }

                JobDict.Add(job, triggers);

                // Registers the job with all its triggers in one call; false means existing job or
                // trigger keys are not replaced.
                sched.ScheduleJobs(JobDict, false).GetAwaiter().GetResult();

                // Keeps the fire times later than now, converted to local time, and returns the
                // earliest. If none qualify, NextFireTime keeps the value from the last trigger
                // looked at.
                foreach (ITrigger trigger in triggers)
                {
                    NextFireTime = trigger.GetNextFireTimeUtc();
                    if (NextFireTime.HasValue)
                    {
                        if (NextFireTime.Value.ToLocalTime() > DateTime.Now)
                        {
                            NextRuns.Add(NextFireTime.Value.ToLocalTime());
                        }
                    }
                }

                if (NextRuns.Count > 0)
                {
                    NextFireTime = NextRuns.Min();
                }
            }
            else
            {
                triggerGroupName = string.Format("TriggerGroup_{0}", schedulerId);
                triggerName = string.Format("Trigger_{0}", schedulerId);

                // The weekday field is '?' since dates are given; dates [1,15] and months [1,6] at
                // 08:30:00 give "0 30 8 1,15 1,6 ?".
                string triggerCronText = string.Format("{0} {1} {2} {3} {4} ?",
                                                        StartTimeUTC.Second,
                                                        StartTimeUTC.Minute,
                                                        StartTimeUTC.Hour,
                                                        GetJoinedNumbers(SelectedDates),
                                                        GetJoinedNumbers(SelectedMonths));

                CronTriggerImpl trigger = new CronTriggerImpl(triggerName, triggerGroupName, jobName, jobGroupName, triggerCronText);

                trigger.MisfireInstruction = MisfireInstruction.CronTrigger.DoNothing;
                trigger.TimeZone = TimeZoneInfo.Utc;

                if (ExpireTimeUTC.HasValue)
                {
                    trigger.EndTimeUtc = ExpireTimeUTC.Value;
                }

                // ScheduleJob yields the trigger's first fire time, which is returned here in
                // local time.
                NextFireTime = sched.ScheduleJob(job, trigger).GetAwaiter().GetResult().ToLocalTime();
            }
            return NextFireTime;
        }

        internal override void Validate()
        {
            // Months are required in both modes; a null list and an empty list raise different
            // exception types.
            if (SelectedMonths == null)
            {
                throw new ArgumentNullException("Monthly trigger model exception", "SelectedMonths List is not defined");
            }
            else if (SelectedMonths.Count == 0)
            {
                throw new ArgumentException("Monthly trigger model exception", "Monthly trigger SelectedMonths List count is 0");
            }

            if (ExpireTimeUTC.HasValue)
            {
                if (StartTimeUTC >= ExpireTimeUTC.Value)
                {
                    throw new ArgumentException("Timely trigger model exception", "StartTime should be prior to ExpireTime");
                }
                // The expiry must be at least 32 days after the start; for example, the 1st to the
                // 31st of a 31-day month is 30 days and throws.
                if ((ExpireTimeUTC.Value - StartTimeUTC).TotalDays < 32)
                {
                    throw new ArgumentException("Timely trigger model exception", "StartTime and ExpireTime should be of the same month");
                }
            }
            // Week mode needs both the week list and the weekday list; date mode needs the date
            // list.
            if (triggerByWeek)
            {
                if (SelectedWeeks == null)
                {
                    throw new ArgumentNullException("Monthly trigger model exception", "SelectedWeek List is not defined");
                }
                else if (SelectedWeeks.Count == 0)
                {
                    throw new ArgumentException("Monthly trigger model exception", "Monthly trigger SelectedWeek List count is 0");
                }

                if (SelectedDays == null)
                {
                    throw new ArgumentNullException("Monthly trigger model exception", "SelectedDays List is not defined");
                }
                else if (SelectedDays.Count == 0)
                {
                    throw new ArgumentException("Monthly trigger model exception", "Monthly trigger SelectedDays List count is 0");
                }
            }
            else
            {
                if (SelectedDates == null)
                {
                    throw new ArgumentNullException("Monthly trigger model exception", "SelectedDates List is not defined");
                }
                else if (SelectedDates.Count == 0)
                {
                    throw new ArgumentException("Monthly trigger model exception", "Monthly trigger SelectedDates List count is 0");
                }
            }
        }
    }
}
