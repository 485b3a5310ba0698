/*
 * Shows a dialog for browsing OneDrive folders and picking one. Once the window is first rendered,
 * it loads the root contents from GraphApi on a background thread. Double-clicking a folder loads
 * that folder's children and adds the folder to a breadcrumb list. Selecting a breadcrumb reloads
 * that folder and removes every entry after it. Only items with no File value and a non-empty Id
 * are listed, and OK stores the chosen item in SelectedItem before setting DialogResult to true.
 */
using Microsoft.Graph;
using MahApps.Metro.Controls;
using PlannerAddIn.BE;
using PlannerLib.Consent;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for OneDriveBrowser.xaml
    /// </summary>
    public partial class OneDriveBrowser : MetroWindow
    {
        /// <summary>
        /// Backs lvOneDriveContent and holds only the current folder's subfolders, refilled on
        /// every LoadOneDriveContent call.
        /// </summary>
        readonly ObservableCollection<DriveItem> _allOneDriveFiles;
        /// <summary>
        /// Backs lvOneDriveHeader as a breadcrumb path whose first entry is the Root placeholder.
        /// </summary>
        readonly ObservableCollection<DriveItem> _allOneDriveHeaders;
        public DriveItem SelectedItem;
        /// <summary>
        /// Makes the initial load run only on the first OnContentRendered.
        /// </summary>
        bool _shown;

        public OneDriveBrowser()
        {
            _allOneDriveFiles = new ObservableCollection<DriveItem>();
            _allOneDriveHeaders = new ObservableCollection<DriveItem>();

            InitializeComponent();

            // WPF throws if ItemsSource is set while Items still holds entries, so each list is
            // emptied first.
            lvOneDriveContent.Items.Clear();
            lvOneDriveContent.ItemsSource = _allOneDriveFiles;

            lvOneDriveHeader.Items.Clear();
            lvOneDriveHeader.ItemsSource = _allOneDriveHeaders;          
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (_shown)
                return;

            _shown = true;
            try
            {
                InitializeOneDrive();
            }
            catch (Exception ex)
            {
                progressBar.Visibility = Visibility.Hidden;
                MessageBox.Show(Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void InitializeOneDrive()
        {
            tbOneDriveContentHeader.Text = "Root";
            _allOneDriveFiles.Clear();
            _allOneDriveHeaders.Clear();

            // The placeholder's empty Id is what a later breadcrumb selection passes to
            // LoadOneDriveContent, while the first load passes null.
            _allOneDriveHeaders.Add(new DriveItem
            {
                Id = string.Empty,
                Name = "Root"
            });
            LoadOneDriveContent();
        }

        /// <summary>
        /// Callers cannot await this async void method, so its failures are caught and shown here
        /// instead of reaching them.
        /// </summary>
        private async void LoadOneDriveContent(string folderId = null)
        {
            progressBar.Visibility = Visibility.Visible;
            try
            {
                // The Graph call runs on the thread pool, and the awaited continuation comes back
                // on the UI thread, so the bound collection can be changed below.
                var files = await Task.Run(() => GraphApi.GetOneDriveDocuments(folderId));

                _allOneDriveFiles.Clear();
                if (files == null)
                    return;

                foreach (var file in files)
                {
                    // Skips files and items without an Id, so only navigable folders are listed.
                    if (file.File == null && !string.IsNullOrEmpty(file.Id))
                    {
                        _allOneDriveFiles.Add(file);
                    }
                }

                progressBar.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                progressBar.Visibility = Visibility.Hidden;
                MessageBox.Show(Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnBrowseOneDriveOk_Click(object sender, RoutedEventArgs e)
        {
            if (lvOneDriveContent.SelectedItem != null)
            {
                SelectedItem = lvOneDriveContent.SelectedItem as DriveItem;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please select the document to be imported.", "Contoso Automation", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void lvOneDriveContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Finds the item from the clicked element's DataContext, so a double-click outside a
            // row yields no DriveItem and does nothing.
            var selecteditem = (e.OriginalSource as FrameworkElement).DataContext as DriveItem;

            if (selecteditem != null && selecteditem.File == null && !string.IsNullOrEmpty(selecteditem.Id))
            {
                LoadOneDriveContent(selecteditem.Id);
                tbOneDriveContentHeader.Text = selecteditem.Name;
                _allOneDriveHeaders.Add(selecteditem);
            }
        }

        private void lvOneDriveHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvOneDriveHeader.SelectedItem != null)
            {
                var selecteditem = lvOneDriveHeader.SelectedItem as DriveItem;
                if (selecteditem == null)
                    return;

                tbOneDriveContentHeader.Text = selecteditem.Name;
                LoadOneDriveContent(selecteditem.Id);
                // Truncates the path after the chosen crumb: with [Root, A, B, C] and A at index
                // 1, RemoveRange(2, 2) leaves [Root, A].
                var index = _allOneDriveHeaders.IndexOf(selecteditem);
                if (index != -1)
                {
                    var list = _allOneDriveHeaders.ToList();
                    list.RemoveRange(index + 1, _allOneDriveHeaders.Count - (index + 1));

                    // Clearing drops the list's selection, and the resulting SelectionChanged with
                    // no selected item is ignored by the null check above.
                    _allOneDriveHeaders.Clear();
                    foreach (var header in list)
                    {
                        _allOneDriveHeaders.Add(header);
                    }
                }
            }
        }

        private void btnBrowseOneDriveCancel_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
