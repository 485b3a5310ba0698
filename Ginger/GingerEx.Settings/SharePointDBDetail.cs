namespace GingerEx.Settings
{
    public enum SQLDBAuthenticationMode
    {
        SQLAuthentication,
        WindowsNTAuthentication
    }

    /// <summary>The SQL Server database of an on-premises SharePoint farm's content.</summary>
    public class SharePointDBDetail
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public SQLDBAuthenticationMode AuthenticationMode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
