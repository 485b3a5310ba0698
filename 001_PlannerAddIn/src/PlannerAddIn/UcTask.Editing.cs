/*
 * Implements the editing side of the task window: assignee and attachment handlers, comment
 * posting, task deletion, a browser and uploader for the plan group's drive, and the checklist
 * grid. Save first checks that a plan and a known bucket are chosen. It then builds a change set
 * from the controls with GetUiValue and creates the task or sends an update conditioned on the
 * loaded ETag. After that it mails assignee and completion changes, writes details, plan labels
 * and the task format, and re-reads the task. Shared state is taskVM (loaded task, details,
 * format, parent) plus the _allAttachments, _allMembers, _allBuckets and drive collections bound
 * to the window. ResultData is how a deleted or saved task is handed back to the window's caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using Microsoft.Graph;

using PlannerLib.Consent;

using PlannerAddIn.Consent;
using PlannerAddIn.BE;
using System.ComponentModel;

using _Windows = System.Windows;
using UIBE = PlannerLib.BE;
using MahApps.Metro.IconPacks;
using PlannerLib.BE;
using PlannerLib.UI;
using System.Web;
using PlannerLib.Addin;
using PlannerLib;

namespace PlannerAddIn
{
    /// <summary>
    /// Interaction logic for UcTask.xaml
    /// </summary>
    public partial class UcTask : MetroWindow
    {
        /// <summary>
        /// Does the lookup only for a Button sender; any other sender leaves assigneeTextBlock as
        /// it was and still opens the menu, with a null placement target because the cast yields
        /// null.
        /// </summary>
        private void btnAssignee_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var tag = (sender as Button).Tag.ToString();
                // The Tag names either a custom button entry or a named element. The result is
                // kept in assigneeTextBlock for the context menu that opens next.
                if (!CustomButtons.ContainsKey(tag))
                {
                    assigneeTextBlock = FindName(tag) as TextBlock;
                }
                else
                {
                    assigneeTextBlock = CustomButtons[tag];
                }
            }
            // FindResource throws when the key is absent, so the null check only covers a resource
            // of another type.
            ContextMenu cm = this.FindResource("cmAssignee") as ContextMenu;
            if (cm == null)
                return;
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;
        }

        /// <summary>
        /// One handler serves three buttons; the sender picks the post type, and an unknown sender
        /// falls back to a note.
        /// </summary>
        private async void btnPost_Click(object sender, RoutedEventArgs e)
        {
            var type = TaskPostType.Note;
            if (sender == btnPost)
                type = TaskPostType.Note;
            else if (sender == btnLink)
                type = TaskPostType.Link;
            else if (sender == btnAppointment)
                type = TaskPostType.Appointment;
            // Link and appointment posts take their text from the dialog, which overwrites
            // tbComments. Empty input cancels. Notes use tbComments as typed.
            if (type != TaskPostType.Note)
            {
                // The appointment prompt includes the current task's title and turns on the
                // dialog's selector button; the link prompt has no selector.
                InputDialog d = new InputDialog(type == TaskPostType.Link ? "Enter Link" : "Pick appointment for Subject=" + taskVM.CurrentTw.Title) { AutoGenerateSelectorButton = type == TaskPostType.Appointment };
                // The returned value is not read; whether a post follows depends only on the text
                // left in txtInput.
                var result = await DialogManager.ShowMetroDialogAsync(this, d);
                if (string.IsNullOrEmpty(d.txtInput.Text))
                    return;
                tbComments.Text = d.txtInput.Text;
            }
            else
            {
                if (string.IsNullOrEmpty(tbComments.Text))
                    return;
            }
            // PostComment turns link text into an anchor before posting, so tbComments must
            // already hold the final text here.
            await PostComment(type, true);
        }
        private void btnCklistPromote_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Adds a link attachment to the local list only; the task's references are written on
        /// Save, when SetCheckList turns _allAttachments into references. LinkDetails is a Windows
        /// Forms dialog, hence the Forms DialogResult comparison.
        /// </summary>
        private void btnAttachmentAdd_Click(object sender, RoutedEventArgs e)
        {
            LinkDetails link = new LinkDetails("","") { TopMost = true };
            if(link.ShowDialog() != _Windows.Forms.DialogResult.OK)
                return;
            try
            {
                _allAttachments.Add(new TaskAttachment { Name = link.DisplayText, Address = link.Address });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Properties.Resources.ERR_AddAttachment, Properties.Resources.Warning, MessageBoxButton.OK,
                            MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// The icon's Tag carries the attachment address, which serves as the attachment's key; the
        /// first entry whose address matches exactly, case included, is the one edited.
        /// </summary>
        private void iconEditAttachment_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string address;
            PackIconModern icon = sender as PackIconModern;
            if (icon?.Tag == null)
            {
                if (taskVM.CurrentTdw == null)
                    return;
            }
            address = icon.Tag.ToString();
            TaskAttachment taskAttachment = _allAttachments.FirstOrDefault(a => { return a.Address == address; });
            if (taskAttachment == null)
                return;
            LinkDetails linkDetails = new LinkDetails(taskAttachment.Address, taskAttachment.Name) { TopMost = true };
            if (linkDetails.ShowDialog() != _Windows.Forms.DialogResult.OK)
                return;
            try
            {
                // Updates only when the address or name differs ignoring case; e.g. renaming
                // "Spec" to "spec" with the same address counts as unchanged and keeps the old
                // entry.
                if (!taskAttachment.Address.Equals(linkDetails.Address, StringComparison.OrdinalIgnoreCase) ||
                    !taskAttachment.Name.Equals(linkDetails.Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (address == linkDetails.Address)
                        address = null;
                    // The entry is changed in place; the change reaches the task only on the next
                    // Save.
                    taskAttachment.Name = linkDetails.DisplayText;
                    taskAttachment.Address = linkDetails.Address;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Properties.Resources.ERR_UpdateAttachment, Properties.Resources.Warning, MessageBoxButton.OK,
                            MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Asks for confirmation before anything else, then removes the first attachment whose
        /// address equals the icon's Tag.
        /// </summary>
        private void iconDeleteAttachment_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.MSG_ConfirmDeleteAtachment,
                Properties.Resources.Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.Yes)
            {
                string address;
                PackIconModern icon = sender as PackIconModern;
                if (icon?.Tag == null)
                {
                    if (taskVM.CurrentTdw == null)
                        return;
                }
                address = icon.Tag.ToString();
                try
                {
                    var attachment = _allAttachments.FirstOrDefault(a => a.Address == address);
                    // When no address matches, attachment is null and Remove finds nothing, so the
                    // list is left unchanged.
                    _allAttachments.Remove(attachment);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    MessageBox.Show(Properties.Resources.ERR_AddAttachment, Properties.Resources.Warning, MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                }
            }
        }
        /// <summary>
        /// Opens only tags that parse as absolute http or https URIs; e.g. a file URI or a relative
        /// path is ignored, so nothing but a web address reaches the shell.
        /// </summary>
        private void btnAttachment_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b?.Tag != null)
            {
                Uri target;
                if (Uri.TryCreate(b.Tag.ToString(), UriKind.Absolute, out target) &&
                    (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(target.AbsoluteUri);
                }
            }
        }
        /// <summary>
        /// Deletes on the service right after the user confirms; there is no local undo.
        /// </summary>
        private void btnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (taskVM.CurrentTw == null)
                    return;
                var r = MessageBox.Show(Properties.Resources.MSG_ConfirmToRemove, Properties.Resources.Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (r == MessageBoxResult.Yes)
                {
                    // ResultData gets two items here, where a saved task hands back three (see
                    // RefreshTaskData), which lets the caller tell a deletion from a save.
                    GraphApi.DeleteTask(taskVM.CurrentTw);
                    // The deleted task goes back without a resolved row: its caller removes the row.
                    ResultData = new List<object> { ddbtnPlans.SelectedItem, taskVM.CurrentTw };
                    ddbtnPlans.SelectedItem = null;
                    ((this.Parent as MetroWindow) ?? this).Close();

                    MessageBox.Show(Properties.Resources.TaskSuccessDeleteNote, Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Any failure, including one in the delete call, is logged and shown with the
                // detailed message; the window then stays open.
                MessageBox.Show(BE.Common.GetDetailedMsg(ex), Properties.Resources.Critical, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Runs only when signed in and a task is loaded; with prefix P and task id abc the address
        /// is "PTask/abc?Type=Details".
        /// </summary>
        private void btnViewNativePlannerTask_Click(object sender, RoutedEventArgs e)
        {
            if (GraphApi.IsSignedIn() && taskVM.CurrentTw != null)
            {
                string uri = string.Format("{0}Task/{1}?Type=Details",
                    GraphApi.LoginInfo.UrlPrefix,
                        taskVM.CurrentTw.Id);

                Process.Start(uri);
            }
        }

        /// <summary>
        /// Returns a new PlannerTask2 holding only what the controls show, not a copy of the loaded
        /// task; fields whose control has no choice stay unset.
        /// </summary>
        private PlannerTask2 GetUiValue()
        {

            var selectedTask = new PlannerTask2();

            var pb = ddbtnBuckets.SelectedItem as PlannerBucket;
            if (pb != null)
                selectedTask.BucketId = pb.Id;
            // Status index to percent: 0 gives 0, 1 gives 50, 2 gives 100. Any other index, e.g.
            // -1 with nothing chosen, leaves PercentComplete unset. PostMailForUpdates and
            // CheckParentIncompleteTask compare this value with 100.
            switch (ddbtnStatus.SelectedIndex)
            {
                case 0:
                    selectedTask.PercentComplete = 0;
                    break;
                case 1:
                    selectedTask.PercentComplete = 50;
                    break;
                case 2:
                    selectedTask.PercentComplete = 100;
                    break;
            }

            // The four priority entries map in list order to 1, 3, 5 and 9; an index of -1 leaves
            // Priority unset.
            switch (cmbAllPriority.SelectedIndex)
            {
                case 0:
                    selectedTask.Priority = 1;
                    break;
                case 1:
                    selectedTask.Priority = 3;
                    break;
                case 2:
                    selectedTask.Priority = 5;
                    break;
                case 3:
                    selectedTask.Priority = 9;
                    break;
            }

            // The task's conversation, so that the mails of the save go to it.
            selectedTask.ConversationThreadId = taskVM.CurrentTw?.ConversationThreadId;

            // An empty title box leaves Title unset; Save then falls back to the loaded title
            // through GetTitleUpdates.
            if (!string.IsNullOrEmpty(tbTitle.Text))
                selectedTask.Title = tbTitle.Text;
            // Passes the loaded assignments together with the ids of members ticked as assigned;
            // when _allMembers is null the second argument is null.
            selectedTask.SetAssignments(taskVM.CurrentTw?.Assignments,
                _allMembers?.Where(s => s.Assigned).Select(f => f.Id).ToList());

            // Each picker date is cut to a UTC date without time; an empty picker gives null.
            selectedTask.StartDateTime = dtpStartDate.SelectedDate?.GetUtcDateWithOutTime();
            selectedTask.DueDateTime = dtpDueDate.SelectedDate?.GetUtcDateWithOutTime();

            selectedTask.UpdateCategories(PlannerCategories);

            return selectedTask;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its errors; all failures are
        /// handled in the catch below.
        /// </summary>
        public async void Save()
        {

            // btnSave_Click checks the same choices first; this guard covers direct calls to this
            // public method.
            if (ddbtnPlans.SelectedItem == null || ddbtnBuckets.SelectedItem == null)
            {
                await ShowMessage(Properties.Resources.MSG_NoSelectGroupPlanFolder);
                return;
            }

            try
            {
                var plan = ddbtnPlans.SelectedItem as Plan;

                var uiTw = GetUiValue();
                // A new task is created from the UI values under ParentTask when there is one; a
                // null result ends the save without a message.
                if (taskVM.CurrentTw == null)
                {
                    taskVM.CurrentTw = await GraphApi.CreateTask(uiTw, taskVM.ParentTask);

                    if (taskVM.CurrentTw == null)
                        return;
                    ddbtnPlans.SelectedItem = null;
                }
                else
                {
                    // For an existing task the loaded ETag is copied, so the update is
                    // conditional; if the task changed on the service since loading, the call
                    // fails with the precondition error handled in the catch.
                    uiTw.SetETag(taskVM.CurrentTw);
                }

                // Null when there is no parent, otherwise whether the sub-task's new percent
                // differs from the parent's. Example: parent at 100, sub-task saved at 50 gives
                // true, and CheckParentIncompleteTask then sets the parent to 50.
                bool? parentUpdate = taskVM.ParentTask != null ? taskVM.ParentTask.PercentComplete != uiTw.PercentComplete : (bool?)null;
                PlannerTaskDetails ptd = new PlannerTaskDetails();
                // SetCheckList fills ptd, which is then compared with the loaded details, and the
                // checklist, title and details update runs only when IsSame reports a difference.
                SetCheckList(ptd);
                if (!ptd.IsSame(taskVM.CurrentTdw))
                {
                    // A null default title makes an empty title box fall back to the loaded task's
                    // own title.
                    uiTw.SetTitle(taskVM.CurrentTw, GetTitleUpdates(taskVM.CurrentTw, uiTw.Title, taskVM.CurrentTdw, ptd, null));
                    // New assignees get their board order hints, which go into the task format
                    // before the task update is sent.
                    List<PlannerAssignedToTaskBoardTaskFormat> assigneesToAdd = GetAssigneesToAdd(); if (taskVM.CurrentTw != null) taskVM.UpdateTaskFormatAfterValidation(taskVM.CurrentTw, assigneesToAdd);
                    await GraphApi.UpdatePlannerTask2(uiTw, assigneesToAdd);

                    // The loaded details are copied so that UpdateTaskDetails receives old and new
                    // values as separate objects; its result replaces CurrentTdw.
                    PlannerTaskDetails ptdSource = new PlannerTaskDetails();
                    PlannerLib.BE.PMUtil.CopyObject(taskVM.CurrentTdw, ref ptdSource);
                    taskVM.CurrentTdw = await GraphApi.UpdateTaskDetails(ptdSource, ptd, taskVM.CurrentTw);
                }
                // Passed by ref because the mails can hand back a task with a newer ETag; every
                // call below must use the replaced uiTw.
                PostMailForUpdates(ref uiTw);
                // Runs after the mails so that the order hints land on the object that is finally
                // sent.
                UpdateAssigneePriority(uiTw.Assignments);

                await GraphApi.UpdatePlannerTask(uiTw, taskVM.CurrentTdw);

                //check for parent incomplete task status and modify if exists
                await CheckParentIncompleteTask(parentUpdate, uiTw);

                // Each custom field keeps UnitValue unless a resolved value exists and compares
                // equal; e.g. resolved "5" and unit "5" make the unit take the resolved object,
                // while unit "7" stays "7".
                CustomFields.ToList().ForEach(cf => cf.UnitValue = ((cf.ResolvedUnitValue == null || cf.ResolvedUnitValue.GetCFValueForComparision().ToString() != cf.UnitValue.GetCFValueForComparision().ToString()) ? cf.UnitValue : cf.ResolvedUnitValue));
                // The window's label names, when changed, go to the plan first.
                UpdateProjectDetailChanges();
                // Built from the state after all updates so the task format reflects what was just
                // saved; Actualized is copied from the view model.
                ResolvedTaskWrapper rtw = GetResolvedTaskWrapper(plan, uiTw, taskVM.CurrentTdw);
                rtw.Actualized = taskVM.IsActualized;
                // Writes the plan's category descriptions back every time, whether or not the
                // names changed.
                PlannerLib.Consent.GraphApi.UpdateProjectDetails(projectDetails,
                    new PlannerPlanDetails
                    {
                        CategoryDescriptions = projectDetails.GetCategoryDescriptions()
                    });
                // A null format from the service clears IsActualized in the view model.
                taskVM.CurrentTwf = await GraphApi.UpdateTaskFormat(rtw, taskVM.CurrentTwf, taskVM.CurrentTw);
                if (taskVM.CurrentTwf == null)
                    taskVM.IsActualized = null;

                // Re-reads the task and closes the dialog with true, so a successful save always
                // ends the window.
                await RefreshTaskData(this.taskVM, true);
            }
            catch (Exception ex)
            {

                // The ETag conflict is recognised by its exact message text and shown as
                // information without logging; every other error is logged and shown in detail.
                if (ex.Message == "Precondition failed. Resource ETag is not up-to-date.")
                    await ShowMessage(Properties.Resources.InfoETagUpdated);
                else
                {
                    Log.Error(ex);
                    await ShowMessage(BE.Common.GetDetailedMsg(ex));
                }
            }
        }
        /// <summary>
        /// Combines plan data (buckets, plan details, custom fields), the task, its details, the
        /// members and the posts into one resolved wrapper.
        /// </summary>
        private ResolvedTaskWrapper GetResolvedTaskWrapper(Plan plan, PlannerTask2 task, PlannerTaskDetails taskDetail)
        {

            var pd = new PlanDetail
            {
                PlanID = plan.PlanId,
                DisplayName = plan.DisplayName,
                GroupID = plan.GroupId,
                Buckets = _allBuckets.ToList(),
                ProjectDetail = projectDetails,
                CustomFields = CustomFields,
            };

            List<Post> comments = new List<Post>();
            // Each post becomes a Graph Post carrying only the sender name, the body and the
            // post's last modified time as its creation time.
            foreach (TaskPost tp in _allPosts)
            {
                comments.Add(new Post
                {
                    From = new Recipient { EmailAddress = new EmailAddress { Name = tp.Name } },
                    Body = new ItemBody { Content = tp.Comment },
                    CreatedDateTime = tp.LastModifiedTime
                });
            }
            // Each member is converted to a Graph User through its cast.
            var members = _allMembers.Select(m => (Microsoft.Graph.User)m).ToList();

            ResolvedTaskWrapper rtw = PlannerLib.BE.PMUtil.GetResolvedTask(pd, task, taskDetail,
                members, comments);

            rtw.CustomFieldSettings = CustomFields;

            // Parent title and id are set only for a sub-task; otherwise they stay as
            // GetResolvedTask left them.
            if (taskVM.ParentTask != null)
            {
                rtw.ParentTask = taskVM.ParentTask.Title;
                rtw.ParentTaskId = taskVM.ParentTask.Id;
            }

            return rtw;

        }
        /// <summary>
        /// Compares the plan's category names with the window's label list in order; SequenceEqual
        /// is order-sensitive, so reordering also counts as a change. Only then is the plan updated
        /// and projectDetails replaced with the returned value.
        /// </summary>
        private void UpdateProjectDetailChanges()
        {
            try
            {
                var pd = new PlannerPlanDetails();
                if (!projectDetails.GetCategoryNames().SequenceEqual(
                    _allCategories.Select(t => t.Name).ToList()))
                {
                    pd.UpdateCategoryNames(_allCategories.Select(t => t.Name).ToList());
                    projectDetails = GraphApi.UpdateProjectDetails(projectDetails, pd);
                }

            }
            catch (Exception ex)
            {
                // Failures are only logged, so Save goes on with the old plan details.
                Log.Error(ex);
            }
        }
        /// <summary>
        /// Sends up to three mails to the plan group, one each for removed assignees, added
        /// assignees and completion; each PostMail may replace tw.
        /// </summary>
        private void PostMailForUpdates(ref PlannerTask2 tw)
        {
            // A first mail makes the task's conversation and hands back the task as the service
            // has it; the edits keep its ETag and conversation and are saved after the mails.
            var edited = tw;
            try
            {
                List<string> ids;
                // Compares the loaded and edited assigned ids against the member list; the return
                // value lists the added assignees and ids lists the removed ones, and both are
                // joined into the mail text.
                List<string> addedMembers = PlannerAddIn.BE.Common.GetAssigneeChanges(
                    _allMembers.Select(u => new Microsoft.Graph.User
                    {
                        Id = u.Id,
                        DisplayName = u.DisplayName

                    }).ToList(), taskVM.CurrentTw.GetAssignedToUserIds(), tw.GetAssignedToUserIds(), out ids);

                var sselplan = ddbtnPlans.SelectedItem as Plan;
                // Save calls this only after checking that a plan is chosen; any failure here is
                // caught and logged below.
                string groupId = sselplan.GroupId;
                if (ids.Count > 0)
                {
                    PlannerManager.PostMail(groupId, ref tw,
                       string.Concat("The task assignee(s) has been removed: ", string.Join(", ", ids.ToArray())));
                }
                if (addedMembers.Count > 0)
                {
                    PlannerManager.PostMail(groupId, ref tw,
                        string.Concat("New task assignee(s) assigned.", System.Environment.NewLine,
                        "Please take the responsibilities of following task assignee(s): ",
                        string.Join(", ", addedMembers.ToArray())));
                }
                // Mails only on the change to complete: e.g. loaded 50 and saved 100 sends it,
                // loaded 100 and saved 100 does not.
                if (taskVM.CurrentTw.PercentComplete != 100 && tw.PercentComplete == 100)
                {
                    PlannerManager.PostMail(groupId, ref tw, "The task status has been completed");
                }
                // A reference comparison: tw differs from edited only when a PostMail replaced it.
                if (tw != edited)
                {
                    edited.SetETag(tw);
                    edited.ConversationThreadId = tw.ConversationThreadId;
                    tw = edited;
                }

            }
            catch (Exception ex)
            {
                // A failed mail is logged and the save goes on with tw as it stands at that point.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Closes the plan list as soon as it opens, so the plan cannot be changed from this
        /// window.
        /// </summary>
        private void ddbtnPlans_DropDownOpened(object sender, EventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = false;
        }

        /// <summary>
        /// Resolves the group and then the bucket, stopping with the same message when either is
        /// missing.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            await ValidateGroup();
            if (string.IsNullOrEmpty(taskVM.CurrentGroupId))
            {
                await ShowMessage(Properties.Resources.MSG_NoSelectGroupPlanFolder);
                return;
            }
            await ValidateBucket();
            if (string.IsNullOrEmpty(taskVM.CurrentBucketId))
            {
                await ShowMessage(Properties.Resources.MSG_NoSelectGroupPlanFolder);
                return;
            }
            // Not awaited because Save is async void; it runs up to its first await before this
            // handler returns.
            Save();
        }
        /// <summary>
        /// Closes the progress dialog when its cancel is pressed; the close is not awaited.
        /// </summary>
        private void Controller_Canceled(object sender, EventArgs e)
        {
            ProgressDialogController controller = sender as ProgressDialogController;
            controller?.CloseAsync();
        }

        /// <summary>
        /// Opens the browser at the group drive's root: the header trail is reset to one root entry
        /// with an empty Id, and the popup is sized 100 smaller than the window each way.
        /// </summary>
        private void btnBrowseOneDrive_Click(object sender, RoutedEventArgs e)
        {
            if (!(ddbtnPlans.SelectedItem is Plan plan))
                return;
            popBrowseOnDrive.IsOpen = true;
            popBrowseOnDrive.PlacementTarget = ddbtnPlans;
            popBrowseOnDrive.Height = this.ActualHeight - 100;
            popBrowseOnDrive.Width = this.ActualWidth - 100;
            tileOneDrivePlan.Content = plan.DisplayName;
            tbOneDriveContentHeader.Text = Properties.Resources.LBL_Files;

            _allOneDriveFiles.Clear();
            _allOneDriveHeaders.Clear();
            _allOneDriveHeaders.Add(new DriveItem { Id = string.Empty, Name = Properties.Resources.LBL_Files });
            LoadOneDriveContent();
        }
        /// <summary>
        /// Lists one folder of the plan group's drive, the root when folderId is null. The list is
        /// cleared only after the fetch returns, so a failed fetch leaves the old contents, while a
        /// null result leaves it empty.
        /// </summary>
        private void LoadOneDriveContent(string folderId = null)
        {
            try
            {
                if (ddbtnPlans.SelectedItem is Plan plan)
                {
                    var itemList = GraphApi.GetGroupDocuments(plan.GroupId, folderId);
                    _allOneDriveFiles.Clear();
                    if (itemList == null)
                        return;
                    foreach (var item in itemList)
                        _allOneDriveFiles.Add(item);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        /// <summary>
        /// Uploads one local file to the group drive and attaches it to the task.
        /// </summary>
        private async void btnUploadFile_Click(object sender, RoutedEventArgs e)
        {
            if (!(ddbtnPlans.SelectedItem is Plan plan))
                return;

            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog
            {
                RestoreDirectory = true,
                Multiselect = false
            };
            var result = openFileDlg.ShowDialog();
            // ShowDialog returns bool?; only false cancels here, and the empty path check below
            // covers the rest.
            if (result == false)
                return;
            string path = openFileDlg.FileName;
            if (string.IsNullOrEmpty(path))
                return;
            var fileName = Path.GetFileName(path);

            ShowProgressBar(true);

            try
            {
            // The stream stays open across the awaits until the upload ends; FileShare.Read lets
            // other readers keep the file open.
            using (var ins = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A file of the same name already in the drive triggers the overwrite question.
                var openedFile = await GraphApi.OpenOneDriveFile(plan.GroupId, fileName);
                if (openedFile != null)
                {
                    if (MessageBox.Show(string.Format(Properties.Resources.WarningDuplicateFile, fileName),
                                        Properties.Resources.Warning, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        var versions = openedFile.Versions?.CurrentPage;
                        if (versions != null)
                        {
                            // Deletes versions from last to index 1, keeping versions[0]; e.g.
                            // four versions delete indexes 3, 2 and 1. Only the current page of
                            // versions is covered.
                            for (int i = versions.Count - 1; i > 0; i--)
                            {
                                await GraphApi.DeleteDriveItemVersion(plan.GroupId, versions[i].Id, fileName);
                            }
                        }
                    }
                    else
                    {
                        // Declining stops before the upload; the finally block hides the progress
                        // bar again, which ShowProgressBar ignores once hidden.
                        ShowProgressBar(false);
                        return;
                    }
                }
                // A null result adds nothing and leaves the popup and list as they are.
                var selected = await GraphApi.UploadFile(GraphApi.GetGroupUri(plan.GroupId), ins, fileName);
                if (selected != null)
                {
                    AddAttachment(selected);
                    ShowProgressBar(false);
                    LoadOneDriveContent();
                }
            }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(BE.Common.GetDetailedMsg(ex), Properties.Resources.Critical, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
            finally
            {
                // Hides the progress bar on every path, including errors.
                ShowProgressBar(false);
            }
        }

        /// <summary>
        /// Adds only a selected file; a folder (File is null) is ignored and the popup stays open.
        /// </summary>
        private void btnBrowseOneDriveOk_Click(object sender, RoutedEventArgs e)
        {
            if (lvOneDriveContent.SelectedItem is DriveItem selectedFile)
            {
                if (selectedFile?.File != null)
                {
                    AddAttachment(selectedFile);
                }
            }
        }
        /// <summary>
        /// The drive item's web URL becomes the attachment's address, which the edit and delete
        /// handlers later use as its key.
        /// </summary>
        private void AddAttachment(DriveItem selectedFile)
        {
            try
            {
                _allAttachments.Add(new TaskAttachment
                {
                    Name = selectedFile.Name,
                    Address = selectedFile.WebUrl
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(Properties.Resources.ERR_AddAttachment, Properties.Resources.Warning, MessageBoxButton.OK,
                            MessageBoxImage.Warning);
            }
            // Closes the popup even when the add failed.
            popBrowseOnDrive.IsOpen = false;
        }

        /// <summary>
        /// Clears both lists on cancel; the next browse rebuilds the root from scratch.
        /// </summary>
        private void btnBrowseOneDriveCancel_Click(object sender, RoutedEventArgs e)
        {
            popBrowseOnDrive.IsOpen = false;
            _allOneDriveHeaders.Clear();
            _allOneDriveFiles.Clear();

        }

        /// <summary>
        /// The item under the pointer decides: a folder with an id is opened and pushed on the
        /// header trail, and anything else is added as an attachment.
        /// </summary>
        private void lvOneDriveContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((FrameworkElement)e.OriginalSource).DataContext is DriveItem item)
            {
                if (item.File == null && !string.IsNullOrEmpty(item.Id))
                {
                    LoadOneDriveContent(item.Id);
                    tbOneDriveContentHeader.Text = item.Name;
                    _allOneDriveHeaders.Add(item);
                    return;
                }
                AddAttachment(item);
            }
        }
        /// <summary>
        /// Selecting an entry of the header trail loads that folder and drops every entry after it.
        /// Example: trail Files, A, B with A chosen (index 1) removes 3 - 2 = 1 entry, leaving
        /// Files, A.
        /// </summary>
        private void lvOneDriveHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvOneDriveHeader.SelectedItem != null)
            {
                if (!(lvOneDriveHeader.SelectedItem is DriveItem item))
                    return;

                tbOneDriveContentHeader.Text = item.Name;
                LoadOneDriveContent(item.Id);
                int index = _allOneDriveHeaders.IndexOf(item);
                if (index != -1)
                {

                    var values = _allOneDriveHeaders.ToList();
                    values.RemoveRange(index + 1, _allOneDriveHeaders.Count - (index + 1));
                    // The trail is cleared and refilled rather than trimmed in place, so the bound
                    // list is rebuilt from the kept entries.
                    _allOneDriveHeaders.Clear();
                    foreach (var value in values)
                    {
                        _allOneDriveHeaders.Add(value);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the menu for local or embedded attachments at the clicked button.
        /// </summary>
        private void btnAttachment_Click_1(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = this.FindResource("cmLocalAddEmbeddedAttachment") as ContextMenu;
            if (cm == null)
                return;
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;
        }


        /// <summary>
        /// Shows or hides the progress bar and its message together, acting only when the visible
        /// state would change.
        /// </summary>
        private void ShowProgressBar(bool status)
        {
            if (status && !progressBar.IsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                lbMessage.Visibility = Visibility.Visible;
            }
            else if (!status && progressBar.IsVisible)
            {
                progressBar.Visibility = Visibility.Collapsed;
                lbMessage.Visibility = Visibility.Collapsed;
            }
        }

        private void listCkList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Rows that stand for sub-tasks cannot be edited; the selected item is assumed to be a
        /// ChecklistItem.
        /// </summary>
        private void listCkList_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (((ChecklistItem)((DataGrid)sender).SelectedItem).IsSubTask)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// After a committed row, a blank row is appended unless one already exists, so there is
        /// always a row to type a new item into. Example: "A", "B" becomes "A", "B", blank. The
        /// collection is replaced, not added to.
        /// </summary>
        private void listCkList_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                List<ChecklistItem> a = taskVM.checkLists.ToList();
                if (!a.Any(c => string.IsNullOrEmpty(c.Title)))
                {
                    a.Add(new ChecklistItem());
                    taskVM.checkLists = new ObservableCollection<ChecklistItem>(a);
                }
            }
        }

        #region Save helpers

        /// <summary>
        /// Shows the message in a Metro dialog within this window, titled with the message label.
        /// </summary>
        private async Task ShowMessage(string message)
        {
            await this.ShowMessageAsync(Properties.Resources.lblMessage, message);
        }

        /// <summary>The group of the chosen plan; empty when no plan is chosen.</summary>
        private Task ValidateGroup()
        {
            // A missing or non-Plan selection gives null, which btnSave_Click treats as no group.
            taskVM.CurrentGroupId = (ddbtnPlans.SelectedItem as Plan)?.GroupId;
            return Task.CompletedTask;
        }

        /// <summary>The chosen bucket, when it is one of the plan's.</summary>
        private Task ValidateBucket()
        {
            var bucket = ddbtnBuckets.SelectedItem as PlannerBucket;
            // The bucket counts only when its id is among the plan's buckets; e.g. no bucket
            // chosen, or one that is not in _allBuckets, gives null.
            taskVM.CurrentBucketId = _allBuckets.Any(b => b.Id == bucket?.Id) ? bucket.Id : null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The details to save: the checklist, the attachments as references, the description
        /// with the custom field values after it, and what the card shows.
        /// </summary>
        private void SetCheckList(PlannerTaskDetails ptd)
        {
            // Starts from a fresh references object filled key by key from the loaded details
            // (empty when they have none); SetAttachements then applies the attachment list to it.
            ptd.Checklist = taskVM.GetChecklistUiValue();
            var references = new PlannerExternalReferences();
            foreach (var reference in taskVM.CurrentTdw.References ?? new PlannerExternalReferences())
                references[reference.Key] = reference.Value;
            ptd.SetAttachements(references, _allAttachments.ToList());
            ptd.Description = PMUtil.SetCustomFieldValuesInDescription(tbDescription.Text, CustomValues);
            // With both boxes checked the checklist preview wins; with neither, PreviewType stays
            // unset.
            if (cbCklistSetAsPreview.IsChecked == true)
                ptd.PreviewType = PlannerPreviewType.Checklist;
            else if (cbDescpSetAsPreview.IsChecked == true)
                ptd.PreviewType = PlannerPreviewType.Description;
        }

        /// <summary>The title to save: the edited one, or when the box was left empty the default (else the task's own).</summary>
        private string GetTitleUpdates(PlannerTask2 task, string title, PlannerTaskDetails oldDetails, PlannerTaskDetails newDetails, string defaultTitle)
        {
            // Example: empty title, null default and a task titled "Plan A" give "Plan A"; a
            // non-empty title is returned as typed.
            return string.IsNullOrEmpty(title) ? defaultTitle ?? task?.Title : title;
        }

        /// <summary>The board order of each assignee the save adds: first on the assignee's board.</summary>
        private List<PlannerAssignedToTaskBoardTaskFormat> GetAssigneesToAdd()
        {
            // Only members ticked now who were not assigned before get an entry, each with the
            // fixed order hint under their own id; e.g. loaded [u1] with u1 and u2 ticked yields
            // one entry, for u2.
            var oldIds = taskVM.CurrentTw?.GetAssignedToUserIds() ?? new List<string>();
            return _allMembers.Where(m => m.Assigned && !oldIds.Contains(m.Id)).Select(m =>
            {
                var format = new PlannerAssignedToTaskBoardTaskFormat { OrderHintsByAssignee = new PlannerOrderHintsByAssignee() };
                format.OrderHintsByAssignee[m.Id] = CommonConstants.OrderHintFormat;
                return format;
            }).ToList();
        }

        /// <summary>Assignees the task already had keep their order (assignee priority) in their lists.</summary>
        private void UpdateAssigneePriority(PlannerAssignments assignments)
        {
            // Iterates a snapshot so entries can be replaced inside the loop. Each entry that is
            // not null and also exists on the loaded task becomes an assignment carrying only the
            // loaded order hint; new and removed assignees are untouched.
            foreach (var assignment in assignments?.ToList() ?? new List<KeyValuePair<string, PlannerAssignment>>())
            {
                var loaded = taskVM.CurrentTw?.Assignments?[assignment.Key];
                if (assignment.Value != null && loaded != null)
                    assignments[assignment.Key] = new PlannerAssignment { OrderHint = loaded.OrderHint };
            }
        }

        /// <summary>A completed parent task whose sub-task is saved as not complete is in progress again.</summary>
        private async Task CheckParentIncompleteTask(bool? parentUpdate, PlannerTask2 tw)
        {
            // Changes the parent only when the percents differ, the parent is at 100 and the
            // sub-task drops below 100; the parent then goes to 50 and the result replaces
            // ParentTask.
            if (parentUpdate == true && taskVM.ParentTask.PercentComplete == 100 && tw.PercentComplete < 100)
                taskVM.ParentTask = await Task.Run(() => GraphApi.UpdateTask(taskVM.ParentTask, new PlannerTask2 { PercentComplete = 50 }, false));
        }

        /// <summary>
        /// Reads the saved task and its details again and hands them back: ResultData holds the
        /// plan, the task and its resolved wrapper; closeWindow ends the dialog with true.
        /// </summary>
        private async Task RefreshTaskData(TaskViewModel vm, bool closeWindow)
        {
            // The task is read again by id; the details are then fetched off the UI thread with
            // Task.Run.
            vm.CurrentTw = await GraphApi.GetTaskByIdAsync(vm.CurrentTw.Id);
            vm.CurrentTdw = await Task.Run(() => GraphApi.GetTaskDetail(vm.CurrentTw.Id, true));
            var plan = ddbtnPlans.SelectedItem as Plan;
            ResultData = new List<object> { plan, vm.CurrentTw, GetResolvedTaskWrapper(plan, vm.CurrentTw, vm.CurrentTdw) };
            if (closeWindow)
                DialogResult = true;
        }

        /// <summary>Posts the comment box to the task's conversation: a link as a link, an appointment or a note as written.</summary>
        private Task PostComment(TaskPostType type, bool post)
        {
            // With post false nothing happens. For a link both parts are encoded: e.g. "a&b" gives
            // href and text "a&amp;b". PostMessage then sends tbComments as it now stands.
            if (post)
            {
                if (type == TaskPostType.Link)
                    tbComments.Text = "<a href=\"" + HttpUtility.HtmlAttributeEncode(tbComments.Text) + "\">" + HttpUtility.HtmlEncode(tbComments.Text) + "</a>";
                PostMessage();
            }
            return Task.CompletedTask;
        }

        /// <summary>The details of the plan's settings task, which hold its custom field settings; null when it has none.</summary>
        private PlannerTaskDetails GetCustomFieldSettingsDetails()
        {
            // Searches the current task's plan for the fixed term "searchCustomField"; it needs a
            // loaded task.
            return GraphApi.SearchTask(taskVM.CurrentTw.PlanId, "searchCustomField");
        }

        #endregion
    }
}
