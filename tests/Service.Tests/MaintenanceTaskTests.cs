using ElreVan.Utilities;
using GingerEx.Database;
using GingerEx.Utilities;
using GingerExLib.Scheduler;
using GingerExLib.Settings;
using GingerExService.Scheduler;
using GraphStandIn;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerAddIn.Consent;
using PlannerLib.BE;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using File = System.IO.File;
using System.Linq;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// The Graph stand-in on GraphBaseAddress (App.config), Megan signed in with a plan of her group; the
    /// task store, the sign-in and the synced rows are put back afterwards.
    /// </summary>
    public class PlannerStandInFixture : IDisposable
    {
        private readonly GraphStandInServer server = new GraphStandInServer(new Uri(GraphApi.BaseAddress).GetLeftPart(UriPartial.Authority));
        private readonly string tasksFile = Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "ScheduleTasks.json");
        private readonly string tasksStore;
        /// <summary>
        /// Kept public so that a test which clears the sign-in can hand the same token back to
        /// GraphApi.
        /// </summary>
        public readonly O365AuthInfo SignIn = AuthenticationHelper.GetTokenForUser("megan@contoso.com", "secret");
        public readonly PlannerPlan Plan;

        public PlannerStandInFixture()
        {
            // A null snapshot means the file did not exist; Dispose then deletes the file rather
            // than rewriting it.
            tasksStore = File.Exists(tasksFile) ? File.ReadAllText(tasksFile) : null;
            // Every later GraphApi call uses this static login, so it has to be set before the
            // group is added.
            GraphApi.LoginInfo = SignIn;
            Group group = GraphApi.AddGroup(new Group { DisplayName = "Launch team", MailNickname = "launch", GroupTypes = new[] { "Unified" }, MailEnabled = true });
            // The account becomes a member of its new group, and the plan below gets the group as
            // its owner.
            GraphApi.AddGroupMember(group.Id, GraphApi.GetMe());
            Plan = GraphApi.AddNewPlan(new PlannerPlan { Owner = group.Id, Title = "Launch" });
        }

        public void Dispose()
        {
            // Deletes only the rows synced for this fixture's plan, so rows of other plans in the
            // default database stay.
            DBManager.RunQuery(DBManager.DefaultDatabaseName, "DELETE FROM PlannerTask WHERE PlanId = @plan", new Dictionary<string, object> { { "@plan", Plan.Id } });
            O365AuthInfo.Save(null);
            // Restores the task store exactly as it was before the fixture, including its absence.
            if (tasksStore == null) File.Delete(tasksFile); else File.WriteAllText(tasksFile, tasksStore);
            server.Dispose();
        }

        /// <summary>Stores an enabled task of this kind and runs it as the service does; gives it as stored after.</summary>
        public static ScheduleTaskInfo Run(string taskName, object configuration = null)
        {
            // TaskId and TaskName are both the task type's name, which is the key GetScheduleTask
            // reads back. With no configuration, SerializeObject(null) stores the JSON text null.
            ScheduleTaskInfo.Save(new ScheduleTaskInfo { TaskId = taskName, TaskName = taskName, Configuration = JsonConvert.SerializeObject(configuration) });
            // The status is read straight after this call, so the test relies on the run having
            // finished by the time it returns.
            ScheduleTaskUtil.RunThisTask(taskName);
            return ScheduleTaskInfo.GetScheduleTask(taskName);
        }
    }

    /// <summary>
    /// The tests of this class share one PlannerStandInFixture, so every task they add lands in the
    /// same plan.
    /// </summary>
    public class MaintenanceTaskTests : IClassFixture<PlannerStandInFixture>
    {
        private readonly PlannerStandInFixture standIn;

        public MaintenanceTaskTests(PlannerStandInFixture standIn) => this.standIn = standIn;

        [Fact]
        public void PlannerDataSync_WritesTheTasksOfTheAccountsPlansIntoPlannerTask()
        {
            string planId = standIn.Plan.Id;
            // The bucket's name reaches the view's BucketName column for the task placed in it.
            PlannerBucket bucket = GraphApi.AddBucket(new PlannerBucket { PlanId = planId, Name = "To do" });
            // The plan's custom field "Risk", kept in its settings task.
            var settings = new PlannerCustomSettings();
            // The id cf1 links this field definition to the value stored in a task's description
            // further down.
            settings.plannerTemplate.CustomFields.Add(new CustomField { Id = "cf1", DisplayName = "Risk" });
            // The settings task is an ordinary task of the plan; the sync keeps it too, which is
            // why three titles come back.
            PlannerTask2 settingsTask = GraphApi.AddTask(new PlannerTask2 { PlanId = planId, Title = "A4P Custom Fields", PercentComplete = 100 });
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetail(settingsTask.Id, true), new PlannerTaskDetails { Description = PlannerCustomSettings.GetDescriptionForCustomSettings(settings) });
            var assignments = new PlannerAssignments();
            assignments.AddAssignee(GraphApi.GetMe().Id);
            // With PercentComplete 50 the view reports "In progress". The due date is given in UTC
            // and is compared as local time further down.
            PlannerTask2 hall = GraphApi.AddTask(new PlannerTask2 { PlanId = planId, BucketId = bucket.Id, Title = "Book the hall", PercentComplete = 50, Assignments = assignments, DueDateTime = new DateTimeOffset(2030, 1, 2, 12, 0, 0, TimeSpan.Zero) });
            // One description carries both the plain text and the custom value. The view splits
            // them back into Description ("Seats 80") and the [CF]Risk column ("high").
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetail(hall.Id, true), new PlannerTaskDetails { Description = PMUtil.SetCustomFieldValuesInDescription("Seats 80", new Dictionary<string, object> { { "cf1", "high" } }) });
            // CreateTask takes the hall task as its second argument; the assertions show the sync
            // records that task as the parent. .Result blocks until the creation finishes.
            PlannerTask2 deposit = GraphApi.CreateTask(new PlannerTask2 { PlanId = planId, Title = "Pay the deposit" }, hall).Result;

            Assert.Equal(Tracer.LogSuccess, PlannerStandInFixture.Run(ScheduleTaskType.PlannerDataSync).Status);

            // ToDictionary throws on a repeated title, so every title in the plan has to be unique
            // for this lookup.
            Dictionary<string, DataRow> rows = DBManager.GetData(DBManager.DefaultDatabaseName, "SELECT * FROM [dbo].[vw_PlannerTask] WHERE PlanId = @plan", new Dictionary<string, object> { { "@plan", planId } })
                .Rows.Cast<DataRow>().ToDictionary(r => (string)r["Title"]);
            Assert.Equal(new[] { "A4P Custom Fields", "Book the hall", "Pay the deposit" }, rows.Keys.OrderBy(t => t));
            DataRow row = rows["Book the hall"], sub = rows["Pay the deposit"];
            // The view derives its values instead of copying them: 50 percent becomes "In
            // progress", the assignee's id becomes their display name, and the UTC due date comes
            // back converted to local time.
            Assert.Equal(new object[] { hall.Id, "Launch", "To do", "In progress", GraphApi.GetMe().DisplayName, "Seats 80", "high", new DateTime(2030, 1, 2, 12, 0, 0, DateTimeKind.Utc).ToLocalTime() },
                new[] { row["TaskId"], row["PlanTitle"], row["BucketName"], row["PercentCompleted"], row["AssignedToTaskBoardFormat"], row["Description"], row["[CF]Risk"], row["DueDateTime"] });
            // A task with no PercentComplete shows "Not started"; with no custom value its
            // [CF]Risk cell is DBNull rather than an empty string.
            Assert.Equal(new object[] { deposit.Id, "Not started", "Book the hall", hall.Id, DBNull.Value }, new[] { sub["TaskId"], sub["PercentCompleted"], sub["ParentTask"], sub["ParentTaskId"], sub["[CF]Risk"] });

            // Without a sign-in the task records why it failed.
            O365AuthInfo.Save(null);
            // The finally block gives GraphApi the sign-in back even if the assertion fails, so
            // the other tests of the class still run signed in.
            try
            {
                Assert.StartsWith("Failed due to ", PlannerStandInFixture.Run(ScheduleTaskType.PlannerDataSync).Status);
            }
            finally
            {
                GraphApi.LoginInfo = standIn.SignIn;
            }
        }

        [Fact]
        public void PlannerTaskSync_IntoANewDatabase_MakesTheTable()
        {
            // Deleted in the finally block, so the plan does not keep it for the other tests.
            PlannerTask2 task = GraphApi.AddTask(new PlannerTask2 { PlanId = standIn.Plan.Id, Title = "First sync" });
            // The target is read with no organisation, then redirected to a database name that no
            // earlier run leaves behind, so the sync has to create the table itself.
            TargetDetail target = TargetDetail.GetTargetDetail(GingerEx.Utilities.Target.PlannerTask.ToString(), null);
            target.DatabaseName = "GingerExSyncTests";
            try
            {
                // A null scope is passed; the task is still read through the fixture's Graph
                // sign-in.
                GingerEx.Reports.ExchangeData.UpdateExchangeData(null, target);
                Assert.Contains("First sync", DBManager.GetData(target.DatabaseName, "SELECT Title FROM PlannerTask").Rows.Cast<DataRow>().Select(r => r["Title"]));
            }
            finally
            {
                GraphApi.DeleteTask(task);
                // The pattern removes the database file and any companion files that share its
                // name as a prefix.
                foreach (string file in Directory.GetFiles(PlannerAddIn.BE.Common.GetStoragePath(), "GingerExSyncTests.db*")) File.Delete(file);
            }
        }

        [Fact]
        public void Backup_LicenceRefused_RecordedAndTaskDisabled()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backup_test")).FullName;

            // The backup configuration asks for CSV output into the empty temporary folder.
            ScheduleTaskInfo task = PlannerStandInFixture.Run(ScheduleTaskType.BackupData, new BackupScheduleDetail { FileName = "Tasks", FileType = "CSV", StorageLocation = folder });

            // The licence stand-in refuses: nothing is written, and the task is disabled.
            Assert.Equal("Oops, Insufficient License, to run this task please upgrade license.", task.Status);
            // A refused licence leaves more than a status message: the stored task is switched
            // off.
            Assert.False(task.IsEnabled);
            Assert.Empty(Directory.GetFiles(folder));
            // A second run of the now disabled task records LogDisabled rather than trying the
            // backup again.
            ScheduleTaskUtil.RunThisTask(ScheduleTaskType.BackupData);
            Assert.Equal(Tracer.LogDisabled, ScheduleTaskInfo.GetScheduleTask(ScheduleTaskType.BackupData).Status);
            // Directory.Delete without recursion succeeds only because the refused run left the
            // folder empty.
            Directory.Delete(folder);
        }
    }
}
