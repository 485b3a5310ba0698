/*
 * Exports planner tasks, read from a local database by scope and task ids, to the signed-in user's
 * OneDrive using a typed login name and password, then shows the resulting link. In public mode
 * (option index 0) the tasks are written as JSON to a .txt file, and the returned link is
 * URL-encoded into an online Gantt address. In share-with mode (index 1) they go into an Excel
 * workbook shared with the mail addresses of chosen members. Before either export, each task's
 * attachments can optionally be copied from its group drive to OneDrive and their URLs swapped in.
 * Recipients come from _allMembers, which is filled by a people search that runs when the
 * TypeAssistant raises Idled after typing in txtUser; the Assigned flag on each entry marks who
 * receives the share.
 */
#pragma warning disable
using GingerEx.Settings;
using GingerExLib.GExManagement;
using ValtaDex.Planner;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using Microsoft.Graph;
using Newtonsoft.Json;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.Consent;
using PlannerLib.UI.Utility;
using PlannerLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for ShareUI.xaml
    /// </summary>
    public partial class ShareUI : MetroWindow
    {

        /// <summary>
        /// The constructor replaces this initial list with the caller's list, so the window holds
        /// the caller's instance.
        /// </summary>
        List<string> AllTaskIds = new List<string>();

        /// <summary>
        /// Together with AllTaskIds, this selects the rows that GetData loads.
        /// </summary>
        ScopeConfig Scope;

        /// <summary>
        /// txtUser_TextChanged notifies it on every keystroke, and its Idled event starts the
        /// search in Assistant_Idled.
        /// </summary>
        private TypeAssistant assistant;
         
        /// <summary>
        /// Every user or group found by any search in this window accumulates here, unique by Id,
        /// so Assigned choices survive later searches. Each search reassigns the field with a list
        /// sorted by display name.
        /// </summary>
        List<PeopleWrapper> _allMembers = new List<PeopleWrapper>();

        public ShareUI(ScopeConfig scope, List<string> _taskIds)
        {
            InitializeComponent();
            // Share-with mode is the default, so sharing is blocked until at least one member is
            // assigned or the user switches to public.
            cmbShareOption.SelectedIndex = 1;

            Scope = scope;
            AllTaskIds = _taskIds;
            tbUserName.Text = GraphApi.LoginInfo.Office365Account;
            // The name is unique per window and becomes both the temp file name and the FileName
            // recorded with the link.
            tbShareName.Text = "Data-" + Guid.NewGuid().ToString();


            assistant = new TypeAssistant(600);
            assistant.Idled += Assistant_Idled;

        }

        /// <summary>
        /// ShareFile calls this inside Task.Run, so the database read stays off the UI thread.
        /// </summary>
        private List<PlannerTaskInfo> GetData()
        { 
            return DBInfoUtil.GetTaskDetailsFromDB(Scope, AllTaskIds);
        }


        /// <summary>
        /// Fields are checked in order and the first empty one stops the share with a message. Only
        /// share-with mode requires an assigned member.
        /// </summary>
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbShareName.Text))
            {
                MessageBox.Show("Please input share name", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrEmpty(tbUserName.Text))
            {
                MessageBox.Show("Please input login user name", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrEmpty(tbPassword.Password))
            {
                MessageBox.Show("Please input login password", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (cmbShareOption.SelectedIndex == 1)
            {
                if (_allMembers == null || _allMembers.Where(a => a.Assigned).Count() <= 0)
                {
                    MessageBox.Show("Please select users to share with", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // ShareFile is async void and returns at its first await, so the progress bar stays
            // visible until ShareFile hides it on success or in its catch.
            progressBar_CP.Visibility = Visibility.Visible;
            ShareFile();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.Clipboard.SetText(tbSharePath.Text);
            MessageBox.Show("Copied to clipboard", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Runs on the UI thread between awaits, so control reads and writes here are direct and
        /// only the data, Graph and upload work runs in Task.Run.
        /// </summary>
        private async void ShareFile()
        {
            try
            {
                // Hides the copy row left by an earlier share and undoes its 30-pixel growth, so
                // repeated shares keep the window at the same height.
                if (spCopyShare.Visibility == Visibility.Visible)
                {
                    spCopyShare.Visibility = Visibility.Collapsed;
                    Height = Height - 30;
                }

                List<PlannerTaskInfo> tasks = await Task.Run(() => GetData());

                var oneDriveLink = await Task.Run(() => GraphApi.GetCurrentUserOneDriveUrl());
                var peoples = new List<string>();
                if (cmbShareOption.SelectedIndex == 1)
                {
                    // In public mode the list stays empty, and the empty list selects the JSON
                    // branch below. In share-with mode the click check has already guaranteed at
                    // least one address.
                    peoples = _allMembers.Where(a => (a.Assigned == true)).Select(b => b.Mail).ToList();
                }

                // Control values are read here, before the Task.Run lambdas that use them.
                var username = tbUserName.Text.Trim();
                var pwd = tbPassword.Password;

                // Resolve attachments and upload files to one drive and get onedrive link
                if (cbShareLinks.IsChecked == true)
                {
                    // ResolveAttachments rewrites each task's Attachments in place, so it must run
                    // before the tasks are serialized or converted below.
                    await Task.Run(() => ResolveAttachments(tasks, oneDriveLink, username, pwd, peoples));
                }

                string linkForShare = string.Empty;

                // The .txt default applies to public mode; the Excel branch replaces it with an
                // .xlsx path of the same name.
                var tempFilepath = Path.Combine(GingerEx.Utilities.Common.GetAppsProTempStoragePath(), tbShareName.Text.Trim() + ".txt");
                if (peoples.Count > 0)
                {
                    // When sharing with specific people, create excel
                    tempFilepath = Path.Combine(GingerEx.Utilities.Common.GetAppsProTempStoragePath(), tbShareName.Text.Trim() + ".xlsx");
                    var dt = ConvertTasksToDataTable(tasks);
                    ExcelHelper.LoadGanttExcelAddInData(tempFilepath, dt);
                    linkForShare = await Task.Run(() => OneDriveManager.UploadAndShareOneDriveFile(oneDriveLink, username, pwd, tempFilepath, peoples));
                }
                else
                {
                    // The whole task list is serialized, including any attachment links rewritten
                    // above.
                    System.IO.File.WriteAllText(tempFilepath, JsonConvert.SerializeObject(tasks));
                    linkForShare = await Task.Run(() => OneDriveManager.UploadAndShareOneDriveFile(oneDriveLink, username, pwd, tempFilepath, peoples));
                    // The OneDrive link is URL-encoded and substituted into the format string from
                    // PM_Settings.GetGanttOnlineUrl, so the user receives the Gantt page address
                    // rather than the raw file link.
                    linkForShare = string.Format(PM_Settings.GetGanttOnlineUrl(), WebUtility.UrlEncode(linkForShare));
                }

                // Undone by the check at the start of the next share.
                spCopyShare.Visibility = Visibility.Visible;
                Height = Height + 30;

                tbSharePath.Text = linkForShare;

                // save the link to file.
                ShareLinkInfo.AddLinkInfo(new ShareLinkInfo()
                {
                    SharedTime = DateTime.Now,
                    FileName = tbShareName.Text.Trim(),
                    ShareLink = linkForShare
                });

                // remove the temp file.
                try
                {
                    // A failed delete is ignored, so a locked temp file cannot turn a completed
                    // share into an error.
                    System.IO.File.Delete(tempFilepath);
                }
                catch
                {
                    // ignored
                }

                progressBar_CP.Visibility = Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here. The copy row stays hidden and no link
                // is recorded.
                Tracer.LogException(ex);
                progressBar_CP.Visibility = Visibility.Collapsed;
                MessageBox.Show(ex.GetDetailedMsg(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }


        /// <summary>
        /// For each task with attachments, the method finds its plan's group, downloads each file
        /// from that group's drive, uploads it to OneDrive for the same recipients and replaces the
        /// attachment value with the new link.
        /// </summary>
        private void ResolveAttachments(List<PlannerTaskInfo> tasks, string oneDriveLink, string username, string pwd, List<string> peoples)
        {
            try
            {
                // Plans fetched from Graph below are added to this list, so later tasks of the
                // same plan skip the Graph call.
                var plans = PM_Settings.GetSelectedPlans(GraphApi.LoginInfo.OrganizationName);
                foreach (var task in tasks)
                {
                    if (task.Attachments.Count > 0)
                    {
                        // get the plan & group info to get the file from group drive
                        var plan = plans.FirstOrDefault(a => a.PlanId.Equals(task.PlanId));
                        if (plan == null)
                        {
                            // in some cases like for the external guest, get plan from graph
                            var _plan = GraphApi.GetPlanById(task.PlanId);
                            if (_plan != null)
                            {
                                plan = new PlanInfo()
                                {
                                    PlanId = _plan.Id,
                                    GroupId = _plan.Owner
                                };
                                plans.Add(plan);
                            }
                        }

                        // if plan found then only download attachments
                        if (plan != null)
                        {

                            // Writes go to this copy because assigning into task.Attachments while
                            // the loop enumerates it would throw.
                            var newAttachments = task.Attachments.ToDictionary(k => k.Key, v => v.Value);
                            foreach (var attachment in task.Attachments)
                            {
                                // The value is unescaped and the Graph v1.0 prefix is removed to
                                // get a relative path.
                                string oneDriveUrl = Uri.UnescapeDataString(attachment.Value).Replace("https://graph.microsoft.com/v1.0", "");
                                try
                                {
                                    // The file name comes from a "&name=" query parameter when
                                    // present, otherwise from the last path segment.
                                    var fileName = Common.GetUrlQueryParameter(oneDriveUrl, "&name=");
                                    if (string.IsNullOrEmpty(fileName))
                                        fileName = Path.GetFileName(oneDriveUrl);
                                    if (!string.IsNullOrEmpty(fileName))
                                    {
                                        // Prefixing the group id keeps same-named files from
                                        // different groups apart in the shared temp folder.
                                        var tempFilePath = plan.GroupId + "_" + fileName;
                                        // download file
                                        var tempPath = Path.Combine(GingerEx.Utilities.Common.GetAppsProTempStoragePath(), tempFilePath);
                                        GraphApi.DownloadGroupFile(plan.GroupId, fileName, tempPath);

                                        // upload file to one drive
                                        oneDriveUrl = OneDriveManager.UploadAndShareOneDriveFile(oneDriveLink, username, pwd, tempPath, peoples);

                                        // remove the temp file
                                        System.IO.File.Delete(tempPath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Tracer.LogException(ex);
                                }
                                newAttachments[attachment.Key] = oneDriveUrl;
                            }
                            task.Attachments = newAttachments;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside the per-attachment try stops the remaining tasks silently.
                // Tasks already processed keep their new links, and ShareFile carries on with the
                // export.
                Tracer.LogException(ex);
            }
        }


        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Passes the link to the shell, which opens it with the default handler for that
            // address.
            System.Diagnostics.Process.Start(tbSharePath.Text.Trim());
        }

        /// <summary>
        /// Switching modes resizes the window by 30 for the details panel. Going to public mode
        /// with a height of 300 gives 270, while any height of 240 or less is set to exactly 240.
        /// </summary>
        private void cmbShareOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //public = 0; share with = 1
            if (cmbShareOption.SelectedIndex == 0)
            {
                spShareDetails.Visibility = Visibility.Collapsed;
                Height = Height > 240 ? Height - 30 : 240;
            }
            else
            {
                spShareDetails.Visibility = Visibility.Visible;
                Height = Height + 30;
            }
        }

        #region Members
        /// <summary>
        /// Rebuilds the suggestion list, the assigned list and the assignee summary from
        /// _allMembers. The add and remove buttons call it after flipping Assigned.
        /// </summary>
        private void UpdateUserSource()
        {
            // Suggestions are unassigned members whose display name or mail starts with the typed
            // text, ignoring case.
            if (!string.IsNullOrEmpty(txtUser.Text))
            {
                // Exclude assigned users and match display name or email.
                lvUnAssignedUsers.ItemsSource = _allMembers.Where(a => !a.Assigned &&
                  (a.DisplayName.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase) || a.Mail.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            else
            {
                lvUnAssignedUsers.ItemsSource = null;
            }

            spAssignees.Children.Clear();
            // Set assignee members.
            if (_allMembers.Any(a => a.Assigned == true))
            {
                var assigned = _allMembers.Where(a => a.Assigned == true).ToList();

                lvAssignedUsers.ItemsSource = assigned;
                // Each call binds a new list, whose default view needs the filter set again.
                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Filter = UserFilter;
                spAssignees.Visibility = spPicker.Visibility = Visibility.Visible;

                // The summary shows at most the first 10 assigned members.
                foreach (var member in assigned.Take(10))
                {
                    // With more than two assigned, each member becomes a rounded chip whose text
                    // drops characters other than letters, digits, spaces and hyphens. With one or
                    // two, plain names are shown with the mail address as the tooltip.
                    if (assigned.Count() > 2)
                    {
                        var rgx = new Regex("[^a-zA-Z0-9 -]");
                        var userName = rgx.Replace(member.DisplayName, "");
                        var brd = new Border()
                        {
                            BorderThickness = new Thickness(1),
                            BorderBrush = Brushes.Black,
                            CornerRadius = new CornerRadius(10),
                            Margin = new Thickness(2, 0, 0, 0),
                        };
                        var tb = new TextBlock()
                        {
                            Text = userName,
                            Margin = new Thickness(3, 0, 3, 0),
                            ToolTip = member.DisplayName
                        };
                        brd.Child = tb;
                        spAssignees.Children.Add(brd);
                    }
                    else
                    {
                        var tb = new TextBlock()
                        {
                            Margin = new Thickness(4, 2, 0, 0),
                            Text = member.DisplayName,
                            ToolTip = member.Mail
                        };
                        spAssignees.Children.Add(tb);
                    }
                }

                // The filter box appears only when more than four members are assigned.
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
                spAssignees.Visibility = spPicker.Visibility = Visibility.Collapsed;
            }
        }

        //Filter members search
        private bool UserFilter(object item)
        {
            if (String.IsNullOrEmpty(tbSAMember.Text))
                return true;
            else
            {
                var view = item as PeopleWrapper;
                return ((view.DisplayName.IndexOf(tbSAMember.Text, StringComparison.OrdinalIgnoreCase) >= 0) || (view.Mail.IndexOf(tbSAMember.Text, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }

        private void tbSAMember_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh makes the view run UserFilter again against the new text.
            if (lvAssignedUsers.ItemsSource != null)
            {
                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Refresh();
            }
        }

        /// <summary>
        /// Moves the work to the UI thread at Background priority, and searches only when txtUser
        /// holds at least three characters.
        /// </summary>
        private void Assistant_Idled(object sender, EventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                // do the search here
                if (txtUser.Text.Length > 2)
                {

                    pb_membersearch.Visibility = Visibility.Visible;
                    lbSearchError.Visibility = Visibility.Collapsed;

                    // The key is captured on the UI thread because the worker task below must not
                    // read the text box.
                    string searchKey = txtUser.Text;
                    Task.Run(() =>
                    {
                        try
                        {
                            var peoples = new List<PeopleWrapper>();
                            // Users and groups without a mail address are dropped because the mail
                            // is what the share is sent to.
                            var users = GraphApi.SearchUsers(searchKey).Where(a => (!String.IsNullOrEmpty(a.Mail))).ToList();
                            var groups = GraphApi.SearchGroups(searchKey).Where(a => (!String.IsNullOrEmpty(a.Mail))).ToList();

                            foreach (var user in users)
                            {

                                peoples.Add(new PeopleWrapper()
                                {
                                    Id = user.Id,
                                    DisplayName = user.DisplayName,
                                    Mail = user.Mail
                                });
                            }
                            foreach (var grp in groups)
                            {
                                peoples.Add(new PeopleWrapper()
                                {
                                    Id = grp.Id,
                                    DisplayName = grp.DisplayName,
                                    Mail = grp.Mail
                                });
                            }

                            // Results are merged back on the UI thread. Entries already in
                            // _allMembers are kept by Id, so their Assigned flags are not reset by
                            // a new search.
                            this.BeginInvoke(new Action(() =>
                            {
                                foreach (var user in peoples)
                                {
                                    if (!_allMembers.Any(a => (a.Id.Equals(user.Id))))
                                        _allMembers.Add(user);
                                }
                                _allMembers = _allMembers.OrderBy(a => a.DisplayName).ToList();

                                // Exclude assigned users and match display name or email.
                                lvUnAssignedUsers.ItemsSource = _allMembers.Where(a => !a.Assigned &&
                                  (a.DisplayName.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase) || a.Mail.StartsWith(txtUser.Text, StringComparison.OrdinalIgnoreCase))).ToList();

                                var assigned = _allMembers.Where(a => a.Assigned == true).ToList();

                                lvAssignedUsers.ItemsSource = assigned;

                                CollectionViewSource.GetDefaultView(lvAssignedUsers.ItemsSource).Filter = UserFilter;

                                pb_membersearch.Visibility = Visibility.Collapsed;
                            }));

                        }
                        catch (Exception ex)
                        {
                            Tracer.LogException(ex);
                            this.BeginInvoke(new Action(() =>
                            {
                                lbSearchError.Text = ex.GetDetailedMsg();
                                lbSearchError.Visibility = Visibility.Visible;
                            }));

                        }
                        finally
                        {
                            // The finally block hides the progress bar after errors too, and it is
                            // harmless after the success path has already hidden it.
                            this.BeginInvoke(new Action(() =>
                            {
                                pb_membersearch.Visibility = Visibility.Collapsed;
                            }));
                        }

                    });

                }


            }), DispatcherPriority.Background);
        }

        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke notifies the assistant; the search itself happens in Assistant_Idled.
            assistant.TextChanged();
        }

        private void btRemoveAssignee_Click(object sender, RoutedEventArgs e)
        {
            // Each row button's Tag holds the member's Id, which is matched against _allMembers.
            var bt = (Button)sender;
            var removeMember = _allMembers.FirstOrDefault(a => (a.Id.Equals(bt.Tag.ToString())));
            removeMember.Assigned = false;
            UpdateUserSource();
        }

        private void btCloseAssigneePic_Click(object sender, RoutedEventArgs e)
        {
            popMember.IsOpen = false;
        }

        private void btAddAssignee_Click(object sender, RoutedEventArgs e)
        {
            // The same Tag lookup as removal, but it marks the member as a recipient before the
            // lists are rebuilt.
            var bt = (Button)sender;
            var addMember = _allMembers.FirstOrDefault(a => (a.Id.Equals(bt.Tag.ToString())));
            addMember.Assigned = true;
            UpdateUserSource();
        }

        #endregion

        /// <summary>
        /// Keeps only ASCII letters, digits, dots and underscores. For example, "a b-c.txt" becomes
        /// "abc.txt".
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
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


        #region Utility


        /// <summary>
        /// Builds the 13-column table used for the Excel export. Rows.Add maps values by position,
        /// so the order of values in each row must match the order of the columns.
        /// </summary>
        public static DataTable ConvertTasksToDataTable(List<PlannerTaskInfo> tasks)
        {
            //Creacion tabla
            DataTable dt = new DataTable();
            dt.Columns.Add("Plan Name");
            dt.Columns.Add("Task Name");
            dt.Columns.Add("Percent Complete");
            // Typed columns such as this one and the two dates receive converted values, not text.
            dt.Columns.Add("Percent Complete Value", System.Type.GetType("System.Decimal"));
            dt.Columns.Add("Task Bucket");
            dt.Columns.Add("Assigned User");
            dt.Columns.Add("Start Date", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("Due Date", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("Attachments");
            dt.Columns.Add("Parent Task");
            dt.Columns.Add("Plan Id");
            dt.Columns.Add("Task Id");
            dt.Columns.Add("Parent Task Id");

            foreach (var task in tasks)
            {
                // The fourth value maps "Not Started" to 0 and "Completed" to 100, ignoring case.
                // Any other progress text, such as "In Progress", becomes 50.
                List<object> arr = new List<object>()
                {
                    task.PlanName,
                    task.Title,
                    task.Progress,
                    task.Progress.Equals("Not Started", StringComparison.OrdinalIgnoreCase) ? 0 : (task.Progress.Equals("Completed", StringComparison.OrdinalIgnoreCase) ? 100 : 50),
                    task.Bucket,
                    task.AssignedTo,
                    task.StartDate,
                    task.DueDate,
                    task.exp_attachments,
                    task.ParentTask,
                    task.PlanId,
                    task.TaskId,
                    task.ParentTaskId 
                };
 
                dt.Rows.Add(arr.ToArray());
            }

            return dt;
        }

        #endregion

    }
}
