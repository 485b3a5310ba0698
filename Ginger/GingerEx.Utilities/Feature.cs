namespace GingerEx.Utilities
{
    /// <summary>
    /// The area of the app that a report or an action belongs to. The pages name the areas by the
    /// first names (Report, SharePoint, Admin, Office365Reports, PlannerAddIn); the tile viewer
    /// and the tile builder name the same areas in other words, which stand as aliases here:
    /// Exchange (custom reports) is a Report; MS_Sentinel and EXCHANGE_GINGER_AUDIT are the admin
    /// actions; Office365_Report is the videos page's Office365Reports; O365_Planner is the
    /// Planner page's PlannerAddIn; SHAREPOINT_WORKBENCH is the SharePoint actions' Sharepoint.
    /// The tile builder lists the actions of the SharePoint category by SHAREPOINT_WORKBENCH and
    /// those of every other category by MANAGE_LICENSE, which the catalogue's actions carry.
    /// The report viewers hand the Planner area's actions to PlannerAction under their own names:
    /// JIRA_Report (ReportViewerWpf) and ETW (ReportViewer).
    /// </summary>
    public enum Feature
    {
        ALL,
        Report,
        Exchange = Report,
        SharePoint,
        Admin,
        MS_Sentinel = Admin,
        EXCHANGE_GINGER_AUDIT = Admin,
        Office365Reports,
        Office365_Report = Office365Reports,
        PlannerAddIn,
        O365_Planner = PlannerAddIn,
        JIRA_Report = PlannerAddIn,
        ETW = PlannerAddIn,
        Sharepoint,
        SHAREPOINT_WORKBENCH = Sharepoint,
        MANAGE_LICENSE,
        Planner,
        PlannerData,
        Planning,
        AzureAD,
        MicrosoftGraphAPI,
        ReportAction,
        FUNCTION,
        E3_Report,
        Test_Manager
    }
}
