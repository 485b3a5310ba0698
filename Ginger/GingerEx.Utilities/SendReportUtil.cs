using ElreVan.Reports;
using GingerEx.Settings;
using PlannerLib.UI.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace GingerEx.Utilities
{
    /// <summary>
    /// Mails a report's rows as SendReportDetails asks, step by step: the report in the mail's
    /// text (an HTML table in an HTML mail, CSV text in a plain one) and/or as a file of the
    /// report's type, then one mail for each address through the mail server.
    /// </summary>
    public class SendReportUtil
    {
        private readonly SendReportDetails details;
        private readonly DataTable data;
        private readonly List<string> description;
        private string body;
        private string reportFile;
        private MailServerSettings mailServer;
        private bool isAttachmentAdded;

        public SendReportUtil(SendReportDetails details, DataTable data)
        {
            this.details = details;
            // Only the requested columns that exist in the table are kept, in the requested order.
            // If none are left, or none were asked for, all columns are sent.
            List<string> columns = details.ColumnNames?.Where(data.Columns.Contains).ToList();
            this.data = columns != null && columns.Count > 0 ? new DataView(data).ToTable(false, columns.ToArray()) : data;
            // Blank lines are dropped. With CRLF text, each kept line still ends in '\r', because
            // only '\n' is split on.
            description = (details.ReportDescription ?? string.Empty).Split('\n').Where(line => line.Trim().Length > 0).ToList();
            body = details.MailBody ?? string.Empty;
        }

        /// <summary>
        /// Any '&lt;' followed by a letter counts as a tag: "&lt;b&gt;hi&lt;/b&gt;" makes an HTML
        /// mail, but "a &lt; b" does not.
        /// </summary>
        private bool IsHtmlMail => Regex.IsMatch(details.MailBody ?? string.Empty, "<[a-zA-Z][^>]*>");

        public void GenerateReportsWithMailBody()
        {
            // A unique name in temp storage keeps parallel sendings from overwriting each other's
            // text file.
            string textPath = Path.Combine(Common.GetAppsProTempStoragePath(), Guid.NewGuid() + (IsHtmlMail ? ".html" : ".csv"));
            ReportUtil.Export(data, textPath, details.CurrentReportType, description, null, null);
            // Each call appends another copy of the report to the body.
            body += (IsHtmlMail ? "<br/>" : Environment.NewLine + Environment.NewLine) + File.ReadAllText(textPath);
            File.Delete(textPath);
        }

        public void GenerateReportsAsFile()
        {
            // For example, Pdf gives ".pdf" and Html gives ".html".
            string extension = details.ReportFileType == FileType.Excel ? ".xlsx" : details.ReportFileType == FileType.WordDocument ? ".docx" : "." + details.ReportFileType.ToString().ToLowerInvariant();
            // A fresh folder per call lets the file carry the report's own name without colliding
            // with another sending.
            string folder = Directory.CreateDirectory(Path.Combine(Common.GetAppsProTempStoragePath(), Guid.NewGuid().ToString())).FullName;
            reportFile = Path.Combine(folder, (string.IsNullOrEmpty(details.ReportFileName) ? details.CurrentReportType : details.ReportFileName) + extension);
            if (details.ReportFileType == FileType.Excel)
            {
                ExcelHelper.ExportExcel(reportFile, data);
            }
            else
            {
                ReportUtil.Export(data, reportFile, details.CurrentReportType, description, null, null);
            }
        }

        /// <summary>The file GenerateReportsAsFile wrote, or null.</summary>
        public string ReportFile => reportFile;

        /// <summary>Takes the mail server of this sending, else the stored one; there must be one.</summary>
        public void ConnectMailServer()
        {
            // This sending's own server settings win over the stored ones.
            mailServer = details.MailServerData ?? MailServerSettings.Load();
            if (string.IsNullOrEmpty(mailServer.ServerName))
            {
                throw new InvalidOperationException("No mail server is set. Please set the mail server first.");
            }
        }

        public void AddAttachmentFile()
        {
            // Only records whether a file exists, so GenerateReportsAsFile must run before this or
            // no attachment is sent.
            isAttachmentAdded = reportFile != null;
        }

        /// <summary>
        /// Sends one mail to mailId. ConnectMailServer must run first, because mailServer is only
        /// set there.
        /// </summary>
        public void SendReports(string mailId, bool isAttachment)
        {
            // The server account's user name is also used as the sender address.
            using (SMTPMailClient client = new SMTPMailClient(mailServer.UserName, mailServer.Password, mailServer.ServerName, mailServer.Port, mailId, mailServer.UserName, mailServer.UseSSL))
            {
                client.TimeOut = mailServer.TimeOut;
                client.Message.Subject = details.MailSubject;
                client.Message.Body = body;
                client.Message.IsBodyHtml = IsHtmlMail;
                client.Message.Priority = mailServer.isHighPriority ? MailPriority.High : MailPriority.Normal;
                // The file is attached only when this call asks for it and AddAttachmentFile found
                // a file.
                if (isAttachment && isAttachmentAdded)
                {
                    client.Message.Attachments.Add(new Attachment(reportFile));
                }
                client.SendMail(mailServer.UserName);
            }
        }
    }
}
