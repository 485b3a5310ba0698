using GingerEx.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace GingerEx.GExManager.Utility
{
    /// <summary>
    /// What the action windows show of Office 365's own names: the video file types a channel
    /// takes, and the names Office 365 shows for its licences (SKU part numbers) and their plans.
    /// Shipped beside the program as ResourceDetails.json.
    /// </summary>
    public class ResourceDetails
    {
        private const string FileName = "ResourceDetails.json";

        public List<string> Office365VideoFormats { get; set; } = new List<string>();
        public Dictionary<string, string> Office365LicenseNames { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Office365LicenseFeatures { get; set; } = new Dictionary<string, string>();

        public static ResourceDetails Load()
        {
            return JsonConvert.DeserializeObject<ResourceDetails>(File.ReadAllText(Path.Combine(StringResolver.ExecutingPath, FileName)));
        }

        /// <summary>"contoso:ENTERPRISEPACK" gives "Office 365 E3"; an unknown licence its part number.</summary>
        public static string GetFriendlyOffice365LicenseName(string accountSkuId)
        {
            string skuPartNumber = accountSkuId.Substring(accountSkuId.IndexOf(':') + 1);
            string name;
            return Load().Office365LicenseNames.TryGetValue(skuPartNumber, out name) ? name : skuPartNumber;
        }

        /// <summary>"EXCHANGE_S_ENTERPRISE" gives "Exchange Online (Plan 2)"; an unknown plan its own name.</summary>
        public static string GetFriendlyOffice365LicenseFeature(string servicePlan)
        {
            string name;
            return Load().Office365LicenseFeatures.TryGetValue(servicePlan, out name) ? name : servicePlan;
        }
    }
}
