/*
 * End-to-end tests of plan creation, member changes and the task actions, run through GraphApi and
 * PlannerManager against the server that the shared StandIn fixture starts with Megan signed in.
 * Each test makes its own plans and tasks with StandIn.NewPlan and StandIn.NewTask, so the tests
 * share one server but no data. The task actions take report rows built by StandIn.Rows, a list of
 * arguments and a callback, and each test checks the result by reading the task back through
 * GraphApi.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Graph;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib;
using PlannerLib.Consent;
using Xunit;

namespace Planner.Tests
{
    /// <summary>
    /// xUnit gives every class in the "Planner" collection one StandIn, built before the first test
    /// and disposed after the last, and runs those tests one at a time. This matters because
    /// GraphApi.LoginInfo, which the fixture sets, is shared by all of them.
    /// </summary>
    [Collection("Planner")]
    public class PlannerJobTests
    {
        /// <summary>
        /// Each ActionResultInfo that an action reports is added to the list. The fixed JobId lets
        /// a test check that the updates carry the job they were started for.
        /// </summary>
        private static ActionCallBackInfo CallBack(List<ActionResultInfo> updates) =>
            new ActionCallBackInfo { ActionUpdateDelegate = updates.Add, JobId = "job" };

        [Fact]
        public void CreatePlanAndChangeItsMembers()
        {
            Plan plan = StandIn.NewPlan("Launch");
            // The new plan must show up in all three plan lists, including the selected plans kept
            // for the contoso.com domain.
            Assert.Contains(GraphApi.GetMyPlans(true, null), p => p.PlanId == plan.PlanId && p.DisplayName == "Launch");
            Assert.Contains(GraphApi.GetAllPlans(false, null), p => p.PlanId == plan.PlanId);
            Assert.Contains(PM_Settings.GetSelectedPlans("contoso.com"), p => p.PlanId == plan.PlanId);

            List<User> members = GraphApi.GetGroupMembers(plan.GroupId);
            // The group holds Megan, who created it and is listed as "megan", and Adele, whom
            // NewPlan adds.
            Assert.Equal(new[] { "Adele Vance", "megan" }, members.Select(m => m.DisplayName).OrderBy(n => n));
            // The new list keeps Megan, drops Adele and adds Alex, so UpdatePlanMembers has to
            // find one addition and one removal by comparing the two lists.
            var newMembers = members.Where(m => m.DisplayName == "megan").Append(StandIn.User("Alex")).ToList();
            // An empty result means no error. The changes string lists additions before deletions,
            // separated by ';'.
            Assert.Equal("", PlannerManager.UpdatePlanMembers(plan.PlanId, plan.GroupId, members, newMembers, out string changes));
            Assert.Equal("Added Alex Wilber;Deleted Adele Vance", changes);
            Assert.Equal(new[] { "Alex Wilber", "megan" }, GraphApi.GetProjectUsers(plan.PlanId).Select(m => m.DisplayName).OrderBy(n => n));
        }

        [Fact]
        public void TaskActionsUpdateProgressPostTheCommentRenameAndDelete()
        {
            Plan plan = StandIn.NewPlan("Release");
            PlannerTask2 task = StandIn.NewTask(plan, "Ship it");
            var updates = new List<ActionResultInfo>();

            // The argument list holds the new percentage. The single row's status column reports
            // the outcome.
            var rows = PlannerManager.UpdateTaskActions("Update_Progress", StandIn.Rows(plan, task), new List<object> { 100 }, CallBack(updates));
            Assert.Equal("Success", rows.Single()[Constants_Headers.StatusHeader]);
            PlannerTask2 done = GraphApi.GetTaskById(task.Id);
            Assert.Equal(100, done.PercentComplete);
            // Completing the task is expected to leave exactly one post, containing "Task
            // completed", in the task's conversation thread.
            Assert.Contains("Task completed", GraphApi.GetPosts(plan.GroupId, done.ConversationThreadId, false).Single().Body.Content);
            // The task is passed by ref, so the ConversationThreadId read on the next line is the
            // one PostMail leaves on it.
            PlannerManager.PostMail(plan.GroupId, ref done, "Checked by QA");
            Assert.Contains("Checked by QA", GraphApi.GetPosts(plan.GroupId, done.ConversationThreadId, true).Single().Body.Content);

            // Only Title is set on the change. The next asserts check that the fields left unset,
            // such as PercentComplete, keep their values.
            PlannerManager.UpdateTaskChanges(new List<object> { new List<TaskChangeInfo> { new TaskChangeInfo { PlanId = plan.PlanId, TaskId = task.Id, Title = "Shipped" } } }, updates.Add);
            PlannerTask2 renamed = GraphApi.GetTaskById(task.Id);
            Assert.Equal("Shipped", renamed.Title);
            Assert.Equal(100, renamed.PercentComplete);

            // Delete takes no arguments. Afterwards GetTaskById gives null for the deleted task.
            PlannerManager.UpdateTaskActions("Delete_Task", StandIn.Rows(plan, task), new List<object>(), CallBack(updates));
            Assert.Null(GraphApi.GetTaskById(task.Id));
            Assert.Equal("job", updates.Last().JobId);
        }

        [Fact]
        public void CopyTaskToAnotherPlanCopiesDetailsAttachmentAndConversation()
        {
            Plan source = StandIn.NewPlan("Source"), target = StandIn.NewPlan("Target");
            PlannerTask2 task = StandIn.NewTask(source, "Sketch", "Design");
            // A real temporary file is uploaded so that its content can be compared after the
            // copy.
            string file = Path.Combine(Path.GetTempPath(), "sketch.txt");
            System.IO.File.WriteAllText(file, "lines and boxes");
            DriveItem upload = GraphApi.UploadAttachment(source.GroupId, file);
            var details = new PlannerTaskDetails { Description = "First sketch", Checklist = new PlannerChecklistItems(), References = new PlannerExternalReferences() };
            details.Checklist.AddChecklistItem("Paper");
            // The reference points at the uploaded file's web address in the source group.
            details.References.AddReference(upload.WebUrl, "Sketch file");
            GraphApi.UpdateTaskDetails(GraphApi.GetTaskDetailForNewTask(task.Id), details);
            PlannerManager.PostMail(source.GroupId, ref task, "Looks good");

            // The first argument is the target plan. The status text for a copy differs from the
            // plain "Success" that other actions report.
            var rows = PlannerManager.UpdateTaskActions("Copy_Task", StandIn.Rows(source, task), new List<object> { target, null, true, true }, CallBack(new List<ActionResultInfo>()));

            Assert.Equal("Copy task succeeded", rows.Single()[Constants_Headers.StatusHeader]);
            PlannerTask2 copy = GraphApi.GetTasks(target.PlanId, null).Single();
            // The copy lands in a bucket of the target plan with the same name as the source
            // bucket.
            Assert.Equal("Design", GraphApi.GetBuckets(target.PlanId).Single(b => b.Id == copy.BucketId).Name);
            PlannerTaskDetails copied = GraphApi.GetTaskDetail(copy.Id, true);
            Assert.Equal("First sketch", copied.Description);
            Assert.Equal("Paper", copied.Checklist.Single().Value.Title);
            // The attachment reference is expected to point into the target group, not the source
            // group.
            Assert.Contains("/groups/" + target.GroupId + "/", copied.References.Single().Key);
            string downloaded = Path.Combine(Path.GetTempPath(), "sketch-copy.txt");
            // Downloading the file by name from the target group checks that the file itself was
            // copied, not just the link to it.
            GraphApi.DownloadGroupFile(target.GroupId, "sketch.txt", downloaded);
            Assert.Equal("lines and boxes", System.IO.File.ReadAllText(downloaded));
            Assert.Contains("Looks good", GraphApi.GetPosts(target.GroupId, copy.ConversationThreadId, false).Single().Body.Content);
        }
    }
}
