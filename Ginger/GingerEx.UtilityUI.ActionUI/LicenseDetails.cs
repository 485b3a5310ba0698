using System.Collections.Generic;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>The Microsoft 365 licences of the licence windows.</summary>
    public static class LicenseDetails
    {
        /// <summary>A licence (its AccountSkuId) with its plans (Features); IsSelected: assigned, SelectedFeatures: its plans in use.</summary>
        public class LicenseData
        {
            public string Name { get; set; }
            public bool IsSelected { get; set; }
            public List<string> Features { get; set; } = new List<string>();
            public List<string> SelectedFeatures { get; set; } = new List<string>();
        }
    }
}
