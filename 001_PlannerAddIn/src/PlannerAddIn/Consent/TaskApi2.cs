/*
 * Reads and writes Planner data by calling a tenant's /_plannerApi endpoints with the session
 * cookies and verification token that a sign-in window produced. All state is static: SignIn
 * stores the session in WebLoginInfo, and every request method builds its URL from
 * WebLoginInfo.TenantDomain and passes that session along, so a successful sign-in must come
 * before any data call. Group and task lists are paged by following skip or continuation tokens
 * until none is returned. Plans are found by sending group ids in batches and are cached under a
 * lock until cleared or forced. Task and bucket lookups reuse the plan endpoint and deserialize it
 * into different shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Graph;
using Newtonsoft.Json;
using Post = Microsoft.Graph.Post;
using Window = System.Windows.Window;
using System.Web;

namespace PlannerAddIn.Consent
{
    public class TaskApi2 : Api2
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared session for every request in the class; null means signed out. It is replaced as
        /// a whole on each sign-in and set to null on sign-out.
        /// </summary>
        public static WebSetting WebLoginInfo;
        /// <summary>
        /// Guards _plans so a concurrent fetch and clear cannot interleave.
        /// </summary>
        private static readonly object PlanLock = new object();
        /// <summary>
        /// Cached plan list sorted by display name; null means it has not been loaded yet or was
        /// cleared.
        /// </summary>
        private static List<Plan> _plans;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsSignedIn()
        {
            Log.Info("");
            // Both the cookies and the verification token must be present; a session with only one
            // of them counts as signed out.
            return WebLoginInfo?.CookieCollection != null && WebLoginInfo?.RequestVerificationToken != null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SignIn(string tenanName)
        {
            Log.Info("");

            // Dropping the old session first means a cancelled or failed sign-in leaves the user
            // signed out, not on stale credentials.
            WebLoginInfo = null;

            Signin2 signInWindow = new Signin2(true, true);
            // ShowDialog blocks until the window closes, so Cookies and RequestVerificationToken
            // are read only after the user finishes or abandons sign-in.
            signInWindow.ShowDialog();
            signInWindow.Activate();
            signInWindow.TopMost = true;

            // No cookies means the window produced no session, and WebLoginInfo stays null.
            if (signInWindow.Cookies != null)
            {
                WebLoginInfo = new WebSetting(tenanName, signInWindow.Cookies);
                WebLoginInfo.RequestVerificationToken = signInWindow.RequestVerificationToken;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SignOut()
        {
            Log.Info("");

            // The session is cleared before the window opens, so the class reports signed out even
            // if the window is closed early.
            WebLoginInfo = null;

            Signin signInWindow = new Signin(false);
            signInWindow.ShowDialog();
            signInWindow.Activate();
            signInWindow.TopMost = true;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CheckUpdateAPISignedIn(string organizationName)
        {
            // Prompts at most once per call; if the user still has no session, the throw replaces
            // a false return, so callers only ever see true.
            if (!IsSignedIn())
            {
                SignIn(organizationName);
                if (!IsSignedIn())
                {
                    throw new Exception("Please sign-in to retrieve data!");
                }
            }

            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ClearHashData()
        {
            // Taking the same lock as GetAllPlans keeps a clear from landing in the middle of a
            // fetch; the next GetAllPlans call reloads.
            lock (PlanLock)
            {
                _plans = null;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<Plan> GetAllPlans(bool force = false)
        {
            Log.Info(force);
            
            lock (PlanLock)
            {
                // With force set, the list is fetched again even when cached, and the new sorted
                // list replaces the old reference.
                if (_plans == null || force)
                {
                    _plans = GetPlans().OrderBy(a => a.DisplayName).ToList();
                }
            }

            // The shared cached list itself is returned outside the lock, so callers hold the same
            // instance a later clear or refresh discards.
            return _plans;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<Plan> GetPlans()
        {
            Log.Info("");
            
            List<Plan> plans = new List<Plan>();
            var allGroups = GetAllGroupsForCurrentUser();
            Log.Info("allGroups: " + allGroups.Count);
            
            //Get all Plans
            List<Group2> groupsToQuery = new List<Group2>();
            // Groups are sent five at a time; for example 12 groups produce batches of 5, 5 and 2,
            // which is three batch requests.
            foreach (Group2 group in allGroups)
            {
                groupsToQuery.Add(group);

                if (groupsToQuery.Count >= 5)
                {
                    plans.AddRange(ResolvePlanDetails(groupsToQuery));
                    groupsToQuery = new List<Group2>();
                }
            }

            // Sends the final partial batch; when the group count is an exact multiple of five
            // this list is empty and no extra call is made.
            if (groupsToQuery.Count >= 1)
            {
                plans.AddRange(ResolvePlanDetails(groupsToQuery));
            }

            // Entries without a plan id are dropped so only groups that resolve to a real plan
            // reach the cache.
            return plans.Where(x => x.PlanId != null).ToList();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<Plan> ResolvePlanDetails(List<Group2> groupsToResolve)
        {
            Log.Info(groupsToResolve.Count);
            
            List<Plan> plans = new List<Plan>();
            // Blocks on the batched async call; the result maps each group id to the plans found
            // for it.
            var groupToPlansDict = Task.Run(() => ResolveGroupsToPlansBatchedAsync(groupsToResolve.Select(a => a.Id).ToList())).Result;
            foreach (KeyValuePair<string, List<PlanDetails2>> keyValuePair in groupToPlansDict)
            {
                // A group with a null plan list contributes nothing; one with several plans adds
                // one Plan per entry, all carrying that group's id.
                if (keyValuePair.Value != null)
                {
                    foreach (PlanDetails2 planDetails in keyValuePair.Value)
                    {
                        plans.Add(new Plan{DisplayName = planDetails.Title, GroupId = keyValuePair.Key, PlanId = planDetails.Id});
                    }
                }
            }


            return plans;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<List<TaskWrapper2>> GetTasks(string planId)
        {

            // The plan endpoint is used here for tasks and also by GetBucketsInPlan and
            // GetPlanDetails, each reading a different shape from the same response.
            string apiUrl = "https://" + WebLoginInfo.TenantDomain + "/_plannerApi/plans/" + planId;
            string responseString =  await Task.Run(() => GetAsync(apiUrl, WebLoginInfo));

            List<TaskWrapper2> tasksWrapper = new List<TaskWrapper2>();

            try
            {
                TaskData tasks = JsonConvert.DeserializeObject<TaskData>(responseString);

                if (tasks.Results != null)
                {
                    // Once the first page parses, the raw body is cleared, so the error log below
                    // only includes it when the first page failed to deserialize.
                    responseString = string.Empty;

                    tasksWrapper.AddRange(ResolveTempTaskWrapper(tasks.Results));

                    // Later pages are fetched one by one with the token from the previous page
                    // until a page returns no token; a page with null Results is skipped but its
                    // token is still followed.
                    while (!string.IsNullOrEmpty(tasks.NextContinuationToken))
                    {
                        tasks = Get<TaskData>(apiUrl + "?continuationToken=" + tasks.NextContinuationToken, WebLoginInfo);

                        if (tasks.Results != null)
                        {
                            tasksWrapper.AddRange(ResolveTempTaskWrapper(tasks.Results));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Deserialize: " + responseString);
                throw e;
            }
            return tasksWrapper;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<TaskWrapper2> ResolveTempTaskWrapper(List<TempTaskWrapper> results)
        {
            var tasks = new List<TaskWrapper2>();
            foreach (TempTaskWrapper tempTaskWrapper in results)
            {
                // Copies the wrapper's bucket board format onto the task object itself, so the
                // returned tasks are the same instances that came from the response, now updated.
                tempTaskWrapper.Task.BucketTaskBoardFormat = tempTaskWrapper.BucketTaskBoardFormat;
                tasks.Add(tempTaskWrapper.Task);
            }

            return tasks;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<Group2> GetAllGroupsForCurrentUser()
        {
            string apiUrl = "https://" + WebLoginInfo.TenantDomain + "/_plannerApi/myplanner/groups";
            return GetGroups(apiUrl);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<Group2> GetGroups(string apiUrl)
        {
            Log.Info(apiUrl);
            
            var groups2 = new List<Group2>();
            Groups2 groupResult = Get<Groups2>(apiUrl, WebLoginInfo);

            // If the first page has no groups, the result is empty and any skip token on it is not
            // followed.
            if (groupResult.groups != null)
            {
                groups2.AddRange(groupResult.groups);

                // Each further page uses the skip token from the previous page; paging stops at
                // the first page with an empty token.
                while (!string.IsNullOrEmpty(groupResult.skipToken))
                {
                    groupResult = Get<Groups2>(apiUrl + "?skipToken=" + groupResult.skipToken, WebLoginInfo);

                    if (groupResult.groups != null)
                    {
                        groups2.AddRange(groupResult.groups);
                    }
                }
            }
            
            return groups2;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<List<Bucket2>> GetBucketsInPlan(string planId)
        {
            List<Bucket2> buckets = new List<Bucket2>();
            string apiUrl = "https://" + WebLoginInfo.TenantDomain + "/_plannerApi/plans/" + planId;

            string responseString = await Task.Run(() => GetAsync(apiUrl, WebLoginInfo));

            try
            {
                BucketData bucketData = JsonConvert.DeserializeObject<BucketData>(responseString);
                // Same paging as GetTasks, keeping only the Bucket from each result; a failure on
                // the first page logs its body and rethrows.
                if (bucketData.Results != null)
                {
                    responseString = string.Empty;

                    buckets.AddRange(bucketData.Results.Select(a => a.Bucket).ToList());

                    while (!string.IsNullOrEmpty(bucketData.NextContinuationToken))
                    {
                        bucketData = Get<BucketData>(apiUrl + "?continuationToken=" + bucketData.NextContinuationToken, WebLoginInfo);

                        if (bucketData.Results != null)
                        {
                            buckets.AddRange(bucketData.Results.Select(a => a.Bucket).ToList());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Deserialize buckets: " + responseString);
                throw e;
            }
            
            return buckets;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<UserDetails2> GetGroupMembers(string groupId)
        {
            Log.Info(groupId);
            
            List<UserDetails2> allGroupMembers = new List<UserDetails2>();
            string apiUrl = "https://" + WebLoginInfo.TenantDomain + "/_plannerApi/groups/" + groupId;
            MembersWrapper2 membersWrapper = Get<MembersWrapper2>(apiUrl, WebLoginInfo);

            // Item1 is the paging token and Item2 the members on that page; as with groups,
            // nothing is fetched beyond a first page whose Item2 is null.
            if (membersWrapper.Item2 != null)
            {
                allGroupMembers.AddRange(membersWrapper.Item2);
                while (!string.IsNullOrEmpty(membersWrapper.Item1))
                {
                    membersWrapper = Get<MembersWrapper2>(apiUrl + "?skipToken=" + membersWrapper.Item1, WebLoginInfo);

                    if (membersWrapper.Item2 != null)
                    {
                        allGroupMembers.AddRange(membersWrapper.Item2);
                    }
                }
            }
            
            return allGroupMembers;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static async Task<MembersWrapper2> GetMembersOfGroupAsync(string groupId)
        {

            // Reads one page only; no paging token is followed here.
            var responseString = await Task.Run(() => GetAsync("https://" + WebLoginInfo.TenantDomain + "/_plannerApi/groups/" + groupId, WebLoginInfo));
            MembersWrapper2 membersWrapper = JsonConvert.DeserializeObject<MembersWrapper2>(responseString);

            return membersWrapper;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<ProjectDetail2> GetPlanDetails(string planId)
        {
            string responseString = await Task.Run(() => GetAsync("https://" + WebLoginInfo.TenantDomain + "/_plannerApi/plans/" + planId, WebLoginInfo));
            return JsonConvert.DeserializeObject<PlanData2>(responseString).Details;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaskDetail2 GetTaskDetail(string taskId)
        {
            TaskDetail2 taskDetail = null;

            // Uses the batch endpoint with a single id; a null result or a missing key gives null
            // rather than an exception.
            Dictionary<string, TaskDetail2> dict = Task.Run(() => GetTaskDetailsBatchedAsync(new List<string> { taskId })).Result;

            if (dict != null && dict.ContainsKey(taskId))
            {
                taskDetail = dict[taskId];
            }

            return taskDetail;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<Dictionary<string, TaskDetail2>> GetTaskDetailsBatchedAsync(List<string> taskIds)
        {
            
            // Sends a PUT whose JSON body is {"taskIds":[...]}; the response is read as a
            // dictionary keyed by task id.
            string responseString = await Task.Run(() => PutAsync("https://" + WebLoginInfo.TenantDomain + "/_plannerApi/tasks/details", WebLoginInfo, JsonConvert.SerializeObject(new { taskIds = taskIds })));
            return JsonConvert.DeserializeObject<Dictionary<string, TaskDetail2>>(responseString);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<Dictionary<string, List<PlanDetails2>>> ResolveGroupsToPlansBatchedAsync(List<string> groupIds)
        {

            // Sends a PUT whose JSON body is {"groupIds":[...]}; the response maps each group id
            // to its plans and is consumed by ResolvePlanDetails.
            string responseString = await Task.Run(() => PutAsync("https://" + WebLoginInfo.TenantDomain + "/_plannerApi/groups/plans", WebLoginInfo, JsonConvert.SerializeObject(new { groupIds = groupIds })));
            return JsonConvert.DeserializeObject<Dictionary<string, List<PlanDetails2>>>(responseString);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<List<Post>> GetPosts(string groupId, string conversationThreadId)
        {
            List<Post> allPosts = await Task.Run(() => GetAsync<List<Post>>("https://" + WebLoginInfo.TenantDomain + "/_plannerApi/groups/" + groupId + "/conversations/" + conversationThreadId, WebLoginInfo, false));
            return allPosts;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<string> CreateNewGroupConversation(string groupId, string taskTitle, Post2 post)
        {
            // Starts a new thread whose subject is "Task update - " followed by the task title,
            // e.g. "Task update - Draft report".
            NewConversationThread2 newConvThread = new NewConversationThread2
            {
                groupId = groupId,
                threadSubject = "Task update - " + taskTitle,
                replyPost = post
            };

            string responseString = await Task.Run(() => PosAsync("https://" + WebLoginInfo.TenantDomain + "/_plannerApi/conversations", WebLoginInfo, JsonConvert.SerializeObject(newConvThread)));
            return responseString;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<string> PostComment(string groupId, string conversationThreadId, Post2 post)
        {
            // Posts to the same conversations endpoint as CreateNewGroupConversation; this body
            // names an existing thread id where that one gives a subject.
            ConversationThread2 convThread = new ConversationThread2
            {
                groupId = groupId,
                conversationThreadId = conversationThreadId,
                replyPost = post
            };

            string responseString = await Task.Run(() => PosAsync("https://" + WebLoginInfo.TenantDomain + "/_plannerApi/conversations", WebLoginInfo, JsonConvert.SerializeObject(convThread)));
            return responseString;

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaskDetail2 SearchTask(string planId, string taskName)
        {
            // A null plan id returns null without any request; otherwise all tasks of the plan are
            // loaded and searched by the list overload.
            if (planId == null)
                return null;
            
            return SearchTask(GetTasks(planId).Result, taskName);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaskDetail2 SearchTask(string planId, string taskName, out TaskWrapper2 taskWrapper)
        {
            taskWrapper = null;
            
            if (planId == null)
                return null;
            
            var tasksWrapper = GetTasks(planId).Result;

            if (tasksWrapper == null)
            {
                return null;
            }

            // Titles are compared without regard to case, and the first match in list order wins
            // when titles repeat.
            taskWrapper = tasksWrapper.FirstOrDefault(x => x.Title.Equals(taskName, StringComparison.OrdinalIgnoreCase));

            if (taskWrapper == null)
            {
                return null;
            }

            // Costs a second request: the detail is fetched separately by the matched task's id.
            return GetTaskDetail(taskWrapper.Id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaskDetail2 SearchTask(List<TaskWrapper2> tasksWrapper, string taskName)
        {
            if (tasksWrapper == null)
            {
                return null;
            }

            // Same matching as above; null from either the list or the search gives null, and only
            // a match triggers the detail request.
            var taskWrapper = tasksWrapper.FirstOrDefault(x => x.Title.Equals(taskName, StringComparison.OrdinalIgnoreCase));

            if (taskWrapper == null)
            {
                return null;
            }

            return GetTaskDetail(taskWrapper.Id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void GetCustomColumns(string description, List<string> columns)
        {
            
            try
            {
                // The description must be a JSON object; each top-level key is treated as a column
                // name.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(description);

                foreach (KeyValuePair<string, object> keyValuePair in dict)
                {
                    // Appends only new keys, keeping the order of the list; e.g. columns ["Cost"]
                    // and a description of {"Cost":1,"Owner":"A"} yield ["Cost","Owner"].
                    if (!columns.Contains(keyValuePair.Key))
                    {
                        columns.Add(keyValuePair.Key);
                    }
                }
            }
            catch (Exception e)
            {
                // Invalid JSON is logged and skipped so one bad description does not stop the
                // caller from collecting columns from other tasks.
                Log.Error(e);
                // ignore exception & continue with the other tasks
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaskWrapper2 GetTaskWrapper(string planId, string taskId)
        {
            var tasksWrapper = GetTasks(planId).Result;

            // The id match is exact and case-sensitive; null is returned when no task in the plan
            // has that id.
            return tasksWrapper.FirstOrDefault(x => x.Id.Equals(taskId));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TestPlannerConnection()
        {
            string apiUrl = "https://" + WebLoginInfo.TenantDomain + "/_plannerApi/myplanner/groups";
            bool connectionStatus = false;
            
            try
            {
                // Only the first page of groups is requested; any page with a groups list, even an
                // empty one, counts as connected.
                Groups2 groupResult = Get<Groups2>(apiUrl, WebLoginInfo);

                if (groupResult.groups != null)
                {
                    connectionStatus = true;
                }
            }
            catch (Exception e)
            {
                Log.Error("TestPlannerConnection");
                Log.Error(e);
            }

            return connectionStatus;
        }
    }
}
