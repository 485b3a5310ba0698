/*
 * Builds and drives the editing window for one planner task: it fills the plan, bucket and
 * assignee pickers from Graph calls, reads custom fields and their values out of the task
 * description, and builds an editor control for each field. Most state sits in window fields:
 * LoadAssignees rebuilds _allMembers, InitializeAssignedOrCreatedBy sets the Assigned flag on
 * those members, and UpdateAssigneeSource splits them into assigned and unassigned lists filtered
 * by UserFilter. LoadAssignees must run before InitializeTaskDetails, because assignee flags are
 * only applied when _allMembers already holds members. Picker and text handlers raise the matching
 * change events, and the two date pickers keep the due date on or after the start date.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using PlannerLib;
using PlannerLib.BE;
using OfficeOpenXml;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using PlannerAddIn.Consent;
using PlannerAddIn.BE;
using log4net;
using MahApps.Metro.Controls;
using PlannerLib.Consent;
using Xceed.Wpf.Toolkit.Primitives;

namespace PlannerAddIn
{
    /// <summary>
    /// Interaction logic for Task.xaml
    /// </summary>
    public partial class UcTask : MetroWindow
    {
        /// <summary>
        /// Initialize all the plans user has.
        /// </summary>
        private async void InitializePlan()
        {
            #region Bind Group Names
            try
            {
                #region New API Call

                // The seed entry gives the plan drop-down a blank first item; keys are plan Ids
                // and values are titles, which matches the DisplayMemberPath and SelectedValuePath
                // set below.
                Dictionary<string, string> plans = new Dictionary<string, string>
                {
                    { string.Empty, string.Empty }
                };
                // The two Graph calls are awaited one after the other, and both lists must be
                // complete before the owner filter below runs.
                var plansCurrentUser = await PlannerLib.Consent.GraphApi.getMyPlansAsync();
                var userGroups = await PlannerLib.Consent.GraphApi.getGroupsForCurrentUserAsync();
                // A plan is kept only when its Owner equals the Id of one of the user's groups;
                // for example, plans owned by groups A and C, for a user in groups A and B, keep
                // only the plan owned by A.
                var assignedPlans = plansCurrentUser.Where(l => userGroups.Select(m => m.Id).Contains(l.Owner));
                foreach (var plan in assignedPlans)
                {
                    // The guard skips a repeated plan Id so Add does not throw on a duplicate key;
                    // the first title seen for an Id is kept.
                    if (!plans.ContainsKey(plan.Id))
                        plans.Add(plan.Id, plan.Title);
                }

                // Items are KeyValuePair<string,string>, so the drop-down shows the title and
                // SelectedValue yields the plan Id.
                ddbtnPlans.ItemsSource = plans;

                ddbtnPlans.DisplayMemberPath = "Value";
                ddbtnPlans.SelectedValuePath = "Key";
                #endregion

                
            }

            catch (Exception ex)
            {
                throw ex;
            }
            #endregion
        }

        /// <summary>
        /// Lists the plan's buckets and selects the task's own. A bucket list that is empty leaves
        /// the selection null.
        /// </summary>
        private async void InitializeBuckets(string currentPlanId, string currentBucketId)
        {
            try
            {
                // GetBuckets is synchronous, so it runs on a thread-pool thread; after the await,
                // WPF resumes on the UI thread, where the control properties below can be set.
                _allBuckets = await Task.Run(() =>
                {
                    return PlannerLib.Consent.GraphApi.GetBuckets(currentPlanId);
                });

                ddbtnBuckets.ItemsSource = _allBuckets;
                ddbtnBuckets.DisplayMemberPath = "Name";

                // Matching uses exact, case-sensitive string equality on the bucket Id.
                var bucket = _allBuckets.FirstOrDefault(t => t.Id.Equals(currentBucketId));

                // When the task's bucket Id is not in the list, for example when it is null, the
                // first bucket is selected instead.
                ddbtnBuckets.SelectedItem = bucket ?? _allBuckets.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user, and are not passed on to the caller.
                Log.Error(ex);
                MessageBox.Show(Common.GetDetailedMsg(ex), Properties.Resources.lblError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sets the "created by" label text and flags the task's assignees; with a null or empty
        /// _allMembers it does nothing, so LoadAssignees has to fill the list first.
        /// </summary>
        private void InitializeAssignedOrCreatedBy(string assignedBy, string createdBy, List<string> assignedToUserIds)
        {
            try
            {
                if (_allMembers != null && _allMembers.Count > 0)
                {
                    // The assigning user takes precedence over the creator; if no member has the
                    // Id, FirstOrDefault returns null and the label text becomes null.
                    if (!string.IsNullOrEmpty(assignedBy))
                    {
                        lbCreatedbyValue.Text = _allMembers.Where(m => m.UserId == assignedBy).FirstOrDefault()?.DisplayName;
                    }
                    else if (!string.IsNullOrEmpty(createdBy))
                    {
                        lbCreatedbyValue.Text = _allMembers.Where(m => m.UserId == createdBy).FirstOrDefault()?.DisplayName;
                    }

                    if(assignedToUserIds != null && assignedToUserIds.Count > 0)
                    {
                        // Ids with no matching member are skipped, and flags are only ever set to
                        // true here, so members flagged earlier stay flagged.
                        foreach (var assignee in assignedToUserIds)
                        {
                            var member = _allMembers.FirstOrDefault(m => m.UserId == assignee);
                            if (member != null)
                                member.Assigned = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Loads the task details, then builds the custom-field editors, resolves the creator and
        /// assignees, and writes the created-date and age labels.
        /// </summary>
        private async void InitializeTaskDetails(PlannerTask2 tw)
        {
            try
            {
                if (tw != null)
                {
                    // The details are fetched first because their assignee lists are passed to
                    // InitializeAssignedOrCreatedBy below.
                    TaskDetails pTaskDetails = await PlannerLib.Consent.GraphApi.GetTaskDetailsAsync(tw.Id);

                    // The field settings are parsed out of the description text, and
                    // AddCustomFields reads the field values from that same description.
                    string setting = PMUtil.GetColumnSettingsFromDescription(tw.Description);
                    AddCustomFields(setting, tw.Description);


                    // A null user becomes an empty string, which makes
                    // InitializeAssignedOrCreatedBy fall back to the creator's Id.
                    User user = await PlannerLib.Consent.GraphApi.AssignedByFromTaskDetailsAsync(tw.Id);

                    // AssignedToUserIds is used when present; AssignedTo is used only when it is
                    // null.
                    InitializeAssignedOrCreatedBy(user != null ? user.Id : "", tw.CreatedByObjectId, pTaskDetails.AssignedToUserIds??pTaskDetails.AssignedTo);

                    // The label's current text becomes part of the format string, and every call
                    // appends to it; for example, "Created" with day 5 becomes "Created 05", and
                    // the next line adds ", " and the four-digit year.
                    lbCreated.Text = string.Format(lbCreated.Text + " {0:dd}", tw.CreatedDateTime);
                    lbCreated.Text = lbCreated.Text + ", " + tw.CreatedDateTime.Value.ToString("yyyy");

                    // Days is the count of whole days, truncated; the custom format "#" prints
                    // nothing for zero, so a task created today shows " days ago" and one three
                    // days old shows "3 days ago".
                    TimeSpan differenceOfCreate = (TimeSpan)(DateTime.Now - tw.CreatedDateTime);
                    lbCreatedbackdays1.Text = string.Format("{0:#} days ago", differenceOfCreate.Days);
                }
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Proper place for initializing custom controls.
        /// </summary>
        private void AddCustomFields(string setting, string taskDescription)
        {
            // With no settings string, no custom controls are built.
            if (setting != null)
            {
                try
                {
                    var settings = PlannerCustomSettings.GetCustomSettingsFromDescription(setting);
                    var customFields = settings.plannerTemplate?.CustomFields;

                    // Boolean fields are left out; when the template has no fields, CustomFields
                    // becomes an empty list rather than null, so the loop below runs zero times.
                    CustomFields = customFields != null ? customFields.Where(r => r.FieldSetting.FieldType != PMConstants.PMCustomField.Types.BOOLEAN).ToList() : new List<CustomField>();
                    // Values are read from the description for exactly the fields kept above.
                    CustomValues = PMUtil.GetCustomFieldValuesFromDescription(taskDescription, CustomFields);

                    foreach (var customField in CustomFields)
                    {
                        var customControl = new StackPanel();
                        // The path indexes CustomValues by field Id, for example
                        // "CustomValues[f1]"; each editor sets DataContext to the window so the
                        // path resolves, and TwoWay mode writes edits back into CustomValues.
                        var binding = new Binding("CustomValues[" + customField.Id + "]") { Mode = BindingMode.TwoWay };

                        // Every field gets a caption first; a field type not handled by the switch
                        // below gets only the caption.
                        customControl.Children.Add(new TextBlock() { Text = customField.DisplayName });

                        switch (customField.FieldSetting.FieldType)
                        {
                            case PMConstants.PMCustomField.Types.LABEL:
                                var tTitleLabel = new TextBox() { DataContext = this };
                                tTitleLabel.SetBinding(TextBox.TextProperty, binding);
                                customControl.Children.Add(tTitleLabel);
                                break;
                            case PMConstants.PMCustomField.Types.MEMO:
                                var tTitleMemo = new TextBox() { DataContext = this, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, MinHeight = 20, MaxHeight = 60, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
                                tTitleMemo.SetBinding(TextBox.TextProperty, binding);
                                customControl.Children.Add(tTitleMemo);
                                break;
                            case PMConstants.PMCustomField.Types.DATETIME:
                                var tTitleDate = new DatePicker() { DataContext = this };
                                tTitleDate.SetBinding(DatePicker.SelectedDateProperty, binding);
                                customControl.Children.Add(tTitleDate);
                                break;
                            case PMConstants.PMCustomField.Types.TIMESTAMP:
                                // The time, integer and decimal editors all bind through
                                // InputBase.TextProperty, so their values pass to and from
                                // CustomValues as text.
                                var tTitleTime = new Xceed.Wpf.Toolkit.TimePicker() { DataContext = this, TextAlignment = TextAlignment.Left, Height = 25 };
                                tTitleTime.SetBinding(InputBase.TextProperty, binding);
                                customControl.Children.Add(tTitleTime);
                                break;

                            case PMConstants.PMCustomField.Types.INTEGER:
                                Xceed.Wpf.Toolkit.IntegerUpDown tTitleInt = new Xceed.Wpf.Toolkit.IntegerUpDown() { DataContext = this, TextAlignment = TextAlignment.Left, Height = 25 };
                                tTitleInt.SetBinding(InputBase.TextProperty, binding);
                                customControl.Children.Add(tTitleInt);
                                break;
                            case PMConstants.PMCustomField.Types.DECIMAL:
                                Xceed.Wpf.Toolkit.DecimalUpDown tTitleDecimal = new Xceed.Wpf.Toolkit.DecimalUpDown() { DataContext = this, TextAlignment = TextAlignment.Left, Height = 25 };
                                tTitleDecimal.SetBinding(InputBase.TextProperty, binding);
                                customControl.Children.Add(tTitleDecimal);
                                break;
                            case PMConstants.PMCustomField.Types.LINK:
                                // The link text is bound like the other fields and shown inside a
                                // button next to an open-in-new icon.
                                TextBlock label = new TextBlock() { DataContext = this, Margin = new Thickness(5, 0, 0, 0), Padding = new Thickness(3) };
                                label.SetBinding(TextBlock.TextProperty, binding);
                                // CustomButtons is keyed by field Id, so a repeated Id makes Add
                                // throw, which the catch below logs.
                                CustomButtons.Add(customField.Id, label);
                                // The button's Tag carries the field Id to its click handler,
                                // btnAssignee_Click.
                                Button tLink = new Button() { Tag = customField.Id };
                                WrapPanel sp = new WrapPanel();
                                sp.Children.Add(new MahApps.Metro.Controls.PackIconMaterial() { Kind = MahApps.Metro.Controls.PackIconMaterialKind.OpenInNew, VerticalAlignment = VerticalAlignment.Center });
                                sp.Children.Add(label);
                                tLink.Content = sp;
                                tLink.Click += btnAssignee_Click;
                                customControl.Children.Add(tLink);
                                break;
                            case PMConstants.PMCustomField.Types.DROPDOWN:
                                var tTitleDropDown = new ComboBox() { DataContext = this };
                                tTitleDropDown.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, binding);
                                // The drop-down offers the field's configured options, and its
                                // bound value is the selected item.
                                tTitleDropDown.ItemsSource = customField.FieldSetting.Options;
                                customControl.Children.Add(tTitleDropDown);
                                break;
                        }

                        // Panels are added in the order of CustomFields.
                        customControls.Children.Add(customControl);
                    }
                }
                catch (Exception ex)
                {
                    // On failure, panels that were already added stay on screen.
                    Log.Error(ex);
                }
            }
        }

        private void _ckList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the checklist sets this flag; nothing in this code resets it.
            _isCkListChanged = true;
        }

        #region Posts
        private async void InitializeTaskPosts(string planId, string conversationThreadId)
        {
            try
            {
                var taskPosts = await PlannerLib.Consent.GraphApi.GetPostsFromTask(planId, conversationThreadId);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        /// <summary>
        /// Fetches the plan's users synchronously on the calling thread, rebuilds _allMembers from
        /// scratch and refills the assignee menu.
        /// </summary>
        private void LoadAssignees(string planId)
        {
            try
            {
                var designators = PlannerLib.Consent.GraphApi.GetProjectUsers(planId);

                var memberLst = designators.Select(m => new UserWrapper(m)).ToList();

                // The list is replaced before the menu is looked up, so if the menu resource is
                // not a ContextMenu, _allMembers stays empty, and any earlier Assigned flags are
                // lost either way.
                _allMembers = new ObservableCollection<UserWrapper>();

                var contextMenu = this.FindResource("AssigneesFlyout") as ContextMenu;
                if (contextMenu != null)
                {
                    // Clearing the menu first keeps a reload from leaving duplicate entries.
                    contextMenu.Items.Clear();

                    foreach (var member in memberLst)
                    {
                        _allMembers.Add(member);
                        var iconEmoji = new MahApps.Metro.Controls.PackIconMaterial()
                        {
                            Kind = MahApps.Metro.Controls.PackIconMaterialKind.AccountCircle,
                            Height = 15,
                            Width = 15,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };

                        // The menu Tag carries member.Id, which MiAssignee_Click copies into
                        // assigneeTextBlock.Tag.
                        var itemTitle = new MenuItem()
                        {
                            Header = member.DisplayName,
                            Tag = member.Id,
                            Icon = iconEmoji
                        };

                        itemTitle.Click += new RoutedEventHandler(this.MiAssignee_Click);
                        contextMenu.Items.Add(itemTitle);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Error Fetching Assignees and Updating to Source", ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), Properties.Resources.Error_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void MiAssignee_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // A blank header ends the handler before anything is changed.
            if (item != null && string.IsNullOrEmpty(item.Header.ToString()))
                return;

            if (item != null && assigneeTextBlock != null)
            {
                assigneeTextBlock.Text = item.Header.ToString();
                assigneeTextBlock.Tag = item.Tag.ToString();
            }

            // This label is set whenever the header is not blank, even if the sender is not a
            // MenuItem.
            lbCreatedby.Text = "Edit Assignees";
        }

        /// <summary>
        /// Splits _allMembers by the Assigned flag into the two list views and rebuilds the summary
        /// panel.
        /// </summary>
        private void UpdateAssigneeSource()
        {
            lvUnAssignedUsers.ItemsSource = _allMembers.Where(m => m.Assigned == false)?.ToList();
            // Each call assigns a new list, which gets a new default view, so the filter must be
            // attached again every time.
            CollectionViewSource.GetDefaultView(lvUnAssignedUsers.ItemsSource).Filter = UserFilter;
            spAssignees.Children.Clear();

            List<UserWrapper> assignedUsers;

            if (_allMembers.Any(m => m.Assigned == true))
            {
                assignedUsers = _allMembers.Where(m => m.Assigned == true).ToList();
                
                lvAssignedUsers.ItemsSource = assignedUsers;
                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Filter = UserFilter;

                spAssignees.Visibility = spPicker.Visibility = Visibility.Visible;
                lbAssign.Visibility = Visibility.Collapsed;

                foreach (var user in assignedUsers)
                {
                    // The count does not change inside the loop, so all assignees share one style:
                    // up to two appear as full names, and three or more appear as bordered chips.
                    if (assignedUsers.Count <= 2)
                    {
                        TextBlock tBlock = new TextBlock();
                        tBlock.Margin = new Thickness(4, 2, 0, 0);
                        tBlock.Text = user.DisplayName;
                        tBlock.ToolTip = user.Mail;

                        spAssignees.Children.Add(tBlock);
                    }
                    else
                    {
                        Regex rgx = new Regex("[^a-zA-Z0-9]");
                        // Everything other than ASCII letters and digits is removed; for example,
                        // "Ann-Marie Li" becomes "AnnMarieLi".
                        var display = rgx.Replace(user.DisplayName, "");

                        Border border = new Border();
                        border.BorderThickness = new Thickness(1);
                        border.BorderBrush = Brushes.Black;
                        border.CornerRadius = new CornerRadius(10);
                        border.Margin = new Thickness(2, 0, 0, 0);

                        TextBlock tBlock = new TextBlock();
                        tBlock.Text = display;
                        tBlock.Margin = new Thickness(3, 0, 3, 0);
                        tBlock.ToolTip = user.DisplayName;
                        border.Child = tBlock;

                        spAssignees.Children.Add(border);
                    }
                }
            }
            else
            {
                // A null source makes txtUser_TextChanged skip refreshing the assigned list.
                lvAssignedUsers.ItemsSource = null;
                spAssignees.Visibility = spPicker.Visibility = Visibility.Collapsed;
                lbAssign.Content = Properties.Resources.PLN_AssignHere;
                lbAssign.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// An empty search text lets every user through; otherwise a user passes when the text
        /// appears anywhere in DisplayName or Mail, ignoring case, so "smi" matches "Smith".
        /// </summary>
        private bool UserFilter(object item)
        {
            if (String.IsNullOrEmpty(txtUser.Text))
                return true;
            else
            {
                var user = item as UserWrapper;
                return ((user.DisplayName.IndexOf(txtUser.Text, StringComparison.OrdinalIgnoreCase) >= 0) || (user.Mail.IndexOf(txtUser.Text, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }

        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The unassigned list's ItemsSource is expected to have been set by
            // UpdateAssigneeSource before any typing.
            CollectionViewSource.GetDefaultView(lvUnAssignedUsers.ItemsSource).Refresh();
            if (lvAssignedUsers.ItemsSource != null)
                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Refresh();
        }

        private void btRemoveAssignee_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the member's UserId; clearing the flag and rebuilding moves
            // that member back to the unassigned list.
            var bt = ((Button)sender);
            var obj = _allMembers.FirstOrDefault(i => i.UserId == bt.Tag.ToString());
            obj.Assigned = false;
            UpdateAssigneeSource();
        }

        private void btCloseAssigneePic_Click(object sender, RoutedEventArgs e)
        {
            popAssigneePic.IsOpen = false;
        }

        private void btAddAssignee_Click(object sender, RoutedEventArgs e)
        {
            // This mirrors removal: the flag is set to true and both lists are rebuilt.
            var bt = ((Button)sender);
            var obj = _allMembers.FirstOrDefault(i => i.UserId == bt.Tag.ToString());
            obj.Assigned = true;
            UpdateAssigneeSource();
        }

        /// <summary>
        /// Switches IsEnabled on the layers; their visibility is not changed.
        /// </summary>
        private void SetControlVisibility(bool isVisible)
        {
            this.layerGeneral.IsEnabled = isVisible;
            this.layerCklist.IsEnabled = isVisible;
            this.layerDescription.IsEnabled = isVisible;
            this.layerAttachment.IsEnabled = isVisible;
            this.layerCklist.IsEnabled = isVisible;
            this.layerComment.IsEnabled = isVisible;
        }

        private void ddbtnPlans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var plan = ddbtnPlans.SelectedItem as Plan;
            if (plan == null)
                return;
        }

        private void ddbtnStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The event is raised only when a status value is selected.
            if (PercentComplete.HasValue)
            {
                StatusChanged?.Invoke(PercentComplete.Value);
            }
        }

        private void cmbAllPriority_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Priority.HasValue)
            {
                PriorityChanged?.Invoke(Priority.Value);
            }
        }

        private void dtpStartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (StartDate.HasValue)
            {
                StartDateChanged?.Invoke(StartDate.Value);

                // Keeps the due date on or after the start date; setting it here fires the
                // due-date handler, which finds the due date equal to the start date and leaves
                // the start date alone, so the two handlers do not loop.
                if (!dtpDueDate.SelectedDate.HasValue || (dtpStartDate.SelectedDate > dtpDueDate.SelectedDate))
                {
                    dtpDueDate.SelectedDate = dtpStartDate.SelectedDate;
                }
            }
        }

        private void dtpDueDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DueDate.HasValue)
            {
                DueDateChanged?.Invoke(DueDate.Value);

                // The start date is pulled back only when it is set and later than the new due
                // date.
                if (dtpStartDate.SelectedDate.HasValue && (dtpDueDate.SelectedDate < dtpStartDate.SelectedDate))
                {
                    dtpStartDate.SelectedDate = dtpDueDate.SelectedDate;
                }
            }
        }

        private void tbTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Listeners receive the value of the Title property.
            TitleChanged?.Invoke(this.Title);
        }

        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            var cm = this.FindResource("cmMore") as ContextMenu;
            if (cm == null)
                return;
            // The menu from the window's resources opens anchored to the clicked button.
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;
        }
    }
}
