/*
 * Scheduler job that runs one scheduled task by id; on failure it logs the task id at Error and
 * then logs the exception itself.
 */
using ElreVan.Utilities;
using System;
using System.Runtime.CompilerServices;

namespace GingerExService.Scheduler
{
    public class GExScheduleTask : TeldeRa.SchedulerJob
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Run(string taskId)
        {
            try
            {
                ScheduleTaskUtil.RunThisTask(taskId);
            }
            catch (Exception ex)
            {
                Tracer.LogCriticalInfo("Failed to Run Task :" + taskId);
                Tracer.LogException(ex);
            }
        }

    }
}
