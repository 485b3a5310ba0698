/*
 * Edits an existing Planner plan and the Microsoft Graph group that owns it. On first render it
 * loads the plan, its owner group and that group's members, all marked assigned, and keeps the
 * loaded roster apart. Typing in the user box feeds a helper whose Idled event starts a user
 * search; results merge into one shared list where add and remove buttons flip each user's
 * Assigned flag and UpdateUserSource redraws the views. Saving sends only changed fields, then
 * reconciles membership from the loaded roster and the assigned users.
 */
using MahApps.Metro.Controls;
using Microsoft.Graph;
using PlannerAddIn.Consent;
using PlannerLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for EditPlan.xaml
    /// </summary>
    public partial class EditPlan : MetroWindow
    {
        /// <summary>
        /// Every keystroke in txtUser is passed to this helper, and its Idled event, wired in the
        /// constructor, is the only place a user search starts.
        /// </summary>
        private TypeAssistant assistant;
        /// <summary>
        /// The roster as loaded, kept as its own list so saving can hand the starting members and
        /// the final assigned set to the member update side by side.
        /// </summary>
        private List<UserWrapper> OldMembers = new List<UserWrapper>();
        /// <summary>
        /// Every user the window knows: loaded members plus search results. Assigned entries form
        /// the new roster, and unassigned ones feed the picker. Searches add only users whose Id is
        /// not already present.
        /// </summary>
        private List<UserWrapper> _allMembers = new List<UserWrapper>();
        /// <summary>
        /// Used to load the plan and again when saving member changes.
        /// </summary>
        private string selectedPlanId = string.Empty;
        private PlannerPlan currentPlan;
        private Microsoft.Graph.Group currentGroup;
        public EditPlan(string planId)
        {
            InitializeComponent();
            this.assistant = new TypeAssistant(600);
            this.assistant.Idled += new EventHandler(Assistant_Idled);
            selectedPlanId = planId;
            // Save stays off until loading has found the owner group, because the click handler
            // reads fields of currentPlan and currentGroup.
            btSavePlan.IsEnabled = false;
        }
        private bool _shown;
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // The flag limits loading to the first time content is rendered for this window.
            if (_shown)
                return;

            _shown = true;
            try
            {
                // Loading continues asynchronously, and its own catch block reports failures that
                // happen after it starts awaiting.
                InitializeCurrentPlan();
            }
            catch (Exception ex)
            {
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Planner Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The plan is read once on the UI thread only to learn its owner group id, then the group
        /// and the plan are fetched on worker threads. The form is filled after the awaits resume
        /// on the UI thread.
        /// </summary>
        private async void InitializeCurrentPlan()
        {
            try
            {
                progressBar_CP.Visibility = Visibility.Visible;
                string groupOwnerOfPlan = PlannerLib.Consent.GraphApi.GetPlanById(this.selectedPlanId).Owner;
                currentGroup = await Task.Run(() => PlannerLib.Consent.GraphApi.GetGroupById(groupOwnerOfPlan));
                currentPlan = await Task.Run(() => PlannerLib.Consent.GraphApi.GetPlanById(this.selectedPlanId));

                // With no group found, a message is shown and Save stays disabled.
                if (currentGroup != null)
                {
                    btSavePlan.IsEnabled = true;
                    tbPlanName.Text = currentPlan.Title;
                    tbEmail.Text = currentGroup.Mail;
                    tbDescription.Text = currentGroup.Description;
                    // Only the string "public", in any letter case, turns the switch on. Any other
                    // visibility value shows as private.
                    cbIsPublic.IsChecked = string.Equals(currentGroup.Visibility, "public", StringComparison.OrdinalIgnoreCase);
                    // Both lists below are built from this one fetched set of wrappers.
                    List<UserWrapper> existMembers = PlannerLib.Consent.GraphApi.GetGroupMembers(currentGroup.Id).Select(k => new UserWrapper(k)).ToList();
                    OldMembers = existMembers.ToList();
                    _allMembers = existMembers.ToList();
                    // Everyone already in the group starts as assigned, so they appear in the
                    // assigned list and chips and are kept on save unless removed.
                    _allMembers.ForEach(k => k.Assigned = true);
                    UpdateUserSource();
                    progressBar_CP.Visibility = Visibility.Collapsed;
                }
                else
                {
                    progressBar_CP.Visibility = Visibility.Collapsed;
                    MessageBox.Show("Something went wrong in retrieving plan detail", "Planner Error", MessageBoxButton.OK, MessageBoxImage.Error);

                }
            }
            catch (Exception ex)
            {
                progressBar_CP.Visibility = Visibility.Collapsed;
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Planner Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btSavePlan_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbPlanName.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Plan Name should not be Empty !", "Add Plan", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            if (string.IsNullOrEmpty(tbEmail.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Plan Email should not be Empty !", "Add Plan", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }
            // Only values that differ from the loaded ones are sent. pdUpdate starts blank and
            // gets a title only on change, while group edits go straight onto currentGroup. For
            // example, editing only the description sets isGroupChanged, leaves isPlanChanged
            // false, and UpdatePlan is skipped.
            bool isPlanChanged = false;
            bool isGroupChanged = false;
            PlannerPlan pdUpdate = new PlannerPlan();

            if (!this.currentPlan.Title.Equals(tbPlanName.Text.Trim()))
            {
                pdUpdate.Title = tbPlanName.Text.Trim();
                isPlanChanged = true;
            }
            // A null description compares as empty, so an empty box for a group without a
            // description counts as unchanged.
            if (!(currentGroup.Description ?? string.Empty).Equals(tbDescription.Text.Trim()))
            {
                currentGroup.Description = tbDescription.Text.Trim();
                isGroupChanged = true;
            }
            string visibility = cbIsPublic.IsChecked.Value ? "public" : "private";

            // Compared ignoring case, so a stored "Public" with the box checked is not treated as
            // a change.
            if (!string.Equals(this.currentGroup.Visibility, visibility, StringComparison.OrdinalIgnoreCase))
            {
                this.currentGroup.Visibility = visibility;
                isGroupChanged = true;
            }

            List<UserWrapper> _assignedMembers = _allMembers.Where(k => k.Assigned).ToList();

            progressBar_CP.Visibility = Visibility.Visible;
            
            // Graph calls run off the UI thread. The group is updated before the plan; a failure
            // in either skips the rest of this try block and is recorded in result1, but the
            // member update below still runs.
            Task.Run(() =>
            {
                string result1 = string.Empty;
                try
                {
                    if (isGroupChanged)
                    {
                        PlannerLib.Consent.GraphApi.UpdateGroup(this.currentGroup);
                    }

                    if (isPlanChanged)
                    {
                        PlannerLib.Consent.GraphApi.UpdatePlan(this.currentPlan, pdUpdate);
                    }
                }
                catch (Exception ex)
                {
                    result1 = "Error occured in creating group or plan." + PlannerAddIn.BE.Common.GetDetailedMsg(ex) + ".";
                    ElreVan.Utilities.Tracer.LogException(ex);
                }
                
                string membersInfo = string.Empty;
                // Both rosters are converted to Graph users through the wrapper's cast. An empty
                // returned string is read as success below.
                string result2 = PlannerAddIn.BE.PlannerManager.UpdatePlanMembers(this.selectedPlanId, currentGroup.Id, OldMembers.Select(k => (User)k).ToList(), _allMembers.Where(k => k.Assigned).Select(k => (User)k).ToList(), out membersInfo);

                // Results go back to the UI thread. Only two empty messages count as success;
                // otherwise both messages are joined and shown. Setting DialogResult ends the
                // dialog either way when it was opened with ShowDialog.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    progressBar_CP.Visibility = Visibility.Collapsed;
                    if (string.IsNullOrEmpty(result1) && string.IsNullOrEmpty(result2))
                    {
                        MessageBox.Show("Plan Save successfully !", "Add Plan", MessageBoxButton.OK, MessageBoxImage.Information);
                        this.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(result1 + result2, "Add Plan", MessageBoxButton.OK, MessageBoxImage.Error);
                        this.DialogResult = false;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            });

        }

        /// <summary>
        /// Rebuilds every view from _allMembers. The picker lists unassigned users whose display
        /// name or mail starts with the box text, ignoring case. For example, "an" matches a
        /// display name beginning "An". An empty box clears the picker.
        /// </summary>
        private void UpdateUserSource()
        {
            if (!string.IsNullOrEmpty(txtUser.Text))
            {
                lvUnAssignedUsers.ItemsSource = _allMembers.Where(a => !a.Assigned &&
                 (a.DisplayName.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase) ||
                  a.Mail.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            else
            {
                lvUnAssignedUsers.ItemsSource = null;
            }

            // Chips are rebuilt from scratch each time, for at most the first ten assigned users.
            spAssignees.Children.Clear();
            if (_allMembers.Any(a => a.Assigned))
            {
                List<UserWrapper> assigned = _allMembers.Where(k => k.Assigned).ToList();
                lvAssignedUsers.ItemsSource = assigned;
                ((System.Windows.Data.ListCollectionView)(System.Windows.Data.CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource))).Filter = UserFilter;

                this.spAssignees.Visibility = this.spPicker.Visibility = Visibility.Visible;

                foreach (var item in assigned.Take(10))
                {
                    // With more than two assigned users, each chip shows the display name with
                    // every character outside ASCII letters and digits removed, so "R&D Team 2"
                    // becomes "RDTeam2", and the full name is the tooltip. With one or two users,
                    // the plain name shows, with the mail as the tooltip.
                    if (assigned.Count > 2)
                    {
                        Regex rgx = new Regex("[^a-zA-Z0-9]");
                        string abbr = rgx.Replace(item.DisplayName, "");

                        Border memberBorder = new Border();
                        memberBorder.BorderThickness = new Thickness(1);
                        memberBorder.BorderBrush = Brushes.Black;
                        memberBorder.CornerRadius = new CornerRadius(10);
                        memberBorder.Margin = new Thickness(2, 0, 0, 0);

                        TextBlock memberTB = new TextBlock();
                        memberTB.Text = abbr;
                        memberTB.Margin = new Thickness(3, 0, 3, 0);
                        memberTB.ToolTip = item.DisplayName;

                        memberBorder.Child = memberTB;

                        this.spAssignees.Children.Add(memberBorder);
                    }
                    else
                    {
                        TextBlock memberTB = new TextBlock();
                        memberTB.Margin = new Thickness(4, 2, 0, 0);
                        memberTB.Text = item.DisplayName;
                        memberTB.ToolTip = item.Mail;

                        this.spAssignees.Children.Add(memberTB);
                    }
                }

                // The member filter box shows only when more than four users are assigned.
                if (assigned.Count > 4)
                {
                    tbSAMember.Visibility = Visibility.Visible;
                }
                else
                {
                    tbSAMember.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                lvAssignedUsers.ItemsSource = null;
                this.spAssignees.Visibility = this.spPicker.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Empty filter text keeps every item. Otherwise it matches the text anywhere in the name
        /// or mail, unlike the picker's prefix match, so "son" matches "Hudson".
        /// </summary>
        private bool UserFilter(object item)
        {
            if (string.IsNullOrEmpty(tbSAMember.Text))
                return true;
            else
            {
                UserWrapper res = item as UserWrapper;
                return ((res.DisplayName.IndexOf(tbSAMember.Text, StringComparison.OrdinalIgnoreCase) >= 0) || (res.Mail.IndexOf(tbSAMember.Text, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }

        private void tbSAMember_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (lvAssignedUsers.ItemsSource != null)
                System.Windows.Data.CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Refresh();
        }
        /// <summary>
        /// The work is posted to the dispatcher before txtUser is read. A search runs only for more
        /// than two characters: "ab" is ignored, and "abc" searches. The key is captured before
        /// Task.Run, but results are filtered against the box text at the time they arrive.
        /// </summary>
        private void Assistant_Idled(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (txtUser.Text.Length > 2)
                {
                    pb_membersearch.Visibility = Visibility.Visible;
                    lbSearchError.Visibility = Visibility.Collapsed;

                    string searchKey = this.txtUser.Text;
                    Task.Run(() =>
                    {
                        try
                        {
                            List<UserWrapper> users = PlannerLib.Consent.GraphApi.SearchUsers(searchKey).Select(a => new UserWrapper(a)).ToList();

                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                foreach (var user in users)
                                {
                                    // Deduplicating by Id keeps the existing wrapper and its
                                    // Assigned flag, so assigned users are never replaced by fresh
                                    // search copies.
                                    if (!_allMembers.Any(a => a.Id.Equals(user.Id)))
                                        _allMembers.Add(user);
                                }

                                // Re-sorting replaces the list instance, so views are rebound
                                // below instead of refreshed.
                                _allMembers = _allMembers.OrderBy(a => a.DisplayName).ToList();

                                lvUnAssignedUsers.ItemsSource = _allMembers.Where(a => !a.Assigned &&
                                (a.DisplayName.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase) ||
                                  a.Mail.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase))).ToList();

                                List<UserWrapper> assigned = _allMembers.Where(k => k.Assigned).ToList();
                                lvAssignedUsers.ItemsSource = assigned;
                                ((System.Windows.Data.ListCollectionView)(System.Windows.Data.CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource))).Filter = UserFilter;

                                this.pb_membersearch.Visibility = Visibility.Collapsed;

                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        catch (Exception ex)
                        {
                            ElreVan.Utilities.Tracer.LogException(ex);
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                lbSearchError.Text = PlannerAddIn.BE.Common.GetDetailedMsg(ex);
                                lbSearchError.Visibility = Visibility.Visible;
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        finally
                        {
                            // The hide is posted at the same priority after the success or error
                            // post, so it runs after either one and the bar ends up hidden in both
                            // outcomes.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                pb_membersearch.Visibility = Visibility.Collapsed;
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    }
                    );
                }
            }), DispatcherPriority.Background);
        }

        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.assistant.TextChanged();
        }

        /// <summary>
        /// The button's Tag holds the user Id. The user stays in _allMembers after removal, so it
        /// can show in the picker again.
        /// </summary>
        private void btRemoveAssignee_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;

            UserWrapper user = _allMembers.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString()));
            user.Assigned = false;

            UpdateUserSource();
        }

        private void btCloseAssigneePic_Click(object sender, RoutedEventArgs e)
        {
            this.popMember.IsOpen = false;
        }

        /// <summary>
        /// Mirrors removal: the flag flips and UpdateUserSource moves the user from the picker into
        /// the assigned views.
        /// </summary>
        private void btAddAssignee_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;

            UserWrapper user = _allMembers.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString()));
            user.Assigned = true;

            UpdateUserSource();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Opens the plan only when signed in and loaded. The settings URL template is filled with
        /// the login prefix, the owner group id and the plan id, in that order.
        /// </summary>
        private void btnViewInPlannerPortal_Click(object sender, RoutedEventArgs e)
        {
            if (PlannerLib.Consent.GraphApi.IsSignedIn() && currentPlan != null)
            {
                System.Diagnostics.Process.Start(string.Format(PM_Settings.GetPlanOnlineUrl(), PlannerLib.Consent.GraphApi.LoginInfo.UrlPrefix, currentPlan.Owner, currentPlan.Id));
            }
        }
    }
}
