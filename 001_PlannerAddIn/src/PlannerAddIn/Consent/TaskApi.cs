/*
 * Talks to the Planner web service and to each plan's SharePoint document library through static
 * methods that share one signed-in WebSetting, whose cookies and URL prefix go into every request.
 * Most service calls run SetWebSettingIfNull, send the request through an Api helper, and on a
 * failure whose message holds 403 or (401) Unauthorized, or an UnauthorizedAccessException, call
 * ResetWebSetting and send the same request once more. Sign-in shows Signin dialogs on STA threads
 * under SignInLock. Plans are cached under PlanLock, and SharePoint details are cached per plan id
 * for the file methods, which call SharePoint REST with HttpWebRequest.
 */
namespace PlannerAddIn.Consent
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using log4net;
    using Microsoft.Graph;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PlannerAddIn.PlannerCustomEx;
    using PlannerLib.Common.DataAccess.Impl;
    using PlannerLib.Utilities;
    using PlannerLib.Utilities.Processor;
    using Attachment = PlannerLib.Common.DataAccess.Impl.Attachment;

    /// <summary>
    /// Every member is static, so the sign-in, the plan cache and the SharePoint cache are shared
    /// by all callers in the process. SignInLock is taken by ResetWebSetting and LoadWebSettings,
    /// and PlanLock by the plan cache methods; other members read and write the shared fields
    /// without a lock.
    /// </summary>
    public class TaskApi : Api
    {
        /// <summary>
        /// The logger is named after this class, found by reflecting on the method that initializes
        /// the field.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
  
        /// <summary>
        /// The web setting.
        /// </summary>
        public static WebSetting WebSetting;

        /// <summary>
        /// The never try again.
        /// </summary>
        private static bool _neverTryAgain;

        /// <summary>
        /// The sign in lock.
        /// </summary>
        private static readonly object SignInLock = new object();

        /// <summary>
        /// The Plan lock.
        /// </summary>
        private static readonly object PlanLock = new object();

        /// <summary>
        /// The plans.
        /// </summary>
        private static List<Plan> _plans;

        /// <summary>
        /// Project Sharepoint Details
        /// </summary>
        private static List<PlanSharePointDetails> _planSharepointDetails;

        #region Sign in
        /// <summary>
        /// Returns if the thred is signed in
        /// </summary>
        /// <returns>if sign in completed</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSignedIn()
        {
            Log.Info("");
            // Only checks that a WebSetting object exists. Whether its cookies still work is not
            // tested here; TestPlannerConnection does that.
            return WebSetting != null;
        }

        /// <summary>
        /// If Setting is null it will sign in.
        /// </summary>
        /// <param name="supressException">
        /// The supress exception.
        /// </param>
        /// <returns>
        /// the if sign in agaub was successfull
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SetWebSettingIfNull(bool supressException = false)
        {
            Log.Info("");
            // A reset happens only when no setting exists, so a setting that exists but has
            // expired is kept here and is replaced later by the 401/403 branch of the calling
            // method.
            if (WebSetting == null)
            {
                ResetWebSetting(supressException);
            }

            // ResetWebSetting throws rather than returning when it cannot produce a working
            // setting, even when supressException is true, because that flag only reaches
            // LoadWebSettings. Reaching this line after a reset therefore normally means a setting
            // is present.
            return WebSetting != null;
        }

        /// <summary>
        /// If web setting is null or the connection is faulty it will try to reload it. If need, show a messagebox that it needs his help siging in
        /// </summary>
        /// <param name="supressException">
        /// The supress exception.
        /// </param>
        /// <param name="testUrl">
        /// The test url.
        /// </param>
        /// <returns>
        /// The <see cref="WebSetting"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WebSetting ResetWebSetting(bool supressException = false, string testUrl = null)
        {
            Log.Info("");
            Log.Error($"Set the WebSettings to null and then reset it asynchonously");
            // The whole reset runs under SignInLock, so a second caller waits here and then
            // re-tests the setting the first caller produced before showing any dialog of its own.
            // LoadWebSettings takes the same lock again on this thread, which C# lock statements
            // allow because Monitor is reentrant.
            lock (SignInLock)
            {
                // A setting counts as usable only if it exists and TestPlannerConnection succeeds,
                // against testUrl when one containing groups is given, otherwise against the
                // default group query. The null test comes first, so the probe never runs on a
                // null setting here.
                if (WebSetting == null || !TestPlannerConnection(testUrl))
                {
                    Log.Error("webSetting is null Load the websettings");
                    try
                    {
                        // try a reload of the webconfig db and hope it will work
                        WebSetting = null;
                        // The setting must already be null at this call, because LoadWebSettings
                        // returns true at once while any setting exists and would otherwise skip
                        // the reload.
                        LoadWebSettings(supressException);
                    }
                    catch (Exception x1)
                    {
                        // Errors from the first stage are logged only; the following check decides
                        // whether to move on to the interactive recovery.
                        Log.Error(x1);
                    }

                    // Second stage: the first stage produced nothing that passes the connection
                    // test, so RecoverSignIn is run on a new thread.
                    if (WebSetting == null || !TestPlannerConnection(testUrl))
                    {
                        Log.Error("webSetting is null Load the websettings");

                        try
                        {
                            var t = new System.Threading.Thread(RecoverSignIn);
                            // The recovery dialog gets a single-threaded apartment like the other
                            // sign-in threads. Join has no timeout here, unlike the 30-second
                            // limit in LoadWebSettings, so this call blocks for as long as the
                            // dialog stays open.
                            t.SetApartmentState(System.Threading.ApartmentState.STA);
                            t.Start();
                            t.Join();
                        }
                        catch (Exception e)
                        {
                            Log.Error("webSetting is null Asynch the websettings completely failed");
                            Log.Error(e);
                        }

                        // Third check: if even the interactive recovery leaves no working setting,
                        // a generic exception is thrown. When this runs inside the 401/403 branch
                        // of a calling method, the exception leaves that catch block and the
                        // request is not sent again.
                        if (WebSetting == null || !TestPlannerConnection(testUrl))
                        {
                            Log.Error("Asynch load all failed. WebSetting is null. Throw Exception");
                            throw new Exception("Connection to Microsoft Planner failed. Try signin out and restart PPM");
                        }
                    }
                }
            }

            // return the websettings
            return WebSetting;
        }

        /// <summary>
        /// Loads a Login WebBrowser and tries to get the websetting
        /// </summary>
        /// <param name="supressException">
        /// The supress exception.
        /// </param>
        /// <returns>
        /// If the sign in was success
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool LoadWebSettings(bool supressException = false)
        {
            Log.Info("");
            lock (SignInLock)
            {
                // An existing setting counts as success without a dialog, which is why
                // ResetWebSetting clears it before calling here.
                if (WebSetting != null)
                {
                    return true;
                }

                // After a sign-in thread has timed out, every later call stops here until SignIn
                // or SignOut clears the flag. With supressException the caller gets false,
                // otherwise an exception.
                if (_neverTryAgain)
                {
                    Log.Info("_neverTryAgain = true because of previous error");
                    if (supressException)
                    {
                        return false;
                    }

                    throw new Exception("");
                }

                try
                {
                    // Webbrowser do need STA
                    var t = new System.Threading.Thread(Load);
                    // Load shows up to three dialogs one after another on this thread, and the
                    // caller waits at most 30 seconds for all of them together.
                    t.SetApartmentState(System.Threading.ApartmentState.STA);
                    t.Start();
                    if (!t.Join(TimeSpan.FromSeconds(30.0)))
                    {
                        // if after 30secs no sign yet abort the thread
                        t.Abort();
                        // Setting the flag after the abort makes every later call of this method
                        // end at the _neverTryAgain check instead of starting another dialog
                        // thread.
                        _neverTryAgain = true;
                        Log.Error("threadLoad NOT in time. Abort and dont try again by set _neverTryAgain = true");
                    }

                    // A finished thread can still leave the setting null, for example when all
                    // three dialogs closed without one. That case is turned into an exception so
                    // the catch below applies the supressException rule to it and to any other
                    // error alike.
                    if (WebSetting == null)
                    {
                        throw new Exception("Connection to Microsoft Planner failed. Try signin out and restart PPM");
                    }
                }
                catch (Exception e)
                {
                    // With supressException true, a timeout, a failed sign-in and any other error
                    // all end as false; otherwise the bare throw rethrows the caught exception
                    // with its stack trace intact.
                    if (supressException)
                    {
                        return false;
                    }
                    throw;
                }
            }
   
            return true;
        }

        /// <summary>
        /// The Load. Try tree times to sign in
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Load()
        {
            try
            {
                // Each attempt is a fresh Signin dialog shown modally on this STA thread, and the
                // first one that yields a WebSetting is copied into the shared field and ends the
                // chain.
                Log.Info("(Try 1/3)");
                var line = new Signin();
                line.ShowDialog();
                if (line.WebSetting != null)
                {
                    WebSetting = line.WebSetting;
                }
                else
                {
                    Log.Info("(Try 2/3)");
                    var y = new Signin();
                    y.ShowDialog();
                    if (y.WebSetting != null)
                    {
                        WebSetting = y.WebSetting;
                    }
                    else
                    {
                        Log.Info("(Try 3/3)");
                        var websetting = new Signin();
                        websetting.ShowDialog();
                        // After the third dialog also gives no setting, the shared field is left
                        // as it was, which is null when called from LoadWebSettings.
                        if (websetting.WebSetting == null)
                        {
                        }
                        else
                        {
                            WebSetting = websetting.WebSetting;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, because an exception escaping a thread's
                // start method would end the process; LoadWebSettings only looks at whether
                // WebSetting was set.
                Log.Error(e);
            }
        }

        /// <summary>
        /// The sign in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SignIn()
        {
            Log.Info("");
            // Clearing both the setting and the timeout flag lets an explicit sign-in start again
            // after LoadWebSettings has given up. The dialog below is shown on the calling thread,
            // not on a new STA thread.
            WebSetting = null;
            _neverTryAgain = false;
            var form = new Signin(true);
            form.ShowDialog();
            form.Activate();
            form.TopMost = true;

            if (form.WebSetting != null)
            {
                WebSetting = form.WebSetting;
            }
            else
            {
                // If the explicit dialog yields nothing, LoadWebSettings runs the three-dialog
                // sequence and throws on failure, since supressException keeps its default of
                // false.
                LoadWebSettings();
            }
        }

        /// <summary>
        /// The recover sign in. Is used when sitatuation is extreemely faulty. Just recover
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RecoverSignIn()
        {
            // Single attempt used as the last stage of ResetWebSetting. Errors are logged so the
            // thread ends normally, and ResetWebSetting's third check decides the outcome.
            try
            {
                var signIn = new Signin(true);
                signIn.ShowDialog();
                signIn.Activate();
                signIn.TopMost = true;

                if (signIn.WebSetting != null)
                {
                    WebSetting = signIn.WebSetting;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// The sign out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SignOut()
        {
            Log.Info("");
            // Clears the setting and the timeout flag, then shows a Signin dialog built with
            // false. Unlike SignIn, no setting is taken from this dialog, so the next service call
            // signs in again through SetWebSettingIfNull.
            WebSetting = null;
            _neverTryAgain = false;
            var form = new Signin(false);
            form.ShowDialog();
            form.Activate();
            form.TopMost = true;
        }
        #endregion

        #region Task

        /// <summary>
        /// Gets the related tasks without the taskdetail.
        /// </summary>
        /// <param name="planId">Plan id of the task
        /// / "FnoTwnAvQk6VUdsXzfeDXGQABCDE"</param>
        /// <returns>The tasks of the plan</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TasksWrapper GetTasks(string planId = "")
        {
            Log.Info(planId);
            // Reads one plan's tasks with a GET. On a 401/403 failure the setting is reset and the
            // same GET is sent once more; if ResetWebSetting throws, or the second GET fails, that
            // exception reaches the caller.
            SetWebSettingIfNull();
            try
            {
                return Api.Get<TasksWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "/v1/tasks/" + planId, addPrefix: false);
            }
            catch (Exception e)
            {
                // The test looks at message text: any message containing 403, or containing (401)
                // Unauthorized, counts, as does an exception whose exact type is
                // UnauthorizedAccessException. Subclasses of that type are not matched because the
                // types are compared with ==.
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    // The retry uses WebSetting read again after the reset, so it carries the new
                    // cookies and URL prefix.
                    ResetWebSetting();
                    return Api.Get<TasksWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "/v1/tasks/" + planId, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<TaskWrapper> GetAllTasks(string planId = "")
        {
            Log.Info(planId);

            // Uses the same GET as GetTasks but flattens the answer into one list of open items
            // followed by completed items.
            var tasks = new List<TaskWrapper>();

            SetWebSettingIfNull();
            var tw = new TasksWrapper();
            try
            {
                // The result is kept in tw on both paths so the flattening below runs whether or
                // not the retry was needed.
                tw = Api.Get<TasksWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "/v1/tasks/" + planId, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    tw = Api.Get<TasksWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "/v1/tasks/" + planId, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }

            // A null wrapper, or null or empty item lists, give an empty list rather than null.
            // Example: 3 open and 2 completed items give a list of 5, with the open ones at
            // positions 0 to 2.
            if (tw != null)
            {
                if (tw.Items != null && tw.Items.Count > 0)
                {
                    tasks.AddRange(tw.Items);
                }

                if (tw.CompletedItems != null && tw.CompletedItems.Count > 0)
                {
                    tasks.AddRange(tw.CompletedItems);
                }
            }

            return tasks;
        }

        #endregion

        #region Bucket

        /// <summary>
        /// Gets the buckets of a plan.
        /// </summary>
        /// <param name="planId">ID of the plan.</param>
        /// <returns>BucketsWrapper</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BucketsWrapper GetBuckets(string planId)
        {
            Log.Info(planId);
            // A null planId throws before any sign-in or request.
            if (planId == null)
            {
                throw new ArgumentNullException("");
            }

            SetWebSettingIfNull();
            try
            {
                var bu = Api.Get<BucketsWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + planId, addPrefix: false);

                // Buckets are sorted by orderHint descending with ordinal comparison, so
                // characters compare by code value. Example: hints b, a and B come out as b, a, B,
                // because lowercase letters have higher codes than uppercase ones.
                var buckets = bu?.Buckets?.OrderByDescending(b => b.orderHint, StringComparer.Ordinal).ToList();
                return new BucketsWrapper() { Buckets = buckets, Success = bu.Success };
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    // The retry path returns the service's result as received, without the
                    // orderHint sorting done on the first attempt.
                    return Api.Get<BucketsWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + planId, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// Adds the bucket.
        /// </summary>
        /// <param name="newBucket">The new bucket.</param>
        /// <returns>The new value of the added bucket</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BucketWrapper AddBucket(BucketWrapper newBucket)
        {
            Log.Info(newBucket);
            // A null bucket throws before sign-in. The whole bucket is serialized with Json.NET as
            // the POST body, and WebSetting.Name is passed to Api.Post along with the cookies.
            if (newBucket == null)
            {
                throw new ArgumentNullException("");
            }

            SetWebSettingIfNull();
            try
            {
                return Api.Post<BucketWrapper>(
                        WebSetting.CookieCollection,
                        WebSetting.UrlPrefix + "",
                        WebSetting.Name,
                        JsonConvert.SerializeObject(newBucket),
                        addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<BucketWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(newBucket), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region Group 

        /// <summary>
        /// Both branches of the isFavourite choice pick a fixed query suffix. The result is the
        /// Groups object from a single GET, with no skip-token paging, unlike GetGroups(string,
        /// string).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Groups GetGroups(bool isFavourite)
        {
            Log.Info(isFavourite);
            SetWebSettingIfNull();
            try
            {
                return Api.Get<Groups>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + (isFavourite ? "" : ""), addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Get<Groups>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + (isFavourite ? "" : ""), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Pages through the user's groups under /v1/me/groups/ with GetGroups(string, string). The
        /// list is assigned only when paging finishes, so a failure partway through discards the
        /// pages already read, and after a reset the paging starts again from the first page.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Group2> GetGroupsForCurrentUser(bool isFavourite)
        {
            Log.Info(isFavourite);
            var groupsForCurrentUser = new List<Group2>();

            SetWebSettingIfNull();
            try
            {
                groupsForCurrentUser = GetGroups(WebSetting.UrlPrefix + "/v1/me/groups/", "" + (isFavourite ? "" : "") + "");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    groupsForCurrentUser = GetGroups(WebSetting.UrlPrefix + "/v1/me/groups/", "" + (isFavourite ? "" : "") + "");
                }
                else
                {
                    throw;
                }
            }

            return groupsForCurrentUser;
        }

        /// <summary>
        /// Same paging helper with a different query. GetPlans merges this result with the two
        /// favourite variants and drops groups it already has.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Group2> GetGroupsWithoutFavoritesForCurrentUser()
        {
            Log.Info("");
            var groupsForCurrentUser = new List<Group2>();

            SetWebSettingIfNull();
            try
            {
                groupsForCurrentUser = GetGroups(WebSetting.UrlPrefix + "", "");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    groupsForCurrentUser = GetGroups(WebSetting.UrlPrefix + "", "");
                }
                else
                {
                    throw;
                }
            }

            return groupsForCurrentUser;
        }

        /// <summary>
        /// Reads the first page from apiUrl plus args, then keeps requesting apiUrl plus the skip
        /// token until a page has no token, collecting the groups of every page. Example: pages of
        /// 100, 100 and 20 groups, with tokens on the first two, give 220 groups from three GETs.
        /// It neither ensures a sign-in nor retries, so callers need a setting and handle 401/403
        /// themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Group2> GetGroups(string apiUrl, string args)
        {
            Log.Info(apiUrl);
            var groups = new List<Group2>();
            var mygroups = Api.Get<Groups2>(WebSetting.CookieCollection, apiUrl + args, addPrefix: false);
            // If the first page has no group list, later pages are not requested even when that
            // page holds a skip token.
            if (mygroups.groups != null)
            {
                groups.AddRange(mygroups.groups);
                while (!string.IsNullOrEmpty(mygroups.skipToken))
                {
                    mygroups = Api.Get<Groups2>(WebSetting.CookieCollection, apiUrl + "" + mygroups.skipToken, addPrefix: false);
                    if (mygroups.groups != null)
                    {
                        groups.AddRange(mygroups.groups);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// A null or empty groupId throws before sign-in. The response is requested from Api.Get
        /// directly as an ImageSource.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Windows.Media.ImageSource GetGroupPhoto(string groupId)
        {
            Log.Info(groupId);
            if (string.IsNullOrEmpty(groupId))
            {
                throw new ArgumentNullException("");
            }

            SetWebSettingIfNull();

            try
            {
                return Api.Get<System.Windows.Media.ImageSource>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + groupId, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Get<System.Windows.Media.ImageSource>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + groupId, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }
        #endregion

        #region Plan

        /// <summary>
        /// All group ids go out in one PUT wrapped in ResolveGroupInput, and the service's
        /// dictionary is returned as it is. ResolvePlanDetails reads its keys as group ids and its
        /// values as plan ids.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, string> GetPlanIdsForThisGroupIds(List<string> groupId)
        {
            Log.Info(groupId);
            SetWebSettingIfNull();
            try
            {
                return Api.Put<Dictionary<string, string>>(
                        WebSetting.CookieCollection,
                        WebSetting.UrlPrefix + "",
                        JsonConvert.SerializeObject(new ResolveGroupInput { groupIds = groupId }),
                        addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<Dictionary<string, string>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new ResolveGroupInput { groupIds = groupId }), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Drops the cached plan list under PlanLock so the next GetAllPlans call rebuilds it.
        /// _planSharepointDetails is not touched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearHashData()
        {
            lock (PlanLock)
            {
                _plans = null;
            }
        }

    

        /// <summary>
        /// Retrieves all plans.
        /// </summary>
        /// <param name="force">
        /// The force.
        /// </param>
        /// <returns>
        /// A list of plans.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Plan> GetAllPlans(bool force = false)
        {
            Log.Info(force);
            // Building happens inside the lock, so concurrent callers wait for one rebuild instead
            // of each sending the group queries. The same List object is returned to every caller,
            // so changes a caller makes to it change the cache too.
            lock (PlanLock)
            {
                if (_plans == null || force)
                {
                    // add own plosn and team plans
                    _plans = GetPlans().OrderBy(b => b.DisplayName).ToList();
                    // Group plans come first, sorted by display name, then whatever GetTeamPlans
                    // returns for plan ids that appear in tasks but not among the group plans.
                    _plans.AddRange(GetTeamPlans(_plans.Select(b => b.PlanId).Distinct().ToList()));
                }
            }

            return _plans;
        }

        /// <summary>
        /// Returns a list of plans. Group, PlanIds, DisplayName etc.
        /// </summary>
        /// <returns>Collection of Plans></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Plan> GetPlans()
        {
            // Collects groups from three queries. Groups from the first two are added as they
            // come, while a group from the third list is added only if no group with the same Id
            // is present yet.
            Log.Info("");
            // Some plans, e.g. the plan "Audit-Tasks" do not have any group except for user
            var plans = new List<Plan>();
            var groupsToResolve = new List<Group2>();
            var groupsForCurrentUserFavorites = GetGroupsForCurrentUser(true);
            var groupsForCurrentUser = GetGroupsForCurrentUser(false);
            var userGroupsWithoutFavorites = GetGroupsWithoutFavoritesForCurrentUser();

            groupsToResolve.AddRange(groupsForCurrentUserFavorites);
            groupsToResolve.AddRange(groupsForCurrentUser);
            if (userGroupsWithoutFavorites.Count > 0)
            {
                foreach (var grp in userGroupsWithoutFavorites)
                {
                    // Only add non favorite groups that are not already in the list
                    if (!groupsToResolve.Any(a => a.Id.Equals(grp.Id)))
                    {
                        groupsToResolve.Add(grp);
                    }
                }
            }

            // Without any groups no plan lookup is sent and an empty list is returned.
            if (groupsToResolve.Count <= 0)
            {
                return plans;
            }

            Log.Info("More than 50 groups? " + groupsToResolve.Count.ToString());

            Log.Info("favorited groups: " + userGroupsWithoutFavorites.Count.ToString());
            var resolveGroups = new List<Group2>();

            // Groups are passed to ResolvePlanDetails in batches of 50. Example: 120 groups give
            // batches of 50, 50 and 20, that is three PUT requests, the last of them from the step
            // after this loop.
            foreach (var group in groupsToResolve)
            {
                resolveGroups.Add(group);

                if (resolveGroups.Count >= 50)
                {
                    plans.AddRange(ResolvePlanDetails(resolveGroups));
                    resolveGroups = new List<Group2>();
                }
            }

            if (resolveGroups.Count >= 0)
            {
                plans.AddRange(ResolvePlanDetails(resolveGroups));
            }

            // Groups that have no plan come back with a null PlanId and are removed here.
            return plans.Where(x => x.PlanId != null).ToList();
        }

        /// <summary>
        /// The get team plans.
        /// </summary>
        /// <param name="planIds">
        /// The plan ids.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Plan> GetTeamPlans(List<string> planIds)
        {
            // Loads every task that GetAllTasks returns when called without a plan id, takes the
            // distinct plan ids not in planIds, and calls GetUnifiedGroupForProject for each. Any
            // failure is logged and the method returns its list without throwing, so this step
            // cannot stop GetAllPlans.
            var plans = new List<Plan>();

            try
            {
                foreach (var newplanId in GetAllTasks().Select(a => a.planId).Distinct().Except(planIds))
                {
                    // get group of plan
                    GetUnifiedGroupForProject(newplanId);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return plans;
        }

        /// <summary>
        /// Returns a list of plans. Group, PlanIds, DisplayName etc.
        /// </summary>
        /// <param name="groupsToResolve">A list of groups <see cref="list"/></param>
        /// <returns>Collection of Plans></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Plan> ResolvePlanDetails(List<Group2> groupsToResolve)
        {
            // Maps every group in the batch to a Plan, even groups absent from the dictionary.
            // FirstOrDefault on a dictionary yields a default pair whose Value is null when no key
            // matches, and GetPlans filters those plans out. Keys are matched with string Equals,
            // so case-sensitively.
            Log.Info(groupsToResolve.Count);
            var plans = new List<Plan>();
            var planIdsForGroups = GetPlanIdsForThisGroupIds(groupsToResolve.Select(a => a.Id).ToList());
            plans.AddRange(groupsToResolve.Select(grp => new Plan { DisplayName = grp.DisplayName, GroupId = grp.Id, PlanId = planIdsForGroups.FirstOrDefault(a => a.Key.Equals(grp.Id)).Value }));
            // The log lists the display names of groups that got no plan id, joined with
            // semicolons.
            var log_strings = string.Join(";", plans.Where(x => x.PlanId == null && x.DisplayName != null).Select(x => x.DisplayName).ToList());
            Log.Info("PLANS: " + log_strings);
            return plans;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PlanSharePointDetails GetSharePointDetailForPlan(string planId)
        {
            // Keeps one entry per plan id, holding the plan from GetAllPlans and the unified group
            // from GetUnifiedGroupForProject. A lookup for a plan that already has an entry sends
            // no request, and this class never removes entries, so a cached SharePoint detail is
            // reused for the rest of the process. Exceptions from GetUnifiedGroupForProject reach
            // the caller.
            Log.Info(planId);
            if (_planSharepointDetails == null)
            {
                _planSharepointDetails = new List<PlanSharePointDetails>();
                _planSharepointDetails.Add(new PlanSharePointDetails()
                {
                    PlanDetail = GetAllPlans()?.Where(a => a.PlanId == planId).FirstOrDefault(),
                    SharePointDetail = GetUnifiedGroupForProject(planId)
                });
            }
            else if (!_planSharepointDetails.Any(a => a.PlanDetail?.PlanId == planId))
            {
                _planSharepointDetails.Add(new PlanSharePointDetails()
                {
                    PlanDetail = GetAllPlans()?.Where(a => a.PlanId == planId).FirstOrDefault(),
                    SharePointDetail = GetUnifiedGroupForProject(planId)
                });
            }

            return _planSharepointDetails.Where(a => a.PlanDetail?.PlanId == planId).FirstOrDefault();
        }

        #endregion

        #region Task Details

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TaskDetails> GetTaskDetails(List<string> taskIds)
        {
            // Resolves ids through ResolveTaskDetails in batches of 5 and joins the results in
            // request order. Example: 12 ids give batches of 5, 5 and 2, three PUT requests; an
            // empty list sends nothing and returns an empty list.
            Log.Info(taskIds);
            var taskdetails = new List<TaskDetails>();
            var resolveTasks = new List<string>();
            
            foreach (var id in taskIds)
            {
                resolveTasks.Add(id);
 
                if (resolveTasks.Count >= 5)
                {
                    taskdetails.AddRange(ResolveTaskDetails(resolveTasks));
                    resolveTasks = new List<string>();
                }
            }
            
            if (resolveTasks.Count >= 1)
            {
                taskdetails.AddRange(ResolveTaskDetails(resolveTasks));
            }
            
            return taskdetails;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<TaskDetails> ResolveTaskDetails(List<string> taskIds)
        {
            // Sends one batch as a single-entry dictionary serialized with Json.NET in a PUT.
            // Being public, it can also be called directly without the batching in GetTaskDetails.
            Log.Info(taskIds);
            SetWebSettingIfNull();

            try
            {
                return Api.Put<List<TaskDetails>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, List<string>> { { "", taskIds } }), addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<List<TaskDetails>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, List<string>> { { "", taskIds } }), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskDetails SearchTask(string planId, string taskName)
        {
            // A null planId returns null without any request; otherwise the plan's tasks are
            // loaded and the TasksWrapper overload does the matching.
            if (planId == null)
            {
                return null;
            }

            // returns one complete task
            return SearchTask(GetTasks(planId), taskName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskDetails SearchTask(string planId, string taskName, out TaskWrapper taskWrapper)
        {
            // taskWrapper is set to null first so that every early return leaves it null. On
            // success it holds the matched wrapper and the result holds its details.
            taskWrapper = null;
            if (planId == null)
            {
                return null;
            }

            // returns one complete task
            var t = GetTasks(planId);
            if (t == null || t.CompletedItems == null)
            {
                return null;
            }

            // Only completed items are searched, titles are compared ignoring case, and the first
            // match wins.
            taskWrapper = t.CompletedItems.FirstOrDefault(x => x.title.Equals(taskName, StringComparison.OrdinalIgnoreCase));
            if (taskWrapper == null)
            {
                return null;
            }

            return GetTaskDetails(new List<string> { taskWrapper.id }).FirstOrDefault();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskDetails SearchTask(TasksWrapper tasksWrapper, string taskName)
        {
            // returns one complete task
            if (tasksWrapper == null || tasksWrapper.CompletedItems == null)
            {
                return null;
            }

            var completedTask = tasksWrapper.CompletedItems.FirstOrDefault(x => x.title.Equals(taskName, StringComparison.OrdinalIgnoreCase));
            if (completedTask == null)
            {
                return null;
            }

            return GetTaskDetails(new List<string> { completedTask.id }).FirstOrDefault();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCustomColumns(string description, List<string> columns)
        {
            // Parses description as a flat JSON object and appends each top-level key not yet in
            // columns, in the order it appears, so columns collects keys across calls. Example:
            // columns [A] and description {"A":1,"B":2} leave [A, B]. Text that fails to parse is
            // logged and leaves columns unchanged, because parsing finishes before any key is
            // added.
            try
            {
                var result = JsonConvert.DeserializeObject<Dictionary<string, object>>(description);

                foreach (var item in result)
                {
                    if (columns.Contains(item.Key))
                    {
                        continue;
                    }

                    columns.Add(item.Key);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Loads all open and completed tasks of the plan and returns the first whose id equals
        /// taskId with ordinal, case-sensitive comparison, or null when none matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskWrapper GetTaskWrapper(string planId, string taskId)
        {
            return GetAllTasks(planId).FirstOrDefault(x => x.id.Equals(taskId));
        }

        /// <summary>
        /// The task is read for logging before sign-in, so a null task throws
        /// NullReferenceException before any request. The body is the task wrapped in a one-entry
        /// dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddTaskResult AddTask(TaskWrapper task)
        {
            Log.Info(task.title);
            SetWebSettingIfNull();
            try
            {
                return Api.Post<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(new Dictionary<string, TaskWrapper> { { "", task } }), addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(new Dictionary<string, TaskWrapper> { { "", task } }), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The original and updated details and the task go together in one PUT body.
        /// updatedTaskDetails is read for logging first, so it must not be null; WebSetting.Name
        /// follows the body in the argument list of Api.Put.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddTaskResult UpdateTaskDetails(TaskDetails originalTaskDetails, TaskDetails updatedTaskDetails, TaskWrapper2 task)
        {
            Log.Info(updatedTaskDetails.Id);
            SetWebSettingIfNull();
            try
            {
                return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTaskDetails }, { "", updatedTaskDetails }, { "", task } }), WebSetting.Name, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTaskDetails }, { "", updatedTaskDetails }, { "", task } }), WebSetting.Name, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same pattern with the original details and one attachment. updatedAttachment is read for
        /// logging before sign-in, so null throws before any request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddTaskResult UpdateTaskDetailsAttachment(TaskDetails originalTaskDetails, Attachment updatedAttachment)
        {
            Log.Info(updatedAttachment.Url);
            SetWebSettingIfNull();
            try
            {
                return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTaskDetails }, { "", updatedAttachment } }), WebSetting.Name, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTaskDetails }, { "", updatedAttachment } }), WebSetting.Name, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// oldAttachmentUrl defaults to null, and Json.NET then writes that dictionary entry as a
        /// JSON null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddTaskResult UpdateEditedTaskDetailsAttachments(TaskDetails currentDetailsItem, Attachment updatedAttachment, string oldAttachmentUrl = null)
        {
            Log.Info(updatedAttachment.Url);
            SetWebSettingIfNull();
            try
            {
                return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", currentDetailsItem }, { "", oldAttachmentUrl }, { "", updatedAttachment } }), WebSetting.Name, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", currentDetailsItem }, { "", oldAttachmentUrl }, { "", updatedAttachment } }), WebSetting.Name, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike most service calls, this one neither ensures a sign-in nor resets on 401/403, so
        /// WebSetting must already be set or a NullReferenceException follows. Only the bare file
        /// name from FileInfo is sent as the name, with the task and group ids in the URL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddAttachmentResult UploadTaskAttachment(string filePath, string taskId, string groupId)
        {
            Log.Info(filePath);
            var fileName = new FileInfo(filePath).Name;
            return Api.Upload<AddAttachmentResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + taskId + "" + groupId + "", fileName, filePath, WebSetting.Name);
        }

        /// <summary>
        /// Removal is sent as a PUT whose body holds the original details, the attachment URL and
        /// an entry with a null value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddTaskResult DeleteTaskDetailsAttachment(TaskDetails originalTaskDetails, string attachmentUrl)
        {
            Log.Info(attachmentUrl);
            SetWebSettingIfNull();
            try
            {
                return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTaskDetails }, { "", attachmentUrl }, { "", null } }), WebSetting.Name, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTaskDetails }, { "", attachmentUrl } }), WebSetting.Name, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Both wrappers go together in one PUT body. updatedTask is read for logging first, so it
        /// must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AddTaskResult UpdateTask(TaskWrapper originalTask, TaskWrapper updatedTask)
        {
            Log.Info(updatedTask.id);
            SetWebSettingIfNull();
            try
            {
                return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTask }, { "", updatedTask } }), WebSetting.Name, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<AddTaskResult>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalTask }, { "", updatedTask } }), WebSetting.Name, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses Api.Delete with the whole task serialized as the body and returns the service's
        /// string dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, string> DeleteTask(TaskWrapper task)
        {
            Log.Info(task.id);
            SetWebSettingIfNull();
            try
            {
                return Api.Delete<Dictionary<string, string>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(task), addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Delete<Dictionary<string, string>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(task), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// All ids go in one POST body with no batching, unlike GetTaskDetails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<UserDetails> GetUserDetails(List<string> userIds)
        {
            Log.Info(userIds);
            SetWebSettingIfNull();
            try
            {
                return Api.Post<List<UserDetails>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(new Dictionary<string, List<string>> { { "", userIds } }), addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<List<UserDetails>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(new Dictionary<string, List<string>> { { "", userIds } }), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Pages through the plan's users with GetUsers. As with the group queries, a failure
        /// during paging discards what was read, and after a reset the paging starts over.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<UserDetails> GetProjectUsers(string planId)
        {
            Log.Info(planId);
            var projectUsers = new List<UserDetails>();

            SetWebSettingIfNull();
            try
            {
                projectUsers = GetUsers(WebSetting.UrlPrefix + "" + planId, "");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    projectUsers = GetUsers(WebSetting.UrlPrefix + "" + planId, "");
                }
                else
                {
                    throw;
                }
            }

            return projectUsers;
        }

        /// <summary>
        /// Same skip-token loop as GetGroups(string, string), over ProjectUsers pages. It has no
        /// sign-in check or retry of its own, and if the first page has no user list no further
        /// page is requested.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<UserDetails> GetUsers(string apiUrl, string args)
        {
            Log.Info(apiUrl);
            var users = new List<UserDetails>();
            var projectUsers = Api.Get<ProjectUsers>(WebSetting.CookieCollection, apiUrl + args, addPrefix: false);
            if (projectUsers.users != null)
            {
                users.AddRange(projectUsers.users);
                while (!string.IsNullOrEmpty(projectUsers.skipToken))
                {
                    projectUsers = Api.Get<ProjectUsers>(WebSetting.CookieCollection, apiUrl + "" + projectUsers.skipToken, addPrefix: false);
                    if (projectUsers.users != null)
                    {
                        users.AddRange(projectUsers.users);
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// One POST whose body is built by joining fixed text around the keyword; the result is the
        /// list of matching users the service returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<UserDetails> GetTenantUsersByKeyword(string keyword)
        {
            Log.Info(keyword);
            SetWebSettingIfNull();
            try
            {
                return Api.Post<List<UserDetails>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + keyword + "", addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<List<UserDetails>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + keyword + "", addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// One GET keyed by planId, reset and sent again once on a 401/403 failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProjectDetails GetProjectDetails(string planId)
        {
            Log.Info(planId);
            SetWebSettingIfNull();
            try
            {
                return Api.Get<ProjectDetails>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + planId, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Get<ProjectDetails>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + planId, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region Comments

        /// <summary>
        /// The comment is serialized with Json.NET, and the response is returned as the plain
        /// object that Api.Post&lt;object&gt; produces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object PostComment(Comment comment)
        {
            Log.Info("");
            SetWebSettingIfNull();

            try
            {
                return Api.Post<object>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(comment), addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<object>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(comment), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The get comments.
        /// </summary>
        /// <param name="taskId">
        /// The task id.
        /// </param>
        /// <param name="conversationThreadId">
        /// The conversion Thread id.
        /// </param>
        /// <param name="planId">
        /// The plan id.
        /// </param>
        /// <returns>
        /// The list of posts.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Post> GetPosts(string taskId, string conversationThreadId, string planId)
        {
            // The query joins task id, conversation thread id and plan id in that order. None is
            // checked, and C# concatenation treats a null string as empty, so a null id adds
            // nothing to the URL.
            Log.Info(conversationThreadId);
            SetWebSettingIfNull();

            try
            {
                return Api.Get<IEnumerable<Post>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + taskId + "" + conversationThreadId + "" + planId, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Get<IEnumerable<Post>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + taskId + "" + conversationThreadId + "" + planId, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region UserDetails

        /// <summary>
        /// The get current user details.
        /// </summary>
        /// <returns>
        /// The <see cref="CurrentUserDetails"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CurrentUserDetails GetCurrentUserDetails()
        {
            // One GET with no arguments, reset and sent again once on a 401/403 failure.
            Log.Info("");
            SetWebSettingIfNull();
            try
            {
                return Api.Get<CurrentUserDetails>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Get<CurrentUserDetails>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region Test Connection

        /// <summary>
        /// The test planner connection.
        /// </summary>
        /// <returns>
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TestPlannerConnection(string testUrl = null)
        {
            // Returns true only if a probe finishes without throwing. WebSetting is used directly,
            // so a call with no setting ends in a caught NullReferenceException and returns false.
            var retval = false;
            try
            {
                // Only GetUnifiedGroupForProject passes a testUrl, and the UnifiedGroup probe is
                // used only when that URL contains groups.
                if (!string.IsNullOrEmpty(testUrl) && testUrl.Contains("groups"))
                {
                    Api.Get<UnifiedGroup>(WebSetting.CookieCollection, testUrl, addPrefix: false);
                    retval = true;
                }
                else
                {
                    // The $select option limits the fields returned, while GetGroups still follows
                    // every skip token of the user's groups.
                    GetGroups( WebSetting.UrlPrefix + "/v1/me/groups/", "?$select=id,resourceProvisioningOptions,renewedDateTime");
                    retval = true;
                }
                Log.Error("No connection problem detected");
            }
            catch (Exception e)
            {
                Log.Error("No connection problem detected");
                Log.Error(e);
            }

            return retval;
        }

        #endregion

        #region GroupDocuments

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Attachment> GetGroupDocuments(string groupId, string planId, string folderId = null)
        {
            // The plan's unified group is looked up first; if it is null or has no SharePoint site
            // URL, the method returns null rather than an empty list. A null folderId adds nothing
            // to the URL.
            Log.Info(groupId);
            SetWebSettingIfNull();
            var _unfiedgroup = GetUnifiedGroupForProject(planId);
            if (_unfiedgroup == null || string.IsNullOrEmpty(_unfiedgroup.SharepointSiteWorkLoadUrl))
            {
                return null;
            }

            Log.Info(_unfiedgroup.SharepointSiteWorkLoadUrl);
            try
            {
                return Api.Get<List<Attachment>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + groupId + "" + folderId + "" + _unfiedgroup.SharepointSiteWorkLoadUrl, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Get<List<Attachment>>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + groupId + "" + folderId + "" + _unfiedgroup.SharepointSiteWorkLoadUrl, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region Project

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UnifiedGroup GetUnifiedGroupForProject(string planId)
        {
            // Unlike the other methods, this one passes its own request URL to ResetWebSetting as
            // testUrl, so the renewed setting is judged by whether this very request would succeed
            // instead of by the default group query.
            Log.Info(planId);

            SetWebSettingIfNull();
            try
            {
                return Api.Get<UnifiedGroup>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + planId, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting(false, WebSetting.UrlPrefix + "" + planId);
                    return Api.Get<UnifiedGroup>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "" + planId, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The add new group/team.
        /// </summary>
        /// <param name="groupInfo">
        /// The group info.
        /// </param>
        /// <returns>
        /// The Groups.value.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Group2 AddGroup(GroupInfo groupInfo)
        {
            // groupInfo is read for logging before sign-in, so it must not be null. It is
            // serialized with Json.NET as the POST body, and the created Group2 is returned.
            Log.Info(groupInfo.displayName);
            SetWebSettingIfNull();
            try
            {
                return Api.Post<Group2>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(groupInfo), addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<Group2>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, JsonConvert.SerializeObject(groupInfo), addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The add plan for group.
        /// </summary>
        /// <param name="groupId">
        /// The group id.
        /// </param>
        /// <returns>
        /// The PlanWrapper <see cref="PlanWrapper"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PlanWrapper AddPlanForGroup(string groupId)
        {
            // The body is built by joining fixed text around the group id, and the service's
            // PlanWrapper is returned.
            Log.Info(groupId);
            SetWebSettingIfNull();
            try
            {
                return Api.Post<PlanWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + groupId + "", addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<PlanWrapper>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + groupId + "", addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddUserToPlan(string groupId, string planId, UserDetails userInfo)
        {
            // The body joins plan id, group id, user Id and ExternalId in that order; userInfo is
            // read for logging first, so it must not be null. The bool comes from the parsed
            // response.
            Log.Info(userInfo.DisplayName);
            SetWebSettingIfNull();
            try
            {
                return Api.Post<bool>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + planId + "" + groupId + "" + userInfo.Id + "" + userInfo.ExternalId + "", addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<bool>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + planId + "" + groupId + "" + userInfo.Id + "" + userInfo.ExternalId + "", addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoveUserFromPlan(string groupId, string planId, UserDetails userInfo)
        {
            // Same body layout and call pattern as AddUserToPlan.
            Log.Info(userInfo.DisplayName);

            SetWebSettingIfNull();
            try
            {
                return Api.Post<bool>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + planId + "" + groupId + "" + userInfo.Id + "" + userInfo.ExternalId + "", addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Post<bool>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, "" + planId + "" + groupId + "" + userInfo.Id + "" + userInfo.ExternalId + "", addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Group2 UpdateGroupChange(string json_groupchanges)
        {
            // The JSON text is sent as the PATCH body unchanged and is also written whole to the
            // info log.
            Log.Info(json_groupchanges);

            SetWebSettingIfNull();
            try
            {
                return Api.Patch<Group2>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, json_groupchanges, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Patch<Group2>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", WebSetting.Name, json_groupchanges, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProjectDetails UpdateProjectDetails(ProjectDetails originalProjectDetails, ProjectDetails updatedProjectDetails)
        {
            // Both project detail objects go together in one PUT body, and the ProjectDetails the
            // service returns is passed back.
            Log.Info("");

            SetWebSettingIfNull();
            try
            {
                return Api.Put<ProjectDetails>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalProjectDetails }, { "", updatedProjectDetails } }), WebSetting.Name, addPrefix: false);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    ResetWebSetting();
                    return Api.Put<ProjectDetails>(WebSetting.CookieCollection, WebSetting.UrlPrefix + "", JsonConvert.SerializeObject(new Dictionary<string, object> { { "", originalProjectDetails }, { "", updatedProjectDetails } }), WebSetting.Name, addPrefix: false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uploads the given text as a file to the group Documents of the plan
        /// </summary>
        /// <param name="planId">Guid of the plan</param>
        /// <param name="input">The content of the file</param>
        /// <param name="fileName">The name of the file</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UploadSettingFile(string planId, string input, string fileName)
        {
            Log.Info(planId);

            // SharePoint details come from the per-plan cache, which on a miss looks up the plan
            // and its unified group.
            PlanSharePointDetails _details = GetSharePointDetailForPlan(planId);

            // Two preconditions: the group has a SharePoint site URL, and it has a workload named
            // OTHER, matched ignoring case, with a non-empty URL. If either is not met, an
            // exception naming the plan is thrown before any request.
            if (_details == null || _details.SharePointDetail == null || string.IsNullOrEmpty(_details.SharePointDetail.SharepointSiteWorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The link to specific SharePoint site not found of {0}", _details.PlanDetail.DisplayName));
            }

            if (_details.SharePointDetail.OtherWorkLoads == null || !_details.SharePointDetail.OtherWorkLoads.Any(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)) || string.IsNullOrEmpty(_details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The specific SharePoint folder does not exists of {0}", _details.PlanDetail.DisplayName));
            }

            try
            {
                var SearchString = "/Shared%20Documents";
                var otherWorkLoadURL = _details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl;
                // The folder path starts where /Shared%20Documents first occurs in the OTHER
                // workload URL. If that text is absent, IndexOf gives -1 and Substring throws
                // ArgumentOutOfRangeException, which the catch below logs without rethrowing.
                var startingIndex = otherWorkLoadURL.IndexOf(SearchString);
                // TrimStart removes every leading character that occurs anywhere in the search
                // string, not the string as a prefix. Example: /Shared%20Documents/Plans loses all
                // characters up to the P and leaves Plans.
                var workLoadRootUri = otherWorkLoadURL.Substring(startingIndex).TrimStart(SearchString.ToArray()); 

                // Get the request digest
                HttpWebRequest digestCallRequest = (HttpWebRequest)WebRequest.Create(_details.SharePointDetail.SharepointSiteWorkLoadUrl + "/_api/contextinfo");
                // The first request goes to SharePoint's contextinfo endpoint to obtain the form
                // digest, which the write request must carry in its X-RequestDigest header.
                digestCallRequest.ContentType = "application/json; charset=utf-8";
                digestCallRequest.ContentLength = 0;
                digestCallRequest.Accept = "application/json; charset=utf-8";
                digestCallRequest.Method = "POST";
                digestCallRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/21.0.1180.75 Safari/537.1FedAuth";
                // Both requests use the SharePoint cookie collection, not the Planner cookies;
                // LoadForSharepoint stores a setting only when that collection is present.
                CookieCollection cookieCollection = WebSetting.SharePointCookieCollection;
                digestCallRequest.CookieContainer = new CookieContainer();
                digestCallRequest.CookieContainer.Add(cookieCollection);
                var webResponse = (HttpWebResponse)digestCallRequest.GetResponse();
                var digestValue = "";
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    var results = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                    // The digest is read through dynamic access to
                    // d.GetContextWebInformation.FormDigestValue, so a response of another shape
                    // fails here at run time and ends in the catch below.
                    digestValue = ((dynamic)results).d.GetContextWebInformation.FormDigestValue;
                }

                // Using Set Request
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_details.SharePointDetail.SharepointSiteWorkLoadUrl + "" + workLoadRootUri + "" + fileName + "");
                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json; charset=utf-8";
                request.Headers.Add("X-RequestDigest", digestValue);
                request.Method = "POST";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/21.0.1180.75 Safari/537.1FedAuth";
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookieCollection);

                // Encoding.UTF8 matches the declared charset, so non-ASCII input arrives intact.
                // For example, "é" is sent as its two UTF-8 bytes.
                var data = Encoding.UTF8.GetBytes(input);
                request.ContentLength = data.Length;
                request.GetRequestStream().Write(data, 0, data.Length);
                request.GetRequestStream().Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // By default GetResponse throws a WebException for a 401 status, whose message
                // contains (401) Unauthorized, so that case usually reaches the catch through the
                // message test rather than through this check.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedAccessException();
                }

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    // Any non-null JSON response counts as success, and only a log line depends on
                    // it.
                    dynamic results = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                    if (results != null)
                    {
                        Log.Info(fileName + " updated in project settings.");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Authorization failures are rethrown as the generic sign-in message, with no
                // reset or retry here. Every other error is logged and the method returns
                // normally.
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    throw new Exception("Connection to Microsoft Planner failed. Try signin out and restart PPM");
                }
            }
        }

        /// <summary>
        /// Gets a file string from the groups documents.
        /// </summary>
        /// <param name="planId">The plan ID.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>A string of all the json settings</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSettingFile(string planId, string fileName)
        {

            // Returns the file's text, or an empty string when the download fails for a reason
            // other than authorization; that failure is logged.
            var settingString = string.Empty;

            PlanSharePointDetails _details = GetSharePointDetailForPlan(planId);

            // Same preconditions, exceptions and folder-path derivation as UploadSettingFile.
            if (_details == null || _details.SharePointDetail == null || string.IsNullOrEmpty(_details.SharePointDetail.SharepointSiteWorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The link to specific SharePoint site not found of {0}", _details.PlanDetail.DisplayName));
            }

            if (_details.SharePointDetail.OtherWorkLoads == null || !_details.SharePointDetail.OtherWorkLoads.Any(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)) || string.IsNullOrEmpty(_details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The specific SharePoint folder does not exists of {0}", _details.PlanDetail.DisplayName));
            }

            try
            {
                var SearchString = "/Shared%20Documents";
                var otherWorkLoadURL = _details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl;
                var startingIndex = otherWorkLoadURL.IndexOf(SearchString);
                var workLoadRootUri = otherWorkLoadURL.Substring(startingIndex).TrimStart(SearchString.ToArray());
  
                // A plain GET on the file URL with the SharePoint cookies; no form digest is
                // requested for reading.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_details.SharePointDetail.SharepointSiteWorkLoadUrl + "" + workLoadRootUri + "/" + fileName + "");
                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json; charset=utf-8";
                request.Method = "GET";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/21.0.1180.75 Safari/537.1FedAuth";
                
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(WebSetting.SharePointCookieCollection);

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedAccessException();
                }
                
                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    // StreamReader's default encoding is UTF-8 and it detects a byte order mark,
                    // so the text is decoded the way UploadSettingFile encoded it.
                    settingString = streamReader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    throw new Exception("Connection to Microsoft Planner failed. Try signin out and restart PPM");
                }
            }
            return settingString;
        }

        /// <summary>
        /// Downloads a file from the groups documents into a local folder.
        /// </summary>
        /// <param name="planId">The plan ID.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>The local path of the downloaded file</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAttachedFile(string planId, string fileName)
        {
            // Returns the local path of the saved copy, or an empty string when the download or
            // the save fails for a reason other than authorization.
            var fileFullPath = string.Empty;

            PlanSharePointDetails _details = GetSharePointDetailForPlan(planId);

            // Same preconditions, exceptions and folder-path derivation as UploadSettingFile.
            if (_details == null || _details.SharePointDetail == null || string.IsNullOrEmpty(_details.SharePointDetail.SharepointSiteWorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The link to specific SharePoint site not found of {0}", _details.PlanDetail.DisplayName));
            }

            if (_details.SharePointDetail.OtherWorkLoads == null || !_details.SharePointDetail.OtherWorkLoads.Any(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)) || string.IsNullOrEmpty(_details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The specific SharePoint folder does not exists of {0}", _details.PlanDetail.DisplayName));
            }

            try
            {
                var SearchString = "/Shared%20Documents";
                var otherWorkLoadURL = _details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl;
                var startingIndex = otherWorkLoadURL.IndexOf(SearchString);
                var workLoadRootUri = otherWorkLoadURL.Substring(startingIndex).TrimStart(SearchString.ToArray());

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_details.SharePointDetail.SharepointSiteWorkLoadUrl + "" + workLoadRootUri + "/" + fileName + "");

                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json; charset=utf-8";
                request.Method = "GET";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/21.0.1180.75 Safari/537.1FedAuth";

                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(WebSetting.SharePointCookieCollection);

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedAccessException();
                }
                
                try
                {
                    // Files go to a PlannerTemp folder beside the executing assembly. A failure to
                    // create the folder is ignored here and shows up when the file stream is
                    // opened, in the catch below.
                    var targetPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "PlannerTemp");
                    try
                    {
                        if (!Directory.Exists(targetPath))
                        {
                            Directory.CreateDirectory(targetPath);
                        }
                    }catch { }

                    // baseFolder ends in exactly one separator, so the prefix test cannot match a
                    // sibling folder whose name merely starts with PlannerTemp. Example: the name
                    // ..\x.txt resolves to the assembly folder itself, fails the test and throws
                    // ArgumentException, which the inner catch logs, leaving an empty result.
                    var baseFolder = Path.GetFullPath(targetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    targetPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
                    if (!targetPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("The file name must refer to a file inside the download folder.", "fileName");
                    }

                    var responseStream = response.GetResponseStream();
                    // FileMode.Create replaces any existing file of the same name.
                    using(var fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                    {
                        responseStream.CopyTo(fileStream);
                    }

                    // The path is recorded only after the copy completed, so a failed copy leaves
                    // the empty result.
                    fileFullPath = targetPath;
                }
                catch (Exception _e)
                {
                    Log.Error(_e);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    throw new Exception("Connection to Microsoft Planner failed. Try signin out and restart PPM");
                }
            }
            return fileFullPath;
        }

        /// <summary>
        /// Uploads a file from filPath to the Planner Attachment Folder
        /// </summary>
        /// <param name="planId">Guid of the plan</param>
        /// <param name="filpath">The path to the file</param>
        /// <returns>The link to the uploaded file</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string UploadAttachmentFile(string planId, string filpath)
        {
            Log.Info(planId);

            // Returns the OTHER workload URL followed by a slash and the file name once the POST
            // response has been read, or an empty string on any failure other than authorization.
            var filelink = string.Empty;
            var fileName = Path.GetFileName(filpath);

            PlanSharePointDetails _details = GetSharePointDetailForPlan(planId);

            // Same preconditions, exceptions and folder-path derivation as UploadSettingFile; only
            // the bare file name from filpath is used in the URL.
            if (_details == null || _details.SharePointDetail == null || string.IsNullOrEmpty(_details.SharePointDetail.SharepointSiteWorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The link to specific SharePoint site not found of {0}", _details.PlanDetail.DisplayName));
            }

            if (_details.SharePointDetail.OtherWorkLoads == null || !_details.SharePointDetail.OtherWorkLoads.Any(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)) || string.IsNullOrEmpty(_details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl))
            {
                Log.Error(_details);
                throw new Exception(string.Format("The specific SharePoint folder does not exists of {0}", _details.PlanDetail.DisplayName));
            }

            try
            {
                var SearchString = "/Shared%20Documents";
                var otherWorkLoadURL = _details.SharePointDetail.OtherWorkLoads.Where(a => a.WorkLoadName.Equals("OTHER", System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault().WorkLoadUrl;
                var startingIndex = otherWorkLoadURL.IndexOf(SearchString);
                var workLoadRootUri = otherWorkLoadURL.Substring(startingIndex).TrimStart(SearchString.ToArray());

                // Get the request digest
                HttpWebRequest digestCallRequest = (HttpWebRequest)WebRequest.Create(_details.SharePointDetail.SharepointSiteWorkLoadUrl + "/_api/contextinfo");
                digestCallRequest.ContentType = "application/json; charset=utf-8";
                digestCallRequest.ContentLength = 0;
                digestCallRequest.Accept = "application/json; charset=utf-8";
                digestCallRequest.Method = "POST";
                digestCallRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/21.0.1180.75 Safari/537.1FedAuth";
                CookieCollection cookieCollection = WebSetting.SharePointCookieCollection;
                digestCallRequest.CookieContainer = new CookieContainer();
                digestCallRequest.CookieContainer.Add(cookieCollection);
                var webResponse = (HttpWebResponse)digestCallRequest.GetResponse();
                var digestValue = "";
                using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    var results = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                    digestValue = ((dynamic)results).d.GetContextWebInformation.FormDigestValue;
                }

                // Using Add Request
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_details.SharePointDetail.SharepointSiteWorkLoadUrl + "" + workLoadRootUri + "" + fileName + "");
                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json; charset=utf-8";
                request.Headers.Add("X-RequestDigest", digestValue);
                request.Method = "POST";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/21.0.1180.75 Safari/537.1FedAuth";
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookieCollection);

                // The whole file is read into memory and sent as one request body. A file that
                // cannot be read throws here and is logged by the catch below.
                var data = File.ReadAllBytes(filpath);
                request.ContentLength = data.Length;
                request.GetRequestStream().Write(data, 0, data.Length);
                request.GetRequestStream().Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new UnauthorizedAccessException();
                }

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    dynamic results = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                    if (results != null)
                    {
                        Log.Info(fileName + " updated in project settings.");
                    }
                    // The link is built from the OTHER workload URL and the file name, not read
                    // from the response.
                    filelink = otherWorkLoadURL + "/" + fileName;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                if (e.Message.Contains("403") || e.Message.Contains("(401) Unauthorized") || e.GetType() == typeof(UnauthorizedAccessException))
                {
                    throw new Exception("Connection to Microsoft Planner failed. Try signin out and restart PPM");
                }
            }

            return filelink;

        }


        #endregion

        #region SharePoint Login

        /// <summary>
        /// The load web settings for sharepoint.
        /// </summary>
        /// <param name="selectedPlan">The selected plan.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadWebSettingsForSharepoint(Plan selectedPlan)
        {
            // selectedPlan must not be null, since its PlanId is read first. The plan's SharePoint
            // details come from the per-plan cache.
            PlanSharePointDetails _details = GetSharePointDetailForPlan(selectedPlan.PlanId);

            if (_details == null || _details.SharePointDetail == null || string.IsNullOrEmpty(_details.SharePointDetail.SharepointSiteWorkLoadUrl))
            {
                Log.Info(_details);
                throw new Exception(string.Format("The link to specific SharePoint site not found of {0}", _details.PlanDetail.DisplayName));
            }

            string _tenantURL = _details.SharePointDetail.SharepointSiteWorkLoadUrl;
            // The site URL is the workload URL cut at the first /portal. Example: a URL ending in
            // /sites/team/portal/home is cut to end in /sites/team. If /portal does not occur,
            // IndexOf gives -1 and Remove throws ArgumentOutOfRangeException to the caller.
            string spSiteURL = _tenantURL.Remove(_tenantURL.IndexOf("/portal"));
            SignInSharepoint(spSiteURL);
        }

        /// <summary>
        /// The signinsharepoint.
        /// </summary>
        /// <param name="siteURL">
        /// The website url.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SignInSharepoint(object siteURL)
        {
            // The parameter is typed object because ParameterizedThreadStart hands one object to
            // LoadForSharepoint. The join has no timeout, and errors starting or joining the
            // thread are only logged.
            try
            {
                // Webbrowser do need STA
                var t = new System.Threading.Thread(LoadForSharepoint);
                t.SetApartmentState(System.Threading.ApartmentState.STA);
                t.Start(siteURL);
                t.Join();
            }
            catch (Exception e)
            {
                Log.Error("");
                Log.Error(e);
            }
        }

        /// <summary>
        /// Load for sharepoint.
        /// </summary>
        /// <param name="siteURL">
        /// The website URL.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadForSharepoint(object siteURL)
        {
            try
            {
                // Up to three Signin dialogs for the site. A result counts only if it carries a
                // SharePoint cookie collection, and the first such result replaces the whole
                // shared WebSetting, Planner cookies and URL prefix included. If all three fail,
                // the existing setting is kept.
                Log.Info("(Try 1/3)");
                var line = new Signin(siteURL.ToString(), true);
                line.ShowDialog();
                if (line.WebSetting != null && line.WebSetting.SharePointCookieCollection != null)
                {
                    WebSetting = line.WebSetting;
                }
                else
                {
                    Log.Info("(Try 2/3)");
                    var y = new Signin(siteURL.ToString(), true);
                    y.ShowDialog();
                    if (y.WebSetting != null && y.WebSetting.SharePointCookieCollection != null)
                    {
                        WebSetting = y.WebSetting;
                    }
                    else
                    {
                        Log.Info("(Try 3/3)");
                        var websetting = new Signin(siteURL.ToString(), true);
                        websetting.ShowDialog();
                        if (websetting.WebSetting == null || websetting.WebSetting.SharePointCookieCollection == null)
                        {
                        }
                        else
                        {
                            WebSetting = websetting.WebSetting;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the STA thread ends normally and
                // SignInSharepoint's join returns.
                Log.Error(e);
            }
        }

        #endregion
    }
}
