using System;

namespace GingerExLib.Scheduler
{
    /// <summary>
    /// Runs one report schedule: generates its reports, sends, stores and notifies them, and
    /// records the run. The steps are written with the scheduled-reports work.
    /// </summary>
    public class SchdedulerRunNow
    {
        private readonly GExScheduleInfo scheduleInfo;
        private readonly string scheduleName;

        public SchdedulerRunNow(GExScheduleInfo scheduleInfo, string scheduleName)
        {
            this.scheduleInfo = scheduleInfo;
            this.scheduleName = scheduleName;
        }

        public void GenerateReports() => throw new NotImplementedException();

        public void SendReports(string scheduleName) => throw new NotImplementedException();

        public void StoreReports() => throw new NotImplementedException();

        public void SendPath(string scheduleName) => throw new NotImplementedException();

        public void UpdateScheduleStatus(string scheduleName) => throw new NotImplementedException();
    }
}
