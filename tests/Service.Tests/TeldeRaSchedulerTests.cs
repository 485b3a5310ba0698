using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using TeldeRa;
using Xunit;

namespace Service.Tests
{
    public class RecordingJob : SchedulerJob
    {
        public static readonly ConcurrentQueue<string> Runs = new ConcurrentQueue<string>();
        public override void Run(string schedulerId) => Runs.Enqueue(schedulerId);
    }

    [Collection("Quartz")]
    public class TeldeRaSchedulerTests
    {
        static DateTimeOffset Tomorrow(int hour) => new DateTimeOffset(DateTime.Today.AddDays(1).AddHours(hour));

        static bool WaitForRun(string id, int count = 1)
        {
            for (int i = 0; i < 100; i++)
            {
                int n = 0;
                foreach (var r in RecordingJob.Runs) if (r == id) n++;
                if (n >= count) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void OnceTrigger_RunsJobWithItsId()
        {
            var at = DateTimeOffset.Now.AddSeconds(1);
            var first = ElreVanScheduler.AddSchedule("once1", typeof(RecordingJob), new OnceTrigger(at));
            Assert.Equal(at.ToUnixTimeSeconds(), first.Value.ToUnixTimeSeconds());
            Assert.True(WaitForRun("once1"));
            // A run time in the past schedules nothing.
            Assert.Null(ElreVanScheduler.AddSchedule("once2", typeof(RecordingJob), new OnceTrigger(DateTimeOffset.Now.AddMinutes(-1))));
        }

        [Fact]
        public void CustomTrigger_RepeatsAtItsInterval()
        {
            var start = DateTimeOffset.Now.AddSeconds(1);
            var first = ElreVanScheduler.AddSchedule("custom1", typeof(RecordingJob), new CustomTrigger(start, null, TimeSpan.FromSeconds(1), 1));
            Assert.Equal(start, first);
            Assert.True(WaitForRun("custom1", 2));
        }

        [Fact]
        public void DailyTrigger_FirstFireIsStartThenEveryNDays()
        {
            var start = Tomorrow(9);
            Assert.Equal(start, ElreVanScheduler.AddSchedule("daily1", typeof(RecordingJob), new DailyTrigger(start, 3, null)));
            Assert.Equal(start, ElreVanScheduler.GetNextRunTime("daily1"));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DailyTrigger(start, 0, null));
            Assert.Throws<ArgumentException>(() => new DailyTrigger(start, start));
        }

        [Fact]
        public void TimelyTrigger_FiresAtStart()
        {
            var start = Tomorrow(10);
            Assert.Equal(start, ElreVanScheduler.AddSchedule("timely1", typeof(RecordingJob), new TimelyTrigger(start, Quartz.IntervalUnit.Minute, 30, null)));
            Assert.Equal(start, ElreVanScheduler.GetNextRunTime("timely1"));
        }

        [Fact]
        public void WeeklyTrigger_EveryWeekAndEveryNWeeks()
        {
            var start = Tomorrow(11);
            var days = new List<DayOfWeek> { start.DayOfWeek };
            Assert.Equal(start, ElreVanScheduler.AddSchedule("weekly1", typeof(RecordingJob), new WeeklyTrigger(start, days, null)));
            Assert.Equal(start, ElreVanScheduler.AddSchedule("weekly2", typeof(RecordingJob), new WeeklyTrigger(start, days, 2, null)));
            Assert.Equal(start, ElreVanScheduler.GetNextRunTime("weekly2"));
            Assert.Throws<ArgumentException>(() => new WeeklyTrigger(start, new List<DayOfWeek>(), null));
        }

        [Fact]
        public void MonthlyTrigger_ByDateAndByNthWeekday()
        {
            var allMonths = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            var start = Tomorrow(12);
            var byDate = ElreVanScheduler.AddSchedule("monthly1", typeof(RecordingJob), new MonthlyTrigger(start, allMonths, new List<int> { start.Day }, null));
            Assert.Equal(start, byDate);

            // Second Tuesday of the month at 12:00, from tomorrow on.
            var expected = DateTime.Today.AddDays(1);
            while (!(expected.DayOfWeek == DayOfWeek.Tuesday && (expected.Day - 1) / 7 == 1)) expected = expected.AddDays(1);
            var byWeek = ElreVanScheduler.AddSchedule("monthly2", typeof(RecordingJob),
                new MonthlyTrigger(start, allMonths, new List<int> { 2 }, new List<DayOfWeek> { DayOfWeek.Tuesday }, null));
            Assert.Equal(new DateTimeOffset(expected.AddHours(12)), byWeek);
            Assert.Throws<ArgumentException>(() => new MonthlyTrigger(start, new List<int>(), new List<int> { 1 }, null));
        }

        [Fact]
        public void UpdateReplacesTrigger_RemoveClearsIt()
        {
            ElreVanScheduler.AddSchedule("upd1", typeof(RecordingJob), new DailyTrigger(Tomorrow(13), null));
            var later = Tomorrow(14);
            Assert.Equal(later, ElreVanScheduler.UpdateSchedule("upd1", typeof(RecordingJob), new DailyTrigger(later, null)));
            Assert.Equal(later, ElreVanScheduler.GetNextRunTime("upd1"));
            ElreVanScheduler.RemoveSchedule("upd1");
            Assert.Null(ElreVanScheduler.GetNextRunTime("upd1"));
            // Only direct subclasses of SchedulerJob are accepted.
            Assert.Throws<ArgumentException>(() => ElreVanScheduler.AddSchedule("bad", typeof(string), new DailyTrigger(later, null)));
        }
    }
}
