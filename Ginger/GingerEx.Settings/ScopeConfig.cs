namespace GingerEx.Settings
{
    /// <summary>A configured organisation that data is read from.</summary>
    public class ScopeConfig
    {
        public string OrganizationName;
        public string Office365Account { get; set; }
    }
}
