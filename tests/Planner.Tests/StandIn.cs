using System;
using System.Linq;
using GraphStandIn;
using Microsoft.Graph;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using Xunit;

namespace Planner.Tests
{
    /// <summary>The Graph stand-in on 127.0.0.1:18741 (App.config), with two colleagues, and Megan signed in.</summary>
    public sealed class StandIn : IDisposable
    {
        public GraphStandInServer Server { get; } = new GraphStandInServer("http://127.0.0.1:18741/");

        public StandIn()
        {
            Server.AddUser("adele@contoso.com", "Adele Vance");
            Server.AddUser("alex@contoso.com", "Alex Wilber");
            GraphApi.LoginInfo = AuthenticationHelper.GetTokenForUser("megan@contoso.com", "secret");
        }

        public static User User(string name) => GraphApi.SearchUsers(name).Single();

        /// <summary>A new plan of a new group with Megan and Adele, made as the Create Plan window does.</summary>
        public static Plan NewPlan(string name)
        {
            var group = new Group { DisplayName = name, MailNickname = name.Replace(" ", ""), GroupTypes = new[] { "Unified" }, MailEnabled = true, SecurityEnabled = false, Visibility = "Private" };
            Plan plan = PlannerAddIn.BE.PlannerManager.CreatePlan(group, new[] { User("Adele") }.ToList(), null, out string result);
            Assert.True(plan != null, result);
            return plan;
        }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("Planner")]
    public class PlannerCollection : ICollectionFixture<StandIn> { }
}
