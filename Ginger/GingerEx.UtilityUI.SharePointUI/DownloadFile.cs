using System.Collections.Generic;
using System.Windows.Forms;

namespace GingerEx.UtilityUI.SharePointUI
{
    /// <summary>The folder the selected SharePoint files are downloaded into (DownloadFile). Settings: the folder.</summary>
    public class DownloadFile : ActionInputForm
    {
        private readonly TextBox tbFolder;

        public DownloadFile(List<Dictionary<string, string>> files) : base("Download File")
        {
            tbFolder = AddText("Folder");
            Button btBrowse = AddField(string.Empty, new Button { Text = "Browse..." });
            btBrowse.Click += (sender, e) =>
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { ShowNewFolderButton = true })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        tbFolder.Text = dialog.SelectedPath;
                    }
                }
            };
        }

        /// <summary>Whether a folder was chosen.</summary>
        public new bool ShowDialog()
        {
            // This hides the form's ShowDialog, so a caller holding a Form reference gets the
            // plain DialogResult instead.
            return base.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// Settings holds the trimmed path even when false is returned; the message is set up front
        /// and applies only when the folder does not exist.
        /// </summary>
        protected override bool Accept(ref string message)
        {
            message = "Please select an existing folder.";
            Settings = new List<object> { tbFolder.Text.Trim() };
            return System.IO.Directory.Exists(tbFolder.Text.Trim());
        }
    }
}
