using System.Linq;

namespace GingerEx.Database
{
    /// <summary>Creates a target's table and its view when they are missing.</summary>
    public static class DBTableCreator
    {
        public static void CreateExchangeDBTable(TargetDetail targetDetail)
        {
            if (targetDetail.SyncTarget != null)
            {
                // A view over another target's data: that target's table first, then the view under this one's table name.
                CreateExchangeDBTable(TargetDetail.GetTargetDetail(targetDetail.SyncTarget, targetDetail.OrganisationName));
                DBManager.RunQuery(targetDetail.DatabaseName, "CREATE VIEW IF NOT EXISTS " + DBManager.QuoteName(targetDetail.TableName) + " AS " + targetDetail.ViewQuery);
                return;
            }
            string columns = string.Join(", ", targetDetail.Columns.Select(c => DBManager.QuoteName(c.Key) + " " + c.Value + (c.Key == targetDetail.IdentityColumn ? " PRIMARY KEY" : string.Empty)));
            DBManager.RunQuery(targetDetail.DatabaseName, "CREATE TABLE IF NOT EXISTS " + DBManager.QuoteName(targetDetail.TableName) + " (" + columns + ")");
            DBManager.RunQuery(targetDetail.DatabaseName, "CREATE VIEW IF NOT EXISTS " + DBManager.QuoteName(targetDetail.ViewName) + " AS SELECT * FROM " + DBManager.QuoteName(targetDetail.TableName));
        }
    }
}
