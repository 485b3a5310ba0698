/*
 * Runs the scheduler web service end to end. ServiceFixture stores one schedule and one task,
 * starts the service, and then exposes an HttpClient bound to the configured base address. The
 * tests call the service's routes through GetText, Get and Post, and check the replies against
 * SchedulerSettings, ScheduleTaskInfo and ElreVanScheduler. xUnit builds one fixture for the whole
 * class, so every test shares the running service and its store files. Dispose removes the jobs
 * the fixture's keys name and then puts each snapshotted store file back. Jobs run on the
 * scheduler's own threads, so a test that needs a run has to poll the store for it.
 */
using GingerEx.Utilities;
using GingerExLib.Policy;
using GingerExLib.Scheduler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using TeldeRa;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// Stores a schedule and a task, then starts the service as OnStart does, on the test
    /// config's baseAddress. The store files are put back afterwards.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// These ids are the keys for the stored schedule and task, and also for their jobs;
        /// Dispose removes the jobs by the same keys.
        /// </summary>
        public const string ScheduleId = "svc_test_schedule";
        public const string TaskId = "svc_test_task";
        /// <summary>
        /// Taken when the fixture is built, before the service starts, so a LastRunTime later than
        /// this value shows a run made during this test session.
        /// </summary>
        public readonly DateTime Started = DateTime.Now;
        /// <summary>
        /// Relative routes such as "Scheduler/AllSchedules" are resolved against the baseAddress in
        /// the test config, which is the address the service is started on.
        /// </summary>
        public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings["baseAddress"]) };
        /// <summary>
        /// Field initializers run before the constructor body, so this snapshot holds the files as
        /// they were before the test schedule and task are saved. A null value marks a file that
        /// did not exist, and Dispose deletes that file.
        /// </summary>
        private readonly Dictionary<string, string> stores = new[] { "SchedulerSettings.json", "ScheduleTasks.json", "SummaryViewer.json", "MailServerSettings.json", "ScopeConfig.json" }
            .Select(f => Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), f)).ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllText(f) : null);

        /// <summary>
        /// The schedule and task are saved before the service starts, so the start finds them in
        /// the stores and registers their jobs; the first test depends on this order.
        /// </summary>
        public ServiceFixture()
        {
            // Ids may hold '_'. Both repeat every second.
            SchedulerSettings.Save(new GExScheduleInfo
            {
                ScheduleId = ScheduleId,
                ScheduleName = "Service test",
                TriggerDetail = new GExScheduleTrigger { scheduleType = ScheduleType.Interval, intervalUnit = TimeFormat.Seconds, scheduleForEveryNInterval = 1 }
            });
            // With Interval 1 and Seconds, the task's job fires about once a second, so a run
            // appears within the first test's polling window.
            ScheduleTaskInfo.Save(new ScheduleTaskInfo { TaskId = TaskId, TaskName = TaskId, Interval = 1, IntervalUnit = TimeFormat.Seconds });
            GingerExService.GExService.StartWebApiService();
        }

        /// <summary>
        /// The jobs go first, so none of them can write to a store after that store has been put
        /// back. CleanupOldResults is included because the first test finds that task stored once
        /// the service has started.
        /// </summary>
        public void Dispose()
        {
            ElreVanScheduler.RemoveSchedule(ScheduleId);
            ElreVanScheduler.RemoveSchedule(TaskId);
            ElreVanScheduler.RemoveSchedule(GETask.CleanupOldResults.ToString());
            foreach (var store in stores)
            {
                // A null snapshot means the file was not there before the tests, so it is deleted
                // rather than written back empty.
                if (store.Value == null) File.Delete(store.Key); else File.WriteAllText(store.Key, store.Value);
            }
        }

        /// <summary>
        /// Blocks on the async call. GetStringAsync throws on a non-success status, and through
        /// .Result that arrives as an AggregateException, so any route read this way must answer
        /// 2xx.
        /// </summary>
        public string GetText(string route) => Client.GetStringAsync(route).Result;

        /// <summary>
        /// The reply body is parsed as JSON with Newtonsoft; a route returning a bare bool or
        /// string is read with T set to bool or string.
        /// </summary>
        public T Get<T>(string route) => JsonConvert.DeserializeObject<T>(GetText(route));

        /// <summary>
        /// The body is sent as UTF-8 JSON; a null body is serialized as the JSON text null, which
        /// the Remove calls use.
        /// </summary>
        public HttpResponseMessage Post(string route, object body)
        {
            // The response is returned without a status check, so tests can assert error codes
            // such as InternalServerError.
            return Client.PostAsync(route, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
        }
    }

    public partial class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture service;

        /// <summary>
        /// xUnit passes in the single class fixture, so each test uses the already started service.
        /// </summary>
        public ServiceTests(ServiceFixture service) => this.service = service;

        [Fact]
        public void Start_RegistersStoredScheduleAndTask_TheirJobsRun()
        {
            // Both start as null: the lifted comparison schedule?.LastRunTime > Started gives
            // false for null, so the loop keeps polling until the first load.
            GExScheduleInfo schedule = null;
            ScheduleTaskInfo task = null;
            // The loop polls at most 100 times with a 100 ms wait each time (about 10 s) and stops
            // as soon as both the schedule and the task show a run later than Started.
            for (int i = 0; i < 100 && !(schedule?.LastRunTime > service.Started && task?.LastRunTime > service.Started); i++)
            {
                Thread.Sleep(100);
                schedule = SchedulerSettings.Load(ServiceFixture.ScheduleId);
                task = ScheduleTaskInfo.GetScheduleTask(ServiceFixture.TaskId);
            }
            // The schedule is disabled: its job records that and the next run.
            Assert.True(schedule.LastRunTime > service.Started);
            Assert.Equal("Disabled", schedule.Status);
            Assert.True(schedule.NextRunTime > schedule.LastRunTime);
            // A task name that no case handles writes an empty status.
            Assert.True(task.LastRunTime > service.Started);
            Assert.Equal("", task.Status);
            // The start also stores a CleanupOldResults task beside the tasks it read from the
            // store.
            Assert.NotNull(ScheduleTaskInfo.GetScheduleTask(GETask.CleanupOldResults.ToString()));
        }

        [Fact]
        public void Start_AScheduleWithBadTriggerData_TheOnesAfterItAreStillRegistered()
        {
            // The schedule's next run is tomorrow at 09:00, in the future, so its first fire is
            // the start time itself. scheduleForEveryNdays = 0 is the bad data.
            var daily = new GExScheduleTrigger { scheduleType = ScheduleType.Daily, startTimeUTC = DateTime.Today.AddDays(1).AddHours(9), scheduleForEveryNdays = 0 };
            // No ScheduleId is given, so these two are kept and later removed by name. start_bad
            // is saved first, so it is registered ahead of start_good.
            SchedulerSettings.Save(new GExScheduleInfo { ScheduleName = "start_bad", TriggerDetail = daily });
            SchedulerSettings.Save(new GExScheduleInfo { ScheduleName = "start_good", TriggerDetail = new GExScheduleTrigger { scheduleType = ScheduleType.Daily, startTimeUTC = daily.startTimeUTC, scheduleForEveryNdays = 1 } });
            // Start is called again in the same process, which re-reads every stored schedule.
            GingerExService.Scheduler.SchedulerHelper.Start();
            // ?.DateTime drops the offset for the comparison. A missing job gives null, which
            // fails the equality.
            Assert.Equal(daily.startTimeUTC, ElreVanScheduler.GetNextRunTime("start_good")?.DateTime);
            // Clean-up, so the shared store does not carry these schedules into later service
            // starts.
            ElreVanScheduler.RemoveSchedule("start_good");
            SchedulerSettings.Remove("start_bad");
            SchedulerSettings.Remove("start_good");
        }

        [Fact]
        public void SchedulerRoutes_EachTriggerTypeAddsThenUpdatesTheSchedule_RunRemove()
        {
            // Every trigger starts tomorrow, so each first run is in the future whatever time the
            // test runs.
            DateTime tomorrow = DateTime.Today.AddDays(1);
            DateTime secondTuesday = tomorrow;
            while (!(secondTuesday.DayOfWeek == DayOfWeek.Tuesday && (secondTuesday.Day - 1) / 7 == 1)) secondTuesday = secondTuesday.AddDays(1);
            // All twelve months are listed, so neither monthly trigger skips the month its first
            // run falls in.
            var allMonths = Enumerable.Range(1, 12).ToList();
            // Each case pairs a trigger with its expected first run. For the date and weekday
            // triggers this is the start time, because tomorrow is their matching day (the weekly
            // trigger's only day is tomorrow's weekday, and the date trigger uses tomorrow's day).
            // The nth-weekday case expects the second Tuesday found above.
            var cases = new List<(GExScheduleTrigger trigger, DateTime next)>
            {
                (new GExScheduleTrigger { scheduleType = ScheduleType.Daily, startTimeUTC = tomorrow.AddHours(9), scheduleForEveryNdays = 2 }, tomorrow.AddHours(9)),
                (new GExScheduleTrigger { scheduleType = ScheduleType.Once, startTimeUTC = tomorrow.AddHours(10) }, tomorrow.AddHours(10)),
                (new GExScheduleTrigger { scheduleType = ScheduleType.Weekly, startTimeUTC = tomorrow.AddHours(11), scheduleForEveryNweeks = 1, days = { tomorrow.DayOfWeek } }, tomorrow.AddHours(11)),
                (new GExScheduleTrigger { scheduleType = ScheduleType.Monthly, startTimeUTC = tomorrow.AddHours(12), months = allMonths, monthlyType = MonthlyType.Date, scheduleForEveryDateOfMonth = tomorrow.Day }, tomorrow.AddHours(12)),
                (new GExScheduleTrigger { scheduleType = ScheduleType.Monthly, startTimeUTC = tomorrow.AddHours(13), months = allMonths, monthlyType = MonthlyType.WeekDay, scheduleForEveryNthWeekOfMonth = 2, dayofWeek = DayOfWeek.Tuesday }, secondTuesday.AddHours(13)),
            };
            foreach (var (trigger, next) in cases)
            {
                // The same schedule each time: every post after the first updates its job.
                Assert.Equal(HttpStatusCode.NoContent, service.Post("Scheduler/AddorUpdateSchedule", new GExScheduleInfo { ScheduleName = "route_test", TriggerDetail = trigger }).StatusCode);
                GExScheduleInfo stored = service.Get<GExScheduleInfo>("Scheduler/GetSchedulebyName?scheduleName=route_test");
                Assert.Equal(trigger.scheduleType, stored.TriggerDetail.scheduleType);
                // The expected time is compared exactly, so the stored NextRunTime has to be the
                // trigger's own start and not a time computed from now.
                Assert.Equal(next, stored.NextRunTime);
            }
            // An interval schedule with no start first runs one interval from now.
            service.Post("Scheduler/AddorUpdateSchedule", new GExScheduleInfo { ScheduleName = "route_test", TriggerDetail = new GExScheduleTrigger { scheduleType = ScheduleType.Interval, intervalUnit = TimeFormat.Minutes, scheduleForEveryNInterval = 30 } });
            // A 30-minute interval gives a first run about 30 minutes out; the ±1 minute window
            // allows for the time the calls take.
            Assert.InRange(service.Get<GExScheduleInfo>("Scheduler/GetSchedulebyName?scheduleName=route_test").NextRunTime, DateTime.Now.AddMinutes(29), DateTime.Now.AddMinutes(31));
            Assert.Contains(service.Get<List<GExScheduleInfo>>("Scheduler/AllSchedules"), s => s.ScheduleName == "route_test");
            // Data the scheduler refuses (every 0 days) gives an error status, which the app's client reports.
            Assert.Equal(HttpStatusCode.InternalServerError, service.Post("Scheduler/AddorUpdateSchedule", new GExScheduleInfo { ScheduleName = "route_test", TriggerDetail = new GExScheduleTrigger { scheduleType = ScheduleType.Daily } }).StatusCode);

            // RunScheduleNow returns true for a stored schedule; the schedule's job then records
            // "Disabled" as its status, as it does in the first test.
            Assert.True(service.Get<bool>("Scheduler/RunScheduleNow?scheduleName=route_test"));
            Assert.Equal("Disabled", SchedulerSettings.Load("route_test").Status);

            // Remove takes the name from the query string; the body is the JSON null.
            service.Post("Scheduler/Remove?scheduleName=route_test", null);
            // GetNextRunTime returns null once the job is gone from the scheduler.
            Assert.Null(ElreVanScheduler.GetNextRunTime("route_test"));
            Assert.DoesNotContain(service.Get<List<GExScheduleInfo>>("Scheduler/AllSchedules"), s => s.ScheduleName == "route_test");
            // A schedule no longer stored does not run.
            Assert.False(service.Get<bool>("Scheduler/RunScheduleNow?scheduleName=route_test"));

            // A schedule renamed in the app keeps its id: removing it by its name stops its job too.
            service.Post("Scheduler/AddorUpdateSchedule", new GExScheduleInfo { ScheduleId = "route_id", ScheduleName = "route_renamed", TriggerDetail = new GExScheduleTrigger { scheduleType = ScheduleType.Interval, intervalUnit = TimeFormat.Minutes, scheduleForEveryNInterval = 30 } });
            // The route finds the stored schedule by its new name and removes its job under the id
            // "route_id"; the next line checks that.
            service.Post("Scheduler/Remove?scheduleName=route_renamed", null);
            Assert.Null(ElreVanScheduler.GetNextRunTime("route_id"));
        }

        [Fact]
        public void TaskRoutes_RegisterGetRunNowAndDisable()
        {
            // The app stores the task, then posts it.
            var task = new ScheduleTaskInfo { TaskId = "route_task", TaskName = "route_task", Interval = 3, IntervalUnit = TimeFormat.Hours };
            // The stored copy has a 3-hour interval. The posted copy carries only the id and a
            // 2-hour interval, so the job gets 2 hours (a next run about 120 minutes out) while
            // the store keeps 3.
            ScheduleTaskInfo.Save(task);
            service.Post("Scheduler/AddorUpdateScheduleTask", new ScheduleTaskInfo { TaskId = "route_task", Interval = 2, IntervalUnit = TimeFormat.Hours });
            // .Value throws if no next run is set, so this also asserts that the task's job is
            // registered.
            Assert.InRange(service.Get<ScheduleTaskInfo>("Scheduler/GetScheduleTaskById?taskId=route_task").NextRunTime.Value, DateTime.Now.AddMinutes(119), DateTime.Now.AddMinutes(121));
            // An interval the scheduler refuses (0) gives an error status; the task keeps its trigger.
            Assert.Equal(HttpStatusCode.InternalServerError, service.Post("Scheduler/AddorUpdateScheduleTask", new ScheduleTaskInfo { TaskId = "route_task", Interval = 0, IntervalUnit = TimeFormat.Hours }).StatusCode);

            // Run now runs it, then re-registers it with the stored interval.
            ScheduleTaskInfo run = service.Get<ScheduleTaskInfo>("Scheduler/RunScheduleTaskNow?taskId=route_task");
            // This task name matches no case, so the run writes an empty status, as in the first
            // test.
            Assert.Equal("", run.Status);
            Assert.NotNull(run.LastRunTime);
            // About 180 minutes out: the run re-registers the job with the stored 3-hour interval,
            // not the 2 hours posted earlier.
            Assert.InRange(run.NextRunTime.Value, DateTime.Now.AddMinutes(179), DateTime.Now.AddMinutes(181));

            // The stored task object is reused with IsEnabled turned off and posted whole.
            task.IsEnabled = false;
            service.Post("Scheduler/AddorUpdateScheduleTask", task);
            // A disabled task has no job, so its NextRunTime comes back null.
            Assert.Null(service.Get<ScheduleTaskInfo>("Scheduler/GetScheduleTaskById?taskId=route_task").NextRunTime);
        }

        [Fact]
        public void SummaryRoutes_FilterByPolicyIgnoringCase_PathUnderSummary()
        {
            // The summary store is written directly; the fixture's snapshot puts the file back on
            // dispose.
            File.WriteAllText(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "SummaryViewer.json"),
                JsonConvert.SerializeObject(new[] { new PolicyDetail { policyID = "P1" }, new PolicyDetail { policyID = "p2" } }));
            // The query value "p1" matches "P1" regardless of case and does not match "p2", so
            // exactly one policy comes back.
            Assert.Equal(new[] { "P1" }, service.Get<List<PolicyDetail>>("Scheduler/GetSheduleSummary?policyid=p1").Select(p => p.policyID));
            // The route adds ".html" to the file name and places it under the "summary" folder of
            // the executing path.
            Assert.Equal(Path.Combine(StringResolver.ExecutingPath, "summary", "run1.html"), service.Get<string>("Scheduler/GetSummaryPath?fileName=run1"));
        }
    }
}
