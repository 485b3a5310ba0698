using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using System;

namespace TeldeRa
{

    /// <summary>
    /// Trigger runs once every N time period for a specific date-time range. 
    /// Example: Every 2 hour starting from 2018-12-09 13:00:00 to 2099-01-01 13:00:00
    /// </summary>
    public class CustomTrigger : ElreVanTrigger
    {
        DateTimeOffset StartTimeUTC;
        DateTimeOffset? ExpireTimeUTC;
        TimeSpan TimeSpan;
        /// <summary>
        /// -1 is Quartz's repeat-indefinitely count; the constructor always overwrites it with the
        /// caller's value.
        /// </summary>
        int RepeatCount = -1;

        /// <summary>
        /// Constructor to setup custom based triggers;
        /// </summary>
        /// <param name="startTimeUTC">Start Time to invoke the jobs</param>
        /// <param name="TimeSpan">Run This Job every n time span</param>
        /// <param name="expireTimeUTC">Expire date time to stop job invocation</param>
        /// <param name="repeatCount">no values if it runs every n timespan for ever</param>
        public CustomTrigger(DateTimeOffset startTimeUTC, DateTimeOffset? expireTimeUTC, TimeSpan timeSpan, int repeatCount)
        {
            StartTimeUTC = startTimeUTC;
            ExpireTimeUTC = expireTimeUTC;
            TimeSpan = timeSpan;
            RepeatCount = repeatCount;
            Validate();
        }


        internal override DateTimeOffset? SetTrigger(string schedulerId, Type jobType)
        {
            DateTimeOffset? result = null;
            // Only a start later than now is scheduled; a start at or before now schedules nothing
            // and returns null.
            if (StartTimeUTC.ToLocalTime().DateTime > System.DateTime.Now)
            {
                IScheduler scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
                scheduler.Start().GetAwaiter().GetResult();

                // Keys come from schedulerId through resource format strings, and
                // ElreVanScheduler rebuilds the job key with the same formats, so they must stay
                // in step.
                string groupId = string.Format(Properties.Resources.JOBTRIGGERGROUPID, schedulerId);
                string jobId = string.Format(Properties.Resources.JOBTRIGGERNAMEID, schedulerId);
                string triggerGroupId = string.Format(Properties.Resources.TRIGGERGROUPID, schedulerId);
                string triggerId = string.Format(Properties.Resources.TRIGGERIDSTRING, schedulerId);

                IJobDetail job = new JobDetailImpl(jobId, groupId, jobType);
                // Fires at StartTimeUTC, then every TimeSpan, until RepeatCount repeats are used
                // or ExpireTimeUTC passes.
                ITrigger trigger = new SimpleTriggerImpl(triggerId, triggerGroupId, StartTimeUTC, ExpireTimeUTC, RepeatCount, TimeSpan);
                result = scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
            }
            return result;
        }

        internal override void Validate()
        {
            if (ExpireTimeUTC.HasValue && StartTimeUTC >= ExpireTimeUTC.Value)
            {
                throw new ArgumentException(Properties.Resources.INVALIDENDTIME, nameof(ExpireTimeUTC));
            }

            // A zero interval cannot be used for a repeating simple trigger.
            if (TimeSpan.TotalMilliseconds.Equals(0.0))
            {
                throw new ArgumentException(Properties.Resources.INVALIDREPEATMINUTEONCE, nameof(TimeSpan));
            }
        }
    }
}
