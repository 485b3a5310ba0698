namespace GingerEx.Utilities
{
    /// <summary>The kinds of object that data is synced and reported for; each has its table.</summary>
    public enum Target
    {
        PlannerTask,
        // Office 365, Exchange and Active Directory objects (DBSettings.json names the synced ones).
        Users,
        User,
        UserId,
        ADUsers,
        ADContacts,
        Contacts,
        Mailbox,
        Recipients,
        RoleAssignmentPolicy,
        DistributionGroup,
        DistributionGroups,
        Grroup,
        ExchangeOnline,
        ExchangeOnlineSettings,
        MicrosoftGraph,
        MicrosoftAzure,
        MicrosoftAD,
        MicrosoftLicense,
        MicrosoftOffice365License,
        SPOSites,
        SharePoint,
        O365Channel,
        Object,
        Activity,
        DistinguishedName,
        LoggedInName,
        ConditionalAccess,
        MicrosoftTeams,
        PowerApps,
        SkypeForBusiness,
        UserResources,
        GroupResources,
        // Planner and other work items.
        Planner,
        MicrosoftPlanner,
        PlannerPlan,
        PlannerResources,
        Plans,
        Plan,
        Tasks,
        JiraItems,
        TestCases,
        TestModules,
        Scenario,
        Deployment
    }
}
