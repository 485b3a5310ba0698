/*
 * Replays the local-database reads that the action windows make. Each test picks a report row,
 * syncs one or more targets from DBSettings for that selection or for the whole tenant, runs the
 * window's SQL through DBManager and checks the values it reads. Row builds the selection
 * dictionary from a freshly synced report. Target fetches a target's settings and sets the scope's
 * organisation on it. Rows runs a query with positional @p parameters. Some tests first run an
 * action through ActionManager so the later sync reads the changed values, and Dispose reloads the
 * directory file so those changes do not carry into the next test.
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
using Xunit;
using Action = GingerEx.ExchAudit.Action;

namespace ValtaDex.Tests
{
    /// <summary>
    /// The action windows' reads of the local database: each window's target lookup, sync and
    /// query as the window makes them, on a report row of the PowerShell stand-in's organisation
    /// (restored after each test).
    /// </summary>
    public class WindowReaderTests : IDisposable
    {
        /// <summary>
        /// Every target and report in the class is read under this one scope, and its
        /// OrganizationName builds the organisation-specific table and view names.
        /// </summary>
        private readonly ScopeConfig scope = ScopeTests.Office365Scope();

        public void Dispose()
        {
            // Reloads the directory data from the JSON file beside the test assembly, undoing
            // changes made by ExecuteAction.
            StandInDirectory.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PowerShellStandIn.json"));
        }

        [Fact]
        public void Permissions_EditPremissionsReadsTheMailboxsPermissionsAndTheirUsersNames()
        {
            // The row is keyed by its Guid plus the report's hidden columns, which is where the
            // Identity and "User Principal Name" keys used below come from.
            Dictionary<string, string> info = Row("SharedMailboxes", "Guid", "UserPrincipalName", "info@contoso.com");
            TargetDetail graph = Target("MicrosoftGraph");
            TargetDetail settings = Target("ExchangeOnlineSettings");
            // Both targets are synced only for the selected mailbox, with null passed as the last
            // argument.
            ExchangeData.UpdateSelectedObjects(scope, graph, new List<Dictionary<string, string>> { info }, null);
            ExchangeData.UpdateSelectedObjects(scope, settings, new List<Dictionary<string, string>> { info }, null);
            // Dashes in the organisation name become underscores, the form the permission queries'
            // names take.
            string org = scope.OrganizationName.Replace("-", "_");

            // Transaction.ViewName is filled with the Graph view, the organisation and the
            // mailbox's principal name, then narrowed by identity through @p0; the permissions
            // come back FullAccess first, then SendAs.
            IEnumerable<DataRow> permissions = Rows(settings.DatabaseName, string.Format(Transaction.ViewName, graph.ViewName, org, info["User Principal Name"]) + "And tblMg.identity = @p0", info["Identity"]);
            Assert.Equal(new[] { "FullAccess:adele@contoso.com", "SendAs:adele@contoso.com" }, permissions.Select(p => p["ApplicationPermission"] + ":" + p["AccessedDistinguishedName"]));
            // The mailbox's own settings row is found by both principal name and identity, and
            // exactly one must match.
            DataRow mailbox = Rows(settings.DatabaseName, string.Format("SELECT t.* FROM [{0}] t WHERE t.[User Principal Name] = @p0 And t.Identity = @p1", settings.ViewName), info["User Principal Name"], info["Identity"]).Single();
            Assert.Equal("admin@contoso.com", mailbox["Send As"].ToString());
            // The names of the users listed, by the queries that name the recipients' view with the organisation as given.
            Dictionary<string, object> adele = DBManager.GetDataAsDic(graph.DatabaseName, string.Format(ObjectsPermissions.Other, org)).Single(r => r["UserPrincipleName"].ToString() == "adele@contoso.com");
            Assert.Equal("Adele Vance|adele|adele", adele["DisplayName"] + "|" + adele["Identity"] + "|" + adele["name"]);
            // This lookup runs with an empty database name and must return a single row whose
            // Identity is checked.
            Assert.Equal("admin", DBManager.GetDataAsDic(string.Empty, string.Format(Transaction.ExchangeONline, org, "admin@contoso.com")).Single()["Identity"]);
        }

        [Fact]
        public void Profile_UpdateProfileReadsTheUsersFieldsAndAdminRoles()
        {
            // For O365Users the id column is UserPrincipalName itself, so the selection key and
            // the match column are the same.
            List<Dictionary<string, string>> adele = new List<Dictionary<string, string>> { Row("O365Users", "UserPrincipalName", "UserPrincipalName", "adele@contoso.com") };
            TargetDetail recipients = Target("Recipients");
            ExchangeData.UpdateSelectedObjects(scope, recipients, adele);
            // The user row is then read back by the Identity taken from the report's hidden
            // columns.
            DataRow user = Rows(recipients.DatabaseName, string.Format("SELECT {0}.* FROM {0} WHERE Identity = @p0", recipients.ViewName), adele[0]["Identity"]).Single();
            // Six columns are joined with "|" so one comparison checks them all; the boolean
            // prints as False.
            Assert.Equal("Adele|Buyer|+1 425 555 0109|US|adele@contoso.com|False", string.Join("|", new[] { "FirstName", "Title", "OfficePhone", "Location", "Name", "PasswordNeverExpires" }.Select(c => user[c].ToString())));
            Assert.False((bool)user["AccountDisabled"]);
            // DBNull.ToString() also gives an empty string, so this accepts either an empty or a
            // null value.
            Assert.Equal(string.Empty, user["cmbAlternateEmailAddresses"].ToString());

            TargetDetail roles = Target("RoleAssignmentPolicy");
            // Roles are synced for the same selection but read from the target's table, not its
            // view, by the admin's identity.
            ExchangeData.UpdateSelectedObjects(scope, roles, adele);
            Assert.Equal("Company Administrator", Rows(roles.DatabaseName, string.Format("SELECT {0}.* FROM {0} WHERE Identity = @p0", roles.TableName), "admin@contoso.com").Single()["AdminRoleAssignments"]);
        }

        [Fact]
        public void Licences_TheLicenceWindowsReadEachLicencesPlansAndTheUsersEnabledOnes()
        {
            // UCSingleLicence: the tenant's licences with their plans, then the user's licences with the plans left on.
            TargetDetail licences = Target("MicrosoftOffice365License");
            // The whole tenant's licences are synced, not a selection, and the first snapshot row
            // gives the product name and its comma-joined plans.
            ExchangeData.UpdateExchangeData(scope, licences);
            Dictionary<string, object> pack = DBManager.GetDataAsDic(licences.DatabaseName, string.Format(Constants.SNAPSHOT_QUERY, licences.ViewName)).First();
            Assert.Equal("contoso:ENTERPRISEPACK=EXCHANGE_S_ENTERPRISE,SHAREPOINTENTERPRISE,TEAMS1,OFFICESUBSCRIPTION", pack[Constants.PRODUCT_NAME] + "=" + pack[Constants.COMPONENT]);
            TargetDetail users = Target("MicrosoftLicense");
            // The user's row lists only the plans left on for that user, so it carries one plan
            // fewer than the tenant's row for the same pack.
            ExchangeData.UpdateSelectedObjects(scope, users, new List<Dictionary<string, string>> { Row("O365Users", "UserPrincipalName", "UserPrincipalName", "adele@contoso.com") }, null);
            Assert.Equal("contoso:ENTERPRISEPACK|EXCHANGE_S_ENTERPRISE,SHAREPOINTENTERPRISE,OFFICESUBSCRIPTION", DBManager.GetDataAsDic(users.DatabaseName, string.Format(Constants.LICENSE_DATA_SPECIFIC_USER, users.ViewName, "adele@contoso.com") + Constants.LICENSE_DATA_SPECIFIC_USER_EXTENSION).Single()[Constants.COMPONENT]);

            // ucMultiLicence: the view it makes over the licences' plans, and its users' target.
            TargetDetail plans = Target("MicrosoftAzure");
            // Passing null syncs the plans table, whose existence is checked before the view is
            // built over it.
            ExchangeData.UpdateExchangeData(scope, plans, null);
            Assert.True(DBManager.IsThisTableExists(plans.TableName, plans.DatabaseName));
            // The inner query takes one row per licence and plan from Office365Licences, and the
            // outer one joins each licence's plans; IF NOT EXISTS lets a second run reuse the
            // view, and the SELECT in the same batch returns its rows.
            string query = string.Format("CREATE VIEW IF NOT EXISTS {0} AS SELECT Name, Group_concat(Service_Plan_Name) AS Plans FROM(SELECT Name, Service_Plan_Name, MIN(snapshot_date), MAX(snapshot_date) FROM Office365Licences GROUP BY Name, Service_Plan_Name) GROUP BY Name", plans.ViewName) + "; SELECT * FROM " + plans.ViewName;
            // The results are sorted before comparing, since the query sets no row order.
            Assert.Equal(new[] { "contoso:ENTERPRISEPACK=EXCHANGE_S_ENTERPRISE,SHAREPOINTENTERPRISE,TEAMS1,OFFICESUBSCRIPTION", "contoso:POWER_BI_STANDARD=BI_AZURE_P0" }, DBManager.GetDataAsDic(plans.DatabaseName, query).Select(r => r["Name"] + "=" + r["Plans"]).OrderBy(r => r));
            // The multi-licence window's user target shares its table with MicrosoftAD.
            Assert.Equal(users.TableName, Target("MicrosoftAD").TableName);
        }

        [Fact]
        public void Restrictions_MessageRestrictionReadsTheGroupsSendersUnderTheSingularTargetName()
        {
            Dictionary<string, string> sales = Row("DistributionGroups", "Guid", "DisplayName", "Sales");
            // The action's arguments are the group row, the accepted senders, an empty declined
            // list and false, in that order; the later sync then reads the restriction it set.
            ActionManager.ExecuteAction(scope, ActionSettings.GetActionSetting(Action.ManageMessageRestriction), new List<Dictionary<string, string>> { sales }, new List<object> { sales, new List<string> { "adele@contoso.com", "admin@contoso.com" }, new List<string>(), false });
            TargetDetail group = Target("DistributionGroup");
            // The singular DistributionGroup target reads the same table as the plural one behind
            // the report.
            Assert.Equal(Target("DistributionGroups").TableName, group.TableName);
            ExchangeData.UpdateSelectedObjects(scope, group, new List<Dictionary<string, string>> { sales });
            // The query puts the view name in the column list and reads from the group's Id,
            // keeping only rows where both sender strings are set.
            string command = "SELECT Id," + group.ViewName + ",AcceptString,AcceptBooleanValue,DeclineString,TransferOwnership from " + sales["Id"] + " WHERE AcceptString is not null and DeclineString is not null";
            Dictionary<string, object> restriction = DBManager.GetDataAsDic(group.DatabaseName, command).Single();
            // Accepted senders are stored as one semicolon-joined string; empty entries are
            // dropped when splitting.
            Assert.Equal(new[] { "adele@contoso.com", "admin@contoso.com" }, restriction["AcceptString"].ToString().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(string.Empty, restriction["DeclineString"]);
            Assert.False((bool)restriction["AcceptBooleanValue"]);
        }

        [Fact]
        public void Pickers_TheNameSearchFindsEachTargetsColumns_ManagePermissionsReadsTheUsersTable()
        {
            // UcSearchbyName: the target is synced when its table is missing, then "Begins with" on each column.
            foreach (string[] search in new[] { new[] { "User", "a", "LoggedInName", "UserId" }, new[] { "User", "a", "UserMailbox", "UserPrincipalName" }, new[] { "Grroup", "s", "DistinguishedName", "Email" }, new[] { "ExchangeOnlineSettings", "a", "DisplayName", "Identity" }, new[] { "Users", "adele", "username" }, new[] { "Mailbox", "adele", "Address", "UserPrincipalName" } })
            {
                TargetDetail target = Target(search[0]);
                // A target is synced only when its table is missing, as the picker does, so a
                // table left by an earlier sync is reused.
                if (!DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
                {
                    ExchangeData.UpdateExchangeData(scope, target, null);
                }
                string[] columns = search.Skip(2).ToArray();
                // Each column gets a LIKE on the prefix plus "%", joined by OR, so a match in any
                // column counts; the target name is the failure message.
                Assert.True(Rows(target.DatabaseName, "SELECT " + string.Join(",", columns) + " FROM " + target.ViewName + " WHERE " + string.Join(" OR ", columns.Select(c => "( " + c + " like @p0 )")), search[1] + "%").Any(), search[0]);
            }
            // The group picker's lookup by email address yields the group's distinguished name.
            Assert.Equal("CN=Sales,OU=Groups,DC=contoso,DC=com", Rows(string.Empty, "SELECT DistinguishedName FROM " + Target("Grroup").ViewName + " WHERE Email = @p0", "sales@contoso.com").Single()[0]);
            // Here dots, not dashes, in the organisation name become underscores to name the users
            // table.
            DataRow user = Rows(string.Empty, string.Format("SELECT identity,full_name,username FROM {0}_users WHERE username IN (@p0)", scope.OrganizationName.Replace(".", "_")), "adele@contoso.com").Single();
            Assert.Equal("adele@contoso.com|Adele Vance|adele@contoso.com", user["identity"] + "|" + user["full_name"] + "|" + user["username"]);
        }

        [Fact]
        public void Mailbox_EditMailboxReadsQuotasForwardingAndAddresses()
        {
            Dictionary<string, string> adele = Row("Mailboxes", "Guid", "UserPrincipalName", "adele@contoso.com");
            // The edit action sets the send quota, forwarding address and deliver-and-forward flag
            // before the sync, so the read sees them.
            ActionManager.ExecuteAction(scope, ActionSettings.GetActionSetting(Action.EditMailbox), new List<Dictionary<string, string>> { adele }, new List<object> { new Dictionary<string, string> { { "ProhibitSendQuota", "50 GB" }, { "ForwardingAddress", "admin@contoso.com" }, { "DeliverToMailboxAndForward", "True" } } });
            TargetDetail mailboxes = Target("Mailbox");
            List<Dictionary<string, string>> selected = new List<Dictionary<string, string>> { adele };
            ExchangeData.UpdateSelectedObjects(scope, mailboxes, selected);
            // The view is read under the dbo schema and matched by principal name and by the
            // column that ExchangeData.GUIDIdentifier names.
            string query = string.Format("SELECT * FROM [dbo].[{0}] where UserPrincipalName = @p0 AND {1} = @p1", mailboxes.ViewName, ExchangeData.GUIDIdentifier);
            DataRow mailbox = Rows(mailboxes.DatabaseName, query, selected[0]["UserPrincipalName"], selected[0][ExchangeData.GUIDIdentifier]).Single();
            // Each value is cut at its first space, so "50 GB" reads as 50 while the forwarding
            // address stays whole.
            Assert.Equal("50|98|256|35|admin@contoso.com", string.Join("|", new[] { "ProhibitSendQuota", "IssueWarningQuota", "RulesQuota", "MaxSendSize", "ForwardingAddress" }.Select(c => mailbox[c].ToString().Split(' ').First())));
            Assert.True((bool)mailbox["DeliverToMailboxAndForward"]);
            // With the send quota set, UseDatabaseQuotaDefaults reads false.
            Assert.False((bool)mailbox["UseDatabaseQuotaDefaults"]);
            Assert.Equal("SMTP:adele@contoso.com", mailbox["EmailAddresses"]);
        }

        /// <summary>The rows of the window's query, with the values it reads by as parameters @p0, @p1 ...</summary>
        private static IEnumerable<DataRow> Rows(string database, string query, params object[] values)
        {
            // Each value becomes "@p" plus its position, so two values give @p0 and @p1 to match
            // the callers' placeholders; no values give an empty dictionary.
            return DBManager.GetData(database, query, values.Select((value, i) => new KeyValuePair<string, object>("@p" + i, value)).ToDictionary(p => p.Key, p => p.Value)).Rows.Cast<DataRow>();
        }

        /// <summary>The window's lookup of its target, with the scope's organisation.</summary>
        private TargetDetail Target(string name)
        {
            // Equals matches names case-sensitively; an unknown name gives null, and the next line
            // then throws NullReferenceException.
            TargetDetail target = DBSettings.Load().TargetDetails.Where(t => t.TargetName.Equals(name)).FirstOrDefault();
            // The organisation is set on the loaded target so its reads use the scope's tables.
            target.OrganisationName = scope.OrganizationName;
            return target;
        }

        /// <summary>A row of the report as the viewer hands it to an action: the object's id column and the hidden columns, without their prefix.</summary>
        private Dictionary<string, string> Row(string reportId, string idColumn, string column, string value)
        {
            // The report is synced now with no arguments or columns, so each Row call reads fresh
            // data.
            DataTable data = ReportGenerator.GetReportData(scope, GingerExReport.GetReport(reportId), new List<GExArgument>(), new List<string>(), new ReportOptions { IsSyncNow = true }).Data;
            // The first row whose column text matches is taken; if none matches, First throws.
            DataRow row = data.Rows.Cast<DataRow>().First(r => r[column].ToString() == value);
            // Keys ignore case, so callers may read the id or a hidden column in any casing.
            Dictionary<string, string> selected = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { idColumn, row[idColumn].ToString() } };
            foreach (DataColumn hidden in data.Columns.Cast<DataColumn>().Where(c => c.ColumnName.StartsWith("Hidden.")))
            {
                // "Hidden.Identity" becomes the key "Identity"; a hidden column named like the id
                // column would overwrite it.
                selected[hidden.ColumnName.Substring("Hidden.".Length)] = row[hidden].ToString();
            }
            return selected;
        }
    }
}
