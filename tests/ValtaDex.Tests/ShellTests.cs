/*
 * Adds a daily CSV report schedule through SchedulerApi, reads it back by name, checks its file
 * type and next run time, and removes it again. The class belongs to the PlannerReport collection,
 * so xUnit does not run it in parallel with other tests of that collection.
 */
using GExService.Scheduler;
using GingerEx.Utilities;
using GingerExLib.Scheduler;
using System;
using System.Linq;
using Xunit;

namespace ValtaDex.Tests
{
    [Collection("PlannerReport")]
    public class ShellTests
    {
        [Fact]
        public void Scheduler_ReportScheduleStoredAndRemovedThroughTheService()
        {
            // As the scheduling form saves it: a daily CSV of the plans, mailed to no one.
            var schedule = new GExScheduleInfo
            {
                ScheduleName = "Plans daily",
                Enable = true,
                TriggerDetail = new GExScheduleTrigger { scheduleType = ScheduleType.Daily, startTimeUTC = DateTime.UtcNow.AddHours(1), scheduleForEveryNdays = 1 },
                ScheduleDetail = new GExScheduleDetail { fileType = FileType.Csv, SelectedReports = { new ReportInfo { ReportID = "PlanData", ReportName = "PlanData" } } }
            };
            SchedulerApi.AddorUpdateSchedule(schedule);
            GExScheduleInfo stored = SchedulerApi.AllSchedules().Single(s => s.ScheduleName == "Plans daily");
            Assert.Equal(FileType.Csv, stored.ScheduleDetail.fileType);
            // The trigger starts one hour ahead, and NextRunTime is compared with local
            // DateTime.Now, so the next run must fall inside the two-hour window.
            Assert.InRange(stored.NextRunTime, DateTime.Now, DateTime.Now.AddHours(2));

            // Removal is by schedule name, the same key the lookup used.
            SchedulerApi.RemoveSchedule("Plans daily");
            Assert.DoesNotContain(SchedulerApi.AllSchedules(), s => s.ScheduleName == "Plans daily");
        }
    }
}
