using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GingerEx.Database
{
    /// <summary>
    /// Where a target's data is kept: its table TableName and its view ViewName in the database
    /// DatabaseName, with the table's columns (name and SQLite type) and its key column. A "{0}"
    /// in a table or view name stands for the organisation (OrganisationName, each character that
    /// is not a letter or digit as "_"), so each scope has its own table. A target synced from
    /// PowerShell names the command that lists its objects on premises (PSModule, PSCommand) and
    /// in Office 365 (CloudPSModule, CloudPSCommand), and the command's parameter that picks one
    /// object (IdentityParameter, given the IdentityColumn's value). A target that is a view over
    /// another target's data names that target (SyncTarget, whose sync fills it) and its query
    /// (ViewQuery, {0} that target's table); the view stands under its TableName. A column may be
    /// read from a property of another name (Properties), and a list property is joined by
    /// ListSeparator. One target may serve under other names too
    /// (OtherNames in DBSettings.json, which DBSettings.Load lists it under).
    /// </summary>
    public class TargetDetail
    {
        private string tableName;
        private string viewName;

        public string TargetName { get; set; }
        public string Name { get; set; }

        public string TableName
        {
            get { return ForOrganisation(tableName); }
            set { tableName = value; }
        }

        public string ViewName
        {
            get { return ForOrganisation(viewName); }
            set { viewName = value; }
        }

        /// <summary>The table's name with the organisation only "-" as "_" (for a dotted name, a second name of a view target).</summary>
        public string TableNameAsGiven => tableName == null ? null : string.Format(tableName, (OrganisationName ?? string.Empty).Replace("-", "_"));

        public string DatabaseName { get; set; }
        public string OrganisationName { get; set; }
        public string IdentityColumn { get; set; }
        public Dictionary<string, string> Columns { get; set; } = new Dictionary<string, string>();
        /// <summary>The columns that hold a date without a time of day.</summary>
        public List<string> DateOnlyColumns { get; set; } = new List<string>();
        public PowershellModule? PSModule { get; set; }
        public string PSCommand { get; set; }
        public PowershellModule? CloudPSModule { get; set; }
        public string CloudPSCommand { get; set; }
        public string IdentityParameter { get; set; }
        public string SyncTarget { get; set; }
        public string ViewQuery { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public string ListSeparator { get; set; } = ", ";

        /// <summary>Whether each scope has its own table of the target.</summary>
        public bool IsPerOrganisation => tableName != null && tableName.Contains("{0}");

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

        /// <summary>The target's columns that hold a date without a time of day (none for an unknown target).</summary>
        public static List<string> GetDateOnlyColumns(string targetName)
        {
            return GetTargetDetail(targetName, null)?.DateOnlyColumns ?? new List<string>();
        }

        private string ForOrganisation(string name)
        {
            return name == null ? null : string.Format(name, Regex.Replace(OrganisationName ?? string.Empty, "[^A-Za-z0-9]", "_"));
        }
    }
}
