/*
 * A dialog that collects two lists of users, one to add and one to remove, and hands both back to
 * the caller. Typing in txtUser is debounced by TypeAssistant, and a search through
 * GraphApi.SearchUsers then runs on a background task. Results fill a popup list, and picking one
 * moves it into whichever list the popup was opened for. Update packs both lists into
 * SelectedObjects and closes with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using Microsoft.Graph;
using PlannerAddIn.Consent;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for ManagePlanMembers.xaml
    /// </summary>
    public partial class ManagePlanMembers : MetroWindow
    {
        /// <summary>
        /// txtUser_TextChanged notifies this helper on every keystroke, and its Idled event is what
        /// starts a search.
        /// </summary>
        TypeAssistant assistant;

        /// <summary>
        /// This list and membersToRemove are bound to the list boxes in the constructor, so edits
        /// to them show up directly.
        /// </summary>
        ObservableCollection<UserWrapper> membersToAdd=new ObservableCollection<UserWrapper>();
        ObservableCollection<UserWrapper> membersToRemove=new ObservableCollection<UserWrapper>();
        /// <summary>
        /// Each search and each popup opening replaces this instance, so lvAddUsers.ItemsSource has
        /// to be assigned again every time.
        /// </summary>
        ObservableCollection<UserWrapper> searchedUsers = new ObservableCollection<UserWrapper>();

        /// <summary>
        /// After Update, item 0 is a List&lt;UserWrapper&gt; of users to add and item 1 is the list
        /// of users to remove.
        /// </summary>
        public List<object> SelectedObjects = new List<object>();
        public ManagePlanMembers()
        {
            InitializeComponent();
            assistant = new TypeAssistant(600);
            assistant.Idled += Assistant_Idled;
            lbxAddMembers.ItemsSource = membersToAdd;
            lbxRemoveMembers.ItemsSource = membersToRemove;
        }

        
        private void btUpdate_Click(object sender, RoutedEventArgs e)
        {
            // One non-empty list is enough to proceed.
            if (!membersToAdd.Any() && !membersToRemove.Any())
            {
                System.Windows.Forms.MessageBox.Show("Please select at least one item before performing actions!", "No Item Selected", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return;
            }
            SelectedObjects.Add(membersToAdd.ToList());
            SelectedObjects.Add(membersToRemove.ToList());
            DialogResult = true;
        }

        private void Assistant_Idled(object sender, EventArgs e)
        {
            // Runs on the window's dispatcher, because it reads txtUser and toggles controls.
            this.BeginInvoke(new Action(() =>
            {
            // Searches only with three or more characters: "ab" does nothing, while "abc"
            // searches.
            if (txtUser.Text.Length>2)
            {
               pb_membersearch.Visibility= Visibility.Visible;
                lbSearchError.Visibility = Visibility.Collapsed;
                // The text is captured here so the background task never reads the control.
                var searchKey = txtUser.Text;
                Task.Run(() =>
                 {
                     try
                     {
                         // The collection is built off the UI thread and bound to lvAddUsers only
                         // through the dispatcher call below.
                         searchedUsers = new ObservableCollection<UserWrapper>(PlannerLib.Consent.GraphApi.SearchUsers(searchKey).Select(a => new UserWrapper(a)).ToList());

                         this.BeginInvoke(new Action(() =>
                          {
                              lvAddUsers.ItemsSource = searchedUsers;
                              pb_membersearch.Visibility = Visibility.Collapsed;
                          }));

                     }
                     catch (Exception ex)
                     {
                         ElreVan.Utilities.Tracer.LogException(ex);
                         this.BeginInvoke(new Action(() =>
                         {
                             lbSearchError.Text = PlannerAddIn.BE.Common.GetDetailedMsg(ex);
                             lbSearchError.Visibility = Visibility.Visible;
                         }));
                     }
                     finally
                     {
                         // Hides the progress bar on both the success path and the failure path.
                         this.BeginInvoke(new Action(() =>
                        {
                            pb_membersearch.Visibility = Visibility.Collapsed;
                        }));
                         }
                 });
            }
            }));
        }

        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            assistant.TextChanged();
        }

        private void btCloseAssigneePic_Click(object sender, RoutedEventArgs e)
        {
            popMember.IsOpen = false;
            popMember.Tag = "";
        }

        private void btAddAssignee_Click(object sender, RoutedEventArgs e)
        {
           var bt= (Button)sender;
            // Each result button carries a user Id in its Tag, which is looked up in the current
            // results.
            var user = searchedUsers.FirstOrDefault(a=>a.Id.Equals(bt.Tag.ToString()));
            // btnOpenSearch_Click set this Tag to choose the target list.
            if(popMember.Tag.ToString()== "AddMembers")
            {
               // A user already in the list by Id is not added again.
               if(!membersToAdd.Any(a=>a.Id.Equals(user.Id)))
                {
                    membersToAdd.Add(new UserWrapper(user));
                }
            }
            else
            {
                if (!membersToRemove.Any(a => a.Id.Equals(user.Id)))
                {
                    membersToRemove.Add(new UserWrapper(user));
                }
            }

            // Takes the picked user out of the results so it cannot be chosen twice.
            searchedUsers.Remove(user);

        }

        private void btnRemoveSelectedItems_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied with ToList first, because removing items from the bound
            // collection changes SelectedItems.
            if(((Button)sender).Name.Equals("btnRemoveAM"))
                foreach (var item in lbxAddMembers.SelectedItems.OfType<UserWrapper>().ToList())
                {
                    membersToAdd.Remove(item);
                }
            else
                foreach (var item in lbxRemoveMembers.SelectedItems.OfType<UserWrapper>().ToList())
                {
                    membersToRemove.Remove(item);
                }
        }

        private void btnOpenSearch_Click(object sender, RoutedEventArgs e)
        {
            var bt = (Button)sender;
            // btnAddRM opens the popup in remove mode, and any other button opens it in add mode.
            popMember.Tag = bt.Name.Equals("btnAddRM") ? "RemoveMembers" : "AddMembers";
            txtUser.Text = string.Empty;
            searchedUsers = new ObservableCollection<UserWrapper>();
            lvAddUsers.ItemsSource = searchedUsers;
            popMember.IsOpen = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
