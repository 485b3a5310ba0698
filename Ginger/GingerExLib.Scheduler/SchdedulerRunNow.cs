using ElreVan.Reports;
using ElreVan.Utilities;
using GExService.Scheduler;
using GingerEx;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.Policy;
using PlannerLib.UI.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace GingerExLib.Scheduler
{
    /// <summary>
    /// Runs one report schedule, step by step: generates each selected report as a file of the
    /// schedule's file type, mails the reports to the notification addresses (attached, or in
    /// the body when asked), stores the files in the storage folder under
    /// Reports\{schedule name}, mails that folder, and records the run in the summaries
    /// (SummaryViewer). A trial licence keeps the first half of each report's rows.
    /// </summary>
    public class SchdedulerRunNow
    {
        private readonly GExScheduleInfo scheduleInfo;
        private readonly string scheduleName;
        private readonly DateTime runTime = DateTime.Now;
        private readonly List<GeneratedReport> reports = new List<GeneratedReport>();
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
            string tempPath = Directory.CreateDirectory(Path.Combine(Common.GetAppsProTempStoragePath(), scheduleInfo.ScheduleId)).FullName;
            ScopeConfig scope = PlannerScope.GetCurrentScope();
            bool isTrial = LicenseUtil.IsTrialLicense(scope?.Office365Account, false);
            foreach (ReportInfo reportInfo in Detail.SelectedReports)
            {
                GingerExReport report = GingerExReport.GetReport(reportInfo.ReportID) ?? GingerExReport.GetReportByName(reportInfo.ReportName);
                if (report == null)
                {
                    throw new InvalidOperationException("The report " + (reportInfo.ReportName ?? reportInfo.ReportID) + " is not in the catalogue.");
                }
                GeneratedReport generated = new GeneratedReport { Name = report.ReportName, Description = new List<string> { "Generated for " + runTime + " on " + scheduleName } };
                generated.Data = ReportGenerator.GetReportData(scope, report, new List<GExArgument>(), new List<string>(), new ReportOptions { IsServiceSync = true }).Data;
                if (isTrial && generated.Data.Rows.Count > 2)
                {
                    generated.Description.Add("Trial version result records ( " + (generated.Data.Rows.Count / 2) + " of " + generated.Data.Rows.Count + " ) have been cut to hide client identity.");
                    generated.Data = generated.Data.Rows.Cast<DataRow>().Take(generated.Data.Rows.Count / 2).CopyToDataTable();
                }
                generated.FilePath = Path.Combine(tempPath, report.ReportName + "_" + runTime.ToString("yyyyMMddHHmmss") + GetExtension(Detail.fileType));
                if (Detail.fileType == FileType.Excel)
                {
                    ExcelHelper.ExportExcel(generated.FilePath, generated.Data);
                }
                else
                {
                    ReportUtil.Export(generated.Data, generated.FilePath, generated.Name, generated.Description, null, null);
                }
                reports.Add(generated);
            }
        }

        public void SendReports(string scheduleName)
        {
            string body = Detail.sendReportPlainText ?? string.Empty;
            if (Detail.isSendReportInEmailBody)
            {
                // Each report as an HTML table in an HTML mail, as CSV text in a plain one.
                foreach (GeneratedReport report in reports)
                {
                    string textPath = Path.ChangeExtension(report.FilePath, Detail.isSendReportInHTML ? ".body.html" : ".body.csv");
                    ReportUtil.Export(report.Data, textPath, report.Name, report.Description, null, null);
                    body += (Detail.isSendReportInHTML ? "<br/>" : Environment.NewLine + Environment.NewLine) + File.ReadAllText(textPath);
                    File.Delete(textPath);
                }
            }
            SendMail(string.IsNullOrEmpty(Detail.sendReportSubject) ? scheduleName : Detail.sendReportSubject, body, Detail.isSendReportInHTML, Detail.isSendReportInEmailBody ? new List<string>() : reports.Select(r => r.FilePath).ToList());
        }

        public void StoreReports()
        {
            storagePath = Directory.CreateDirectory(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", scheduleName)).FullName;
            foreach (GeneratedReport report in reports)
            {
                string storedPath = Path.Combine(storagePath, Path.GetFileName(report.FilePath));
                File.Copy(report.FilePath, storedPath, true);
                File.Delete(report.FilePath);
                report.FilePath = storedPath;
            }
        }

        public void SendPath(string scheduleName)
        {
            string body = "The reports of the schedule " + scheduleName + " are stored in " + storagePath + ":" + Environment.NewLine
                + string.Join(Environment.NewLine, reports.Select(r => Path.GetFileName(r.FilePath)));
            SendMail(scheduleName + " - reports stored", body, false, new List<string>());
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

        /// <summary>
        /// Mails each notification address through the stored mail server, when the schedule
        /// sends mail. A failed address is logged and recorded, and the others still get mail.
        /// </summary>
        private void SendMail(string subject, string body, bool isBodyHtml, List<string> attachments)
        {
            if (!Detail.IsSendEmail)
            {
                return;
            }
            MailServerSettings settings = MailServerSettings.Load();
            foreach (string address in Detail.SendEmailNotificationAddress)
            {
                try
                {
                    using (SMTPMailClient client = new SMTPMailClient(settings.UserName, settings.Password, settings.ServerName, settings.Port, address, settings.UserName, settings.UseSSL))
                    {
                        client.TimeOut = settings.TimeOut;
                        client.Message.Subject = subject;
                        client.Message.Body = body;
                        client.Message.IsBodyHtml = isBodyHtml;
                        client.Message.Priority = settings.isHighPriority ? MailPriority.High : MailPriority.Normal;
                        attachments.ForEach(file => client.Message.Attachments.Add(new Attachment(file)));
                        client.SendMail(settings.UserName);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.LogCriticalInfo("Send report failed for Mail ID " + address);
                    Tracer.LogException(ex);
                    mailErrors.Add(address + ": " + ex.Message);
                }
            }
        }

        private static string GetExtension(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.Csv:
                    return ".csv";
                case FileType.Html:
                    return ".html";
                case FileType.Pdf:
                    return ".pdf";
                case FileType.WordDocument:
                    return ".docx";
                default:
                    return ".xlsx";
            }
        }

        private class GeneratedReport
        {
            public string Name;
            public DataTable Data;
            public List<string> Description;
            public string FilePath;
        }
    }
}
