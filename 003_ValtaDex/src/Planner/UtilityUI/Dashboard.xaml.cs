using GingerEx.Database;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using System.Windows.Controls;
using ValtaDex.UtilityUI;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// The Planner window's dashboard tab (written from PlannerHome's use of it): the tasks of each
    /// plan counted by progress, from the local Planner task table.
    /// </summary>
    public partial class Dashboard : UserControl
    {
        const string SummaryQuery = "select PlanTitle as [Plan], count(*) as [Tasks]," +
            " sum(case when PercentCompleted = 'Not started' then 1 else 0 end) as [Not started]," +
            " sum(case when PercentCompleted = 'In progress' then 1 else 0 end) as [In progress]," +
            " sum(case when PercentCompleted = 'Completed' then 1 else 0 end) as [Completed]" +
            " from [dbo].[{0}] group by PlanTitle order by PlanTitle";

        public Dashboard()
        {
            InitializeComponent();
        }

        /// <summary>Shows the counts; with refresh, the signed-in account's tasks are synced from Planner first.</summary>
        public void InitializeDashBoard(bool refresh)
        {
            ScopeConfig scope = PlannerScope.GetCurrentScope();
            TargetDetail target = TargetDetail.GetTargetDetail(Target.PlannerTask.ToString(), scope?.OrganizationName);
            if (refresh && scope != null)
            {
                new Loader(() => ExchangeData.UpdateExchangeData(scope, target)).ShowDialog();
            }
            dgSummary.ItemsSource = DBManager.IsThisTableExists(target.TableName, target.DatabaseName)
                ? DBManager.GetData(target.DatabaseName, string.Format(SummaryQuery, target.ViewName)).DefaultView : null;
        }
    }
}
