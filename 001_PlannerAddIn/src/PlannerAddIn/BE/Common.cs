using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerLib.UI.Utility;

namespace PlannerAddIn.BE
{
    /// <summary>Helpers shared by the Planner back end, its windows and the other parts.</summary>
    public static class Common
    {
        /// <summary>Starts the block of custom field values at the end of a task description.</summary>
        public const string CustomFieldsStartIndicator = "&#10;&#10;#### Custom Fields ####&#10;";

        /// <summary>Report columns that hold a date without a time of day.</summary>
        public static readonly List<string> DateOnlyColumns = new List<string> { "StartDateTime", "DueDateTime", "CreatedDateTime", "CompletedDateTime", "Start Date", "Due Date", "Created Date", "Completed Date" };

        /// <summary>The folder of every settings store of the product, created when missing.</summary>
        public static string GetStoragePath()
        {
            // The "StoragePath" setting moves the folder (the test projects keep their own).
            string path = GetSetting("StoragePath", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GingerEx"));
            System.IO.Directory.CreateDirectory(path);
            return path;
        }

        private static readonly object settingsLock = new object();

        /// <summary>A settings file (JSON) of the storage folder, or null when there is none.</summary>
        public static T ReadSettings<T>(string fileName) where T : class
        {
            string path = Path.Combine(GetStoragePath(), fileName);
            lock (settingsLock)
                return System.IO.File.Exists(path) ? JsonConvert.DeserializeObject<T>(System.IO.File.ReadAllText(path)) : null;
        }

        /// <summary>Writes a settings file (JSON) of the storage folder; null removes it.</summary>
        public static void WriteSettings(string fileName, object settings)
        {
            string path = Path.Combine(GetStoragePath(), fileName);
            lock (settingsLock)
            {
                if (settings == null)
                    System.IO.File.Delete(path);
                else
                    System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(settings, Formatting.Indented));
            }
        }

        /// <summary>The value of an appSettings key of the running program, or the default.</summary>
        public static string GetSetting(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <summary>
        /// After the program has been updated, tells once which version (build) now runs; the version
        /// last seen is kept in LastVersion.json (a first start only records it).
        /// </summary>
        public static void CheckAndShow_NewVersionInfo()
        {
            string version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version.ToString();
            string lastVersion = ReadSettings<string>("LastVersion.json");
            if (version == null || version == lastVersion)
                return;
            WriteSettings("LastVersion.json", version);
            if (lastVersion != null)
                System.Windows.MessageBox.Show("You are now running version " + version + " (previously " + lastVersion + ").", "New version", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>The message of the exception and of each inner exception, one per line.</summary>
        public static string GetDetailedMsg(this Exception ex)
        {
            var messages = new List<string>();
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                if (!(e is AggregateException) && !messages.Contains(e.Message))
                    messages.Add(e.Message);
            }
            return string.Join(Environment.NewLine, messages);
        }

        /// <summary>"jane@contoso.com" gives "contoso.com".</summary>
        public static string GetDomainNameFromUserName(string userName)
        {
            return string.IsNullOrEmpty(userName) || !userName.Contains("@") ? userName : userName.Substring(userName.LastIndexOf('@') + 1);
        }

        /// <summary>The rows of the table as dictionaries keyed by column name, ignoring case.</summary>
        public static List<Dictionary<string, string>> GetDicCollectionData(DataTable dt)
        {
            return ExcelHelper.GetDicCollectionData(dt);
        }

        /// <summary>
        /// The values of a cell: each one in double quotes or angle brackets, in order, as in
        /// "Spec" &lt;https://x/y&gt;; a cell with neither is split at its commas.
        /// </summary>
        public static List<string> GetCommaSeperatedValues(string value)
        {
            if (string.IsNullOrEmpty(value))
                return new List<string>();
            var matches = Regex.Matches(value, "\"([^\"]*)\"|<([^>]*)>");
            if (matches.Count > 0)
                return matches.Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            return value.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }

        /// <summary>A progress cell as percent: a number, or Not Started, In Progress or Completed.</summary>
        public static int GetPercentComplete(string progress)
        {
            if (int.TryParse(progress.Trim().TrimEnd('%'), out int percent))
                return percent;
            switch (progress.Replace(" ", string.Empty).ToLowerInvariant())
            {
                case "completed":
                case "done":
                    return 100;
                case "inprogress":
                    return 50;
                default:
                    return 0;
            }
        }

        /// <summary>A priority cell as Planner's number: a number, or Urgent, Important, Medium or Low.</summary>
        public static int GetPriorityNumber(string priority)
        {
            if (int.TryParse(priority.Trim(), out int number))
                return number;
            if (Enum.TryParse(priority.Trim(), true, out PlannerAddIn.Consent.Priority named))
                return new[] { 1, 3, 5, 9 }[(int)named];
            return 5;
        }

        /// <summary>A "show on card" cell: Checklist, Description, Attachment (or Reference), Automatic, else no preview.</summary>
        public static PlannerPreviewType GetPreviewType(string showOnCard)
        {
            switch (showOnCard.Trim().ToLowerInvariant())
            {
                case "checklist":
                    return PlannerPreviewType.Checklist;
                case "description":
                    return PlannerPreviewType.Description;
                case "attachment":
                case "reference":
                    return PlannerPreviewType.Reference;
                case "automatic":
                    return PlannerPreviewType.Automatic;
                default:
                    return PlannerPreviewType.NoPreview;
            }
        }

        /// <summary>Encodes a URL the way Graph wants it as a key of a task's references.</summary>
        public static string ResolveODataQuerySplChars(string key)
        {
            return key.Replace("%", "%25").Replace(".", "%2E").Replace(":", "%3A").Replace("@", "%40").Replace("#", "%23");
        }

        /// <summary>Keeps letters and digits only, as a group's mail nickname needs.</summary>
        public static string RemoveSpecialCharacters(string value)
        {
            return new string(value.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>The value of one query parameter of a URL; the name may be given as "&amp;name=".</summary>
        public static string GetUrlQueryParameter(string url, string name)
        {
            int query = url.IndexOf('?');
            if (query < 0)
                return null;
            return HttpUtility.ParseQueryString(url.Substring(query + 1))[name.Trim('&', '=')];
        }

        /// <summary>The display names of the given user ids; an unknown id stands for itself.</summary>
        public static List<string> ResolveUserNames(List<User> users, List<string> userIds)
        {
            return userIds.Select(id => users.FirstOrDefault(u => u.Id == id)?.DisplayName ?? id).ToList();
        }

        /// <summary>The names of the users added between the two id lists; the removed ones go to removedUsers.</summary>
        public static List<string> GetAssigneeChanges(List<User> users, List<string> oldUserIds, List<string> newUserIds, out List<string> removedUsers)
        {
            removedUsers = ResolveUserNames(users, oldUserIds.Except(newUserIds).ToList());
            return ResolveUserNames(users, newUserIds.Except(oldUserIds).ToList());
        }
    }

    public static class CommonConstants
    {
        public const string OrderHintFormat = "8585185059869646494208_hMP07276~9130259994165141339";
        public const string OutlookRemovedCategoryPrefix = "Planner/";
        public const string OutlookHeader = "PLANNER";
        public const string CategoryDelimiter = ", ";
        /// <summary>The property the list comparisons leave out.</summary>
        public const string OutlookTaskOrderHint = "OrderHint";
    }

    public static class Constants
    {
        /// <summary>An imported label named "Category N" keeps the plan's name for slot N.</summary>
        public const string Category_Generic_Name = "Category";
    }

    /// <summary>Column names of the task rows that the importers read and the actions report.</summary>
    public static class Constants_Headers
    {
        public const string PlanHeader = "Plan Name";
        public const string PlanIdHeader = "Plan Id";
        public const string BucketHeader = "Bucket Name";
        public const string BucketIdHeader = "Bucket Id";
        public const string TaskHeader = "Task Name";
        public const string TaskIdHeader = "Task Id";
        public const string IdHeader = "Id";
        public const string CurTitleHeader = "Current Title";
        public const string TaskDescriptionHeader = "Description";
        public const string AssignToHeader = "Assigned To";
        public const string AssignToIdHeader = "Assigned To Id";
        public const string StartDateHeader = "Start Date";
        public const string DueDateHeader = "Due Date";
        public const string PercentCompleteHeader = "Progress";
        public const string PriorityHeader = "Priority";
        public const string CategoriesHeader = "Labels";
        public const string ChecklistHeader = "Checklist";
        public const string AttachmentsHeader = "Attachments";
        public const string ShowOnCardHeader = "Show On Card";
        public const string StatusHeader = "Status";
        public const string ResultHeader = "Result";
        public const string DetailsHeader = "Details";
        public const string ChangesHeader = "Changes";
        public const string UpdatedTaskHeader = "Updated Task";
        public const string TargetPlanHeader = "Target Plan";
        public const string RawPayloadFromServerHeader = "Raw Payload";
        /// <summary>A checklist state that keeps the item's current checked flag.</summary>
        public const string UpdatedCheckListFlag = "U";
        public const string NotStartedStatus = "Not Started";
        public const string InProgressStatus = "In Progress";
        public const string CompletedStatus = "Completed";
    }

    /// <summary>Registry names, product ids and licence service settings of ProductSetting.</summary>
    public static class CommonFunctions
    {
        public const string KEY_NAME = @"HKEY_CURRENT_USER\Software\GingerEx\PlannerAddIn";
        public const string SYNC_TO_APPOINTMENT = "SyncToAppointment";
        public const string SYNC_TO_REMINDER = "SyncToTaskReminder";
        public const string REMIND_WITH_OPTION = "RemindWithStartOrDueDate";
        public const string REMIND_WITH_DUE = "Due";
        public const string REMIND_NDAYSBEFORE = "RemindNDaysBefore";
        public const string REMINDER_TIME = "ReminderTime";
        public const string REMINDER_TIME_8_AM = "08:00";
        public const string ACCOUNT_NAME = "AccountName";
        public const string ATTACH_EMAIL = "AttachEmailAsAttachmentInTask";
        public const string INSTALLATION_DIR = @"%ProgramFiles%\GingerEx";
        public const string LICENSE_INFO = "LICENSE_INFO";
        public const string USERDEFINEDFIELD_ID = "UserDefinedField_Id";
        public const string USERDEFINEDFIELD_PLAN = "UserDefinedField_Plan";
        public const string USERDEFINEDFIELD_BUCKET = "UserDefinedField_Bucket";
        public const string USERDEFINEDFIELD_CHECKSUM = "UserDefinedField_Checksum";
        public const string USERDEFINEDFIELD_TASKWRAPPER = "UserDefinedField_TaskWrapper";
        public const string USER_DEFIEND_FIELD_ID = "PlannerTaskId";
        public const string USER_DEFIEND_FIELD_PLAN = "PlannerPlan";
        public const string USER_DEFIEND_FIELD_BUCKET = "PlannerBucket";
        public const string USER_DEFIEND_FIELD_CHECKSUM = "PlannerChecksum";
        public const string USER_DEFIEND_FIELD_TASKWRAPPER = "PlannerTaskWrapper";
        public const string PLANNER_ADDIN_PRODUCT = "PlannerAddIn";
        public const string PLANNER_ADDIN_PRO_PRODUCT = "PlannerAddInPro";
        public const string LIENCE_KEY_USER_EMAIL = "UserEmail";
        public const string LIENCE_KEY_PRODUCT_KEY = "ProductKey";
        public const string LIENCE_KEY_START_DATE = "StartDate";
        public const string LIENCE_KEY_END_DATE = "EndDate";
        public const string SECRET_KEY_HEADER = "X-Secret-Key";
        public const string SECRET_KEY = "<secret-key>";
        public const string REQUEST_BY_CODE = "PlannerAddIn";
        public const string MANAGE_USER_LINK = "https://license.product.example/manage?uid=";
        public const string MANAGE_USER_LINK_EMPTY = "https://license.product.example";

        /// <summary>The licence registration service: appSettings key "LicenseServiceAddress".</summary>
        public static readonly string LICENSE_SERVICE_ADDRESS = Common.GetSetting("LicenseServiceAddress", "http://127.0.0.1:18740/license/");
        public static readonly string REGISTER_USER_API_ADDRESS = LICENSE_SERVICE_ADDRESS + "register";
        public static readonly string GET_MANAGE_USER_API_ADDRESS = LICENSE_SERVICE_ADDRESS + "manage";
    }
}
