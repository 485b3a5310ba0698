namespace GingerEx.Utilities
{
    /// <summary>The PowerShell module (or other engine) that a report, an action or a target's data runs through.</summary>
    public enum PowershellModule
    {
        Core,
        System_Commands,
        File_System,
        Active_Directory,
        Exchange,
        Exchange_On_Prem,
        Exchange_Online,
        Exchange_Setup,
        ExchangeModule,
        ExchangeOnlineModule,
        MSOnline,
        MSOnlineModule,
        Office365,
        AzureAD,
        AzureADModule,
        AzureADPreview,
        AzureRMModule,
        SPOService,
        SPOManagementShell,
        Sharepoint,
        GraphApi,
        MicrosoftGraphApi,
        MSGraph,
        Planner,
        PlannerLibModule,
        PlannerScript,
        PowershellCommand
    }
}
