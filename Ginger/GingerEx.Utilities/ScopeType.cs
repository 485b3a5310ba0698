namespace GingerEx.Utilities
{
    /// <summary>
    /// The kind of a scope (a configured organisation), and the kind of scope that a report or an
    /// action applies to. The scope windows save some kinds under one name and read them under
    /// another (AD/ActiveDirectory, SharePoint/OnpremiseSharePoint, External/Hybrid, All/YOURSELF):
    /// those names stand for the same kind. The custom report types of AddorEditReport name the
    /// kind of scope they run on: Setup (the Exchange server's setup module) an on-premises
    /// Exchange scope, Container (AD containers) an AD scope, Users_Groups_Query (AD subjects
    /// through the AD, Exchange and Office 365 modules) a Hybrid scope, which has all of them,
    /// and NotApplicable (metrics of the file system) any scope.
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
        PowerShellAction,
        PowerShellCmdlets,
        PowerShellFunction,
        ReportAction,
        SharedMailbox,
        User,
        Contact,
        DistributionGroup,
        // Declared last, so that the kinds above keep their values.
        Container = ActiveDirectory,
        Setup = OnpremiseExchange,
        NotApplicable = All,
        Users_Groups_Query = Hybrid
    }
}
