using System;
using System.Collections.Generic;
using System.Linq;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;

namespace PlannerLib
{
    /// <summary>
    /// The plans chosen in Manage Plans for each organisation, the Trello label colour mapping and
    /// the online link formats. Kept as PM_Settings.json in Common.GetStoragePath().
    /// </summary>
    public class PM_Settings
    {
        public Dictionary<string, List<PlanInfo>> SelectedPlans { get; set; } = new Dictionary<string, List<PlanInfo>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Trello label colour to Planner colour name, for colours Planner does not have.</summary>
        public Dictionary<string, string> TrelloLabelColorMapping { get; set; } = new Dictionary<string, string>();

        /// <summary>{0} the Planner address of the organisation (LoginInfo.UrlPrefix), {1} the group id, {2} the plan id.</summary>
        public string PlanOnlineUrl { get; set; } = "{0}PlanViews/{2}";

        /// <summary>{0} the URL-encoded link of a shared Gantt workbook.</summary>
        public string GanttOnlineUrl { get; set; } = "https://view.officeapps.live.com/op/view.aspx?src={0}";

        public static PM_Settings Load()
        {
            return Common.ReadSettings<PM_Settings>("PM_Settings.json") ?? new PM_Settings();
        }

        public static void Save(PM_Settings settings)
        {
            Common.WriteSettings("PM_Settings.json", settings);
        }

        public static List<PlanInfo> GetSelectedPlans(string organizationName)
        {
            return Load().SelectedPlans.TryGetValue(organizationName ?? string.Empty, out var plans) ? plans : new List<PlanInfo>();
        }

        public static void UpdateSelectedPlans(string organizationName, List<PlanInfo> plans)
        {
            var settings = Load();
            settings.SelectedPlans[organizationName ?? string.Empty] = plans;
            Save(settings);
        }

        /// <summary>Renames the chosen plans after their current titles and drops those that no longer exist.</summary>
        public static void UpdatePlanChangesInManagePlans(List<Plan> plans)
        {
            var settings = Load();
            foreach (var selected in settings.SelectedPlans.Values)
            {
                selected.RemoveAll(p => !plans.Any(a => a.PlanId == p.PlanId));
                foreach (var plan in selected)
                    plan.PlanName = plans.First(a => a.PlanId == plan.PlanId).DisplayName;
            }
            Save(settings);
        }

        /// <summary>Adds a plan just created to the chosen plans of the signed-in organisation.</summary>
        public static void UpdateNewPlanInManagePlans(Plan plan)
        {
            string organizationName = PlannerLib.Consent.GraphApi.LoginInfo?.OrganizationName;
            var plans = GetSelectedPlans(organizationName);
            plans.RemoveAll(p => p.PlanId == plan.PlanId);
            plans.Add(new PlanInfo { PlanId = plan.PlanId, PlanName = plan.DisplayName, GroupId = plan.GroupId, OrganizationName = organizationName });
            UpdateSelectedPlans(organizationName, plans);
        }

        public static string GetPlanOnlineUrl() => Load().PlanOnlineUrl;

        public static string GetGanttOnlineUrl() => Load().GanttOnlineUrl;
    }

    /// <summary>
    /// The options of the Advanced Settings window, kept as PM_AdvancedSettings.json in
    /// Common.GetStoragePath(), and the sign-in client settings (appSettings keys
    /// "UserAuthClientId" and "UserAuthRedirectUrl").
    /// </summary>
    public class PM_AdvancedSettings
    {
        public static string UserAuthClientId => Common.GetSetting("UserAuthClientId", string.Empty);

        public static string UserAuthRedirectUrl => Common.GetSetting("UserAuthRedirectUrl", "urn:ietf:wg:oauth:2.0:oob");

        public bool IsTurboSync { get; set; }
        public bool SyncTaskComments { get; set; }
        public bool UseTurboSyncToPostComment { get; set; }
        public bool CreateNewPlanIfNotExists { get; set; }
        public bool IsPublic { get; set; }
        public bool IsSubscribedToMail { get; set; }
        public bool UpdateCategoryName { get; set; }
        public bool UseNativeExcelLibrary { get; set; }
        public bool ShowGanttChart { get; set; }
        public bool IncludeArchivedCards { get; set; }
        public bool MarkArchivedCardsAsCompleted { get; set; }
        public bool MoveArchivedCardsToBucket { get; set; }
        public string ClosedBucketName { get; set; }

        public static PM_AdvancedSettings Load()
        {
            return Common.ReadSettings<PM_AdvancedSettings>("PM_AdvancedSettings.json") ?? new PM_AdvancedSettings();
        }

        public static void Save(PM_AdvancedSettings settings)
        {
            Common.WriteSettings("PM_AdvancedSettings.json", settings);
        }
    }

    /// <summary>
    /// Planner's labels by colour, as the Trello importer writes them: "Category N" applies label
    /// N and keeps the plan's name for it (Constants.Category_Generic_Name).
    /// </summary>
    public static class Globals
    {
        public const string COLOR_RED = "Category 1";
        public const string COLOR_ORANGE = "Category 2";
        public const string COLOR_YELLOW = "Category 3";
        public const string COLOR_GREEN = "Category 4";
        public const string COLOR_BLUE = "Category 5";
        public const string COLOR_PURPLE = "Category 6";
    }
}
