using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using Microsoft.Graph;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.BE;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GingerExLib.GExManagement.Planner
{
    /// <summary>
    /// Plan templates and Excel task templates. A plan template is a list of tasks kept in the
    /// PlanTemplate target's table: Id is the template's name, InternalId the task's own id in
    /// it, the other columns those of the task import (Constants_Headers), so that a template's
    /// tasks are imported into a plan as an Excel sheet's are (PlannerManager.ImportTasks). An
    /// Excel template is a workbook kept under its name in the storage folder's "ExcelTemplates".
    /// </summary>
    public static class PlanTemplateUtil
    {
        private const string ExcelTemplatesFolder = "ExcelTemplates";

        /// <summary>The task import's columns that a template keeps for each task.</summary>
        private static readonly string[] TemplateColumns = { Constants_Headers.TaskHeader, Constants_Headers.BucketHeader, Constants_Headers.TaskDescriptionHeader, Constants_Headers.AssignToHeader,
            Constants_Headers.StartDateHeader, Constants_Headers.DueDateHeader, Constants_Headers.PercentCompleteHeader, Constants_Headers.PriorityHeader, Constants_Headers.CategoriesHeader,
            Constants_Headers.ChecklistHeader, Constants_Headers.AttachmentsHeader, Constants_Headers.ShowOnCardHeader };

        /// <summary>The names of the Excel templates, or of the plan templates, in name order.</summary>
        public static List<string> GetTemplateNames(ScopeConfig scope, bool isExcelTemplate)
        {
            if (isExcelTemplate)
            {
                string folder = GetExcelTemplatesFolder();
                return System.IO.Directory.GetFiles(folder, "*.xlsx").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
            }
            TargetDetail targetDetail = GetTemplateTarget(scope);
            return DBManager.GetDataAsDic(targetDetail.DatabaseName, "SELECT DISTINCT [Id] FROM " + DBManager.QuoteName(targetDetail.TableName) + " ORDER BY [Id]").Select(r => r["Id"].ToString()).ToList();
        }

        /// <summary>
        /// The tasks a new template takes, read from Planner in the import's columns: the selected
        /// tasks (each row's "Id" is its plan, IDKey the task), or else the plan's tasks, those
        /// completed only when asked. The plan's settings task is left out.
        /// </summary>
        public static List<Dictionary<string, object>> GetTasksToCreateTemplate(ScopeConfig scope, string templateName, string planId, bool includeCompletedTasks, List<Dictionary<string, string>> selectedTasks, ReportCallBackInfo callBackInfo)
        {
            Dictionary<string, List<string>> planTasks = selectedTasks != null && selectedTasks.Count > 0
                ? selectedTasks.GroupBy(t => t[Constants_Headers.IdHeader]).ToDictionary(g => g.Key, g => g.Select(t => t[PlannerEntityUtils.IDKey]).ToList())
                : new Dictionary<string, List<string>> { { planId, null } };
            List<Dictionary<string, object>> templateTasks = new List<Dictionary<string, object>>();
            foreach (KeyValuePair<string, List<string>> plan in planTasks)
            {
                callBackInfo?.ReportUpdateDelegate?.Invoke(new ResultInfo { IsProgressMsg = true, Message = "Reading the tasks of the plan for " + templateName + "..." });
                List<PlannerTask2> tasks = PlannerLib.Consent.GraphApi.GetTasks(plan.Key, null).Where(t => plan.Value == null ? (includeCompletedTasks || t.PercentComplete != 100) && t.Title != GingerEx.Constants.DescriptionSettingTaskTitle : plan.Value.Contains(t.Id)).ToList();
                List<PlannerBucket> buckets = PlannerLib.Consent.GraphApi.GetBuckets(plan.Key);
                PlannerCategoryDescriptions labels = PlannerLib.Consent.GraphApi.GetProjectDetails(plan.Key).CategoryDescriptions;
                List<User> members = PlannerLib.Consent.GraphApi.GetProjectUsers(plan.Key);
                foreach (PlannerTask2 task in tasks)
                {
                    PlannerTaskDetails details = PlannerLib.Consent.GraphApi.GetTaskDetail(task.Id, true);
                    templateTasks.Add(new Dictionary<string, object>
                    {
                        { Constants_Headers.TaskHeader, task.Title },
                        { Constants_Headers.BucketHeader, buckets.FirstOrDefault(b => b.Id == task.BucketId)?.Name },
                        { Constants_Headers.TaskDescriptionHeader, PMUtil.GetCustomFieldResolvedDescription(details.Description) },
                        { Constants_Headers.AssignToHeader, string.Join(";", PlannerAddIn.BE.Common.ResolveUserNames(members, task.Assignments?.Select(a => a.Key).ToList() ?? new List<string>())) },
                        { Constants_Headers.StartDateHeader, task.StartDateTime?.ToString("yyyy-MM-dd") },
                        { Constants_Headers.DueDateHeader, task.DueDateTime?.ToString("yyyy-MM-dd") },
                        { Constants_Headers.PercentCompleteHeader, task.PercentComplete?.ToString() },
                        { Constants_Headers.PriorityHeader, task.Priority?.ToString() },
                        { Constants_Headers.CategoriesHeader, string.Join(", ", Enumerable.Range(1, 25).Where(i => Label<bool?>(task.AppliedCategories, i) == true).Select(i => "\"" + (Label<string>(labels, i) ?? "Category " + i) + "\"")) },
                        { Constants_Headers.ChecklistHeader, string.Join(", ", (details.Checklist ?? Enumerable.Empty<KeyValuePair<string, PlannerChecklistItem>>()).Select(c => "\"" + c.Value.Title + "\" <" + (c.Value.IsChecked ?? false) + ">")) },
                        { Constants_Headers.AttachmentsHeader, string.Join(", ", (details.References ?? Enumerable.Empty<KeyValuePair<string, PlannerExternalReference>>()).Select(r => "\"" + r.Value.Alias + "\" <" + r.Key + ">")) },
                        { Constants_Headers.ShowOnCardHeader, details.PreviewType == PlannerPreviewType.NoPreview ? string.Empty : details.PreviewType?.ToString() }
                    });
                }
            }
            return templateTasks;
        }

        /// <summary>Keeps the tasks as the template's; isOverride first drops the tasks the template had.</summary>
        public static void CreateTemplate(ScopeConfig scope, string templateName, List<Dictionary<string, object>> tasks, bool isOverride)
        {
            TargetDetail targetDetail = GetTemplateTarget(scope);
            if (isOverride)
            {
                Delete(targetDetail, "Id", new List<string> { templateName });
            }
            List<Dictionary<string, object>> rows = tasks.Select(t => TemplateColumns.Where(t.ContainsKey).ToDictionary(c => c, c => t[c])).ToList();
            rows.ForEach(r =>
            {
                r["InternalId"] = Guid.NewGuid().ToString();
                r["Id"] = templateName;
            });
            DBManager.UpdateExistingData(targetDetail, targetDetail.IdentityColumn, rows);
        }

        /// <summary>
        /// The template's tasks as rows of the task import into the plan (by its id), each in its
        /// template bucket or, when one is given, in bucketName.
        /// </summary>
        public static List<Dictionary<string, string>> GetTemplateTasks(ScopeConfig scope, string templateName, string planName, string planId, string bucketName)
        {
            TargetDetail targetDetail = GetTemplateTarget(scope);
            return DBManager.GetData(targetDetail.DatabaseName, "SELECT * FROM " + DBManager.QuoteName(targetDetail.TableName) + " WHERE [Id] = @Id", new Dictionary<string, object> { { "@Id", templateName } })
                .Rows.Cast<System.Data.DataRow>().Select(row =>
                {
                    Dictionary<string, string> task = TemplateColumns.ToDictionary(c => c, c => row[c].ToString(), StringComparer.OrdinalIgnoreCase);
                    task[Constants_Headers.PlanHeader] = planName;
                    task[Constants_Headers.PlanIdHeader] = planId;
                    if (!string.IsNullOrEmpty(bucketName))
                    {
                        task[Constants_Headers.BucketHeader] = bucketName;
                    }
                    return task;
                }).ToList();
        }

        /// <summary>Keeps the workbook as the Excel template of this name (an existing one is replaced).</summary>
        public static void CreateExcelTemplate(ScopeConfig scope, string templateName, string filePath)
        {
            System.IO.File.Copy(filePath, Path.Combine(GetExcelTemplatesFolder(), templateName + ".xlsx"), true);
        }

        /// <summary>A copy of the Excel template to import from; the caller deletes it after use.</summary>
        public static string GetExcelTemplatePath(ScopeConfig scope, string templateName)
        {
            string copy = Path.Combine(GingerEx.Utilities.Common.GetAppsProTempStoragePath(), templateName + "_" + Guid.NewGuid().ToString("N") + ".xlsx");
            System.IO.File.Copy(Path.Combine(GetExcelTemplatesFolder(), templateName + ".xlsx"), copy);
            return copy;
        }

        /// <summary>
        /// Deletes the plan templates of these names; with isTask, deletes the Planner tasks of
        /// these ids instead (and their report rows).
        /// </summary>
        public static void DeleteTemplates(ScopeConfig scope, List<string> ids, bool isTask = false)
        {
            if (isTask)
            {
                foreach (string taskId in ids)
                {
                    PlannerLib.Consent.GraphApi.DeleteTask(PlannerLib.Consent.GraphApi.GetTaskById(taskId));
                }
                Delete(TargetDetail.GetTargetDetail(Target.PlannerTask.ToString(), scope?.OrganizationName), "TaskId", ids);
            }
            else
            {
                Delete(GetTemplateTarget(scope), "Id", ids);
            }
        }

        /// <summary>Deletes these tasks (by InternalId) from their templates.</summary>
        public static void DeleteTemplateTaks(ScopeConfig scope, List<string> ids)
        {
            Delete(GetTemplateTarget(scope), "InternalId", ids);
        }

        /// <summary>Label i of applied categories or of category names (Category1 ... Category25).</summary>
        private static T Label<T>(object labels, int i)
        {
            return labels == null ? default(T) : (T)labels.GetType().GetProperty("Category" + i).GetValue(labels);
        }

        private static TargetDetail GetTemplateTarget(ScopeConfig scope)
        {
            TargetDetail targetDetail = TargetDetail.GetTargetDetail("PlanTemplate", scope?.OrganizationName);
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            return targetDetail;
        }

        internal static void Delete(TargetDetail targetDetail, string column, List<string> values)
        {
            if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName) && values.Count > 0)
            {
                Dictionary<string, object> parameters = values.Select((v, i) => new { v, i }).ToDictionary(p => "@p" + p.i, p => (object)p.v);
                DBManager.RunQuery(targetDetail.DatabaseName, "DELETE FROM " + DBManager.QuoteName(targetDetail.TableName) + " WHERE " + DBManager.QuoteName(column) + " IN (" + string.Join(", ", parameters.Keys) + ")", parameters);
            }
        }

        private static string GetExcelTemplatesFolder()
        {
            return System.IO.Directory.CreateDirectory(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), ExcelTemplatesFolder)).FullName;
        }
    }

    public static class PlannerEntityUtils
    {
        /// <summary>The key of a selected report row that holds the Planner task's id.</summary>
        public const string IDKey = "InternalId";
    }
}
