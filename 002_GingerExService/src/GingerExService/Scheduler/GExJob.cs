/*
 * Scheduler job that runs the schedule with the given id immediately through SchedulerHelper; any
 * exception is swallowed without logging.
 */
using GingerEx.Utilities;
using System.Runtime.CompilerServices;

namespace GingerExService.Scheduler
{
    public class GExJob : TeldeRa.SchedulerJob
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Run(string schedulerId)
        {
            try
            {

                SchedulerHelper.RunScheduleNow(schedulerId);
            }
            catch
            {

            }
        }
    }
}
