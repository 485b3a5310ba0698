using ElreVan.Utilities;
using GExService.Scheduler;
using GingerEx;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.Policy;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;

namespace GingerExLib.Scheduler
{
    /// <summary>
    /// Runs one report schedule, step by step: generates each selected report, from the data of
    /// the scope it was scheduled for as synced at the run (as the report page's Sync does), as a
    /// file of the schedule's file type, mails the reports to the notification addresses
    /// (attached, or in the body when asked) through SendReportUtil,
    /// stores the files in the storage folder under Reports\{schedule name}, mails that folder,
    /// and records the run in the summaries (SummaryViewer). As in the report viewers, the hidden
    /// key columns are left out and a trial keeps the first half of each report's rows.
    /// </summary>
    public class SchdedulerRunNow
    {
        private readonly GExScheduleInfo scheduleInfo;
        private readonly string scheduleName;
        private readonly DateTime runTime = DateTime.Now;
        private readonly List<SendReportUtil> reports = new List<SendReportUtil>();
        private readonly List<string> storedFiles = new List<string>();
        private readonly List<string> mailErrors = new List<string>();
        private string storagePath;

        public SchdedulerRunNow(GExScheduleInfo scheduleInfo, string scheduleName)
        {
            this.scheduleInfo = scheduleInfo;
            this.scheduleName = scheduleName;
        }

        private GExScheduleDetail Detail => scheduleInfo.ScheduleDetail;

        public void GenerateReports()
        {
            foreach (ReportInfo reportInfo in Detail.SelectedReports)
            {
                GingerExReport report = GingerExReport.GetReport(reportInfo.ReportID) ?? GingerExReport.GetReportByName(reportInfo.ReportName);
                if (report == null)
                {
                    throw new InvalidOperationException("The report " + (reportInfo.ReportName ?? reportInfo.ReportID) + " is not in the catalogue.");
                }
                ReportDetailData reportData = ReportGenerator.GetReportData(GetScope(reportInfo), report, new List<GExArgument>(), new List<string>(), new ReportOptions { IsSyncNow = true, IsServiceSync = true });
                DataTable data = new DataView(reportData.Data).ToTable(false, reportData.Data.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => !c.StartsWith(ReportConstants.RealName)).ToArray());
                List<string> description = new List<string> { "Generated for " + runTime + " on " + scheduleName };
                // The report data's licence message is the viewers' trial check (LicenseUtil.IsTrialVersion).
                if (reportData.LicenseMessage != null && data.Rows.Count > 2)
                {
                    description.Add("Trial version result records ( " + (data.Rows.Count / 2) + " of " + data.Rows.Count + " ) have been cut to hide client identity.");
                    data = data.Rows.Cast<DataRow>().Take(data.Rows.Count / 2).CopyToDataTable();
                }
                SendReportUtil sendReportUtil = new SendReportUtil(new SendReportDetails
                {
                    MailSubject = string.IsNullOrEmpty(Detail.sendReportSubject) ? scheduleName : Detail.sendReportSubject,
                    // SendReportUtil sends an HTML mail when the text holds a tag.
                    MailBody = Detail.isSendReportInHTML ? "<p>" + WebUtility.HtmlEncode(Detail.sendReportPlainText) + "</p>" : Detail.sendReportPlainText,
                    ReportFileType = Detail.fileType,
                    ReportFileName = report.ReportName + "_" + runTime.ToString("yyyyMMddHHmmss"),
                    ReportDescription = string.Join("\n", description),
                    CurrentReportType = report.ReportName
                }, data);
                sendReportUtil.GenerateReportsAsFile();
                reports.Add(sendReportUtil);
            }
        }

        public void SendReports(string scheduleName)
        {
            if (!Detail.IsSendEmail)
            {
                return;
            }
            foreach (SendReportUtil report in reports)
            {
                if (Detail.isSendReportInEmailBody)
                {
                    report.GenerateReportsWithMailBody();
                }
                report.AddAttachmentFile();
                SendMail(report, !Detail.isSendReportInEmailBody);
            }
        }

        public void StoreReports()
        {
            storagePath = Directory.CreateDirectory(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", scheduleName)).FullName;
            foreach (SendReportUtil report in reports)
            {
                string storedPath = Path.Combine(storagePath, Path.GetFileName(report.ReportFile));
                File.Copy(report.ReportFile, storedPath, true);
                Directory.Delete(Path.GetDirectoryName(report.ReportFile), true);
                storedFiles.Add(storedPath);
            }
        }

        public void SendPath(string scheduleName)
        {
            if (!Detail.IsSendEmail)
            {
                return;
            }
            string body = "The reports of the schedule " + scheduleName + " are stored in " + storagePath + ":" + Environment.NewLine
                + string.Join(Environment.NewLine, storedFiles.Select(Path.GetFileName));
            SendMail(new SendReportUtil(new SendReportDetails { MailSubject = scheduleName + " - reports stored", MailBody = body }, new DataTable()), false);
        }

        public void UpdateScheduleStatus(string scheduleName)
        {
            SummaryViewer.AddPolicyDetail(new PolicyDetail
            {
                policyID = scheduleInfo.ScheduleId,
                policyName = scheduleName,
                RunTime = runTime,
                StoragePath = storagePath,
                Status = mailErrors.Count == 0 ? Tracer.LogSuccess : "Mail failed: " + string.Join("; ", mailErrors)
            });
        }

        /// <summary>The saved scope the report was scheduled for; a report with none reads the Planner sign-in's.</summary>
        private static ScopeConfig GetScope(ReportInfo reportInfo)
        {
            if (string.IsNullOrEmpty(reportInfo.Scope))
            {
                return PlannerScope.GetCurrentScope();
            }
            return ScopeConfig.GetExchConfigDetail(reportInfo.Scope) ?? throw new InvalidOperationException("The scope " + reportInfo.Scope + " of the report " + reportInfo.ReportName + " is not among the saved scopes.");
        }

        /// <summary>
        /// Mails each notification address through the stored mail server. A failed address is
        /// logged and recorded, and the others still get mail.
        /// </summary>
        private void SendMail(SendReportUtil mail, bool isAttachment)
        {
            foreach (string address in Detail.SendEmailNotificationAddress)
            {
                try
                {
                    mail.ConnectMailServer();
                    mail.SendReports(address, isAttachment);
                }
                catch (Exception ex)
                {
                    Tracer.LogCriticalInfo("Send report failed for Mail ID " + address);
                    Tracer.LogException(ex);
                    mailErrors.Add(address + ": " + ex.Message);
                }
            }
        }
    }
}
