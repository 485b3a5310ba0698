using System;
using System.Collections.Generic;
using System.Linq;
using GraphStandIn;
using Microsoft.Graph;
using PlannerAddIn.BE;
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

        /// <summary>A new task of the plan, in a new bucket; task may carry more values to create it with.</summary>
        public static PlannerTask2 NewTask(Plan plan, string title, string bucket = "To do", PlannerTask2 task = null)
        {
            task = task ?? new PlannerTask2();
            task.PlanId = plan.PlanId;
            task.BucketId = GraphApi.AddBucket(new PlannerBucket { Name = bucket, PlanId = plan.PlanId, OrderHint = " !" }).Id;
            task.Title = title;
            return GraphApi.AddTask(task);
        }

        /// <summary>The report row of the task, as the task actions read it.</summary>
        public static List<Dictionary<string, string>> Rows(Plan plan, PlannerTask task) =>
            new List<Dictionary<string, string>> { new Dictionary<string, string> { [Constants_Headers.PlanIdHeader] = plan.PlanId, [Constants_Headers.TaskIdHeader] = task.Id } };

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("Planner")]
    public class PlannerCollection : ICollectionFixture<StandIn> { }
}
