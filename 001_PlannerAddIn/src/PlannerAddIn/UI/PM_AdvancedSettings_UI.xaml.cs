/*
 * Shows and edits the persisted advanced settings for the add-in in a Metro-styled dialog. The
 * constructor loads a PM_AdvancedSettings model and copies its values into checkboxes and a text
 * box, and the click handlers keep dependent controls enabled or disabled as the user changes
 * their parent options. On save, the model is loaded again, overwritten from the controls and
 * saved, and DialogResult reports save or cancel to the caller. When it is built in import-options
 * mode, the Trello-related rows are collapsed and the archived-card settings are left unsaved.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using PlannerLib;

namespace PlannerAddIn.UI
{
    /// <summary>
    /// Interaction logic for PM_AdvancedSettings_UI.xaml
    /// </summary>
    public partial class PM_AdvancedSettings_UI : MetroWindow
    {
        /// <summary>
        /// Set once by the constructor; it controls both the collapsed layout and whether the
        /// archived-card options are written on save.
        /// </summary>
        bool isImportOptionsUI = false;
        public PM_AdvancedSettings_UI(bool showImportOptionsAlone = false)
        {
            InitializeComponent();

            this.isImportOptionsUI = showImportOptionsAlone;

            var model = PM_AdvancedSettings.Load();

            cbIsTurboSync.IsChecked = model.IsTurboSync;
            cbSyncTaskComments.IsChecked = model.SyncTaskComments;
            cbUseTurboSyncToPostComment.IsChecked = model.UseTurboSyncToPostComment;
            cbCratePlan.IsChecked = model.CreateNewPlanIfNotExists;
            cbUseNativeExcelLibrary.IsChecked = model.UseNativeExcelLibrary;

            // When plan creation is off, the visibility and mail options keep their XAML defaults
            // and are greyed out.
            if (model.CreateNewPlanIfNotExists)
            {
                cbIsPublic.IsChecked = model.IsPublic;
                cbIsSubscribedToMail.IsChecked = model.IsSubscribedToMail;
            }
            else
            {
                cbIsPublic.IsEnabled = cbIsSubscribedToMail.IsEnabled = false;
            }

            cbUpdateCategory.IsChecked = model.UpdateCategoryName;

            cbIncludeArchivedCards.IsChecked = model.IncludeArchivedCards;
            cbMarkArchivedCardsAsCompleted.IsChecked = model.MarkArchivedCardsAsCompleted;
            cbMoveArchivedCardsToBucket.IsChecked = model.MoveArchivedCardsToBucket;
            // Keeps the text box's default text when no bucket name has been stored yet.
            tbClosedBucket.Text = model.ClosedBucketName ?? tbClosedBucket.Text;
            // Both archived-card sub-options depend on including archived cards. The bucket name
            // also requires the move option.
            cbMarkArchivedCardsAsCompleted.IsEnabled = cbMoveArchivedCardsToBucket.IsEnabled = model.IncludeArchivedCards;
            tbClosedBucket.IsEnabled = model.IncludeArchivedCards && model.MoveArchivedCardsToBucket;

            

            // Import mode hides the Trello group, zeroes the sync and comment rows, and gives the
            // import row a fixed height. The window is then shortened by 90 units.
            if(this.isImportOptionsUI)
            {
                this.gbTrelloOptions.Visibility = Visibility.Collapsed;
                grIsTurboSync.Height = new GridLength(0);
                grFetchComments.Height = new GridLength(0);
                grPostComments.Height = new GridLength(0);
                grImportOptions.Height = new GridLength(180);
                grTrelloOptions.Height = new GridLength(0);
                this.Title = "Import Options";
                this.Height -= 90;
            }
        }

        private void btSavePlan_Click(object sender, RoutedEventArgs e)
        {
            // Reloading the stored model, rather than building a new one, preserves any setting
            // this dialog does not write back.
            var model = PM_AdvancedSettings.Load();

            model.CreateNewPlanIfNotExists = cbCratePlan.IsChecked.Value;
            model.IsTurboSync = cbIsTurboSync.IsChecked.Value;

            model.SyncTaskComments = cbSyncTaskComments.IsChecked.Value;
            model.UseTurboSyncToPostComment = cbUseTurboSyncToPostComment.IsChecked.Value;
            model.UseNativeExcelLibrary = cbUseNativeExcelLibrary.IsChecked.Value;
            

            // With plan creation off, the stored IsPublic and IsSubscribedToMail values stay as
            // they were.
            if (model.CreateNewPlanIfNotExists)
            {
                model.IsPublic = cbIsPublic.IsChecked.Value;
                model.IsSubscribedToMail = cbIsSubscribedToMail.IsChecked.Value;
            }

            model.UpdateCategoryName = cbUpdateCategory.IsChecked.Value;

            // The archived-card controls are hidden in import mode, so their stored values are
            // left unchanged there.
            if (!this.isImportOptionsUI)
            {
                
                    model.IncludeArchivedCards = this.cbIncludeArchivedCards.IsChecked.Value;
                if (this.cbIncludeArchivedCards.IsChecked.Value)
                {
                    model.MarkArchivedCardsAsCompleted = this.cbMarkArchivedCardsAsCompleted.IsChecked.Value;
                    model.MoveArchivedCardsToBucket = this.cbMoveArchivedCardsToBucket.IsChecked.Value;

                    if (this.cbMoveArchivedCardsToBucket.IsChecked.Value)
                    {
                        // Blank or whitespace-only input falls back to "CLOSED". For example, "
                        // " trims to empty and gives "CLOSED", while " Done " is stored untrimmed.
                        model.ClosedBucketName = string.IsNullOrEmpty(this.tbClosedBucket.Text) || string.IsNullOrEmpty(this.tbClosedBucket.Text.Trim()) ? "CLOSED" : this.tbClosedBucket.Text;
                    }
                }
            }


            PM_AdvancedSettings.Save(model);
            // Setting DialogResult closes a window shown with ShowDialog, which then returns true.
            // The cancel handler makes it return false.
            this.DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void cbCratePlan_Checked(object sender, RoutedEventArgs e)
        {
            cbIsPublic.IsEnabled = cbIsSubscribedToMail.IsEnabled = true;
        }

        private void cbCratePlan_Unchecked(object sender, RoutedEventArgs e)
        {
            cbIsPublic.IsEnabled = cbIsSubscribedToMail.IsEnabled = false;
        }

        private void cbSyncTaskComments_Checked(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("NOTE: This setting is best used when you are using the TURBO SYNC option. syncing comments with normal sync can be slow, especially if your plan has hundreds of tasks", "Sync Task Comments", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void cbIncludeArchivedCards_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box enables and checks both sub-options. Unchecking it disables and
            // clears them, so a hidden stale choice never stays set.
            cbMarkArchivedCardsAsCompleted.IsEnabled = cbMoveArchivedCardsToBucket.IsEnabled =  this.cbIncludeArchivedCards.IsChecked.Value;
            cbMarkArchivedCardsAsCompleted.IsChecked = cbMoveArchivedCardsToBucket.IsChecked = this.cbIncludeArchivedCards.IsChecked.Value;
            this.tbClosedBucket.IsEnabled = this.cbIncludeArchivedCards.IsChecked.Value && this.cbMoveArchivedCardsToBucket.IsChecked.Value;
        }

        private void cbMoveArchivedCardsToBucket_Click(object sender, RoutedEventArgs e)
        {
            // The bucket name is editable only while moving archived cards to a bucket is checked.
            this.tbClosedBucket.IsEnabled = this.cbMoveArchivedCardsToBucket.IsChecked.Value;
        }
    }
}
