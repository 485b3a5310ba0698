using GingerEx;
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.GExManagement;
using GingerEx.GExManager;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerEx.UtilityUI.ActionUI;
using GingerEx.UtilityUI.CustomAction;
using GingerExLib.GExManagement.GraphApi;
using GraphStandIn;
using PlannerLib.Consent;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Xunit;
using static GingerEx.UtilityUI.ActionUI.LicenseDetails;
using Action = GingerEx.ExchAudit.Action;

namespace ValtaDex.Tests
{
    /// <summary>
    /// Admin actions as ActionPerformer runs them (by PSModule) on the objects and inputs that the
    /// report viewer and the action windows give, against the PowerShell stand-in's organisation
    /// (restored after each test) and the Graph stand-in.
    /// </summary>
    public class ActionTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own Office 365 scope, used for every action and every read.
        /// </summary>
        private readonly ScopeConfig scope = ScopeTests.Office365Scope();

        public void Dispose()
        {
            // Reloading the JSON from the output folder undoes every change the test made to the
            // organisation.
            StandInDirectory.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PowerShellStandIn.json"));
        }

        [Fact]
        public void ReportAction_RunsOnEachSelectedObjectWithItsStatus()
        {
            // The delete is the report's last supported action; the next line checks this, so a
            // reordered catalogue fails there first.
            ActionSettings delete = ActionSettings.GetActionSetting(GingerExReport.GetReport("DistributionGroups").SupportedActions.Last());
            Assert.Equal(Action.DeleteObject, delete.ActionName);

            // Objects of this report are keyed by Guid, so the group's Guid is read first.
            string sales = Read(PowershellModule.Exchange_Online, "Get-DistributionGroup", "Identity", "Sales", "Guid");
            // One real group and one unknown id. The single empty dictionary stands for an input
            // window with no values.
            List<Dictionary<string, object>> results = ActionManager.ExecuteAction(scope, delete, Objects("Guid", sales, "no-such-group"), new List<object> { new Dictionary<string, string>() });
            Assert.Equal(new[] { sales, "no-such-group" }, results.Select(r => r["Object"]));
            Assert.Equal(new[] { "Success", "Failed" }, results.Select(r => r["Status"]));
            // A failed object's error text is in SessionID, and it does not stop the object before
            // it from succeeding.
            Assert.Contains("couldn't be found", (string)results[1]["SessionID"]);
            // Read gives null when the getter returns no object, which shows the group is gone.
            Assert.Null(Read(PowershellModule.Exchange_Online, "Get-DistributionGroup", "Identity", "Sales", "Guid"));
        }

        [Fact]
        public void SharePointAction_RunsInTheFarmsSession_CancelStopsTheRun()
        {
            ScopeConfig farm = new ScopeConfig { SharePointServer = "sp01", UserName = "CORP\\administrator", Password = "Pass@1", ScopeType = ScopeType.SharePoint };
            // {0} in the query is replaced by each object's value from ObjectIDColumn.
            ActionSettings action = new ActionSettings { ActionName = "Content database", PSModule = PowershellModule.Sharepoint, ObjectIDColumn = "Name", ActionQuery = "Get-SPContentDatabase -Identity {0} | Select-Object Name" };
            List<int> progress = new List<int>();
            // ActionPerformer's Cancel sets the flag while the run goes on.
            List<Dictionary<string, object>> results = SharepointManager.ExecuteAction(farm, action, Objects("Name", "WSS_Content", "WSS_Archive"), new List<object>(), rows => { progress.Add(rows.Count); SharepointManager.ActionThreadCancelled = true; });
            // The flag is static; resetting it keeps later SharePoint runs in the process from
            // stopping at once.
            SharepointManager.ActionThreadCancelled = false;
            Assert.Equal(new[] { 1 }, progress);
            // SessionID holds the text form of the returned PSObject.
            Assert.Equal("@{Name=WSS_Content}", results.Single()["SessionID"]);
        }

        [Fact]
        public void VideoActions_CreateTheChannelWithItsRoles_UploadIntoIt()
        {
            using (GraphStandInServer server = new GraphStandInServer(new Uri(GraphApi.BaseAddress).GetLeftPart(UriPartial.Authority) + "/"))
            {
                server.AddUser("adele@contoso.com", "Adele Vance");
                // GraphApi uses this static sign-in for the channel actions that follow.
                GraphApi.LoginInfo = AuthenticationHelper.GetTokenForUser("megan@contoso.com", "secret");
                // CSVInputUtil: the CSV rows, then per channel its roles' users.
                List<Dictionary<string, string>> rows = Objects("ChannelName", "Training");
                Dictionary<string, List<PermissionSettings>> roles = new Dictionary<string, List<PermissionSettings>>
                {
                    { "Training", new List<PermissionSettings> { new PermissionSettings { Permission = Permission.VideoChannelRole_Owner, IsAddPermission = true, Objects = { new UserDetails { DisplayName = "adele@contoso.com", Identity = "adele@contoso.com" } } } } }
                };
                // The inputs are the CSV rows and, per channel name, the role changes with their
                // users.
                List<Dictionary<string, object>> created = GraphApiManager.ExecuteAction(scope, ActionSettings.GetActionSetting(Action.CSVVideoChannelCreation), rows, new List<object> { rows, roles }, null);
                Assert.Equal("Success", created.Single()["Status"]);
                // The created channel is looked up by searching the account's groups for its name.
                string channel = GraphApi.SearchGroups("Training").Single().Id;
                // The channels the video windows pick from (and the Video channels report lists) are the account's groups.
                ExchangeData.UpdateExchangeData(scope, TargetDetail.GetTargetDetail(Target.O365Channel.ToString(), scope.OrganizationName));
                Assert.Contains("Training", ReportGenerator.GetReportData(scope, GingerExReport.GetReport("VideoChannels"), null, null, null).Data.Rows.Cast<DataRow>().Select(r => r["ChannelName"]));
                // Giving the owner role made the user a member of the channel's group.
                Assert.Equal("adele@contoso.com", GraphApi.GetGroupMembers(channel).Single().UserPrincipalName);
                // ChannelPermissions (one channel): only the channels' role changes.
                Dictionary<string, List<PermissionSettings>> taken = ChannelPermissions.GetChannelRoles(new List<string> { "Training" }, Permission.VideoChannelRole_Owner, false, new List<string> { "adele@contoso.com" });
                Assert.Equal("Success", GraphApiManager.ExecuteAction(scope, ActionSettings.GetActionSetting(Action.AssignVideoPermission), rows, new List<object> { taken }, null).Single()["Status"]);
                Assert.Empty(GraphApi.GetGroupMembers(channel));

                // VideoUpload: the channels, then per channel the files.
                string video = Path.Combine(Path.GetTempPath(), "welcome.mp4");
                File.WriteAllText(video, "video");
                List<Dictionary<string, string>> files = Objects("Original", video);
                // One file for a channel that exists and the same file for a name that matches no
                // group.
                Dictionary<string, List<Dictionary<string, string>>> uploads = new Dictionary<string, List<Dictionary<string, string>>> { { "Training", files }, { "Nowhere", files } };
                // The results follow the uploads map's two channels, not the one row: the existing
                // channel succeeds, the unknown name fails.
                List<Dictionary<string, object>> uploaded = GraphApiManager.ExecuteAction(scope, ActionSettings.GetActionSetting(Action.UploadVideo), rows, new List<object> { rows, uploads }, null);
                // Deleted before the assertions, so the temporary file does not stay behind when
                // one fails.
                File.Delete(video);
                Assert.Equal(new[] { "Success", "Failed" }, uploaded.Select(r => r["Status"]));
                Assert.Equal("welcome.mp4", GraphApi.GetGroupDocuments(channel, null).Single().Name);
            }
        }

        [Fact]
        public void MailboxWindowsSettings_BecomeTheActionsCommands()
        {
            // Mailbox actions key their objects by Guid, so the mailbox's Guid is read first.
            string adele = Read(PowershellModule.Exchange_Online, "Get-Mailbox", "Identity", "adele", "Guid");
            List<Dictionary<string, string>> mailbox = Objects("Guid", adele);
            // A scheduled auto-reply between today and three days on shows up as the state
            // "Scheduled".
            Run(Action.CreateAutoReply, mailbox, new AutoReplySettings { InternalMessage = "Away", ExternalAudience = ExternalAudience.None.ToString(), IsSchedule = true, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(3) });
            // EditPremissions: each change for its users.
            List<UserDetails> alex = new List<UserDetails> { new UserDetails("Alex Wilber", "alex", "alex@contoso.com") };
            // Two changes for the same user: full access and send-on-behalf, each given.
            Run(Action.AddPermissions, mailbox, new List<PermissionSettings> { new PermissionSettings { Permission = Permission.FullAccess, IsAddPermission = true, Objects = alex }, new PermissionSettings { Permission = Permission.SendOnBehalf, IsAddPermission = true, Objects = alex } });
            // EditMailbox: the fields changed, as text.
            Run(Action.EditMailbox, mailbox, new Dictionary<string, string> { { "ProhibitSendQuota", "50GB" }, { "UseDatabaseQuotaDefaults", "False" }, { "EmailAddresses", "adele@contoso.com,av@contoso.com" } });
            // Read again after the three actions so every change is checked on one current object.
            PSObject changed = ReadObject(PowershellModule.Exchange_Online, "Get-Mailbox", "Identity", adele);
            // The two addresses given as one comma-separated string come back as a collection,
            // which Text joins with a comma and a space.
            Assert.Equal(new[] { "Scheduled", "Away", "alex@contoso.com", "alex@contoso.com", "50GB", "False", "adele@contoso.com, av@contoso.com" },
                new[] { "AutoReplyState", "InternalMessage", "FullAccess", "GrantSendOnBehalfTo", "ProhibitSendQuota", "UseDatabaseQuotaDefaults", "EmailAddresses" }.Select(p => Text(changed, p)));

            // MessageRestriction: the group, the senders accepted, those rejected, whether they must be authenticated.
            string sales = Read(PowershellModule.Exchange_Online, "Get-DistributionGroup", "Identity", "Sales", "Guid");
            // The inputs are the group's row, the senders accepted, the senders rejected (none)
            // and whether senders must be authenticated.
            Run(Action.ManageMessageRestriction, Objects("Guid", sales), Objects("Guid", sales)[0], new List<string> { "adele@contoso.com" }, new List<string>(), true);
            Assert.Equal("adele@contoso.com", Read(PowershellModule.Exchange_Online, "Get-DistributionGroup", "Identity", sales, "AcceptMessagesOnlyFromSendersOrMembers"));
        }

        [Fact]
        public void UserWindowsSettings_BecomeTheActionsCommands()
        {
            // The users report gives the windows the keys they read (the UPN window's USER) as hidden columns, beside the columns shown.
            ExchangeData.UpdateExchangeData(scope, TargetDetail.GetTargetDetail("Users", scope.OrganizationName));
            // Report columns are read from AttributeInfo, so the hidden columns come back in the
            // result too.
            GingerExReport report = GingerExReport.GetReport("O365Users");
            DataTable rows = ReportGenerator.GetReportData(scope, report, null, AttributeInfo.GetReportColumns(report.ReportID, report.Target), null).Data;
            // DataTable.Select filters by a column expression; the user's row must hold its key in
            // Hidden.USER.
            Assert.Equal("adele@contoso.com", rows.Select("[UserPrincipalName] = 'adele@contoso.com'").Single()["Hidden.USER"]);

            List<Dictionary<string, string>> adele = Objects("UserPrincipalName", "adele@contoso.com");
            Run(Action.ResetPassword, adele, "N3w@pass", true);
            // A copy of the scope that signs in as the user with the new password.
            ScopeConfig asAdele = new ScopeConfig(scope) { Office365Account = "adele@contoso.com", Office365Password = "N3w@pass" };
            string message = string.Empty;
            // The connection succeeds only if the reset took effect; the returned message becomes
            // the assertion's text.
            Assert.True(PSRunspaceUtil.CheckOffice365Connection(ref asAdele, ref message), message);

            // SingleLicenceWin: the licences as they were, as chosen, and the usage location.
            List<LicenseData> before = new List<LicenseData> { new LicenseData { Name = "contoso:ENTERPRISEPACK", IsSelected = true }, new LicenseData { Name = "contoso:POWER_BI_STANDARD", Features = { "BI_AZURE_P0", "FLOW_P1" } } };
            // Against the before list, the first licence is removed and the second added. Of its
            // two features only the first is chosen, so the second ends up among the disabled
            // plans.
            List<LicenseData> chosen = new List<LicenseData> { new LicenseData { Name = "contoso:ENTERPRISEPACK" }, new LicenseData { Name = "contoso:POWER_BI_STANDARD", IsSelected = true, Features = { "BI_AZURE_P0", "FLOW_P1" }, SelectedFeatures = { "BI_AZURE_P0" } } };
            Run(Action.UpdateLicense, adele, before, chosen, "DE");
            // UpdateProfile: the fields changed, and the admin roles given or taken.
            Run(Action.UpdateProfile, adele, new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Zip", "10115" }, { "AccountDisabled", true }, { "AdminRoleAssignments", ";Billing Administrator" } } }, adele);
            // Read through the MSOnline module, which holds the licence and profile data checked
            // below.
            PSObject user = ReadObject(PowershellModule.MSOnline, "Get-MsolUser", "UserPrincipalName", "adele@contoso.com");
            // The expected values follow from the inputs: only the chosen licence remains, FLOW_P1
            // is disabled, AccountDisabled true becomes BlockCredential True, and the role string
            // with a leading semicolon gives one role.
            Assert.Equal(new[] { "contoso:POWER_BI_STANDARD", "FLOW_P1", "DE", "10115", "True", "Billing Administrator" },
                new[] { "Licenses", "DisabledPlans", "UsageLocation", "PostalCode", "BlockCredential", "Roles" }.Select(p => Text(user, p)));

            // UpdateUPN: the user name and the domain.
            Run(Action.UpdateUserUPN, Objects("UserPrincipalName", "alex@contoso.com"), "alex.wilber", "contoso.com");
            // The user is found under the new user name and the given domain, with its display
            // name unchanged.
            Assert.Equal("Alex Wilber", Read(PowershellModule.MSOnline, "Get-MsolUser", "UserPrincipalName", "alex.wilber@contoso.com", "DisplayName"));
        }

        [Fact]
        public void GroupMailboxAndBulkUserWindowsSettings_BecomeTheActionsCommands()
        {
            // MembersManagement: added or not, then the members; GroupPermission: the right and its users, then given or taken.
            List<Dictionary<string, string>> sales = Objects("Guid", Read(PowershellModule.Exchange_Online, "Get-DistributionGroup", "Identity", "Sales", "Guid"));
            // First adds a member, then removes another; the two runs must keep this order.
            Run(Action.ManageMembership, sales, true, new List<string> { "alex@contoso.com" });
            Run(Action.ManageMembership, sales, false, new List<string> { "admin@contoso.com" });
            // Gives Send As on the group to the listed user; true means given rather than taken.
            Run(Action.EditGroupPermission, sales, new PermissionSettings { Permission = Permission.SendAs, Objects = { new UserDetails("Alex", "alex@contoso.com", "alex@contoso.com") } }, true);
            PSObject group = ReadObject(PowershellModule.Exchange_Online, "Get-DistributionGroup", "Identity", "Sales");
            // ReadList sorts its values, so this comparison does not depend on the order the
            // members come back in.
            Assert.Equal("adele@contoso.com, alex@contoso.com", string.Join(", ", ReadList(PowershellModule.Exchange_Online, "Get-DistributionGroupMember", "Identity", "Sales", "UserPrincipalName")));
            Assert.Equal("alex@contoso.com", Text(group, "SendAs"));

            // EditMailAddresses: the addresses added and removed; ManageOWAPolicy: the policy.
            List<Dictionary<string, string>> adele = Objects("Guid", Read(PowershellModule.Exchange_Online, "Get-Mailbox", "Identity", "adele", "Guid"));
            // The dictionary lists the addresses to add and those to remove, here none.
            Run(Action.EditMailAddresses, adele, new Dictionary<string, List<string>> { { "Add", new List<string> { "adele.vance@contoso.com" } }, { "Remove", new List<string>() } });
            // The policy is given by its name.
            Run(Action.AssingOWAPolicy, adele, "OwaMailboxPolicy-Restricted");
            PSObject mailbox = ReadObject(PowershellModule.Exchange_Online, "Get-Mailbox", "Identity", "adele");
            Assert.Contains("adele.vance@contoso.com", Text(mailbox, "EmailAddresses"));
            Assert.Equal("OwaMailboxPolicy-Restricted", Text(mailbox, "OwaMailboxPolicy"));

            // CreateBulkUsers: the CSV file's rows are the objects, each a new (licensed) user; a row of another domain fails.
            string file = Path.GetTempFileName();
            // The first row is a complete licensed user with a manager; the second is in another
            // domain with every other field empty.
            File.WriteAllText(file, "UserPrincipalName,DisplayName,Password,UsageLocation,License,Manager\nnestor@contoso.com,Nestor Wilke,N3w@pass,US,contoso:ENTERPRISEPACK,adele\nlee@fabrikam.com,Lee Gu,,,,\n");
            string message = string.Empty;
            // ReadUsers parses the CSV rows into dictionaries and reports any problem through the
            // message.
            List<Dictionary<string, string>> users = CreateBulkUsers.ReadUsers(file, ref message);
            File.Delete(file);
            // The parsed rows serve both as the objects and as the action's single input.
            List<Dictionary<string, object>> results = ActionManager.ExecuteAction(scope, ActionSettings.GetActionSetting(Action.CreateBulkUsers), users, new List<object> { users });
            Assert.Equal(new[] { "Success", "Failed" }, results.Select(r => r["Status"]));
            // The new user holds the licence named in its CSV row.
            Assert.Equal("contoso:ENTERPRISEPACK", Read(PowershellModule.MSOnline, "Get-MsolUser", "UserPrincipalName", "nestor@contoso.com", "Licenses"));
        }

        [Fact]
        public void ObjectPicker_RefreshedAfterAnAction_FindsTheNewMailboxInTheTargetsView()
        {
            // CreateSharedMailbox: the new mailbox's row is the object; then its address, name and members.
            List<Dictionary<string, string>> created = Objects("PrimarySmtpAddress", "help@contoso.com");
            // The inputs are the row, the address, the display name and the members to give access
            // to.
            Run(Action.CreateSharedMailBox, created, created, "help@contoso.com", "Help desk", new List<string> { "adele@contoso.com" });

            // UcSearchbyName: the target of the picker, refreshed through ExchangeData, searched in its view.
            TargetDetail mailboxes = DBSettings.Load().TargetDetails.First(t => t.TargetName.Equals(ActionSettings.GetActionSetting(Action.CreateSharedMailBox).UpdateTargets.Single()));
            // Sets the organisation on the loaded target, so the refresh syncs this scope's
            // mailboxes.
            mailboxes.OrganisationName = scope.OrganizationName;
            ExchangeData.UpdateExchangeData(scope, mailboxes, null);
            // Both conditions use one parameter, so "Help%" matches a prefix of either the display
            // name or the address.
            DataTable found = DBManager.GetData(mailboxes.DatabaseName, "SELECT DisplayName,PrimarySmtpAddress,RecipientTypeDetails FROM " + mailboxes.ViewName + " WHERE ( DisplayName  like @p0 ) OR ( PrimarySmtpAddress  like @p0 ) ", new Dictionary<string, object> { ["@p0"] = "Help%" });
            Assert.Equal(new object[] { "Help desk", "help@contoso.com", "SharedMailbox" }, found.Rows.Cast<DataRow>().Single().ItemArray);
            // The members given at creation show up as full access on the new mailbox.
            Assert.Equal("adele@contoso.com", Read(PowershellModule.Exchange_Online, "Get-Mailbox", "Identity", "help@contoso.com", "FullAccess"));
        }

        [Fact]
        public void CustomAction_AddedRunAndRemoved()
        {
            // AddAction gives no id: the action is known by its name; "{0}" is the object.
            ActionSettings.Update(new ActionSettings { ActionName = "Move to department", IsCustomAction = true, PSModule = PowershellModule.MSOnlineModule, ScopeType = ScopeType.PowerShellCmdlets, ActionQuery = "Set-MsolUser -UserPrincipalName {0} -Department {Department}" });
            // The name lookup ignores case. GetReportInputs lists the named placeholders of the
            // query but not {0}, here only Department.
            Assert.Equal(new[] { "Department" }, ActionSettings.GetActionSetting("MOVE TO DEPARTMENT").GetReportInputs());
            // The finally block removes the custom action even when an assertion fails, which the
            // check after it relies on.
            try
            {
                // A custom action's rows are known by "Key"; its input window gives the values by input name.
                ActionSettings custom = ActionSettings.GetActionSetting("Move to department");
                // A custom action takes its object from the "Key" column and its input values by
                // input name.
                List<Dictionary<string, object>> results = ActionManager.ExecuteAction(scope, custom, Objects("Key", "alex@contoso.com"), new List<object> { new Dictionary<string, string> { { "Department", "Legal" } } });
                Assert.Equal("Success", results.Single()["Status"]);
                Assert.Equal("Legal", Read(PowershellModule.MSOnline, "Get-MsolUser", "UserPrincipalName", "alex@contoso.com", "Department"));
            }
            finally
            {
                // Removed by name, since the action was stored without an id.
                ActionSettings.Remove("Move to department");
            }
            // No custom action may remain in the stored catalogue after removal.
            Assert.DoesNotContain(ActionSettings.Load(), a => a.IsCustomAction);
        }

        [Fact]
        public void CustomObjectSource_OffersTheTargetsRowsInTheMacrosColumns_TheActionRunsOnThem()
        {
            // ActionSource's custom source (CustomObjectsPicker): the macro's columns of the target it names, synced when the scope has none yet.
            ActionSettings action = new ActionSettings { ActionName = "Move to Legal", PSModule = PowershellModule.MSOnline, ObjectIDColumn = "UserPrincipalName",
                ActionQuery = "Set-MsolUser -UserPrincipalName {0} -Department 'Legal' {PickObjectsFromMacro(UserPrincipalName,Department;Users;Users)}" };
            // The offered table has only the columns the macro names, from the target the macro
            // names.
            DataTable offered = CustomObjectsPicker.GetObjects(action, scope);
            Assert.Equal(new[] { "UserPrincipalName", "Department" }, offered.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // ToObject turns the picked row into the object dictionary the action runs on.
            Dictionary<string, string> alex = CustomObjectsPicker.ToObject(offered.Rows.Cast<DataRow>().Single(r => "alex@contoso.com".Equals(r["UserPrincipalName"])));
            // The id value is kept under the picker's default text column.
            Assert.Equal("alex@contoso.com", alex[ListBoxItemObject.TextColumnDefault]);

            // The macro is no value of the action's script.
            Assert.Equal("Success", ActionManager.ExecuteAction(scope, action, new List<Dictionary<string, string>> { alex }, new List<object> { new Dictionary<string, string>() }).Single()["Status"]);
            // The department was set through the action query, with the macro taking no part in
            // the script.
            Assert.Equal("Legal", Read(PowershellModule.MSOnline, "Get-MsolUser", "UserPrincipalName", "alex@contoso.com", "Department"));
        }

        /// <summary>Runs the catalogue's action as ActionPerformer does, with the inputs its window gave; every object must succeed.</summary>
        private List<Dictionary<string, object>> Run(string actionId, List<Dictionary<string, string>> objects, params object[] inputs)
        {
            // The params inputs become the inputs list in the order the window would give them.
            List<Dictionary<string, object>> results = ActionManager.ExecuteAction(scope, ActionSettings.GetActionSetting(actionId), objects, inputs.ToList());
            // The assertion message names the action and the object's SessionID, which carries the
            // error text of a failure.
            Assert.All(results, r => Assert.True("Success".Equals(r["Status"]), actionId + ": " + r["SessionID"]));
            return results;
        }

        private static List<Dictionary<string, string>> Objects(string column, params string[] ids)
        {
            // One dictionary per id, each with the single given column; ids of a bad object still
            // give an entry, so failures show in the results.
            return ids.Select(id => new Dictionary<string, string> { { column, id } }).ToList();
        }

        private PSObject ReadObject(PowershellModule module, string command, string identityParameter, string identity)
        {
            // A session is opened and disposed for each read, so reads see the state left by the
            // actions before them.
            using (PowerShell ps = PSRunspaceUtil.OpenSession(scope, module))
            {
                // FirstOrDefault gives null when the getter returns nothing, which Read passes on
                // as null.
                return PSRunspaceUtil.Run(ps, command, null, identityParameter, identity).FirstOrDefault();
            }
        }

        private List<string> ReadList(PowershellModule module, string command, string identityParameter, string identity, string property)
        {
            using (PowerShell ps = PSRunspaceUtil.OpenSession(scope, module))
            {
                // Sorted so that callers can compare lists without depending on the getter's
                // order.
                return PSRunspaceUtil.Run(ps, command, null, identityParameter, identity).Select(o => Text(o, property)).OrderBy(v => v).ToList();
            }
        }

        private string Read(PowershellModule module, string command, string identityParameter, string identity, string property)
        {
            PSObject item = ReadObject(module, command, identityParameter, identity);
            return item == null ? null : Text(item, property);
        }

        private static string Text(PSObject item, string property)
        {
            // A missing property gives null, and Convert.ToString of null gives an empty string.
            object value = item.Properties[property]?.Value;
            // Strings are IEnumerable too, so they are kept whole; any other collection is joined
            // with a comma and a space.
            return value is IEnumerable list && !(value is string) ? string.Join(", ", list.Cast<object>()) : Convert.ToString(value);
        }
    }
}
