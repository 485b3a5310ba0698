using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using System;

namespace TeldeRa
{

    /// <summary>
    /// Trigger runs once every n day (Example: Every 3 days)
    /// </summary>
    public class DailyTrigger : ElreVanTrigger
    {
        DateTimeOffset StartTimeUTC;
        DateTimeOffset? ExpireTimeUTC;
        /// <summary>
        /// Step in calendar days between runs; Validate rejects values below 1.
        /// </summary>
        int RunOnEveryNDay;

        /// <summary>
        /// Constructor to setup Daily based triggers;
        /// </summary>
        /// <param name="startTimeUTC">Start the job from the date time</param>
        /// <param name="expireTimeUTC">Expire the job from the date time</param>
        /// <param name="runOnEveryNday">Run on every n day</param>
        public DailyTrigger(DateTimeOffset startTimeUTC, int runOnEveryNday, DateTimeOffset? expireTimeUTC)
        {
            RunOnEveryNDay = runOnEveryNday;
            StartTimeUTC = startTimeUTC;
            ExpireTimeUTC = expireTimeUTC;
            Validate();
        }

        /// <summary>
        /// Constructor to set this job to run every day
        /// </summary>
        /// <param name="startTimeUTC">Start the job from the date time</param>
        /// <param name="expireTimeUTC">Expire the job from the date time</param>
        public DailyTrigger(DateTimeOffset startTimeUTC, DateTimeOffset? expireTimeUTC)
        {
            RunOnEveryNDay = 1;
            StartTimeUTC = startTimeUTC;
            ExpireTimeUTC = expireTimeUTC;
            Validate();
        }

        /// <summary>
        /// Unlike CustomTrigger, this schedules even when the start time has already passed.
        /// </summary>
        internal override DateTimeOffset? SetTrigger(string schedulerId, Type jobType)
        {
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            scheduler.Start().GetAwaiter().GetResult();

            string groupId = string.Format(Properties.Resources.JOBTRIGGERGROUPID, schedulerId);
            string jobId = string.Format(Properties.Resources.JOBTRIGGERNAMEID, schedulerId);
            string triggerGroupId = string.Format(Properties.Resources.TRIGGERGROUPID, schedulerId);
            string triggerId = string.Format(Properties.Resources.TRIGGERIDSTRING, schedulerId);
            IJobDetail job = new JobDetailImpl(jobId, groupId, jobType);

            // Steps by whole calendar days from StartTimeUTC: with N 3 and a start on the 1st at
            // 13:00, it fires on the 1st, 4th and 7th at 13:00.
            var trigger = new CalendarIntervalTriggerImpl(triggerId, triggerGroupId, IntervalUnit.Day, RunOnEveryNDay)
            {
                JobGroup = groupId,
                JobName = jobId,
                MisfireInstruction = MisfireInstruction.CalendarIntervalTrigger.DoNothing,
                StartTimeUtc = this.StartTimeUTC
            };
            // With no expiry, EndTimeUtc stays unset and the trigger repeats without end.
            if (this.ExpireTimeUTC.HasValue)
            {
                trigger.EndTimeUtc = this.ExpireTimeUTC.Value;
            }

            return scheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        }

        internal override void Validate()
        {
            if (RunOnEveryNDay < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(RunOnEveryNDay), Properties.Resources.INVALIDREPEATINMONTH);
            }
            // A null expiry means no end; an expiry equal to the start is rejected as well as an
            // earlier one.
            if (this.ExpireTimeUTC != null && this.StartTimeUTC >= this.ExpireTimeUTC)
            {
                throw new ArgumentException(Properties.Resources.INVALIDENDTIME, nameof(ExpireTimeUTC));
            }
        }
    }
}
