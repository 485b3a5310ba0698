/*
 * Caches each plan's buckets (id to name) and user list, fetching them from GraphApi the first
 * time a plan id is asked for and reusing them for the rest of the process. Both caches share one
 * lock, so the remote fetch also runs inside it and blocks every other caller until it completes.
 */
using Microsoft.Graph;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using System.Collections.Generic;
using System.Linq;

namespace ValtaDex.Planner
{
    class PlanDetails
    {
        /// <summary>
        /// The one lock guards both static dictionaries, which are not thread-safe on their own.
        /// </summary>
        private static readonly object MyLock = new object();
        private static Dictionary<string, Dictionary<string, string>> BucketDetails = new Dictionary<string, Dictionary<string, string>>();
        private static Dictionary<string, List<UserWrapper>> UserDetails = new Dictionary<string, List<UserWrapper>>();
        public static Dictionary<string, string> GetBuckets(string planId)
        {
            lock (MyLock)
            {
                Dictionary<string, string> buckets = new Dictionary<string, string>();
                if (BucketDetails.ContainsKey(planId))
                {
                    buckets = BucketDetails[planId];
                }
                else
                {
                    // ToDictionary throws if two buckets share an Id, and in that case nothing is
                    // cached for the plan.
                    buckets = GraphApi.GetBuckets(planId).ToDictionary(a => a.Id, a => a.Name);
                    BucketDetails[planId] = buckets;
                }
                // The cached instance itself is returned, so a caller that changes it also changes
                // what later callers get.
                return buckets;
            }
        }

        public static List<UserWrapper> GetUsers(string planId)
        {
            lock (MyLock)
            {
                List<UserWrapper> users = new List<UserWrapper>();
                if (UserDetails.ContainsKey(planId))
                {
                    users = UserDetails[planId];
                }
                else
                {
                    // Each Graph user is wrapped once, and the same wrapper list is then handed to
                    // every later caller for this plan.
                    users = GraphApi.GetProjectUsers(planId).Select(a => new UserWrapper(a)).ToList();
                    UserDetails[planId] = users;
                }
                return users;
            }
        }
    }
}
