namespace GingerEx.UtilityUI
{
    /// <summary>Tells that the SharePoint Online reports need the SharePoint Online PowerShell module, which this machine lacks, and how to install it.</summary>
    public class SPOModuleInfo : PSModuleInfo
    {
        public SPOModuleInfo() : base("SharePoint Online reports need the SharePoint Online Management Shell. Install it from an administrator's PowerShell:\r\n\r\n" +
                                      "Install-Module Microsoft.Online.SharePoint.PowerShell")
        {
        }
    }
}
