using System.Collections.Generic;

namespace GingerEx.Utilities
{
    /// <summary>The app's terms: the names of the admin action tiles' own groups, by key.</summary>
    public static class GingerDicser
    {
        public enum eTermResKey
        {
            Bulk,
            License,
            SharePoint,
            /// <summary>The group of the actions that have no category.</summary>
            Syncfusion
        }

        private static readonly Dictionary<eTermResKey, string> Terms = new Dictionary<eTermResKey, string>
        {
            { eTermResKey.Bulk, "Bulk" },
            { eTermResKey.License, "License" },
            { eTermResKey.SharePoint, "SharePoint" },
            { eTermResKey.Syncfusion, "Others" }
        };

        public static string GetTermResValue(eTermResKey key)
        {
            return Terms[key];
        }
    }
}
