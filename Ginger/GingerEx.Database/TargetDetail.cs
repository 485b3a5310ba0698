using System;
using System.Collections.Generic;
using System.Linq;

namespace GingerEx.Database
{
    /// <summary>
    /// Where a target's data is kept: its table and its view "vw_" + ViewName in the database
    /// DatabaseName, with the table's columns (name and SQLite type) and its key column.
    /// </summary>
    public class TargetDetail
    {
        public string TargetName { get; set; }
        public string Name { get; set; }
        public string TableName { get; set; }
        public string ViewName { get; set; }
        public string DatabaseName { get; set; }
        public string OrganisationName { get; set; }
        public string IdentityColumn { get; set; }
        public Dictionary<string, string> Columns { get; set; } = new Dictionary<string, string>();

        /// <summary>The target of this name for the organisation, or null for an unknown target.</summary>
        public static TargetDetail GetTargetDetail(string targetName, string organizationName)
        {
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.FirstOrDefault(t => string.Equals(t.TargetName, targetName, StringComparison.OrdinalIgnoreCase));
            if (targetDetail != null)
            {
                targetDetail.OrganisationName = organizationName;
            }
            return targetDetail;
        }
    }
}
