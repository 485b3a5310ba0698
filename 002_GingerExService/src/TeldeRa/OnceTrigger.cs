/*
 * Schedules a job to run a single time at a given moment, using a one-shot Quartz simple trigger.
 */
using System;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;

namespace TeldeRa
{
    public class OnceTrigger : ElreVanTrigger
    {
        internal DateTimeOffset RunTime;

        public OnceTrigger(DateTimeOffset runTime)
        {
            RunTime = runTime;
            Validate();
        }

        internal override DateTimeOffset? SetTrigger(string schedulerId, Type jobType)
        {
            DateTimeOffset? NextFireTime = null;
            // A run time that is not later than now, compared in local time, schedules nothing and
            // returns null.
            if (RunTime.ToLocalTime().DateTime > DateTime.Now)
            {
                IScheduler sched = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
                sched.Start().GetAwaiter().GetResult();
                string jobGroupName = string.Format("Group_{0}", schedulerId);
                string jobName = string.Format("Job_{0}", schedulerId);
                string triggerGroupName = string.Format("TriggerGroup_{0}", schedulerId);
                string triggerName = string.Format("Trigger_{0}", schedulerId);
                JobDetailImpl job = new JobDetailImpl(jobName, jobGroupName, jobType);
                // A null end time, a repeat count of 0 and a zero interval make the trigger fire
                // once, at RunTime.
                SimpleTriggerImpl trigger = new SimpleTriggerImpl(triggerName, triggerGroupName, RunTime, null, 0, TimeSpan.Zero);

                NextFireTime = sched.ScheduleJob(job, trigger).GetAwaiter().GetResult();
            }
            return NextFireTime;
        }

        /// <summary>
        /// There is nothing to check here: any run time is accepted, and past times are dealt with
        /// in SetTrigger.
        /// </summary>
        internal override void Validate()
        {
            return;
        }
    }
}
