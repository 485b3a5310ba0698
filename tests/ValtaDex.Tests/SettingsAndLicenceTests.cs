/*
 * Runs three paths end to end: the advanced settings log level reaching the tracer, a report
 * mailed through a local SMTP capture, and licence saving and checking. The report test calls
 * SendReportUtil's steps in the order the background sender uses. The body and the file are
 * generated first, then the server is connected and the file attached, then one message is sent
 * per address. The licence test removes its licence in a finally block and then asserts the store
 * is empty, so the store ends as it began.
 */
using ElreVan.Utilities;
using GingerEx.Settings;
using GingerEx.Utilities;
using Newtonsoft.Json;
using Service.Tests;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Xunit;

namespace ValtaDex.Tests
{
    public class SettingsAndLicenceTests
    {
        [Fact]
        public void AdvancedSettings_LogLevelIsAppliedToTheTracer()
        {
            // AdvancedSettingsWin's save.
            AdvancedSettings settings = AdvancedSettings.Load();
            // The settings are saved before SetTracerLogLevel is called, as the settings window
            // does; the assertion then reads the tracer's level by its name.
            settings.DebugLevel = LogLevel.Error;
            AdvancedSettings.Save(settings);
            AdvancedSettings.SetTracerLogLevel();
            Assert.Equal("ERROR", Tracer.GetLogLevel().Name);
        }

        [Fact]
        public void SendReport_MailsTheReportInTheTextAndAsAFileToEachAddress()
        {
            // Two columns and one row; ColumnNames selects only Mail, so the body table should
            // hold the address cell and not the name cell.
            DataTable data = new DataTable();
            data.Columns.Add("Name");
            data.Columns.Add("Mail");
            data.Rows.Add("Adele", "adele@contoso.com");
            SendReportDetails details = new SendReportDetails
            {
                MailIDList = { "one@company.example", "two@company.example" }, MailSubject = "Mailboxes", MailBody = "Hi users,<br/>",
                IsSendReportAsMailBody = true, IsSendReportAsAttachement = true, ReportFileType = FileType.Csv, ReportFileName = "Mailboxes",
                ReportDescription = "Generated today\n", ColumnNames = new Collection<string> { "Mail" }, CurrentReportType = "Mailboxes"
            };
            // The sink is created before any report step so the sends reach it, and it is disposed
            // when the block ends; each captured message is kept as raw text in Messages.
            using (SmtpSink sink = new SmtpSink())
            {
                // SendReportBgw's steps.
                SendReportUtil sendReportUtil = new SendReportUtil(details, data);
                // Generation of the body and the file comes before AddAttachmentFile, so there is
                // a file to attach.
                sendReportUtil.GenerateReportsWithMailBody();
                sendReportUtil.GenerateReportsAsFile();
                sendReportUtil.ConnectMailServer();
                sendReportUtil.AddAttachmentFile();
                // One SendReports call per address, so two addresses give two messages, in list
                // order.
                details.MailIDList.ForEach(mailId => sendReportUtil.SendReports(mailId, details.IsSendReportAsAttachement));

                // Message 0 is checked for the HTML body, the selected column's cell, the absent
                // name cell, and an attachment named from ReportFileName plus the CSV extension.
                Assert.Equal(2, sink.Messages.Count);
                Assert.Contains("To: two@company.example", sink.Messages[1]);
                Assert.Contains("text/html", sink.Messages[0]);
                Assert.Contains("<td>adele@contoso.com</td>", sink.Messages[0]);
                Assert.DoesNotContain("<td>Adele</td>", sink.Messages[0]);
                Assert.Contains("filename=Mailboxes.csv", sink.Messages[0]);
            }
        }

        [Fact]
        public void Licence_ImportedKeyIsRefusedAndAStoredOneIsNotInForce()
        {
            // Each licence call writes its result text into message through ref, so each Contains
            // checks only the latest call.
            string message = string.Empty;
            LicenseDetail license = new LicenseDetail
            {
                LicenseName = "Ginger Project", MachineName = Environment.MachineName, LicenseType = "Project", Terms = "12M",
                ValidFrom = DateTime.Today.AddDays(-1).ToString(LicenseDetail.DateFormat), ValidTo = DateTime.Today.AddYears(1).ToString(LicenseDetail.DateFormat),
                SupportValidFrom = string.Empty, SupportValidTo = string.Empty, LicenseKey = "KEY-1", NumberOfDomains = 2
            };
            // A key for this machine is refused as not confirmed, nothing is stored, and so the
            // trial-or-licensed check then reports that no licence is registered.
            Assert.False(LicenseUtil.SaveLicense(license, ref message));
            Assert.Contains("not confirmed", message);
            Assert.Empty(LicenseUtil.GetAllLicenseDetails());
            Assert.False(LicenseUtil.IsValidTrialorLicensedVersion(ref message));
            Assert.Contains("No licence is registered", message);

            // With another machine's name the refusal text names that machine.
            license.MachineName = "OTHER-PC";
            Assert.False(LicenseUtil.SaveLicense(license, ref message));
            Assert.Contains("OTHER-PC", message);

            // A licence written into the store (and applied to a scope) is still not in force: its key is asked about.
            license.MachineName = Environment.MachineName;
            license.AppliedScopes.Add("contoso.com");
            // LicenseDetail.Save writes the licence into the store without going through
            // SaveLicense; the applied scope reads back through AppliedScopesStr.
            LicenseDetail.Save(license);
            try
            {
                Assert.Equal("contoso.com", LicenseDetail.Load().Single().AppliedScopesStr);
                Assert.False(LicenseUtil.IsValidTrialorLicensedVersion(ref message));
                Assert.False(LicenseUtil.CheckLicenseForThisFeature("contoso.com", Feature.Admin, ref message));
                // Since the stored licence is not in force, the scope still counts as a trial.
                Assert.True(LicenseUtil.IsTrialVersion(ScopeTests.Office365Scope(), true));
            }
            finally
            {
                // The licence was saved as "Ginger Project" but is removed by its lower-case name,
                // and the Empty check after the finally block confirms the match ignores case.
                LicenseDetail.RemoveLicense("ginger project");
            }
            Assert.Empty(LicenseDetail.Load());
        }
    }
}
