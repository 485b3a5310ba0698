namespace GingerExLib.Policy
{
    /// <summary>The summary of one run of a schedule (policy).</summary>
    public class PolicyDetail
    {
        public string policyID { get; set; }
    }
}
