/*
 * Tests the report layer against the example organisation: the report catalogue and its
 * favourites, report data pulled from PowerShell into per-organisation SQL views, custom
 * PowerShell reports, saved grid views and the stored mail address list. ScopeTests.Office365Scope
 * supplies the tenant scope the data tests run on. Reports, views, the database and the loaded
 * example data persist between tests, so the tests that change a report, view or the example data
 * put it back in a finally block or with a closing removal. Test parallelism is switched off for
 * the assembly, so they never race on that state.
 */
using GingerEx;
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using ValtaDex.UtilityUI;
using Xunit;

namespace ValtaDex.Tests
{
    public class ReportDataTests
    {
        [Fact]
        public void Catalogue_TilesByCategoryAndFavourites()
        {
            // Categories come back in this order and "All" is not among them; as a category
            // argument it spans all 6 reports, of which Mailboxes holds 2.
            Assert.Equal(new[] { "Users", "Mailboxes", "Groups", "Licences" }, GingerExReport.GetReportCategories(Feature.Report));
            Assert.Equal(2, GingerExReport.GetReportsForThisCategory(Feature.Report, "Mailboxes").Count);
            Assert.Equal(6, GingerExReport.GetReportsForThisCategory(Feature.Report, "All").Count);

            // Favouriting is stored by UpdateReport and shows up in the "Favourite reports"
            // category.
            GingerExReport report = GingerExReport.GetReport("Mailboxes");
            report.IsFavouriteReport = true;
            GingerExReport.UpdateReport(report);
            try
            {
                Assert.Equal("Mailboxes", GingerExReport.GetReportsForThisCategory(Feature.Report, "Favourite reports").Single().ReportID);
                // A favourite is listed again under its own pseudo-category but not twice in All,
                // so the count stays 6.
                Assert.Equal(6, GingerExReport.GetReportsForThisCategory(Feature.Report, "All").Count);
            }
            finally
            {
                // RemoveReport on a built-in id drops only the saved change: the report is still
                // found afterwards, no longer a favourite.
                GingerExReport.RemoveReport("Mailboxes");
            }
            Assert.False(GingerExReport.GetReport("Mailboxes").IsFavouriteReport);
        }

        [Fact]
        public void Catalogue_ReportsNameTheirTargets_EachPageListsTiles()
        {
            // O365ReportsItem shows the sync time of a report's first required target, which DBSettings holds.
            List<string> targets = DBSettings.Load().TargetDetails.Select(t => t.TargetName).ToList();
            // Each report needs at least one required target, and each target must exist in
            // DBSettings, or its tile has no sync time to show; the report id is the failure text.
            Assert.All(GingerExReport.Load(), r => Assert.True(r.RequiredTargets.Count > 0 && r.RequiredTargets.All(targets.Contains), r.ReportID));

            // The pages' tiles: reports of O365Reports, SPReports, O365Videos and the Planner window; the
            // actions the tile builder lists (MANAGE_LICENSE) include the videos'.
            foreach (Feature page in new[] { Feature.Report, Feature.SharePoint, Feature.Office365Reports, Feature.PlannerAddIn })
                Assert.NotEmpty(GingerExReport.GetReportsForThisCategory(page, GingerExReport.AllCategory));
            Assert.Contains(ActionSettings.Load(), a => a.Feature == Feature.MANAGE_LICENSE && a.Category == "Videos");

            // A SharePoint report's rows come from the farm's session.
            ScopeConfig farm = new ScopeConfig { OrganizationName = "sp01", SharePointServer = "sp01", UserName = "CORP\\administrator", Password = "Pass@1", ScopeType = ScopeType.SharePoint };
            // Each SharePoint report is synced live (IsSyncNow) against the farm scope and must
            // yield rows; null arguments and null columns are accepted here.
            Assert.All(GingerExReport.GetReportsForThisCategory(Feature.SharePoint, GingerExReport.AllCategory), r =>
                Assert.NotEmpty(ReportGenerator.GetReportData(farm, r, null, null, new ReportOptions { IsSyncNow = true }).Data.Rows));
            // The report page offers a report of ScopeType All (Mailboxes) on the farm too, which holds no Exchange server: its sync gives no rows.
            Assert.Empty(ReportGenerator.GetReportData(farm, GingerExReport.GetReport("Mailboxes"), null, null, new ReportOptions { IsSyncNow = true }).Data.Rows);
        }

        [Fact]
        public void CustomPowerShellReport_AddedRunAndRemoved()
        {
            // AddorEditReport gives no id: the report is known by its name.
            GingerExReport report = new GingerExReport { ReportName = "Mail addresses", Category = "Custom", Query = "Get-Mailbox | Where-Object { $_.RecipientTypeDetails -eq 'UserMailbox' } | Select-Object DisplayName, PrimarySmtpAddress", IsPowershellReport = true, ScopeType = ScopeType.Setup, PSModule = PowershellModule.Exchange_Online, Feature = Feature.Exchange };
            // With no ReportID set, the report is stored under its name, so the lookups below use
            // the name as the id; Single also catches a duplicate save.
            GingerExReport.UpdateReport(report);
            Assert.Single(GingerExReport.Load().Where(r => r.ReportID == "Mail addresses"));

            try
            {
                // The query text runs through the Office 365 scope; the table's columns follow the
                // Select-Object properties in order.
                ReportDetailData data = ReportGenerator.GetPSReportData(ScopeTests.Office365Scope(), GingerExReport.GetReport("Mail addresses"), new List<GExArgument>(), report.Query);
                Assert.Equal(new[] { "DisplayName", "PrimarySmtpAddress" }, data.Data.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // Only the two user mailboxes pass the RecipientTypeDetails filter, in pipeline
                // order.
                Assert.Equal(new[] { "admin@contoso.com", "adele@contoso.com" }, data.Data.Rows.Cast<DataRow>().Select(r => r["PrimarySmtpAddress"]));
            }
            finally
            {
                GingerExReport.RemoveReport("Mail addresses");
            }

            // An AD Container report runs on an AD domain's controller, an AD Subject report on a Hybrid scope's global catalog, each with the scope's account.
            GingerExReport domain = new GingerExReport { ReportName = "Domain", Query = "Get-ADDomain", IsPowershellReport = true, ScopeType = ScopeType.Container, PSModule = PowershellModule.Active_Directory };
            ScopeConfig ad = new ScopeConfig { OrganizationName = "corp.contoso.com", DCName = "dc01.corp.contoso.com", UserName = "CORP\\administrator", Password = "Pass@1", ScopeType = ScopeType.AD };
            ScopeConfig hybrid = new ScopeConfig { GlobalCatalogServer = "dc01.corp.contoso.com", UserName = "CORP\\administrator", Password = "Pass@1", ScopeType = ScopeType.External };
            // The AD scope reaches the domain through DCName, the External scope through
            // GlobalCatalogServer; a null argument list is accepted.
            foreach (ScopeConfig scope in new[] { ad, hybrid })
                Assert.Equal("corp.contoso.com", ReportGenerator.GetPSReportData(scope, domain, null, domain.Query).Data.Rows[0]["DNSRoot"]);
            ad.Password = "guess";
            // A wrong password surfaces as a PowerShell RuntimeException carrying the server's
            // message, not as an empty table.
            Assert.Equal("The server has rejected the client credentials.", Assert.ThrowsAny<RuntimeException>(() => ReportGenerator.GetPSReportData(ad, domain, null, domain.Query)).Message);
        }

        [Fact]
        public void TileData_IsSyncedFromPowerShellIntoTheScopesTable_SelectedObjectsAreRefreshed()
        {
            ScopeConfig scope = ScopeTests.Office365Scope();
            TargetDetail mailboxes = TargetDetail.GetTargetDetail("Mailbox", scope.OrganizationName);
            // The Mailbox target of this organisation is read through its own view in the target's
            // database.
            Assert.Equal("vw_contoso_com_Mailbox", mailboxes.ViewName);
            Assert.Contains("DueDateTime", TargetDetail.GetDateOnlyColumns("PlannerTask"));

            // Syncing SharedMailboxes refreshes the Mailbox target's table from PowerShell; the
            // example holds one shared mailbox.
            ReportDetailData shared = ReportGenerator.GetReportData(scope, GingerExReport.GetReport("SharedMailboxes"), new List<GExArgument>(), new List<string>(), new ReportOptions { IsSyncNow = true });
            Assert.Equal("Info", shared.Data.Rows.Cast<DataRow>().Single()["DisplayName"]);
            // A report's input macro takes the value the report's input window gives (ReportInputUI, O365ReportsItem).
            GingerExReport byType = new GingerExReport { Target = "Mailbox", Query = "SELECT * FROM [dbo].[{ViewName}] WHERE [RecipientTypeDetails] IN ({Types_MultiDBSelect})" };
            // GetSqlQueryForListValues turns the picked values into the SQL IN list; the macro in
            // the query is swapped for this value and {ViewName} for the target's view.
            List<GExArgument> types = new List<GExArgument> { new GExArgument { Macro = "{Types_MultiDBSelect}", Value = StringResolver.GetSqlQueryForListValues(new List<string> { "SharedMailbox" }) } };
            Assert.Equal("Info", ReportGenerator.GetReportData(scope, byType, types, null, null).Data.Rows.Cast<DataRow>().Single()["DisplayName"]);
            // The view itself holds all 3 of the tenant's mailboxes, not just the filtered one.
            Assert.Equal(3, DBManager.GetData(mailboxes.DatabaseName, "SELECT * FROM [dbo].[vw_contoso_com_Mailbox]").Rows.Count);

            // A Hybrid scope of the same organisation also reads the on-premises Exchange's mailboxes.
            ScopeConfig hybrid = new ScopeConfig(scope) { ScopeType = ScopeType.Hybrid, ExchangeServer = "ex01", UserName = "CORP\\administrator", Password = "Pass@1" };
            // The Hybrid copy writes into the same view, so the on-premises mailbox takes the
            // count from 3 to 4.
            ExchangeData.UpdateExchangeData(hybrid, mailboxes);
            Assert.Equal(4, DBManager.GetData(mailboxes.DatabaseName, "SELECT * FROM [dbo].[" + mailboxes.ViewName + "]").Rows.Count);

            // After an action removed the shared mailbox, refreshing the selected row drops it.
            string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PowerShellStandIn.json");
            string changed = Path.GetTempFileName();
            // A temporary copy of the example data with the shared mailbox's address replaced is
            // loaded, so PowerShell no longer returns that mailbox as before.
            File.WriteAllText(changed, File.ReadAllText(example).Replace("\"info@contoso.com\"", "\"gone@fabrikam.com\""));
            StandInDirectory.Load(changed);
            try
            {
                string guid = (string)shared.Data.Rows[0][ExchangeData.GUIDIdentifier];
                // Only the listed object is re-read by its GUID, and its row is dropped, taking
                // the count from 4 to 3.
                ExchangeData.UpdateSelectedObjects(scope, mailboxes, new List<Dictionary<string, string>> { new Dictionary<string, string> { { ExchangeData.GUIDIdentifier, guid } } });
                Assert.Equal(3, DBManager.GetData(mailboxes.DatabaseName, "SELECT * FROM " + mailboxes.ViewName).Rows.Count);
            }
            finally
            {
                // The original example data is reloaded even when an assertion fails, so later
                // tests see the unchanged organisation.
                StandInDirectory.Load(example);
                File.Delete(changed);
            }
        }

        [Fact]
        public void SavedViews_AreKeptPerReportWithTheirDefault()
        {
            // Starts from no saved views for Mailboxes, whatever earlier runs left.
            ReportViewInfo.RemoveAllViews("Mailboxes");
            ReportViewInfo.Save(new ReportViewInfo { ReportID = "Mailboxes", Name = "Shared", SortSetting = new SortSetting { ColumnUniqueName = "DisplayName" }, ColumnDetails = { new ColumnInfo { Name = "DisplayName", Width = 120 } } });
            ReportViewInfo.Save(new ReportViewInfo { ReportID = "Mailboxes", Name = "All" });
            ReportViewInfo.SetAsDefaultView("Mailboxes", "Shared");
            // The view flagged default comes back with its column width and sort column intact.
            ReportViewInfo view = ReportViewInfo.GetDefaultViewDetail("Mailboxes", "Mailboxes");
            Assert.Equal(120, view.ColumnDetails.Single().Width);
            Assert.Equal("DisplayName", view.SortSetting.ColumnUniqueName);

            // A view saved as a report goes with the report.
            GingerExReport.UpdateReport(new GingerExReport { ReportID = "Mailboxes_Mine", ReportName = "Mine", IsClientFilterReport = true });
            ReportViewInfo.Save(new ReportViewInfo { ReportID = "Mailboxes_Mine", Name = "Mine", IsReportView = true });
            // Removing a view marked IsReportView also deletes the report with that id and sets
            // PlannerHome.IsRefreshReportList so the report list reloads.
            ReportViewInfo.Remove("Mailboxes_Mine", "Mine");
            Assert.Null(GingerExReport.GetReport("Mailboxes_Mine"));
            Assert.True(PlannerHome.IsRefreshReportList);

            // A view of an older file (column names only, after a same-named one with no report id) is saved again with its columns.
            File.WriteAllText(ReportViewInfo.JSONPath, "[{\"Name\":\"Old\"},{\"ReportID\":\"Mailboxes\",\"Name\":\"Old\",\"Columns\":[\"DisplayName\",\"Alias\"]}]");
            ReportViewInfo.Save(ReportViewInfo.GetViewDetail("Mailboxes", "Old"));
            Assert.Equal(new[] { "DisplayName", "Alias" }, ReportViewInfo.GetViewDetail("Mailboxes", "Old").ColumnDetails.Select(c => c.Name));

            ReportViewInfo.RemoveAllViews("Mailboxes");
            Assert.Empty(ReportViewInfo.LoadViews("Mailboxes"));
        }

        [Fact]
        public void MailIDStore_KeepsEachAddressOnce()
        {
            // Addresses are compared ignoring case, so the second save adds nothing.
            MailIDStore.Save("Adele@Contoso.com");
            MailIDStore.Save("adele@contoso.com");
            Assert.Single(MailIDStore.LoadMailIdsFromStore().Where(m => m.Equals("adele@contoso.com", StringComparison.OrdinalIgnoreCase)));
            // The spelling of the first save is the one the file keeps.
            Assert.Contains("Adele@Contoso.com", File.ReadAllText(MailIDStore.JSONPath));
        }
    }
}
