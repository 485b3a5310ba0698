/*
 * Tests the logic behind the task windows through the same calls those windows make: report
 * actions named by their menu captions, saving an edited task against the version that was loaded,
 * custom-field values kept inside a task's description, checklist edits made through
 * TaskViewModel, and edits that TaskDetailViewModel saves on its own. Every test but one makes its
 * own plan through StandIn on the shared server. The exception builds a PlannerTaskDetails object
 * in memory without any server. Saves that the view model starts without handing back a task are
 * checked by polling with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Microsoft.Graph;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.BE;
using PlannerLib.Consent;
using PlannerLib.UI;
using Xunit;

namespace Planner.Tests
{
    /// <summary>The logic behind the task windows, the picker and the report actions, against the stand-in.</summary>
    [Collection("Planner")]
    public class WindowLogicTests
    {
        /// <summary>
        /// Polls up to 50 times, 100 ms apart, so about 5 seconds. The final call to condition is
        /// asserted, so a condition that never comes true fails the test instead of passing
        /// silently.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void ReportActionsReachTheirHandlersUnderTheMenuNames()
        {
            Plan plan = StandIn.NewPlan("Menu");
            PlannerTask2 task = StandIn.NewTask(plan, "Paint");
            PlannerBucket done = GraphApi.AddBucket(new PlannerBucket { Name = "Done", PlanId = plan.PlanId, OrderHint = " !" });
            var rows = StandIn.Rows(plan, task);
            var callBack = new ActionCallBackInfo { ActionUpdateDelegate = r => { } };

            // These action names are the menu captions with spaces, unlike the underscore names
            // used in PlannerJobTests. The test checks that both kinds reach a handler.
            PlannerManager.UpdateTaskActions("Update Bucket", rows, new List<object> { done }, callBack);
            PlannerManager.UpdateTaskActions("Update Percentile", rows, new List<object> { 50 }, callBack);
            // The label picker numbers its labels from 0: "0" and "2" are labels 1 and 3.
            PlannerManager.UpdateTaskActions("Update Category", rows, new List<object> { new List<TaskCategory> { new TaskCategory { Id = "0", Status = true }, new TaskCategory { Id = "2", Status = true } } }, callBack);

            PlannerTask2 saved = GraphApi.GetTaskById(task.Id);
            Assert.Equal(done.Id, saved.BucketId);
            Assert.Equal(50, saved.PercentComplete);
            // Label ids "0" and "2" come back as applied categories 1 and 3.
            Assert.Equal(new List<int> { 1, 3 }, saved.GetAppliedCategories());

            // Adding and removing labels changes only the picked ones.
            PlannerManager.UpdateTaskActions("Add Label", rows, new List<object> { new List<TaskCategory> { new TaskCategory { Id = "4", Status = true } } }, callBack);
            // Adding id "4" applies label 5 and removing id "0" takes label 1 away, so labels {1,
            // 3} become {3, 5}.
            PlannerManager.UpdateTaskActions("Remove Label", rows, new List<object> { new List<TaskCategory> { new TaskCategory { Id = "0", Status = true } } }, callBack);
            Assert.Equal(new List<int> { 3, 5 }, GraphApi.GetTaskById(task.Id).GetAppliedCategories());
        }

        [Fact]
        public async System.Threading.Tasks.Task EditedTaskIsSavedAsAChangeOfTheLoadedOne()
        {
            Plan plan = StandIn.NewPlan("Edit");
            User adele = StandIn.User("Adele"), alex = StandIn.User("Alex");
            var added = new PlannerTask2();
            added.SetAssignments(null, new List<string> { adele.Id });
            // The task is read back after creation so that loaded carries the server's current
            // assignments and version.
            PlannerTask2 loaded = GraphApi.GetTaskById(StandIn.NewTask(plan, "Draft", task: added).Id);

            // As the edit window's save builds it: the new values, the assignees as now chosen.
            var edit = new PlannerTask2 { PercentComplete = 100 };
            // The loaded assignments are passed in so that the change can remove Adele. The
            // asserts expect Alex alone afterwards.
            edit.SetAssignments(loaded.Assignments, new List<string> { alex.Id });
            edit.UpdateCategories(new List<int> { 2 });
            // The title is given unchanged, and the test expects it to stay "Draft".
            edit.SetTitle(loaded, "Draft");
            // The edit carries the version it was loaded at. The second save further down reuses
            // the same edit object.
            edit.SetETag(loaded);
            await GraphApi.UpdatePlannerTask(edit, null);

            PlannerTask2 saved = GraphApi.GetTaskById(loaded.Id);
            Assert.Equal(new List<string> { alex.Id }, saved.GetAssignedToUserIds());
            Assert.Equal(new List<int> { 2 }, saved.GetAppliedCategories());
            Assert.Equal(100, saved.PercentComplete);
            Assert.Equal("Draft", saved.Title);
            // The save is refused once the task changed since it was loaded.
            await Assert.ThrowsAnyAsync<Exception>(() => GraphApi.UpdatePlannerTask(edit, null));
        }

        [Fact]
        public void CustomFieldsComeFromTheSettingsTaskAndStayInTheDescription()
        {
            Plan plan = StandIn.NewPlan("Fields");
            var settings = new PlannerCustomSettings();
            settings.plannerTemplate.CustomFields.Add(new CustomField { Id = "cost", DisplayName = "Cost", FieldSetting = new FieldSetting { FieldType = "int" } });
            // This task's description holds the plan's custom-field settings, written from a
            // PlannerCustomSettings that defines one int field, "cost".
            PlannerTask2 settingsTask = StandIn.NewTask(plan, "A4P Custom Fields");
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(settingsTask.Id), new PlannerTaskDetails { Description = PlannerCustomSettings.GetDescriptionForCustomSettings(settings) });
            PlannerTask2 task = StandIn.NewTask(plan, "Buy paint");

            // The windows find the plan's fields in its settings task ...
            string setting = PMUtil.GetColumnSettingsFromDescription(GraphApi.SearchTask(plan.PlanId, "searchCustomField").Description);
            List<CustomField> fields = PlannerCustomSettings.GetCustomSettingsFromDescription(setting).plannerTemplate.CustomFields.ToList();
            Assert.Equal("Cost", fields.Single().DisplayName);
            // A description without settings gives null instead of empty settings.
            Assert.Null(PMUtil.GetColumnSettingsFromDescription("Buy the blue one"));

            // ... and keep the task's values after its description.
            string description = PMUtil.SetCustomFieldValuesInDescription("Buy the blue one", new Dictionary<string, object> { ["cost"] = 12 });
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(task.Id), new PlannerTaskDetails { Description = description });
            string saved = GraphApi.GetTaskDetail(task.Id, true).Description;
            Assert.Equal("Buy the blue one", PMUtil.GetCustomFieldResolvedDescription(saved));
            // The stored value is compared through ToString, so the test does not depend on the
            // type in which it comes back.
            Assert.Equal("12", PMUtil.GetCustomFieldValuesFromDescription(saved, fields)["cost"].ToString());
            // A task with no description still keeps its values.
            Assert.Equal("12", PMUtil.GetCustomFieldValuesFromDescription(PMUtil.SetCustomFieldValuesInDescription(null, new Dictionary<string, object> { ["cost"] = 12 }), fields)["cost"].ToString());
        }

        [Fact]
        public void ChecklistEditsAreSentAsOneChangeOfTheDetails()
        {
            Plan plan = StandIn.NewPlan("Checklist");
            PlannerTask2 task = StandIn.NewTask(plan, "Pack");
            var details = new PlannerTaskDetails { Checklist = new PlannerChecklistItems() };
            details.Checklist.AddChecklistItem("Tent");
            details.Checklist.AddChecklistItem("Stove");
            // CurrentTdw is the details object returned by the save that added Tent and Stove. The
            // list the window edits is built from it.
            var vm = new TaskViewModel { CurrentTw = task, CurrentTdw = GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(task.Id), details) };
            // Items read from the server keep their checklist ids. The Map item added below has no
            // id.
            vm.checkLists = new ObservableCollection<ChecklistItem>(vm.CurrentTdw.Checklist.Select(c => new ChecklistItem { Id = c.Key, Title = c.Value.Title }));

            vm.RemoveChecklistItem(vm.checkLists.Single(c => c.Title == "Stove"));
            vm.checkLists.Single().IsCompleted = true;
            vm.checkLists.Add(new ChecklistItem { Title = "Map" });
            // A blank item is added too. The expected result holds only Tent and Map, so blank
            // items must not be saved.
            vm.checkLists.Add(new ChecklistItem());
            Assert.True(vm.IsChecklistChanged());
            // The checklist from the view model is sent as one change of the details object it was
            // loaded from.
            GraphApi.UpdateTaskDetails(vm.CurrentTdw, new PlannerTaskDetails { Checklist = vm.GetChecklistUiValue() });

            var saved = GraphApi.GetTaskDetail(task.Id, true).Checklist.ToDictionary(c => c.Value.Title, c => c.Value.IsChecked);
            Assert.Equal(new Dictionary<string, bool?> { ["Tent"] = true, ["Map"] = false }, saved);
        }

        [Fact]
        public void FirstChecklistItemAndAttachmentGoToDetailsThatHadNone()
        {
            var details = new PlannerTaskDetails();
            var checklist = new PlannerChecklistItems();
            string id = checklist.AddChecklistItem("Tent");
            // The null first argument stands for details that had no checklist yet. The new item
            // keeps the id that AddChecklistItem returned.
            details.SetChecklistItems(null, checklist);
            Assert.Equal("Tent", details.Checklist[id].Title);
            // The attachment becomes a reference keyed by its address, with its name as the alias.
            details.SetAttachements(null, new List<TaskAttachment> { new TaskAttachment { Name = "Spec", Address = "https://example.com/spec.docx" } });
            Assert.Equal("Spec", details.References["https://example.com/spec.docx"].Alias);
        }

        [Fact]
        public async System.Threading.Tasks.Task TaskDetailViewSendsEachEditAfterLoading()
        {
            Plan plan = StandIn.NewPlan("Details");
            // A start date is set so that clearing it later is a real change.
            PlannerTask2 task = StandIn.NewTask(plan, "Hike", task: new PlannerTask2 { StartDateTime = new DateTimeOffset(2030, 5, 1, 12, 0, 0, TimeSpan.Zero) });
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(task.Id), new PlannerTaskDetails { Description = "Bring water" });
            var vm = new TaskDetailViewModel { TaskId = task.Id };
            await vm.LoadTask();
            // CreatedBy shows the creator's display name, "megan" for the signed-in user.
            Assert.Equal("megan", vm.CreatedBy);
            Assert.Equal("Bring water", vm.Description);
            // Loading must not write anything back to the task.
            Assert.Equal("Hike", GraphApi.GetTaskById(task.Id).Title);

            // Setting the property starts the save on its own and hands back nothing to await, so
            // the server is polled until the change shows.
            vm.StartDate = null;
            WaitFor(() => GraphApi.GetTaskById(task.Id).StartDateTime == null);
            vm.Title = "Long hike";
            WaitFor(() => GraphApi.GetTaskById(task.Id).Title == "Long hike");
        }
    }
}
