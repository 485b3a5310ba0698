/*
 * Argument checks of the TeldeRa scheduler's triggers and of AddSchedule. RecordingJob is a
 * SchedulerJob whose Run does nothing, so adding a schedule never runs any work.
 */
using System;
using System.Collections.Generic;
using TeldeRa;
using Xunit;

namespace Service.Tests
{
    public class RecordingJob : SchedulerJob
    {
        public override void Run(string schedulerId) { }
    }

    public class TeldeRaSchedulerTests
    {
        [Fact]
        public void Triggers_RefusePastRunsEmptyChoicesAndOtherJobTypes()
        {
            // Each trigger's run times are checked through the service's schedule routes (ServiceTests).
            var start = new DateTimeOffset(DateTime.Today.AddDays(1).AddHours(9));
            // A once trigger whose time is already past adds nothing; AddSchedule returns null
            // rather than throwing.
            Assert.Null(ElreVanScheduler.AddSchedule("once_past", typeof(RecordingJob), new OnceTrigger(DateTimeOffset.Now.AddMinutes(-1))));
            // An interval of 0 days is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new DailyTrigger(start, 0, null));
            Assert.Throws<ArgumentException>(() => new DailyTrigger(start, start));
            Assert.Throws<ArgumentException>(() => new WeeklyTrigger(start, new List<DayOfWeek>(), null));
            Assert.Throws<ArgumentException>(() => new MonthlyTrigger(start, new List<int>(), new List<int> { 1 }, null));
            // Only direct subclasses of SchedulerJob are accepted.
            Assert.Throws<ArgumentException>(() => ElreVanScheduler.AddSchedule("bad", typeof(string), new DailyTrigger(start, null)));
        }
    }
}
