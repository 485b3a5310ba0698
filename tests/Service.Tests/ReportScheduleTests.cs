/*
 * Service-level tests for report schedules, plus checks of report export and of the database
 * helpers. ReportSchedule builds a daily schedule that mails one report. The one-off run writes
 * such schedules to a JSON file and passes the file to the service program's Main; the run-now
 * route instead reads a schedule saved through SchedulerSettings. Each scheduling test captures
 * mail with an SmtpSink and deletes the report folders through a Cleanup when its using block
 * ends. ReportExportTests writes one table to every supported extension, and DBManagerTests checks
 * the keyed update and the read through a dbo view.
 */
using ClosedXML.Excel;
using ElreVan.Reports;
using ElreVan.Utilities;
using GExService.Scheduler;
using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.Policy;
using GingerExLib.Scheduler;
using Newtonsoft.Json;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace Service.Tests
{
    public partial class ServiceTests
    {
        /// <summary>
        /// Runs every day (scheduleForEveryNdays = 1) and mails one report. reportInBody sets the
        /// body flag and the HTML flag together, so the report is either the HTML body of the mail
        /// or an attachment.
        /// </summary>
        private static GExScheduleInfo ReportSchedule(string name, bool enable, FileType fileType, bool reportInBody) => new GExScheduleInfo
        {
            ScheduleName = name,
            Enable = enable,
            TriggerDetail = new GExScheduleTrigger { scheduleType = ScheduleType.Daily, scheduleForEveryNdays = 1 },
            ScheduleDetail = new GExScheduleDetail
            {
                fileType = fileType,
                SelectedReports = { new ReportInfo { ReportID = "MyPlannerTasks", ReportName = "MyPlannerTasks" } },
                IsSendEmail = true,
                SendEmailNotificationAddress = { "team@company.example" },
                sendReportSubject = name + " subject",
                sendReportPlainText = "The tasks:",
                isSendReportInEmailBody = reportInBody,
                isSendReportInHTML = reportInBody
            }
        };

        [Fact]
        public void OneOffRun_EnabledScheduleStoresAndMailsItsExcelReport_DisabledIsSkipped()
        {
            // Holds the list of schedules handed to the service program as its only argument.
            string file = Path.GetTempFileName();
            // Using blocks dispose in reverse order, so the Cleanup runs first, then the fixture,
            // and the sink stops last, after all mail has been sent.
            using (SmtpSink sink = new SmtpSink())
            using (PlannerStandInFixture standIn = new PlannerStandInFixture())
            using (new Cleanup(() => Directory.Delete(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", "oneoff_test"), true)))
            {
                // The run syncs the signed-in account's tasks first.
                Enumerable.Range(1, 3).ToList().ForEach(i => GraphApi.AddTask(new PlannerTask2 { PlanId = standIn.Plan.Id, Title = "oneoff_test task " + i }));
                // The second schedule is disabled and uses CSV, so any output from it would show
                // up as a separate folder and summary entry.
                File.WriteAllText(file, JsonConvert.SerializeObject(new[] { ReportSchedule("oneoff_test", true, FileType.Excel, false), ReportSchedule("oneoff_test_off", false, FileType.Csv, false) }));
                // Main is non-public and static, so it is called through reflection. The string
                // array is wrapped in an object array so that it reaches Main as its single
                // parameter.
                typeof(GingerExService.Scheduler.GExJob).Assembly.GetType("GingerExService.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { file } });

                // Single() fails unless the run stored exactly one Excel file for the enabled
                // schedule.
                string stored = Directory.GetFiles(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", "oneoff_test"), "MyPlannerTasks_*.xlsx").Single();
                using (XLWorkbook workbook = new XLWorkbook(stored))
                {
                    IXLWorksheet sheet = workbook.Worksheet(1);
                    Assert.Equal("Gantt", sheet.Name);
                    // Finds the column whose header cell reads Title and takes its used cells. The
                    // header cell is among them, but the prefix filter below leaves it out.
                    List<string> titles = sheet.Column(sheet.FirstRow().Cells().First(c => c.GetString() == "Title").Address.ColumnNumber).CellsUsed().Select(c => c.GetString()).ToList();
                    // No licence: a trial's half of the 3 rows.
                    Assert.Single(titles, t => t.StartsWith("oneoff_test"));
                }
                // The report, attached, then where it is stored.
                Assert.Equal(2, sink.Messages.Count);
                // The first mail carries the schedule's subject and attaches the stored file by
                // name; the second only names the stored file.
                Assert.Contains("Subject: oneoff_test subject", sink.Messages[0]);
                Assert.Contains("filename=" + Path.GetFileName(stored), sink.Messages[0]);
                Assert.Contains(Path.GetFileName(stored), sink.Messages[1]);
                // Last() picks the newest entry, since the summary can still hold entries of
                // earlier runs under the same policy id.
                Assert.Equal(Tracer.LogSuccess, SummaryViewer.Load().policyDetail_List.Last(p => p.policyID == "oneoff_test").Status);

                // The disabled schedule leaves neither a report folder nor a summary entry.
                Assert.False(Directory.Exists(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", "oneoff_test_off")));
                Assert.DoesNotContain(SummaryViewer.Load().policyDetail_List, p => p.policyID == "oneoff_test_off");
            }
            // Deleted after the using blocks, so the file stays in place for the whole run.
            File.Delete(file);
        }

        [Fact]
        public void RunScheduleNowRoute_ReadsTheReportsScopeAsATrialWithoutHiddenColumns_MailsItInTheBody_SavesStatus()
        {
            // An Office 365 scope never synced here: the run first reads the stand-in tenant's 4 users.
            TargetDetail users = TargetDetail.GetTargetDetail("Users", "contoso.com"), otherUsers = TargetDetail.GetTargetDetail("Users", "other.example");
            // A second organisation's users table with one row, so the report can be checked to
            // read only its own scope's table.
            DBTableCreator.CreateExchangeDBTable(otherUsers);
            DBManager.UpdateExistingData(otherUsers, "UserPrincipalName", new List<Dictionary<string, object>> { new Dictionary<string, object> { { "UserPrincipalName", "user1@other.example" }, { "DisplayName", "Other user" } } });
            // Saves the scope that the report's Scope value names, so the run can read that
            // organisation.
            ScopeConfig.Save(new ScopeConfig { OrganizationName = "contoso.com", ScopeType = ScopeType.Office365, Office365Account = "admin@contoso.com", Office365Password = "Pass@1" });
            GExScheduleInfo runNow = ReportSchedule("runnow_test", true, FileType.Html, true);
            // Swaps the default report for the users report of that scope.
            runNow.ScheduleDetail.SelectedReports[0] = new ReportInfo { ReportID = "O365Users", ReportName = "Office 365 users", Scope = "contoso.com" };
            using (SmtpSink sink = new SmtpSink())
            using (new Cleanup(() =>
            {
                Directory.Delete(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", "runnow_test"), true);
                // Empties both users tables, so later runs start without synced or seeded users.
                new[] { users, otherUsers }.ToList().ForEach(t => DBManager.RunQuery(t.DatabaseName, "DELETE FROM [" + t.TableName + "]"));
            }))
            {
                SchedulerSettings.Save(runNow);
                // Taken before the call, so LastRunTime can be checked as written by this run.
                DateTime before = DateTime.Now;

                Assert.True(service.Get<bool>("Scheduler/RunScheduleNow?scheduleName=runnow_test"));

                // The schedule is loaded and then removed before any assertion, so a failing
                // assertion does not leave it saved.
                GExScheduleInfo schedule = SchedulerSettings.Load("runnow_test");
                SchedulerSettings.Remove("runnow_test");
                Assert.Equal("Sucess", schedule.Status);
                Assert.True(schedule.LastRunTime >= before);
                string html = File.ReadAllText(Directory.GetFiles(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Reports", "runnow_test"), "Office 365 users_*.html").Single());
                // The report is the mail's HTML body, with nothing attached.
                string mail = sink.Messages[0];
                Assert.Contains("text/html", mail);
                Assert.DoesNotContain("filename=", mail);
                // The stored HTML file and the mail body must carry the same trial-limited
                // content.
                foreach (string text in new[] { html, mail })
                {
                    // No licence: the first half of the scope's 4 users by name, with the trial note.
                    Assert.Contains("<td>Alex Wilber</td>", text);
                    Assert.DoesNotContain("Contoso Admin", text);
                    Assert.DoesNotContain("Other user", text);
                    // The trial note counts the rows it shows out of all rows of the scope, here 2
                    // shown of 4.
                    Assert.Contains("Trial version result records ( 2 of 4 )", text);
                    Assert.DoesNotContain("Hidden.", text);
                }
            }
        }
    }

    public class ReportExportTests
    {
        [Fact]
        public void Export_WritesEachFileTypeByItsExtension()
        {
            DataTable data = new DataTable();
            data.Columns.Add("Title");
            data.Columns.Add("Due", typeof(DateTime));
            // The first title contains quotes, a comma and angle brackets, so every format has to
            // escape or quote it. The second row leaves the date empty.
            data.Rows.Add("Plan \"A\", <draft>", new DateTime(2030, 1, 2));
            data.Rows.Add("Second", null);
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "export_test")).FullName;
            // The local function writes the same table to a file of the given extension and
            // returns its path; ReportUtil.Export picks the format from that extension.
            string Export(string extension)
            {
                string path = Path.Combine(folder, "report" + extension);
                ReportUtil.Export(data, path, "Report", new List<string> { "Generated for test" }, null, null);
                return path;
            }

            // In the CSV the field containing a comma is wrapped in quotes and its inner quotes
            // are doubled. The date is written by DateTime's culture-dependent ToString, and the
            // null date becomes an empty field.
            Assert.Equal(new[] { "Title,Due", "\"Plan \"\"A\"\", <draft>\"," + new DateTime(2030, 1, 2), "Second," }, File.ReadAllLines(Export(".csv")));
            // In the HTML the quotes and angle brackets become entities inside the cell.
            Assert.Contains("<td>Plan &quot;A&quot;, &lt;draft&gt;</td>", File.ReadAllText(Export(".html")));
            // A PDF file starts with the %PDF header.
            Assert.StartsWith("%PDF", File.ReadAllText(Export(".pdf")));
            // The Word file is opened read-only; its text must hold both the header line passed to
            // Export and the unescaped title.
            using (var word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(Export(".docx"), false))
            {
                Assert.Contains("Generated for test", word.MainDocumentPart.Document.InnerText);
                Assert.Contains("Plan \"A\", <draft>", word.MainDocumentPart.Document.InnerText);
            }
            Directory.Delete(folder, true);
        }
    }

    public class DBManagerTests
    {
        [Fact]
        public void UpdateExistingData_UpdatesOrAddsByKeyAndAddsColumns_ReadThroughDboView()
        {
            // The target uses its own database and tables, so the test needs no sync and leaves
            // other data alone.
            TargetDetail target = new TargetDetail
            {
                TableName = "dbtest_table", ViewName = "vw_dbtest", DatabaseName = "GingerExTests", IdentityColumn = "Id",
                Columns = { { "Id", "TEXT" }, { "Name", "TEXT" }, { "Due", "DATETIME" } }
            };
            try
            {
                // Checked first, so that leftover files from an earlier run show up here; the
                // finally block deletes them.
                Assert.False(DBManager.IsThisTableExists("dbtest_table", "GingerExTests"));
                DBTableCreator.CreateExchangeDBTable(target);
                // Two rows are added by Id; the second has no Due value.
                DBManager.UpdateExistingData(target, "Id", new List<Dictionary<string, object>>
                {
                    new Dictionary<string, object> { { "Id", "1" }, { "Name", "one" }, { "Due", new DateTime(2030, 1, 2) } },
                    new Dictionary<string, object> { { "Id", "2" }, { "Name", "two" } }
                });
                // An update of some columns keeps the others; a new column is added.
                DBManager.UpdateExistingData(target, "Id", new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Id", "1" }, { "[CF]Risk", "high" } } });

                // Reads through the dbo-qualified view, not the table.
                List<Dictionary<string, object>> rows = DBManager.GetDataAsDic("GingerExTests", "select * from [dbo].[vw_dbtest] order by Id");
                Assert.Equal(2, rows.Count);
                // Row 1 keeps its Name and Due after the partial update, and the new column
                // appears last in the row's values.
                Assert.Equal(new object[] { "1", "one", new DateTime(2030, 1, 2), "high" }, rows[0].Values);
                // Columns never written read back as null, not DBNull, through GetDataAsDic.
                Assert.Equal(new object[] { "2", "two", null, null }, rows[1].Values);
                // The table name matches whatever its case.
                Assert.True(DBManager.IsThisTableExists("DBTEST_TABLE", "GingerExTests"));
            }
            finally
            {
                // Deleting the files removes the whole test database, including the table and the
                // view.
                foreach (string file in Directory.GetFiles(PlannerAddIn.BE.Common.GetStoragePath(), "GingerExTests.db*")) File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Runs the given action on Dispose, so a using block can hold cleanup written inline as a
    /// lambda.
    /// </summary>
    internal class Cleanup : IDisposable
    {
        private readonly Action action;
        public Cleanup(Action action) => this.action = action;
        public void Dispose() => action();
    }
}
