/*
 * Loads one Planner task into this window and keeps it in sync with Microsoft Graph through
 * PlannerLib.Consent.GraphApi. Task details, the description, custom fields, the checklist with
 * links to subtasks, and references with a link to a parent task go into taskVM and the window's
 * collections. Plan categories and conversation posts are loaded the same way, and new comments
 * are posted to the plan's group thread. Handlers remove assignees, and an attachment list is
 * parsed out of an RTF description. The members share taskVM, _allAttachments, _allPosts and
 * _allCategories, and the loaders read taskVM.CurrentTw and taskVM.IsSubTask, so those must be set
 * before the loaders are called.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Graph;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerAddIn.Properties;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using DragDropEffects = System.Windows.DragDropEffects;
using System.Windows;
using PlannerLib.BE;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using PlannerLib.Properties;
using System.Web;
using System.Windows.Resources;
using System.Collections.ObjectModel;
using PlannerLib.UI;
using PlannerLib;
using Color = System.Windows.Media.Color;
using ListBox = System.Windows.Controls.ListBox;
using ListView = System.Windows.Controls.ListView;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using System.Windows.Threading;

namespace PlannerAddIn
{
    public partial class UcTask : MetroWindow
    {

        /// <summary>
        /// Fills taskVM.CurrentTdw, the description box, the custom fields, taskVM.checkLists,
        /// _allAttachments and the parent-task fields for tw. Any exception not caught by an inner
        /// block is logged and shown in a message box, so this async void method does not throw to
        /// its caller.
        /// </summary>
        private async void LoadTask(PlannerTask2 tw)
        {
            try
            {
                // Graph calls run through Task.Run so the window stays responsive; after each
                // await the code continues in the calling context and sets controls directly.
                Microsoft.Graph.PlannerTaskDetails tdw = await Task.Run(() =>
                {
                    return PlannerLib.Consent.GraphApi.GetTaskDetailsById(tw.Id);
                });

                // Returning here also skips the ShowProgressBar(false) call at the end of the
                // method.
                if (tdw == null)
                    return;

                taskVM.CurrentTdw = tdw;

                // load description/notes into text box

                if (!string.IsNullOrEmpty(taskVM.CurrentTdw.Description))
                {

                    // Only the text box gets the resolved text; CurrentTdw keeps the raw
                    // description, and that raw form is what AddCustomFields receives below.
                    tbDescription.Text = PMUtil.GetCustomFieldResolvedDescription(taskVM.CurrentTdw.Description);
                }

                PlannerTaskDetails settingsTdw = await Task.Run(() =>
                {
                    return GetCustomFieldSettingsDetails();
                });

                // Custom fields come from the description of the details returned by
                // GetCustomFieldSettingsDetails. A null result skips them.
                if (settingsTdw != null)
                {
                    AddCustomFields(settingsTdw.Description, taskVM.CurrentTdw.Description);
                }

                // Get the checklist
                ObservableCollection<ChecklistItem> checkLists = new ObservableCollection<ChecklistItem>();

                // The Graph checklist is keyed by item id, and that key becomes the ChecklistItem
                // Id.
                foreach (KeyValuePair<string, Microsoft.Graph.PlannerChecklistItem> checklistItem in taskVM.CurrentTdw.Checklist)
                {
                    // An IsChecked of null counts as not completed.
                    ChecklistItem item = new ChecklistItem { Id = checklistItem.Key, Title = checklistItem.Value.Title, IsCompleted = checklistItem.Value.IsChecked == null ? false : checklistItem.Value.IsChecked.Value ? true : false, OrderHint = checklistItem.Value.OrderHint };

                    // The test is > 0, not >= 0, so a marker at the very start of the title is not
                    // treated as a link; there must be text before it.
                    if (item.Title.IndexOf(Properties.Resources.TaskLink) > 0)
                    {
                        // The id follows the last marker. For "Ice-cream" + marker + "X1", title is
                        // "Ice-cream" and t_id is "X1".
                        string t_id = item.Title.Substring(item.Title.LastIndexOf(Properties.Resources.TaskLink) + Properties.Resources.TaskLink.Length);
                        string title = item.Title.Substring(0, item.Title.LastIndexOf(Properties.Resources.TaskLink));


                        try
                        {

                            // Each linked item is looked up one at a time, so a long checklist
                            // means as many sequential Graph calls.
                            PlannerTask2 subTask = await Task.Run(() =>
                            {
                                return PlannerLib.Consent.GraphApi.GetTaskById(t_id);
                            });

                            // Only a task in the same plan becomes a subtask. If the lookup
                            // throws, or returns null while PlanId is set, the empty catch leaves
                            // the item as a plain checklist entry.
                            if (taskVM.CurrentTw.PlanId != null && taskVM.CurrentTw.PlanId == subTask.PlanId)
                            {
                                item.IsSubTask = true;
                                item.SubTask = new SubTask(subTask);
                            }
                        }
                        catch
                        {

                        }
                    }

                    checkLists.Add(item);
                }

                //Add empty record to navigate
                checkLists.Add(new ChecklistItem());

                // The collection is assigned only after it is fully built, so bindings see the
                // complete list in one step.
                taskVM.checkLists = checkLists;

                // Get the external reference
                foreach (KeyValuePair<string, Microsoft.Graph.PlannerExternalReference> reference in taskVM.CurrentTdw.References.OrderBy(c => c.Value.Alias))
                {
                    // Every reference becomes an attachment, whether or not it links to a task;
                    // its key is used as both Id and Address.
                    _allAttachments.Add(new TaskAttachment() { Id = reference.Key, Name = reference.Value.Alias, Address = reference.Key });

                    // The same rule applies here: the marker must come after some text. Once
                    // IsSubTask is true, later references are not looked up.
                    if (!taskVM.IsSubTask && reference.Value.Alias.IndexOf(Properties.Resources.TaskLink) > 0)
                    {
                        string pt_id = reference.Value.Alias.Substring(reference.Value.Alias.LastIndexOf(Properties.Resources.TaskLink) + Properties.Resources.TaskLink.Length);

                        try
                        {
                            PlannerTask2 parentTask = await Task.Run(() =>
                            {
                                return PlannerLib.Consent.GraphApi.GetTaskById(pt_id);
                            });


                            // A null result is ignored. If CurrentTw.PlanId is null, Equals throws
                            // and the empty catch below skips this reference.
                            if (parentTask != null && taskVM.CurrentTw.PlanId.Equals(parentTask.PlanId))
                            {
                                taskVM.ParentTask = parentTask;
                                taskVM.ParentTaskTitle = parentTask.Title;
                                taskVM.IsSubTask = true;

                                // The first reference that resolves to a task in the same plan
                                // is the parent; references sorted after it by alias are still
                                // added to _allAttachments, but not looked up.
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The progress bar is still hidden after this, because ShowProgressBar(false) sits
                // outside the try.
                MessageBox.Show(Common.GetDetailedMsg(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            ShowProgressBar(false);
        }

        /// <summary>
        /// Rebuilds _allCategories from the plan's category names and the current task's applied
        /// categories.
        /// </summary>
        private async void LoadPlanCategories(string currentPlanId)
        {
            try
            {
                PlannerPlanDetails projectDetails = await Task.Run(() =>
                {
                    return PlannerLib.Consent.GraphApi.GetProjectDetails(currentPlanId);
                });

                // The field is set before the null check, so a null result also clears
                // this.projectDetails.
                this.projectDetails = projectDetails;

                // On null, _allCategories keeps whatever it held before.
                if (this.projectDetails == null)
                    return;

                //Get the categories
                _allCategories.Clear();

                // Always six fixed slots, each with its own color, whatever names the plan gives
                // them; Status comes from the task's applied flag, and an unset flag gives false.
                _allCategories.Add(new TaskCategory() { Id = Properties.Resources.Category1Id, Map = Properties.Resources.Category1Name, Name = projectDetails.CategoryDescriptions.Category1, Status = taskVM.CurrentTw.AppliedCategories.Category1.GetValueOrDefault(), BgColor = new SolidColorBrush(Color.FromRgb(240, 0, 255)) });
                _allCategories.Add(new TaskCategory() { Id = Properties.Resources.Category2Id, Map = Properties.Resources.Category2Name, Name = projectDetails.CategoryDescriptions.Category2, Status = taskVM.CurrentTw.AppliedCategories.Category2.GetValueOrDefault(), BgColor = new SolidColorBrush(Color.FromRgb(255, 72, 0)) });
                _allCategories.Add(new TaskCategory() { Id = Properties.Resources.Category3Id, Map = Properties.Resources.Category3Name, Name = projectDetails.CategoryDescriptions.Category3, Status = taskVM.CurrentTw.AppliedCategories.Category3.GetValueOrDefault(), BgColor = new SolidColorBrush(Color.FromRgb(255, 162, 0)) });
                _allCategories.Add(new TaskCategory() { Id = Properties.Resources.Category4Id, Map = Properties.Resources.Category4Name, Name = projectDetails.CategoryDescriptions.Category4, Status = taskVM.CurrentTw.AppliedCategories.Category4.GetValueOrDefault(), BgColor = new SolidColorBrush(Color.FromRgb(182, 223, 3)) });
                _allCategories.Add(new TaskCategory() { Id = Properties.Resources.Category5Id, Map = Properties.Resources.Category5Name, Name = projectDetails.CategoryDescriptions.Category5, Status = taskVM.CurrentTw.AppliedCategories.Category5.GetValueOrDefault(), BgColor = new SolidColorBrush(Color.FromRgb(1, 171, 153)) });
                _allCategories.Add(new TaskCategory() { Id = Properties.Resources.Category6Id, Map = Properties.Resources.Category6Name, Name = projectDetails.CategoryDescriptions.Category6, Status = taskVM.CurrentTw.AppliedCategories.Category6.GetValueOrDefault(), BgColor = new SolidColorBrush(Color.FromRgb(0, 222, 255)) });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Posts tbComments as an HTML comment on the task's conversation and adds it to _allPosts.
        /// Empty text only shows a prompt.
        /// </summary>
        private async void PostMessage()
        {
            if (!string.IsNullOrEmpty(tbComments.Text))
            {
                progressPost.Visibility = Visibility.Visible;

                try
                {
                    // The signed-in display name is preferred; if it is empty, the task's
                    // created-by label is shown as the author.
                    string userName = !string.IsNullOrEmpty(PlannerLib.Consent.GraphApi.LoginInfo?.DisplayName) ? PlannerLib.Consent.GraphApi.LoginInfo?.DisplayName : lbCreatedbyValue.Text;

                    Post post = new Post
                    {
                        Body = new ItemBody
                        {
                            Content = tbComments.Text.Trim(),
                            ContentType = BodyType.Html
                        }
                    };

                    // Unlike the loaders, these Graph calls run directly on the calling thread,
                    // not through Task.Run.
                    if (string.IsNullOrEmpty(taskVM.CurrentTw.ConversationThreadId))
                    {
                        // With no thread yet, a new conversation is created in the selected plan's
                        // group, and CurrentTw is replaced by the task that call returns.
                        taskVM.CurrentTw = PlannerLib.Consent.GraphApi.CreateNewConversationForTask((ddbtnPlans.SelectedItem as Plan).GroupId, taskVM.CurrentTw, post);
                    }
                    else
                    {
                        post.ConversationThreadId = taskVM.CurrentTw.ConversationThreadId;
                        PlannerLib.Consent.GraphApi.PostComment((ddbtnPlans.SelectedItem as Plan).GroupId, taskVM.CurrentTw.ConversationThreadId, post);
                    }

                    // The local list gets the comment at once, with local time and the untrimmed
                    // text, instead of reloading posts from Graph.
                    _allPosts.Add(new TaskPost { Name = userName, LastModifiedTime = DateTime.Now, Comment = tbComments.Text });

                    tbComments.Clear();
                    scrollHome.ScrollToEnd();
                }
                catch (Exception ex)
                {
                    // The progress indicator is collapsed again after the catch, so both paths end
                    // with it hidden.
                    progressPost.Visibility = Visibility.Collapsed;
                    Log.Error(ex);
                    MessageBox.Show("Unable to post the comment. " + Common.GetDetailedMsg(ex), "Post Comment", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                progressPost.Visibility = Visibility.Collapsed;
            }
            else
            {
                MessageBox.Show("Please enter a comment.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The button's Tag holds the assignee id, which is removed from AssignedUsers,
        /// SelResources and the task's Assignments. If no user matches, FirstOrDefault gives null
        /// and the two collection removals change nothing.
        /// </summary>
        private void btnRemoveResource_Click(object sender, RoutedEventArgs e)
        {
            var bt = sender as Button;
            string id = bt.Tag.ToString();
            var user = taskVM.AssignedUsers.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString()));
            taskVM.AssignedUsers.Remove(user);
            var removeUser = taskVM.SelResources.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString()));
            taskVM.SelResources.Remove(removeUser);
            taskVM.CurrentTw.Assignments.Remove(bt.Tag.ToString());
        }

        /// <summary>
        /// Replaces _allPosts with the posts of the given conversation thread in the plan's owning
        /// group.
        /// </summary>
        private async void LoadPost(string conversationThreadId, string planId)
        {
            try
            {
                // The list is cleared first, so a failure leaves it empty or only partly filled.
                _allPosts.Clear();

                // This plan lookup runs on the calling thread; only the post fetch goes through
                // Task.Run.
                Microsoft.Graph.PlannerPlan planW = PlannerLib.Consent.GraphApi.GetPlanById(planId);

                List<Post> posts = await Task.Run(() =>
                {
                    // The plan's Owner is used as the group that holds the thread.
                    return PlannerLib.Consent.GraphApi.GetPosts(planW.Owner, conversationThreadId, false);
                });

                foreach (Post p in posts)
                {
                    // Posts with no creation time, or whose body turns into empty plain text, are
                    // left out.
                    if (p.CreatedDateTime.HasValue)
                    {
                        string content = p.Body.Content.ConvertHtmlToPlainText();

                        if (!string.IsNullOrEmpty(content))
                        {
                            _allPosts.Add(
                                   new TaskPost
                                   {
                                       Name = p.From.EmailAddress.Name,
                                       LastModifiedTime = p.CreatedDateTime.Value.LocalDateTime,
                                       Comment = content
                                   });
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees no message and the list stays as far as
                // it got.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Does the same as btnRemoveResource_Click: the Tag id is removed from both collections
        /// and from the task's Assignments.
        /// </summary>
        private void btnRemoveMember_Click(object sender, RoutedEventArgs e)
        {
            var bt = sender as Button;
            var user = taskVM.AssignedUsers.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString()));
            taskVM.AssignedUsers.Remove(user);
            var removeUser = taskVM.SelResources.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString()));
            taskVM.SelResources.Remove(removeUser);
            taskVM.CurrentTw.Assignments.Remove(bt.Tag.ToString());
        }

        /// <summary>
        /// Reads the attachment block of an RTF description and adds plain, parent or subtask
        /// entries to _allAttachments, depending on taskVM.IsSubTask.
        /// </summary>
        private void AddAttachmentsFromDescription(string taskDescription, string originalDescription)
        {
            // Any exception ends parsing silently; entries added before it stay in
            // _allAttachments.
            try
            {
                if (taskDescription == null) return;

                if (taskDescription.IndexOf(Properties.Resources.AttachmentHeader) >= 0)
                {
                    int beginPos = taskDescription.IndexOf(Properties.Resources.AttachmentHeader);
                    // If the footer is missing, IndexOf gives -1, which is below beginPos, so the
                    // end becomes the last index of the text.
                    int endPos = taskDescription.IndexOf(Properties.Resources.AttachmentsFooter);
                    if (endPos
                        < beginPos)
                        endPos = taskDescription.Length - 1;
                    string customFields = taskDescription.FindStringBetweenTags(beginPos, endPos);

                    // Each RTF paragraph marker starts a new candidate line.
                    var lines = customFields.Split(new string[] { @"{\par}" }, StringSplitOptions.None);

                    foreach (var rtf in lines)
                    {
                        string line = rtf.GetRTFText();


                        // A line without the splitter is not an attachment entry and is skipped.
                        if (line.IndexOf(Properties.Resources.AttachmentSplitter) < 0) continue;

                        string[] parts = line.Split(new string[] { Properties.Resources.AttachmentSplitter }, StringSplitOptions.None);
                        string name = parts[0];
                        string address = "";

                        // The part after the first splitter is URL-encoded; carriage returns and
                        // outer spaces are removed before decoding.
                        string escapedHyperlink = parts[1];

                        escapedHyperlink = escapedHyperlink.Replace("\r", "").Trim();

                        address = HttpUtility.UrlDecode(escapedHyperlink);

                        // An address already present, for example from a task reference loaded by
                        // LoadTask, is not added twice.
                        if (_allAttachments.Any(a => a.Address.Equals(address))) continue;

                        // An address without Properties.Resources.Task is a plain attachment and needs both a
                        // name and an address.
                        if (address.IndexOf(Properties.Resources.Task) < 0)
                        {
                            if (
                           !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(address))
                            {
                                _allAttachments.Add(
                               new TaskAttachment
                               {
                                   Name = parts.Length > 0 ? name.Trim() : address,
                                   Address = address
                               });
                            }
                        }
                        else
                        {
                            if (taskVM.IsSubTask)
                            {
                                // A subtask keeps only the link whose raw RTF contains the Parent
                                // marker after position 0; its other task links are dropped.
                                if (rtf.IndexOf(Properties.Resources.Parent) > 0)
                                {
                                    // TaskId is everything after the first '='. For an address
                                    // "a?b=X7" it is "X7"; with no '=', IndexOf gives -1, so the
                                    // whole address is used.
                                    _allAttachments.Add(
                                   new TaskAttachment
                                   {
                                       Name = parts.Length > 0 ? name.Trim() : address,
                                       Address = address,
                                       Type = AttachmentType.Parent,
                                       TaskId = address.Substring(address.IndexOf('=') + 1)
                                   });
                                }
                            }
                            else
                            {
                                // A task that is not a subtask ignores the Parent link and keeps
                                // the other task links as subtasks.
                                if (rtf.IndexOf(Properties.Resources.Parent) > 0) continue;


                                if (parts.Length > 1)
                                {
                                    // TaskId is taken the same way as for the parent: the text
                                    // after the first '=' in the decoded address.
                                    _allAttachments.Add(
                                   new TaskAttachment
                                   {
                                       Name = name.Trim(),
                                       Type = AttachmentType.SubTask,
                                       Address = address,
                                       TaskId = address.Substring(address.IndexOf('=') + 1)
                                   });
                                }
                            }
                        }

                    }
                }
            }
            catch
            {

            }
        }
    }
}
