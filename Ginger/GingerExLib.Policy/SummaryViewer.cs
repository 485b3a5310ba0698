using GingerEx.Utilities;
using System.Collections.Generic;

namespace GingerExLib.Policy
{
    /// <summary>The stored summaries of schedule runs, one PolicyDetail for each.</summary>
    public class SummaryViewer
    {
        private const string FileName = "SummaryViewer.json";

        public List<PolicyDetail> policyDetail_List { get; set; } = new List<PolicyDetail>();

        public static SummaryViewer Load()
        {
            return new SummaryViewer { policyDetail_List = JsonStore.Load<PolicyDetail>(FileName) };
        }

        /// <summary>Records the summary of a run.</summary>
        public static void AddPolicyDetail(PolicyDetail policyDetail)
        {
            JsonStore.AddOrReplace(FileName, policyDetail, p => false);
        }
    }
}
