/*
 * Flattens a Microsoft Graph planner task, its details, its group posts and its plan's metadata
 * into a single ResolvedTaskWrapper, and stores custom field values inside a task description.
 * GetResolvedTask is the entry point: it copies dates and ids, turns user ids into display names
 * through GetUserName, and maps numeric progress and priority to enum names. It then pulls custom
 * fields out of the description with GetCustomFieldValuesFromDescription and strips HTML from
 * comment text with ConvertHtmlToPlainText. SetCustomFieldValuesInDescription writes the block
 * that GetCustomFieldValuesFromDescription reads, and GetCustomFieldResolvedDescription returns
 * only the text in front of that block.
 */
namespace PlannerLib.BE
{
    using Microsoft.Graph;
    using Newtonsoft.Json;
    using PlannerAddIn;
    using PlannerAddIn.BE;
    using PlannerAddIn.Consent;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Stateless static helpers; the only shared state is the public IsServiceProcess flag and the
    /// logger.
    /// </summary>
    public class PMUtil
    {
        public static bool IsServiceProcess;
        /// <summary>
        /// Logger named after the declaring type. Every failure caught in this class is written
        /// here at Info level and is never rethrown.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Builds the wrapper for one task. tdw may be null, which leaves description, checklist
        /// and attachments unset. users is only searched by id, so a user missing from it shows up
        /// by raw id. posts may be null or empty, which skips the comment step. planDetail provides
        /// the plan id and name, buckets, custom field definitions and category names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResolvedTaskWrapper GetResolvedTask(PlanDetail planDetail, PlannerTask2 tw, PlannerTaskDetails tdw, List<User> users, List<Post> posts)
        {
            // assignedDateTime is taken from whichever assignment the dictionary enumerates first,
            // converted to local time. With no assignments, FirstOrDefault gives
            // DateTime.MinValue; with null Assignments the null propagates.
            ResolvedTaskWrapper w = new ResolvedTaskWrapper {
                assignedDateTime = tw.Assignments?.Select<KeyValuePair<string, PlannerAssignment>, DateTime>(a => a.Value.AssignedDateTime.Value.LocalDateTime).FirstOrDefault<DateTime>(),
                completedDateTime = tw.CompletedDateTime?.LocalDateTime,
                createdDateTime = tw.CreatedDateTime?.LocalDateTime,
                dueDateTime = tw.DueDateTime?.LocalDateTime,
                id = tw.Id,
                startDateTime = tw.StartDateTime?.LocalDateTime,
                title = tw.Title,
                planId = planDetail.PlanID,
                planName = planDetail.DisplayName,
                previewType = (int) tw.PreviewType.Value
            };
            // Each assignment's key is the assignee id, and its AssignedBy user is the person who
            // assigned it. Both are resolved to names in the same pass.
            if (tw.Assignments != null && tw.Assignments.Count > 0)
            {
                List<string> assignedToNames = new List<string>();
                List<string> assignedByNames = new List<string>();
                foreach (KeyValuePair<string, PlannerAssignment> pair in tw.Assignments)
                {
                    string userName = GetUserName(pair.Key, users);
                    assignedToNames.Add(userName);
                    // userName is reused for the assigner. Several assignees usually share one
                    // assigner, and the duplicates are removed at the join below.
                    userName = GetUserName(pair.Value.AssignedBy.User.Id, users);
                    assignedByNames.Add(userName);
                }
                // Assignee names are joined without de-duplication, because the dictionary keys
                // are already unique. Two users with the same display name still appear twice.
                w.assignedTo = string.Join(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xa24), assignedToNames.ToArray());
                // Assigner names are de-duplicated, so three assignments made by one person give
                // that name only once.
                w.assignedBy = string.Join(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xa24), (from z in assignedByNames select z).Distinct<string>().ToArray<string>());
            }
            // CreatedBy is read without a null check, unlike CompletedBy below, which is only
            // resolved when present.
            w.createdBy = GetUserName(tw.CreatedBy.User.Id, users);
            if (tw.CompletedBy != null)
            {
                w.completedBy = GetUserName(tw.CompletedBy.User.Id, users);
            }
            // bucketId is filled with the bucket's Name, not its id. It stays unset when the task
            // has no bucket or the bucket is not in planDetail.Buckets.
            if (!string.IsNullOrEmpty(tw.BucketId))
            {
                PlannerBucket bucket = planDetail.Buckets.Where<PlannerBucket>(a => a.Id.Equals(tw.BucketId)).FirstOrDefault<PlannerBucket>();
                if (bucket != null)
                {
                    w.bucketId = bucket.Name;
                }
            }
            // Maps percent to a status name: 0 gives NotStarted, 1 to 99 give InProgress, 100
            // gives Completed. Null, negative or over-100 values match no branch and leave
            // Progress unset.
            if (tw.PercentComplete == 0)
            {
                w.Progress = PlannerAddIn.Consent.Status.NotStarted.ToString();
            }
            else if ((tw.PercentComplete > 0) && (tw.PercentComplete < 0x64))
            {
                w.Progress = PlannerAddIn.Consent.Status.InProgress.ToString();
            }
            else if (tw.PercentComplete == 100)
            {
                w.Progress = PlannerAddIn.Consent.Status.Completed.ToString();
            }
            // Maps the numeric priority to a name: 1 or less gives Urgent, 2 to 4 Important, 5 to
            // 7 Medium, 8 and 9 Low. 10 or more, or null, leaves Priority unset; the raw number is
            // still copied below.
            if (tw.Priority <= 1)
            {
                w.Priority = PlannerAddIn.Consent.Priority.Urgent.ToString();
            }
            else if ((tw.Priority > 1) && (tw.Priority < 5))
            {
                w.Priority = PlannerAddIn.Consent.Priority.Important.ToString();
            }
            else if ((tw.Priority > 4) && (tw.Priority < 8))
            {
                w.Priority = PlannerAddIn.Consent.Priority.Medium.ToString();
            }
            else if ((tw.Priority > 7) && (tw.Priority < 10))
            {
                w.Priority = PlannerAddIn.Consent.Priority.Low.ToString();
            }
            w.PriorityNumber = tw.Priority;
            // description keeps the whole text, including any custom field block. Callers wanting
            // only the user text use GetCustomFieldResolvedDescription.
            w.description = tdw?.Description;
            // The parsed dictionary, never null, is copied into a Hashtable keyed by custom field
            // id.
            w.customFields = new Hashtable(GetCustomFieldValuesFromDescription(tdw?.Description, planDetail.CustomFields));
            // Categories are only built when the task has applied categories and the plan has
            // category descriptions. Otherwise the categories list gets nothing added.
            if ((tw.AppliedCategories != null) && (planDetail.ProjectDetail2 != null))
            {
                // Twenty-five entries follow in fixed order, Category1 through Category25. Each
                // pairs the plan's label for that slot with the task's flag, and a null flag
                // counts as not applied, so every slot is listed whether set or not.
                TaskCategory item = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xba6),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1b3a),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1b4c),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category1,
                    Status = (tw.AppliedCategories.Category1 != null) && tw.AppliedCategories.Category1.Value
                };
                w.categories.Add(item);
                TaskCategory category = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xbac),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1b58),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1b6a),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category2,
                    Status = (tw.AppliedCategories.Category2 != null) && tw.AppliedCategories.Category2.Value
                };
                w.categories.Add(category);
                TaskCategory category2 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xbb2),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1b74),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1b86),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category3,
                    Status = (tw.AppliedCategories.Category3 != null) && tw.AppliedCategories.Category3.Value
                };
                w.categories.Add(category2);
                TaskCategory category3 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xbb8),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1b96),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1ba8),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category4,
                    Status = (tw.AppliedCategories.Category4 != null) && tw.AppliedCategories.Category4.Value
                };
                w.categories.Add(category3);
                TaskCategory category4 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xbbe),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1bb6),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1bc8),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category5,
                    Status = (tw.AppliedCategories.Category5 != null) && tw.AppliedCategories.Category5.Value
                };
                w.categories.Add(category4);
                TaskCategory category5 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xbc4),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1bd4),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1be6),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category6,
                    Status = (tw.AppliedCategories.Category6 != null) && tw.AppliedCategories.Category6.Value
                };
                w.categories.Add(category5);
                TaskCategory category6 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1bf6),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1bfc),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c0e),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category7,
                    Status = (tw.AppliedCategories.Category7 != null) && tw.AppliedCategories.Category7.Value
                };
                w.categories.Add(category6);
                TaskCategory category7 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c1e),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c24),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c36),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category8,
                    Status = (tw.AppliedCategories.Category8 != null) && tw.AppliedCategories.Category8.Value
                };
                w.categories.Add(category7);
                TaskCategory category8 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c42),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c48),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c5a),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category9,
                    Status = (tw.AppliedCategories.Category9 != null) && tw.AppliedCategories.Category9.Value
                };
                w.categories.Add(category8);
                TaskCategory category9 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c66),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c6e),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c82),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category10,
                    Status = (tw.AppliedCategories.Category10 != null) && tw.AppliedCategories.Category10.Value
                };
                w.categories.Add(category9);
                TaskCategory category10 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c8e),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1c96),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1caa),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category11,
                    Status = (tw.AppliedCategories.Category11 != null) && tw.AppliedCategories.Category11.Value
                };
                w.categories.Add(category10);
                TaskCategory category11 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1cba),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1cc2),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1cd6),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category12,
                    Status = (tw.AppliedCategories.Category12 != null) && tw.AppliedCategories.Category12.Value
                };
                w.categories.Add(category11);
                TaskCategory category12 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1ce4),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1cec),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d00),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category13,
                    Status = (tw.AppliedCategories.Category13 != null) && tw.AppliedCategories.Category13.Value
                };
                w.categories.Add(category12);
                TaskCategory category13 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d16),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d1e),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d32),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category14,
                    Status = (tw.AppliedCategories.Category14 != null) && tw.AppliedCategories.Category14.Value
                };
                w.categories.Add(category13);
                TaskCategory category14 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d42),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d4a),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d5e),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category15,
                    Status = (tw.AppliedCategories.Category15 != null) && tw.AppliedCategories.Category15.Value
                };
                w.categories.Add(category14);
                TaskCategory category15 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d6c),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d74),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d88),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category16,
                    Status = (tw.AppliedCategories.Category16 != null) && tw.AppliedCategories.Category16.Value
                };
                w.categories.Add(category15);
                TaskCategory category16 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1d9c),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1da4),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1db8),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category17,
                    Status = (tw.AppliedCategories.Category17 != null) && tw.AppliedCategories.Category17.Value
                };
                w.categories.Add(category16);
                TaskCategory category17 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1dd2),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1dda),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1dee),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category18,
                    Status = (tw.AppliedCategories.Category18 != null) && tw.AppliedCategories.Category18.Value
                };
                w.categories.Add(category17);
                TaskCategory category18 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e06),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e0e),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e22),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category19,
                    Status = (tw.AppliedCategories.Category19 != null) && tw.AppliedCategories.Category19.Value
                };
                w.categories.Add(category18);
                TaskCategory category19 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e2e),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e36),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e4a),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category20,
                    Status = (tw.AppliedCategories.Category20 != null) && tw.AppliedCategories.Category20.Value
                };
                w.categories.Add(category19);
                TaskCategory category20 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e62),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e6a),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e7e),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category21,
                    Status = (tw.AppliedCategories.Category21 != null) && tw.AppliedCategories.Category21.Value
                };
                w.categories.Add(category20);
                TaskCategory category21 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e94),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1e9c),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1eb0),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category22,
                    Status = (tw.AppliedCategories.Category22 != null) && tw.AppliedCategories.Category22.Value
                };
                w.categories.Add(category21);
                TaskCategory category22 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1ec4),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1ecc),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1ee0),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category23,
                    Status = (tw.AppliedCategories.Category23 != null) && tw.AppliedCategories.Category23.Value
                };
                w.categories.Add(category22);
                TaskCategory category23 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1eec),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1ef4),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f08),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category24,
                    Status = (tw.AppliedCategories.Category24 != null) && tw.AppliedCategories.Category24.Value
                };
                w.categories.Add(category23);
                TaskCategory category24 = new TaskCategory {
                    Id = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f20),
                    Map = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f28),
                    Text = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f3c),
                    Name = planDetail.ProjectDetail2.CategoryDescriptions.Category25,
                    Status = (tw.AppliedCategories.Category25 != null) && tw.AppliedCategories.Category25.Value
                };
                w.categories.Add(category24);
            }
            // Counts come straight from the task, independent of whether the checklist items
            // themselves are loaded from tdw.
            w.checklistItemCount = tw.ChecklistItemCount;
            w.activeChecklistItemCount = tw.ActiveChecklistItemCount;
            // Only the checklist item values are kept, in the dictionary's enumeration order;
            // their keys are dropped.
            if ((tdw != null) && (tdw.Checklist != null))
            {
                foreach (KeyValuePair<string, PlannerChecklistItem> pair2 in tdw.Checklist)
                {
                    w.checklist.Add(pair2.Value);
                }
            }
            // attachments is only replaced when references exist. Keys are copied as-is, so a
            // later duplicate key would overwrite rather than throw.
            if ((tdw != null) && (tdw.References != null))
            {
                w.attachments = new Dictionary<string, PlannerExternalReference>();
                foreach (KeyValuePair<string, PlannerExternalReference> pair3 in tdw.References)
                {
                    w.attachments[pair3.Key] = pair3.Value;
                }
            }
            // Settings are reloaded on every call. Comments are only built when syncing is enabled
            // and at least one post exists.
            if (PM_AdvancedSettings.Load().SyncTaskComments && ((posts != null) && (posts.Count > 0)))
            {
                try
                {
                    // Newest post first, so posts[0] below is the latest comment and allComments
                    // lists them newest to oldest.
                    posts = posts.OrderByDescending<Post, DateTimeOffset?>(a => a.CreatedDateTime).ToList<Post>();
                    string allComments = string.Empty;
                    foreach (Post post in posts)
                    {
                        // Each entry combines sender name, creation time and HTML body with fixed
                        // literal pieces. Entries are joined by a separator from
                        // e8Z2cyNK3(0x1f74), added only between entries.
                        string entry = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f52) + post.From.EmailAddress.Name + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x82e) + post.CreatedDateTime.Value.ToString() + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f6c) + post.Body.Content;
                        allComments = string.IsNullOrEmpty(allComments) ? entry : (allComments + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f74) + entry);
                    }
                    // LastComment repeats the newest post with its date formatted through the
                    // pattern from e8Z2cyNK3(0x1fbc), while allComments uses the default
                    // DateTimeOffset format.
                    string[] lastCommentParts = new string[] { e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f9e), posts[0].CreatedDateTime.Value.ToString(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1fbc)), e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1fe6), posts[0].From.EmailAddress.Name, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x1f6c), posts[0].Body.Content };
                    string lastComment = string.Concat(lastCommentParts);
                    // Both strings go through the HTML stripper, so each is cut at that method's
                    // marker and then trimmed.
                    w.LastComment = ConvertHtmlToPlainText(lastComment);
                    w.Comments = ConvertHtmlToPlainText(allComments);
                }
                catch (Exception exception)
                {
                    // A post with a null sender, date or body lands here. LastComment and Comments
                    // then stay unset, while the rest of the wrapper is still returned.
                    Log.Info(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x2006) + Common.GetDetailedMsg(exception));
                }
            }
            return w;
        }

        /// <summary>
        /// Returns the user-visible part of a description: everything before the first occurrence
        /// of the custom field marker, trimmed. Without a marker it returns the whole trimmed text;
        /// null or empty input gives an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCustomFieldResolvedDescription(string description)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(description))
            {
                result = (description.IndexOf(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x201c)) <= -1) ? description.Trim() : description.Remove(description.IndexOf(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x201c))).Trim();
            }
            return result;
        }

        /// <summary>
        /// Reads the custom field block back out of a description. It returns an empty, never null,
        /// dictionary when the description or field list is null, when there is no marker, or when
        /// parsing fails entirely.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, object> GetCustomFieldValuesFromDescription(string description, List<CustomField> customFields)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            if ((description != null) && (customFields != null))
            {
                try
                {
                    // The marker from e8Z2cyNK3(0x201c) is the same one
                    // GetCustomFieldResolvedDescription cuts at.
                    if (description.IndexOf(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x201c)) > -1)
                    {
                        string[] separator = new string[] { e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x201c) };
                        // Empty pieces are dropped, and the last remaining piece is taken as the
                        // field block, so text after a later marker wins over earlier ones.
                        string[] parts = description.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 0)
                        {
                            string fieldText = parts[parts.Length - 1];
                            try
                            {
                                // The block is first tried as a JSON object, keyed by field id. A
                                // JSON null deserializes to null, which is replaced with an empty
                                // dictionary at the end.
                                dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(fieldText);
                            }
                            catch (Exception exception)
                            {
                                // Fallback for the line format written by
                                // SetCustomFieldValuesInDescription. It splits on the same
                                // separator that method joins entries with, and discards anything
                                // partly filled by the failed JSON attempt.
                                dictionary = new Dictionary<string, object>();
                                string[] lineSeparator = new string[] { e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xb56) };
                                foreach (string line in fieldText.Split(lineSeparator, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (line.IndexOf(':') > -1)
                                    {
                                        try
                                        {
                                            // Split at the first colon only, so a value such as
                                            // 10:30 keeps its later colons intact. The key is
                                            // trimmed before lookup and storage, and a repeated
                                            // key overwrites the earlier one.
                                            string key = line.Substring(0, line.IndexOf(':'));
                                            string value = line.Substring(line.IndexOf(':') + 1);
                                            CustomField field = customFields.FirstOrDefault<CustomField>(a => a.Id.Equals(key.Trim()));
                                            // Only fields whose definition carries the type from
                                            // e8Z2cyNK3(0x4a2) are parsed as dates. Unknown ids
                                            // and every other type are stored as trimmed strings.
                                            if ((field != null) && (field.FieldSetting != null) && (field.FieldSetting.FieldType == e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x4a2)))
                                            {
                                                try
                                                {
                                                    // The value is wrapped with e8Z2cyNK3(0xa3e) on both
                                                    // sides before JSON deserialization as a DateTime.
                                                    // If that fails, the raw trimmed text is kept
                                                    // instead.
                                                    dictionary[key.Trim()] = JsonConvert.DeserializeObject<DateTime>(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xa3e) + value.Trim() + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xa3e));
                                                    continue;
                                                }
                                                catch
                                                {
                                                    dictionary[key.Trim()] = value.Trim();
                                                    continue;
                                                }
                                            }
                                            dictionary[key.Trim()] = value.Trim();
                                        }
                                        catch (Exception lineException)
                                        {
                                            Log.Info(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x2070) + Common.GetDetailedMsg(lineException));
                                        }
                                    }
                                }
                                // Logged after the fallback finishes, so the JSON failure is
                                // recorded even when line parsing succeeded.
                                Log.Info(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x20bc) + Common.GetDetailedMsg(exception));
                            }
                        }
                    }
                }
                catch (Exception outerException)
                {
                    // Catches failures outside the line loop. The dictionary then holds whatever
                    // was parsed before the exception.
                    Log.Info(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x20bc) + Common.GetDetailedMsg(outerException));
                }
            }
            if (dictionary == null)
            {
                dictionary = new Dictionary<string, object>();
            }
            return dictionary;
        }

        /// <summary>
        /// Looks a user id up in the loaded users and falls back to the id itself when no match
        /// exists. On duplicate ids the first match wins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetUserName(string userId, List<User> users)
        {
            User user = users.FirstOrDefault<User>(a => a.Id.Equals(userId));
            return ((user != null) ? user.DisplayName : userId);
        }

        /// <summary>
        /// Reduces HTML to plain text. It cuts everything from the first occurrence of
        /// e8Z2cyNK3(0x216a) onward, removes every match of two patterns in turn, and trims the
        /// result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertHtmlToPlainText(string htmlText)
        {
            int index = htmlText.IndexOf(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x216a));
            if (index >= 0)
            {
                htmlText = htmlText.Remove(index);
            }
            // The inner pattern runs first over the whole string. The outer one runs in Multiline
            // mode, so its ^ and $ anchors match at each line.
            return Regex.Replace(Regex.Replace(htmlText, e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x21ae), string.Empty), e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x21c0), string.Empty, RegexOptions.Multiline).Trim();
        }

        /// <summary>
        /// Appends custom field values to a description in the line format that
        /// GetCustomFieldValuesFromDescription's fallback reads. A null or empty dictionary returns
        /// the description unchanged, even when it is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SetCustomFieldValuesInDescription(string description, Dictionary<string, object> customFields)
        {
            string result = description;
            if ((customFields != null) && (customFields.Count > 0))
            {
                // A null description is treated as empty once there are fields to write.
                result = result ?? string.Empty;
                List<string> entries = new List<string>();
                foreach (KeyValuePair<string, object> pair in customFields)
                {
                    string value = "";
                    if (pair.Value != null)
                    {
                        // A DateTime goes through JSON serialization with the surrounding double
                        // quotes trimmed, matching the reader's date parsing. Other values use
                        // ToString, and null values are written as an empty value.
                        value = (pair.Value is DateTime) ? JsonConvert.SerializeObject(pair.Value).Trim(new char[] { '"' }) : pair.Value.ToString().Trim();
                    }
                    // Each entry is the key, the separator from e8Z2cyNK3(0x2104), then the value.
                    // The reader splits at the first colon and trims both sides.
                    entries.Add(pair.Key + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x2104) + value);
                }
                // The block starts with e8Z2cyNK3(0x210e) and ends with a trailing line separator;
                // the reader drops the empty piece that separator leaves.
                string fieldText = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0x210e) + string.Join(e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xb56), entries) + e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr.e8Z2cyNK3(0xb56);
                // Keeps description plus block below 0x8000 characters by cutting the description,
                // never the field block. Example: a 100-character block and a 32700-character
                // description total 32800; the description is cut to 32768 - 100 - 10 = 32658,
                // giving 32758 in all.
                if ((result.Length + fieldText.Length) >= 0x8000)
                {
                    int length = (0x8000 - fieldText.Length) - 10;
                    result = result.Remove(length);
                }
                // The block always goes last, since the reader takes the final marker-delimited
                // piece.
                result = result + fieldText;
            }
            return result;
        }
    }
}
