/*
 * Runs the add-in's bulk Planner operations against Microsoft Graph through the PlannerLib
 * GraphApi wrapper: importing spreadsheet rows as tasks, updating, deleting, copying or moving
 * tasks, changing one field across many tasks, adding buckets, editing plan membership and
 * creating plans. The batch methods walk their input one item at a time, build a status dictionary
 * keyed by Constants_Headers names, append it to a running result list and hand that list to the
 * caller's delegate as they go, so the caller can show partial progress. The import and copy paths
 * reset static caches of plans, plan details, buckets and members, and helper methods fill those
 * caches on first use for each plan ID. Cancellation comes from the static ActionThreadCancelled
 * flag in the import, update, change and copy paths, and from the callback info's IsProcessStopped
 * in the per-field actions. Most per-item failures are caught and become that item's status text,
 * so the batch continues.
 */
using Microsoft.Graph;
using PlannerAddIn.Consent;
using PlannerLib;
using PlannerLib.BE;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using log4net;
using Newtonsoft.Json.Linq;

namespace PlannerAddIn.BE
{
	public class PlannerManager
	{
		#region Regions

		/// <summary>
		/// Read between steps by ImportTasks, UpdateTasks, UpdateTaskChanges and CopyorMoveTasks,
		/// and by UpdateStatus to suppress progress messages. Nothing in this class sets it back to
		/// false, so while it stays true those loops stop at their first check.
		/// </summary>
		public static bool ActionThreadCancelled = false;

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Plans known to the current import. ImportTasks replaces the list at start and fills it
		/// from GetPlanW, GetAllPlans or newly created plans.
		/// </summary>
		private static List<Consent.Plan> _allPlans = new List<Consent.Plan>();

		/// <summary>
		/// Plan details (which carry the category names) cached by plan ID. UpdateImportCategories
		/// and GetResolvedTaskWrapper fill it, and ImportTasks and CopyorMoveTasks reset it.
		/// </summary>
		private static List<PlannerPlanDetails> _allPlanDetails = new List<PlannerPlanDetails>();

		/// <summary>
		/// Bucket lists cached by plan ID. AddOrUpdateTask and ResolveTargetBucket append each
		/// bucket they create, so a later row naming the same bucket finds it instead of creating
		/// it again.
		/// </summary>
		private static Dictionary<string, List<PlannerBucket>> _allBuckets = new Dictionary<string, List<PlannerBucket>>();

		/// <summary>
		/// Group members cached by plan ID, used to resolve assignee names in ImportTasks and to
		/// build resolved task views. It is reset by ImportTasks and CopyorMoveTasks.
		/// </summary>
		private static Dictionary<string, IEnumerable<User>> _allMembers = new Dictionary<string, IEnumerable<User>>();

		#endregion

		#region Import Task

		/// <summary>
		/// Turns spreadsheet rows into Planner tasks. For each row it finds the plan, optionally
		/// creates it, resolves assignees against the plan group's members, and then creates or
		/// updates the task through AddOrUpdateTask. A row without a task ID creates a new task,
		/// and a row with one updates the matching task in that plan. Each row's status dictionary
		/// is appended to the result, and the whole list is sent to the callback after every row.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> ImportTasks(List<Dictionary<string, string>> tasks, ActionUpdateDelegate _callback)
		{
			Log.Info((tasks.Count));

			// set return object
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			// set global lists
			_allBuckets = new Dictionary<string, List<PlannerBucket>>();
			_allMembers = new Dictionary<string, IEnumerable<User>>();

			// Read once per run. When set, a row that names an unknown plan and gives no plan ID
			// triggers plan creation.
			bool AddIfPlanNotExists = PM_AdvancedSettings.Load().CreateNewPlanIfNotExists;
			_allPlans = new List<Consent.Plan>();

			// Guards the single bulk GetAllPlans call. It runs only the first time a row names a
			// plan, without an ID, that is not already in _allPlans.
			bool loadPlanFromMyPlan = false;
			_allPlanDetails = new List<PlannerPlanDetails>();

			// cache of the tasks of each plan
			Dictionary<string, IEnumerable<PlannerTask2>> planTasks = new Dictionary<string, IEnumerable<PlannerTask2>>();

			// maintain a list of created plans with errors
			Dictionary<string, string> errored_create_plans = new Dictionary<string, string>();

			#region Retrieve tasks from the excel
			// Reverses the caller's list in place, so rows are processed and reported last to
			// first and the caller's list stays reversed afterwards. CreatePlanForImportTask reads
			// this same list.
			tasks.Reverse();
			foreach (Dictionary<string, string> task in tasks)
			{
				if (ActionThreadCancelled)
				{
					break;
				}
				// Rows whose plan cell is blank after trimming, or which lack the task column, are
				// skipped and get no status entry.
				if (!string.IsNullOrEmpty(task[Constants_Headers.PlanHeader].Trim()) && task.ContainsKey(Constants_Headers.TaskHeader))
				{
					// Declare variables to be used later on
					string plan = task[Constants_Headers.PlanHeader].Trim(),
						   bucket = task[Constants_Headers.BucketHeader].Trim(),
						   percentComplete = (task.ContainsKey(Constants_Headers.PercentCompleteHeader)) ? task[Constants_Headers.PercentCompleteHeader].Trim() : string.Empty,
						   priority = (task.ContainsKey(Constants_Headers.PriorityHeader)) ? task[Constants_Headers.PriorityHeader].Trim() : string.Empty,
						   taskId = (task.ContainsKey(Constants_Headers.TaskIdHeader)) ? task[Constants_Headers.TaskIdHeader].Trim() : string.Empty,
						   planId = (task.ContainsKey(Constants_Headers.PlanIdHeader)) ? task[Constants_Headers.PlanIdHeader].Trim() : string.Empty;

					// define the status object and set defaults
					Dictionary<string, object> taskStat = new Dictionary<string, object>();


					taskStat[Constants_Headers.TaskHeader] = task[Constants_Headers.TaskHeader];
					taskStat[Constants_Headers.PlanHeader] = plan;
					taskStat[Constants_Headers.BucketHeader] = bucket;


					#region Plan
					// Without a plan ID, a cached plan matches by display name, ignoring case.
					// With a plan ID only the ID can match, so a row with an unknown ID is not
					// matched by its name.
					Consent.Plan selectedPlan = _allPlans.Where(w => (string.IsNullOrEmpty(planId) && w.DisplayName.Equals(plan, StringComparison.OrdinalIgnoreCase)) || w.PlanId.Equals(planId)).FirstOrDefault();
					if (selectedPlan == null)
					{
						if (!(string.IsNullOrEmpty(planId)))
						{
							UpdateStatus("Fetching plan details for " + plan + "...", _callback);
							// A null result leaves selectedPlan null, and the row gets the "with
							// ID ... does not exist" status below, because plan creation is only
							// tried for rows without an ID.
							selectedPlan = PlannerLib.Consent.GraphApi.GetPlanW(planId);
							if (selectedPlan != null)
								_allPlans.Add(selectedPlan);
						}
						else
						{
							// else load all plans only once
							if (!loadPlanFromMyPlan)
							{
								StatusCallBackInfo externalstatusinfo = new StatusCallBackInfo()
								{
									CallBackSource = _callback,
									StatusUpdateDelegate = new StatusUpdateDelegate(UpdateProgressStatus)
								};
								// GetAllPlans receives the creation setting and a status bridge
								// whose delegate, UpdateProgressStatus, forwards its messages to
								// this run's callback.
								_allPlans = PlannerLib.Consent.GraphApi.GetAllPlans(AddIfPlanNotExists, externalstatusinfo);
								loadPlanFromMyPlan = true;

								// After this single fetch, later rows without an ID are matched
								// only against _allPlans, which also gains any plan created below.
								selectedPlan = _allPlans.Where(w => (string.IsNullOrEmpty(planId) && w.DisplayName.Equals(plan, StringComparison.OrdinalIgnoreCase)) || w.PlanId.Equals(planId)).FirstOrDefault();
							}
						}
					}

					if (selectedPlan == null)
					{
						// A plan is created only when the setting allows it and the row gave no
						// plan ID.
						if (AddIfPlanNotExists && string.IsNullOrEmpty(planId))
						{
							// Check if a plan object with the same name failed to be created previously.
							if (errored_create_plans.ContainsKey(plan))
							{
								// A name whose creation already failed reuses the first error text
								// instead of calling Graph again.
								taskStat[Constants_Headers.StatusHeader] = errored_create_plans[plan];
							}
							else
							{
								string message = string.Empty;

								// Check whether actions were cancelled
								if (ActionThreadCancelled)
								{
									// A cancelled run leaves this row out of the result, and the
									// next iteration then breaks at the loop's top check.
									continue;
								}
								// Attempt to create a plan object with the specified name
								Consent.Plan newPlan = CreatePlanForImportTask(plan, tasks, _callback, out message);

								// On success the new plan joins _allPlans, so later rows with the
								// same name match it in the name lookup above.
								if (newPlan != null)
								{
									_allPlans.Add(newPlan);
									selectedPlan = newPlan;
								}
								else
								{
									// No need to attempt again and again for the same name
									errored_create_plans[plan] = message;

									taskStat[Constants_Headers.StatusHeader] = message;
								}
							}
						}
						else
						{
							taskStat[Constants_Headers.StatusHeader] = string.IsNullOrEmpty(planId) ? "An Office 365 plan " + plan + " does not exist" : "An Office 365 plan " + plan + " with ID " + planId + " does not exist.";
						}
					}
					#endregion

					if (selectedPlan != null)
					{
						try
						{
							// Check whether process is cancelled
							if (ActionThreadCancelled)
							{
								continue;
							}

							List<string> userNotFound = new List<string>();
							PlannerTask2 taskWrapper = null;
							PlannerTaskDetails taskDetail = null;
							// The first lookup by task ID loads every task of the plan and caches
							// them in planTasks, so many rows in the same plan cost a single
							// fetch.
							if (!string.IsNullOrEmpty(taskId))
							{
								if (!planTasks.ContainsKey(selectedPlan.PlanId))
								{
									UpdateStatus("Fetching all tasks in " + selectedPlan.DisplayName + "...", _callback);
									planTasks[selectedPlan.PlanId] = PlannerLib.Consent.GraphApi.GetTasks(selectedPlan.PlanId, null);
								}
								taskWrapper = planTasks[selectedPlan.PlanId].FirstOrDefault(f => f.Id.Equals(taskId));
							}

							if (!string.IsNullOrEmpty(taskId) && taskWrapper == null)
							{
								// An ID that is not present in the plan yields only a status, and
								// no task is created for that row.
								taskStat[Constants_Headers.StatusHeader] = "A task with ID " + taskId + "...";
							}
							else
							{
								// Check whether process is cancelled
								if (ActionThreadCancelled)
								{
									continue;
								}

								List<Microsoft.Graph.User> users = new List<Microsoft.Graph.User>();

								// The assign cell is split on semicolons, and each name is matched
								// case-insensitively against the display name, mail or user
								// principal name of the plan group's members. Names that do not
								// match are reported on a status line instead of failing the row.
								// For example, "Ann;Bob;Zed" with only Ann and Bob in the group
								// assigns two users and reports Zed.
								if (task.ContainsKey(Constants_Headers.AssignToHeader) && !string.IsNullOrEmpty(task[Constants_Headers.AssignToHeader]))
								{
									taskStat[Constants_Headers.AssignToHeader] = task[Constants_Headers.AssignToHeader].Trim();
									if (!_allMembers.ContainsKey(selectedPlan.PlanId))
									{
										UpdateStatus("Fetching all members in " + selectedPlan.DisplayName + "...", _callback);
										// Members are fetched by the plan's group ID but cached
										// under the plan ID, which is the key every other member
										// lookup in this class uses.
										_allMembers[selectedPlan.PlanId] = PlannerLib.Consent.GraphApi.GetGroupMembers(selectedPlan.GroupId, null);
									}
									IEnumerable<User> allMembers = _allMembers[selectedPlan.PlanId];
									string[] userArr = task[Constants_Headers.AssignToHeader].Trim().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
									for (int i = 0; i < userArr.Length; i++)
									{
										// Shadow copy for LINQ closures
										string user = userArr[i];

										// Try to find the user by display name, mail or principal name
										User newUser = allMembers.Where(m => (m.DisplayName != null && m.DisplayName.Equals(user, StringComparison.OrdinalIgnoreCase))
											|| (m.Mail != null && m.Mail.Equals(user, StringComparison.OrdinalIgnoreCase))
											|| (m.UserPrincipalName != null && m.UserPrincipalName.Equals(user, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();
										if (newUser != null)
										{
											users.Add(newUser);
										}
										else
										{
											userNotFound.Add(user);
										}
									}
								}

								// Check whether process is cancelled
								if (ActionThreadCancelled)
								{
									continue;
								}

								taskStat[Constants_Headers.PlanIdHeader] = selectedPlan.PlanId;

								// Captured before the call, because AddOrUpdateTask replaces
								// taskWrapper through its ref parameter with the created or
								// updated task.
								bool isExistingTask = taskWrapper != null;
								// Every column key read here must exist in the row. A missing one
								// throws KeyNotFoundException, which the catch below turns into
								// the row's status.
								List<string> taskResult = AddOrUpdateTask(task[Constants_Headers.TaskHeader], ref taskWrapper, out taskDetail, selectedPlan, bucket, percentComplete, priority, task[Constants_Headers.TaskDescriptionHeader], users, task[Constants_Headers.StartDateHeader], task[Constants_Headers.DueDateHeader], task[Constants_Headers.CategoriesHeader], task[Constants_Headers.ChecklistHeader], task[Constants_Headers.AttachmentsHeader], task[Constants_Headers.ShowOnCardHeader], _callback);

								taskStat[Constants_Headers.ResultHeader] = taskWrapper;
								taskStat[Constants_Headers.DetailsHeader] = taskDetail;

								if (taskWrapper != null)
								{
									// The resolved view is stored under UpdatedTaskHeader for an
									// existing task and under ChangesHeader for a new one.
									string resolvedKey = isExistingTask ? Constants_Headers.UpdatedTaskHeader : Constants_Headers.ChangesHeader;
									taskStat[resolvedKey] = GetResolvedTaskWrapper(selectedPlan, taskWrapper, taskDetail, new List<Post>());
								}

								if (userNotFound.Count > 0)
								{
									taskResult.Add("An office 365 user for " + string.Join(";", userNotFound.ToArray()));
								}

								// When any warning follows the first message, " successfully" is
								// removed from it. For example, ["Task successfully created",
								// "Checklist failed ..."] becomes "Task created\nChecklist failed
								// ...".
								if (taskResult.Count > 1)
								{
									taskResult[0] = taskResult[0].Replace(" successfully", "");
								}

								taskStat[Constants_Headers.StatusHeader] = string.Join("\n", taskResult);
							}
						}
						catch (Exception ex)
						{
							// Errors from AddOrUpdateTask arrive here already worded with ",
							// skipped importing the task".
							taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
							Log.Error(ex);
						}
					}
					rslt.Add(taskStat);
					// The callback receives the same growing list object each time.
					_callback.Invoke(new ActionResultInfo() { ResultInfo = rslt });
				}

			}
			#endregion

			Log.Info((rslt.Count));

			return rslt;
		}

		/// <summary>
		/// Creates or patches one task and then its details, returning status messages whose first
		/// entry reports the create or update. The order is: resolve the bucket (from cache or by
		/// creating it), send the task, fetch its details, then apply categories, description and
		/// checklist, attachments and preview. Each step replaces task or taskDetail only when it
		/// returns a non-null result. Failures in the later steps become extra messages, while
		/// failure of the bucket or of the task itself throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static List<string> AddOrUpdateTask(string title, ref PlannerTask2 task, out PlannerTaskDetails taskDetail, Consent.Plan selectedPlan, string bucket, string progress, string priority, string description, List<Microsoft.Graph.User> users, string startDate, string dueDate, string categories, string checklist, string attachments, string showOnCard, ActionUpdateDelegate _callback)
		{
			Log.Info((title));

			List<string> rslt = new List<string>();
			taskDetail = null;
			try
			{
				// Buckets are fetched once per plan per run.
				if (!_allBuckets.ContainsKey(selectedPlan.PlanId))
				{
					UpdateStatus("Fetching all buckets in " + selectedPlan.DisplayName + "...", _callback);
					List<PlannerBucket> allBuckets = PlannerLib.Consent.GraphApi.GetBuckets(selectedPlan.PlanId);
					if (allBuckets != null)
						_allBuckets[selectedPlan.PlanId] = allBuckets;
				}
				// Add Bucket if it doesn't exist based on users input
				PlannerBucket selectedBucket = _allBuckets[selectedPlan.PlanId]?.Where(w => w.Name.Equals(bucket, StringComparison.OrdinalIgnoreCase))?.FirstOrDefault();
				// A bucket is matched by name, ignoring case. When none matches, it is created
				// under the typed name and appended to the cache.
				if (selectedBucket == null)
				{
					UpdateStatus("Bucket " + bucket + " is missing from " + selectedPlan.DisplayName + ".", _callback);
					selectedBucket = PlannerLib.Consent.GraphApi.AddBucket(new PlannerBucket() { Name = bucket, PlanId = selectedPlan.PlanId, OrderHint = "  !" });
					if (selectedBucket != null)
						_allBuckets[selectedPlan.PlanId]?.Add(selectedBucket);
				}

				if (selectedBucket != null)
				{
					PlannerTask2 taskInfo = new PlannerTask2();

					// PlanId is sent only for a new task, so an update patch leaves the task's
					// plan unchanged.
					if (task == null)
					{
						taskInfo.PlanId = selectedPlan.PlanId;
					}

					taskInfo.BucketId = selectedBucket.Id;
					taskInfo.Title = title;
					// Progress and priority text are converted by Common helpers, and blank cells
					// leave those fields out of the patch.
					if (!string.IsNullOrEmpty(progress))
						taskInfo.PercentComplete = Common.GetPercentComplete(progress);
					if (!string.IsNullOrEmpty(priority))
						taskInfo.Priority = Common.GetPriorityNumber(priority);
					// SetAssignments receives both the current assignments, which are null for a
					// new task, and the resolved user IDs.
					taskInfo.SetAssignments(task?.Assignments, (users != null ? users.Select(u => u.Id).ToList() : null));
					// Dates are parsed with DateTime.Parse in the current culture and then passed
					// to GetUtcDateWithOutTime. An unparsable cell throws, and the whole row is
					// reported as skipped.
					if (!string.IsNullOrEmpty(startDate))
						taskInfo.StartDateTime = OutlookItemExtension.GetUtcDateWithOutTime(DateTime.Parse(startDate));
					if (!string.IsNullOrEmpty(dueDate))
						taskInfo.DueDateTime = OutlookItemExtension.GetUtcDateWithOutTime(DateTime.Parse(dueDate));

					UpdateStatus("Updating task details in Office 365 for " + taskInfo.Title + "...", _callback);
					if (task != null)
					{
						taskInfo = PlannerLib.Consent.GraphApi.UpdateTask(task, taskInfo, true);
					}
					else
					{
						taskInfo = PlannerLib.Consent.GraphApi.AddTask(taskInfo);
					}

					if (taskInfo != null)
					{
						// The wording depends on whether a task came in, that is, whether this
						// call updated or created.
						rslt.Add((task != null) ? "Task successfully updated" : "Task successfully created");

						// GetTaskDetailForNewTask is used for updates too, and its result is the
						// base for all the detail patches that follow.
						taskDetail = PlannerLib.Consent.GraphApi.GetTaskDetailForNewTask(taskInfo.Id);
						// From here on, task is the server's version, and the caller receives it
						// through the ref parameter.
						task = taskInfo;

						if (taskDetail != null)
						{
							// Update categories
							if (!string.IsNullOrEmpty(categories))
							{
								// A failed category step returns null and keeps the previous task,
								// and its message has already been added to rslt.
								PlannerTask2 updatedTask = UpdateImportCategories(selectedPlan, task, categories, ref rslt);
								task = (updatedTask != null) ? updatedTask : task;
							}

							// Update description and Checklist
							if (!string.IsNullOrEmpty(description) || !string.IsNullOrEmpty(checklist))
							{
								// The current checklist is passed so that listed items without an
								// explicit state keep their checked state.
								PlannerChecklistItems newChecklist = GetChecklist(checklist, ref rslt, taskDetail.Checklist);
								PlannerTaskDetails updatedTaskDetail = UpdateDescriptionNChecklist(taskDetail, description, newChecklist, ref rslt);
								taskDetail = (updatedTaskDetail != null) ? updatedTaskDetail : taskDetail;
							}

							// Update attachments
							if (!string.IsNullOrEmpty(attachments))
							{
								PlannerTaskDetails updatedTaskDetail = UpdateAttachments(selectedPlan, attachments, taskDetail, ref rslt);
								taskDetail = (updatedTaskDetail != null) ? updatedTaskDetail : taskDetail;
							}

							try
							{
								if (taskDetail != null)
								{
									// Preview is applied last because UpdateDescriptionNChecklist
									// sends NoPreview in its patch. A blank cell also means
									// NoPreview, and a call is made only when the wanted value
									// differs from the current one.
									PlannerTaskDetails detail = new PlannerTaskDetails() { PreviewType = PlannerPreviewType.NoPreview };
									if (!string.IsNullOrEmpty(showOnCard))
									{
										detail.PreviewType = Common.GetPreviewType(showOnCard);
									}
									if (taskDetail.PreviewType != detail.PreviewType)
									{
										taskDetail = PlannerLib.Consent.GraphApi.UpdateTaskDetails(taskDetail, detail);
									}
									task.PreviewType = taskDetail.PreviewType;
								}
							}
							catch (Exception ex)
							{
								Log.Error("Attempt to update task details may have failed: The reason could be server is not returning correct value to our get task details API.");
								Log.Error(ex);
							}
						}
						else
						{
							rslt.Add("Unable to update the attachments, description and checklist due to GetTaskDetail function error, if the error still exists after retrying, please see troubleshooting steps in User Guide or contact support@helpdesk.example for further assistance.");
						}
					}
					else
					{
						// Reaches the outer catch below, like every other failure in this method.
						throw new Exception("Failed to create the task");
					}
				}
				else
				{
					throw new Exception("Failed to create bucket " + bucket + " in the plan");
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				string errMsg = Common.GetDetailedMsg(ex);

				// handle comments when daily quota limit exceeds
				if (errMsg.ToLower().Contains("message_restricted"))
				{
					throw new Exception(errMsg);
				}

				throw new Exception(string.Format("{0}, skipped importing the task", errMsg));
			}

			return rslt;
		}

		#endregion

		#region Update Task


		/// <summary>
		/// Updates existing tasks from rows that carry a task ID, plan ID, plan name and title.
		/// Rows missing any of these get no status entry. Each task is fetched by ID and patched
		/// with the title and any non-blank bucket ID, progress, assignee IDs and dates, and then
		/// its description and checklist are patched. Unlike ImportTasks, assignees are given
		/// directly as user IDs separated by semicolons, no bucket or plan is created, and the
		/// caches are not touched.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateTasks(List<Dictionary<string, string>> tasks, ActionUpdateDelegate _callback)
		{
			Log.Info((tasks.Count));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			foreach (Dictionary<string, string> task in tasks)
			{
				if (ActionThreadCancelled)
				{
					break;
				}

				// Ensure all required variables are present to update a task
				if (task.ContainsKey(Constants_Headers.TaskIdHeader) && task.ContainsKey(Constants_Headers.PlanIdHeader) && task.ContainsKey(Constants_Headers.PlanHeader) && task.ContainsKey(Constants_Headers.TaskHeader))
				{
					// Task Identifiers
					string taskId = task[Constants_Headers.TaskIdHeader].Trim(),
						   planId = task[Constants_Headers.PlanIdHeader].Trim();
					if (task.ContainsKey(Constants_Headers.BucketHeader))
						task[Constants_Headers.BucketHeader].Trim();

					string taskTitle = task[Constants_Headers.TaskHeader];

					// New information
					string percentComplete = ((task.ContainsKey(Constants_Headers.PercentCompleteHeader)) ? task[Constants_Headers.PercentCompleteHeader].Trim() : string.Empty);
					string bucketId = ((task.ContainsKey(Constants_Headers.BucketIdHeader)) ? task[Constants_Headers.BucketIdHeader].Trim() : string.Empty);
					string assignedTo = ((task.ContainsKey(Constants_Headers.AssignToIdHeader)) ? task[Constants_Headers.AssignToIdHeader].Trim() : string.Empty);
					string startDate = ((task.ContainsKey(Constants_Headers.StartDateHeader)) ? task[Constants_Headers.StartDateHeader].Trim() : string.Empty);
					string dueDate = ((task.ContainsKey(Constants_Headers.DueDateHeader)) ? task[Constants_Headers.DueDateHeader].Trim() : string.Empty);
					string taskDescription = ((task.ContainsKey(Constants_Headers.TaskDescriptionHeader)) ? task[Constants_Headers.TaskDescriptionHeader].Trim() : string.Empty);
					string checklist = ((task.ContainsKey(Constants_Headers.ChecklistHeader)) ? task[Constants_Headers.ChecklistHeader].Trim() : string.Empty);

					// Store results in a Dictionary
					Dictionary<string, object> taskStat = new Dictionary<string, object>();
					taskStat[Constants_Headers.PlanHeader] = task[Constants_Headers.PlanHeader].Trim();
					taskStat[Constants_Headers.TaskHeader] = taskTitle;

					try
					{
						PlannerTask2 taskWrapper = PlannerLib.Consent.GraphApi.GetTaskById(taskId);

						if (taskWrapper != null)
						{
							List<string> taskResult = new List<string>();

							PlannerTask2 update = new PlannerTask2();
							// The title is always sent, even when it is unchanged.
							update.Title = taskTitle;

							if (!string.IsNullOrEmpty(bucketId))
							{
								update.BucketId = bucketId;
							}

							if (!string.IsNullOrEmpty(percentComplete))
							{
								update.PercentComplete = Common.GetPercentComplete(percentComplete);
							}

							if (!string.IsNullOrEmpty(assignedTo))
							{
								// Assignee IDs are passed straight through without being checked
								// against group members.
								update.SetAssignments(taskWrapper?.Assignments, assignedTo.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList());
							}

							if (!string.IsNullOrEmpty(startDate))
							{
								update.StartDateTime = OutlookItemExtension.GetUtcDateWithOutTime(DateTime.Parse(startDate));
							}

							if (!string.IsNullOrEmpty(dueDate))
							{
								update.DueDateTime = OutlookItemExtension.GetUtcDateWithOutTime(DateTime.Parse(dueDate));
							}

							UpdateStatus("Updating task details in Office 365 for " + update.Title + "...", _callback);
							taskWrapper = PlannerLib.Consent.GraphApi.UpdateTask(taskWrapper, update, false);
							taskResult.Add("Task successfully updated");

							taskStat[Constants_Headers.ResultHeader] = taskWrapper;
							taskStat[Constants_Headers.PlanIdHeader] = planId;

							try
							{
								// Details are read after the task patch. A failure here keeps the
								// task update and adds a "Task details update failed" line.
								PlannerTaskDetails taskDetail = PlannerLib.Consent.GraphApi.GetTaskDetail(taskId, false);
								if (!string.IsNullOrEmpty(taskDescription) || !string.IsNullOrEmpty(checklist))
								{
									// No existing checklist is passed, so listed items without an
									// explicit state are written unchecked instead of keeping
									// their current state.
									PlannerChecklistItems newChecklist = GetChecklist(checklist, ref taskResult, null);
									PlannerTaskDetails updatedTaskDetail = UpdateDescriptionNChecklist(taskDetail, taskDescription, newChecklist, ref taskResult);
									taskDetail = (updatedTaskDetail != null) ? updatedTaskDetail : taskDetail;
								}
								taskStat[Constants_Headers.DetailsHeader] = taskDetail;
							}
							catch (Exception ex)
							{
								taskResult.Add("Task details update failed: " + Common.GetDetailedMsg(ex));
								Log.Error(ex);
							}

							// Same wording rule as ImportTasks: when there is any extra line, "
							// successfully" is removed from the first.
							if (taskResult.Count > 1)
							{
								taskResult[0] = taskResult[0].Replace(" successfully", "");
							}

							taskStat[Constants_Headers.StatusHeader] = string.Join("\n", taskResult);
						}
						else
						{
							// A lookup that returns null reports "Task does not exist." instead of
							// throwing.
							taskStat[Constants_Headers.StatusHeader] = "Task does not exist.";
						}
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}

					// Add this task status to the results
					rslt.Add(taskStat);
				}

				// Invoked for every input row, including rows skipped by the key check above.
				_callback.Invoke(new ActionResultInfo() { ResultInfo = rslt });
			}

			Log.Info((rslt.Count));
			return rslt;
		}



		#endregion

		#region Create Plan

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Consent.Plan CreatePlanForImportTask(string planname, List<Dictionary<string, string>> tasks, ActionUpdateDelegate _callback, out string result)
		{
			// Collects the assignees that Graph user search can resolve from every row naming this
			// plan, then builds a Unified group description and passes both to CreatePlan. Returns
			// the new plan or null, and result carries CreatePlan's message.
			string currentActionMsg = "Creating a new plan " + planname + "...";

			UpdateStatus(currentActionMsg, _callback);

			// Users specified in the Import excel
			List<Microsoft.Graph.User> users = new List<Microsoft.Graph.User>();
			try
			{
				UpdateStatus(currentActionMsg + "getting all users...", _callback);
				// Rows are selected by exact, case-sensitive equality of their plan cell with the
				// plan name.
				foreach (Dictionary<string, string> task in tasks.Where(t => t[Constants_Headers.PlanHeader].ToString().Equals(planname)))
				{
					if (task.ContainsKey(Constants_Headers.AssignToHeader) && !string.IsNullOrEmpty(task[Constants_Headers.AssignToHeader]))
					{
						string[] userArr = task[Constants_Headers.AssignToHeader].Trim().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
						for (int i = 0; i < userArr.Length; i++)
						{
							string user = userArr[i];
							// A user is skipped when the collected list already holds someone with
							// the same display name. Otherwise the search results are matched
							// case-insensitively on display name, mail or mail nickname, and a
							// match already collected (named another way) is not added again.
							List<Microsoft.Graph.User> userFound = PlannerLib.Consent.GraphApi.SearchUsers(user);
							if (!users.Any(u => u.DisplayName.Equals(user, StringComparison.OrdinalIgnoreCase)))
							{
								Microsoft.Graph.User newUser = userFound.Where(c => c.DisplayName.Equals(user, StringComparison.OrdinalIgnoreCase) || c.Mail.Equals(user, StringComparison.OrdinalIgnoreCase) || c.MailNickname.Equals(user, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
								if (newUser != null && !users.Any(u => u.Id.Equals(newUser.Id)))
									users.Add(newUser);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failed lookup only loses assignees, and the plan is still created with the
				// users found so far.
				Log.Error("Failed to look up members while creating plan");
				Log.Error(ex);
			}

			// The IsPublic setting decides the group's visibility.
			PM_AdvancedSettings LoadAdvancedSettings = PM_AdvancedSettings.Load();

			// The group is a mail-enabled Unified group that is not security-enabled, named and
			// described by the plan name. Its MailNickname is that name after
			// RemoveSpecialCharacters.
			return CreatePlan(new Microsoft.Graph.Group()
			{
				DisplayName = planname,
				MailNickname = Common.RemoveSpecialCharacters(planname),
				Description = planname,
				GroupTypes = new List<string>() { "Unified" },
				MailEnabled = true,
				SecurityEnabled = false,
				Visibility = (LoadAdvancedSettings.IsPublic ? "Public" : "Private")
			}, users, _callback, out result);
		}

		#endregion

		#region Sub Methods

		// update the task categories, renaming the plan categories where new names are given
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static PlannerTask2 UpdateImportCategories(Consent.Plan selectedPlan, PlannerTask2 taskWrapper, string categories, ref List<string> result)
		{
			// Builds a category patch for one task from a comma-separated cell. Returns the
			// updated task, or null after adding a "Category update failed" line. A value already
			// among the plan's category names selects that slot (its position plus one). Any other
			// value must end in a slot digit, and its text without the last two characters becomes
			// that slot's new name. The plan's category names are written back only when they
			// changed and the UpdateCategoryName setting is on.
			try
			{
				Log.Info(categories);
				PlannerTask2 task = new PlannerTask2();
				List<string> values = Common.GetCommaSeperatedValues(categories);
				List<string> oldCategories = new List<string>();
				if (values.Count > 0)
				{
					// collect the category indexes to apply
					List<int> catusedindex = new List<int>();

					// see if there is a plan wrapper that has the plan details
					PlannerPlanDetails selectedPlanDetails = _allPlanDetails.Where(p => p.Id.Equals(selectedPlan.PlanId)).FirstOrDefault();
					// Plan details are fetched once per plan and kept in _allPlanDetails for later
					// rows.
					if (selectedPlanDetails == null)
					{
						selectedPlanDetails = PlannerLib.Consent.GraphApi.GetProjectDetails(selectedPlan.PlanId);
						if (selectedPlanDetails != null)
							_allPlanDetails.Add(selectedPlanDetails);
					}

					// resolve old category names
					List<string> oldPlanWrapperCategoryNames = selectedPlanDetails.GetCategoryNames();
					oldCategories = new List<string>(oldPlanWrapperCategoryNames);

					// update the new category values utilising the old category index values
					foreach (string value in values)
					{
						// Example: with plan names ["Red","Blue"], "Blue" gives index 2.
						// "Urgent-3" is not found, so index is 0, and the branch below reads '3'
						// as slot 3 and "Urgent" as its new name.
						int index = oldPlanWrapperCategoryNames.IndexOf(value) + 1;

						// if its a new category, check if it is overriding an existing category name, these will need to be reset to the ordinal categroy name
						if (index == 0)
						{
							try
							{
								// get the category order index
								char orderChar = value.Last();
								index = Convert.ToInt32(orderChar.ToString());

								// strip category order index of the new name
								string newName = value.Remove(value.Length - 2);

								// if the index represents a couumn that has a category name associated with it then change the new name to the ordinal name, else change the new name to the received name
								oldCategories[index - 1] = (newName.Equals(Constants.Category_Generic_Name)) ? oldCategories[index - 1] : newName;
							}
							catch
							{
								// if there is any issue here it is probably because of a pre-existing column name not having the order index at the end.
								// any issue here will just cause the property to not be assigned and up to the user to fix.
							}
						}

						// collect the category column indexes so we do not have to resolve the same ones twice
						if (index > 0)
						{
							catusedindex.Add(index);
						}
					}

					#region Posting

					try
					{
						// check to see whether the category names need to be changed
						if (!(oldPlanWrapperCategoryNames.SequenceEqual(oldCategories)) && PM_AdvancedSettings.Load().UpdateCategoryName)
						{
							PlannerPlanDetails newplanDetail = new PlannerPlanDetails();
							newplanDetail.UpdateCategoryNames(oldCategories);

							// After the server update, the cached details take the server's names,
							// so later rows compare against them.
							selectedPlanDetails = PlannerLib.Consent.GraphApi.UpdateProjectDetails(selectedPlanDetails, newplanDetail);

							// also update the global wrapper variable.
							_allPlanDetails.FirstOrDefault(p => p.Id.Equals(selectedPlanDetails.Id)).UpdateCategoryNames(selectedPlanDetails.GetCategoryNames());
						}
					}
					catch (Exception ex)
					{
						Log.Error("Failed to update the category names of the plan");
						Log.Error(ex);
					}

					#endregion

					// UpdateCategories receives the collected slot numbers. With an empty values
					// list this step is skipped and a patch with no fields set is still sent.
					task.UpdateCategories(catusedindex);
				}

				// Commit a change
				return PlannerLib.Consent.GraphApi.UpdateTask(taskWrapper, task, false);
			}
			catch (Exception ex)
			{
				result.Add("Category update failed: " + Common.GetDetailedMsg(ex));
				Log.Error(ex);
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static PlannerTaskDetails UpdateDescriptionNChecklist(PlannerTaskDetails taskDetailsWrapper, string description, PlannerChecklistItems checklist, ref List<string> rslt)
		{
			if (string.IsNullOrEmpty(description) && checklist == null)
			{
				return null;
			}
			try
			{
				PlannerTaskDetails detail = new PlannerTaskDetails() { PreviewType = PlannerPreviewType.NoPreview };
				if (!string.IsNullOrEmpty(description))
				{
					detail.Description = description;
				}
				if (checklist != null)
				{
					// SetChecklistItems receives the current and the new checklists together.
					detail.SetChecklistItems(taskDetailsWrapper.Checklist, checklist);
				}
				if (detail.Description != null || detail.Checklist != null)
				{
					return PlannerLib.Consent.GraphApi.UpdateTaskDetails(taskDetailsWrapper, detail);
				}
			}
			catch (Exception ex)
			{
				rslt.Add("Description/Checklist failed to update " + Common.GetDetailedMsg(ex));
				Log.Error(ex);
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static PlannerChecklistItems GetChecklist(string checklist, ref List<string> rslt, PlannerChecklistItems exist_checklist = null)
		{
			if (string.IsNullOrEmpty(checklist))
			{
				return null;
			}

			try
			{
				string chkListErrStr = string.Empty;
				PlannerChecklistItems newChecklist = new PlannerChecklistItems();
				// Items are separated by commas. Within each item, element 0 is the title and
				// element 1, if given, is the state, with any "(U)" marker removed.
				string[] cklistItemAr = checklist.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
				if (cklistItemAr != null && cklistItemAr.Count() > 0)
				{
					foreach (string cklistItem in cklistItemAr)
					{
						// Shadow copy for LINQ closures
						PlannerChecklistItem newList;

						List<string> nameNstatusArr = Common.GetCommaSeperatedValues(cklistItem);
						if (nameNstatusArr.Count != 0 && !string.IsNullOrEmpty(nameNstatusArr[0]))
						{
							newList = new PlannerChecklistItem() { Title = nameNstatusArr[0].Trim() };

							// Checked Status resolution
							string checkStatusValue = nameNstatusArr.Count > 1 ? nameNstatusArr[1].Replace("(U)", string.Empty).Trim() : string.Empty;

							// Check whether the item is already checked
							if (string.IsNullOrEmpty(checkStatusValue) || checkStatusValue == Constants_Headers.UpdatedCheckListFlag)
							{
								KeyValuePair<string, PlannerChecklistItem>? existCheckItem = (exist_checklist == null) ? (KeyValuePair<string, PlannerChecklistItem>?)null : exist_checklist.FirstOrDefault(list => list.Value.Title.Equals(newList.Title));
								if (existCheckItem.HasValue && existCheckItem.Value.Value != null)
								{
									checkStatusValue = existCheckItem.Value.Value.IsChecked.ToString();
								}
								else
								{
									checkStatusValue = "";
								}
							}

							// Any other state text goes through Convert.ToBoolean, which accepts
							// "true" or "false" in any case. Other text throws and fails the whole
							// checklist.
							newList.IsChecked = ((!string.IsNullOrEmpty(checkStatusValue)) && Convert.ToBoolean(checkStatusValue));

							// After applying checked/update status, check for length and update it accordingly
							if (newList.Title.Length <= 100)
							{
								// Fresh GUID keys mean every item is written as a new entry.
								newChecklist[Guid.NewGuid().ToString()] = newList;
							}
							else
							{
								chkListErrStr = "Maximum of 100 chars are allowed in the checklist, skipped one or more CheckList items";
							}
						}
					}
					if (!string.IsNullOrEmpty(chkListErrStr))
					{
						rslt.Add(chkListErrStr);
					}
					return newChecklist;
				}
			}
			catch (Exception ex)
			{
				rslt.Add("Checklist failed to update " + Common.GetDetailedMsg(ex));
				Log.Error(ex);
			}

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static PlannerTaskDetails UpdateAttachments(Consent.Plan plan, string attachments, PlannerTaskDetails taskDetailsWrapper, ref List<string> rslt)
		{
			try
			{
				PlannerTaskDetails detail = new PlannerTaskDetails
				{
					References = new PlannerExternalReferences()
				};

				// Separate Attachments by Comma
				string[] attachList = Regex.Split(attachments, @",(?=([^\]]*\[[^\[]*\])*[^\]]*$)");

				// Collect attachment objects if there is anything to attach
				if (attachList != null && attachList.Count() > 0)
				{
					// Entries are processed, and added, in reverse order of the cell.
					foreach (string aty in Enumerable.Reverse(attachList))
					{
						List<string> hrefVal = Common.GetCommaSeperatedValues(aty);
						if (hrefVal.Count > 0)
						{
							// With two parts, the first is the alias and the second the URL. With
							// one part, that part is the URL. "(U)" markers are removed from both.
							string alias = (hrefVal.Count > 1) ? hrefVal[0].Replace("(U)", string.Empty) : string.Empty;
							string urlAll = (hrefVal.Count > 1) ? hrefVal[1].Replace("(U)", string.Empty) : hrefVal[0].Replace("(U)", string.Empty);

							if (!string.IsNullOrEmpty(urlAll))
							{
								try
								{
									// check whether its a file link, need to move it to SP group drive location so that webUrl is valid One
									Uri urlAllUri = new Uri(urlAll);
									if (string.IsNullOrEmpty(alias))
									{
										alias = (urlAllUri.IsFile) ? Path.GetFileNameWithoutExtension(urlAll) : urlAllUri.DnsSafeHost;
									}

									if (urlAllUri.IsFile)
									{
										DriveItem sptUrlWeb = PlannerLib.Consent.GraphApi.UploadAttachment(plan.GroupId, urlAll);
										if (sptUrlWeb != null)
										{
											urlAll = sptUrlWeb.WebUrl;
										}
									}
								}
								catch (Exception ex)
								{
									// A URL that fails to parse or upload is logged and still
									// added below with its original text.
									Log.Error(ex);
								}
								// Set external references and its alias
								detail.References.AddReference(urlAll, alias);
							}
						}
					}
				}
				// Add only if a reference exists
				if (detail.References != null && detail.References.Count() > 0)
				{
					return PlannerLib.Consent.GraphApi.UpdateTaskDetails(taskDetailsWrapper, detail);
				}
			}
			catch (Exception ex)
			{
				rslt.Add("Html Update failed " + Common.GetDetailedMsg(ex));
				Log.Error(ex);
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void UpdateCurrentWrapper(AddTaskResult newTaskResult, ref AddTaskResult oldTaskResult)
		{
			try
			{
				if (newTaskResult == null)
				{
					return;
				}
				if (newTaskResult.CurrentItem != null)
				{
					oldTaskResult.CurrentItem = newTaskResult.CurrentItem;
				}
				if (newTaskResult.ChangeList != null)
				{
					oldTaskResult.CurrentItem.Version = newTaskResult.ChangeList.ItemVersion;
				}
				if (newTaskResult.CurrentDetailsItem != null)
				{
					oldTaskResult.CurrentDetailsItem = newTaskResult.CurrentDetailsItem;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void PostMailForUpdates(Consent.Plan plan, List<Microsoft.Graph.User> users, PlannerTask2 oldTask, ref PlannerTask2 currentTask)
		{
			try
			{
				if (oldTask == null)
				{
					if (users.Count > 0)
					{
						PostMail(plan.GroupId, ref currentTask, "Users assigned: " + string.Join(",", users.Select(x => x.DisplayName).ToArray()));
					}
				}
				else
				{
					List<string> taskHistory = new List<string>();
					List<string> allAddedUsers = Common.GetAssigneeChanges(_allMembers[plan.PlanId].ToList(), oldTask.GetAssignedToUserIds(), currentTask.GetAssignedToUserIds(), out taskHistory);
					if (taskHistory.Count > 0)
					{
						PostMail(plan.GroupId, ref currentTask, "Users unassigned: " + string.Join(",", taskHistory.ToArray()));
					}
					if (allAddedUsers.Count > 0)
					{
						PostMail(plan.GroupId, ref currentTask, "Users assigned: " + string.Join(",", taskHistory.ToArray()));
					}
					if (oldTask.PercentComplete != 100 && currentTask.PercentComplete == 100)
					{
						PostMail(plan.GroupId, ref currentTask, "Task completed");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void PostMail(string groupId, ref PlannerTask2 task, string subject)
		{
			try
			{
				Log.Info((subject));

				if ((!string.IsNullOrEmpty(subject)) && PlannerLib.Consent.GraphApi.IsSignedIn() && (!string.IsNullOrEmpty(PlannerLib.Consent.GraphApi.LoginInfo.Office365Account)))
				{
					// Format slots: {3} is the subject, {0} the URL prefix, {1} the task ID, and
					// {2} the task title shown as link text.
					string msg = string.Format("{3} <a href='{0}/home#/Task/{1}?Typ=Conversation'>{2}</a><p></p>Sent from planner add-in", PlannerLib.Consent.GraphApi.LoginInfo.UrlPrefix, task.Id, task.Title, subject);
					Post post = new Post()
					{
						Body = new ItemBody()
						{
							Content = msg,
							ContentType = BodyType.Html
						}
					};
					if (!string.IsNullOrEmpty(task.ConversationThreadId))
					{
						post.ConversationThreadId = task.ConversationThreadId;
						PlannerLib.Consent.GraphApi.PostComment(groupId, task.ConversationThreadId, post);
					}
					else
					{
						task = PlannerLib.Consent.GraphApi.CreateNewConversationForTask(groupId, task, post);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		#endregion


		#region Delete Tasks

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> DeleteTasks(List<PlannerTask2> tasks, ActionCallBackInfo _callbackInfo)
		{
			Log.Info((tasks.Count));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			foreach (PlannerTask2 taskW in tasks)
			{
				if (_callbackInfo.IsProcessStopped)
				{
					break;
				}

				Dictionary<string, object> taskStat = new Dictionary<string, object>();
				if (taskW != null)
				{
					try
					{
						taskStat[Constants_Headers.TaskHeader] = taskW.Title;
						Log.Info((taskW.Title));

						PlannerLib.Consent.GraphApi.DeleteTask(taskW);

						// Set task statistics to send back to the callback delegate
						taskStat[Constants_Headers.PlanIdHeader] = taskW.PlanId;
						taskStat[Constants_Headers.IdHeader] = taskW.Id;
						taskStat[Constants_Headers.StatusHeader] = "Success";
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				// update status to the callback delegate
				rslt.Add(taskStat);
				if (_callbackInfo != null)
				{
					_callbackInfo.ActionUpdateDelegate(new ActionResultInfo() { ResultInfo = rslt, JobId = _callbackInfo.JobId });
				}
			}

			Log.Info((rslt.Count));
			return rslt;
		}

		#endregion

		#region Update Task Action

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateTaskActions(string actionName, List<Dictionary<string, string>> tasks, List<object> args, ActionCallBackInfo _callbackInfo)
		{
			Log.Info((tasks.Count));


			#region Declare variables

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();


			// Cache all the plans and tasks for the given wrapper
			List<Microsoft.Graph.PlannerPlan> wrapPlans = new List<Microsoft.Graph.PlannerPlan>();
			List<PlannerTask2> taskWrappers = new List<PlannerTask2>();
			// Every row must have plan ID and task ID columns.
			string[] allUniquePlanIds = tasks.Select(x => x[Constants_Headers.PlanIdHeader]).ToList().Distinct().ToArray();
			for (int i = 0; i < allUniquePlanIds.Length; i++)
			{
				string planId = allUniquePlanIds[i];

				if (!_callbackInfo.IsProcessStopped)
				{
					// Get all wrappers for the given planID
					List<PlannerTask2> planTaskWrappers = PlannerLib.Consent.GraphApi.GetTasks(planId, null);

					// to store title and id in the import file
					wrapPlans.Add(PlannerLib.Consent.GraphApi.GetPlanById(planId));

					// Narrow down the application set
					string[] idList = tasks.Where(t => t[Constants_Headers.PlanIdHeader].Equals(planId)).Select(u => u[Constants_Headers.TaskIdHeader]).ToList().ToArray();
					for (int j = 0; j < idList.Length; j++)
					{
						// define a shadow copy
						string tskId = idList[j];
						PlannerTask2 wrp = planTaskWrappers.FirstOrDefault(f => f.Id.Equals(tskId));
						if (wrp != null)
						{
							taskWrappers.Add(wrp);
						}
					}
				}
				else
				{
					return rslt;
				}
			}

			#endregion

			// The shape of args depends on the action. Copy and move use the target plan, an
			// optional bucket and two flags. Bucket uses a PlannerBucket, progress an int,
			// assignee a user list, dates a TaskPeriodInfo, and category a TaskCategory list whose
			// IDs are the label numbers less one (so do the labels to add or remove), and opening
			// takes none. An unknown action name returns an empty list. The report actions name them
			// with spaces ("Update Bucket", "Update Percentile", "Update Member", "Update Due Date",
			// "Update Category", "Add Label", "Remove Label", "Open Task").
			actionName = actionName.Replace(' ', '_');
			switch (actionName)
			{
				// Delete results reach the callback from inside DeleteTasks.
				case "Delete_Task":
					// Delete Task Action
					rslt = DeleteTasks(taskWrappers, _callbackInfo);
					break;
				case "Copy_Task":
				case "Move_Task":
					// Copy or Move Task action
					rslt = CopyorMoveTasks(actionName, taskWrappers, args, _callbackInfo.ActionUpdateDelegate);
					break;
				case "Update_Bucket":
					// Update Bucket Action
					rslt = UpdateBucket(taskWrappers, (args[0] as PlannerBucket).Id, _callbackInfo);
					break;
				case "Update_Progress":
				case "Update_Percentile":
					// Update Progress
					rslt = UpdateProgress(wrapPlans, taskWrappers, (int)args[0], _callbackInfo);
					break;
				case "Update_AssigneTo":
				case "Update_Member":
					// Update Assignee
					rslt = UpdateAssignee(wrapPlans, taskWrappers, args[0] as List<User>, _callbackInfo);
					break;
				case "Update_Start_Due_Date_Time":
				case "Update_Due_Date":
					// Update Start/DueDate Action
					TaskPeriodInfo tpInfo = ((args[0] != null) ? (TaskPeriodInfo)args[0] : null);
					rslt = UpdateStartDueDateTime(taskWrappers, tpInfo, _callbackInfo);
					break;
				case "Update_Category":
					// Update Category Action
					rslt = UpdateCategories(taskWrappers, (args[0] as List<TaskCategory>).Select(c => Convert.ToInt32(c.Id) + 1).ToList(), _callbackInfo);
					break;
				case "Add_Label":
				case "Remove_Label":
					// Only the picked labels change (added or removed); a task's other labels stay.
					rslt = UpdateCategories(taskWrappers, (args[0] as List<TaskCategory>).Select(c => Convert.ToInt32(c.Id) + 1).ToList(), _callbackInfo, actionName == "Add_Label");
					break;
				case "Open_Task":
					// Each task's page opens in the browser.
					foreach (PlannerTask2 taskw in taskWrappers)
					{
						// The URL is LoginInfo.UrlPrefix plus "Task/" and the task ID, handed to
						// the shell, which opens it in the default browser.
						System.Diagnostics.Process.Start(PlannerLib.Consent.GraphApi.LoginInfo.UrlPrefix + "Task/" + taskw.Id);
						rslt.Add(new Dictionary<string, object> { { Constants_Headers.IdHeader, taskw.Id }, { Constants_Headers.TaskHeader, taskw.Title }, { Constants_Headers.StatusHeader, "Success" } });
					}
					break;

			}
			return rslt;

		}

		#endregion

		#region Update Task Properties (Expand Pane)

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateTaskChanges(List<object> args, ActionUpdateDelegate _callback)
		{
			Log.Info(("Updating changed properties..."));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			// Extract the tasks list
			List<TaskChangeInfo> tasks = args[0] as List<TaskChangeInfo>;

			// Cache all the plans and tasks for the given wrapper
			List<Microsoft.Graph.PlannerPlan> wrapPlans = new List<Microsoft.Graph.PlannerPlan>();
			List<PlannerTask2> taskWrappers = new List<PlannerTask2>();
			// Gathering has no stop check, and the update loop below honours only
			// ActionThreadCancelled.
			string[] allUniquePlanIds = tasks.Select(x => x.PlanId).ToList().Distinct().ToArray();
			for (int i = 0; i < allUniquePlanIds.Length; i++)
			{
				string planId = allUniquePlanIds[i];

				// Get all wrappers for the given planID
				List<PlannerTask2> planTaskWrappers = PlannerLib.Consent.GraphApi.GetTasks(planId, null);

				// to retrieve plan details to send email on task complete
				wrapPlans.Add(PlannerLib.Consent.GraphApi.GetPlanById(planId));

				// Narrow down the application set
				string[] idList = tasks.Where(t => t.PlanId.Equals(planId)).Select(u => u.TaskId).ToList().ToArray();
				for (int j = 0; j < idList.Length; j++)
				{
					// define a shadow copy
					string tskId = idList[j];
					PlannerTask2 wrp = planTaskWrappers.FirstOrDefault(f => f.Id.Equals(tskId));
					if (wrp != null)
					{
						taskWrappers.Add(wrp);
					}
				}
			}

			// Update all wrappers

			foreach (PlannerTask2 taskW in taskWrappers)
			{
				if (ActionThreadCancelled)
				{
					break;
				}

				Dictionary<string, object> taskStat = new Dictionary<string, object>();
				Dictionary<string, object> rRow = new Dictionary<string, object>();

				if (taskW != null)
				{
					rRow[Constants_Headers.TaskIdHeader] = taskW.Id;
					try
					{
						taskStat[Constants_Headers.TaskHeader] = taskW.Title;
						Log.Info((taskW.Title));

						// find the information to update the current wrapper
						TaskChangeInfo updateTask = tasks.FirstOrDefault(t => t.TaskId.Equals(taskW.Id));
						if (updateTask != null)
						{
							List<string> updates = new List<string>();
							PlannerTask2 currTask = new PlannerTask2();
							if (!string.IsNullOrEmpty(updateTask.Title))
							{
								currTask.Title = updateTask.Title;
								updates.Add("Title change to " + updateTask.Title);
								rRow[Constants_Headers.CurTitleHeader] = updateTask.Title;
							}
							// A Progress of -1 means "no change". 0 is shown as NotStarted, 1–99 as
							// InProgress and 100 as Completed.
							if (updateTask.Progress != -1)
							{
								// Progress of 100 also triggers the completion note after the
								// update.
								currTask.PercentComplete = updateTask.Progress;
								string status = (updateTask.Progress == 0) ? Constants_Headers.NotStartedStatus : ((updateTask.Progress > 0 && updateTask.Progress < 100) ? Constants_Headers.InProgressStatus : Constants_Headers.CompletedStatus);
								rRow[Constants_Headers.PercentCompleteHeader] = status;
								updates.Add("Percent Complete changed to " + status);
							}
							if (updateTask.StartDate.HasValue)
							{
								currTask.StartDateTime = updateTask.StartDate;
								updates.Add("Start date changed to " + updateTask.StartDate.ToString());
								rRow[Constants_Headers.StartDateHeader] = updateTask.StartDate;
							}
							else
							{
								// An unchanged date is copied from the current task, so the patch
								// always carries both dates.
								currTask.StartDateTime = taskW.StartDateTime;
							}

							if (updateTask.DueDate.HasValue)
							{
								currTask.DueDateTime = updateTask.DueDate;
								updates.Add("Due date changed to " + updateTask.DueDate.ToString());
								rRow[Constants_Headers.DueDateHeader] = updateTask.DueDate;
							}
							else
							{
								currTask.DueDateTime = taskW.DueDateTime;
							}

							PlannerTask2 updated = PlannerLib.Consent.GraphApi.UpdateTask(taskW, currTask, true);
							if (updated != null && updateTask.Progress == 100)
							{
								PostMail(wrapPlans.FirstOrDefault(w => w.Id.Equals(taskW.PlanId)).Owner, ref updated, "Task completed");
							}

							taskStat[Constants_Headers.ResultHeader] = updated;
							taskStat[Constants_Headers.StatusHeader] = "Success";
							taskStat[Constants_Headers.ChangesHeader] = string.Join(";", updates.ToArray());
							// rRow holds the task ID and only the fields that changed.
							taskStat[Constants_Headers.RawPayloadFromServerHeader] = rRow;
						}
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				// A task without a matching change entry still adds a row holding only its title.
				rslt.Add(taskStat);

				_callback.Invoke(new ActionResultInfo() { ResultInfo = rslt });
			}


			Log.Info((rslt.Count));
			return rslt;
		}

		#endregion

		#region Update Bucket 

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateBucket(List<PlannerTask2> tasks, string bucketId, ActionCallBackInfo _callbackInfo)
		{
			Log.Info((tasks.Count));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			foreach (PlannerTask2 taskw in tasks)
			{
				if (_callbackInfo.IsProcessStopped)
				{
					break;
				}

				Dictionary<string, object> taskStat = new Dictionary<string, object>();
				if (taskw != null)
				{
					try
					{
						taskStat[Constants_Headers.TaskHeader] = taskw.Title;
						Log.Info((taskw.Title));

						PlannerTask2 updatedTask = new PlannerTask2();
						updatedTask.BucketId = bucketId;

						PlannerTask2 wrapper = PlannerLib.Consent.GraphApi.UpdateTask(taskw, updatedTask, false);

						taskStat[Constants_Headers.StatusHeader] = "Success";
						taskStat[Constants_Headers.IdHeader] = taskw.Id;
						taskStat[Constants_Headers.ResultHeader] = wrapper;
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				rslt.Add(taskStat);
				_callbackInfo.ActionUpdateDelegate(new ActionResultInfo() { ResultInfo = rslt, JobId = _callbackInfo.JobId });
			}

			Log.Info((rslt.Count));

			return rslt;
		}

		#endregion

		#region Update Assignee

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateAssignee(List<Microsoft.Graph.PlannerPlan> planWs, List<PlannerTask2> tasks, List<Microsoft.Graph.User> assignees, ActionCallBackInfo _callbackInfo)
		{
			Log.Info((tasks.Count));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			foreach (PlannerTask2 taskw in tasks)
			{
				if (_callbackInfo.IsProcessStopped)
				{
					break;
				}

				Dictionary<string, object> taskStat = new Dictionary<string, object>();
				if (taskw != null)
				{
					try
					{
						taskStat[Constants_Headers.TaskHeader] = taskw.Title;
						Log.Info((taskw.Title));

						PlannerTask2 updatedTask = new PlannerTask2();

						updatedTask.SetAssignments(taskw?.Assignments, (assignees != null ? assignees.Select(u => u.Id).ToList() : null));

						PlannerTask2 update = PlannerLib.Consent.GraphApi.UpdateTask(taskw, updatedTask, false);

						if (assignees.Count > 0)
						{
							PostMail(planWs.FirstOrDefault(w => w.Id.Equals(taskw.PlanId)).Owner, ref update, "Users assigned: " + string.Join(",", assignees.Select(x => x.DisplayName)));
						}

						taskStat[Constants_Headers.StatusHeader] = "Success";
						taskStat[Constants_Headers.ResultHeader] = update;
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				rslt.Add(taskStat);
				_callbackInfo.ActionUpdateDelegate(new ActionResultInfo() { ResultInfo = rslt, JobId = _callbackInfo.JobId });
			}

			Log.Info((rslt.Count));

			return rslt;
		}

		#endregion

		#region Update Progress

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateProgress(List<Microsoft.Graph.PlannerPlan> planWs, List<PlannerTask2> tasks, int progress, ActionCallBackInfo _callbackInfo)
		{
			Log.Info((tasks.Count));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			foreach (PlannerTask2 taskw in tasks)
			{
				if (_callbackInfo.IsProcessStopped)
				{
					break;
				}

				Dictionary<string, object> taskStat = new Dictionary<string, object>();
				if (taskw != null)
				{
					try
					{
						taskStat[Constants_Headers.TaskHeader] = taskw.Title;
						Log.Info((taskw.Title));

						PlannerTask2 updatedTask = new PlannerTask2();
						updatedTask.PercentComplete = progress;

						PlannerTask2 wrapper = PlannerLib.Consent.GraphApi.UpdateTask(taskw, updatedTask, false);

						// post an email for completion of task
						if (progress == 100)
						{
							PostMail(planWs.FirstOrDefault(w => w.Id.Equals(taskw.PlanId)).Owner, ref wrapper, "Task completed");
						}

						taskStat[Constants_Headers.IdHeader] = taskw.Id;
						taskStat[Constants_Headers.ResultHeader] = wrapper;
						taskStat[Constants_Headers.StatusHeader] = "Success";
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				rslt.Add(taskStat);
				_callbackInfo.ActionUpdateDelegate(new ActionResultInfo() { ResultInfo = rslt, JobId = _callbackInfo.JobId });

			}

			Log.Info((rslt.Count));
			return rslt;
		}

		#endregion

		#region Update Start Or Due Date

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateStartDueDateTime(List<PlannerTask2> tasks, TaskPeriodInfo tpInfo, ActionCallBackInfo _callbackInfo)
		{
			Log.Info((tasks.Count));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			foreach (PlannerTask2 taskw in tasks)
			{
				if (_callbackInfo.IsProcessStopped)
				{
					break;
				}

				Dictionary<string, object> taskStat = new Dictionary<string, object>();
				if (taskw != null)
				{
					try
					{
						taskStat[Constants_Headers.TaskHeader] = taskw.Title;
						Log.Info((taskw.Title));

						PlannerTask2 updatedTask = new PlannerTask2();

						// Both current dates are copied first, so the patch keeps any date that is
						// not being changed.
						updatedTask.StartDateTime = taskw.StartDateTime;
						updatedTask.DueDateTime = taskw.DueDateTime;

						if (tpInfo.StartDate != DateTime.MinValue)
						{
							updatedTask.StartDateTime = tpInfo.StartDate;
						}
						else if (tpInfo.PlusStartDate != 0)
						{
							//update to include plus days
							if (taskw.StartDateTime.HasValue)
							{
								// Example: a start on the 10th with PlusStartDate 3 becomes the
								// 13th, and a negative offset moves it earlier.
								updatedTask.StartDateTime = taskw.StartDateTime.Value.AddDays(tpInfo.PlusStartDate);
							}
							else
							{
								taskStat[Constants_Headers.StatusHeader] = "Task start time is empty.";
							}
						}

						if (tpInfo.DueDate != DateTime.MinValue)
						{
							updatedTask.DueDateTime = tpInfo.DueDate;
						}
						else if (tpInfo.PlusDueDate != 0)
						{
							//update to include plus days
							if (taskw.DueDateTime.HasValue)
							{
								updatedTask.DueDateTime = taskw.DueDateTime.Value.AddDays(tpInfo.PlusDueDate);
							}
							else
							{
								taskStat[Constants_Headers.StatusHeader] = "Task due time is empty.";
							}
						}

						if (updatedTask.StartDateTime.HasValue && updatedTask.DueDateTime.HasValue)
						{
							// verify that the startdate is less than the end date or both are equal
							if (updatedTask.StartDateTime.Value > updatedTask.DueDateTime.Value)
							{
								taskStat[Constants_Headers.StatusHeader] = "Invalid operation for a task since its start-date is greater than its due-date.";
							}
							else
							{
								PlannerTask2 wrapper = PlannerLib.Consent.GraphApi.UpdateTask(taskw, updatedTask, true);
								taskStat[Constants_Headers.ResultHeader] = wrapper;
								taskStat[Constants_Headers.StatusHeader] = "Success";
							}
						}
						else
						{
							// Reached when one or both dates are empty. An earlier message about
							// an empty date blocks the update here.
							if (!taskStat.ContainsKey(Constants_Headers.StatusHeader))
							{
								PlannerTask2 wrapper = PlannerLib.Consent.GraphApi.UpdateTask(taskw, updatedTask, true);
								taskStat[Constants_Headers.ResultHeader] = wrapper;
								taskStat[Constants_Headers.StatusHeader] = "Success";
							}
						}
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				rslt.Add(taskStat);
				_callbackInfo.ActionUpdateDelegate(new ActionResultInfo() { ResultInfo = rslt, JobId = _callbackInfo.JobId });

			}

			Log.Info((rslt.Count));
			return rslt;
		}

		#endregion

		#region Update Category

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> UpdateCategories(List<PlannerTask2> tasks, List<int> categories, ActionCallBackInfo _callbackInfo, bool? labelsApplied = null)
		{
			Log.Info((tasks.Count));

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			// Update all taskWrappers
			foreach (PlannerTask2 taskw in tasks)
			{
				if (_callbackInfo.IsProcessStopped)
				{
					break;
				}

				Dictionary<string, object> taskStat = new Dictionary<string, object>();
				if (taskw != null)
				{
					try
					{
						taskStat[Constants_Headers.TaskHeader] = taskw.Title;
						Log.Info((taskw.Title));


						PlannerTask2 updatedTask = new PlannerTask2();

						if (labelsApplied == null)
							updatedTask.UpdateCategories(categories);
						else // only these labels are set (or cleared)
							updatedTask.AppliedCategories = new JObject(categories.Select(c => new JProperty("category" + c, labelsApplied))).ToObject<PlannerAppliedCategories2>();

						PlannerTask2 taskWrapper = PlannerLib.Consent.GraphApi.UpdateTask(taskw, updatedTask, false);
						taskStat[Constants_Headers.ResultHeader] = taskWrapper;
						taskStat[Constants_Headers.StatusHeader] = "Success";
					}
					catch (Exception ex)
					{
						taskStat[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				rslt.Add(taskStat);
				_callbackInfo.ActionUpdateDelegate(new ActionResultInfo() { ResultInfo = rslt, JobId = _callbackInfo.JobId });

			}

			Log.Info((rslt.Count));

			return rslt;
		}

		#endregion

		#region Copy Tasks

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> CopyorMoveTasks(string action, List<PlannerTask2> tasks, List<object> args, ActionUpdateDelegate _callback)
		{
			Log.Info((tasks.Count));

			string[] allplanids = tasks.Select(s => s.PlanId).Distinct().ToArray();

			List<PlanDetail> sourcePlanDetails = new List<PlanDetail>();

			// populate the source plan detail wrappers
			for (int index = 0; index < allplanids.Length; index++)
			{
				string plan = allplanids[index];

				PlanDetail plnDetail = new PlanDetail() { PlanID = plan };
				// A source plan missing from GetMyPlans leaves its name and group ID null. The
				// group ID is needed to copy attachments and posts.
				Consent.Plan sourceplan = PlannerLib.Consent.GraphApi.GetMyPlans(false, null).FirstOrDefault(p => p.PlanId.Equals(plan));
				plnDetail.DisplayName = sourceplan?.DisplayName;
				plnDetail.GroupID = sourceplan?.GroupId;

				plnDetail.AllTasks = tasks.Where(w => w.PlanId.Equals(plan)).ToList();

				sourcePlanDetails.Add(plnDetail);
			}

			// populate the source plan-detail's task Detail wrappers and plan wrappers
			List<PlannerTaskDetails> allTaskDetails = PlannerLib.Consent.GraphApi.GetTaskDetails(tasks.Select(s => s.Id).ToList(), null).ToList();
			if (allTaskDetails.Count > 0)
			{
				foreach (PlanDetail planDetail in sourcePlanDetails)
				{
					foreach (PlannerTask2 taskW in planDetail.AllTasks)
					{
						planDetail.AllTaskDetails.AddRange(allTaskDetails.Where(w => w.Id.Equals(taskW.Id)).ToList());
					}
				}
			}

			#region populate target plan, target bucket, permission check and comments/attachments copy options

			// get the target plan
			Consent.Plan targetPlanW = args[0] as Consent.Plan;

			// get the target bucket is selected
			Microsoft.Graph.PlannerBucket targetbucketWrapper = ((args[1] != null) ? (args[1] as Microsoft.Graph.PlannerBucket) : null);

			// maintain a cache of all plan detail 
			_allBuckets = new Dictionary<string, List<Microsoft.Graph.PlannerBucket>>();
			_allPlanDetails = new List<PlannerPlanDetails>();
			_allMembers = new Dictionary<string, IEnumerable<User>>();

			// Retrieve the copy options selected
			bool copyAttachment = (bool)args[2], copyConversation = (bool)args[3];

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			#endregion

			// Tasks are processed by ordinal comparison of their OrderHint values.
			foreach (PlannerTask2 taskw in tasks.OrderBy(t => t.OrderHint, StringComparer.Ordinal))
			{
				if (ActionThreadCancelled)
				{
					break;
				}

				Dictionary<string, object> taskStatus = new Dictionary<string, object>();
				if (taskw != null)
				{
					// status object initialization
					try
					{
						Microsoft.Graph.PlannerBucket targetBucket = targetbucketWrapper;
						if (targetBucket == null)
						{
							// find the bucket of the task wrapper
							targetBucket = ResolveTargetBucket(taskw, targetPlanW);
						}

						// get the source plan detail
						PlanDetail sourcePlanD = sourcePlanDetails.FirstOrDefault(p => p.PlanID.Equals(taskw.PlanId));

						// get the task details
						Microsoft.Graph.PlannerTaskDetails taskDetail = sourcePlanD.AllTaskDetails.FirstOrDefault(t => t.Id.Equals(taskw.Id));

						taskStatus[Constants_Headers.PlanHeader] = sourcePlanD.DisplayName;
						taskStatus[Constants_Headers.TaskHeader] = taskw.Title;
						taskStatus[Constants_Headers.TargetPlanHeader] = targetPlanW.DisplayName;

						Log.Info((taskw.Title));

						// if action is same plan acton with move task, then task should be shows user as copied successfully
						if (action == "Move_Task" && sourcePlanD.PlanID.Equals(targetPlanW.PlanId))
						{
							taskStatus[Constants_Headers.StatusHeader] = "Task copied successfully";
						}
						else
						{
							// Copy Task
							PlannerTask2 newTask;
							Microsoft.Graph.PlannerTaskDetails newtaskDetail;
							List<Microsoft.Graph.Post> posts;
							List<string> taskrslt = CopyTask(taskw, taskDetail, sourcePlanD, targetPlanW, targetBucket, copyAttachment, copyConversation, out newTask, out newtaskDetail, out posts);
							taskStatus[Constants_Headers.ResultHeader] = newTask;
							taskStatus[Constants_Headers.DetailsHeader] = newtaskDetail;

							if (newTask != null)
							{
								taskStatus[Constants_Headers.ChangesHeader] = GetResolvedTaskWrapper(targetPlanW, newTask, newtaskDetail, posts);
							}

							// With warnings, no delete happens and " not including " is added to
							// the first text. For example, ["Copy task succeeded","Html Update
							// failed x"] is shown as "Copy task succeeded not including ,Html
							// Update failed x".
							if (taskrslt.Count > 1)
							{
								taskrslt[0] = taskrslt[0].Replace("Copy task succeeded", "Copy task succeeded not including ");
							}
							else if (taskrslt.Count > 0)
							{
								// Remove the source task once the copy succeeded for a move
								if (taskrslt[0].Equals("Copy task succeeded") && action == "Move_Task")
								{
									try
									{
										PlannerLib.Consent.GraphApi.DeleteTask(taskw);
										taskrslt[0] = taskrslt[0].Replace("Copy task succeeded", "Move task succeeded");

										Dictionary<string, object> rRow = new Dictionary<string, object>();
										rRow[Constants_Headers.TaskHeader] = taskw.Title;
										rRow[Constants_Headers.PlanHeader] = sourcePlanD.DisplayName;
										rRow[Constants_Headers.IdHeader] = taskw.Id;
										rRow[Constants_Headers.StatusHeader] = "Task deleted";

										rslt.Add(rRow);
									}
									catch (Exception ex)
									{
										// If the delete fails, the copy remains and the status
										// says so.
										taskrslt[0] = taskrslt[0].Replace("Copy task succeeded", "Move task failed to delete the source task");
										Log.Error(ex);
									}
								}
							}
							taskStatus[Constants_Headers.StatusHeader] = string.Join(",", taskrslt);
						}

					}
					catch (Exception ex)
					{
						taskStatus[Constants_Headers.StatusHeader] = Common.GetDetailedMsg(ex);
						Log.Error(ex);
					}
				}

				rslt.Add(taskStatus);
				_callback.Invoke(new ActionResultInfo() { ResultInfo = rslt });

			}

			Log.Info((rslt.Count));
			return rslt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static List<string> CopyTask(PlannerTask2 task, Microsoft.Graph.PlannerTaskDetails taskDetail, PlanDetail sourcePlanD, Consent.Plan targetPlan, Microsoft.Graph.PlannerBucket targetBucket, bool includeAttachment, bool includeConversation, out PlannerTask2 newTask, out Microsoft.Graph.PlannerTaskDetails newtaskDetail, out List<Microsoft.Graph.Post> comments)
		{
			Log.Info((task.Title));

			newTask = null;
			newtaskDetail = null;
			comments = new List<Microsoft.Graph.Post>();

			List<string> rslt = new List<string>();

			try
			{
				PlannerTask2 taskInfo = new PlannerTask2();

				taskInfo.PlanId = targetPlan.PlanId;
				taskInfo.BucketId = targetBucket.Id;
				taskInfo.Title = task.Title;

				// assign users from the existing task
				if (task.Assignments != null && task.Assignments.Count > 0)
				{
					taskInfo.SetAssignments(task.Assignments, task.Assignments.Select(u => u.Key).ToList());
				}
				taskInfo.StartDateTime = task.StartDateTime;
				taskInfo.PercentComplete = task.PercentComplete;
				taskInfo.Priority = task.Priority;
				taskInfo.DueDateTime = task.DueDateTime;
				taskInfo.AppliedCategories = task.AppliedCategories;

				newTask = PlannerLib.Consent.GraphApi.AddTask(taskInfo);

				if (newTask != null)
				{
					rslt.Add("Copy task succeeded");

					if (taskDetail != null)
					{
						try
						{
							newtaskDetail = PlannerLib.Consent.GraphApi.GetTaskDetailForNewTask(newTask.Id);
							if (newtaskDetail != null)
							{
								// Description + Checklist
								if (taskDetail.Description != null || taskDetail.Checklist != null)
								{
									try
									{
										// Checklist items get new GUID keys and keep their title
										// and checked state.
										Microsoft.Graph.PlannerTaskDetails newDetail = new Microsoft.Graph.PlannerTaskDetails() { Checklist = new Microsoft.Graph.PlannerChecklistItems() };
										foreach (KeyValuePair<string, Microsoft.Graph.PlannerChecklistItem> item in taskDetail.Checklist)
										{
											Microsoft.Graph.PlannerChecklistItem newCkLst = new Microsoft.Graph.PlannerChecklistItem();
											newCkLst.Title = item.Value.Title;
											newCkLst.IsChecked = item.Value.IsChecked;
											newDetail.Checklist[Guid.NewGuid().ToString()] = newCkLst;
										}
										newDetail.Description = taskDetail.Description;

										newtaskDetail = PlannerLib.Consent.GraphApi.UpdateTaskDetails(newtaskDetail, newDetail);
									}
									catch (Exception ex)
									{
										rslt.Add("Failed to copy description and checklist, " + Common.GetDetailedMsg(ex));
										Log.Error(ex);
									}
								}

								// Attachments
								if (includeAttachment && taskDetail.References != null && taskDetail.References.Count() > 0)
								{
									try
									{
										PlannerTaskDetails newDetail = new PlannerTaskDetails() { References = new PlannerExternalReferences() };
										foreach (KeyValuePair<string, PlannerExternalReference> item in taskDetail.References)
										{
											string alias = item.Value.Alias, href = item.Key;
											try
											{
												// verify if copying to a different plan to allow copying attachments, does not need to copy an internal attachment.
												string fileName = Common.GetUrlQueryParameter(href, "webUrl");
												fileName = (string.IsNullOrEmpty(fileName)) ? Path.GetFileName(href) : fileName;
												if (!string.IsNullOrEmpty(fileName) && !task.PlanId.Equals(targetPlan.PlanId))
												{
													fileName = fileName.Split('?')[0];
													string srcpath = PlannerLib.Consent.GraphApi.CopyAttachment(sourcePlanD.GroupID, targetPlan.GroupId, fileName);
													href = (!string.IsNullOrEmpty(srcpath)) ? srcpath : href;
												}
											}
											catch (Exception ex)
											{
												Log.Error(ex);
											}

											// add to the target
											newDetail.References.AddReference(href, alias);
										}

										newtaskDetail = PlannerLib.Consent.GraphApi.UpdateTaskDetails(newtaskDetail, newDetail);
									}
									catch (Exception ex)
									{
										rslt.Add("Html Update failed " + Common.GetDetailedMsg(ex));
										Log.Error(ex);
									}
								}

								// Setup preview options
								try
								{
									// Preview type is applied even when the source had no
									// description or attachments.
									PlannerTaskDetails detail = new PlannerTaskDetails();
									detail.PreviewType = taskDetail.PreviewType;
									PlannerLib.Consent.GraphApi.UpdateTaskDetails(newtaskDetail, detail);
								}
								catch (Exception ex)
								{
									Log.Error("Attempt to update task details may have failed: The reason could be server is not returning correct value to our get task details API.");
									Log.Error(ex);
								}
							}
							else
							{
								rslt.Add("Unable to update the attachments, description and checklist due to GetTaskDetail function error, if the error still exists after retrying, please see troubleshooting steps in User Guide or contact support@helpdesk.example for further assistance.");
							}
						}
						catch (Exception ex)
						{
							rslt.Add("Failed to update task details, " + Common.GetDetailedMsg(ex));
							Log.Error(ex);
						}
					}


					// Check whether conversation was copied or not
					if (includeConversation && !string.IsNullOrEmpty(task.ConversationThreadId))
					{
						try
						{
							// Each source post is re-posted as plain text with a trailer naming
							// the original sender and time. "f" gives the long date with short
							// time in the current culture.
							foreach (Microsoft.Graph.Post post in PlannerLib.Consent.GraphApi.GetPosts(sourcePlanD.GroupID, task.ConversationThreadId, false))
							{
								// Update Sender name of the message
								string sender = (post.Sender != null) ? post.Sender.EmailAddress.Name : post.From.EmailAddress.Name;
								string copiedMsg = "<br><br>------------ This comment was created by " + sender + " on " + post.CreatedDateTime.Value.ToString("f") + ".";
								Microsoft.Graph.Post conv = new Microsoft.Graph.Post()
								{
									Body = new ItemBody()
									{
										Content = PlannerLib.BE.PMUtil.ConvertHtmlToPlainText(post.Body.Content) + copiedMsg,

										ContentType = post.Body.ContentType
									}
								};

								// More than one comment can be posted to a target group if the thread is new
								if (string.IsNullOrEmpty(newTask.ConversationThreadId))
								{
									// The first post creates the thread. The loop then polls
									// GetPosts up to 35 times, 5 seconds apart (about 175 seconds
									// at most), until the new thread shows a post, before the next
									// post is sent.
									newTask = PlannerLib.Consent.GraphApi.CreateNewConversationForTask(targetPlan.GroupId, newTask, conv);

									// Try to ascertain the created thread by posting for a max of 35 attempts
									for (int i = 0; i < 35; i++)
									{
										try
										{
											List<Microsoft.Graph.Post> newposts = PlannerLib.Consent.GraphApi.GetPosts(targetPlan.GroupId, newTask.ConversationThreadId, false);
											if (newposts.Count > 0)
											{
												Log.Info($"GetPost returned {newposts.Count.ToString()}");
												break;
											}
										}
										catch (Exception ex)
										{
											Log.Info($"GetPost threw error {ex.Message}");
										}
										System.Threading.Thread.Sleep(5 * 1000);
									}
								}
								else
								{
									conv.ConversationThreadId = newTask.ConversationThreadId;
									PlannerLib.Consent.GraphApi.PostComment(targetPlan.GroupId, newTask.ConversationThreadId, conv);
								}

								// for resolution purpose, we do not need to post to office365 since status done above
								conv.CreatedDateTime = DateTime.Now;
								conv.From = new Microsoft.Graph.Recipient() { EmailAddress = new Microsoft.Graph.EmailAddress() { Name = PlannerLib.Consent.GraphApi.LoginInfo?.DisplayName } };
								comments.Add(conv);
							}
						}
						catch (Exception ex)
						{
							rslt.Add("Failed to copy conversation, " + Common.GetDetailedMsg(ex));
							Log.Error(ex);
						}
					}
				}
				else
				{
					throw new Exception("Failed to create the task");
				}

			}
			catch (Exception ex)
			{
				Log.Error(ex);
				string errMsg = Common.GetDetailedMsg(ex);

				// handle comments when daily quota limit exceeds
				if (errMsg.ToLower().Contains("message_restricted"))
				{
					throw new Exception(errMsg);
				}

				throw new Exception(string.Format("{0}, skipped importing the task", errMsg));
			}
			return rslt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ResolvedTaskWrapper GetResolvedTaskWrapper(Consent.Plan plan, PlannerTask2 task, Microsoft.Graph.PlannerTaskDetails taskDetail, List<Microsoft.Graph.Post> posts)
		{
			ResolvedTaskWrapper rslt = null;
			try
			{
				// get the plan details
				PlannerPlanDetails projectDetails = _allPlanDetails.FirstOrDefault(w => w.Id.Equals(plan.PlanId));
				if (projectDetails == null)
				{
					projectDetails = PlannerLib.Consent.GraphApi.GetProjectDetails(plan.PlanId);
					_allPlanDetails.Add(projectDetails);
				}

				// project users
				if (!_allMembers.ContainsKey(plan.PlanId))
				{
					List<Microsoft.Graph.User> projectUsers = PlannerLib.Consent.GraphApi.GetProjectUsers(plan.PlanId, null);
					if (projectUsers != null)
						_allMembers[plan.PlanId] = projectUsers;
				}

				if (!_allBuckets.ContainsKey(plan.PlanId))
				{
					List<Microsoft.Graph.PlannerBucket> allBuckets = PlannerLib.Consent.GraphApi.GetBuckets(plan.PlanId);
					if (allBuckets != null)
						_allBuckets[plan.PlanId] = allBuckets;
				}

				rslt = PlannerLib.BE.PMUtil.GetResolvedTask(new PlanDetail() { PlanID = plan.PlanId, DisplayName = plan.DisplayName, GroupID = plan.GroupId, Buckets = _allBuckets[plan.PlanId], ProjectDetail = projectDetails }, task, taskDetail, _allMembers[plan.PlanId].Select(m => m).ToList(), posts);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
			return rslt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Microsoft.Graph.PlannerBucket ResolveTargetBucket(PlannerTask2 task, Consent.Plan targetPlan)
		{
			if (!_allBuckets.ContainsKey(task.PlanId))
			{
				List<Microsoft.Graph.PlannerBucket> allBuckets = PlannerLib.Consent.GraphApi.GetBuckets(task.PlanId);
				if (allBuckets != null)
					_allBuckets[task.PlanId] = allBuckets;
			}

			Microsoft.Graph.PlannerBucket bucket = _allBuckets[task.PlanId]?.Where(b => b.Id.Equals(task.BucketId))?.FirstOrDefault();

			// get target bucket of the plan
			if (!_allBuckets.ContainsKey(targetPlan.PlanId))
			{
				List<Microsoft.Graph.PlannerBucket> allBuckets = PlannerLib.Consent.GraphApi.GetBuckets(targetPlan.PlanId);
				if (allBuckets != null)
					_allBuckets[targetPlan.PlanId] = allBuckets;
			}

			Microsoft.Graph.PlannerBucket targetBucket = _allBuckets[targetPlan.PlanId]?.Where(b => b.Name.Equals(bucket.Name, StringComparison.OrdinalIgnoreCase))?.FirstOrDefault();

			if (targetBucket == null)
			{
				targetBucket = PlannerLib.Consent.GraphApi.AddBucket(new Microsoft.Graph.PlannerBucket() { Name = bucket.Name, PlanId = targetPlan.PlanId, OrderHint = "  !" });
				if (targetBucket != null)
					_allBuckets[targetPlan.PlanId]?.Add(targetBucket);
			}

			return targetBucket;
		}

		#endregion

		#region Add Buckets

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> AddNewBucket(List<Dictionary<string, string>> plans, List<object> args, ActionUpdateDelegate _callback)
		{
			Log.Info((plans.Count));

			// read the bucket name
			string bucketName = args[0].ToString();

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			// collect all plan ids in the payload
			string[] planids = plans.Select(x => x[Constants_Headers.PlanIdHeader]).ToList().Distinct().ToArray();

			for (int index = 0; index < planids.Length; index++)
			{
				// define a shadow copy
				string plan = planids[index];

				// initialize a status object
				Dictionary<string, object> planStatus = new Dictionary<string, object>();

				// get plan name
				Consent.Plan planName = PlannerLib.Consent.GraphApi.GetMyPlans(false, null).FirstOrDefault(p => p.PlanId.Equals(plan));
				planStatus[Constants_Headers.PlanHeader] = planName?.DisplayName;
				planStatus[Constants_Headers.BucketHeader] = bucketName;

				try
				{
					// add the bucket to the plan
					Microsoft.Graph.PlannerBucket newBucketW2 = PlannerLib.Consent.GraphApi.AddBucket(new Microsoft.Graph.PlannerBucket() { Name = bucketName, PlanId = plan, OrderHint = "  !" });
					planStatus[Constants_Headers.StatusHeader] = (newBucketW2 != null) ? "Success" : "Failed";
				}
				catch (Exception ex)
				{
					planStatus[Constants_Headers.StatusHeader] = "Failed - " + Common.GetDetailedMsg(ex);
					Log.Error(ex);
				}

				rslt.Add(planStatus);
				_callback.Invoke(new ActionResultInfo() { ResultInfo = rslt });
			}

			return rslt;
		}
		#endregion

		#region Plan members Addition/Deletion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Dictionary<string, object>> AddorRemovePlanMembers(List<Dictionary<string, string>> plans, List<object> args, ActionUpdateDelegate _callback)
		{
			Log.Info((plans.Count));

			List<UserWrapper> addUsers = (List<UserWrapper>)args[0], removeUsers = (List<UserWrapper>)args[1];

			// Initialize the output
			List<Dictionary<string, object>> rslt = new List<Dictionary<string, object>>();

			// collect all plan ids in the payload
			string[] planids = plans.Select(x => x[Constants_Headers.PlanIdHeader]).ToList().Distinct().ToArray();

			foreach (string planID in planids)
			{
				// initialize a status object
				Dictionary<string, object> planStatus = new Dictionary<string, object>();

				// get plan name
				Consent.Plan selplan = PlannerLib.Consent.GraphApi.GetPlanW(planID);


				List<Microsoft.Graph.User> oldMembers = PlannerLib.Consent.GraphApi.GetGroupMembers(selplan.GroupId, null);
				// A copy is edited so that oldMembers still holds the current members for the
				// comparison in UpdatePlanMembers.
				List<Microsoft.Graph.User> newMembers = new List<Microsoft.Graph.User>(oldMembers.ToArray());

				// add the users that are not yet members
				foreach (UserWrapper user in addUsers)
				{
					// Users are compared by ID, so members already present are not added twice.
					if (!newMembers.Any(m => m.Id.Equals(user.Id)))
					{
						newMembers.Add(user);
					}
				}
				foreach (UserWrapper user in removeUsers)
				{
					// remove all the users to remove
					newMembers.RemoveAll(u => u.Id.Equals(user.Id));
				}

				planStatus[Constants_Headers.PlanHeader] = selplan?.DisplayName;

				try
				{
					string changes = string.Empty;
					string rlt = UpdatePlanMembers(planID, selplan.GroupId, oldMembers, newMembers, out changes);
					planStatus[Constants_Headers.StatusHeader] = (string.IsNullOrEmpty(rlt)) ? changes : rlt;
				}
				catch (Exception ex)
				{
					planStatus[Constants_Headers.StatusHeader] = "Failed - " + Common.GetDetailedMsg(ex);
					Log.Error(ex);
				}

				rslt.Add(planStatus);
				_callback.Invoke(new ActionResultInfo() { ResultInfo = rslt });
			}

			return rslt;
		}

		#endregion

		#region Create Plan Main

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Consent.Plan CreatePlan(Microsoft.Graph.Group groupInfo, List<Microsoft.Graph.User> users, ActionUpdateDelegate _callback, out string result)
		{
			Log.Info((groupInfo.DisplayName + " -- " + groupInfo.MailNickname));

			result = string.Empty;
			Consent.Plan newPlan = null;
			Microsoft.Graph.Group newGroup = null;
			string currentActionMsg = "Creating a new plan " + groupInfo.DisplayName + "...";
			try
			{
				UpdateStatus(currentActionMsg + "creating new group for the plan...", _callback);

				// create the group for the plan
				newGroup = PlannerLib.Consent.GraphApi.AddGroup(groupInfo);

				if (newGroup != null)
				{
					UpdateStatus(currentActionMsg + "adding members...", _callback);

					// add the signed in user to the group
					Microsoft.Graph.User me = PlannerLib.Consent.GraphApi.GetMe();
					PlannerLib.Consent.GraphApi.AddGroupMember(newGroup.Id, me);

					// the signed in user is already a member
					foreach (Microsoft.Graph.User user in users.Where(u => !u.Id.Equals(me.Id)))
					{
						// add the user to the group
						PlannerLib.Consent.GraphApi.AddGroupMember(newGroup.Id, user);
					}

					UpdateStatus(currentActionMsg, _callback);

					// add the plan
					Microsoft.Graph.PlannerPlan planW2 = PlannerLib.Consent.GraphApi.AddNewPlan(new Microsoft.Graph.PlannerPlan() { Owner = newGroup.Id, Title = newGroup.DisplayName });
					if (planW2 != null)
					{
						// get the details of the new plan and add it to all plans
						try
						{
							newPlan = PlannerLib.Consent.GraphApi.GetPlanDetailForNewPlan(planW2.Id);
							if (newPlan != null)
							{
								// update the cache for new plans
								PlannerLib.Consent.GraphApi.UpdateNewPlan_In_AllPlans_Cache(newPlan);
								// add to manage plans settings
								PM_Settings.UpdateNewPlanInManagePlans(newPlan);

								result = "The new plan objects was successfully created, however there may be a delay in creation of the plan at Office 365, if so please attempt the operation after few minutes";
							}
							else
							{
								result = "Failed to fetch office 365 plan, the plan details were not downloaded from the server during creation";
							}
						}
						catch (Exception ex)
						{
							result = "Failed to fetch office 365 plan, the plan details were not downloaded from the server during creation : " + Common.GetDetailedMsg(ex);
							Log.Error(ex);
						}
					}
					else
					{
						result = "Failed to update changes to Office 365 while creating the plan";
					}
				}
				else
				{
					result = "Failed to create a group, unable to create a new plan";
				}
			}
			catch (Exception ex)
			{
				// The message tells whether the group had been created before the failure.
				if (newGroup != null)
				{
					result = "Failed to create a new plan :" + Common.GetDetailedMsg(ex);
				}
				else
				{
					result = "Failed to create group for the plan : " + Common.GetDetailedMsg(ex);
				}
				Log.Error(ex);
			}
			return newPlan;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string UpdatePlanMembers(string planId, string groupId, List<Microsoft.Graph.User> oldMembers, List<Microsoft.Graph.User> newMembers, out string changes)
		{
			string rslt = string.Empty;
			changes = string.Empty;

			List<string> lstAdds = new List<string>();
			List<string> lstDels = new List<string>();

			try
			{
				// get only the selected added and deleted users
				foreach (Microsoft.Graph.User newUser in newMembers)
				{
					if (!oldMembers.Any(m => m.Id.Equals(newUser.Id)))
					{
						PlannerLib.Consent.GraphApi.AddGroupMember(groupId, newUser);
						lstAdds.Add(newUser.DisplayName);
					}
				}
				foreach (Microsoft.Graph.User oldUser in oldMembers)
				{
					if (!(newMembers.Any(m => m.Id.Equals(oldUser.Id))))
					{
						PlannerLib.Consent.GraphApi.RemoveGroupMember(groupId, oldUser.Id);
						lstDels.Add(oldUser.DisplayName);
					}
				}
			}
			catch (Exception ex)
			{
				rslt = "Failed to update Owner :" + Common.GetDetailedMsg(ex);
				Log.Error(ex);
			}

			if (lstAdds.Count > 0)
			{
				changes = "Added " + string.Join(",", lstAdds.ToArray()) + ";";
			}
			if (lstDels.Count > 0)
			{
				changes += "Deleted " + string.Join(",", lstDels.ToArray());
			}
			return rslt;
		}

		#endregion

		#region Status Update
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateProgressStatus(StatusInfo statusInfo)
		{
			try
			{
				ActionUpdateDelegate _callback = statusInfo.CallBackSource as ActionUpdateDelegate;
				if (statusInfo != null)
				{
					UpdateStatus(statusInfo.StatusMessage, _callback);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateStatus(string message, ActionUpdateDelegate callBackInfo)
		{
			if (callBackInfo != null)
			{
				try
				{
					ActionResultInfo rslt = new ActionResultInfo();
					rslt.IsProgressMsg = true;
					rslt.Message = message;
					if (!ActionThreadCancelled)
					{
						callBackInfo.Invoke(rslt);
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex);
				}
			}
		}
		#endregion
	}
}
