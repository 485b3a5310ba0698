/*
 * A WPF window that gathers a plan name, mail nickname, description, visibility and members, then
 * creates a unified Microsoft Graph group plan on a background task and marshals the outcome back
 * to the UI thread. Members are found by a debounced search: each keystroke restarts a
 * TypeAssistant timer, and its Idled event runs a Graph user search off the UI thread and merges
 * the hits into _allMembers. The add and remove buttons flip the Assigned flag on an entry of
 * _allMembers, and UpdateUserSource rebuilds both lists and the chip strip from that list. After a
 * successful creation the plan is recorded for the scope, template tasks may be loaded into
 * TemplateTasks, and DialogResult closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Text.RegularExpressions;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using System.Net.Http;
using Microsoft.Graph;
using PlannerAddIn.BE;
using GingerExLib.Reports.Planner;
using GingerExLib.GExManagement.Planner;
using GingerEx.Settings;
using MahApps.Metro.Controls;
using ElreVan.Utilities;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for CreatePlan.xaml
    /// </summary>
    public partial class CreatePlan : MetroWindow
    {
        #region Declarations

        /// <summary>
        /// Debounces typing in txtUser; created in the constructor and raises Idled after the pause
        /// that triggers the member search.
        /// </summary>
        private TypeAssistant assistant;
        private Plan _newPlan = null;
        /// <summary>
        /// Every user returned by any search so far, deduplicated by Id and kept sorted by
        /// DisplayName; the Assigned flag marks chosen members, and the UI lists are always rebuilt
        /// from this list.
        /// </summary>
        private List<UserWrapper> _allMembers = new List<UserWrapper>();
        /// <summary>
        /// Task rows from the chosen template; stays empty unless a plan was created with the
        /// template option checked.
        /// </summary>
        public List<Dictionary<string, string>> TemplateTasks = new List<Dictionary<string, string>>();
        /// <summary>
        /// Scope given to the constructor, used to record the new plan and to load template tasks.
        /// </summary>
        ScopeConfig scope;

        #endregion Declarations

        #region Properties

        /// <summary>
        /// NewPlan - the plan created by this window, null until creation succeeds
        /// </summary>
        public Plan NewPlan
        {
            get { return _newPlan; }

            set { _newPlan = value; }
        }

        #endregion Properties

        #region ctor & functions

        public CreatePlan(ScopeConfig _scope)
        {
            // Must run first, since UpdateUserSource and UpdateTemplates read and set named
            // controls.
            InitializeComponent();
            scope = _scope;
            // With _allMembers still empty this clears both lists and collapses the assignee
            // areas.
            UpdateUserSource();
            UpdateTemplates();
            assistant = new TypeAssistant(600); // 600 milisencond 
            // Subscribed right after creation so the first pause in typing already triggers a
            // search.
            assistant.Idled += Assistant_Idled;

        }
        #endregion ctor & functions

        #region Button click methods

        /// <summary>
        /// Called when Create Plan button is clicked 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btCreatePlan_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order name, nickname, description; the first empty one shows a
            // message and stops, and trimming makes whitespace-only input count as empty.
            if (string.IsNullOrEmpty(tbPlanName.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("group name can't be empty!", "GingerPlaner", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            if (string.IsNullOrEmpty(tbEmail.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Mail Nick name is mandatory", "GingerPlaner", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            if (string.IsNullOrEmpty(tbDescription.Text.Trim()))
            {
                System.Windows.Forms.MessageBox.Show("Description is mandatory", "GingerPlaner", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }

            // Snapshot of the assigned members built on the UI thread before Task.Run, so the
            // background work does not read _allMembers.
            List<UserWrapper> members = _allMembers.Where(a => a.Assigned.Equals(true)).Select(b => new UserWrapper(b)).ToList();
            string cb_public = cbIsPublic.IsChecked.Value ? "Public" : "Private";

            // Shown before the background call and collapsed again in the dispatcher callback
            // whatever the result.
            progressBar_CP.Visibility = Visibility.Visible;
            //it's good to show some visible waiting...
            Microsoft.Graph.Group groupInfo = new Microsoft.Graph.Group()
            {
                DisplayName = tbPlanName.Text.Trim(),
                MailNickname = tbEmail.Text.Trim(),                
                Description = tbDescription.Text,
                Visibility = cb_public,
                GroupTypes = new List<String>() { "Unified" },
                SecurityEnabled = false,
                MailEnabled = true
            };

            // The code block which should be executed on pressing of Create Plan button.
            Task.Run(() =>
            {
                // Receives the message text from CreatePlan through its out parameter.
                string result = string.Empty;
                // Runs on the thread pool; a null NewPlan means failure, and result then holds the
                // error text.
                NewPlan = PlannerManager.CreatePlan(groupInfo, members.Select(a => (Microsoft.Graph.User)a).ToList(), null, out result);

                // Marshals back to the dispatcher at Background priority, since controls and
                // DialogResult may only be touched on the UI thread.
                MahApps.Metro.Controls.Extensions.BeginInvoke(this, () =>
                {
                    progressBar_CP.Visibility = Visibility.Collapsed;
                    if (NewPlan != null)
                    {
                        // Records the new plan for the scope before any template tasks are loaded
                        // for it.
                        PlannerReporter.UpdateSelectedPlanInDB(scope, NewPlan);

                        // If a task template is chosen, load its tasks for the new plan
                        #region  create plan with task template          

                        if (cbCreateTasks.IsChecked.Value && cmbTmpls.SelectedItem != null)
                        {
                            // Loads tasks only when the checkbox is checked and a template is
                            // selected, using the new plan's display name and id.
                            TemplateTasks = PlanTemplateUtil.GetTemplateTasks(scope, cmbTmpls.SelectedItem.ToString(), NewPlan.DisplayName, NewPlan.PlanId, null);

                            // An empty template adds a note to result.
                            if (TemplateTasks.Count <= 0)
                            {
                                result += "No Task found in the task template :" + cmbTmpls.SelectedItem.ToString()+".";
                            }
                        }
                      

                        #endregion //create plan with task template
                        else
                        {
                            // This else pairs with the if above, because region directives are not
                            // statements, so the success message appears only when no template
                            // path was taken.
                            MessageBox.Show(result, "GingerPlaner", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }

                        // Set on every successful creation; assigning DialogResult closes the
                        // dialog.
                        this.DialogResult = true;
                    }
                    else
                    {
                        // On failure the window stays open so the user can change the input and
                        // retry.
                        MessageBox.Show(result, "GingerPlaner", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }, System.Windows.Threading.DispatcherPriority.Background);
            });
        }

        /// <summary>
        /// Called when user changes the plan name textbox, this method generates the Email field.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPlanName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Overwrites the nickname on every change to the name, e.g. "Team Plan #1" becomes
            // "TeamPlan1", so manual edits to tbEmail are lost when the name changes.
            tbEmail.Text = RemoveSpecialCharacters(tbPlanName.Text);
        }


        /// <summary>
        /// Case-insensitive prefix match on display name or mail, restricted to users not yet
        /// assigned.
        /// </summary>
        private bool IsUnassignedMatch(UserWrapper a)
        {

            return (!a.Assigned && (a.DisplayName.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase) || a.Mail.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase)));
        }


        /// <summary>
        /// This method updates the unassigned and assigned user list and updates the GUI accordingly.
        /// </summary>
        private void UpdateUserSource()
        {
            // An empty search box clears the unassigned list rather than showing every known user.
            if (!String.IsNullOrEmpty(txtUser.Text))
            {
                lvUnAssignedUsers.ItemsSource = _allMembers.Where(a => IsUnassignedMatch(a)).ToList();
            }
            else
            {
                lvUnAssignedUsers.ItemsSource = null;
            }

            // Chips are rebuilt from scratch on every call, so nothing from the previous state
            // remains.
            spAssignees.Children.Clear();
            if (_allMembers.Any(a => a.Assigned))
            {
                List<UserWrapper> users = _allMembers.Where(a => a.Assigned == true).ToList();
                lvAssignedUsers.ItemsSource = users;
                // Attaches UserFilter to the default view of the new list so the tbSAMember text
                // narrows the assigned list.
                System.Windows.Data.CollectionView view = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource);
                view.Filter = UserFilter;

                spAssignees.Visibility = spPicker.Visibility = System.Windows.Visibility.Visible;

                // At most ten chips are drawn, however many members are assigned.
                foreach (UserWrapper user in users.Take(10))
                {
                    // With three or more assigned users each chip is a compact bordered
                    // abbreviation; with one or two the full name is shown with the mail as
                    // tooltip.
                    if (users.Count > 2)
                    {
                        // Group 1 captures up to four leading non-whitespace characters and group
                        // 2 the rest; the replacement keeps group 1 and puts dots in place of the
                        // rest, while the tooltip keeps the full name.
                        Regex rex = new Regex(@"([^\s]{0,4})(.*)");
                        String name = rex.Replace(user.DisplayName, "$1..");

                        Border containerGrid = new Border();
                        containerGrid.BorderThickness = new Thickness(1);
                        containerGrid.BorderBrush = Brushes.Black;
                        containerGrid.CornerRadius = new CornerRadius(10);
                        containerGrid.Margin = new Thickness(2, 0, 0, 0);
                        TextBlock tbInitials = new TextBlock();
                        tbInitials.Text = name;
                        tbInitials.Margin = new Thickness(3, 0, 3, 0);
                        tbInitials.ToolTip = user.DisplayName;

                        containerGrid.Child = tbInitials;
                        spAssignees.Children.Add(containerGrid);
                    }
                    else
                    {
                        TextBlock tbInitials = new TextBlock();
                        tbInitials.Margin = new Thickness(4, 2, 0, 0);
                        tbInitials.Text = user.DisplayName;
                        tbInitials.ToolTip = user.Mail;

                        spAssignees.Children.Add(tbInitials);
                    }
                }
                // The assigned-member filter box appears only when more than four users are
                // assigned.
                if (users.Count > 4)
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
                // No assigned users: the list is cleared and both assignee areas are collapsed.
                lvAssignedUsers.ItemsSource = null;
                spAssignees.Visibility = spPicker.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        /// <summary>
        /// This method applies filter on the assigned list and reflects the changes in the GUI
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool UserFilter(object item)
        {
            // An empty filter lets every item through.
            if (string.IsNullOrEmpty(tbSAMember.Text))
                return true;

            // Items come from lists built from _allMembers, so the cast yields a UserWrapper.
            UserWrapper convusr = item as UserWrapper;
            return (convusr.DisplayName.IndexOf(tbSAMember.Text, StringComparison.OrdinalIgnoreCase) >= 0) || (convusr.Mail.IndexOf(tbSAMember.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// This method is invoked when the user changes the text in the Search textbox on the right side, in the member section, list of assigned users, and filter is applied on the assigned user list.
        /// </summary>
        private void tbSAMember_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh re-runs UserFilter over the default view; skipped while no assigned list is
            // bound.
            if (lvAssignedUsers.ItemsSource != null)
                System.Windows.Data.CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Refresh();
        }

        /// <summary>
        /// Runs the member search once the user has paused typing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Assistant_Idled(object sender, EventArgs e)
        {
            // Moves to the dispatcher before reading txtUser and touching controls.
            MahApps.Metro.Controls.Extensions.BeginInvoke(this, () =>
            {
                // Searches start only at three or more characters; shorter text leaves the lists
                // as they are.
                if (txtUser.Text.Length > 2)
                {
                    pb_membersearch.Visibility = Visibility.Visible;
                    this.lbSearchError.Visibility = Visibility.Collapsed;

                    // Captured on the UI thread because the background task must not read the
                    // textbox.
                    String searchKey = txtUser.Text;
                    Task.Run(() =>
                    {
                        try
                        {
                            // The Graph search runs on the thread pool; results are wrapped before
                            // returning to the UI thread.
                            List<UserWrapper> users = PlannerLib.Consent.GraphApi.SearchUsers(searchKey).Select(a => new UserWrapper(a)).ToList();
                            MahApps.Metro.Controls.Extensions.BeginInvoke(this, () =>
                            {
                                foreach (UserWrapper user in users)
                                {
                                    // Dedup by Id keeps existing entries, and with them their
                                    // Assigned flag, instead of replacing them with fresh copies.
                                    if (!_allMembers.Any(a => a.Id.Equals(user.Id)))
                                    {
                                        _allMembers.Add(user);
                                    }
                                }
                                // Replaces _allMembers with a new sorted list; the handlers that
                                // flip Assigned look entries up in this list.
                                _allMembers = _allMembers.OrderBy(a => a.DisplayName).ToList();

                                
                                // Uses the current txtUser text, which may differ from searchKey
                                // if the user kept typing.
                                this.lvUnAssignedUsers.ItemsSource = _allMembers.Where(a => IsUnassignedSearchMatch(a)).ToList();

                                List<UserWrapper> collection = _allMembers.Where(a => (a.Assigned.Equals(true))).ToList();
                                this.lvAssignedUsers.ItemsSource = collection;
                                System.Windows.Data.CollectionView view = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource);
                                // A new list has a new default view, so the filter must be
                                // attached again.
                                view.Filter = UserFilter;

                                pb_membersearch.Visibility = System.Windows.Visibility.Collapsed;
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                        catch (Exception ex)
                        {                           
                            // A failed search is logged and its detailed message shown in
                            // lbSearchError; the lists are left unchanged.
                            Tracer.LogException(ex);
                            MahApps.Metro.Controls.Extensions.BeginInvoke(this, () =>
                            {                               
                                lbSearchError.Text = Common.GetDetailedMsg(ex);
                                this.lbSearchError.Visibility = Visibility.Visible;
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                        finally
                        {
                            // Queued in finally so the progress bar is hidden on failure as well
                            // as on success.
                            MahApps.Metro.Controls.Extensions.BeginInvoke(this, HideMemberSearchProgress, System.Windows.Threading.DispatcherPriority.Background);
                        }
                    });
                }
            }, System.Windows.Threading.DispatcherPriority.Background);

        }

        /// <summary>
        /// Called when text changed in user text box, this method restarts the typing timer that triggers the user search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            //ignite the timer
            assistant.TextChanged();
        }
        #endregion TextBoxChanged events
        #region Search members

        /// <summary>
        /// This method is invoked when a user presses the Remove Assignee button in the group members section
        /// </summary>
        private void btRemoveAssignee_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the user's Id, which locates the entry in _allMembers.
            Button bt = (Button)sender;
            _allMembers.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString())).Assigned = false;
            UpdateUserSource();
        }
        /// <summary>
        /// This method is invoked when the user presses the Assignees Close button 
        /// </summary>
        private void btCloseAssigneePic_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the member popup; selections in _allMembers are kept.
            popMember.IsOpen = false;
        }

        /// <summary>
        /// This method is invoked when a user presses the Add Assignee button in the group members section
        /// </summary>
        private void btAddAssignee_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            // Marks the user as assigned and rebuilds both lists and the chips from _allMembers.
            _allMembers.FirstOrDefault(a => a.Id.Equals(bt.Tag.ToString())).Assigned = true;
            UpdateUserSource();
        }

        /// <summary>
        /// Remove all special characters from a given string
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string RemoveSpecialCharacters(string str)
        {
            // Keeps only ASCII digits, letters, '.' and '_', e.g. "Sales Q3-Plan" becomes
            // "SalesQ3Plan"; an empty input gives an empty string.
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without creating anything, leaving NewPlan null.
            this.DialogResult = false;
        }

        /// <summary>
        /// Populate the templates to Plan Creation Wizard screen
        /// </summary>
        private void UpdateTemplates()
        {
            // Reads the current scope from PlannerScope rather than the scope passed to the
            // constructor; with no scope the combo stays unfilled.
            ScopeConfig scope2 = PlannerScope.GetCurrentScope();
            if (scope2 != null)
            {
                List<string> templateNames = PlanTemplateUtil.GetTemplateNames(scope2, false);
                cmbTmpls.ItemsSource = templateNames;

                // The first template is preselected; with none, the selection is cleared.
                if (templateNames.Count > 0)
                {
                    cmbTmpls.SelectedIndex = 0;
                }
                else
                {
                    cmbTmpls.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Same test as IsUnassignedMatch; used to refresh the unassigned list after a search.
        /// </summary>
        private bool IsUnassignedSearchMatch(UserWrapper a)
        {
            return (!a.Assigned && (a.DisplayName.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase) || a.Mail.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase)));
        }


        /// <summary>
        /// If checked the combox will be enabled
        /// </summary>      
        private void cbCreateTasks_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box is refused when there are no templates, so the template path cannot
            // start empty.
            if (cbCreateTasks.IsChecked.Value == true)
            {
                if (cmbTmpls.Items == null || cmbTmpls.Items.Count <= 0)
                {
                    cbCreateTasks.IsChecked = false;
                    MessageBox.Show("No templates exist to create Tasks", "GingerPlaner", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            // The combo is enabled exactly while the box is checked.
            cmbTmpls.IsEnabled = cbCreateTasks.IsChecked.Value;
        }

        private void HideMemberSearchProgress()
        {
            // Queued from the search task's finally block.
            pb_membersearch.Visibility = Visibility.Collapsed;
        }
        #endregion Checkbox Changed methods
    }
}
