using GingerEx.ExchAudit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GingerEx.Utilities
{
    public static class Common
    {
        /// <summary>
        /// The profile fields of the profile window (each a combo box "cmb" + key), with the
        /// MSOnline user parameter (Set-MsolUser) that holds each.
        /// </summary>
        public static readonly Dictionary<string, string> ADProfileProperties = new Dictionary<string, string>
        {
            { "FirstName", "FirstName" }, { "LastName", "LastName" }, { "DisplayName", "DisplayName" }, { "Title", "Title" },
            { "Department", "Department" }, { "Office", "Office" }, { "OfficePhone", "PhoneNumber" }, { "MobilePhone", "MobilePhone" },
            { "Fax", "Fax" }, { "Street", "StreetAddress" }, { "City", "City" }, { "State", "State" }, { "Zip", "PostalCode" },
            { "Location", "UsageLocation" }
        };

        /// <summary>The comparisons a report input's date condition offers (shown text, SQL operator).</summary>
        public static readonly Dictionary<string, string> RelationalOperators = new Dictionary<string, string>
        {
            { "Equal To", "=" }, { "Greater Than Or Equal To", ">=" }, { "Greater Than", ">" }, { "Less Than Or Equal To", "<=" }, { "Less Than", "<" }, { "Not Equal To", "<>" }
        };

        /// <summary>The joins of a report input's two date conditions (shown text, SQL operator).</summary>
        public static readonly Dictionary<string, string> LogicalOperators = new Dictionary<string, string> { { "OR", "OR" }, { "AND", "AND" } };

        /// <summary>The Windows service that runs the schedules (GingerExService's ServiceBase name), and its shown name.</summary>
        public const string ServiceName = "GExService";
        public const string ServiceDisplayName = "Ginger.Ex Service";

        /// <summary>The units a maintenance task's interval is given in.</summary>
        public static readonly List<TimeFormat> TimeFormatTypes1 = new List<TimeFormat> { TimeFormat.Hours, TimeFormat.Days };

        /// <summary>
        /// The ids of the actions the admin tiles show in their Bulk group, and in no other: the actions
        /// of the Bulk category (GingerDicser's Bulk term).
        /// </summary>
        public static List<string> DefaultActions()
        {
            string bulk = GingerDicser.GetTermResValue(GingerDicser.eTermResKey.Bulk);
            return ActionSettings.Load().Where(a => string.Equals(a.Category, bulk, StringComparison.OrdinalIgnoreCase)).Select(a => a.ActionID).ToList();
        }

        /// <summary>The columns an action's picked objects get from the scope instead of their source (ActionSource).</summary>
        public static readonly List<string> RemoveColumn = new List<string> { ActionProperties.TicketId, ActionProperties.OrganizationName };

        /// <summary>An open-file dialog's filter for the extensions ("csv", "xlsx"), then all files.</summary>
        public static string GetFileFilter(List<string> extensions)
        {
            return string.Join("|", extensions.Select(e => e.Trim().TrimStart('*', '.')).Where(e => e.Length > 0).Select(e => e.ToUpper() + " files (*." + e + ")|*." + e).Concat(new[] { "All files (*.*)|*.*" }));
        }

        public static bool FileOrDirectoryExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>A folder for files that live only until they are handed on.</summary>
        public static string GetAppsProTempStoragePath()
        {
            return Directory.CreateDirectory(Path.Combine(PlannerAddIn.BE.Common.GetStoragePath(), "Temp")).FullName;
        }

        /// <summary>The message of the exception and of each inner exception, one per line.</summary>
        public static string GetDetailedMsg(Exception ex)
        {
            return PlannerAddIn.BE.Common.GetDetailedMsg(ex);
        }
    }
}
