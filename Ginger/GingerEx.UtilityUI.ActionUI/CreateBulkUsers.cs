using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GingerEx.UtilityUI.ActionUI
{
    /// <summary>
    /// New users from a CSV file (CreateBulkUsers): a row a user, with the columns
    /// UserPrincipalName (required), DisplayName, FirstName, LastName, Password, UsageLocation and
    /// License. Settings: the rows, which are the action's objects.
    /// </summary>
    public class CreateBulkUsers : ActionInputForm
    {
        private readonly TextBox tbFile;

        public CreateBulkUsers(ScopeConfig scope) : base("Create Bulk Users")
        {
            tbFile = AddText("CSV file");
            Button btBrowse = AddField(string.Empty, new Button { Text = "Browse..." });
            btBrowse.Click += (sender, e) =>
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = Common.GetFileFilter(new List<string> { "csv" }) })
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        tbFile.Text = dialog.FileName;
                    }
                }
            };
        }

        protected override bool Accept(ref string message)
        {
            List<Dictionary<string, string>> users = ReadUsers(tbFile.Text.Trim(), ref message);
            Settings = new List<object> { users };
            return users.Count > 0;
        }

        /// <summary>The users of the file; none, with the reason, for a missing file, a file without UserPrincipalName or without rows.</summary>
        public static List<Dictionary<string, string>> ReadUsers(string path, ref string message)
        {
            if (!File.Exists(path))
            {
                message = "Please select a CSV file.";
                return new List<Dictionary<string, string>>();
            }
            List<string> headers = new List<string>();
            List<Dictionary<string, string>> rows = FileExtractor.GetDataFromCsv(path, ref headers);
            if (!headers.Contains(Headers.UPN, StringComparer.OrdinalIgnoreCase))
            {
                message = "The file has no " + Headers.UPN + " column.";
                return new List<Dictionary<string, string>>();
            }
            if (rows.Count == 0)
            {
                message = "The file has no users.";
            }
            return rows.Select(r => new Dictionary<string, string>(r, StringComparer.OrdinalIgnoreCase)).ToList();
        }
    }
}
