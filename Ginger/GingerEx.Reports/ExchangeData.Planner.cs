using GingerEx.Database;
using GingerExLib.Reports.Planner;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx.Reports
{
    public static partial class ExchangeData
    {
        /// <summary>
        /// The tasks of every plan of the signed-in account (GraphApi), one row each by TaskId, as
        /// PlannerReporter builds them (custom fields as "[CF]" + name columns); rows of tasks no
        /// longer in Planner go. The table is made when missing.
        /// </summary>
        private static void UpdatePlannerTasks(TargetDetail targetDetail)
        {
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (Plan plan in GraphApi.GetMyPlans(true))
            {
                rows.AddRange(PlannerReporter.GetTaskRows(plan));
            }
            DBManager.RunQuery(targetDetail.DatabaseName, "DELETE FROM " + DBManager.QuoteName(targetDetail.TableName));
            DBManager.UpdateExistingData(targetDetail, targetDetail.IdentityColumn, rows);
        }

        /// <summary>
        /// The video channels: the Microsoft 365 groups the signed-in account's Graph lists (a
        /// channel is the group of its name, GraphApiManager), one row each by ChannelId.
        /// </summary>
        private static void UpdateVideoChannels(TargetDetail targetDetail)
        {
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            DBManager.UpdateExistingData(targetDetail, targetDetail.IdentityColumn, GraphApi.SearchGroups(string.Empty).Select(g => new Dictionary<string, object>
            {
                { "ChannelId", g.Id }, { "ChannelName", g.DisplayName }, { "DisplayName", g.DisplayName }, { "Mail", g.Mail }, { "Description", g.Description }
            }).ToList());
        }

        /// <summary>The plans of the signed-in account, one row each by PlanId (the table is made when missing).</summary>
        private static void UpdatePlannerPlans(TargetDetail targetDetail)
        {
            DBTableCreator.CreateExchangeDBTable(targetDetail);
            DBManager.UpdateExistingData(targetDetail, targetDetail.IdentityColumn, GraphApi.GetMyPlans(true).Select(PlannerReporter.GetPlanRow).ToList());
        }
    }
}
