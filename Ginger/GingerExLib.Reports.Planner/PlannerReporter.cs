using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.GExManagement.Planner;
using Microsoft.Graph;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.BE;
using PlannerLib.Consent;
using System.Collections.Generic;
using System.Linq;

namespace GingerExLib.Reports.Planner
{
    /// <summary>
    /// The Planner report data in the local database: a row per task in the PlannerTask target's
    /// table (read by the Planner reports, the Gantt chart and the calendar), a row per plan in the
    /// PlannerPlan target's. The sync (ExchangeData) writes them for every plan of the signed-in account;
    /// the screens write the rows of what they changed.
    /// </summary>
    public static class PlannerReporter
    {
        /// <summary>The task rows' columns that the calendar reads: a task spans its start to its due date.</summary>
        public const string TaskStartDateAttributes = "StartDateTime";
        public const string TaskEnddateAttributes = "DueDateTime";
        public const string TaskDueDateAttributes = "DueDateTime";
        public const string TaskTitleAttributes = "Title";

        /// <summary>Writes the row of a task that a task window saved (UcTask, UcAddTask: ResultData[2]).</summary>
        public static void UpdateSelectedTaskWrapper(ScopeConfig scope, ResolvedTaskWrapper task, bool isNewTask = false)
        {
            if (task != null)
            {
                Write(Target.PlannerTask, scope, new List<Dictionary<string, object>> { GetTaskRow(task, task.CustomFieldSettings) });
            }
        }

        /// <summary>
        /// Writes the rows of the tasks in an action's results (each result's Planner task, as
        /// PlannerManager returns it), read again from Planner.
        /// </summary>
        public static void UpdateSelectedTaskWs(ScopeConfig scope, List<Dictionary<string, object>> results)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            var tasks = results.SelectMany(r => r.Values.OfType<PlannerTask>().Select(t => new { t.Id, PlanId = t.PlanId ?? (r.ContainsKey(Constants_Headers.PlanIdHeader) ? r[Constants_Headers.PlanIdHeader] as string : null) }))
                .Where(t => t.Id != null && t.PlanId != null);
            foreach (var plan in tasks.GroupBy(t => t.PlanId))
            {
                rows.AddRange(GetTaskRows(GraphApi.GetPlanW(plan.Key), plan.Select(t => t.Id).ToList()));
            }
            Write(Target.PlannerTask, scope, rows);
        }

        /// <summary>Removes the rows of tasks deleted from Planner (the task window's Delete).</summary>
        public static void DeleteTaskRows(ScopeConfig scope, List<string> taskIds)
        {
            PlanTemplateUtil.Delete(TargetDetail.GetTargetDetail(Target.PlannerTask.ToString(), scope?.OrganizationName), "TaskId", taskIds);
        }

        /// <summary>Writes the row of a plan that the Create Plan window made.</summary>
        public static void UpdateSelectedPlanInDB(ScopeConfig scope, Plan plan)
        {
            Write(Target.PlannerPlan, scope, new List<Dictionary<string, object>> { GetPlanRow(plan) });
        }

        internal static Dictionary<string, object> GetPlanRow(Plan plan)
        {
            return new Dictionary<string, object> { { "PlanId", plan.PlanId }, { "PlanName", plan.DisplayName }, { "GroupId", plan.GroupId } };
        }

        /// <summary>
        /// The rows of the plan's tasks (those of taskIds, or all), resolved as the Planner windows
        /// resolve them (PMUtil.GetResolvedTask). The plan's settings task gives its custom fields.
        /// </summary>
        internal static List<Dictionary<string, object>> GetTaskRows(Plan plan, List<string> taskIds = null)
        {
            List<PlannerTask2> tasks = GraphApi.GetTasks(plan.PlanId, null);
            Dictionary<string, PlannerTaskDetails> details = tasks.Where(t => taskIds == null || taskIds.Contains(t.Id) || t.Title == GingerEx.Constants.DescriptionSettingTaskTitle).ToDictionary(t => t.Id, t => GraphApi.GetTaskDetail(t.Id, true));
            PlanDetail planDetail = new PlanDetail { PlanID = plan.PlanId, DisplayName = plan.DisplayName, GroupID = plan.GroupId, Buckets = GraphApi.GetBuckets(plan.PlanId), ProjectDetail = GraphApi.GetProjectDetails(plan.PlanId) };
            PlannerTask2 customFieldsTask = tasks.FirstOrDefault(t => t.Title == GingerEx.Constants.DescriptionSettingTaskTitle);
            planDetail.CustomFields = PlannerCustomSettings.GetCustomFieldsFromDescription(customFieldsTask == null ? null : details[customFieldsTask.Id].Description);
            List<User> members = GraphApi.GetGroupMembers(plan.GroupId);
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (PlannerTask2 task in tasks.Where(t => taskIds == null || taskIds.Contains(t.Id)))
            {
                ResolvedTaskWrapper resolved = PMUtil.GetResolvedTask(planDetail, task, details[task.Id], members, null);
                // A sub-task's reference to its parent is named "{parent title}-{parent id}".
                PlannerTask2 parent = tasks.FirstOrDefault(p => details[task.Id].References?.Any(r => r.Value?.Alias?.EndsWith("-" + p.Id) == true) == true);
                resolved.ParentTask = parent?.Title;
                resolved.ParentTaskId = parent?.Id;
                Dictionary<string, object> row = GetTaskRow(resolved, planDetail.CustomFields);
                row["BucketId"] = task.BucketId;
                row["Priority"] = task.Priority;
                row["ReferenceCount"] = task.ReferenceCount;
                row["ConversationThreadId"] = task.ConversationThreadId;
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// A task's row: progress as "Not started", "In progress" or "Completed", its labels'
        /// names, its attachments as "File Attachment{name},Link:{address}" each (as DBInfoUtil
        /// reads them), each custom field as the column "[CF]" + its name.
        /// </summary>
        internal static Dictionary<string, object> GetTaskRow(ResolvedTaskWrapper task, IEnumerable<CustomField> customFields)
        {
            Dictionary<string, object> row = new Dictionary<string, object>
            {
                { "TaskId", task.id }, { "PlanId", task.planId }, { "PlanTitle", task.planName }, { "BucketName", task.bucketId },
                { "Title", task.title }, { "Description", PMUtil.GetCustomFieldResolvedDescription(task.description) },
                { "PercentCompleted", task.Progress == Status.Completed.ToString() ? "Completed" : task.Progress == Status.InProgress.ToString() ? "In progress" : "Not started" }, { "Priority", task.PriorityNumber },
                { "StartDateTime", task.startDateTime }, { "DueDateTime", task.dueDateTime }, { "CreatedDateTime", task.createdDateTime }, { "CompletedDateTime", task.completedDateTime },
                { "AssignedToTaskBoardFormat", task.assignedTo }, { "CreatedBy", task.createdBy }, { "CompletedBy", task.completedBy }, { "Categories", task.exp_activelabels },
                { "ChecklistItemCount", task.checklistItemCount }, { "ActiveChecklistItemCount", task.activeChecklistItemCount }, { "ParentTask", task.ParentTask }, { "ParentTaskId", task.ParentTaskId },
                { "Attachments", string.Concat(task.attachments.Where(a => a.Value != null).Select(a => "File Attachment" + a.Value.Alias + ",Link:" + a.Key)) }
            };
            foreach (CustomField customField in customFields ?? Enumerable.Empty<CustomField>())
            {
                row["[CF]" + customField.DisplayName] = task.customFields[customField.Id]?.ToString();
            }
            return row;
        }

        /// <summary>Writes the rows into the target's table (made when missing), by the target's key.</summary>
        private static void Write(Target target, ScopeConfig scope, List<Dictionary<string, object>> rows)
        {
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(target.ToString(), scope?.OrganizationName);
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            DBManager.UpdateExistingData(targetDetail, targetDetail.IdentityColumn, rows);
        }
    }
}
