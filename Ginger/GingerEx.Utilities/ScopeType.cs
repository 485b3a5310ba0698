namespace GingerEx.Utilities
{
    /// <summary>
    /// The kind of a scope (a configured organisation), and the kind of scope that a report or an
    /// action applies to. The scope windows save some kinds under one name and read them under
    /// another (AD/ActiveDirectory, SharePoint/OnpremiseSharePoint, External/Hybrid, All/YOURSELF):
    /// those names stand for the same kind.
    /// </summary>
    public enum ScopeType
    {
        OnpremiseExchange,
        Office365,
        Hybrid,
        External = Hybrid,
        OnpremiseSharePoint,
        SharePoint = OnpremiseSharePoint,
        ActiveDirectory,
        AD = ActiveDirectory,
        AAD,
        Custom,
        All,
        YOURSELF = All,
        Tenant,
        Organization,
        Domain,
        Server,
        Setup,
        Container,
        Users_Groups_Query,
        NotApplicable,
        PowerShellAction,
        PowerShellCmdlets,
        PowerShellFunction,
        ReportAction,
        SharedMailbox,
        User,
        Contact,
        DistributionGroup
    }
}
