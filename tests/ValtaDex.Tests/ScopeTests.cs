/*
 * Runs each kind of scope through the checks its setup window makes before saving: Office 365,
 * on-premises Exchange, AD domain, Planner sign-in and SharePoint farm, against the example
 * organisation and its domain. Most tests follow the good case with a failing one: a wrong
 * password, or a host of the wrong kind. Office365Scope builds the tenant scope that
 * ReportDataTests also uses. Saved scopes and the loaded example data persist between tests, so
 * parallel runs are disabled for the whole assembly.
 */
using GingerEx;
using GingerEx.GExManager;
using GingerEx.Settings;
using GingerEx.Utilities;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValtaDex.Tests
{
    /// <summary>
    /// The scope windows' steps (check, then ScopeConfig.Save) against the PowerShell stand-in's
    /// example organisation (PowerShellStandIn.json: tenant contoso.com, AD corp.contoso.com).
    /// </summary>
    public class ScopeTests
    {
        internal static ScopeConfig Office365Scope()
        {
            // The organisation name is the domain part of the account, the text after the @.
            return new ScopeConfig { OrganizationName = StringResolver.GetDomainNameFromUserName("admin@contoso.com"), ScopeType = ScopeType.Office365, Office365Account = "admin@contoso.com", Office365Password = "Pass@1" };
        }

        [Fact]
        public void Office365Scope_IsCheckedSavedEditedAndRemoved_WrongPasswordFails()
        {
            Assert.True(NetworkUtil.IsADAzurePowerShellModuleInstalled());
            ScopeConfig scope = Office365Scope();
            string message = string.Empty;
            // The scope goes by ref, so the check may fill it in; message carries the failure
            // reason and is the assertion text.
            Assert.True(PSRunspaceUtil.CheckOffice365Connection(ref scope, ref message), message);
            ScopeConfig.Save(scope);
            // The lookup ignores case, and saving the edited copy replaces the stored entry rather
            // than adding one, as Single checks.
            ScopeConfig edited = new ScopeConfig(ScopeConfig.GetExchConfigDetail("CONTOSO.COM")) { IsUseProxy = true };
            ScopeConfig.Save(edited);
            Assert.True(ScopeConfig.Load().Single(s => s.OrganizationName == "contoso.com").IsUseProxy);

            ScopeConfig wrong = Office365Scope();
            wrong.Office365Password = "guess";
            Assert.False(PSRunspaceUtil.CheckOffice365Connection(ref wrong, ref message));
            // A rejected sign-in returns false with the service's reason in message rather than
            // throwing.
            Assert.Contains("Bad username or password", message);

            ScopeConfig.Remove("contoso.com");
            Assert.Null(ScopeConfig.GetExchConfigDetail("contoso.com"));
        }

        [Fact]
        public void OnPremisesExchangeScope_FindsServersSignsInToTheDomainAndReachesTheServer()
        {
            // AddExchConfig: load the servers, check the AD sign-in (which names the scope), then the server.
            ScopeConfig scope = new ScopeConfig { GlobalCatalogServer = "DC01", UserName = "CORP\\administrator", Password = "Pass@1" };
            // The Exchange servers are found through the global catalog, before any organisation
            // name is known.
            List<string> servers = GingerExReporter.GetAllExchangeServers(scope);
            Assert.Equal(new[] { "ex01.corp.contoso.com" }, servers);
            scope.ExchangeServer = servers[0];
            string result = string.Empty;
            // The scope's own fields go by ref: the catalog server comes back fully qualified and
            // the organisation name is taken from the domain.
            Assert.True(CheckADAuthentication.IsAuthenticatedExchScope(ref scope.GlobalCatalogServer, scope.UserName, scope.Password, ref scope.OrganizationName, ref result), result);
            Assert.Equal("corp.contoso.com", scope.OrganizationName);
            Assert.Equal("dc01.corp.contoso.com", scope.GlobalCatalogServer);
            Assert.True(PSRunspaceUtil.CheckExchangeServerConnection(scope, ref result), result);
            // No ScopeType was given; the successful Exchange check sets OnpremiseExchange.
            Assert.Equal(ScopeType.OnpremiseExchange, scope.ScopeType);

            scope.ExchangeServer = "DC01";
            Assert.False(PSRunspaceUtil.CheckExchangeServerConnection(scope, ref result));
            // A domain controller runs no Exchange endpoint, and the failure message mentions
            // WinRM.
            Assert.Contains("WinRM", result);
        }

        [Fact]
        public void ADDomainScope_IsSavedUnderTheKindTheEditorReads()
        {
            // ADConfigWin: the DC check, the sign-in (naming the domain and account), then the save.
            ScopeConfig scope = new ScopeConfig { OrganizationName = "corp", DCName = "dc01", UserName = "administrator", Password = "Pass@1", ScopeType = ScopeType.AD };
            string message = string.Empty;
            Assert.True(PSRunspaceUtil.CheckADServerConnection(scope, ref message), message);
            Assert.True(CheckADAuthentication.IsAuthenticatedADScope(ref scope.OrganizationName, ref scope.DCName, ref scope.UserName, scope.Password, ref message), message);
            // The short domain, controller and account names come back in full, the account
            // qualified with the domain.
            Assert.Equal(new[] { "corp.contoso.com", "dc01.corp.contoso.com", "CORP\\administrator" }, new[] { scope.OrganizationName, scope.DCName, scope.UserName });
            ScopeConfig.Save(scope);
            // ExchConfigUI opens the AD editor for ActiveDirectory scopes.
            Assert.Equal(ScopeType.ActiveDirectory, ScopeConfig.GetExchConfigDetail("corp.contoso.com").ScopeType);
            ScopeConfig.Remove("corp.contoso.com");

            scope.DCName = "ex01";
            // An Exchange server is not a domain controller, so the AD check fails.
            Assert.False(PSRunspaceUtil.CheckADServerConnection(scope, ref message));
        }

        [Fact]
        public void PlannerScope_SignedInAccount_SignOut()
        {
            // The signed-in state is GraphApi.LoginInfo; with a token valid for an hour it counts
            // as signed in, and the Planner scope reads its account from it.
            PlannerLib.Consent.GraphApi.LoginInfo = new PlannerLib.Consent.O365AuthInfo { Office365Account = "adele@contoso.com", OrganizationName = "contoso.com", AccessToken = "token", ValidTo = System.DateTime.UtcNow.AddHours(1) };
            Assert.Equal("adele@contoso.com", PlannerScope.GetCurrentScope().Office365Account);
            PlannerScope.SignOutPlanner();
            Assert.False(PlannerLib.Consent.GraphApi.IsSignedIn());
        }

        [Fact]
        public void SharePointScope_ReadsTheFarmsContentDatabase()
        {
            ScopeConfig scope = new ScopeConfig { SharePointServer = "sp01", UserName = "CORP\\administrator", Password = "Pass@1", ScopeType = ScopeType.SharePoint };
            string message = string.Empty, connection = string.Empty, details = string.Empty;
            Assert.True(PSRunspaceUtil.CheckSharePointServerConnection(scope, ref message), message);
            // The farm's configuration yields the connection string of its content database, which
            // the details also describe.
            Assert.True(SharePointSettings.GetSharePtConnectionStr("sp01", scope.UserName, scope.Password, ref connection, ref details), connection);
            Assert.StartsWith("Data Source=sql01.corp.contoso.com;Initial Catalog=WSS_Content", connection);
            // A server that is not a SharePoint farm yields false.
            Assert.False(SharePointSettings.GetSharePtConnectionStr("ex01", scope.UserName, scope.Password, ref connection, ref details));
        }
    }
}
