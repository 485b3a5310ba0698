/*
 * Runs one stored schedule task by its id and records the outcome on that task. RunThisTask loads
 * the task and switches on its task name: a Planner data sync into the database, an export
 * uploaded to OneDrive, or a backup written to a folder. The export and backup paths follow the
 * same steps. Each reads the task's JSON configuration, clones the named report, narrows it to the
 * chosen plans, fetches the data, drops columns, trims rows for trial licences and builds the file
 * path through GetFilePath. The export path writes to temporary storage, uploads the file and then
 * deletes it, while the backup path leaves its file in place.
 */
using PlannerAddIn.BE;
using GingerEx;
using GingerEx.Database;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.GExManagement;
using GingerExLib.Scheduler;
using GingerExLib.Settings;
using ElreVan.Reports;
using ElreVan.Utilities;
using Newtonsoft.Json;
using PlannerLib;
using PlannerLib.BE;
using PlannerLib.Consent;
using PlannerLib.UI.Utility;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GingerExService.Scheduler
{
    public class ScheduleTaskUtil
    {        
        /// <summary>
        /// A task that is not found is only logged and gets no status. A found task always gets a
        /// status written: success, disabled, a licence message, or the failure text from an
        /// exception. A task name that matches no case leaves the status as the empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RunThisTask(string taskId)
        {
            ScheduleTaskInfo taskToRun = ScheduleTaskInfo.GetScheduleTask(taskId);

            if (taskToRun != null)
            {
                string status = string.Empty;
                if (taskToRun.IsEnabled)
                {
                    try
                    {
                        // Both statics belong to the whole process and are set on every enabled
                        // run before any branch is chosen.
                        PMUtil.IsServiceProcess = true;
                        GraphApi.LoginInfo = null;                        
                        switch (taskToRun.TaskName)
                        {
                            case ScheduleTaskType.PlannerDataSync:
                                lock (taskToRun.TaskId)
                                {
                                    SyncTasksInDatabase();
                                    status = Tracer.LogSuccess;
                                }
                                break;
                            // Export and backup are gated by the licence check. Sync is not gated.
                            case ScheduleTaskType.ExportData:
                                if (isProOrTrialLicense())
                                {
                                    lock (taskToRun.TaskId)
                                    {
                                        ExportPlannerReportToOneDrive(taskToRun);
                                        status = Tracer.LogSuccess;
                                    }
                                }
                                else
                                {
                                    // The task is also switched off, so later runs take the
                                    // disabled path and record the disabled status.
                                    status = "Oops, Insufficient License, to run this task please upgrade license.";
                                    ScheduleTaskInfo.UpdateIsEnable(taskId, false);
                                }
                                break;
                            case ScheduleTaskType.BackupData:
                                if (isProOrTrialLicense())
                                {
                                    lock (taskToRun.TaskId)
                                    {
                                        BackupPlannerReport(taskToRun);
                                        status = Tracer.LogSuccess;
                                    }
                                }
                                else
                                {
                                    status = "Oops, Insufficient License, to run this task please upgrade license.";
                                    ScheduleTaskInfo.UpdateIsEnable(taskId, false);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.LogCriticalInfo(taskToRun.TaskName);
                        Tracer.LogException(ex);
                        status = "Failed due to " + ex.Message;
                    }
                }
                else
                {
                    status = Tracer.LogDisabled;
                    Tracer.Log(status);
                }

                // The status is written after the branch, so every outcome for a found task
                // (success, licence text, failure, disabled) is stored the same way.
                ScheduleTaskInfo.UpdateStatus(taskId, status);
            }
            else
            {
                Tracer.LogCriticalInfo("Task not found for execute with id= " + taskId);
            }
        }

        /// <summary>
        /// A trial licence qualifies first; otherwise a pro licence does. The licence info filled
        /// by out is not used here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool isProOrTrialLicense()
        {
            bool valid = false;
            LicenseInfo licenseInfo = default(LicenseInfo);
            if (LicenseUtil.IsTrialLicense(GraphApi.LoginInfo.Office365Account, false))
            {
                valid = true;
            }
            else if (ProductSetting.IsProLicensedUser(GraphApi.LoginInfo.Office365Account, out licenseInfo))
            {
                valid = true;
            }
            return valid;
        }

        /// <summary>
        /// Gets the current scope and looks up the PlannerTask target for that scope's
        /// organization. It passes the target to the table creator, then updates the data with both
        /// the sync-now and service-sync options set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SyncTasksInDatabase()
        {
            ScopeConfig scopeConfig = PlannerScope.GetCurrentScope();
            TargetDetail tagetDetail = TargetDetail.GetTargetDetail(Target.PlannerTask.ToString(), scopeConfig.OrganizationName);
            DBTableCreator.CreateExchangeDBTable(tagetDetail);
            ExchangeData.UpdateExchangeData(scopeConfig, tagetDetail, new ReportOptions() { IsSyncNow = true, IsServiceSync = true });
            return;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExportPlannerReportToOneDrive(ScheduleTaskInfo taskInfo)
        {
            // The configuration is the task's stored JSON. Its plan ids, columns, file name, type,
            // timestamp format, storage location and credentials drive all of the steps below.
            OneDriveScheduleDetail jsonDetails = JsonConvert.DeserializeObject<OneDriveScheduleDetail>(taskInfo.Configuration);
            GingerExReport report = GingerExReport.GetReportByName("MyPlannerTasks");
            // The query is changed on the clone, so the report fetched by name keeps its own
            // query.
            report = GingerExReport.CloneReport(report);
            // With no plan ids, the clone's existing query is used unchanged.
            if (jsonDetails.PlanIds.Count > 0)
            {
                report.Query = @"SELECT * FROM PlannerTask WHERE [PlanId] IN (" + StringResolver.GetSqlQueryForListValues(jsonDetails.PlanIds) + ") ORDER BY [PlanId]";
            }
            ReportDetailData plannerReport = ReportGenerator.GetReportData(PlannerScope.GetCurrentScope(), report, new List<GExArgument>(), jsonDetails.Columns, new ReportOptions());
            // The loop runs over a copied list because removing columns from the collection while
            // enumerating it directly would throw.
            foreach (DataColumn dataColumn in plannerReport.Data.Columns.Cast<DataColumn>().ToList())
            {
                if (dataColumn.ColumnName.StartsWith("[CF]"))
                {
                    plannerReport.Data.Columns.Remove(dataColumn.ColumnName);
                }
            }
            if (LicenseUtil.IsTrialLicense(GraphApi.LoginInfo.Office365Account, false))
            {
                // Trial licences keep half the rows, rounded down, taken from the top. For
                // example, 9 rows become 4 and 3 rows become 1. Tables of 2 rows or fewer are left
                // whole, so the row copy never starts from an empty sequence.
                if (plannerReport.Data.Rows.Count > 2)
                {
                    plannerReport.Data = plannerReport.Data.Rows.Cast<DataRow>().Take(plannerReport.Data.Rows.Count / 2).CopyToDataTable();
                }
            }
            string tempPath = GingerEx.Utilities.Common.GetAppsProTempStoragePath();
            string fileName = jsonDetails.FileName;
            if (jsonDetails.DoNotOverwriteFile)
            {
                // The timestamp format is used as a composite format string with DateTime.Now as
                // argument 0, so it must hold its own placeholder. The result sits between
                // underscores after one more underscore, giving name, two underscores, the stamp,
                // then an underscore.
                fileName += "_" + string.Format("_" + jsonDetails.FileTimeStampFormat + "_", DateTime.Now);
            }
            string filePath = GetFilePath(tempPath, jsonDetails.FileType, fileName);
            // Only XLSX goes to the Excel writer. CSV, HTML and any other type go through
            // ReportUtil.Export, and an unknown type still gets an .xlsx path from GetFilePath.
            if (jsonDetails.FileType.ToUpper() == "XLSX")
            {
                ExcelHelper.ExportExcel(filePath, plannerReport.Data);
            }
            else
            {
                ReportUtil.Export(plannerReport.Data, filePath, "MyPlannerTasks", new List<string>(), null, null);
            }
            // The upload runs before the temporary file is removed, and a failed upload throws
            // past the delete.
            OneDriveManager.UploadFileIntoOneDrive(GraphApi.GetCurrentUserOneDriveUrl(), jsonDetails.StorageLocation, jsonDetails.UserName, jsonDetails.Password, filePath);
            // A failure to delete the temporary file is swallowed, so an upload that has already
            // succeeded is still recorded as a success.
            try
            {
                File.Delete(filePath);
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BackupPlannerReport(ScheduleTaskInfo taskInfo)
        {
            // This follows the same steps as the OneDrive export. The difference is that the file
            // is written straight into the configured storage location and is neither uploaded nor
            // deleted.
            BackupScheduleDetail jsonDetails = JsonConvert.DeserializeObject<BackupScheduleDetail>(taskInfo.Configuration);
            GingerExReport report = GingerExReport.GetReportByName("MyPlannerTasks");
            report = GingerExReport.CloneReport(report);
            if (jsonDetails.PlanIds.Count > 0)
            {
                report.Query = @"SELECT * FROM PlannerTask WHERE [PlanId] IN (" + StringResolver.GetSqlQueryForListValues(jsonDetails.PlanIds) + ") ORDER BY [PlanId]";
            }
            ReportDetailData plannerReport = ReportGenerator.GetReportData(PlannerScope.GetCurrentScope(), report, new List<GExArgument>(), jsonDetails.Columns, new ReportOptions());
            foreach (DataColumn dataColumn in plannerReport.Data.Columns.Cast<DataColumn>().ToList())
            {
                if (dataColumn.ColumnName.StartsWith("[CF]"))
                {
                    plannerReport.Data.Columns.Remove(dataColumn.ColumnName);
                }
            }
            if (LicenseUtil.IsTrialLicense(GraphApi.LoginInfo.Office365Account, false))
            {
                if (plannerReport.Data.Rows.Count > 2)
                {
                    plannerReport.Data = plannerReport.Data.Rows.Cast<DataRow>().Take(plannerReport.Data.Rows.Count / 2).CopyToDataTable();
                }
            }
            string fileName = jsonDetails.FileName;
            if (jsonDetails.DoNotOverwriteFile)
            {
                fileName += "_" + string.Format("_" + jsonDetails.FileTimeStampFormat + "_", DateTime.Now);
            }
            // Unlike the export path, the target folder comes from the task configuration instead
            // of temporary storage.
            string filePath = GetFilePath(jsonDetails.StorageLocation, jsonDetails.FileType, fileName);
            if (jsonDetails.FileType.ToUpper() == "XLSX")
            {
                ExcelHelper.ExportExcel(filePath, plannerReport.Data);
            }
            else
            {
                ReportUtil.Export(plannerReport.Data, filePath, "MyPlannerTasks", new List<string>(), null, null);
            }
        }


        /// <summary>
        /// The type is matched without regard to case because it is upper-cased first. Any type
        /// other than CSV or HTML gets .xlsx. For example, a folder, "csv" and "Tasks" give the
        /// folder combined with Tasks.csv.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFilePath(string dirctoryPath, string fileType, string fileName)
        {
            string filePath = string.Empty;
            switch (fileType.ToUpper())
            {
                case "XLSX":
                    filePath = Path.Combine(dirctoryPath, fileName) + ".xlsx";
                    break;
                case "CSV":
                    filePath = Path.Combine(dirctoryPath, fileName) + ".csv";
                    break;
                case "HTML":
                    filePath = Path.Combine(dirctoryPath, fileName) + ".html";
                    break;
                default:
                    filePath = Path.Combine(dirctoryPath, fileName) + ".xlsx";
                    break;
            }
            return filePath;
        }
    }
}
