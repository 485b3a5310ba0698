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

        public DateTimeOffset? NextRunTime
        {
            get
            {
                if (!nextRunTimeCalculated)
                {
                    if (jobContext != null)
                    {
                        IScheduler sched = new StdSchedulerFactory().GetScheduler();
                        string jobName = string.Format("Job_{0}", schedulerId);
                        JobKey key = new JobKey(string.Format("Group_{0}", schedulerId), jobName);

                        IList<ITrigger> triggers = sched.GetTriggersOfJob(key);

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

        void ExecuteJob(IJobExecutionContext context)
        {
            schedulerId = context.JobDetail.Key.Name.Split(new char[] { '_' })[1];
            Run(schedulerId);
        }

        public void Execute(IJobExecutionContext context)
        {
            ExecuteJob(context);
        }

        public abstract void Run(string schedulerId);
    }
}
