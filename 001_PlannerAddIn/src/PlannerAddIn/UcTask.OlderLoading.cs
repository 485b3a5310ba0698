/*
 * Loads a Planner task into the task window and handles closing it with unsaved changes. On load,
 * the task is fetched off the UI thread and stored in `taskVM.CurrentTw`. The plan, bucket,
 * assignee, category, post and detail loaders then fill the controls from it and from the lists
 * already held in `taskVM`. Most of those loaders are async void and are started without awaiting,
 * so after their first await they run interleaved rather than in order. On closing, the values on
 * screen are compared with that loaded state, and the user may save before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerLib;
using PlannerLib.Consent;
using PlannerLib.UI;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerAddIn.UI;
using Formatting = System.Xml.Formatting;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;

namespace PlannerAddIn
{
    /// <summary>
    /// Interaction logic for UcTask.xaml
    /// </summary>
    public partial class UcTask : MetroWindow
    {
        public bool IsCloseConfirmed = false;

        private async void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProgressBar(true);
                // `LoadPlannerTask` runs on a thread-pool thread, and its result is assigned back
                // on the UI thread after the await.
                taskVM.CurrentTw = await Task.Run(() =>
                {
                    return LoadPlannerTask();
                });

                // A null task shows the select-a-task error and leaves every loader unstarted, so
                // none of them ever sees a null `CurrentTw`.
                if (taskVM.CurrentTw != null)
                {
                    btnSave.Visibility = Visibility.Visible;
                    // These calls are not awaited; each runs synchronously only up to its own
                    // first await, so their controls fill in whichever order their background work
                    // finishes.
                    InitializePlan();
                    InitializeBuckets(taskVM.CurrentTw.PlanId, taskVM.CurrentTw.BucketId);
                    LoadAssignees(taskVM.CurrentTw.PlanId);
                    InitializeCategories(taskVM.CurrentTw.PlanId);

                    // The post history is requested only when the task has a conversation thread
                    // id.
                    if (!string.IsNullOrEmpty(taskVM.CurrentTw.ConversationThreadId))
                    {
                        InitializeTaskPosts(taskVM.CurrentTw.PlanId, taskVM.CurrentTw.ConversationThreadId);
                    }
                    InitializeOldTask();
                }
                else
                {
                    ShowProgressBar(false);
                    MessageBox.Show(Properties.Resources.msgSelectTaskPlease, Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (UnauthorizedAccessException ue)
            {
                ShowProgressBar(false);
                MessageBox.Show(Resources.msgInvalidPermission, MessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                ShowProgressBar(false);
                Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // `IsCloseConfirmed` set to true lets the window close without any check, which is how
            // the handler's own second `Close` call gets through.
            if (!IsCloseConfirmed)
            {
                var tw = GetUiValue();
                // The window counts as changed if the fields differ from the loaded task, the
                // checklist changed, or the description box differs from the loaded detail's
                // description; with no detail loaded, the description is not compared.
                if (tw.IsDiffFromNew(taskVM.CurrentTw) || taskVM.IsChecklistChanged() || (taskVM.CurrentTdw != null && !tbDescription.Text.IsEqual(taskVM.CurrentTdw.Description)))
                {
                    if (sender is MetroWindow ctrl)
                    {
                        // Cancel must be set before the first await, because the event handler
                        // returns to WPF at that await and the close decision is read then.
                        e.Cancel = true;

                        var result = await ctrl.ShowMessageAsync(Resources.lblWarning,Resources.msgTaskChangedNotSaved, MessageDialogStyle.AffirmativeAndNegative);

                        if (result == MessageDialogResult.Affirmative)
                        {
                            // A non-cancelable progress dialog is shown while the save runs.
                            ProgressDialogController controller = await ctrl.ShowProgressAsync("", Resources.msgTaskClosing, false);

                            try
                            {
                                controller.SetIndeterminate();

                                // The dialog stays up for one second before `SaveTask` starts on a
                                // background thread.
                                await Task.Delay(1000);

                                await Task.Run(() =>
                                {
                                    SaveTask();
                                });

                                controller.SetTitle("");
                                controller.SetMessage(Resources.msgTaskSaved);

                                await Task.Delay(500);

                                await controller.CloseAsync();
                                // The flag is set before `Close` is called again, so the
                                // re-entered Closing handler skips the comparison and the window
                                // really closes.
                                IsCloseConfirmed = true;

                                ctrl.Close();
                            }
                            catch (Exception ex)
                            {
                                // On a failed save the window stays open, because Cancel is
                                // already true and the flag is still false; the dialog becomes
                                // cancelable and shows the error.
                                controller.SetCancelable(true);
                                controller.Canceled += Controller_Canceled;
                                controller.SetTitle(Resources.lblError);
                                controller.SetMessage(Common.GetDetailedMsg(ex));
                                Log.Error(ex);
                            }

                            controller = null;
                        }
                        else
                        {
                            // Choosing not to save closes at once, discarding the edits through
                            // the same flag and re-close path.
                            IsCloseConfirmed = true;
                            ctrl.Close();
                        }
                        ctrl = null;
                    }
                }
            }
        }

        #region Function Method
        /// <summary>
        /// The caption is read from resources once, when the class is first initialized.
        /// </summary>
        public static string MessageBoxCaption = Resources.lblMessage;

        async public void InitializePlan()
        {
            try
            {
                // This only reads the plan list already held in `taskVM` from a background thread;
                // nothing is fetched here.
                var plans = await Task.Run(() =>
                {
                    return taskVM._allPlans;
                });

                if (plans != null && plans.Any())
                {
                    ddbtnPlans.ItemsSource = plans;
                    ddbtnPlans.DisplayMemberPath = "title";

                    // The first plan flagged `IsSelected` becomes the selection; when there is
                    // none, or no plans at all, the controls are hidden and a plan-not-found
                    // message is shown.
                    var plan = plans.Where(x => x.IsSelected).FirstOrDefault();

                    if (plan != null)
                        ddbtnPlans.SelectedItem = plan;
                    else
                    {
                        SetControlVisibility(false);
                        lbMessage.Content = Resources.msgPlanNotFound;
                        lbMessage.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    SetControlVisibility(false);
                    lbMessage.Content = Resources.msgPlanNotFound;
                    lbMessage.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public async void InitializeBuckets(string currentPlanId, string currentBucketId)
        {
            try
            {
                _allBuckets = await Task.Run(() =>
                {
                    // Buckets are fetched for the task's plan, and the list is kept in
                    // `_allBuckets`.
                    return PlannerLib.Consent.GraphApi.GetBuckets(currentPlanId);
                });

                ddbtnBuckets.ItemsSource = _allBuckets;
                ddbtnBuckets.DisplayMemberPath = "name";

                var bucket = _allBuckets.FirstOrDefault(t => t.Id.Equals(currentBucketId));

                // The task's own bucket is selected by id, falling back to the first bucket; for
                // an empty list the selection becomes null.
                ddbtnBuckets.SelectedItem = bucket ?? _allBuckets.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void LoadAssignees(string planId)
        {
            try
            {
                // The assignee list already held in `taskVM` is read here, not fetched.
                var assignees = await Task.Run(() =>
                {
                    return taskVM._allAssignee;
                });

                if (assignees != null && assignees.Any())
                {
                    // A user is kept when any assignment `UserId` contains that user's `Id` as a
                    // substring, so an exact id is matched as well.
                    var assigneeList = assignees.Where(a => taskVM.CurrentTw.Assignments.Users.Select(x => x.UserId)
                                                        .Any(m => m.Contains(a.Id) == true).Equals(true)).ToList();

                    var currentUser = BE.Common.GetCurrentUserAD();

                    // Exactly one assignee whose `UserName` equals the signed-in user's is shown
                    // as "Me"; two assignees, or one other user, are shown as the name list built
                    // from all assignees.
                    if (assigneeList.Count == 1 && assigneeList.FirstOrDefault().UserName == currentUser?.UserName)
                    {
                        ddlAssignedTo.Text = Resources.lblMe;
                    }
                    else
                    {
                        ddlAssignedTo.Text = taskVM.CurrentTw.GetAssigneeUserNameList(assignees);
                    }

                    ddlAssignedTo.IsEnabled = true;
                    // The matched users are stored as the task's current assignees in the view
                    // model.
                    taskVM._assignees = assigneeList;
                }
                else
                {
                    // An empty or null assignee list hides the controls and shows an
                    // assignee-not-found message.
                    SetControlVisibility(false);
                    lbMessage.Content = Resources.msgAssigneeNotFound;
                    lbMessage.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void InitializeCategories(string planId)
        {
            try
            {
                var categories = taskVM._allCategory;
                var applied = taskVM.CurrentTw.AppliedCategories?.Categories;
                var currentCategoryList = new List<Microsoft.Graph.PlannerCategory>();
                // A "None" entry with id `category0` is put first, so index 0 always means no
                // category and the plan's categories follow from index 1.
                currentCategoryList.Add(new Microsoft.Graph.PlannerCategory
                {

                    Id = "category0",
                    Name = Resources.btnNone

                });

                if (categories != null)
                    currentCategoryList.AddRange(categories);


                // Items is cleared before ItemsSource is set, because WPF refuses an ItemsSource
                // while the Items collection holds entries.
                dpCategory.Items.Clear();
                dpCategory.ItemsSource = currentCategoryList;
                dpCategory.DisplayMemberPath = "Name";

                // The applied category is matched to the list by id; if it is the "None" entry,
                // index 0 is selected.
                if (taskVM.CurrentTw._appliedCategory != null)
                {
                    var currentAppliedCategory = currentCategoryList.FirstOrDefault(c => c.Id.Equals(taskVM.CurrentTw._appliedCategory.Id));

                    if (currentAppliedCategory != null)
                    {
                        if (ReferenceEquals(currentAppliedCategory, currentCategoryList[0]))
                        {
                            dpCategory.SelectedIndex = 0;
                        }
                        else
                        {
                            foreach (var item in dpCategory.Items)
                            {
                                // Otherwise the plan category with the same id and a name starting
                                // with the applied name is added to the multi-selection.
                                var category = categories.Where(c => c.Id.Equals(currentAppliedCategory.Id) == true && c.Name.StartsWith(currentAppliedCategory.Name)).FirstOrDefault();

                                if (category != null)
                                {
                                    dpCategory.SelectedItems.Add(category);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // default category
                    dpCategory.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public async void InitializeTaskPosts(string planId, string conversationId)
        {
            try
            {
                var (check, threads) = await Task.Run(() =>
                {
                    // The existence check and the thread download both run on one background
                    // thread and come back together as a tuple.
                    var retVal = PlannerLib.Consent.GraphApi.IsExistTask(conversationId);
                    var _threads = new Microsoft.Graph.Post().GetConversationThread(conversationId);
                    return (retVal, _threads);
                });

                // The post history is shown only when the task exists and the thread has at least
                // one post; each post becomes a `UcPost` control.
                if (check && threads.Any() == true)
                {
                    this.grdPostHistory.Visibility = Visibility.Visible;
                    this.ItemsControlPost.Items.Clear();

                    foreach (var t in threads)
                    {
                        var postUC = new UcPost(t);

                        // The same control is recorded in the task's `TaskPosts` and shown in the
                        // list, so both hold the same instances.
                        taskVM.CurrentTw.TaskPosts.Add(new TaskPost
                        {
                            UserControl = postUC
                        });

                        this.ItemsControlPost.Items.Add(postUC);
                    }

                }
                else
                {
                    // With no posts, `TaskPosts` is set to null and the panel is hidden and
                    // emptied.
                    this.grdPostHistory.Visibility = Visibility.Collapsed;
                    this.taskVM.CurrentTw.TaskPosts = null;
                    this.ItemsControlPost.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // A failure is logged only, with no message box, and leaves the same empty state
                // as having no posts.
                this.grdPostHistory.Visibility = Visibility.Collapsed;
                this.taskVM.CurrentTw.TaskPosts = null;
                this.ItemsControlPost.Items.Clear();
            }
        }

        async private void InitializeOldTask()
        {
            try
            {
                taskVM.CurrentTdw = await Task.Run(() =>
                {
                    // Task details are requested with `skipCacheRead` false, so a cached detail
                    // may be returned.
                    return PlannerLib.Consent.GraphApi.GetTaskDetail(taskVM.CurrentTw.Id?.ToString(), skipCacheRead:false);
                });

                if (taskVM.CurrentTdw != null && taskVM.CurrentTdw.Description != null)
                {
                    // The description placed here is the baseline that the Closing handler
                    // compares the text box against.
                    tbDescription.Text = taskVM.CurrentTdw.Description;
                }

                if (taskVM.CurrentTdw != null && taskVM.CurrentTdw.Checklist != null)
                {
                    var checklistItems = new ObservableCollection<ChecklistItem>();
                    foreach (var item in taskVM.CurrentTdw.Checklist)
                    {
                        // Each checklist entry is copied into a bindable `ChecklistItem` that
                        // keeps its dictionary key as `Id`; a missing `IsChecked` becomes false
                        // through `Convert.ToBoolean`.
                        checklistItems.Add(new ChecklistItem
                        {
                            Title = item.Value.Title,
                            IsChecked = Convert.ToBoolean(item.Value.IsChecked),
                            Order = item.Value.OrderHint,
                            LastModifiedBy = item.Value.LastModifiedBy,
                            LastModifiedDateTime = item.Value.LastModifiedDateTime,
                            Id = item.Key
                        });


                        // `Guid.Parse` throws a `FormatException` for a key that is not a GUID,
                        // and an all-zero GUID throws here. Either way the catch below reports it,
                        // and neither the checklist nor the links are stored.
                        if (Guid.Parse(item.Key) == default)
                        {
                            throw new Exception("Invalid item id '" + item.Key + "', '" + item.Value.Title + "'");
                        }
                    }

                    // The checklist goes into the task wrapper as well as the grid, so both refer
                    // to the same collection.
                    taskVM.CurrentTw._checklist = checklistItems;
                    dgChecklistItems.ItemsSource = checklistItems;
                }

                if (taskVM.CurrentTdw != null && taskVM.CurrentTdw.References != null)
                {
                    var references = new Dictionary<string, Microsoft.Graph.PlannerExternalReference>();
                    // Each external reference is copied field by field into a new dictionary under
                    // the same key, and stored as the task's links.
                    foreach (var item in taskVM.CurrentTdw.References)
                    {
                        references.Add(item.Key, new Microsoft.Graph.PlannerExternalReference()
                        {
                            Alias = item.Value.Alias,
                            Type = item.Value.Type,
                            Preview = item.Value.Preview,
                            LastModifiedDateTime = item.Value.LastModifiedDateTime,
                            LastModifiedBy = item.Value.LastModifiedBy,
                        });
                    }
                    taskVM.CurrentTw._links = references;
                }

                // Load Old Assignees
                var oldAssignee = await Task.Run(() =>
                {
                    // The task's assignees are fetched in a separate call and kept as the old
                    // assignee ids.
                    return PlannerLib.Consent.GraphApi.GetAssignogUser(taskVM.CurrentTw.Id?.ToString());
                });

                if (oldAssignee != null)
                {
                    // The null-conditional chain stores null when either `Assignments` or `Users`
                    // is missing.
                    taskVM.CurrentTw._oldAssignees = oldAssignee.Assignments?.Users?.Select(x => x.UserId)?.ToList();
                }
            }
            catch (Exception ex)
            {
               Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion
    }
}
