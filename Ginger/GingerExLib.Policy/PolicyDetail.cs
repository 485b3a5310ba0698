using System;

namespace GingerExLib.Policy
{
    /// <summary>The summary of one run of a schedule (policy).</summary>
    public class PolicyDetail
    {
        public string policyID { get; set; }
        public string policyName { get; set; }
        public string Status { get; set; }
        public DateTime RunTime { get; set; }
        /// <summary>The folder the run's report files were stored in.</summary>
        public string StoragePath { get; set; }
    }
}
