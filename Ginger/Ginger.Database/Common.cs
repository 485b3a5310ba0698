namespace Ginger.Database
{
    /// <summary>Database objects the actions read beside the targets' own (DBSettings.json).</summary>
    public static class Common
    {
        public static class Table
        {
            /// <summary>The OneDrive users with their licences.</summary>
            public static class ODUSERSLICENSE
            {
                public const string ViewName = "vw_ODUsersLicense";
            }
        }
    }
}
