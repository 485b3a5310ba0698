/*
 * Schedules a job to repeat every N calendar units from a start time until an optional expiry,
 * using a Quartz calendar-interval trigger. The constructor checks the interval and the times.
 * SetTrigger then registers the job and trigger under names derived from the scheduler id and
 * returns the first fire time.
 */
using System;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;

namespace TeldeRa
{
    public class TimelyTrigger : ElreVanTrigger
    {
        DateTimeOffset StartTimeUTC;
        DateTimeOffset? ExpireTimeUTC;

        IntervalUnit intervalUnit;

        int RunOnEveryNInterval;

        public TimelyTrigger(DateTimeOffset startTimeUTC, IntervalUnit intervalunit, int runOnEveryNInterval, DateTimeOffset? expireTimeUTC)
        {
            intervalUnit = intervalunit;
            RunOnEveryNInterval = runOnEveryNInterval;

            StartTimeUTC = startTimeUTC;
            ExpireTimeUTC = expireTimeUTC;
            Validate();
        }

        internal override DateTimeOffset? SetTrigger(string schedulerId, Type jobType)
        {
            IScheduler sched = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            sched.Start().GetAwaiter().GetResult();

            string jobGroupName = string.Format("Group_{0}", schedulerId);
            string jobName = string.Format("Job_{0}", schedulerId);
            string triggerGroupName = string.Format("TriggerGroup_{0}", schedulerId);
            string triggerName = string.Format("Trigger_{0}", schedulerId);


            JobDetailImpl job = new JobDetailImpl(jobName, jobGroupName, jobType);

            // A calendar interval counts in calendar units, so a monthly step moves by calendar
            // months rather than by a fixed number of days.
            CalendarIntervalTriggerImpl trigger = new CalendarIntervalTriggerImpl(triggerName, triggerGroupName, intervalUnit, RunOnEveryNInterval);

            // Ties the trigger to the job created above by the job's name and group.
            trigger.JobGroup = jobGroupName;
            trigger.JobName = jobName;
            // Missed firings are skipped, and the trigger carries on at its next interval.
            trigger.MisfireInstruction = MisfireInstruction.CalendarIntervalTrigger.DoNothing;

            trigger.StartTimeUtc = StartTimeUTC;
            if (ExpireTimeUTC.HasValue)
            {
                trigger.EndTimeUtc = ExpireTimeUTC.Value;
            }
            DateTimeOffset? NextFireTime = sched.ScheduleJob(job, trigger).GetAwaiter().GetResult();
            return NextFireTime;
        }

        internal override void Validate()
        {
            // An interval of 0 or less is rejected; an expiry, when given, must be strictly later
            // than the start.
            if (RunOnEveryNInterval < 1)
            {
                throw new ArgumentOutOfRangeException("Timely trigger model exception", "RunOnEveryNInterval cannot be specified as 0");
            }
            if (ExpireTimeUTC.HasValue)
            {
                if (StartTimeUTC >= ExpireTimeUTC)
                {
                    throw new ArgumentException("Timely trigger model exception", "StartTime should be prior to ExpireTime");
                }
            }
        }
    }
}
