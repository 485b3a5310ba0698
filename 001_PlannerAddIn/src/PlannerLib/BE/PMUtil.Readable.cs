/*
 * Builds a flat ResolvedTaskWrapper from Microsoft Graph Planner task data, turning user ids into
 * display names, bucket ids into bucket names, and percent and priority numbers into labels, and
 * copying categories, checklist, references and comments. Custom field values travel inside the
 * task description. SetCustomFieldValuesInDescription appends a marker followed by key:value
 * entries, GetCustomFieldValuesFromDescription reads them back (trying JSON first, then the
 * key:value form), and GetCustomFieldResolvedDescription cuts them off to leave the user's own
 * text. GetResolvedTask calls the reader, GetUserName and ConvertHtmlToPlainText while assembling
 * a task.
 */
using log4net;
using Microsoft.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlannerAddIn;
using PlannerAddIn.BE;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace PlannerLib.BE
{
    public class PMUtil
    {
		/// <summary>
		/// Logger named after this class, used only at Info level for failures that are caught and
		/// swallowed while parsing comments or custom fields.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public static bool IsServiceProcess = false;
		/// <summary>
		/// This method is used to create the ResolvedTaskWrapper for a task.
		/// </summary>
		/// <param name="tw">Task Information from Microsoft Graph</param>
		/// <param name="tdw">Task detail Information from Microsoft Graph</param>
		/// <param name="users">List of all users from Microsoft Graph</param>
		/// <param name="posts">Conversation Posts/Latest comment</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ResolvedTaskWrapper GetResolvedTask(PlanDetail planDetail, PlannerAddIn.Consent.PlannerTask2 tw, PlannerTaskDetails tdw, List<User> users, List<Post> posts)
        {
            ResolvedTaskWrapper resolvedTask = new ResolvedTaskWrapper();

            // Takes the assignment time of the first entry in the Assignments dictionary. The
            // result is null when Assignments is null, but DateTime.MinValue when it is empty,
            // because FirstOrDefault runs over a sequence of non-nullable DateTime.
            resolvedTask.assignedDateTime = tw.Assignments?.Select(x => x.Value.AssignedDateTime.Value.LocalDateTime).FirstOrDefault();
            resolvedTask.completedDateTime = tw.CompletedDateTime?.LocalDateTime;
            resolvedTask.createdDateTime = tw.CreatedDateTime?.LocalDateTime;
            resolvedTask.dueDateTime = tw.DueDateTime?.LocalDateTime;
            resolvedTask.id = tw.Id;
            resolvedTask.startDateTime = tw.StartDateTime?.LocalDateTime;
            resolvedTask.title = tw.Title;

            resolvedTask.planId = planDetail.PlanID;
            resolvedTask.planName = planDetail.DisplayName;
            resolvedTask.previewType = (int)tw.PreviewType.Value;

            // Assignee and assigner names are joined with ";" in dictionary order. Only the
            // assigners are passed through Distinct, so two assignees both assigned by C give
            // assignedTo "A;B" and assignedBy "C".
            if (tw.Assignments != null && tw.Assignments.Count > 0)
            {
                List<string> assignedTo = new List<string>();
                List<string> assignedBy = new List<string>();

                foreach (var item in tw.Assignments)
                {
                    // GetUserName returns the raw id when the user is not in the list, so unknown
                    // people still show up as their id.
                    var value = GetUserName(item.Key, users);
                    assignedTo.Add(value);

                    value = GetUserName(item.Value.AssignedBy.User.Id, users);
                    assignedBy.Add(value);
                }
                resolvedTask.assignedTo = string.Join(";", assignedTo.ToArray());
                resolvedTask.assignedBy = string.Join(";", assignedBy.Distinct().ToArray());
            }
            resolvedTask.createdBy = GetUserName(tw.CreatedBy.User.Id, users);

            if (tw.CompletedBy != null)
            {
                resolvedTask.completedBy = GetUserName(tw.CompletedBy.User.Id, users);
            }

            if (!string.IsNullOrEmpty(tw.BucketId))
            {
                // The bucketId field receives the bucket's display name, not its id. It stays
                // unset when no bucket in the plan matches.
                var bucket = planDetail.Buckets.Where(x => x.Id.Equals(tw.BucketId)).FirstOrDefault();
                if (bucket != null)
                {
                    resolvedTask.bucketId = bucket.Name;
                }
            }


            {
                // Maps 0 to NotStarted, 1–99 to InProgress and 100 to Completed. Any other value
                // leaves Progress unset.
                if (tw.PercentComplete == 0)
                {
                    resolvedTask.Progress = PlannerAddIn.Consent.Status.NotStarted.ToString();
                }
                else if (tw.PercentComplete > 0 && tw.PercentComplete < 100)
                {
                    resolvedTask.Progress = PlannerAddIn.Consent.Status.InProgress.ToString();
                }
                else if (tw.PercentComplete == 100)
                {
                    resolvedTask.Progress = PlannerAddIn.Consent.Status.Completed.ToString();
                }

                // Priority bands are ≤1 Urgent, 2–4 Important, 5–7 Medium and 8–9 Low, so a
                // priority of 5 gives Medium. A value of 10 or more leaves the label unset, while
                // PriorityNumber below still keeps the raw number.
                if (tw.Priority <= 1)
                {
                    resolvedTask.Priority = PlannerAddIn.Consent.Priority.Urgent.ToString();
                }
                else if (tw.Priority > 1 && tw.Priority < 5)
                {
                    resolvedTask.Priority = PlannerAddIn.Consent.Priority.Important.ToString();

                }
                else if (tw.Priority > 4 && tw.Priority < 8)
                {
                    resolvedTask.Priority = PlannerAddIn.Consent.Priority.Medium.ToString();

                }
                else if (tw.Priority > 7 && tw.Priority < 10)
                {
                    resolvedTask.Priority = PlannerAddIn.Consent.Priority.Low.ToString();
                }
                resolvedTask.PriorityNumber = tw.Priority;
            }
            // The raw description, including any custom field block, is kept as is. The parsed
            // values are copied into a Hashtable on the next line.
            resolvedTask.description = tdw?.Description;
            resolvedTask.customFields = new Hashtable(GetCustomFieldValuesFromDescription(tdw?.Description, planDetail.CustomFields));
            // All six categories are added together in a fixed colour order, and only when both
            // the task's applied categories and the project detail exist. A category the task has
            // no value for gets Status false.
            if (tw.AppliedCategories != null && planDetail.ProjectDetail != null)
            {
                resolvedTask.categories.Add(
                    new TaskCategory
                    {
                        Id = "category1",
                        Map = "Red",
                        Name = planDetail.ProjectDetail.CategoryDescriptions.Category1,
                        Status = tw.AppliedCategories.Category1 == null ? false : tw.AppliedCategories.Category1.Value
                    });

                resolvedTask.categories.Add(
                    new TaskCategory
                    {
                        Id = "category2",
                        Map = "Orange",
                        Name = planDetail.ProjectDetail.CategoryDescriptions.Category2,
                        Status = tw.AppliedCategories.Category2 == null ? false : tw.AppliedCategories.Category2.Value
                    });

                resolvedTask.categories.Add(
                    new TaskCategory
                    {
                        Id = "category3",
                        Map = "Yellow",
                        Name = planDetail.ProjectDetail.CategoryDescriptions.Category3,
                        Status = tw.AppliedCategories.Category3 == null ? false : tw.AppliedCategories.Category3.Value
                    });

                resolvedTask.categories.Add(
                    new TaskCategory
                    {
                        Id = "category4",
                        Map = "Green",
                        Name = planDetail.ProjectDetail.CategoryDescriptions.Category4,
                        Status = tw.AppliedCategories.Category4 == null ? false : tw.AppliedCategories.Category4.Value
                    });

                resolvedTask.categories.Add(
                   new TaskCategory
                   {
                       Id = "category5",
                       Map = "Blue",
                       Name = planDetail.ProjectDetail.CategoryDescriptions.Category5,
                       Status = tw.AppliedCategories.Category5 == null ? false : tw.AppliedCategories.Category5.Value
                   });

                resolvedTask.categories.Add(
                    new TaskCategory
                    {
                        Id = "category6",
                        Map = "Purple",
                        Name = planDetail.ProjectDetail.CategoryDescriptions.Category6,
                        Status = tw.AppliedCategories.Category6 == null ? false : tw.AppliedCategories.Category6.Value
                    });

            }

            resolvedTask.checklistItemCount = tw.ChecklistItemCount;
            resolvedTask.activeChecklistItemCount = tw.ActiveChecklistItemCount;

            // Checklist items are copied in dictionary order, and their keys are dropped.
            if (tdw != null && tdw.Checklist != null)
            {
                foreach (var item in tdw.Checklist)
                {
                    resolvedTask.checklist.Add(item.Value);
                }
            }
            if (tdw != null && tdw.References != null)
            {
                // References keep their dictionary keys. The field is replaced with a fresh
                // dictionary rather than added to.
                resolvedTask.attachments = new Dictionary<string, PlannerExternalReference>();
                foreach (var item in tdw.References)
                {
                    resolvedTask.attachments[item.Key] = item.Value;
                }
            }
            // Advanced settings are loaded on every call, and comments are built only when syncing
            // comments is switched on and there is at least one post.
            if (PM_AdvancedSettings.Load().SyncTaskComments && posts != null && posts.Count > 0)
            {
                try
                {

                    // Newest first, so posts[0] below is the latest post used for LastComment.
                    posts = posts.OrderByDescending(p => p.CreatedDateTime).ToList();
                    string comments = string.Empty;
                    foreach (var post in posts)
                    {
                        var cmt = "[" + post.From.EmailAddress.Name + " (" + post.CreatedDateTime.Value.ToString() + ")]: " + post.Body.Content;
                        // Posts are joined with "&#10;", the same separator used in the custom
                        // fields block.
                        comments = string.IsNullOrEmpty(comments) ? cmt : comments + "&#10;" + cmt;
                    }
                    // Only the latest comment uses this fixed date format. The entries in Comments
                    // use the default ToString of CreatedDateTime.
                    resolvedTask.LastComment = "[Last Comment by " + posts[0].CreatedDateTime.Value.ToString("dd/MM/yyyy HH:mm:ss zzz") + " by " + posts[0].From.EmailAddress.Name + "]: " + posts[0].Body.Content;
                    // Tags are stripped after the text is assembled, so markup in any post body is
                    // removed from the joined result. Any exception leaves LastComment and
                    // Comments unset and is only logged.
                    resolvedTask.LastComment = ConvertHtmlToPlainText(resolvedTask.LastComment);
                    resolvedTask.Comments = ConvertHtmlToPlainText(comments);
                }
                catch (Exception ex)
                {
                    Log.Info("Unbable to load post Info" + Common.GetDetailedMsg(ex));
                }
            }

            return resolvedTask;
        }

		/// <summary>
		/// A copy of source made through its JSON, so changes to either leave the other as it is.
		/// </summary>
		public static void CopyObject<T>(T source, ref T target)
		{
			// A null source yields default(T). Only what Json.NET serializes and deserializes is
			// carried over to the target.
			target = source == null ? default(T) : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
		}

		/// <summary>
		/// The custom field settings of a plan kept in a description (the part from the "### ### ###"
		/// marker that PlannerCustomSettings writes), or null when the description holds none.
		/// </summary>
		public static string GetColumnSettingsFromDescription(string description)
		{
			// A null description gives -1 and so returns null. The returned text starts at the
			// first marker and includes the marker itself.
			int start = description?.IndexOf("### ### ###") ?? -1;
			return start < 0 ? null : description.Substring(start);
		}

		/// <summary>
		/// This method is used to get the Description without the Custom Fields
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetCustomFieldResolvedDescription(string description)
		{
			string resolvedDescription = string.Empty;
			if (!string.IsNullOrEmpty(description))
			{
				// Everything from the first custom field indicator onward is cut off and the rest
				// is trimmed. For example, "Notes " + indicator + "a:1" gives "Notes". A null or
				// empty description gives an empty string.
				if (description.IndexOf(Common.CustomFieldsStartIndicator) > -1)
				{
					resolvedDescription = description.Remove(description.IndexOf(Common.CustomFieldsStartIndicator)).Trim();
				}
				else
				{
					resolvedDescription = description.Trim();
				}
			}
			return resolvedDescription;
		}


		/// <summary>
		/// This method is used to load the Custom Fields from the Description
		/// </summary>
		/// <param name="description">Task Description</param>
		/// <param name="customFields">Collection of All custom fields from project</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Dictionary<string, object> GetCustomFieldValuesFromDescription(string description, List<CustomField> customFields)
        {
            // Always returns a dictionary. It is empty when the description or field list is null,
            // when no block is found, or when parsing fails.
            Dictionary<string, object> customFieldVal = new Dictionary<string, object>();
            if (description != null && customFields != null)
            {
                try
                {
                    if (description.IndexOf(Common.CustomFieldsStartIndicator) > -1)
                    {
                        // The text after the last marker is taken as the data. For "Notes" +
                        // indicator + "a:1&#10;b:2&#10;", the pieces are "Notes" and
                        // "a:1&#10;b:2&#10;", and the second is used.
                        var customFieldsStr = description.Split(new string[] { Common.CustomFieldsStartIndicator }, StringSplitOptions.RemoveEmptyEntries);
                        if (customFieldsStr.Length > 0)
                        {
                            var data = customFieldsStr[customFieldsStr.Length - 1];
                            try
                            {
                                //Deserialize custom field key value pair with values
                                customFieldVal = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
                            }
                            catch (Exception ex)
                            {
                                customFieldVal = new Dictionary<string, object>();
                                // Splitting with RemoveEmptyEntries drops the empty piece after
                                // the trailing "&#10;" that the writer adds. Entries with no colon
                                // are skipped.
                                foreach (var f in data.Split(new string[] { "&#10;" }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (f.IndexOf(':') > -1)
                                    {
                                        try
                                        {
                                            // The key is the text before the first colon and the
                                            // value is everything after it. So "t:10:30" gives key
                                            // "t" and value "10:30". A repeated key overwrites the
                                            // earlier value.
                                            string key = f.Substring(0, f.IndexOf(':'));
                                            string val = f.Substring(f.IndexOf(':') + 1);
                                            var cf = customFields.FirstOrDefault(i => i.Id.Equals(key.Trim()));
                                            // For fields declared as DateTime, the value is
                                            // wrapped in quotes and read as a JSON date string,
                                            // mirroring how the writer serializes dates. If that
                                            // fails, the trimmed string is kept instead.
                                            if (cf != null && cf.FieldSetting != null && cf.FieldSetting.FieldType == "DateTime")
                                            {
                                                try
                                                {
                                                    customFieldVal[key.Trim()] = JsonConvert.DeserializeObject<DateTime>(@"""" + val.Trim() + @"""");
                                                }
                                                catch
                                                {
                                                    customFieldVal[key.Trim()] = val.Trim();
                                                }
                                            }
                                            else
                                            {
                                                customFieldVal[key.Trim()] = val.Trim();
                                            }
                                        }
                                        catch (Exception iex)
                                        {
                                            Log.Info("Unable to Split Custom Fields, Loading custom fields as string" + Common.GetDetailedMsg(iex));
                                        }
                                    }
                                }
                                // Logged after the fallback completes, whether or not any entry
                                // was parsed.
                                Log.Info("Custom Field type is object, Error while accessing Values, need change in code to access custom fields object serialized values" + Common.GetDetailedMsg(ex));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Info("Custom Field type is object, Error while accessing Values, need change in code to access custom fields object serialized values" + Common.GetDetailedMsg(ex));
                }
            }
            // A JSON body of "null" deserializes to null, which is replaced here so callers always
            // get a dictionary.
            if (customFieldVal == null)
            {
                customFieldVal = new Dictionary<string, object>();
            }
            return customFieldVal;
        }

        /// <summary>
        /// This method is used to set the Custom Field in Task Description
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SetCustomFieldValuesInDescription(string description, Dictionary<string, object> customFields)
        {

            string resolvedDescription = description;
            // A null or empty dictionary returns the description unchanged, so a null description
            // stays null in that case.
            if (customFields != null && customFields.Count > 0)
            {
                resolvedDescription = resolvedDescription ?? string.Empty;
                List<string> customFieldsStr = new List<string>();
                string joinedStr;
                foreach (var item in customFields)
                {
                    string val = "";
                    // A null value is written as an empty string after the colon, and the reader
                    // gives it back as an empty string.
                    if (item.Value != null)
                    {
                        if (item.Value is DateTime)
                        {
                            // Dates are written in Json.NET's string form with the quotes trimmed,
                            // so the reader can put the quotes back and deserialize them.
                            val = JsonConvert.SerializeObject(item.Value).Trim('"');
                        }
                        else
                        {
                            val = item.Value.ToString().Trim();
                        }

                    }
                    customFieldsStr.Add(item.Key + ":" + val);
                }
                // The layout is the marker, then the entries joined by "&#10;", then a trailing
                // "&#10;". It must stay in step with the reader in
                // GetCustomFieldValuesFromDescription and with GetCustomFieldResolvedDescription.
                joinedStr = Common.CustomFieldsStartIndicator + string.Join("&#10;", customFieldsStr) + "&#10;";
                // The combined length is capped at 32768. The block is kept whole and the
                // description is cut to fit. For example, with a 200-character block and a
                // 32700-character description, the description is cut to 32558, for a total of
                // 32758.
                if ((resolvedDescription.Length + joinedStr.Length) >= 32768)
                {
                    int desclength = 32768 - joinedStr.Length - 10;
                    resolvedDescription = resolvedDescription.Remove(desclength);
                }
                // The block is appended to whatever text is passed in. Because the reader takes
                // the text after the last marker, the newest block wins when an older one is still
                // present.
                resolvedDescription += joinedStr;     
            }
            return resolvedDescription;
        }


        /// <summary>
        /// This Method is used to Get User Name by Id
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetUserName(string userId, List<User> users)
        {
            // Linear search by exact id, which costs one pass over the user list per lookup.
            var user = users.FirstOrDefault(a => a.Id.Equals(userId));
            if (user == null)
            {
                return userId;
            }
            return user.DisplayName;
        }

		/// <summary>
		/// This method is used to attempt conversion of HTML to plain text
		/// </summary>
		/// <param name="htmlText">HTML text to be converted.</param>
		/// <returns>Plain Text</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ConvertHtmlToPlainText(string htmlText)
        {
            // Everything from the first "<img" onward is dropped, including any text after the
            // image.
            int imageTagIdx = htmlText.IndexOf("<img");
            if (imageTagIdx >= 0)
            {
                htmlText = htmlText.Remove(imageTagIdx);
            }

            // The inner pattern removes tags lazily, across newlines too. The outer pattern, in
            // Multiline mode, removes whitespace-only lines together with their newline and every
            // carriage return, and the result is then trimmed.
            return Regex.Replace(Regex.Replace(htmlText, @"<(.|\n)*?>", string.Empty), @"^\s*$\n|\r", string.Empty, RegexOptions.Multiline).Trim();
        }
    }
}
