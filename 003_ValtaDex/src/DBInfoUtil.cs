/*
 * Reads plan and task records from database views, each target's table, database and view names
 * coming from settings for the scope's organisation. Loading plans first checks whether the target
 * table exists and, if it does not or a refresh is requested, runs a data exchange inside a loader
 * dialog before querying. Task lookups query the task view in groups of IDs and either map each
 * row dictionary to a task object with its attachments or return the raw rows, optionally as a
 * DataTable. When a table is missing, the list-returning methods return an empty list.
 */
using GingerEx.Database;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using ValtaDex.UtilityUI;
using PlannerAddIn.Consent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using PlannerAddIn.BE;

namespace ValtaDex
{
    public class DBInfoUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<PlanInfo> GetPlansFromDB(ScopeConfig scope,bool refresh = false)
        {
            // FirstOrDefault takes the first settings entry whose name matches Target.Plans, and
            // its OrganisationName is overwritten with the scope's before any table check.
            var target = DBSettings.Load().TargetDetails.Where(item => item.TargetName.Equals(Target.Plans.ToString())).FirstOrDefault();
            target.OrganisationName = scope.OrganizationName;
            List<PlanInfo> plans = new List<PlanInfo>();            
            // Loading runs when refresh is true or the table is absent; existence is checked again
            // afterwards rather than assuming the exchange created the table.
            if (refresh || !DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
            {
                var load = new Loader();
                // The action captures load itself, so the exchange receives the dialog's own
                // ReportOptions when the dialog runs it.
                load.Action = () => ExchangeData.UpdateExchangeData(scope, target,load.ReportOptions); 
                load.ShowDialog();
            }
            if(DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
            { 
            // All columns of the view named "vw_" plus ViewName are read; a ViewName of Plans
            // gives [dbo].[vw_Plans].
            string sqlquery = "select  * from [dbo].[vw_" + target.ViewName + "]";

            var tasksData = DBManager.GetDataAsDic(target.DatabaseName, sqlquery);

            foreach (var taskData in tasksData)
            {
                    // Only PlanId and PlanName are taken from each row.
                    PlanInfo plan = new PlanInfo
                    {
                        PlanId = taskData["PlanId"].ToString(),
                        PlanName = taskData["PlanName"].ToString()
                    };
                plans.Add(plan);                
            }
            }
            return plans;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<PlannerTaskInfo> GetTaskDetailsFromDB(ScopeConfig scope,List<string> taskIds)
        {
            List<PlannerTaskInfo> tasksInfo = new List<PlannerTaskInfo>();            
            // The task target comes from TargetDetail.GetTargetDetail for the organisation, and no
            // refresh is offered here.
            var target = TargetDetail.GetTargetDetail(Target.Tasks.ToString(), scope.OrganizationName);           
            if (DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
            {
                // One query is run per group produced by Split(5), and rows are appended in group
                // order.
                foreach (var taskIdList in taskIds.Split(5))
                {
                    // The IN list is built by StringResolver.GetSqlQueryForListValues from the
                    // group's IDs.
                    string sqlquery = "select  * from [dbo].[vw_" + target.ViewName + "] where taskid in (" + StringResolver.GetSqlQueryForListValues(taskIdList.ToList()) + ")";

                    var tasksData = DBManager.GetDataAsDic(target.DatabaseName, sqlquery);
                    foreach (var taskData in tasksData)
                    {
                        PlannerTaskInfo task = new PlannerTaskInfo
                        {
                            PlanId = taskData["PlanId"].ToString(),
                            PlanName = taskData["PlanName"].ToString(),

                            TaskId = taskData["TaskId"].ToString(),
                            Title = taskData["Title"].ToString(),

                            Bucket = (taskData["Bucket"] != null ? taskData["Bucket"].ToString() : ""),
                            Progress = (taskData["PercentComplete"] != null ? taskData["PercentComplete"].ToString() : ""),
                            AssignedTo = (taskData["AssignedTo"] != null ? taskData["AssignedTo"].ToString() : ""),
                            ParentTask = (taskData["ParentTitle"] != null ? taskData["ParentTitle"].ToString() : ""),
                            ParentTaskId = (taskData["ParentTaskId"] != null ? taskData["ParentTaskId"].ToString() : ""),
                        };

                        // Dates are cast from the row value when present; otherwise the task keeps
                        // its initial value.
                        task.StartDate = taskData["StartDate"] != null ? (DateTime?)taskData["StartDate"] : task.StartDate;
                        task.DueDate = taskData["DueDate"] != null ? (DateTime?)taskData["DueDate"] : task.DueDate;

                        // Attachments is reset to an empty dictionary, so tasks without attachment
                        // data still carry a non-null map.
                        task.Attachments = new Dictionary<string, string>();
                        if (taskData["Attachments"]!= null)
                        {
                            // Splitting on the literal "File Attachment" turns text that begins
                            // with the marker into an empty leading piece followed by one piece
                            // per attachment.
                            string[] attachments = Regex.Split(taskData["Attachments"].ToString(), "File Attachment");
                            if (attachments != null && attachments.Count() > 0)
                            {
                                //Start from last index
                                foreach (var attachment in Enumerable.Reverse(attachments))
                                {
                                    // A piece is kept only if its first two values are non-empty;
                                    // the first, trimmed, becomes the key and the second, with
                                    // "Link:" removed, the value.
                                    List<string> references = PlannerAddIn.BE.Common.GetCommaSeperatedValues(attachment);
                                    if (references.Count > 1 && !string.IsNullOrEmpty(references[0]) && !string.IsNullOrEmpty(references[1]))
                                    {
                                        string key = references[0].Trim();
                                        string value = references[1].Replace("Link:", string.Empty);
                                        // Pieces run last to first and assignment overwrites, so
                                        // when two pieces share a key the one earliest in the text
                                        // wins.
                                        task.Attachments[key] = value;
                                    }
                                }
                            }
                        }

                        tasksInfo.Add(task);
                    }                    
                }
            }
            return tasksInfo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataTable GetTaskDetailsAsDataTable(ScopeConfig scope, List<string> taskIds, List<string> columnsToLoad)
        {
            // The table is built from the same row dictionaries as GetTaskDetailsAsDic, so column
            // choice and grouping are identical.
            var tasksInfo = GetTaskDetailsAsDic(scope, taskIds, columnsToLoad);
            return DataUtil.GetDataAsDataTable(tasksInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Dictionary<string,object>> GetTaskDetailsAsDic(ScopeConfig scope, List<string> taskIds, List<string> columnsToLoad)
        {
            List<Dictionary<string, object>> tasksDataDic = new List<Dictionary<string, object>>();            
            var target = TargetDetail.GetTargetDetail(Target.Tasks.ToString(), scope.OrganizationName);
            if (DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
            {                
                // With no columns given, "*" selects all; otherwise names join as given, so TaskId
                // and Title produce "select TaskId,Title from ...".
                string taskDetails = "*";
                if(columnsToLoad != null && columnsToLoad.Count > 0)
                {
                    taskDetails = String.Join(",", columnsToLoad.ToArray());
                }

                // Here IDs are queried in groups from Split(10), against five in
                // GetTaskDetailsFromDB.
                foreach (var taskIdList in taskIds.Split(10))
                {
                    string sqlquery = "select " + taskDetails + " from [dbo].[vw_" + target.ViewName + "] where taskid in (" + StringResolver.GetSqlQueryForListValues(taskIdList.ToList()) + ")";
                    var taskList = DBManager.GetDataAsDic(target.DatabaseName, sqlquery);
                    // Rows are appended unchanged, so their keys follow the selected column names.
                    tasksDataDic.AddRange(taskList);
                }
            }
            return tasksDataDic;
        }
    }
}
