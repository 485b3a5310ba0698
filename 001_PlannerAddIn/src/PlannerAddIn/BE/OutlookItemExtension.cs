/*
 * Extension helpers that move task data between the add-in's own TaskWrapper and the Microsoft
 * Graph Planner objects (PlannerTask2, PlannerTaskDetails, plan details), and compare old and new
 * states to detect changes. Assignments, checklist items and external references are written as
 * change sets: entries missing from the new state are kept with a null value, and current entries
 * are written in with fresh values. Applied categories move between numbered flags (Category1 to
 * Category25) and a list of their numbers, and category names move between those slots and a
 * positional list. The comparison helpers are lenient on purpose: dates by calendar day, lists as
 * sets, percent complete against a three-value scale, and checklists property by property with
 * OrderHint skipped. The only shared state is the logger, which records each change-detection
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerAddIn.Consent;

namespace PlannerAddIn.BE {
    /// <summary>
    /// Extension methods for Outlook Task Item
    /// </summary>
    internal static class OutlookItemExtension {

        /// <summary>
        /// Logger named after the declaring type; IsDiffFromNew and IsChecklistChanged log their
        /// result here, and IsEqual(String, List&lt;Int32&gt;) logs the parse failures it catches.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Clone a Task Item with its assignees and other necessary properties
        /// </summary>
        /// <param name="CurrentTw"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TaskWrapper CloneTaskWrapper(this TaskWrapper CurrentTw) {
            // Each listed property is set on the copy by plain assignment from CurrentTw; a
            // TaskWrapper property left out of this initializer keeps the value the TaskWrapper
            // constructor gives it.
            TaskWrapper cpyTw = new TaskWrapper {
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
            // The copy is a new TaskWrapper instance, so later assignments to its properties do
            // not change CurrentTw.
            return cpyTw;
        }

        /// <summary>
        /// Modify new and old assignments to current Plan TASK Item 
        /// </summary>
        /// <param name="currentTw"></param>
        /// <param name="oldAssignments"></param>
        /// <param name="userIds"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAssignments(this PlannerTask2 currentTw, PlannerAssignments oldAssignments, List<String> userIds) {
            // The assignments are rebuilt from scratch, so nothing from an earlier call on this
            // task survives; only the keys of oldAssignments are used, never their values.
            currentTw.Assignments = new PlannerAssignments();
            if (oldAssignments != null) {
                // The keys are taken into a separate list before the loop, so the loop only reads
                // oldAssignments while writing into currentTw.Assignments.
                List<string> usrIds = new List<string>(oldAssignments.Select(x => x.Key).ToList());
                foreach (string userId in usrIds) {
                    // A previous assignee that is missing from userIds, or any previous assignee
                    // when userIds is null, is written with a null value so the change removes
                    // that user; for example, old {A, B} with userIds [B, C] gives A = null here.
                    if (userIds == null || !userIds.Contains(userId)) {
                        currentTw.Assignments[userId] = null;
                    } else {
                        // A previous assignee who is still in userIds gets a new assignment with
                        // the common order hint; the second loop below writes the same value again
                        // for that user.
                        currentTw.Assignments[userId] = new PlannerAssignment {OrderHint = CommonConstants.OrderHintFormat};
                    }
                }
            }
            //Add latest assignments
            if (userIds != null) {
                foreach (string userId in userIds) {
                    // Every requested user gets a fresh assignment, whether new or already
                    // assigned; continuing the example, B and C both end up with new assignments
                    // and A stays null.
                    currentTw.Assignments[userId] = new PlannerAssignment {OrderHint = CommonConstants.OrderHintFormat};
                }
            }
        }
        /// <summary>
        /// Get Assigned user Ids
        /// </summary>
        /// <param name="currentTw"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetAssignedToUserIds(this PlannerTask2 currentTw) {
            // Starts with an empty list so callers never receive null; a task with no assignments
            // yields an empty list.
            List<string> currentAssignments = new List<string>();
            if (currentTw.Assignments != null && currentTw.Assignments.Count > 0) {
                // Only the user ids (the keys) are taken; entries whose value is null still count,
                // and the order follows the enumeration of Assignments.
                currentAssignments = currentTw.Assignments.Select(x => x.Key).ToList();
            }
            return currentAssignments;
        }

    /// <summary>
    /// Get Assigned by user
    /// </summary>
    /// <param name="currentTw"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> GetAssignedByUserIds(this PlannerTask2 currentTw) {
            // Empty when there are no assignments, one entry per assignment otherwise, in the same
            // order as GetAssignedToUserIds.
            List<string> currentAssignments = new List<string>();
            if (currentTw.Assignments != null && currentTw.Assignments.Count > 0) {
                // Reads AssignedBy.User.Id from every assignment, so each assignment value must
                // carry an AssignedBy with a User.
                currentAssignments = currentTw.Assignments.Select(x => x.Value.AssignedBy.User.Id).ToList();
            }
            return currentAssignments;
        }
        /// <summary>
        /// Get Assigned by user
        /// </summary>
        /// <param name="currentTw"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAssignedBy(this PlannerTask2 currentTw) {
            // Stays empty when the task has no assignments.
            string currentAssignments = string.Empty;
            if (currentTw.Assignments != null && currentTw.Assignments.Count > 0) {
                // Picks the assignment with the latest AssignedDateTime; with the default comparer
                // a missing date sorts lowest, so it is only chosen when no assignment has a date.
                // For example, assignments dated day 3 and day 5 return the assigner of the day 5
                // one.
                currentAssignments = currentTw.Assignments.OrderByDescending(x => x.Value.AssignedDateTime).FirstOrDefault().Value.AssignedBy.User.Id; ;
            }
            return currentAssignments;
        }



        /// <summary>
        /// Modify Categories
        /// </summary>
        /// <param name="currentTw"></param>
        /// <param name="appliedCategories"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateCategories(this PlannerTask2 currentTw, List<Int32> appliedCategories) {

            // A new flags object replaces the old one, and each of the 25 flags below gets an
            // explicit true or false, so the result states every category rather than only the set
            // ones.
            currentTw.AppliedCategories = new PlannerAppliedCategories2();
            // Number n in appliedCategories maps to CategoryN; numbers outside 1 to 25 are ignored
            // and duplicates have no extra effect. For example, [2, 5] sets Category2 and
            // Category5 to true and the other 23 to false.
            if (appliedCategories.Contains(1)) {
                currentTw.AppliedCategories.Category1 = true;
            } else {
                currentTw.AppliedCategories.Category1 = false;
            }
            if (appliedCategories.Contains(2)) {
                currentTw.AppliedCategories.Category2 = true;
            } else {
                currentTw.AppliedCategories.Category2 = false;
            }
            if (appliedCategories.Contains(3)) {
                currentTw.AppliedCategories.Category3 = true;
            } else {
                currentTw.AppliedCategories.Category3 = false;
            }
            if (appliedCategories.Contains(4)) {
                currentTw.AppliedCategories.Category4 = true;
            } else {
                currentTw.AppliedCategories.Category4 = false;
            }
            if (appliedCategories.Contains(5)) {
                currentTw.AppliedCategories.Category5 = true;
            } else {
                currentTw.AppliedCategories.Category5 = false;
            }
            if (appliedCategories.Contains(6)) {
                currentTw.AppliedCategories.Category6 = true;
            } else {
                currentTw.AppliedCategories.Category6 = false;
            }
            if (appliedCategories.Contains(7)) {
                currentTw.AppliedCategories.Category7 = true;
            } else {
                currentTw.AppliedCategories.Category7 = false;
            }
            if (appliedCategories.Contains(8)) {
                currentTw.AppliedCategories.Category8 = true;
            } else {
                currentTw.AppliedCategories.Category8 = false;
            }
            if (appliedCategories.Contains(9)) {
                currentTw.AppliedCategories.Category9 = true;
            } else {
                currentTw.AppliedCategories.Category9 = false;
            }
            if (appliedCategories.Contains(10)) {
                currentTw.AppliedCategories.Category10 = true;
            } else {
                currentTw.AppliedCategories.Category10 = false;
            }
            if (appliedCategories.Contains(11)) {
                currentTw.AppliedCategories.Category11 = true;
            } else {
                currentTw.AppliedCategories.Category11 = false;
            }
            if (appliedCategories.Contains(12)) {
                currentTw.AppliedCategories.Category12 = true;
            } else {
                currentTw.AppliedCategories.Category12 = false;
            }

            if (appliedCategories.Contains(13)) {
                currentTw.AppliedCategories.Category13 = true;
            } else {
                currentTw.AppliedCategories.Category13 = false;
            }

            if (appliedCategories.Contains(14)) {
                currentTw.AppliedCategories.Category14 = true;
            } else {
                currentTw.AppliedCategories.Category14 = false;
            }

            if (appliedCategories.Contains(15)) {
                currentTw.AppliedCategories.Category15 = true;
            } else {
                currentTw.AppliedCategories.Category15 = false;
            }
            if (appliedCategories.Contains(16)) {
                currentTw.AppliedCategories.Category16 = true;
            } else {
                currentTw.AppliedCategories.Category16 = false;
            }
            if (appliedCategories.Contains(17)) {
                currentTw.AppliedCategories.Category17 = true;
            } else {
                currentTw.AppliedCategories.Category17 = false;
            }
            if (appliedCategories.Contains(18)) {
                currentTw.AppliedCategories.Category18 = true;
            } else {
                currentTw.AppliedCategories.Category18 = false;
            }
            if (appliedCategories.Contains(19)) {
                currentTw.AppliedCategories.Category19 = true;
            } else {
                currentTw.AppliedCategories.Category19 = false;
            }
            if (appliedCategories.Contains(20)) {
                currentTw.AppliedCategories.Category20 = true;
            } else {
                currentTw.AppliedCategories.Category20 = false;
            }

            if (appliedCategories.Contains(21)) {
                currentTw.AppliedCategories.Category21 = true;
            } else {
                currentTw.AppliedCategories.Category21 = false;
            }
            if (appliedCategories.Contains(22)) {
                currentTw.AppliedCategories.Category22 = true;
            } else {
                currentTw.AppliedCategories.Category22 = false;
            }
            if (appliedCategories.Contains(23)) {
                currentTw.AppliedCategories.Category23 = true;
            } else {
                currentTw.AppliedCategories.Category23 = false;
            }
            if (appliedCategories.Contains(24)) {
                currentTw.AppliedCategories.Category24 = true;
            } else {
                currentTw.AppliedCategories.Category24 = false;
            }
            if (appliedCategories.Contains(25)) {
                currentTw.AppliedCategories.Category25 = true;
            } else {
                currentTw.AppliedCategories.Category25 = false;
            }
        }

        /// <summary>
        /// Get Applied categories for a Task
        /// </summary>
        /// <param name="tw"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Int32> GetAppliedCategories(this PlannerTask2 tw) {
            // Returns an empty list when the task has no flags object, never null, so the list
            // comparisons in IsDiffFromNew can use it directly.
            List<Int32> appliedCategories = new List<Int32>();

            // The inverse of UpdateCategories: only flags that are set and true add their number,
            // so unset and false flags are treated alike and the numbers come out in ascending
            // order.
            if (tw.AppliedCategories != null) {
                if (tw.AppliedCategories.Category1.HasValue) {
                    if (tw.AppliedCategories.Category1.Value) {
                        appliedCategories.Add(1);
                    }
                }
                if (tw.AppliedCategories.Category2.HasValue) {
                    if (tw.AppliedCategories.Category2.Value) {
                        appliedCategories.Add(2);
                    }
                }
                if (tw.AppliedCategories.Category3.HasValue) {
                    if (tw.AppliedCategories.Category3.Value) {
                        appliedCategories.Add(3);
                    }
                }
                if (tw.AppliedCategories.Category4.HasValue) {
                    if (tw.AppliedCategories.Category4.Value) {
                        appliedCategories.Add(4);
                    }
                }
                if (tw.AppliedCategories.Category5.HasValue) {
                    if (tw.AppliedCategories.Category5.Value) {
                        appliedCategories.Add(5);
                    }
                }
                if (tw.AppliedCategories.Category6.HasValue) {
                    if (tw.AppliedCategories.Category6.Value) {
                        appliedCategories.Add(6);
                    }
                }
                if (tw.AppliedCategories.Category7.HasValue) {
                    if (tw.AppliedCategories.Category7.Value) {
                        appliedCategories.Add(7);
                    }
                }
                if (tw.AppliedCategories.Category8.HasValue) {
                    if (tw.AppliedCategories.Category8.Value) {
                        appliedCategories.Add(8);
                    }
                }
                if (tw.AppliedCategories.Category9.HasValue) {
                    if (tw.AppliedCategories.Category9.Value) {
                        appliedCategories.Add(9);
                    }
                }
                if (tw.AppliedCategories.Category10.HasValue) {
                    if (tw.AppliedCategories.Category10.Value) {
                        appliedCategories.Add(10);
                    }
                }
                if (tw.AppliedCategories.Category11.HasValue) {
                    if (tw.AppliedCategories.Category11.Value) {
                        appliedCategories.Add(11);
                    }
                }
                if (tw.AppliedCategories.Category12.HasValue) {
                    if (tw.AppliedCategories.Category12.Value) {
                        appliedCategories.Add(12);
                    }
                }
                if (tw.AppliedCategories.Category13.HasValue) {
                    if (tw.AppliedCategories.Category13.Value) {
                        appliedCategories.Add(13);
                    }
                }
                if (tw.AppliedCategories.Category14.HasValue) {
                    if (tw.AppliedCategories.Category14.Value) {
                        appliedCategories.Add(14);
                    }
                }
                if (tw.AppliedCategories.Category15.HasValue) {
                    if (tw.AppliedCategories.Category15.Value) {
                        appliedCategories.Add(15);
                    }
                }
                if (tw.AppliedCategories.Category16.HasValue) {
                    if (tw.AppliedCategories.Category16.Value) {
                        appliedCategories.Add(16);
                    }
                }
                if (tw.AppliedCategories.Category17.HasValue) {
                    if (tw.AppliedCategories.Category17.Value) {
                        appliedCategories.Add(17);
                    }
                }
                if (tw.AppliedCategories.Category18.HasValue) {
                    if (tw.AppliedCategories.Category18.Value) {
                        appliedCategories.Add(18);
                    }
                }
                if (tw.AppliedCategories.Category19.HasValue) {
                    if (tw.AppliedCategories.Category19.Value) {
                        appliedCategories.Add(19);
                    }
                }
                if (tw.AppliedCategories.Category20.HasValue) {
                    if (tw.AppliedCategories.Category20.Value) {
                        appliedCategories.Add(20);
                    }
                }
                if (tw.AppliedCategories.Category21.HasValue) {
                    if (tw.AppliedCategories.Category21.Value) {
                        appliedCategories.Add(21);
                    }
                }
                if (tw.AppliedCategories.Category22.HasValue) {
                    if (tw.AppliedCategories.Category22.Value) {
                        appliedCategories.Add(22);
                    }
                }
                if (tw.AppliedCategories.Category23.HasValue) {
                    if (tw.AppliedCategories.Category23.Value) {
                        appliedCategories.Add(23);
                    }
                }
                if (tw.AppliedCategories.Category24.HasValue) {
                    if (tw.AppliedCategories.Category24.Value) {
                        appliedCategories.Add(24);
                    }
                }
                if (tw.AppliedCategories.Category25.HasValue) {
                    if (tw.AppliedCategories.Category25.Value) {
                        appliedCategories.Add(25);
                    }
                }
            }
            return appliedCategories;
        }

       

        /// <summary>
        /// get Category Names from plan details
        /// </summary>
        /// <param name="tw"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<String> GetCategoryNames(this PlannerPlanDetails2 tw) {
            // The list is positional: index i holds the name of Category(i+1), and null names are
            // added as they are so the positions stay fixed.
            List<String> categories = new List<string>();
            // Without category descriptions the list is empty instead of 25 null entries.
            if (tw.CategoryDescriptions != null) {
                categories.Add(tw.CategoryDescriptions.Category1);
                categories.Add(tw.CategoryDescriptions.Category2);
                categories.Add(tw.CategoryDescriptions.Category3);
                categories.Add(tw.CategoryDescriptions.Category4);
                categories.Add(tw.CategoryDescriptions.Category5);
                categories.Add(tw.CategoryDescriptions.Category6);
                categories.Add(tw.CategoryDescriptions.Category7);
                categories.Add(tw.CategoryDescriptions.Category8);
                categories.Add(tw.CategoryDescriptions.Category9);
                categories.Add(tw.CategoryDescriptions.Category10);
                categories.Add(tw.CategoryDescriptions.Category11);
                categories.Add(tw.CategoryDescriptions.Category12);
                categories.Add(tw.CategoryDescriptions.Category13);
                categories.Add(tw.CategoryDescriptions.Category14);
                categories.Add(tw.CategoryDescriptions.Category15);
                categories.Add(tw.CategoryDescriptions.Category16);
                categories.Add(tw.CategoryDescriptions.Category17);
                categories.Add(tw.CategoryDescriptions.Category18);
                categories.Add(tw.CategoryDescriptions.Category19);
                categories.Add(tw.CategoryDescriptions.Category20);
                categories.Add(tw.CategoryDescriptions.Category21);
                categories.Add(tw.CategoryDescriptions.Category22);
                categories.Add(tw.CategoryDescriptions.Category23);
                categories.Add(tw.CategoryDescriptions.Category24);
                categories.Add(tw.CategoryDescriptions.Category25);
            }
            return categories;
        }

        /// <summary>
        /// Update category names
        /// </summary>
        /// <param name="currentTw"></param>
        /// <param name="newCategoryNames"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateCategoryNames(this PlannerPlanDetails2 currentTw, List<String> newCategoryNames) {
            // The names object is replaced whole, so a slot is never left with its old name.
            currentTw.CategoryDescriptions = new PlannerCategoryDescriptions2();
            // Reads indexes 0 to 24, so newCategoryNames needs at least 25 entries, in the order
            // GetCategoryNames produces; a shorter list throws an ArgumentOutOfRangeException
            // partway through, and entries after index 24 are ignored.
            currentTw.CategoryDescriptions.Category1 = newCategoryNames[0];
            currentTw.CategoryDescriptions.Category2 = newCategoryNames[1];
            currentTw.CategoryDescriptions.Category3 = newCategoryNames[2];
            currentTw.CategoryDescriptions.Category4 = newCategoryNames[3];
            currentTw.CategoryDescriptions.Category5 = newCategoryNames[4];
            currentTw.CategoryDescriptions.Category6 = newCategoryNames[5];
            currentTw.CategoryDescriptions.Category7 = newCategoryNames[6];
            currentTw.CategoryDescriptions.Category8 = newCategoryNames[7];
            currentTw.CategoryDescriptions.Category9 = newCategoryNames[8];
            currentTw.CategoryDescriptions.Category10 = newCategoryNames[9];
            currentTw.CategoryDescriptions.Category11 = newCategoryNames[10];
            currentTw.CategoryDescriptions.Category12 = newCategoryNames[11];
            currentTw.CategoryDescriptions.Category13 = newCategoryNames[12];
            currentTw.CategoryDescriptions.Category14 = newCategoryNames[13];
            currentTw.CategoryDescriptions.Category15 = newCategoryNames[14];
            currentTw.CategoryDescriptions.Category16 = newCategoryNames[15];
            currentTw.CategoryDescriptions.Category17 = newCategoryNames[16];
            currentTw.CategoryDescriptions.Category18 = newCategoryNames[17];
            currentTw.CategoryDescriptions.Category19 = newCategoryNames[18];
            currentTw.CategoryDescriptions.Category20 = newCategoryNames[19];
            currentTw.CategoryDescriptions.Category21 = newCategoryNames[20];
            currentTw.CategoryDescriptions.Category22 = newCategoryNames[21];
            currentTw.CategoryDescriptions.Category23 = newCategoryNames[22];
            currentTw.CategoryDescriptions.Category24 = newCategoryNames[23];
            currentTw.CategoryDescriptions.Category25 = newCategoryNames[24];
        }

        #region Microsoft.Graph.PlannerPlanDetails Helpers

        /// <summary>
        /// Same as the PlannerPlanDetails2 version but for the Graph PlannerPlanDetails type, which
        /// is read here through six slots: the list has exactly six positional entries, or none
        /// when there are no descriptions.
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UpdateCategoryNames(this PlannerPlanDetails currentTw, List<string> newCategoryNames)
        {
            // Like the PlannerPlanDetails2 version it replaces the names object, but it only reads
            // indexes 0 to 5, so the list needs at least six entries and anything after the sixth
            // is ignored.
            currentTw.CategoryDescriptions = new PlannerCategoryDescriptions();
            currentTw.CategoryDescriptions.Category1 = newCategoryNames[0];
            currentTw.CategoryDescriptions.Category2 = newCategoryNames[1];
            currentTw.CategoryDescriptions.Category3 = newCategoryNames[2];
            currentTw.CategoryDescriptions.Category4 = newCategoryNames[3];
            currentTw.CategoryDescriptions.Category5 = newCategoryNames[4];
            currentTw.CategoryDescriptions.Category6 = newCategoryNames[5];
        }

        /// <summary>The plan's label names, to send back with a change of its details.</summary>
        public static PlannerCategoryDescriptions GetCategoryDescriptions(this PlannerPlanDetails tw)
        {
            // Returns the property as it stands, which is null when the plan has no descriptions.
            return tw.CategoryDescriptions;
        }

        #endregion


        /// <summary>
        ///  Order the CheckList Items in descending Order
        /// </summary>
        /// <param name="currentTw"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OrderChecklistItems(this PlannerTaskDetails currentTw) {
            // A task with no checklist is left unchanged.
            if (currentTw.Checklist != null) {
                PlannerChecklistItems orderedCklist = new PlannerChecklistItems();
                // Items are sorted by OrderHint in descending ordinal order, which compares
                // character codes; for example, hints "b" and "a" put the "b" item first, and
                // every upper-case letter sorts below every lower-case one.
                foreach (var itemInChecklist in currentTw.Checklist.OrderByDescending(c => c.Value.OrderHint, StringComparer.Ordinal)) {
                    // Keys and item objects are carried over as they are; only the order they are
                    // inserted into the new collection changes.
                    orderedCklist[itemInChecklist.Key] = itemInChecklist.Value;
                }
                // The sorted copy replaces the task's Checklist.
                currentTw.Checklist = orderedCklist;
            }
        }
        /// <summary>
        /// Builds the checklist change in oldchecklistItems itself: old items missing from
        /// newCklist are set to null, and then every item in newCklist is written over. For
        /// example, old {x, y} and new {y, z} give x = null, y = the new y, z = the new z.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetChecklistItems(this PlannerTaskDetails currentTw, PlannerChecklistItems oldchecklistItems, PlannerChecklistItems newCklist) {
            if (oldchecklistItems != null) {
                List<string> cklist = new List<string>(oldchecklistItems.Select(x => x.Key).ToList());
                foreach (var cklid in cklist) {
                    // Keys are matched ignoring case here, and a null newCklist marks every old
                    // item for removal.
                    if (newCklist == null || !newCklist.Any(x => x.Key.Equals(cklid, StringComparison.OrdinalIgnoreCase))) {
                        // The null is written into the caller's collection, so oldchecklistItems
                        // is changed by this call.
                        oldchecklistItems[cklid] = null;
                    }
                }
            }
            if (newCklist != null) {
                if (oldchecklistItems == null) {
                    // With no previous items a new collection is created, so the new items still
                    // have somewhere to go.
                    oldchecklistItems = new PlannerChecklistItems();
                }
                foreach (KeyValuePair<string, PlannerChecklistItem> itemInChecklist in newCklist) {
                    oldchecklistItems[itemInChecklist.Key] = itemInChecklist.Value;
                }
            }
            // When both arguments are null, Checklist ends up null.
            currentTw.Checklist = oldchecklistItems;
        }

        /// <summary>
        /// Gives every checklist item a new OrderHint built from CommonConstants.OrderHintFormat,
        /// in the order the checklist enumerates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateChecklistOrderHint(this PlannerTaskDetails currentTw) {
            if (currentTw.Checklist != null && currentTw.Checklist.Count() > 0) {
                // An empty hint marks the first item; that item gets the format string once.
                string orderHint = "";
                foreach (var itemInChecklist in currentTw.Checklist) {
                    // Each later hint wraps the previous one in one more copy on each side, so
                    // item k gets 2k - 1 copies: the first item 1, the second 3, the third 5.
                    orderHint = string.IsNullOrEmpty(orderHint) ? CommonConstants.OrderHintFormat : CommonConstants.OrderHintFormat + orderHint + CommonConstants.OrderHintFormat;
                    itemInChecklist.Value.OrderHint = orderHint;
                }
            }
        }

        /// <summary>
        /// Modify new and old attachments to current Plan TASK Item 
        /// </summary>
        /// <param name="currentTdw"></param>
        /// <param name="oldAttachments"></param>
        /// <param name="attachments"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAttachements(this PlannerTaskDetails currentTdw, PlannerExternalReferences oldAttachments, List<TaskAttachment> attachments) {
            // Same change-set pattern as SetChecklistItems, keyed by the attachment Address:
            // references missing from attachments become null, and every attachment is then
            // written in.
            if (oldAttachments != null) {
                List<string> attach = new List<string>(oldAttachments.Select(x => x.Key).ToList());
                foreach (string attachment in attach) {
                    // Addresses are matched ignoring case; a null attachments list marks every old
                    // reference for removal.
                    if (attachments == null || !attachments.Any(x => x.Address.Equals(attachment, StringComparison.OrdinalIgnoreCase))) {
                        // The null goes into the caller's oldAttachments collection, which this
                        // call changes.
                        oldAttachments[attachment] = null;
                    }
                }
            }
            if (attachments != null) {
                if (oldAttachments == null) {
                    oldAttachments = new PlannerExternalReferences();
                }
                foreach (TaskAttachment itemInAttachments in attachments) {
                    // Each attachment is written again even if it already existed, with its Name
                    // as the alias and the common order hint as preview priority; a second
                    // attachment with the same Address replaces the first.
                    oldAttachments[itemInAttachments.Address] = new PlannerExternalReference {
                        Alias = itemInAttachments.Name,
                        PreviewPriority = CommonConstants.OrderHintFormat
                    };
                }
            }
            // When both inputs are null, References becomes null.
            currentTdw.References = oldAttachments;
        }


        /// <summary>
        /// Resolve O Data Query special Character
        /// </summary>
        /// <param name="currentTdw"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResolveODataQuerySplChars(this PlannerTaskDetails currentTdw) {
            // A new references collection is built so that each key can be rewritten; the old
            // collection is left as it was and replaced at the end.
            PlannerExternalReferences references = new PlannerExternalReferences();
            if (currentTdw.References != null) {
                List<string> keyValuesPairs = currentTdw.References.Select(x => x.Key).ToList();
                foreach (string key in keyValuesPairs) {
                    // Every key passes through Common.ResolveODataQuerySplChars; if two keys
                    // resolve to the same text, the later one overwrites the earlier.
                    string resolvedKey = Common.ResolveODataQuerySplChars(key);
                    references[resolvedKey] = currentTdw.References[key];
                }
            }
            if (currentTdw.References != null && currentTdw.References.AdditionalData != null) {
                // Only AdditionalData entries with a null value are carried over, keeping the
                // removals under their original keys; entries with values are not carried over by
                // this step.
                List<string> keyValuesPairs = currentTdw.References.AdditionalData.Where(x => x.Value == null).ToList().Select(x => x.Key).ToList();
                foreach (string key in keyValuesPairs) {
                    references.AdditionalData[key] = null;
                }
            }
            // Both steps have written into the new collection, which now replaces References; with
            // no References it becomes an empty collection.
            currentTdw.References = references;
        }


        /// <summary>
        /// Comparison of two TW for change detection for Sync Algorithm
        ///  
        /// For Cloud to Local Comparison 
        /// 
        /// </summary>
        /// <param name="oldtw"></param>
        /// <param name="newtw"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean IsDiffFromNew(this TaskWrapper oldtw, TaskWrapper newtw) {
            // Every field is checked even after a difference is found, so the logged result always
            // reflects all seven comparisons.
            Boolean result = false;
            if (!IsEqual(oldtw.bucketId, newtw.bucketId)) {
                result = true;
            }
            if (!IsEqual(oldtw.percentComplete, newtw.percentComplete)) {
                result = true;
            }

            // Dates count as equal when their calendar day matches; a change of time within the
            // same day is not a difference.
            if (!IsUtcEqual(oldtw.startDateTime, newtw.startDateTime)) {
                result = true;
            }
            if (!IsUtcEqual(oldtw.dueDateTime, newtw.dueDateTime)) {
                result = true;
            }

            if (!IsEqual(oldtw.title, newtw.title)) {
                result = true;
            }
            // Assignees and categories are compared as sets, so a change of order or a repeated
            // entry is not a difference.
            if (!IsEqual(oldtw.AssignedToUserIds, newtw.AssignedToUserIds)) {
                result = true;
            }

            if (!IsEqual(oldtw.appliedCategories, newtw.appliedCategories)) {
                result = true;
            }
            Log.Info(result);
            return result;
        }

        /// <summary>
        /// Same seven checks as the TaskWrapper version, reading the Graph task's properties;
        /// assignees and categories are first turned into lists with GetAssignedToUserIds and
        /// GetAppliedCategories.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean IsDiffFromNew(this PlannerTask2 oldtw, PlannerTask2 newtw) {
            Boolean result = false;
            if (!IsEqual(oldtw.BucketId, newtw.BucketId)) {
                result = true;
            }
            if (!IsEqual(oldtw.PercentComplete, newtw.PercentComplete)) {
                result = true;
            }

            // The dates are turned into local time of this machine before their day is compared,
            // so two offsets for the same instant compare by the same local day.
            if (!IsUtcEqual(oldtw.StartDateTime?.LocalDateTime, newtw.StartDateTime?.LocalDateTime)) {
                result = true;
            }
            if (!IsUtcEqual(oldtw.DueDateTime?.LocalDateTime, newtw.DueDateTime?.LocalDateTime)) {
                result = true;
            }

            if (!IsEqual(oldtw.Title, newtw.Title)) {
                result = true;
            }

            if (!IsEqual(GetAssignedToUserIds(oldtw), GetAssignedToUserIds(newtw))) {
                result = true;
            }

            if (!IsEqual(GetAppliedCategories(oldtw), GetAppliedCategories(newtw))) {
                result = true;
            }
            Log.Info(result);
            return result;
        }
        /// <summary>
        /// Get Utc date from local Date with out time
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetUtcDateWithOutTime(this DateTime date) {
            // Keeps the year, month and day as given and sets the time to noon with UTC kind; no
            // time-zone conversion is done, so a value at 23:30 becomes noon UTC on that same
            // calendar day.
            return new DateTime(date.Year, date.Month, date.Day, 12, 0, 0, DateTimeKind.Utc);
        }
        /// <summary>
        /// Check if Outlook Date is valid
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Boolean IsValidOutlookDate(this DateTime date) {
            // Every date except 1 January 4501 at midnight counts as valid.
            return date != new DateTime(4501, 1, 1);
        }
        /// <summary>
        /// Null and empty count as the same; otherwise the two strings must match exactly, case
        /// included, so "abc" and "ABC" differ.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Boolean IsEqual(String item1, String item2) {
            // If item1 is empty and item2 is not, both branches fail and the result stays false.
            Boolean result = false;
            if (String.IsNullOrEmpty(item1) && String.IsNullOrEmpty(item2)) {
                result = true;
            } else if (!String.IsNullOrEmpty(item1) && item1.Equals(item2)) {
                result = true;
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Boolean IsEqual(List<Int32> item1, List<Int32> item2) {
            // A set comparison: true when each value of one list appears in the other; [1, 1, 2]
            // equals [2, 1]. Both lists must be non-null, because Except throws on a null source.
            Boolean result = true;
            if (item1.Except(item2).Any()) {
                result = false;
            }
            if (item2.Except(item1).Any()) {
                result = false;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Boolean IsEqual(List<String> item1, List<String> item2) {
            // The same set comparison for strings, matched exactly with case; order and repeats do
            // not matter.
            Boolean result = true;
            if (item1.Except(item2).Any()) {
                result = false;
            }
            if (item2.Except(item1).Any()) {
                result = false;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Boolean IsEqual(String item1, List<Int32> item2) {
            // Starts as true, so both sides empty or null, and any exception caught below, report
            // the two as equal.
            Boolean result = true;
            try {
                if (!string.IsNullOrEmpty(item1) && item2 != null) {
                    // Splits on the character with code 44 and keeps the trailing digits of
                    // each part as a number, minus one. For example, a part ending in "3" yields 2,
                    // and a part ending in "12" yields 11. A part whose last character is not a
                    // digit throws; the catch logs it and the method returns true, reporting the
                    // two as equal.
                    List<int> item1Lst = item1.Split(Convert.ToChar(44)).Select(n => Convert.ToInt32(new string(n.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray())) - 1).ToList();
                    // After the shift by one, the two sides are compared as sets both ways.
                    if (item1Lst.Except(item2).Any()) {
                        result = false;
                    } else if (item2.Except(item1Lst).Any()) {
                        result = false;
                    }
                } else if (string.IsNullOrEmpty(item1) && (item2 != null && item2.Count > 0)) {
                    result = false;
                } else if (!string.IsNullOrEmpty(item1) && item2 == null) {
                    result = false;
                } else if (!string.IsNullOrEmpty(item1) && item2.Count == 0) {
                    result = false;
                }
            } catch (Exception ex) {
                Log.Error(ex);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean IsUtcEqual(Nullable<DateTime> old, Nullable<DateTime> @new) {
            // Both missing counts as equal, one missing as different.
            Boolean result = false;
            if (!old.HasValue && !@new.HasValue) {
                result = true;
            } else if (old.HasValue && @new.HasValue) {
                // Only the Date parts are compared, without converting kinds, so 08:00 and 23:00
                // on the same day are equal.
                if (@new.Value.Date.Equals(old.Value.Date)) {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Compares an Outlook date with a UTC date; 1 January 4501 on the Outlook side matches a
        /// missing UTC date.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean IsOutlookAndUtcEqual(Nullable<DateTime> newOutlookTime, Nullable<DateTime> oldUtcTime) {
            Boolean result = false;
            if (!newOutlookTime.HasValue && !oldUtcTime.HasValue) {
                result = true;
            } else if (newOutlookTime.Equals(new DateTime(4501, 1, 1)) && !oldUtcTime.HasValue) {
                result = true;
            } else if (newOutlookTime.HasValue && oldUtcTime.HasValue) {
                // The UTC side is cut to its date and compared with the full Outlook value, so
                // they only match when the Outlook value has no time of day.
                if (oldUtcTime.Value.Date.Equals(newOutlookTime.Value)) {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Compares a percent on the old side with a three-value scale on the new side: 0 matches
        /// 1, 1 to 99 matches 2, 100 matches 3, and equal numbers always match. For example, old 50
        /// and new 2 are equal, as are old 50 and new 50.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean IsEqual(Nullable<Int32> old, Nullable<Int32> @new) {
            Boolean result = false;
            if (!old.HasValue && !@new.HasValue) {
                result = true;
            } else if (old.HasValue && @new.HasValue) {
                if (old.Value == 0 && @new.Value == 1) {
                    result = true;
                } else if (old.Value > 0 && old.Value < 100 && @new.Value == 2) {
                    result = true;
                } else if (old.Value == 100 && @new.Value == 3) {
                    result = true;
                } else if (old.Value.Equals(@new.Value)) {
                    result = true;
                }
            } else if (!old.HasValue && @new.Value == 1) {
                result = true;
            } else if (!@new.HasValue && old.Value == 0) {
                result = true;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Boolean IsEqual(Dictionary<String, Boolean> old, Dictionary<String, Boolean> @new) {
            // A null dictionary is treated like an empty one; otherwise the counts must match and
            // each key must map to the same bool, so {a: true} and {a: false} differ.
            Boolean result = false;
            if (old == null && @new == null) {
                result = true;
            } else if (old == null && @new.Count == 0) {
                result = true;
            } else if (@new == null && old.Count == 0) {
                result = true;
            } else if ((old != null && @new != null)) {
                if (old.Count == 0 && @new.Count == 0) {
                    result = true;
                } else if (old.Count == @new.Count) {
                    // With equal counts, finding every old key in new with the same value is
                    // enough to show the two hold the same entries.
                    result = old.Keys.All(item => @new.ContainsKey(item) && @new[item] == old[item]);
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static String MergeCategories(String oldCategory, String newCategoryFromPlanner) {
            // Without existing categories the Planner value is used as it is.
            if (String.IsNullOrEmpty(oldCategory)) {
                return newCategoryFromPlanner;
            } else {
                // The existing text is split on commas without trimming, so the kept entries keep
                // any spaces around them.
                List<String> values = oldCategory.Split(new char[] {','}).ToList();
                // Entries whose trimmed text starts with the removed-category prefix are dropped.
                values.RemoveAll(x => x.Trim(new char[] {' '}).StartsWith(CommonConstants.OutlookRemovedCategoryPrefix));
                // Only the first entry exactly equal to the header is removed, with no trimming.
                values.Remove(CommonConstants.OutlookHeader);
                if (values.Count > 0) {
                    if (String.IsNullOrEmpty(newCategoryFromPlanner)) {
                        return String.Join(CommonConstants.CategoryDelimiter, values.ToArray());
                    } else {
                        // What remains is joined with the category delimiter and the Planner value
                        // is appended; with delimiter D, "A,B" and "C" give "A" D "B" D "C".
                        return String.Join(CommonConstants.CategoryDelimiter, values.ToArray()) + CommonConstants.CategoryDelimiter + newCategoryFromPlanner;
                    }
                } else {
                    // When nothing remains after filtering, only the Planner value is returned.
                    return newCategoryFromPlanner;
                }
            }
        }

        /// <summary>
        /// Converts the Planner checklist into TaskChecklist entries and reports a change when
        /// CompareList finds them unequal; the comparison is by position, so reordering counts as a
        /// change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Boolean IsChecklistChanged(PlannerChecklistItems cklist, List<TaskChecklist> newCklist) {
            Boolean result = false;
            List<TaskChecklist> oldCklist = new List<TaskChecklist>();
            foreach (var cklItem in cklist) {
                // Status is true only when IsChecked is set and true, so unset and false both read
                // as unchecked.
                oldCklist.Add(new TaskChecklist() {
                    Id = cklItem.Key,
                    Name = cklItem.Value.Title,
                    Status = (cklItem.Value.IsChecked != null && cklItem.Value.IsChecked.Value ? true : false),
                    OrderHint = cklItem.Value.OrderHint
                });
            }
            if (!CompareList<TaskChecklist>(oldCklist, newCklist)) {
                result = true;
            }
            Log.Info(result);
            return result;
        }


        /// <summary>
        /// Lists are equal when both are null, or when they have the same length and each pair of
        /// items at the same position matches on every public property except the one named by
        /// OutlookTaskOrderHint.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CompareList<T>(this List<T> list1, List<T> list2) {
            if ((list1 == null && list2 != null) || (list2 == null && list1 != null)) {
                return false;
            }
            if (list1 == null && list2 == null) {
                return true;
            }
            if (list1.Count != list2.Count) {
                return false;
            }

            bool result = true;
            foreach (T obj1 in list1) {
                T obj1Copy = obj1;
                // The partner item is the one in list2 at the index IndexOf returns for obj1 in
                // list1.
                T obj2 = list2.ElementAt(list1.IndexOf(obj1));
                Type type = typeof(T);
                // An item that is null on only one side ends the comparison as unequal.
                if ((obj1Copy == null && obj2 != null) || (obj2 == null && obj1Copy != null)) {
                    result = false;
                    break;
                }
                // Each property value is compared as trimmed text, with null treated as "", so "
                // a" equals "a" and a null Name equals an empty one.
                foreach (PropertyInfo item in type.GetProperties()) {
                    if (item.Name != CommonConstants.OutlookTaskOrderHint) {
                        string it1 = string.Empty, it2 = string.Empty;
                        if (type.GetProperty(item.Name).GetValue(obj1Copy, null) != null) {
                            it1 = type.GetProperty(item.Name).GetValue(obj1Copy, null).ToString();
                        }
                        if (type.GetProperty(item.Name).GetValue(obj2, null) != null) {
                            it2 = type.GetProperty(item.Name).GetValue(obj2, null).ToString();
                        }

                        if (it1.Trim() != it2.Trim()) {
                            result = false;
                            // The break only leaves the property loop; the outer loop goes on, but
                            // result never becomes true again.
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>Makes the edited copy a change of the loaded task: its id and ETag.</summary>
        public static void SetETag(this PlannerTask2 tw, PlannerTask2 loaded) {
            // The id always comes from the loaded task; the ETag entry is copied only when the
            // loaded task has one, otherwise the entry on tw stays as it was.
            tw.Id = loaded.Id;
            if (loaded.AdditionalData.TryGetValue("@odata.etag", out object etag))
                tw.AdditionalData["@odata.etag"] = etag;
        }

        /// <summary>Sets the title to save; a title equal to the loaded task's is left out of the change.</summary>
        public static void SetTitle(this PlannerTask2 tw, PlannerTask2 loaded, string title) {
            // A title equal to the loaded one, including null with null, becomes null; with no
            // loaded task the title is compared to null, so any non-null title is kept.
            tw.Title = title == loaded?.Title ? null : title;
        }

        /// <summary>Whether two task details hold the same description, checklist, references and preview (ids and ETags aside).</summary>
        public static bool IsSame(this PlannerTaskDetails details, PlannerTaskDetails other) {
            // A null other is never the same; otherwise both details are turned into JSON and
            // compared structurally.
            return other != null && Newtonsoft.Json.Linq.JToken.DeepEquals(ComparableDetails(details), ComparableDetails(other));
        }

        private static Newtonsoft.Json.Linq.JObject ComparableDetails(PlannerTaskDetails details) {
            // Uses the default Newtonsoft serialization of the details, so the property names
            // removed below must match the names it writes.
            var json = Newtonsoft.Json.Linq.JObject.FromObject(details);
            // JObject.Remove matches names case-sensitively and does nothing if the name is
            // absent.
            json.Remove("Id");
            json.Remove("@odata.etag");
            return json;
        }

        /// <summary>A custom field value as text for comparing: dates to the minute, other values trimmed, nothing as "".</summary>
        public static object GetCFValueForComparision(this object value) {
            // A DateTime becomes text cut to the minute, so 10:15:42 and 10:15:07 on the same day
            // compare equal; other values are turned into trimmed text, and null becomes "".
            return value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm") : (value?.ToString().Trim() ?? string.Empty);
        }

        /// <summary>
        /// Delegates to PMUtil.ConvertHtmlToPlainText; no conversion is done here.
        /// </summary>
        public static string ConvertHtmlToPlainText(this string htmlText) {
            return PlannerLib.BE.PMUtil.ConvertHtmlToPlainText(htmlText);
        }

        /// <summary>The text from position begin up to and including position end.</summary>
        public static string FindStringBetweenTags(this string text, int begin, int end) {
            // The end index is inclusive and clamped to the text length: for "abcdef", begin 1 and
            // end 3 give "bcd", and end 10 gives "bcdef". A begin beyond the clamped end throws.
            return text.Substring(begin, Math.Min(end + 1, text.Length) - begin);
        }

        /// <summary>The plain text of a piece of RTF: control words, groups of destinations and braces removed.</summary>
        public static string GetRTFText(this string rtf) {
            // Removes groups that open with a brace, backslash and star, up to the first closing
            // brace; a group nested inside such a group is only partly removed.
            string text = System.Text.RegularExpressions.Regex.Replace(rtf, @"\{\\\*[^}]*\}", string.Empty);
            // Removes a backslash, its letters, an optional signed number and one optional space;
            // for "{\rtf1\ansi Hello}" this leaves "{Hello}". Control symbols such as an escaped
            // backslash are not matched and stay.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\\[a-zA-Z]+-?\d* ?", string.Empty);
            // Any braces left over are removed last, so "{Hello}" becomes "Hello".
            return text.Replace("{", string.Empty).Replace("}", string.Empty);
        }
    }
}
