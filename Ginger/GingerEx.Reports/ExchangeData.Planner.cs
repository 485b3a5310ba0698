using GingerEx.Database;
using Microsoft.Graph;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.BE;
using PlannerLib.Consent;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx.Reports
{
    public static partial class ExchangeData
    {
        /// <summary>
        /// The tasks of every plan of the signed-in account (GraphApi), one row each by TaskId,
        /// resolved as the Planner windows resolve them (PMUtil.GetResolvedTask). Each custom field
        /// of the plan (kept in the settings task that CustomFieldsConfig saves) is the
        /// column "[CF]" + its name; rows of tasks no longer in Planner stay.
        /// </summary>
        private static void UpdatePlannerTasks(TargetDetail targetDetail)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (Plan plan in GraphApi.GetMyPlans(true))
            {
                List<PlannerTask2> tasks = GraphApi.GetTasks(plan.PlanId, null);
                Dictionary<string, PlannerTaskDetails> details = tasks.ToDictionary(t => t.Id, t => GraphApi.GetTaskDetail(t.Id, true));
                PlanDetail planDetail = new PlanDetail { PlanID = plan.PlanId, DisplayName = plan.DisplayName, GroupID = plan.GroupId, Buckets = GraphApi.GetBuckets(plan.PlanId), ProjectDetail = GraphApi.GetProjectDetails(plan.PlanId) };
                PlannerTask2 customFieldsTask = tasks.FirstOrDefault(t => t.Title == "A4P Custom Fields");
                planDetail.CustomFields = PlannerCustomSettings.GetCustomFieldsFromDescription(customFieldsTask == null ? null : details[customFieldsTask.Id].Description);
                List<User> members = GraphApi.GetGroupMembers(plan.GroupId);
                foreach (PlannerTask2 task in tasks)
                {
                    ResolvedTaskWrapper resolved = PMUtil.GetResolvedTask(planDetail, task, details[task.Id], members, null);
                    // A sub-task's reference to its parent is named "{parent title}-{parent id}".
                    PlannerTask2 parent = tasks.FirstOrDefault(p => details[task.Id].References?.Any(r => r.Value?.Alias?.EndsWith("-" + p.Id) == true) == true);
                    Dictionary<string, object> row = new Dictionary<string, object>
                    {
                        { "TaskId", task.Id }, { "PlanId", plan.PlanId }, { "PlanTitle", plan.DisplayName }, { "BucketId", task.BucketId }, { "BucketName", resolved.bucketId },
                        { "Title", task.Title }, { "Description", PMUtil.GetCustomFieldResolvedDescription(resolved.description) },
                        { "PercentCompleted", task.PercentComplete == 100 ? "Completed" : task.PercentComplete > 0 ? "In progress" : "Not started" }, { "Priority", task.Priority },
                        { "StartDateTime", resolved.startDateTime }, { "DueDateTime", resolved.dueDateTime }, { "CreatedDateTime", resolved.createdDateTime }, { "CompletedDateTime", resolved.completedDateTime },
                        { "AssignedToTaskBoardFormat", resolved.assignedTo }, { "CreatedBy", resolved.createdBy }, { "CompletedBy", resolved.completedBy }, { "Categories", resolved.exp_activelabels },
                        { "ChecklistItemCount", task.ChecklistItemCount }, { "ActiveChecklistItemCount", task.ActiveChecklistItemCount }, { "ReferenceCount", task.ReferenceCount },
                        { "ConversationThreadId", task.ConversationThreadId }, { "ParentTask", parent?.Title }, { "ParentTaskId", parent?.Id }
                    };
                    foreach (CustomField customField in planDetail.CustomFields)
                    {
                        row["[CF]" + customField.DisplayName] = resolved.customFields[customField.Id]?.ToString();
                    }
                    rows.Add(row);
                }
            }
            DBManager.UpdateExistingData(targetDetail, targetDetail.IdentityColumn, rows);
        }
    }
}
