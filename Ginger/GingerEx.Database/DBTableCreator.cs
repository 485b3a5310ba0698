using System.Linq;

namespace GingerEx.Database
{
    /// <summary>Creates a target's table and its views when they are missing.</summary>
    public static class DBTableCreator
    {
        public static void CreateExchangeDBTable(TargetDetail targetDetail)
        {
            if (targetDetail.SyncTarget != null)
            {
                // A view over another target's data: made with that target's table.
                CreateExchangeDBTable(TargetDetail.GetTargetDetail(targetDetail.SyncTarget, targetDetail.OrganisationName));
                return;
            }
            string columns = string.Join(", ", targetDetail.Columns.Select(c => DBManager.QuoteName(c.Key) + " " + c.Value + (c.Key == targetDetail.IdentityColumn ? " PRIMARY KEY" : string.Empty)));
            DBManager.RunQuery(targetDetail.DatabaseName, "CREATE TABLE IF NOT EXISTS " + DBManager.QuoteName(targetDetail.TableName) + " (" + columns + ")");
            DBManager.RunQuery(targetDetail.DatabaseName, "CREATE VIEW IF NOT EXISTS " + DBManager.QuoteName(targetDetail.ViewName) + " AS SELECT * FROM " + DBManager.QuoteName(targetDetail.TableName));
            // The views over this target's data (the targets whose SyncTarget it is; {0} in a view's query is this
            // target's table), each under its table name, so their readers find them once this target's table is there,
            // and under the name the mailbox permission window's queries give it (the organisation with only "-" as "_").
            foreach (TargetDetail view in DBSettings.Load().TargetDetails.Where(t => t.SyncTarget != null && t.SyncTarget == targetDetail.TargetName))
            {
                view.OrganisationName = targetDetail.OrganisationName;
                foreach (string name in new[] { view.TableName, view.TableNameAsGiven }.Distinct())
                {
                    DBManager.RunQuery(view.DatabaseName, "CREATE VIEW IF NOT EXISTS " + DBManager.QuoteName(name) + " AS " + string.Format(view.ViewQuery, DBManager.QuoteName(targetDetail.TableName)));
                }
            }
        }
    }
}
