using GingerEx;
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib;
using GingerExLib.GExManagement;
using GingerExLib.GExManagement.Planner;
using GingerExLib.Reports.Planner;
using GingerExLib.Scheduler;
using GingerExLib.Settings;
using GraphStandIn;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.BE;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace ValtaDex.Tests
{
    /// <summary>The Graph stand-in on 127.0.0.1:18743 (App.config) with Adele, Megan signed in, and the schedules service on 47293.</summary>
    public sealed class PlannerStandIn : IDisposable
    {
        public GraphStandInServer Server { get; } = new GraphStandInServer("http://127.0.0.1:18743/");

        /// <summary>
        /// The user has to be added before any search for "Adele", and the sign-in must come before
        /// any GraphApi call. The service is started here so that SchedulerApi in the last test has
        /// something to talk to.
        /// </summary>
        public PlannerStandIn()
        {
            Server.AddUser("adele@contoso.com", "Adele Vance");
            GraphApi.LoginInfo = AuthenticationHelper.GetTokenForUser("megan@contoso.com", "secret");
            GingerExService.GExService.StartWebApiService();
        }

        /// <summary>
        /// Read anew from PlannerScope on each access; the tests pass it to every report, sync and
        /// database call.
        /// </summary>
        public static ScopeConfig Scope => PlannerScope.GetCurrentScope();

        /// <summary>A new plan of a new group with Megan and Adele, as the Create Plan window makes it, with a bucket.</summary>
        public static Plan NewPlan(string name, out PlannerBucket bucket)
        {
            // The mail nickname is the name with its spaces removed, e.g. "Fair 2031" becomes
            // "Fair2031".
            var group = new Group { DisplayName = name, MailNickname = name.Replace(" ", ""), GroupTypes = new[] { "Unified" }, MailEnabled = true, SecurityEnabled = false, Visibility = "Private" };
            Plan plan = PlannerManager.CreatePlan(group, GraphApi.SearchUsers("Adele"), null, out string result);
            // Every plan gets a bucket named "Build", which is the bucket name the tests expect in
            // their rows.
            bucket = GraphApi.AddBucket(new PlannerBucket { Name = "Build", PlanId = plan.PlanId, OrderHint = " !" });
            return plan;
        }

        /// <summary>
        /// The optional task object carries extra fields such as dates or assignments; plan, bucket
        /// and title are set here over whatever it holds.
        /// </summary>
        public static PlannerTask2 NewTask(Plan plan, PlannerBucket bucket, string title, PlannerTask2 parent = null, PlannerTask2 task = null)
        {
            task = task ?? new PlannerTask2();
            task.PlanId = plan.PlanId;
            task.BucketId = bucket.Id;
            task.Title = title;
            // A non-null parent makes the new task a subtask of it, which the reports then show as
            // ParentTask. .Result blocks until the creation finishes.
            return GraphApi.CreateTask(task, parent).Result;
        }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("PlannerReport")]
    public class PlannerReportCollection : ICollectionFixture<PlannerStandIn> { }

    [Collection("PlannerReport")]
    public class PlannerReportTests
    {
        [Fact]
        public void ReportRows_TasksWithDatesParentsResourcesAndCustomFields_RewrittenAfterAnEdit()
        {
            Plan plan = PlannerStandIn.NewPlan("Launch", out PlannerBucket bucket);
            var settings = new PlannerCustomSettings();
            // A Number field with id "cost" and display name "Cost"; the report shows its value in
            // a column named "[CF]Cost".
            settings.plannerTemplate.CustomFields.Add(new CustomField { Id = "cost", DisplayName = "Cost", FieldSetting = new FieldSetting { FieldType = "Number" } });
            PlannerTask2 settingsTask = PlannerStandIn.NewTask(plan, bucket, GingerEx.Constants.DescriptionSettingTaskTitle);
            // The task with the settings title stores the custom settings in its description. The
            // "[CF]Cost" column checked below depends on these settings being there before the
            // sync.
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(settingsTask.Id), new PlannerTaskDetails { Description = PlannerCustomSettings.GetDescriptionForCustomSettings(settings) });
            // Dates are UTC midnight; the asserts compare only .Date, so the local offset the
            // database applies does not matter.
            var design = new PlannerTask2 { StartDateTime = new DateTimeOffset(2030, 3, 1, 0, 0, 0, TimeSpan.Zero), DueDateTime = new DateTimeOffset(2030, 3, 5, 0, 0, 0, TimeSpan.Zero) };
            design.Assignments = new PlannerAssignments();
            design.Assignments.AddAssignee(GraphApi.SearchUsers("Adele").Single().Id);
            design = PlannerStandIn.NewTask(plan, bucket, "Design", task: design);
            // The description holds both the visible text "Sketch it" and the custom value 12. The
            // row shows these as Description "Sketch it" and "[CF]Cost" "12".
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(design.Id), new PlannerTaskDetails { Description = PMUtil.SetCustomFieldValuesInDescription("Sketch it", new Dictionary<string, object> { ["cost"] = 12 }) });
            // Passing design as the parent makes Detail its subtask.
            PlannerTask2 detail = PlannerStandIn.NewTask(plan, bucket, "Detail", design);

            // The report page's sync, then the rows the Gantt chart and the calendar read.
            DataTable rows = ReportGenerator.GetReportData(PlannerStandIn.Scope, GingerExReport.GetReport("MyPlannerTasks"), null, null, new ReportOptions { IsSyncNow = true }).Data;
            // IsSyncNow stamps the PlannerTask target's sync time; the check only requires that
            // stamp to be within the last minute.
            Assert.True(GEReportTask.GetReportTaskSyncTime(PlannerStandIn.Scope.OrganizationName, Target.PlannerTask.ToString()) > DateTime.UtcNow.AddMinutes(-1));
            // DataTable.Select takes a filter expression; Single also asserts that the sync
            // produced exactly one row for the task.
            DataRow designRow = rows.Select("TaskId = '" + design.Id + "'").Single();
            Assert.Equal(new DateTime(2030, 3, 1), ((DateTime)designRow[PlannerReporter.TaskStartDateAttributes]).Date);
            Assert.Equal(new DateTime(2030, 3, 5), ((DateTime)designRow[PlannerReporter.TaskEnddateAttributes]).Date);
            // Progress is stored as text: 0 percent reads "Not started", and after the update
            // below 100 percent reads "Completed".
            Assert.Equal(new object[] { "Design", "Launch", "Build", "Adele Vance", "Not started", "Sketch it", "12" },
                new[] { PlannerReporter.TaskTitleAttributes, "PlanTitle", "BucketName", "AssignedToTaskBoardFormat", "PercentCompleted", "Description", "[CF]Cost" }.Select(c => designRow[c]));
            // The task menus' actions go to PlannerAction (the viewers' JIRA_Report area) and read the row's plan and task ids.
            Assert.All(GingerExReport.GetReport("MyPlannerTasks").SupportedActions, a => Assert.Equal(Feature.JIRA_Report, ActionSettings.GetActionSetting(a).Feature));
            // The actions read the plan id from Hidden.Id and the task id from Hidden.InternalId.
            Assert.Equal(new object[] { plan.PlanId, design.Id }, new[] { "Hidden.Id", "Hidden.InternalId" }.Select(c => designRow[c]));
            DataRow detailRow = rows.Select("TaskId = '" + detail.Id + "'").Single();
            // The subtask's row names its parent by title and by id. It has no start date, so that
            // cell is DBNull.
            Assert.Equal(new object[] { "Design", design.Id, DBNull.Value }, new[] { "ParentTask", "ParentTaskId", PlannerReporter.TaskStartDateAttributes }.Select(c => detailRow[c]));
            // A task deleted in Planner loses its row at the next sync.
            GraphApi.DeleteTask(GraphApi.GetTaskById(detail.Id));
            // A second sync after the delete; the deleted task must no longer have a row.
            rows = ReportGenerator.GetReportData(PlannerStandIn.Scope, GingerExReport.GetReport("MyPlannerTasks"), null, null, new ReportOptions { IsSyncNow = true }).Data;
            Assert.Empty(rows.Select("TaskId = '" + detail.Id + "'"));

            // An action's results (PlannerManager's rows) rewrite the rows of the tasks they changed.
            PlannerTask2 done = GraphApi.UpdateTask(GraphApi.GetTaskById(design.Id), new PlannerTask2 { PercentComplete = 100 }, false);
            // Each entry has the shape of a PlannerManager result row: a status plus the changed
            // task under ResultHeader. Only those tasks' rows are rewritten.
            PlannerReporter.UpdateSelectedTaskWs(PlannerStandIn.Scope, new List<Dictionary<string, object>> { new Dictionary<string, object> { [Constants_Headers.StatusHeader] = "Success", [Constants_Headers.ResultHeader] = done } });
            TargetDetail tasks = TargetDetail.GetTargetDetail(Target.PlannerTask.ToString(), null);
            // Reads the table directly with a parameterised query; the 100 percent set above is
            // stored as "Completed".
            Assert.Equal("Completed", DBManager.GetData(tasks.DatabaseName, "SELECT PercentCompleted FROM PlannerTask WHERE TaskId = @task", new Dictionary<string, object> { ["@task"] = design.Id }).Rows[0]["PercentCompleted"]);

            // A deleted custom field takes its column with it.
            DBManager.DeleteCustomFieldsInDB(new List<string> { "Cost" });
            Assert.DoesNotContain("[CF]Cost", DBManager.GetData(tasks.DatabaseName, "SELECT * FROM PlannerTask").Columns.Cast<DataColumn>().Select(c => c.ColumnName));

            // Writes the plan's own row; the view vw_PlannerPlan then shows it with PlanName
            // "Launch".
            PlannerReporter.UpdateSelectedPlanInDB(PlannerStandIn.Scope, plan);
            Assert.Equal("Launch", DBManager.GetData("GingerEx", "SELECT PlanName FROM vw_PlannerPlan WHERE PlanId = @plan", new Dictionary<string, object> { ["@plan"] = plan.PlanId }).Rows[0]["PlanName"]);
        }

        [Fact]
        public void PlannerWindow_CatalogueOffersTheReportsAndActionsItsCodeKeysOn()
        {
            Assert.True(StringResolver.IsSupportedUtilityFeature(new[] { "planner" }));
            Plan plan = PlannerStandIn.NewPlan("Fit-out", out PlannerBucket bucket);
            PlannerTask2 wire = PlannerStandIn.NewTask(plan, bucket, "Wire", task: new PlannerTask2 { StartDateTime = new DateTimeOffset(2030, 4, 1, 0, 0, 0, TimeSpan.Zero), DueDateTime = new DateTimeOffset(2030, 4, 3, 0, 0, 0, TimeSpan.Zero) });

            // The window's report tiles (ucTileViewer's first entry); the viewer's Gantt, Share and
            // calendar buttons (target and query marker) read the rows' columns; TurboSync's report
            // shows the sync time of its first required target.
            List<GingerExReport> reports = GingerExReport.GetReportsForThisCategory(Feature.PlannerAddIn, "Available actions");
            // Single also asserts that exactly one report matches the Gantt target and query
            // marker, and the next line does the same for the MicrosoftPlanner target.
            GingerExReport timeline = reports.Single(r => r.Target == Target.JiraItems.ToString() && r.Query.Contains(General.Jira_Report_GantChart_Query));
            GingerExReport synced = reports.Single(r => r.Target == Target.MicrosoftPlanner.ToString());
            // The report's own columns are passed in, so the row holds the columns the viewer's
            // buttons read, checked next.
            DataRow row = ReportGenerator.GetReportData(PlannerStandIn.Scope, timeline, null, AttributeInfo.GetReportColumns(timeline.ReportID, timeline.Target), new ReportOptions { IsSyncNow = true }).Data.Select("TaskId = '" + wire.Id + "'").Single();
            // DateTime cells are reduced to their date before comparing. The task id appears as
            // "Key", and the plan id appears both as "PlanId" and as "Hidden.Id".
            Assert.Equal(new object[] { "Wire", new DateTime(2030, 4, 1), "Not started", plan.PlanId, "Fit-out", "Build", wire.Id, plan.PlanId },
                new[] { "Title", "StartDateTime", "PercentCompleted", "PlanId", "PlanName", "Bucket", "Key", "Hidden.Id" }.Select(c => row[c] is DateTime d ? d.Date : row[c]));
            Assert.True(GEReportTask.GetReportTaskSyncTime(PlannerStandIn.Scope.OrganizationName, synced.RequiredTargets[0]) > DateTime.UtcNow.AddMinutes(-1));
            // Read with no options, so no sync runs here; the row must already be in the database,
            // which the sync-time check above expects.
            Assert.Equal(wire.Id, ReportGenerator.GetReportData(PlannerStandIn.Scope, synced, null, null, null).Data.Select("TaskId = '" + wire.Id + "'").Single()["Hidden.InternalId"]);
            Assert.All(timeline.SupportedActions.Concat(synced.SupportedActions), a => Assert.Equal(Feature.JIRA_Report, ActionSettings.GetActionSetting(a).Feature));
            // The viewer's Sync All: the toolbar action outside the Planner area, which ReportViewerWpf.RefreshData answers by syncing the report's targets again.
            ActionSettings syncAll = ActionSettings.GetActionSetting("Sync All");
            // Sync All's action name is the toolbar action constant, and its feature is not
            // JIRA_Report, so it lies outside the Planner action area.
            Assert.Equal(new object[] { ActionSettings.TOOLBAR_ACTION, false }, new object[] { syncAll.ActionName, syncAll.Feature == Feature.JIRA_Report });
            PlannerTask2 cable = PlannerStandIn.NewTask(plan, bucket, "Cable");
            // Cable is created after the last sync, so it can only appear in the next read if this
            // reload synced the report's targets again.
            ReportGenerator.ReloadExchangeData(PlannerStandIn.Scope, timeline, null);
            Assert.Single(ReportGenerator.GetReportData(PlannerStandIn.Scope, timeline, null, null, null).Data.Select("TaskId = '" + cable.Id + "'"));

            // Of the action tiles (the tile builder's actions, on every page that lists them), the Planner ones are PlannerAction's actions that take no report row.
            Assert.Equal(new[] { "Add Plan", "Import Task", "Import Template", "Export Plan", "Export Task" }, ActionSettings.Load().Where(a => a.Feature == Feature.MANAGE_LICENSE && a.PSModule == PowershellModule.Planner).Select(a => a.ActionName));
        }

        [Fact]
        public void PlannerTaskReaders_AfterEditPlansSync_ReadTheirViewsUnderTheGivenNames()
        {
            Plan plan = PlannerStandIn.NewPlan("Survey", out PlannerBucket bucket);
            PlannerTask2 draw = new PlannerTask2 { StartDateTime = new DateTimeOffset(2030, 5, 2, 0, 0, 0, TimeSpan.Zero), DueDateTime = new DateTimeOffset(2030, 5, 6, 0, 0, 0, TimeSpan.Zero), Assignments = new PlannerAssignments() };
            draw.Assignments.AddAssignee(GraphApi.SearchUsers("Adele").Single().Id);
            // The inner call creates "Measure" first, which then becomes Draw's parent; Draw also
            // carries the dates and Adele's assignment.
            draw = PlannerStandIn.NewTask(plan, bucket, "Draw", PlannerStandIn.NewTask(plan, bucket, "Measure"), draw);

            // Edit Plan's refresh (PlannerAction.ShowEditPlan): target Planner syncs the tasks.
            TargetDetail planner = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.Planner.ToString())).FirstOrDefault();
            // The organisation name is set to the scope's before the sync, which fills the task
            // table the readers below query.
            planner.OrganisationName = PlannerStandIn.Scope.OrganizationName;
            ExchangeData.UpdateExchangeData(PlannerStandIn.Scope, planner);

            // Share, the Gantt chart's workbook and the report page's actions (target Tasks).
            PlannerTaskInfo info = DBInfoUtil.GetTaskDetailsFromDB(PlannerStandIn.Scope, new List<string> { draw.Id }).Single();
            Assert.Equal(new object[] { "Survey", "Build", "Not started", "Adele Vance", "Measure", new DateTime(2030, 5, 2), new DateTime(2030, 5, 6) },
                new object[] { info.PlanName, info.Bucket, info.Progress, info.AssignedTo, info.ParentTask, info.StartDate.Value.Date, info.DueDate.Value.Date });
            // Only the requested "Bucket" column is asked for, yet it comes back under that name.
            Assert.Equal("Build", DBInfoUtil.GetTaskDetailsAsDataTable(PlannerStandIn.Scope, new List<string> { draw.Id }, new List<string> { "Bucket" }).Rows[0]["Bucket"]);

            // The calendar's re-read of an edited task (CalendarView.scheduleview_AppointmentEditing, target Power BI).
            TargetDetail target = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals("Power BI")).FirstOrDefault();
            // The Power BI target's table must exist after the Planner sync, before its view is
            // queried.
            Assert.True(DBManager.IsThisTableExists(target.TableName, target.DatabaseName));
            // The view name is joined into the SQL, while the plan and task ids are passed as
            // parameters.
            DataRow item = DBManager.GetData(target.DatabaseName, "SELECT * FROM " + target.ViewName + " WHERE planId = @plan AND Id = @task", new Dictionary<string, object> { ["@plan"] = plan.PlanId, ["@task"] = draw.Id }).Rows.Cast<DataRow>().Single();
            // The entity id column is named by the enum member's ToString; it holds the task id.
            Assert.Equal(new[] { "Build", "Adele Vance", draw.Id, "Survey" }, new[] { item["Bucket"], item["assignedPersonFriendlyName"], item[PlannerLib.PlannerEntities.DashboardWorkItem.eAttrbuteName.EntityId.ToString()], item["PlanName"] });

            // The plan list (DBInfoUtil.GetPlansFromDB's refresh and query; its Loader window needs WPF): target Plans.
            TargetDetail plans = TargetDetail.GetTargetDetail(Target.Plans.ToString(), PlannerStandIn.Scope.OrganizationName);
            // The Plans target is synced on its own before its table and view are read.
            ExchangeData.UpdateExchangeData(PlannerStandIn.Scope, plans);
            Assert.True(DBManager.IsThisTableExists(plans.TableName, plans.DatabaseName));
            // The view name gets a "vw_" prefix under the dbo schema; the list must hold the new
            // plan under its name "Survey".
            Assert.Contains(DBManager.GetDataAsDic(plans.DatabaseName, "select  * from [dbo].[vw_" + plans.ViewName + "]"), p => (string)p["PlanId"] == plan.PlanId && (string)p["PlanName"] == "Survey");
        }

        [Fact]
        public void ReportPageAction_ChangesTheRowsAtOnce_RevertsThoseThatFailed()
        {
            Plan plan = PlannerStandIn.NewPlan("Move", out PlannerBucket todo);
            PlannerBucket done = GraphApi.AddBucket(new PlannerBucket { Name = "Done", PlanId = plan.PlanId, OrderHint = " !" });
            PlannerTask2 paint = PlannerStandIn.NewTask(plan, todo, "Paint"), sand = PlannerStandIn.NewTask(plan, todo, "Sand");
            // Both tasks get rows in the database first; no status key is given, only the task
            // under ResultHeader.
            PlannerReporter.UpdateSelectedTaskWs(PlannerStandIn.Scope, new[] { paint, sand }.Select(t => new Dictionary<string, object> { [Constants_Headers.ResultHeader] = t }).ToList());
            // Sand is deleted in Planner while its row stays, so the move can succeed only for
            // Paint.
            GraphApi.DeleteTask(GraphApi.GetTaskById(sand.Id));
            // Each row carries TaskId for the database reads and the plan and task headers for
            // PlannerManager.
            List<Dictionary<string, string>> rows = new[] { paint, sand }.Select(t => new Dictionary<string, string> { ["TaskId"] = t.Id, [Constants_Headers.PlanIdHeader] = plan.PlanId, [Constants_Headers.TaskIdHeader] = t.Id }).ToList();

            // RunAction's steps (its wait cursor needs WPF): the rows change before Planner answers,
            // then PlannerManager runs the menu's action and the rows it did not change go back.
            var actionData = new ActionData { ActionName = ConstsPlnr.Bucket, JobId = Guid.NewGuid().ToString(), Action = new ActionSettings { ActionName = ConstsPlnr.Bucket }, Objects = rows, Parameters = new List<object> { done } };
            // OldData is read before any change. It is the copy used later to put back the rows
            // the action did not change.
            actionData.OldData = DBInfoUtil.GetTaskDetailsAsDic(PlannerStandIn.Scope, rows.Select(r => r["TaskId"]).ToList(), new List<string>());
            // The first private step rewrites the offline rows at once, so both rows show "Done"
            // before Planner has answered.
            Step("UpdateOfflineDBData", PlannerStandIn.Scope, actionData.ActionName, actionData.OldData, actionData.Parameters);
            Assert.Equal(new[] { "Done", "Done" }, Buckets(paint, sand));
            // The action data is added to the status model before the run, so the run can report
            // progress on it.
            PlannerActionUtil.ActionStatusModel.AddActionData(actionData);
            Step("RunActionAsync", PlannerStandIn.Scope, actionData);
            // Polls for up to about 10 s, 100 ms at a time, until the progress message reports
            // completion.
            for (int i = 0; i < 100 && !actionData.ProgressMessage.StartsWith("Successfully"); i++)
                Thread.Sleep(100);

            // The expected message as it stands: one success and zero failures.
            Assert.Equal("Successfully completed, Success:1, failed:0", actionData.ProgressMessage);
            Assert.Equal(done.Id, GraphApi.GetTaskById(paint.Id).BucketId);
            // Paint stays in Done. Sand's row goes back to "Build", its bucket in OldData, because
            // its task no longer exists in Planner.
            Assert.Equal(new[] { "Done", "Build" }, Buckets(paint, sand));
            // The old rows' other names (view vw_Tasks) are not written back into the table.
            Assert.DoesNotContain("Bucket", DBManager.GetData("GingerEx", "SELECT * FROM PlannerTask").Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void BulkEdit_ReportRowsHoldTheEditorsColumns_ItsChangesAreSavedByTheHiddenAction()
        {
            Plan plan = PlannerStandIn.NewPlan("Bulk", out PlannerBucket bucket);
            PlannerTask2 task = PlannerStandIn.NewTask(plan, bucket, "Hang the signs", task: new PlannerTask2 { StartDateTime = new DateTimeOffset(2032, 3, 1, 0, 0, 0, TimeSpan.Zero) });

            // The bulk edit's report: the columns BulkEditTask.GetTasks reads of each row.
            DataTable data = ReportGenerator.GetReportData(PlannerStandIn.Scope, GingerExReport.GetReport(GingerEx.Constants.BulkEditReportId), null, null, new ReportOptions { IsSyncNow = true }).Data;
            // The column name contains a space, so the filter puts it in brackets; Single asserts
            // one row for the task.
            DataRowView row = new DataView(data, "[Task ID] = '" + task.Id + "'", null, DataViewRowState.CurrentRows).Cast<DataRowView>().Single();
            // Only the start date was set, so the due date, assignee and checklist cells are
            // DBNull.
            Assert.Equal(new object[] { plan.PlanId, "Bulk", "Build", "Hang the signs", "Not started", new DateTime(2032, 3, 1), DBNull.Value, DBNull.Value, DBNull.Value },
                new[] { "Plan ID", "Plan", "Bucket", "Task Title", "Progress", "Start Date", "Due Date", "Assigned To", "Checklist" }.Select(c => row[c] is DateTime d ? d.Date : row[c]));

            // Its OK: the changed tasks as FindChangedTasks gives them, run as ActionPerformer runs the "HiddenSetting" action.
            ActionSettings action = ActionSettings.GetActionSetting("HiddenSetting");
            // The hidden action runs the Planner module's "Update-Tasks-Details".
            Assert.Equal(new object[] { "Update-Tasks-Details", PowershellModule.Planner }, new object[] { action.ActionName, action.PSModule });
            // The keys are the sheet's headers. The progress text "Completed" is saved as 100
            // percent, and the assignee is given by user id.
            var changes = new Dictionary<string, string> { [Constants_Headers.PlanHeader] = "Bulk", [Constants_Headers.TaskHeader] = "Hang the big signs", [Constants_Headers.BucketHeader] = "Build", [Constants_Headers.PercentCompleteHeader] = "Completed",
                [Constants_Headers.AssignToIdHeader] = GraphApi.SearchUsers("Adele").Single().Id, [Constants_Headers.PlanIdHeader] = plan.PlanId, [Constants_Headers.TaskIdHeader] = task.Id };
            // The progress callback does nothing. UpdateTasks returns one result row per input
            // row, and Single checks that count is one.
            Assert.Equal("Task successfully updated", PlannerManager.UpdateTasks(new List<Dictionary<string, string>> { changes }, r => { }).Single()[Constants_Headers.StatusHeader]);
            PlannerTask2 saved = GraphApi.GetTaskById(task.Id);
            // An assignment's key is the assignee's user id.
            Assert.Equal(new object[] { "Hang the big signs", 100, GraphApi.SearchUsers("Adele").Single().Id }, new object[] { saved.Title, saved.PercentComplete, saved.Assignments.Single().Key });
            // A sheet row may give the bucket by its id alone.
            PlannerBucket done = GraphApi.AddBucket(new PlannerBucket { Name = "Done", PlanId = plan.PlanId, OrderHint = " !" });
            // No BucketHeader this time, only BucketIdHeader with the new bucket's id; the task
            // must still move to it.
            changes = new Dictionary<string, string> { [Constants_Headers.PlanHeader] = "Bulk", [Constants_Headers.TaskHeader] = "Hang the big signs", [Constants_Headers.BucketIdHeader] = done.Id, [Constants_Headers.PlanIdHeader] = plan.PlanId, [Constants_Headers.TaskIdHeader] = task.Id };
            Assert.Equal("Task successfully updated", PlannerManager.UpdateTasks(new List<Dictionary<string, string>> { changes }, r => { }).Single()[Constants_Headers.StatusHeader]);
            Assert.Equal(done.Id, GraphApi.GetTaskById(task.Id).BucketId);
        }

        [Fact]
        public void BulkEdit_AssigneeSearchTypedBeforeTheMembersAreLoaded_FiltersThemOnceLoaded()
        {
            var task = new ValtaDex.Planner.TaskInfo { AssignedTo = "Adele Vance" };
            // The search text is set while PlanMembers is still unset, so the filter has to be
            // applied when the members arrive.
            task.SearchText = "Me";
            task.PlanMembers = new List<UserWrapper> { new UserWrapper { Id = "1", DisplayName = "Adele Vance", Assigned = true }, new UserWrapper { Id = "2", DisplayName = "Megan Bowen" }, new UserWrapper { Id = "3", DisplayName = "Lee Gu" } };
            // Of the three members only "Megan Bowen" contains "Me"; Adele is excluded as
            // assigned.
            Assert.Equal(new[] { "Megan Bowen" }, task.UnAssignedUsers.Select(u => u.DisplayName));
            // Adele is marked Assigned but does not match "Me", and AssignedUsers comes back
            // empty.
            Assert.Empty(task.AssignedUsers);
        }

        private static void Step(string method, params object[] arguments)
        {
            // Looks up a private static method by name. An overloaded name would make GetMethod
            // throw AmbiguousMatchException, and any exception the method throws arrives wrapped
            // in a TargetInvocationException.
            typeof(PlannerActionUtil).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
        }

        private static IEnumerable<string> Buckets(params PlannerTask2[] tasks)
        {
            // One query per task, in argument order; Rows[0] throws if the task has no row in
            // PlannerTask.
            return tasks.Select(t => (string)DBManager.GetData("GingerEx", "SELECT BucketName FROM PlannerTask WHERE TaskId = @task", new Dictionary<string, object> { ["@task"] = t.Id }).Rows[0]["BucketName"]);
        }

        [Fact]
        public void PlanTemplate_MadeFromAPlanAppliedToAnotherAndDeleted_ExcelTemplateKeptAndCopied()
        {
            Plan source = PlannerStandIn.NewPlan("Fair", out PlannerBucket bucket);
            // Priority 1 and the second category are set so that the template copy can be checked
            // for them.
            var stand = new PlannerTask2 { Priority = 1, AppliedCategories = new PlannerAppliedCategories { Category2 = true } };
            stand = PlannerStandIn.NewTask(source, bucket, "Build the stand", task: stand);
            var checklist = new PlannerTaskDetails { Checklist = new PlannerChecklistItems() };
            checklist.Checklist.AddChecklistItem("Wood");
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(stand.Id), checklist);
            // A completed task in the source plan; the copied plan below holds only one task, so
            // this one is left out.
            PlannerStandIn.NewTask(source, bucket, "Old task", task: new PlannerTask2 { PercentComplete = 100 });

            List<Dictionary<string, object>> templateTasks = PlanTemplateUtil.GetTasksToCreateTemplate(PlannerStandIn.Scope, "Fair kit", source.PlanId, false, null, null);
            PlanTemplateUtil.CreateTemplate(PlannerStandIn.Scope, "Fair kit", templateTasks, false);
            // false lists plan templates; true (used further down) lists Excel templates.
            Assert.Contains("Fair kit", PlanTemplateUtil.GetTemplateNames(PlannerStandIn.Scope, false));

            // Applied as the Import Template action does: the rows go through the task import.
            Plan target = PlannerStandIn.NewPlan("Fair 2031", out _);
            // The template becomes import rows aimed at the target plan's name and id, so
            // ImportTasks creates the tasks there.
            List<Dictionary<string, string>> rows = PlanTemplateUtil.GetTemplateTasks(PlannerStandIn.Scope, "Fair kit", target.DisplayName, target.PlanId, null);
            Assert.Equal("Task successfully created", PlannerManager.ImportTasks(rows, r => { }).Single()[Constants_Headers.StatusHeader]);
            // Single asserts that only "Build the stand" was copied. Its bucket name, priority and
            // category carry over.
            PlannerTask2 copy = GraphApi.GetTasks(target.PlanId, null).Single();
            Assert.Equal(new object[] { "Build the stand", "Build", 1, true }, new object[] { copy.Title, GraphApi.GetBuckets(target.PlanId).Single(b => b.Id == copy.BucketId).Name, copy.Priority, copy.AppliedCategories.Category2 });
            Assert.Equal("Wood", GraphApi.GetTaskDetail(copy.Id, true).Checklist.Single().Value.Title);

            // The Planner window's template report (its Sync has no source to read) gives PlannerAction's row actions the template's name; Manage Templates deletes by it.
            GingerExReport report = GingerExReport.GetReportsForThisCategory(Feature.PlannerAddIn, "Available actions").Single(r => r.Target == "PlanTemplate");
            Assert.All(report.SupportedActions, a => Assert.Equal(Feature.JIRA_Report, ActionSettings.GetActionSetting(a).Feature));
            // Hidden.Id holds the template's name, which the filter matches and DeleteTemplates
            // takes.
            DataRow row = ReportGenerator.GetReportData(PlannerStandIn.Scope, report, null, null, new ReportOptions { IsSyncNow = true }).Data.Select("[Hidden.Id] = 'Fair kit'").Single();
            Assert.Equal("Build the stand", row["Task Name"]);
            PlanTemplateUtil.DeleteTemplates(PlannerStandIn.Scope, new List<string> { (string)row["Hidden.Id"] });
            Assert.DoesNotContain("Fair kit", PlanTemplateUtil.GetTemplateNames(PlannerStandIn.Scope, false));

            // Excel templates are kept by name; the import gets a copy, which it deletes.
            string workbook = Path.GetTempFileName();
            System.IO.File.WriteAllText(workbook, "sheet");
            // The workbook is kept under the name "Weekly" and listed among the Excel templates.
            PlanTemplateUtil.CreateExcelTemplate(PlannerStandIn.Scope, "Weekly", workbook);
            Assert.Contains("Weekly", PlanTemplateUtil.GetTemplateNames(PlannerStandIn.Scope, true));
            string templateCopy = PlanTemplateUtil.GetExcelTemplatePath(PlannerStandIn.Scope, "Weekly");
            Assert.Equal("sheet", System.IO.File.ReadAllText(templateCopy));
            // Each call returns a new copy, so two calls give two different paths, both holding
            // the workbook's content.
            Assert.NotEqual(templateCopy, PlanTemplateUtil.GetExcelTemplatePath(PlannerStandIn.Scope, "Weekly"));
        }

        [Fact]
        public void ImportTasksSamples_ShipBesideTheProgram_ReadAsTaskRows()
        {
            // Where the Import Tasks window's sample links copy them from, read as its import reads them.
            string templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Planner", "Reports", "Templates");
            // The mapping sample is read from its default sheet; its header row must have 15
            // headers.
            List<Dictionary<string, string>> rows = PlannerLib.UI.Utility.EPPlus.GetDataFromExcel(Path.Combine(templates, "ImportTaskMapping_Sample.xlsx"), General.TaskExcel.DefaultSheetName, false, out List<string> headers);
            Assert.Equal(15, headers.Count);
            // The plan is named from the sample row's Plan column, so the import finds it by that
            // name.
            Plan plan = PlannerStandIn.NewPlan(rows.Single()[Constants_Headers.PlanHeader], out _);
            Assert.Equal("Task successfully created", PlannerManager.ImportTasks(rows, r => { }).Single()[Constants_Headers.StatusHeader]);
            Assert.Equal("Book the venue", GraphApi.GetTasks(plan.PlanId, null).Single().Title);

            // The Trello JSON sample reads as one row that includes "Preparation" among its
            // values.
            Assert.Contains("Preparation", PlannerLib.UI.Utility.TrelloBoard.GetDataFromJson(Path.Combine(templates, "TrelloJson_Sample.json")).Single().Values);
            string trello = Path.Combine(templates, "Trello_Sample.xlsx");
            // Reads one named sheet of the Trello workbook; the three sheets are joined into cards
            // below.
            List<Dictionary<string, string>> Sheet(string name) => PlannerLib.UI.Utility.ExcelHelper.GetDataFromExcel(trello, name, false, out _);
            // Card details, activities and descriptions resolve into a single card row.
            Dictionary<string, string> card = PlannerLib.UI.Utility.TrelloExcel.ResolveTrelloCards(Sheet(General.TrelloExcel.CardDetailsSheet), Sheet(General.TrelloExcel.CardActivitiesSheet), Sheet(General.TaskItem.DevDescription)).Single();
            // Subset checks that every listed value is one of the card's values; other values may
            // also be present.
            Assert.Subset(new HashSet<string>(card.Values), new HashSet<string> { "Book the venue", "Preparation", "\"Call three venues\"|\"_with_check\"" });
        }

        [Fact]
        public void OneDrive_FileUploadedIntoFolder_SharedWithAnyoneOrWithPeople()
        {
            string oneDrive = GraphApi.GetCurrentUserOneDriveUrl();
            string file = Path.Combine(Path.GetTempPath(), "Gantt data.txt");
            System.IO.File.WriteAllText(file, "[]");
            // The file goes into the "Reports" folder, which the next lines find at the root of
            // the drive.
            OneDriveManager.UploadFileIntoOneDrive(oneDrive, "Reports", "megan@contoso.com", "secret", file);

            var reports = GraphApi.GetOneDriveDocuments(null).Single(d => d.Name == "Reports");
            Assert.Equal("Gantt data.txt", GraphApi.GetOneDriveDocuments(reports.Id).Single().Name);

            // The Share window's file: the tasks as DBInfoUtil reads them from the report rows.
            Plan plan = PlannerStandIn.NewPlan("Share", out PlannerBucket bucket);
            PlannerTask2 task = PlannerStandIn.NewTask(plan, bucket, "Print", PlannerStandIn.NewTask(plan, bucket, "Layout"));
            // Puts the Print row in the database, without a status, for DBInfoUtil to read.
            PlannerReporter.UpdateSelectedTaskWs(PlannerStandIn.Scope, new List<Dictionary<string, object>> { new Dictionary<string, object> { [Constants_Headers.ResultHeader] = task } });
            PlannerTaskInfo shared = DBInfoUtil.GetTaskDetailsFromDB(PlannerStandIn.Scope, new List<string> { task.Id }).Single();
            // The parent link is read as an attachment keyed by the parent's title, a hyphen and
            // its id, e.g. "Layout-" followed by Layout's id.
            Assert.Equal("Layout-" + shared.ParentTaskId, shared.Attachments.Single().Key);
            System.IO.File.WriteAllText(file, JsonConvert.SerializeObject(new[] { shared }));

            string link = OneDriveManager.UploadAndShareOneDriveFile(oneDrive, "megan@contoso.com", "secret", file, new List<string>());
            Assert.StartsWith("http://127.0.0.1:18743/s/", link);
            // With recipients, the returned address is the uploaded file's WebUrl rather than a
            // share link.
            string address = OneDriveManager.UploadAndShareOneDriveFile(oneDrive, "megan@contoso.com", "secret", file, new List<string> { "adele@contoso.com" });
            Assert.Equal(GraphApi.GetOneDriveDocuments(null).Single(d => d.Name == "Gantt data.txt").WebUrl, address);

            // The link goes into the stored share history, and Load finds it there.
            ShareLinkInfo.AddLinkInfo(new ShareLinkInfo { SharedTime = DateTime.Now, FileName = "Gantt data", ShareLink = link });
            Assert.Contains(ShareLinkInfo.Load(), l => l.ShareLink == link);
        }

        [Fact]
        public void SchedulesClient_StoresAndGetsTasksThroughTheService_InstallsTheServiceWithSc()
        {
            // The backup window's task, as the service reads it.
            var backup = new ScheduleTaskInfo { TaskId = GETask.DBBackUp.ToString(), TaskName = GETask.DBBackUp.ToString(), Interval = 1, IntervalUnit = GingerEx.Utilities.Common.TimeFormatTypes1[1], DomainName = PlannerStandIn.Scope.OrganizationName,
                Configuration = JsonConvert.SerializeObject(new BackupScheduleDetail { FileName = "PlanData", FileType = "CSV", StorageLocation = Path.GetTempPath() }) };
            // Saved through the service's route, not straight to the store; the reads below also
            // go through the service.
            SchedulerApi.Save(backup);
            ScheduleTaskInfo stored = SchedulerApi.GetScheduleTaskById(GETask.DBBackUp.ToString());
            Assert.Equal(TimeFormat.Days, stored.IntervalUnit);
            Assert.InRange(stored.NextRunTime.Value, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1));
            // The backup details go through as a JSON string and come back unchanged.
            Assert.Equal("PlanData", JsonConvert.DeserializeObject<BackupScheduleDetail>(stored.Configuration).FileName);
            // A task that was never stored comes back as null.
            Assert.Null(SchedulerApi.GetScheduleTaskById(GETask.SyncData.ToString()));

            // The Windows service, through the service control manager's command line (the sc stand-in).
            Assert.True(SchedulerApi.CheckUAC("install"));
            // An installed service is removed first, so that the install below starts from none.
            if (ServiceUtility.IsServiceInstalled(GingerEx.Utilities.Common.ServiceName))
                SchedulerApi.UnInstallService();
            SchedulerApi.InstallService();
            // Service Settings' "Close" starts the service again: one that runs stays so.
            SchedulerApi.StartService();
            Assert.True(ServiceUtility.IsServiceRunning(GingerEx.Utilities.Common.ServiceName));
            // Uninstalling leaves the service no longer reported as installed.
            SchedulerApi.UnInstallService();
            Assert.False(ServiceUtility.IsServiceInstalled(GingerEx.Utilities.Common.ServiceName));
        }
    }
}
