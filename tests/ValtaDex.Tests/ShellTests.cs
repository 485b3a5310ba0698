using GExService.Scheduler;
using GingerEx.Utilities;
using GingerExLib.Scheduler;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ValtaDex.Tests
{
    [Collection("PlannerReport")]
    public class ShellTests
    {
        [Fact]
        public void Scheduler_ReportScheduleStoredRunAndRemovedThroughTheService()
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
            Assert.InRange(stored.NextRunTime, DateTime.Now, DateTime.Now.AddHours(2));

            string store = Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", "Plans daily");
            if (Directory.Exists(store))
                Directory.Delete(store, true);
            Assert.True(SchedulerApi.RunScheduleNow("Plans daily"));
            Assert.Equal("Sucess", SchedulerApi.AllSchedules().Single(s => s.ScheduleName == "Plans daily").Status);
            Assert.Single(Directory.GetFiles(store, "PlanData_*.csv"));

            SchedulerApi.RemoveSchedule("Plans daily");
            Assert.DoesNotContain(SchedulerApi.AllSchedules(), s => s.ScheduleName == "Plans daily");
        }

        [Fact]
        public void Resources_BitmapsWithOddNamesAndTextsLoad()
        {
            // The tiles, menus and about box read these; the resource names hold spaces and brackets.
            Assert.Equal(16, Properties.Resources.bookmark_plus.Width);
            Assert.NotNull(Properties.Resources.ResourceManager.GetObject("help2 (2)"));
            Assert.Equal("GingerEx", Properties.Resources.GingerExTitle);
        }
    }
}
