/*
 * Collects video files and channel names in a dialog, then packs them into Settings for the
 * caller. The constructor seeds the channel list box from the given channels, and the buttons add
 * or remove entries in that list box or in the grid's item collection. When OK is clicked, IsValid
 * rebuilds Settings. DialogResult is set to true only if IsValid succeeds, so the caller should
 * read Settings only after a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using System.Windows;
using GingerEx.Utilities;
using GingerEx.Settings;
using GingerEx.GExManager.Utility;
namespace ValtaDex.UtilityUI.ActionUI.O365Video
{
    /// <summary>
    /// Interaction logic for VideoUpload.xaml
    /// </summary>
    public partial class VideoUpload : MetroWindow
    {        
        /// <summary>
        /// Bound to the grid in the constructor, so adding or removing items here updates the grid.
        /// </summary>
        private ObservableCollection<DataGridItems> dgItems = new ObservableCollection<DataGridItems>();
        private List<object> _Settings;       
        private ScopeConfig _scope;
        public List<object> Settings
        {
            get
            {
                return _Settings;
            }
            set
            {
                _Settings = value;
            }
        }

        public VideoUpload(ScopeConfig scope, List<Dictionary<string, string>> channels)
        {
            InitializeComponent();
            _scope = scope;
            // Each dictionary must contain a "ChannelName" key, or the indexer throws. Distinct
            // here is case-sensitive, unlike the case-insensitive check in btAddChennal_Click.
            foreach (string chnl in channels.Select(x => x["ChannelName"]).Distinct())
            {
                lsbChennal.Items.Add(new ListBoxItemObject { Text = chnl, Tag = chnl });
            }
            dgvReport.ItemsSource = dgItems;
        }
        bool IsValid(out string message)
        {
            message = "";
            // When there are no files, this returns false with the message still empty.
            if (dgvReport.Items.Count == 0)
            {
                return false;
            }
            if (lsbChennal.Items.Count == 0)
            {
                message = "Please add atleast 1 Channel";
                return false;
            }
            // Settings ends up with two entries in fixed order: index 0 is the channel list and
            // index 1 is the channel-to-files dictionary.
            Settings = new List<object>();
            List<Dictionary<string, string>> lstChannel = new List<Dictionary<string, string>>();
            foreach (ListBoxItemObject item in lsbChennal.Items.Cast<ListBoxItemObject>())
            {
                // Both keys hold the same list box text.
                Dictionary<string, string> chn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                chn["Original"] = item.Text;
                chn["ChannelName"] = item.Text;
                lstChannel.Add(chn);
            }
            Settings.Add(lstChannel);
            Dictionary<string, List<Dictionary<string, string>>> dicVideos = new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
            List<string> lstFiles = dgItems.Select(x => x.FilePath).ToList();
            List<Dictionary<string,string>> fileList = new List<Dictionary<string, string>>();
            foreach(string file in lstFiles)
            { 
                Dictionary<string, string> data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                data["Original"] = file;
                fileList.Add(data);
            }
            // Every channel maps to the same fileList instance. For example, channels A and B with
            // files x and y give {A:[x,y], B:[x,y]}, and both values are one shared list.
            foreach (string item in lsbChennal.Items.Cast<ListBoxItemObject>().Select(x => x.Text).ToList())
            {
                dicVideos[item] = fileList;
            }
            Settings.Add(dicVideos);
            return true;
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Each pass removes the item at SelectedItem. Removing it from the bound collection
            // also drops it from SelectedItems, which is how the loop ends.
            while (dgvReport.SelectedItems.Count > 0)
            {
                int i = dgItems.IndexOf((DataGridItems)dgvReport.SelectedItem);
                dgItems.RemoveAt(i);
            }
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            if (IsValid(out message))
            {
                // Setting DialogResult closes the window when it was opened with ShowDialog.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void btAddChennal_Click(object sender, RoutedEventArgs e)
        {
            List<string> listItems = ObjectPickerUtil.BrowseObjects(_scope, Target.O365Channel.ToString(), "ChannelName",new List<string>() { "ChannelName"}, true);
            if (listItems.Count > 0)
            {
                foreach (string obj in listItems)
                {
                    // Skips names already in the list, comparing without regard to case.
                    if (!lsbChennal.Items.Cast<ListBoxItemObject>().Any(x => x.Text.Equals(obj, StringComparison.OrdinalIgnoreCase)))
                    {
                        lsbChennal.Items.Add(new ListBoxItemObject { Text = obj, Tag = obj });
                    }
                }
            }
        }
        private void btRemoveChennal_Click(object sender, RoutedEventArgs e)
        {
            if (lsbChennal.SelectedItems.Count > 0)
            {
                while (lsbChennal.SelectedItems.Count > 0)
                {
                    // Same drain pattern as btnRemove_Click: each removal shrinks SelectedItems
                    // until none remain.
                    int i = lsbChennal.Items.IndexOf(lsbChennal.SelectedItem);
                    lsbChennal.Items.RemoveAt(i);
                }
            }
            else
            {
                MessageBox.Show("Please select Channel from the list", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Event Handler for the BtnAddVideo_Click button. This method is used to Add Video files to perform function.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The RoutedEventArgs object.</param>
        private void btnAddVideo_Click(object sender, RoutedEventArgs e)
        {
            string availableFormats = "excels (";
            foreach (string format in ResourceDetails.Load().Office365VideoFormats)
            {
                availableFormats += "*" + format + ";";
            }
            // The right-hand side is evaluated on the string before the append. With formats
            // ".mp4" and ".wmv", the text is "excels (*.mp4;*.wmv;" and becomes "excels
            // (*.mp4;*.wmv;)|*.mp4;*.wmv;", which is a label followed by the pattern list.
            availableFormats += ")|" + availableFormats.Substring(availableFormats.IndexOf('(') + 1);
            OpenFileDialog FileBrowser = new OpenFileDialog();
            FileBrowser.Filter = availableFormats;
            FileBrowser.Multiselect = true;
            // ShowDialog returns a nullable bool, and Value reads it directly.
            if (FileBrowser.ShowDialog().Value)
            {
                foreach (string f in FileBrowser.FileNames)
                {
                    // The file size is read from disk when the file is added. The same path can be
                    // added more than once.
                    dgItems.Add(new DataGridItems() { FileName = Path.GetFileNameWithoutExtension(f), FilePath = f, FileSize = StringResolver.GetFileSizeAsText(new FileInfo(f).Length)});
                }
            }
        }        
    }
}
