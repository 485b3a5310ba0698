/*
 * Lets a user map the columns of one or more chosen CSV files onto a fixed set of target columns
 * and returns the mapped rows. SetComboColumn must run before a file loads: it builds one grid
 * column per target, each with a header combo box, plus a matching column in dgvDataTable.
 * Browsing parses the files into Headers and UserObjects, refills the shared combo list and
 * pre-selects same-named headers. Every selection change copies that CSV column into the table. OK
 * checks the required mappings and, for the holiday action, fills SelectedObjects, while
 * GetSelectedObj reads rows back by position.
 */
using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Utilities;
using ListBoxItemObject = GingerEx.Utilities.ListBoxItemObject;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;
using Binding = System.Windows.Data.Binding;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Documents;
using Run = System.Windows.Documents.Run;
using GingerEx;

namespace ValtaDex.UtilityUI.CustomAction
{
    /// <summary>
    /// Interaction logic for CsvImporter.xaml
    /// </summary>
    public partial class CsvImporter : MetroWindow
    {
        ScopeConfig Scope;
        ActionSettings actionSettings;
        /// <summary>
        /// Backing table for dgvReports, with one column per target column in the order given to
        /// SetComboColumn and one row per parsed CSV record.
        /// </summary>
        DataTable dgvDataTable = new DataTable();                         // table to store column header combobox selection
        /// <summary>
        /// One item list shared by every header combo box, so refilling it in ResolveComboColumn
        /// updates all of them at once; item 0 is always the "Select Column" placeholder.
        /// </summary>
        ObservableCollection<ComboBoxItemData> comboBoxItemSource = new ObservableCollection<ComboBoxItemData>(); //store combobox item
        DataTable _data = new DataTable();                         //table to store selected column data
        Hyperlink lnkButton = new Hyperlink(new Run("Open Template"));
        ComboBox cmbReports = new ComboBox();
        /// <summary>
        /// Headers read from all chosen files, concatenated in file order; a name found in two
        /// files appears twice.
        /// </summary>
        List<string> Headers = new List<string>();
        bool IsActionTarget;
        List<string> AvailableColumns = new List<string>();
        List<string> RequiredColumns = new List<string>();
        /// <summary>
        /// Parsed CSV records from all chosen files, in file order; the record at index i fills row
        /// i of dgvDataTable.
        /// </summary>
        List<Dictionary<string, string>> UserObjects = new List<Dictionary<string, string>>();
        /// <summary>
        /// Output read by the caller after OK; ProcessHolidayList sets it.
        /// </summary>
        public List<object> SelectedObjects = new List<object>();

        /// <summary>
        /// The window shows an "Open Template" link in pnlTop only when a sample file name is
        /// given; the name is kept in the link's Tag for LnkButton_Click.
        /// </summary>
        public CsvImporter(ActionSettings settings, ScopeConfig config, string sampleCSVfile = null, bool isActionTarget = false)
        {
            InitializeComponent();
            Scope = config;
            actionSettings = settings;
            IsActionTarget = isActionTarget;

            if (!string.IsNullOrEmpty(sampleCSVfile))
            {
                lnkButton.Click += LnkButton_Click;
                lnkButton.Tag = sampleCSVfile;

                TextBlock t = new TextBlock();
                t.Inlines.Add(lnkButton);
                t.Margin = new Thickness(5, 0, 0, 0);
                t.VerticalAlignment = VerticalAlignment.Center;

                pnlTop.Children.Add(t);
            }
        }

        private void LnkButton_Click(object sender, RoutedEventArgs e)
        {

            // The template is looked up next to the running assembly, using the relative name
            // stored in the link's Tag.
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), lnkButton.Tag.ToString());
            SaveFileDialog sdFile = new SaveFileDialog();
            sdFile.Filter = "CSV File(*.csv)|*.csv";
            sdFile.Title = "Open Template";
            sdFile.FileName = Path.GetFileName(fileName);
            sdFile.OverwritePrompt = true;
            if (sdFile.ShowDialog().Value)
            {
                // Overwriting is allowed because the save dialog has already asked the user to
                // confirm replacing an existing file.
                File.Copy(fileName, sdFile.FileName, true);
                MessageBox.Show("File downloaded.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = string.Empty;
            if (IsValid(out errorMessage))
            {
                // Setting DialogResult closes a window opened with ShowDialog and hands true to
                // the caller; on failure the window stays open so the user can change the
                // mappings.
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show(errorMessage, "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }

        /// <summary>
        /// Fails when the grid has no rows or when a required target column has no CSV header
        /// chosen; the check is case-insensitive, and missing names are listed comma-separated,
        /// e.g. "Date,Holiday". When the window serves as an action target, a passing check goes on
        /// to action-specific processing, whose message then replaces the empty one.
        /// </summary>
        private bool IsValid(out string message)
        {
            message = string.Empty;
            bool valid = true;
            List<string> missingColumns = new List<string>();

            if (this.dgvReports.Items.Count == 0)
            {
                message = "No issues found to Import";
                return false;
            }
            List<string> selectedColumns = new List<string>();
            foreach (System.Windows.Controls.DataGridColumn col in dgvReports.Columns)
            {
                // Each header is a StackPanel whose second child is the combo box and whose Tag is
                // the target column name; a combo with no selection counts as unmapped, just like
                // the placeholder.
                if (!(((((col.Header as System.Windows.Controls.StackPanel).Children[1]) as System.Windows.Controls.ComboBox).SelectedValue ?? "Select Column").ToString().Equals("Select Column", StringComparison.OrdinalIgnoreCase)))
                {
                    selectedColumns.Add((col.Header as System.Windows.Controls.StackPanel).Tag.ToString());

                }
            }
            foreach (string column in RequiredColumns)
            {
                if (!selectedColumns.Contains(column, StringComparer.OrdinalIgnoreCase))
                {
                    missingColumns.Add(column);
                }
            }
            if (missingColumns.Count > 0)
            {
                message = string.Format("Selected file doesn't contain CSV columns required to generate report. \nMissing columns : {0}", string.Join(",", missingColumns.ToArray()));
                valid = false;
            }
            if (valid && IsActionTarget)
            {
                string actionName = actionSettings.ActionName;
                // Only the holiday action has extra processing; any other action name passes on
                // the column check alone.
                switch (actionName)
                {
                    case "ActionCollectionHolidays":
                        valid = ProcessHolidayList(out message);
                        break;
                }
            }

            return valid;

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnBrowseDialog_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            TextBox txtBox = tbBrowse;
            // The fixed macro splits on underscores into "OpenFileDialog", "Select Csv", "CSV" and
            // "True", so the open-file branch is taken.
            List<string> macro_values = macroResolver("_OpenFileDialog_Select Csv_CSV_True");
            if (macro_values[0].ToLower().Equals("openfiledialog"))
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Title = macro_values[0];
                List<string> s = new List<string>();
                // None of those tokens starts with "*." or ".", so the extension list s stays
                // empty and the filter comes from Common.GetFileFilter with an empty list.
                string filter = macro_values.FirstOrDefault(x => x.StartsWith("*.", StringComparison.OrdinalIgnoreCase) || x.StartsWith(".", StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(filter))
                {
                    s = filter.Replace("*.", "").Replace(".", "").Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                openFile.Filter = Common.GetFileFilter(s);
                Boolean option = false;
                // TryParse reports whether the last token parses, not its value; "True" parses, so
                // several files can be picked.
                openFile.Multiselect = Boolean.TryParse(macro_values.Last(), out option);
                if (openFile.ShowDialog().Value)
                {
                    //Reset combobox selection 
                    if (comboBoxItemSource.Count > 0)
                    {
                        // Resetting each combo raises ComboBox_SelectionChanged, which blanks that
                        // column in the old rows while UserObjects still matches them; only
                        // afterwards are the rows cleared.
                        foreach (System.Windows.Controls.DataGridColumn col in dgvReports.Columns)
                        {
                            (((col as System.Windows.Controls.DataGridTextColumn).Header as System.Windows.Controls.StackPanel).Children[1] as System.Windows.Controls.ComboBox).SelectedValue = "Select Column";
                        }
                    }
                    dgvDataTable.Rows.Clear();
                    // The paths are joined with commas here and split on commas again by
                    // btGenerate_Click.
                    txtBox.Text = string.Join(",", openFile.FileNames);
                    // Loads the chosen files at once, passing null sender and args since the
                    // handler does not use them.
                    btGenerate_Click(null, null);
                }
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;
                dialog.Description = macro_values[0];
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtBox.Text = dialog.SelectedPath;
                }
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Rebuilds Headers and UserObjects from scratch for every path in tbBrowse, then refreshes
        /// the combo items before DataUpdate so header pre-selection can find the new names. Rows
        /// are appended without clearing dgvDataTable, relying on the browse handler to have
        /// cleared it.
        /// </summary>
        private void btGenerate_Click(object sender, EventArgs e)
        {
            Headers = new List<string>();
            UserObjects = new List<Dictionary<string, string>>();
            string[] files = tbBrowse.Text.Split(',');
            foreach (string file in files)
            {
                List<string> headers = new List<string>();
                List<Dictionary<string, string>> userObjects = FileExtractor.GetDataFromCsv(file, ref headers);
                Headers.AddRange(headers);
                UserObjects.AddRange(userObjects);

            }

            ResolveComboColumn();
            DataUpdate();

            dgvReports.ItemsSource = dgvDataTable.DefaultView;
        }

        /// <summary>
        /// Picks the target columns to return in this order: names listed in COLUMNS_TO_LOAD report
        /// inputs, plus those of the report chosen in cmbReports. If both give nothing, it uses
        /// every available column that has a grid column. Values are then taken by position, not by
        /// name.
        /// </summary>
        public List<Dictionary<string, string>> GetSelectedObj()
        {
            List<Dictionary<string, string>> uObjects = new List<Dictionary<string, string>>();
            List<string> columnsToLoad = new List<string>();
            List<string> tempColumns = dgvReports.Columns.Cast<DataGridColumn>().Select(x => (x.Header as System.Windows.Controls.StackPanel).Tag.ToString()).ToList();

            IEnumerable<string> reportItems = actionSettings.GetReportInputs().Where(x => x.StartsWith("COLUMNS_TO_LOAD", StringComparison.OrdinalIgnoreCase));
            foreach (string item in reportItems)
            {
                // Drops the first 21 characters of the input and any "$", then splits on commas;
                // only names matching a grid column case-insensitively are kept, in the order
                // listed.
                string[] items = item.Substring(21).Replace("$", "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < items.Length; i++)
                {
                    if (tempColumns.Any(x => x.Equals(items[i], StringComparison.OrdinalIgnoreCase)))
                    {
                        columnsToLoad.Add(items[i]);
                    }
                }
            }

            if (cmbReports.SelectedIndex >= 0)
            {
                GingerEx.GingerExReport t = GingerEx.GingerExReport.GetReport(((cmbReports.SelectedItem as ListBoxItemObject).Tag).ToString());
                if (t != null)
                {
                    // Except keeps only report columns not already listed, so none is added twice.
                    columnsToLoad.AddRange(t.ColumnstoLoad.Except(columnsToLoad));
                }
            }
            if (columnsToLoad.Count == 0)
            {
                foreach (string c in AvailableColumns)
                {
                    if (tempColumns.Any(x => x.Equals(c, StringComparison.OrdinalIgnoreCase)))
                    {
                        columnsToLoad.Add(c);
                    }
                }
            }
            if (columnsToLoad.Count > 0)
            {
                foreach (DataRow row in dgvDataTable.Rows)
                {
                    if (row != null)
                    {
                        Dictionary<string, string> rowData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        int count = 0;
                        // The k-th name in columnsToLoad receives the k-th table cell, e.g. with
                        // ["Date","Holiday"] a row's cells 0 and 1 become Date and Holiday; this
                        // lines up only when the list follows the table's column order. DBNull
                        // cells become empty strings.
                        foreach (string col in columnsToLoad)
                        {
                            rowData[col] = row.ItemArray[count].ToString();
                            count++;
                        }
                        // "s.no" always carries the first cell; because the dictionary ignores
                        // case, this overwrites a loaded column named "S.No" in any casing.
                        rowData["s.no"] = row.ItemArray[0].ToString();
                        uObjects.Add(rowData);
                    }
                }
            }
            return uObjects;
        }

        /// <summary>
        /// Without a required list, every target column becomes required. Each target gets a grid
        /// column whose header StackPanel carries the name in its Tag and holds a label and a combo
        /// box tagged with the column's index, plus a same-named dgvDataTable column; names must be
        /// distinct because DataTable rejects a repeated column name.
        /// </summary>
        public void SetComboColumn(List<string> columns, List<string> requiredColumns = null)
        {
            AvailableColumns = columns.ToList();
            RequiredColumns = (requiredColumns == null) ? AvailableColumns : requiredColumns;
            dgvReports.Columns.Clear();
            foreach (string col in columns)
            {
                System.Windows.Controls.DataGridTextColumn column = new System.Windows.Controls.DataGridTextColumn();
                column.IsReadOnly = false;
                System.Windows.Controls.StackPanel st = new System.Windows.Controls.StackPanel();
                st.Tag = col;
                st.HorizontalAlignment = HorizontalAlignment.Stretch;
                st.Orientation = System.Windows.Controls.Orientation.Vertical;

                System.Windows.Controls.TextBlock headerlbl = new System.Windows.Controls.TextBlock();
                headerlbl.VerticalAlignment = VerticalAlignment.Center;

                headerlbl.Foreground = Brushes.Gray;
                headerlbl.Margin = new Thickness(5, 0, 0, 0);
                headerlbl.Text = col;

                System.Windows.Controls.ComboBox comboBox = new System.Windows.Controls.ComboBox();
                comboBox.Tag = columns.IndexOf(col);
                // Integer division shares 910 units among the columns, less 30: 5 columns give 182
                // - 30 = 152.
                double width = (910 / columns.Count) - 30;
                comboBox.Width = width;
                comboBox.BorderThickness = new Thickness(1);
                comboBox.HorizontalAlignment = HorizontalAlignment.Left;
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
                comboBox.DisplayMemberPath = "Value";
                comboBox.SelectedValuePath = "Key";
                comboBox.SelectedItem = columns.IndexOf(col);
                // SelectedValuePath "Key" lets code select an item by header name, as DataUpdate
                // and the browse reset do.
                comboBox.ItemsSource = comboBoxItemSource;
                comboBox.Margin = new Thickness(5, 5, 0, 5);
                comboBox.Height = 12;
                comboBox.FontSize = 11;
                comboBox.Background = new SolidColorBrush(Color.FromArgb(100, 239, 243, 255));
                comboBox.FontWeight = FontWeights.ExtraLight;


                st.Children.Add(headerlbl);
                st.Children.Add(comboBox);


                column.Header = st;
                // The binding uses the target name, which matches the dgvDataTable column added
                // below, since the grid shows dgvDataTable.DefaultView.
                column.Binding = new Binding(col);
                dgvReports.Columns.Add(column);

                dgvDataTable.Columns.Add(col);
            }
        }

        /// <summary>
        /// Keeps item 0, the placeholder, and removes the rest from the end down to index 1; on
        /// first use it adds the placeholder instead. Each header in Headers then follows in order,
        /// so with headers A and B the list reads "Select Column", A, B.
        /// </summary>
        private void ResolveComboColumn()
        {
            int count = comboBoxItemSource.Count;
            if (count > 0)
            {
                for (int i = count - 1; i > 0; i--)
                    comboBoxItemSource.RemoveAt(i);
            }
            else
            {
                comboBoxItemSource.Add(new ComboBoxItemData() { Key = "Select Column", Value = "Select Column" });


            }
            foreach (string column in Headers)
            {
                comboBoxItemSource.Add(new ComboBoxItemData() { Key = column, Value = column });
            }
        }

        private List<string> macroResolver(string macro)
        {
            // Both Replace calls strip every "$"; empty parts are dropped on the split, so a
            // leading underscore yields no empty first token.
            macro = macro.Replace("$", "").Replace("$", "");
            return macro.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the chosen CSV header's value from each parsed record into the table column
            // whose index is the combo's Tag, or blanks that column for the placeholder or no
            // selection. For example, choosing "Date" on the combo tagged 2 sets cell 2 of row i
            // to UserObjects[i]["Date"]. dgvDataTable needs at least as many rows as UserObjects,
            // which DataUpdate provides.
            string column_value = (((((sender as System.Windows.Controls.ComboBox).SelectedItem) as ComboBoxItemData)?.Key ?? "Select Column").ToString());
            int combobox_index = int.Parse((sender as System.Windows.Controls.ComboBox).Tag.ToString());
            int row_index = 0;
            foreach (Dictionary<string, string> item in UserObjects)
            {
                if (column_value != "Select Column")
                {
                    dgvDataTable.Rows[row_index][combobox_index] = item[column_value];
                }
                else
                {
                    dgvDataTable.Rows[row_index][combobox_index] = string.Empty ;
                }
                row_index++;
            }
            // Reassigning ItemsSource refreshes the grid with the updated cells.
            dgvReports.ItemsSource = dgvDataTable.DefaultView;
        }

        private void DataUpdate()
        {
            // Adds one row per parsed record, with only the first cell set to an empty string.
            for (int i = 0; i < UserObjects.Count; i++)
            {
                dgvDataTable.Rows.Add(new object[] { "" });
            }
            // Auto-maps each target column to the CSV header of the same name, ignoring case, or
            // else to the placeholder; a changed selection raises ComboBox_SelectionChanged, which
            // fills the column.
            foreach (System.Windows.Controls.DataGridColumn col in dgvReports.Columns)
            {
                string selectedColumn = (col.Header as System.Windows.Controls.StackPanel).Tag.ToString();
                int columnExistInFile = Headers.FindIndex(x => x.Equals(selectedColumn, StringComparison.OrdinalIgnoreCase));
                System.Windows.Controls.ComboBox comboBox = (((col as System.Windows.Controls.DataGridTextColumn).Header as System.Windows.Controls.StackPanel).Children[1]) as System.Windows.Controls.ComboBox;
                if (columnExistInFile != -1)
                {
                    // Selects by the file's own spelling of the header, since that is the Key of
                    // the matching combo item.
                    comboBox.SelectedValue = Headers[columnExistInFile];
                }
                else
                {
                    comboBox.SelectedValue = "Select Column";
                }
            }
        }

        /// <summary>
        /// Turns each selected row into a HolidayInfo, needing Date and Holiday entries and
        /// accepting an optional EndDate. It stops at the first date DateTime.TryParse rejects
        /// under the current culture and returns that message. On success the whole list becomes
        /// the single element of SelectedObjects.
        /// </summary>
        private bool ProcessHolidayList(out string errorMessage)
        {
            bool valid = true;
            errorMessage = string.Empty;

            List<HolidayInfo> listHolidayInfo = new List<HolidayInfo>();
            foreach (Dictionary<string, string> item in GetSelectedObj())
            {
                HolidayInfo eHoliday = new HolidayInfo();
                string date = item["Date"];
                if (!DateTime.TryParse(date, out eHoliday.Date))
                {
                    errorMessage = "Invalid holiday date: " + date + "!";
                    return false;
                }

                eHoliday.Holiday = item["Holiday"];

                // An absent or empty EndDate leaves eHoliday.EndDate unset rather than failing.
                if (item.Keys.Contains("EndDate") && !string.IsNullOrEmpty(item["EndDate"]))
                {
                    string EndDate = item["EndDate"];
                    if (DateTime.TryParse(EndDate, out DateTime end))
                    {
                        eHoliday.EndDate = end;
                    }
                    else
                    {
                        errorMessage = "Invalid holiday end date: " + EndDate + "!";
                        return false;
                    }
                }

                listHolidayInfo.Add(eHoliday);
            }

            SelectedObjects = new List<object>() { listHolidayInfo };

            return valid;
        }
    }
}
