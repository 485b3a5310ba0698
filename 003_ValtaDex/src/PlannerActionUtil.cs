/*
 * Runs a Planner action on selected tasks in the background while keeping the local offline task
 * table in step with it. RunAction reads the stored rows for the selected tasks and writes the
 * expected new values into the store first. It then registers an ActionData on the shared static
 * ActionStatusModel and starts RunActionAsync without awaiting it. RunActionAsync calls
 * PlannerManager.UpdateTaskActions on a worker thread, which can report progress through
 * SetActionResult (matched by JobId). When the action ends, the results become a DataTable, and
 * the saved rows are written back for tasks that did not succeed.
 */
using ElreVan.Utilities;
using Microsoft.Graph;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GingerExLib;
using static PlannerLib.UI.UIUtil;
using Telerik.Windows.Controls;
using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Database;
using GingerEx.Utilities;

namespace ValtaDex
{
    public class PlannerActionUtil
    {
        /// <summary>
        /// Shared by every action run; the static constructor creates it, so it is never null
        /// before the first RunAction unless a caller sets it to null.
        /// </summary>
        private static ActionStatusModel _actionStatusModel;
        public static ActionStatusModel ActionStatusModel { get => _actionStatusModel; set => _actionStatusModel = value; }


        static PlannerActionUtil()
        {
            _actionStatusModel = new ActionStatusModel();
        }

        /// <summary>
        /// Every selected object must have a "TaskId" key, or the Select throws. The method returns
        /// as soon as the background run starts, so the wait cursor covers only the database work
        /// and setup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RunAction(ScopeConfig Scope, ActionSettings actionSettings, List<Dictionary<string, string>> selectedObjects, List<Object> args)
        {
            using (new WaitCursor())
            {
                // This snapshot is taken before any change and is kept as OldData, so
                // RevertFailedChangesinDBData can restore rows later.
                List<Dictionary<string, Object>> oldData = DBInfoUtil.GetTaskDetailsAsDic(Scope, selectedObjects.Select(x => x["TaskId"]).ToList(), new List<string>());

                //In advanced edit we need to update DB before running actions to verify if user has made some changes to same task from other source.
                if (oldData.Count > 0)
                {
                    // When no stored rows are found, nothing is written here and OldData stays
                    // empty, so the later revert check (0 > success) never fires.
                    UpdateOfflineDBData(Scope, actionSettings.ActionName, oldData, args);
                }
                // The fresh GUID JobId is the key SetActionResult uses to find this entry among
                // all running actions.
                ActionData actionData = new ActionData { ActionName = actionSettings.ActionName, JobId = Guid.NewGuid().ToString(), Action = actionSettings, Objects = selectedObjects, Parameters = args, OldData = oldData };
                ActionStatusModel.AddActionData(actionData);
                // Not awaited: RunActionAsync is async void, so the caller cannot observe its
                // completion or exceptions, and its own try/catch logs them.
                RunActionAsync(Scope, actionData);
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static async void RunActionAsync(ScopeConfig Scope, ActionData actionData)
        {
            try
            {
                // The delegate and JobId are handed to PlannerManager so partial results come back
                // to SetActionResult for this entry.
                PlannerAddIn.BE.ActionUpdateDelegate callbackFnc = new PlannerAddIn.BE.ActionUpdateDelegate(SetActionResult);
                ActionCallBackInfo callbackInfo = new ActionCallBackInfo { ActionUpdateDelegate = callbackFnc, JobId = actionData.JobId };
                actionData.ProcessInfo = callbackInfo;
                actionData.IsProgress = true;
                actionData.ProgressMessage = "Please wait...";
                ActionStatusModel.UpdateActionStatus();

                try
                {
                    // Task.Run keeps the long update off the calling thread; the result is
                    // assigned inside the lambda.
                    await Task.Run(() => actionData.Result = PlannerManager.UpdateTaskActions(actionData.Action.ActionName, actionData.Objects, actionData.Parameters, callbackInfo));
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    // On failure a single synthetic result row is built. It has no ResultTaskId,
                    // so success becomes 0 and the revert restores every snapshot row.
                    actionData.ProgressMessage = "Action Exception: " + ex.Message;
                    Dictionary<string, object> taskResult = new Dictionary<string, object>();
                    taskResult[ConstsPlnr.ActionResult] = ConstsPlnr.GeneralErrorGuid;
                    taskResult[ConstsPlnr.ExtendedActionResult] = PlannerAddIn.BE.Common.GetDetailedMsg(ex);

                    actionData.Result = new List<Dictionary<string, object>>() { taskResult };
                }

                actionData.ResultData = GetDataAsDataTable(actionData.Action, actionData.Result);
                actionData.IsProgress = false;
                // Only rows that have an ActionResult key are counted. For example, results
                // Success, Success, an error and one row without the key give success 2 and failed
                // 1.
                int success = actionData.Result.Where(x => x.ContainsKey(ConstsPlnr.ActionResult) && x[ConstsPlnr.ActionResult].ToString() == "Success").ToList().Count;
                int failed = actionData.Result.Where(x => x.ContainsKey(ConstsPlnr.ActionResult) && x[ConstsPlnr.ActionResult].ToString() != "Success").ToList().Count;

                // The revert runs only when fewer successes than snapshot rows were counted. For
                // example, 5 stored rows and 3 successes trigger it, and the revert then picks the
                // failed tasks one by one.
                if (actionData.OldData.Count > success)
                {
                    RevertFailedChangesinDBData(Scope, actionData);
                }

                // The exception text set above begins with "Action Exception:", not "Error:", so
                // it is replaced here by the count summary.
                if (!actionData.ProgressMessage.StartsWith("Error:"))
                {
                    actionData.ProgressMessage = "Successfully completed, Success:" + success + ", failed:" + failed + "";
                }

                actionData = null;
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }


            // Runs even after an exception, so the status view is refreshed with the final state.
            ActionStatusModel.UpdateActionStatus();

        }

        /// <summary>
        /// Called through the delegate given to PlannerManager. Each call replaces the whole Result
        /// list and shows progress such as "4/10". If no entry has the JobId, actionData is null
        /// and the exception is logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetActionResult(ActionResultInfo actionRstInfo)
        {
            try
            {
                if (actionRstInfo != null && !string.IsNullOrEmpty(actionRstInfo.JobId))
                {
                    ActionData actionData = ActionStatusModel.Actions.FirstOrDefault(a => a.JobId.Equals(actionRstInfo.JobId));
                    actionData.Result = actionRstInfo.ResultInfo;
                    actionData.ResultData = GetDataAsDataTable(actionData.Action, actionData.Result);
                    actionData.ProgressMessage = "Action partially Completed successfully - Completed actions: " + actionData.Result.Count + "/" + actionData.Objects.Count + ", Please wait...";
                }

            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        /// <summary>
        /// Columns are the union of result keys in order of first appearance, leaving out keys with
        /// the extended prefix. Any failure leaves whatever was built so far.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DataTable GetDataAsDataTable(ActionSettings actionSettings, List<Dictionary<string, object>> results)
        {
            DataTable dataTable = new DataTable();
            try
            {
                if (results.Count > 0)
                {
                    bool partialResult = false;
                    foreach (Dictionary<string, object> obj in results)
                    {
                        foreach (KeyValuePair<string, object> keyValue in obj)
                        {
                            if (!keyValue.Key.StartsWith(ConstsPlnr.ExtendedResultKeyPrefix) && !dataTable.Columns.Contains(keyValue.Key))
                            {
                                dataTable.Columns.Add(keyValue.Key);
                            }
                            else
                            {
                                // Set whenever a key is skipped: either it has the extended prefix
                                // or it is already a column. So two result rows sharing any key
                                // also set the flag.
                                partialResult = true;
                            }
                        }
                    }
                    // If no row has an ActionResult key, this throws, and the empty-catch returns
                    // the table with columns but no rows.
                    dataTable.Columns[ConstsPlnr.ActionResult].SetOrdinal(dataTable.Columns.Count - 1);//moved result col at last
                    // For CommentTask or ViewHistory with the flag set, rows lacking a result or
                    // with an error-prefixed result sort first (key ""), and the rest are ordered
                    // by result value. Otherwise the original order is kept.
                    foreach (Dictionary<string, object> obj in actionSettings != null && (actionSettings.ActionName.Equals(ConstsPlnr.CommentTask) || actionSettings.ActionName.Equals(ConstsPlnr.ViewHistory)) && partialResult ? results.OrderBy(x => !x.ContainsKey(ConstsPlnr.ActionResult) || x[ConstsPlnr.ActionResult].ToString().StartsWith(ConstsPlnr.ErrorResultPrefix) ? string.Empty : x[ConstsPlnr.ActionResult]).ToList() : results)
                    {
                        DataRow row = dataTable.NewRow();
                        foreach (DataColumn col in dataTable.Columns)
                        {
                            // Columns missing from this row stay DBNull.
                            if (obj.Keys.Contains(col.ColumnName))
                            {
                                row[col] = obj[col.ColumnName];
                            }
                        }
                        dataTable.Rows.Add(row);
                    }
                }
            }
            catch { }
            return dataTable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateOfflineDBData(ScopeConfig scope, string actionName, List<Dictionary<string, Object>> tasks, List<Object> args)
        {
            // Each entry holds TaskId plus only the fields the action changes, with args[0]
            // carrying the new value. Actions not listed in the switch contribute TaskId only.
            List<Dictionary<string, Object>> tasksToUpdate = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, Object> task in tasks)
            {
                Dictionary<string, Object> updatedTask = new Dictionary<string, object>();
                updatedTask[ConstsPlnr.TaskId] = task[ConstsPlnr.TaskId];
                switch (actionName)
                {
                    case ConstsPlnr.Bucket:
                        updatedTask[ConstsPlnr.BucketName] = (args[0] as PlannerBucket).Name;
                        break;
                    case ConstsPlnr.Progress:
                        int index = (int)args[0];
                        // For example, 100 gives Completed, 50 gives InProgress, and 0 gives
                        // NotStarted. Negative values and values above 100 also give NotStarted.
                        updatedTask[ConstsPlnr.TaskStatus] = index == 100 ? ConstsPlnr.TaskStatus_Completed : index > 0 && index < 100 ? ConstsPlnr.TaskStatus_InProgress : ConstsPlnr.TaskStatus_NotStarted;
                        break;
                    case ConstsPlnr.Assignment:
                        List<User> users = args[0] as List<User>;
                        updatedTask[ConstsPlnr.Assignees] = string.Join(", ", users.Select(x => x.DisplayName));
                        break;
                    case ConstsPlnr.ChangeDueDate:
                        TaskPeriodInfo tpInfo = args[0] != null ? (TaskPeriodInfo)args[0] : null;
                        // Stored dates are copied first, so a date the action leaves alone is
                        // written back unchanged.
                        updatedTask[ConstsPlnr.TaskStartDate] = task[ConstsPlnr.TaskStartDate];
                        updatedTask[ConstsPlnr.TaskDueDate] = task[ConstsPlnr.TaskDueDate];
                        if (tpInfo == null)
                        {
                            break;
                        }

                        // DateTime.MinValue marks a relative change. Null or any real date is
                        // written directly (null clears it). With MinValue, a nonzero
                        // PlusStartDate shifts the stored date, for example by 3 days. Otherwise
                        // the stored date stays.
                        if (tpInfo.StartDate == null || tpInfo.StartDate.Value != DateTime.MinValue)
                        {
                            updatedTask[ConstsPlnr.TaskStartDate] = tpInfo.StartDate;
                        }
                        else if (tpInfo.PlusStartDate != 0 && task[ConstsPlnr.TaskStartDate] != null)
                        {
                            updatedTask[ConstsPlnr.TaskStartDate] = ((DateTime)task[ConstsPlnr.TaskStartDate]).AddDays(tpInfo.PlusStartDate);
                        }

                        if (tpInfo.DueDate == null || tpInfo.DueDate.Value != DateTime.MinValue)
                        {
                            updatedTask[ConstsPlnr.TaskDueDate] = tpInfo.DueDate;
                        }
                        else if (tpInfo.PlusDueDate != 0 && task[ConstsPlnr.TaskDueDate] != null)
                        {
                            updatedTask[ConstsPlnr.TaskDueDate] = ((DateTime)task[ConstsPlnr.TaskDueDate]).AddDays(tpInfo.PlusDueDate);
                        }
                        break;
                    case ConstsPlnr.ChangeCategories:
                        List<TaskCategory> taskCategories = args[0] as List<TaskCategory>;
                        // Only categories with Status true are kept. Each is wrapped in Delimiter
                        // on both sides, as "Name::Id" when named (Id must parse as int) or as Map
                        // otherwise, and the parts are joined with ", ".
                        updatedTask[ConstsPlnr.Categories] = string.Join(", ", taskCategories.Where(x => x.Status).Select(b => ConstsPlnr.Delimiter + (string.IsNullOrEmpty(b.Name) ? b.Map : b.Name + "::" + int.Parse(b.Id)) + ConstsPlnr.Delimiter).ToList());
                        break;
                }
                tasksToUpdate.Add(updatedTask);
            }

            // The target table and database are resolved per organization.
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(ConstsPlnr.StoreTaskInfo, scope.OrganizationName);

            if (actionName.Equals(ConstsPlnr.DeleteTask))
            {
                //In case of delete, once confirmed soft delete to be done in BE itself.
                //since offline deleted tasks will be picked from file for offline reporting, So doing soft delete right here.
                List<string> taskToRemove = tasks.Select(x => x["TaskId"].ToString()).ToList();
                // Deletes bypass tasksToUpdate: matching rows are soft-deleted and marked Success
                // directly.
                string query = "update [" + targetDetail.TableName + "] set isdeleted = 1, Actionresult = 'Success', ExtendedActionResult = 'Success' where " + ConstsPlnr.TaskId + " IN " + StringResolver.GetSqlQueryForListValues(taskToRemove) + ConstsPlnr.SqlQueryEnd;
                DBManager.RunQuery(targetDetail.DatabaseName, query);
                return;
            }
            else
            {
                DBManager.UpdateExistingData(targetDetail, ConstsPlnr.TaskId, tasksToUpdate);
            }
        }

        /// <summary>
        /// For each snapshot row, the result is found by ResultTaskId, compared case-insensitively.
        /// The whole old row is written back when there is no result or its ActionResult is not
        /// "Success". A result without an ActionResult key is left as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RevertFailedChangesinDBData(ScopeConfig scope, ActionData actionData)
        {
            List<Dictionary<string, Object>> tasksToUpdate = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, Object> task in actionData.OldData)
            {
                Dictionary<string, Object> dicResult = actionData.Result.FirstOrDefault(x => x.ContainsKey(ConstsPlnr.ResultTaskId) && x[ConstsPlnr.ResultTaskId].ToString().Equals(task[ConstsPlnr.TaskId].ToString(), StringComparison.OrdinalIgnoreCase));
                if (dicResult == null || (dicResult.ContainsKey(ConstsPlnr.ActionResult) && dicResult[ConstsPlnr.ActionResult].ToString() != "Success"))
                {
                    tasksToUpdate.Add(task);
                }
            }
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(ConstsPlnr.StoreTaskInfo, scope.OrganizationName);
            DBManager.UpdateExistingData(targetDetail, ConstsPlnr.TaskId, tasksToUpdate);
        }
    }
}
