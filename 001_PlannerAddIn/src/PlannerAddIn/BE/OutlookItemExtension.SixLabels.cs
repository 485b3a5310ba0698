/*
 * Extension and comparison helpers that move task data between the add-in's TaskWrapper and the
 * Graph Planner task, plan-details and task-details types. The Set methods rebuild a collection
 * from an old and a new state: keys that are gone are written as null, and the current keys get
 * fresh values. Getters turn Graph assignments and the six category flags back into plain lists.
 * The IsDiffFromNew overloads feed those lists and the task's scalar fields through the private
 * IsEqual and IsUtcEqual comparers to decide whether a task changed. The only shared state is the
 * static logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Graph;
using System.Reflection;
using System.Security.Policy;

namespace PlannerAddIn.BE
{
    using log4net;

    using PlannerAddIn.Consent;

    internal static class OutlookItemExtension
    {
        #region Declarations, Initializors & Constructors

        /// <summary>
        /// Logger named after the declaring type. IsDiffFromNew, IsChecklistChanged and the
        /// string-to-list IsEqual overload write to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region TaskWrapper object Helpers

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static TaskWrapper CloneTaskWrapper(this TaskWrapper CurrentTw)
        {
            // Builds a new instance by assigning each listed member from the source one by one;
            // the source is not modified.
            return new TaskWrapper
            {
                appliedCategories = CurrentTw.appliedCategories,
                assignedBy = CurrentTw.assignedBy,
                assignedDateTime = CurrentTw.assignedDateTime,
                AssignedToUserIds = CurrentTw.AssignedToUserIds,
                assigneePriority = CurrentTw.assigneePriority,
                bucketId = CurrentTw.bucketId,
                completedDateTime = CurrentTw.completedDateTime,
                conversationThreadId = CurrentTw.conversationThreadId,
                createdBy = CurrentTw.createdBy,
                createdDateTime = CurrentTw.createdDateTime,
                CreatedInService = CurrentTw.CreatedInService,
                CurrentUserRights = CurrentTw.CurrentUserRights,
                dueDateTime = CurrentTw.dueDateTime,
                Etag = CurrentTw.Etag,
                hasDescription = CurrentTw.hasDescription,
                id = CurrentTw.id,
                LastReadTime = CurrentTw.LastReadTime,
                ModifiedByUserId = CurrentTw.ModifiedByUserId,
                OnTimeline = CurrentTw.OnTimeline,
                orderHint = CurrentTw.orderHint,
                Ordinal = CurrentTw.Ordinal,
                percentComplete = CurrentTw.percentComplete,
                planId = CurrentTw.planId,
                previewType = CurrentTw.previewType,                
                startDateTime = CurrentTw.startDateTime,
                SubOrdinal = CurrentTw.SubOrdinal,
                TemporaryId = CurrentTw.TemporaryId,
                title = CurrentTw.title,
                Version = CurrentTw.Version
            };
        }
        #endregion

        #region Microsoft.Graph.PlannerTask Helpers
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetAssignments(
            this PlannerTask2 currentTw,
            PlannerAssignments oldAssignments,
            List<string> userIds)
        {
            // Assignments is replaced with a new object rather than edited, so only the keys
            // written below end up in the result.
            currentTw.Assignments = new PlannerAssignments();
            if (oldAssignments != null)
            {
                // The keys are copied into a separate list first, so the loop never enumerates the
                // collection it is writing to.
                foreach (var oldAssigneeKey in new List<string>(oldAssignments.Select(x => x.Key).ToList()))
                {
                    // Uses List.Contains, so ids match with exact, case-sensitive string equality.
                    // A null userIds marks every old assignee for removal.
                    if (userIds == null || !userIds.Contains(oldAssigneeKey))
                    {
                        currentTw.Assignments[oldAssigneeKey] = null; // this means remove
                    }
                    else
                    {
                        // A kept assignee gets a new assignment carrying the fixed order hint
                        // string. The loop below then writes the same value again for that id.
                        currentTw.Assignments[oldAssigneeKey] = new PlannerAssignment { OrderHint = "8585185059869646494208_hMP07276~9130259994165141339" };
                    }
                }
            }

            if (userIds != null)
            {
                // now add the new one, this will override if the same, even if ordinal is duplicated
                foreach (var userId in userIds)
                {
                    // Every requested id gets the same fixed order hint, whether it is new or
                    // already assigned; a later duplicate id simply overwrites the earlier one.
                    currentTw.Assignments[userId] = new PlannerAssignment { OrderHint = "8585185059869646494208_hMP07276~9130259994165141339" };
                }
            }
        }


        /// <summary>
        /// Returns the assignment keys in enumeration order, or an empty list when Assignments is
        /// null or empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetAssignedToUserIds(this PlannerTask2 currentTw)
        {
            var result = new List<string>();
            if (currentTw.Assignments != null && currentTw.Assignments.Count > 0)
            {
                result = currentTw.Assignments.Select(x => x.Key).ToList();
            }
            return result;
        }


        /// <summary>
        /// Returns one assigner id per assignment, in enumeration order. Every assignment value
        /// must have AssignedBy.User set, or the projection throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetAssignedByUserIds(this PlannerTask2 currentTw)
        {
            var result = new List<string>();
            if (currentTw.Assignments != null && currentTw.Assignments.Count > 0)
            {
                result = currentTw.Assignments.Select(x => x.Value.AssignedBy.User.Id).ToList();
            }
            return result;
        }

        /// <summary>
        /// Picks the assignment with the latest AssignedDateTime; assignments without a date sort
        /// after dated ones. It returns that assignment's assigner id, or an empty string when
        /// there are no assignments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetAssignedBy(this PlannerTask2 currentTw)
        {
            var result = string.Empty;
            if (currentTw.Assignments != null && currentTw.Assignments.Count > 0)
            {
                result = currentTw.Assignments.OrderByDescending(x => x.Value.AssignedDateTime).FirstOrDefault().Value.AssignedBy.User.Id;
            }
            return result;
        }


        /// <summary>
        /// Replaces the flag set completely: each of Category1 to Category6 is set explicitly to
        /// true or false. For example, [2, 5] gives true for 2 and 5 and false for the other four.
        /// Numbers outside 1 to 6 are ignored. The list must not be null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateCategories(this PlannerTask2 currentTw, List<int> appliedCategories)
        {
            currentTw.AppliedCategories = new PlannerAppliedCategories();            
            if (appliedCategories.Contains(1))
            {
                currentTw.AppliedCategories.Category1 = true;                
            }
            else
            {
                currentTw.AppliedCategories.Category1 = false;
            }
            if (appliedCategories.Contains(2))
            {
                currentTw.AppliedCategories.Category2 = true;                
            }
            else
            {
                currentTw.AppliedCategories.Category2 = false;
            }
            if (appliedCategories.Contains(3))
            {
                currentTw.AppliedCategories.Category3 = true;                
            }
            else
            {
                currentTw.AppliedCategories.Category3 = false;
            }
            if (appliedCategories.Contains(4))
            {
                currentTw.AppliedCategories.Category4 = true;                
            }
            else
            {
                currentTw.AppliedCategories.Category4 = false;
            }
            if (appliedCategories.Contains(5))
            {
                currentTw.AppliedCategories.Category5 = true;                
            }
            else
            {
                currentTw.AppliedCategories.Category5 = false;
            }
            if (appliedCategories.Contains(6))
            {
                currentTw.AppliedCategories.Category6 = true;                
            }
            else
            {
                currentTw.AppliedCategories.Category6 = false;
            }
        }


        /// <summary>
        /// Inverse of UpdateCategories: a flag counts only when it has a value and that value is
        /// true, so null flags are treated as not applied. Numbers are added in ascending order, so
        /// flags 2 and 5 give [2, 5]. If AppliedCategories is null, the result is an empty list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<int> GetAppliedCategories(this PlannerTask2 tw)
        {
            var result = new List<int>();
            if (tw.AppliedCategories != null)
            {
                if (tw.AppliedCategories.Category1.HasValue && tw.AppliedCategories.Category1.Value)
                {
                    result.Add(1);
                }
                if (tw.AppliedCategories.Category2.HasValue && tw.AppliedCategories.Category2.Value)
                {
                    result.Add(2);
                }
                if (tw.AppliedCategories.Category3.HasValue && tw.AppliedCategories.Category3.Value)
                {
                    result.Add(3);
                }
                if (tw.AppliedCategories.Category4.HasValue && tw.AppliedCategories.Category4.Value)
                {
                    result.Add(4);
                }
                if (tw.AppliedCategories.Category5.HasValue && tw.AppliedCategories.Category5.Value)
                {
                    result.Add(5);
                }
                if (tw.AppliedCategories.Category6.HasValue && tw.AppliedCategories.Category6.Value)
                {
                    result.Add(6);
                }
            }
            return result;
        }

        #endregion

        #region Microsoft.Graph.PlannerPlanDetails Helpers

        /// <summary>
        /// Returns exactly six entries, in category order, when descriptions exist; entries can be
        /// null. Returns an empty list when there are no descriptions, so callers cannot rely on a
        /// fixed count.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetCategoryNames(this PlannerPlanDetails tw)
        {
            var result = new List<string>();
            if (tw.CategoryDescriptions != null)
            {
                result.Add(tw.CategoryDescriptions.Category1);
                result.Add(tw.CategoryDescriptions.Category2);
                result.Add(tw.CategoryDescriptions.Category3);
                result.Add(tw.CategoryDescriptions.Category4);
                result.Add(tw.CategoryDescriptions.Category5);
                result.Add(tw.CategoryDescriptions.Category6);
            }
            return result;
        }

        /// <summary>
        /// The list must contain at least six entries, or the indexer throws
        /// ArgumentOutOfRangeException. Entries after the sixth are ignored, and the previous
        /// descriptions object is replaced rather than merged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateCategoryNames(this PlannerPlanDetails currentTw, List<string> newCategoryNames)
        {
            currentTw.CategoryDescriptions = new PlannerCategoryDescriptions();
            currentTw.CategoryDescriptions.Category1 = newCategoryNames[0];
            currentTw.CategoryDescriptions.Category2 = newCategoryNames[1];
            currentTw.CategoryDescriptions.Category3 = newCategoryNames[2];
            currentTw.CategoryDescriptions.Category4 = newCategoryNames[3];
            currentTw.CategoryDescriptions.Category5 = newCategoryNames[4];
            currentTw.CategoryDescriptions.Category6 = newCategoryNames[5];
        }

        #endregion

        #region Microsoft.Graph.PlannerTaskDetails Helpers

        /// <summary>
        /// Rebuilds the checklist by inserting items in descending ordinal order of their OrderHint
        /// strings, then replaces the old collection. A null checklist is left as it is.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void OrderChecklistItems(this PlannerTaskDetails currentTw)
        {
            if (currentTw.Checklist != null)
            {
                var newChecklistItems = new PlannerChecklistItems();

                foreach (var item in currentTw.Checklist.OrderByDescending(x => x.Value.OrderHint, StringComparer.Ordinal))
                {
                    newChecklistItems[item.Key] = item.Value;                  
                }
                currentTw.Checklist = newChecklistItems;
            }
        }

        /// <summary>
        /// Merges into oldchecklistItems in place and makes it the task's checklist. Old keys
        /// missing from newCklist are set to null, then every new item is written over its key.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetChecklistItems(this PlannerTaskDetails currentTw, PlannerChecklistItems oldchecklistItems, PlannerChecklistItems newCklist)
        {
            if (oldchecklistItems != null)
            {
                // Snapshot of the old keys, so the loop can write null markers into the same
                // collection it is checking.
                var list = new List<string>(oldchecklistItems.Select(x => x.Key).ToList());
                foreach (var cklid in list)
                {
                    // Checklist ids are compared ignoring case here, unlike the exact match used
                    // for assignee ids.
                    if (newCklist == null || !newCklist.Any(x => x.Key.Equals(cklid, StringComparison.OrdinalIgnoreCase)))
                    {
                        oldchecklistItems[cklid] = null; // this means remove
                    }
                }
            }

            if (newCklist != null)
            {
                if (oldchecklistItems == null)
                {
                    // Used when there is no previous checklist: the new items then go into an
                    // empty collection, with nothing marked for removal.
                    oldchecklistItems = new PlannerChecklistItems();
                }
                // now add the new one, this will override if the same, even if ordinal is duplicated
                foreach (var item in newCklist)
                {
                    // Items are stored by reference under their own key, so a key that appears in
                    // both collections keeps the new item.
                    oldchecklistItems[item.Key] = item.Value;
                }
            }

            // Set now
            currentTw.Checklist = oldchecklistItems;
        }

        /// <summary>
        /// Rewrites every item's OrderHint in enumeration order. The first item gets the fixed hint
        /// string. Each later item gets " !~" followed by the previous hint and a fixed digit
        /// suffix, so item two is " !~" + H + suffix and item three wraps that value again. Each
        /// hint is therefore longer than the one before it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateChecklistOrderHint(this PlannerTaskDetails currentTw)
        {
            // Update OrderHint values
            if (currentTw.Checklist != null && currentTw.Checklist.Count() > 0)
            {
                var orderHint = "";
                foreach (var item in currentTw.Checklist)
                {
                    // This is true only on the first pass, since every later value is non-empty.
                    orderHint = string.IsNullOrEmpty(orderHint) ? "8585185059869646494208_hMP07276~9130259994165141339" : " !~" + orderHint + "9130259994165141339";
                    item.Value.OrderHint = orderHint;
                }
            }
        }



        /// <summary>
        /// The same merge for links, keyed by attachment address. An old key is kept when some
        /// attachment has that address in any letter case, and each attachment is rewritten with
        /// its Name as alias and the fixed preview priority.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetAttachements(this PlannerTaskDetails currentTdw, PlannerExternalReferences oldAttachments, List<TaskAttachment> attachments)
        {
            // Old reference keys are compared with each attachment's Address ignoring case. A null
            // attachments list marks every old reference for removal.
            if (oldAttachments != null)
            {
                // The keys are copied before the loop, because the loop writes into
                // oldAttachments.
                var list = new List<string>(oldAttachments.Select(x => x.Key).ToList());
                foreach (var attachment in list)
                {
                    if (attachments == null || !attachments.Any(a => a.Address.Equals(attachment, StringComparison.OrdinalIgnoreCase)))
                    {
                        oldAttachments[attachment] = null; // this means remove
                    }
                }
            }

            // add the new one, this will override if the same, even if ordinal is duplicated
            if (attachments != null)
            {
                if (oldAttachments == null)
                {
                    // Creates a collection when there were no previous references, so new
                    // attachments still have somewhere to go.
                    oldAttachments = new PlannerExternalReferences();
                }
                foreach (var attachment in attachments)
                {
                    // The address is the key, the attachment Name becomes the Alias, and every
                    // reference gets the same fixed PreviewPriority string. A later attachment
                    // with the same address overwrites an earlier one.
                    oldAttachments[attachment.Address] = new PlannerExternalReference() { Alias = attachment.Name, PreviewPriority = "8585185059869646494208_hMP07276~9130259994165141339" };
                }
            }
            // This runs even when both inputs are null, in which case References becomes null.
            currentTdw.References = oldAttachments;
        }


        /// <summary>
        /// Rebuilds References with each key passed through Common.ResolveODataQuerySplChars, and
        /// keeps each value under its converted key. If two keys convert to the same string, the
        /// one enumerated last wins.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ResolveODataQuerySplChars( this PlannerTaskDetails currentTdw)
        {
            var resolvedReference = new PlannerExternalReferences();

            if (currentTdw.References != null)
            {
                foreach (var key in new List<string>(currentTdw.References.Select(x => x.Key).ToList()))
                {
                    // Keys are snapshotted above so the original collection can still be read by
                    // its unconverted key on this line.
                    var resolvedKey = BE.Common.ResolveODataQuerySplChars(key);
                    resolvedReference[resolvedKey] = currentTdw.References[key];                    
                }
            }

            // Identical copy of AdditionalData with nulls explicitly cleaned for updates.
            if (currentTdw.References != null && currentTdw.References.AdditionalData != null)
            {
                // Collects the keys of AdditionalData entries whose value is null, so they can be
                // carried over as null entries in the rebuilt object.
                var nullKeys = new List<string>(currentTdw.References.AdditionalData
                    .Where(x => x.Value == null)
                    .Select(x => x.Key).ToList());

                foreach (var key in nullKeys)
                {
                    resolvedReference.AdditionalData[key] = null;
                }

            }

            // The original References object is replaced, so callers holding the old instance keep
            // the unconverted keys.
            currentTdw.References = resolvedReference;
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Runs all seven comparisons with no early exit and logs the outcome; one differing field
        /// is enough for true. Dates are compared by calendar day only, and percentComplete uses
        /// the tolerant int? comparer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsDiffFromNew(this TaskWrapper oldtw, TaskWrapper newtw)
        {
            // Stays false unless at least one of the checks below finds a difference.
            bool retVal = false;

            if (!IsEqual(oldtw.bucketId, newtw.bucketId))
                retVal = true;

            if (!IsEqual(oldtw.percentComplete, newtw.percentComplete))
                retVal = true;

            if (!IsUtcEqual(oldtw.startDateTime, newtw.startDateTime))
                retVal = true;

            if (!IsUtcEqual(oldtw.dueDateTime, newtw.dueDateTime))
                retVal = true;

            if (!IsEqual(oldtw.title, newtw.title))
                retVal = true;

            if (!IsEqual(oldtw.AssignedToUserIds, newtw.AssignedToUserIds))
                retVal = true;

            if (!IsEqual(oldtw.appliedCategories, newtw.appliedCategories))
                retVal = true;

            Log.Info(retVal);

            return retVal;
        }



        /// <summary>
        /// Same check as the TaskWrapper overload, applied to Graph tasks. Assignees and categories
        /// are first turned into lists by the getters, so both are compared as sets.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsDiffFromNew(this PlannerTask2 oldtw, PlannerTask2 newtw)
        {
            bool retVal = false;

            if (!IsEqual(oldtw.BucketId, newtw.BucketId))
                retVal = true;

            if (!IsEqual(oldtw.PercentComplete, newtw.PercentComplete))
                retVal = true;

            // DateTimeOffset values are converted to local DateTime first, so the day comparison
            // uses the local calendar date.
            if (!IsUtcEqual(oldtw.StartDateTime?.LocalDateTime, newtw.StartDateTime?.LocalDateTime))             
                retVal = true;

            if (!IsUtcEqual(oldtw.DueDateTime?.LocalDateTime, newtw.DueDateTime?.LocalDateTime) )
                retVal = true;

            if (!IsEqual(oldtw.Title, newtw.Title))
                retVal = true;

            if (!IsEqual(oldtw.GetAssignedToUserIds(), newtw.GetAssignedToUserIds()))
                retVal = true;

            if (!IsEqual(oldtw.GetAppliedCategories(), newtw.GetAppliedCategories()))
                retVal = true;

            Log.Info(retVal);

            return retVal;
        }

        #region Static

        /// <summary>
        /// Keeps Year, Month and Day and sets the time to 12:00 marked as UTC, without converting
        /// from the input's kind. For example, 23:30 local on some day becomes 12:00 UTC on that
        /// same day.
        /// </summary>
        internal static DateTime GetUtcDateWithOutTime(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 12, 00, 00, DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns false only for the one fixed date built here; every other value counts as valid.
        /// </summary>
        internal static bool IsValidOutlookDate(this DateTime date)
        {
            return date != new DateTime(4501, 1, 1);
        }

        /// <summary>
        /// Null and empty strings count as equal to each other. Otherwise the comparison is ordinal
        /// and case-sensitive, so "Task" and "task" differ.
        /// </summary>
        internal static bool IsEqual(string item1, string item2)
        {
            bool retVal = false;
            if (string.IsNullOrEmpty(item1) && string.IsNullOrEmpty(item2))
                retVal = true;
            else if (!string.IsNullOrEmpty(item1) && item1.Equals(item2))
                retVal = true;
            return retVal;
        }

        /// <summary>
        /// Compares as sets: order and duplicates are ignored, so [1, 2, 2] equals [2, 1]. Both
        /// lists must be non-null, because Except throws on null.
        /// </summary>
        internal static bool IsEqual(List<int> item1, List<int> item2)
        {
            bool retVal = true;

            if (item1.Except(item2).Any())
                retVal = false;
            if (item2.Except(item1).Any())
                retVal = false;

            return retVal;
        }

        /// <summary>
        /// Set comparison for strings, with the same rules as the int overload: order and
        /// duplicates are ignored, matching is case-sensitive, and both lists must be non-null.
        /// </summary>
        internal static bool IsEqual(List<string> item1, List<string> item2)
        {
            bool retVal = true;

            if (item1.Except(item2).Any())
                retVal = false;
            if (item2.Except(item1).Any())
                retVal = false;

            return retVal;
        }

        internal static bool IsEqual(string item1, List<int> item2)
        {
            bool retVal = true;
            try
            {
                if (!string.IsNullOrEmpty(item1) && item2 != null)
                {
                    // Takes the trailing digits of each comma-separated entry as a number and
                    // subtracts one, so "a1,b12" becomes [0, 11], which is then compared with item2
                    // as a set. An entry with no trailing digit throws. The exception is caught
                    // and logged, and the result stays true.
                    var list = item1.Split(',').Select(a => Convert.ToInt32(new string(a.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray())) - 1).ToList();
                    if (list.Except(item2).Any())
                        retVal = false;
                    else if (item2.Except(list).Any())
                        retVal = false;
                }
                else if (string.IsNullOrEmpty(item1) && item2 != null && item2.Count > 0)
                {
                    retVal = false;
                }
                else if (!string.IsNullOrEmpty(item1) && item2 == null)
                {
                    // Text is present but the list is null, so they differ.
                    retVal = false;
                }
                else if (!string.IsNullOrEmpty(item1) && item2.Count == 0)
                {
                    // Text is present but the list is empty. Reaching this branch means the list
                    // is not null.
                    retVal = false;
                }
            }
            catch (Exception ex)
            { Log.Error(ex); }
            return retVal;
        }

        

        /// <summary>
        /// Only the Date parts are compared, so 09:00 and 23:00 on the same day are equal. Two
        /// nulls are equal, and null against a value is not.
        /// </summary>
        private static bool IsUtcEqual(DateTime? old, DateTime? @new)
        {
            bool retVal = false;
            if (!old.HasValue && !@new.HasValue)
                retVal = true;
            else if (old.HasValue && @new.HasValue && @new.Value.Date.Equals(old.Value.Date))
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Two nulls are equal, and the fixed date against a null old value also counts as equal.
        /// Otherwise the date part of the old value must equal the whole new value, including its
        /// time.
        /// </summary>
        private static bool IsOutlookAndUtcEqual(DateTime? newOutlookTime, DateTime? oldUtcTime)
        {
            bool retVal = false;
            if (!newOutlookTime.HasValue && !oldUtcTime.HasValue)
                retVal = true;
            else if (newOutlookTime.Equals(new DateTime(4501, 1, 1)) && !oldUtcTime.HasValue)
                retVal = true;
            else if (newOutlookTime.HasValue && oldUtcTime.HasValue && oldUtcTime.Value.Date.Equals(newOutlookTime.Value))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Besides exact equality, old 0 matches new 1, any old value from 1 to 99 matches new 2,
        /// and old 100 matches new 3. For example, old 50 and new 2 are equal, but old 50 and new 1
        /// are not. A missing old value matches new 1, and a missing new value matches old 0.
        /// </summary>
        private static bool IsEqual(int? old, int? @new)
        {
            bool retVal = false;
            if (!old.HasValue && !@new.HasValue)
                retVal = true;
            else if (old.HasValue && @new.HasValue)
            {
                // MS Graph has weird issues with percentComplete
                // if we set 0, it may move subsequent requests to state 1, even in.progress status
                // if we set 1, it may move subsequent requests to state 2
                // if we set 100, it may move subsequent requests to state 3 even in.progress or complete status
                if (old.Value == 0 && @new.Value == 1)
                    retVal = true;
                else if (old.Value > 0 && old.Value < 100 && @new.Value == 2)
                    retVal = true;
                else if (old.Value == 100 && @new.Value == 3)
                    retVal = true;
                else if (old.Value.Equals(@new.Value))
                    retVal = true;
            }
            else if (!old.HasValue && @new.Value == 1)
                retVal = true;
            else if (!@new.HasValue && old.Value == 0)
                retVal = true;
            return retVal;
        }
        
        /// <summary>
        /// Null and empty dictionaries are treated alike. Otherwise the counts must match, and
        /// every old key must exist in the new dictionary with the same bool value.
        /// </summary>
        private static bool IsEqual(Dictionary<string, bool> old, Dictionary<string, bool> @new)
        {
            bool retVal = false;
            if ((old == null && @new == null) || (old == null && @new.Count == 0) || (@new == null && old.Count == 0))
                retVal = true;
            else if (old != null && @new != null)
            {
                if (old.Count == 0 && @new.Count == 0)
                    retVal = true;
                else if (old.Count == @new.Count)
                    retVal = old.Keys.All(item => @new.ContainsKey(item) && @new[item] == old[item]);
            }

            return retVal;
        }
        
        /// <summary>
        /// Splits the old comma-separated list, drops entries whose trimmed text starts with
        /// "Planner/" and the exact entry "PLANNER", then appends the new value after ", ". For
        /// example, "Red, Planner/A" with "Planner/B" gives "Red, Planner/B". If nothing from the
        /// old list survives, only the new value is returned.
        /// </summary>
        private static string MergeCategories(string oldCategory, string newCategoryFromPlanner)
        {
            // If the old category is empty there is no need for merge as it is a new category
            if (string.IsNullOrEmpty(oldCategory))
                return newCategoryFromPlanner;

            var retval = oldCategory.Split(',').ToList();

            // Remove already synced planner categories from Outlook categories
            retval.RemoveAll(x => x.Trim(new char[] { ' ' }).StartsWith("Planner/"));

            // Remove mandatory tag
            retval.Remove("PLANNER");

            if (retval.Count > 0)
            {
                if (string.IsNullOrEmpty(newCategoryFromPlanner))
                    return string.Join(", ", retval.ToArray());

                return string.Join(", ", retval.ToArray()) + ", " + newCategoryFromPlanner;
            }
            return newCategoryFromPlanner;
        }


        /// <summary>
        /// Converts each Graph checklist item into a TaskChecklist in enumeration order, treating a
        /// null IsChecked as false. It then compares the result with the new list position by
        /// position. Id is excluded from that comparison, so only Name, Status, OrderHint and any
        /// other properties must match. cklist must not be null.
        /// </summary>
        internal static bool IsChecklistChanged(PlannerChecklistItems cklist, List<TaskChecklist> newCklist)
        {
            bool retVal = false;

            var oldCklist = new List<TaskChecklist>();

            foreach (var item in cklist)
            {
                oldCklist.Add(new TaskChecklist() { Id = item.Key, Name = item.Value.Title, Status = (item.Value.IsChecked != null && item.Value.IsChecked.Value) ? true : false, OrderHint=item.Value.OrderHint });
            }

            if (!oldCklist.CompareList<TaskChecklist>(newCklist))
            {
                retVal = true;
            }
            Log.Info(retVal);
            return retVal;
        }

        /// <summary>
        /// Two nulls are equal; one null or a different length makes the lists unequal. Otherwise
        /// each element is paired with the element at its IndexOf position in list2. Every public
        /// property except Id is compared as trimmed ToString text, with null treated as an empty
        /// string.
        /// </summary>
        public static bool CompareList<T>(this List<T> list1, List<T> list2)
        {
            if ((list1 == null && list2 != null) || (list2 == null && list1 != null)) return false;
            if (list1 == null && list2 == null) return true;
            if (list1.Count != list2.Count) return false;

            bool result = true;

            foreach (var els in list1)
            {
                var el1 = els;
                // IndexOf finds the first equal element, so when list1 holds equal duplicates,
                // they are all compared with the same position in list2.
                var el2 = list2.ElementAt(list1.IndexOf(els));
                Type type = typeof(T);

                if ((el1 == null && el2 != null) || (el2 == null && el1 != null))
                { result = false; break; }

                foreach (PropertyInfo pi in type.GetProperties())
                {
                    if (pi.Name != "Id")
                    {
                        string obj1 = string.Empty;
                        string obj2 = string.Empty;
                        if (type.GetProperty(pi.Name).GetValue(el1, null) != null)
                        {
                            obj1 = type.GetProperty(pi.Name).GetValue(el1, null).ToString();
                        }
                        if (type.GetProperty(pi.Name).GetValue(el2, null) != null)
                        {
                            obj2 = type.GetProperty(pi.Name).GetValue(el2, null).ToString();
                        }
                        // This break only leaves the property loop. The outer loop keeps running,
                        // but result is never set back to true, so the outcome stays false.
                        if (obj1.Trim() != obj2.Trim())
                        { result = false; break; }
                    }
                }
            }
            return result;
        }

        #endregion

        #endregion
    }
}
