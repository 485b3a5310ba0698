/*
 * Base class for jobs run by the Quartz scheduler. When fired, it gets the scheduler id back from
 * the job key and hands it to the subclass's Run. It can also report the job's next fire time by
 * reading back each trigger registered under that id's job key.
 */
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldeRa
{
    public abstract class SchedulerJob : IJob
    {
        IJobExecutionContext jobContext;
        public string schedulerId;

        private bool nextRunTimeCalculated = false;
        private DateTimeOffset? nextRun;

        /// <summary>
        /// Looks up job Job_{id} in Group_{id}, collects each trigger's next UTC fire time and
        /// returns the earliest; when no context is held, nextRun is returned as it stands.
        /// </summary>
        public DateTimeOffset? NextRunTime
        {
            get
            {
                if (!nextRunTimeCalculated)
                {
                    if (jobContext != null)
                    {
                        IScheduler sched = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
                        string jobName = string.Format("Job_{0}", schedulerId);
                        JobKey key = new JobKey(jobName, string.Format("Group_{0}", schedulerId));

                        var triggers = sched.GetTriggersOfJob(key).GetAwaiter().GetResult();

                        List<DateTimeOffset> NextRuns = new List<DateTimeOffset>();

                        foreach (ITrigger trigger in triggers)
                        {
                            nextRun = trigger.GetNextFireTimeUtc();
                            if (nextRun.HasValue)
                            {
                                NextRuns.Add(nextRun.Value);
                            }
                        }

                        if (NextRuns.Count > 0)
                        {
                            nextRun = NextRuns.Min();
                        }
                    }
                }

                return nextRun;
            }
        }

        protected SchedulerJob()
        {
            schedulerId = string.Empty;
        }

        /// <summary>
        /// For a job named Job_a_b, IndexOf finds index 3, so the id becomes "a_b".
        /// </summary>
        void ExecuteJob(IJobExecutionContext context)
        {
            // The key is "Job_{id}"; the id may itself hold '_'.
            schedulerId = context.JobDetail.Key.Name.Substring(context.JobDetail.Key.Name.IndexOf('_') + 1);
            Run(schedulerId);
        }

        /// <summary>
        /// Run executes synchronously inside Execute, and only then is a completed task returned,
        /// so Quartz sees the job as finished once Run returns.
        /// </summary>
        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            ExecuteJob(context);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public abstract void Run(string schedulerId);
    }
}
