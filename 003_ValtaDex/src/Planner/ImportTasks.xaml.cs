/*
 * Shows a mapping window that loads task records from a spreadsheet, a board JSON or board
 * spreadsheet export, or a list passed in, and lets the user choose which source field fills each
 * fixed task column. Every loader produces the same two things: UserObjects, one dictionary per
 * record, and Headers, the source field names. ResolveComboColumn puts those names into one item
 * list shared by all column-header combos. DataUpdate then adds one blank row per record and
 * preselects matching names, and each combo selection copies that field into its column of
 * dgvDataTable. OK checks that the required columns are mapped, after which the caller reads the
 * rows through GetSelectedObj. SetComboColumn must run first, because it creates the grid columns
 * and table columns that every later step indexes.
 */
using GingerExLib;
using PlannerAddIn.UI;
using PlannerLib;
using PlannerAddIn.BE;
using GingerEx;
using PlannerLib.UI.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using File = System.IO.File;

namespace ValtaDex.Planner
{
    /// <summary>
    /// Interaction logic for ImportTasks.xaml
    /// </summary>
    public partial class ImportTasks : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Backing table for the grid: one string column per SupportedColumns entry, added in
        /// SetComboColumn. It holds one row per UserObjects entry in the same order; cells are
        /// written by ComboBox_SelectionChanged or by grid edits and read by GetSelectedObj.
        /// </summary>
        DataTable dgvDataTable = new DataTable();
        bool isCmbUsedFirst = true;

        string comboboxSelectedColumn = string.Empty;

        System.Data.DataTable _data = new System.Data.DataTable();
        /// <summary>
        /// A single collection is the ItemsSource of every header combo, so changing it changes
        /// every drop-down at once. Entry 0 is always the "None" item, which ResolveComboColumn
        /// keeps.
        /// </summary>
        private ObservableCollection<ComboBoxItemData> comboBoxItemSource = new ObservableCollection<ComboBoxItemData>();
        ComboBox cmbReports = new ComboBox();

        /// <summary>
        /// The task import's fields (PlannerManager.ImportTasks reads them), one grid column each, in this order. GetSelectedObj reads values by
        /// position in this order, so reordering this list changes which value lands under which
        /// key.
        /// </summary>
        readonly List<string> SupportedColumns = new List<string>
        {
            Constants_Headers.PlanHeader,
            Constants_Headers.PlanIdHeader,
            Constants_Headers.BucketHeader,
            Constants_Headers.TaskHeader,
            Constants_Headers.TaskIdHeader,
            Constants_Headers.TaskDescriptionHeader,
            Constants_Headers.AssignToHeader,
            Constants_Headers.StartDateHeader,
            Constants_Headers.DueDateHeader,
            Constants_Headers.PercentCompleteHeader,
            Constants_Headers.PriorityHeader,
            Constants_Headers.CategoriesHeader,
            Constants_Headers.ChecklistHeader,
            Constants_Headers.AttachmentsHeader,
            Constants_Headers.ShowOnCardHeader
        };

        /// <summary>
        /// IsValid rejects the dialog unless each of these target columns has a source other than
        /// None; names are compared case-insensitively.
        /// </summary>
        readonly List<string> RequiredColumns = new List<string>
        {
            Constants_Headers.PlanHeader,
            Constants_Headers.BucketHeader,
            Constants_Headers.TaskHeader
        };

        /// <summary>
        /// Source field names from the last load, offered in the combos and used by DataUpdate for
        /// automatic matching.
        /// </summary>
        List<string> Headers = new List<string>();
        /// <summary>
        /// Loaded records keyed by source field name; entry i supplies row i of dgvDataTable.
        /// </summary>
        List<Dictionary<string, string>> UserObjects = new List<Dictionary<string, string>>();
        /// <summary>
        /// Passed on to the template window opened from cmiExcelTemplate_Click.
        /// </summary>
        readonly GingerEx.Settings.ScopeConfig Scope;

        /// <summary>
        /// When set, the first render loads this path directly and hides the source picker.
        /// </summary>
        string ExcelPath = string.Empty;

        // ****** ImportTasks Window Constructor ******** //
        public ImportTasks(GingerEx.Settings.ScopeConfig _scope, string excelPath = null
                            , List<Dictionary<string, string>> taskDetails = null)
        {
            // Must come before SetComboColumn, which uses dgvReports from the XAML.
            InitializeComponent();
            // The column set is built once here; later loads only clear and refill rows, so the
            // grid always shows the same target columns.
            SetComboColumn(SupportedColumns);
            Scope = _scope;

            // UpdateGrid reads the path from tbBrowse, so the given path is put there as well.
            tbBrowse.Text = ExcelPath = excelPath;
            // A null argument keeps the empty list, so OnContentRendered falls through to an empty
            // grid with the picker visible.
            UserObjects = taskDetails != null ? taskDetails : UserObjects;
        }

        // ******** Event on the form opening ******** //
        bool _shown;
        /// <summary>
        /// Loading waits until the window has first rendered, and _shown stops later renders from
        /// reloading. A path takes priority over passed records; with neither, nothing is loaded.
        /// Any load error is shown in a message box and the window stays open.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown) return;
            _shown = true;

            try
            {
                if (!string.IsNullOrEmpty(ExcelPath))
                {
                    // The source is fixed, so the browse panel is hidden.
                    pnlTop.Visibility = Visibility.Hidden;
                    Title = "Import Tasks - Using Task Excel";
                    UpdateGrid(General.TaskExcel.ImportGingerExcel);
                }
                else if (UserObjects != null && UserObjects.Count > 0)
                {
                    pnlTop.Visibility = Visibility.Hidden;

                    // No file is read on this path, so the settings button is hidden too.
                    btnAdvSettings.Visibility = Visibility.Hidden;

                    Title = "Import Planner Items";
                    UpdateGridUsingExistingData();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ******* Ok Button Click *** //
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            // Setting DialogResult to true closes the modal window; the caller then collects the
            // rows with GetSelectedObj.
            if (IsValid(out message))
            {
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show(message, "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        // ******* Checks required validations ******* //
        private bool IsValid(out string message)
        {
            message = string.Empty;
            bool result = true;

            List<string> missingColumns = new List<string>();

            // An empty grid fails at once, before any mapping is checked.
            if (dgvReports.Items.Count == 0)
            {
                message = "No items to Import/Export";
                return false;
            }

            List<string> allSelecedColumns = new List<string>();
            // Gathers the Tag (target column name) of every header whose combo is set to something
            // other than None.
            foreach (var item in dgvReports.Columns)
            {
                if (!((((item.Header as StackPanel).Children[1] as ComboBox)).SelectedValue.ToString().Equals("None", StringComparison.OrdinalIgnoreCase)))
                {
                    allSelecedColumns.Add((item.Header as StackPanel).Tag.ToString());
                }
            }

            // For example, if only the bucket column's combo is still None, missingColumns ends up
            // holding just that header and the message lists it.
            foreach (var rCol in RequiredColumns)
            {
                if (!allSelecedColumns.Contains(rCol, StringComparer.OrdinalIgnoreCase))
                {
                    missingColumns.Add(rCol);
                }
            }

            if (missingColumns.Count > 0)
            {
                message = string.Format("Please ensure following columns are mapped before continuing :\n\t{0}", string.Join("\n\t", missingColumns.ToArray()));
                result = false;
            }

            return result;
        }

        // ****** Close the window ****** //
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        // ****** Opens options for import ******* //
        private void btnBrowseDialog_Click(object sender, RoutedEventArgs e)
        {
            // Opens the import options menu; its click handlers are the load paths below.
            cmImportOptions.IsOpen = true;
        }

        // ****** Set Grid from Ginger Excel ****** //
        private void cmiExcel_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is set back at the end whether the load succeeds or the catch runs.
            Cursor = Cursors.Wait;
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "Excel Files | *.xlsx";
                openFileDialog.Multiselect = false;

                // A cancelled dialog returns false, so nothing is loaded and the current grid is
                // kept.
                if (openFileDialog.ShowDialog().Value)
                {
                    if (openFileDialog.FileNames != null && openFileDialog.FileNames.Count() > 0)
                    {
                        tbBrowse.Text = openFileDialog.FileNames[0];
                        // A plain spreadsheet goes through the ImportGingerExcel branch of
                        // UpdateGrid.
                        UpdateGrid(General.TaskExcel.ImportGingerExcel);
                    }
                }

            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Cursor = Cursors.Arrow;
        }

        // ******* To update Grid from Excel Template ******* //
        private void cmiExcelTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UtilityUI.ExcelTemplateMgmnt excelTemplateWindow = new UtilityUI.ExcelTemplateMgmnt(Scope, true);

                excelTemplateWindow.ShowDialog();
                // A null result (closed without a result) and a false result both leave the grid
                // unchanged.
                if (excelTemplateWindow.DialogResult != null)
                {
                    if ((bool)excelTemplateWindow.DialogResult && !string.IsNullOrEmpty(excelTemplateWindow.ExcelTemplatePath))
                    {
                        tbBrowse.Text = excelTemplateWindow.ExcelTemplatePath;
                        // A template chosen here is read by the same spreadsheet branch as a
                        // browsed file.
                        UpdateGrid(General.TaskExcel.ImportGingerExcel);
                    }
                }
            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        // ****** sets data grid from Trello Excel ******** //
        private void cmiTrelloExcel_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "Excel Files | *.xlsx";
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog().Value)
                {
                    if (openFileDialog.FileNames != null && openFileDialog.FileNames.Count() > 0)
                    {
                        tbBrowse.Text = openFileDialog.FileNames[0];
                        // This constant selects the board spreadsheet branch, which reads several
                        // sheets through GetDataFromTrelloExcel.
                        UpdateGrid(General.TrelloExcel.TrelloExcelImport);
                    }
                }

            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Cursor = Cursors.Arrow;
        }

        // ******* Sets Data Grid from Trello JSON ****** //
        private void cmiTrelloJson_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Filter = "Trello Json Files | *.json";
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog().Value)
                {
                    if (openFileDialog.FileNames != null && openFileDialog.FileNames.Count() > 0)
                    {
                        tbBrowse.Text = openFileDialog.FileNames[0];
                        // This constant selects the JSON branch, which reads through
                        // TrelloBoard.GetDataFromJson.
                        UpdateGrid(General.TrelloExcel.TrelloJsonImport);
                    }
                }
            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Cursor = Cursors.Arrow;

        }

        // ************ Updates data grid for TrelloExcel, TrelloJson and Excel ************ //
        private void UpdateGrid(string fileType)
        {
            // fileType chooses the reader. Old combo choices are reset first, then rows are
            // cleared, then the new records and headers are loaded, the combo list is rebuilt, and
            // rows are added and auto-mapped. Exceptions go up to the click handler's catch, while
            // the finally block still restores the cursor and the edit button state.
            Cursor = Cursors.Wait;
            try
            {
                //Clear drop-down list data
                if (comboBoxItemSource.Count > 0)
                {
                    foreach (DataGridTextColumn dg in dgvReports.Columns)
                    {
                        ((((dg.Header as StackPanel).Children[1])) as ComboBox).SelectedValue = "None";
                    }
                }

                // Rows are cleared only after the combos are reset, because each reset to None
                // writes blanks into the existing rows by UserObjects position.
                dgvDataTable.Rows.Clear();

                if (fileType == General.TrelloExcel.TrelloJsonImport)
                {
                    UserObjects = TrelloBoard.GetDataFromJson(tbBrowse.Text);
                    // The sources offered are the reader's keys (taskName, bucketName ...). Trello
                    // JSON supplies no Dependency, ParentId, AlmId or AOAppArea.
                    Headers = UserObjects.SelectMany(x => x.Keys).Distinct().ToList();
                    Headers.Remove(General.TaskItem.Dependency);
                    Headers.Remove(General.TaskItem.ParentId);
                    Headers.Remove(General.TaskItem.AlmId);
                    Headers.Remove(General.TaskItem.AOAppArea);
                }
                else if (fileType == General.TrelloExcel.TrelloExcelImport)
                {
                    UserObjects = GetDataFromTrelloExcel(tbBrowse.Text);
                    Headers = UserObjects.SelectMany(x => x.Keys).Distinct().ToList();
                    // Unlike the JSON branch, the board spreadsheet branch also drops the "Module"
                    // key from the offered sources.
                    Headers.Remove(General.TaskItem.Dependency);
                    Headers.Remove("Module");
                    Headers.Remove(General.TaskItem.ParentId);
                    Headers.Remove(General.TaskItem.AlmId);
                    Headers.Remove(General.TaskItem.AOAppArea);
                }
                else
                {
                    Headers = new List<string>();
                    // The setting is loaded fresh on every load, so a change saved in the advanced
                    // settings window affects the next spreadsheet read. Headers is then replaced
                    // through the reader's out parameter.
                    if (PM_AdvancedSettings.Load().UseNativeExcelLibrary)
                    {
                        UserObjects = ExcelInterop.GetDataFromExcel(tbBrowse.Text, General.TaskExcel.DefaultSheetName, true, out Headers);
                    }
                    else
                    {
                        UserObjects = EPPlus.GetDataFromExcel(tbBrowse.Text, General.TaskExcel.DefaultSheetName, true, out Headers);
                    }
                }

                //resolving combobox list
                ResolveComboColumn();

                // Adds the rows, and its selections fire ComboBox_SelectionChanged, which fills
                // the cells.
                DataUpdate();
                dgvReports.ItemsSource = dgvDataTable.DefaultView;
            }
            finally
            {
                Cursor = Cursors.Arrow;

                tbOk.Text = "Select task details to be imported";

                // Enable edit mode only if there's items in grid
                if ((dgvReports.Items != null) && dgvReports.Items.Count > 0)
                {
                    btnEditMode.Visibility = Visibility.Visible;
                }
                else
                {
                    btnEditMode.Visibility = Visibility.Hidden;
                }
            }
        }

        // ************ Updates data grid for already populated Plan Items ************ //
        private void UpdateGridUsingExistingData()
        {
            // Does the same reset, reload and auto-map as UpdateGrid, but takes the records
            // already in UserObjects and removes no keys.
            Cursor = Cursors.Wait;
            try
            {
                //Clear drop-down list data
                if (comboBoxItemSource.Count > 0)
                {
                    foreach (DataGridTextColumn dg in dgvReports.Columns)
                    {
                        ((((dg.Header as StackPanel).Children[1])) as ComboBox).SelectedValue = "None";
                    }
                }

                dgvDataTable.Rows.Clear();
                // Union of keys over all records, in first-seen order; a record without a key gets
                // an empty cell when that key is chosen.
                Headers = UserObjects.SelectMany(x => x.Keys).ToList().Distinct().ToList();

                //resolving combobox list
                ResolveComboColumn();

                DataUpdate();
                dgvReports.ItemsSource = dgvDataTable.DefaultView;
            }
            finally
            {
                Cursor = Cursors.Arrow;

                tbOk.Text = "Select task details to be imported";

                // Enable edit mode only if there's items in grid
                if ((dgvReports.Items != null) && dgvReports.Items.Count > 0)
                {
                    btnEditMode.Visibility = Visibility.Visible;
                }
                else
                {
                    btnEditMode.Visibility = Visibility.Hidden;
                }
            }
        }

        // ******** Returns selected objects from data grid to main window *********** //
        public List<Dictionary<string, string>> GetSelectedObj()
        {
            // Returns one case-insensitive dictionary per table row, keyed by target column name.
            // The grid columns and table columns both come from SupportedColumns, so
            // selectedColumns lists the same names in the same order, and the k-th name takes the
            // row's k-th cell. Unmapped columns still appear as keys, with empty values. Any
            // exception is logged and the rows built so far are returned.
            List<Dictionary<string, string>> objInfo = new List<Dictionary<string, string>>();

            try
            {
                List<string> selectedColumns = new List<string>();
                // Header Tags give the target names of the grid columns.
                List<string> gridCols = dgvReports.Columns.Cast<DataGridColumn>().Select(x => (x.Header as StackPanel).Tag.ToString()).ToList();

                // Get columns ordered by supportedColumns order
                foreach (var item in SupportedColumns)
                {
                    if (gridCols.Any(x => x.Equals(item, StringComparison.OrdinalIgnoreCase)))
                    {
                        selectedColumns.Add(item);
                    }
                }

                // Get all records from DT
                if (selectedColumns.Count > 0)
                {
                    // Grid edits are included, because the grid is bound to this table's
                    // DefaultView. Every row is returned, whatever is selected in the grid.
                    foreach (DataRow row in dgvDataTable.Rows)
                    {
                        if (row != null)
                        {
                            Dictionary<string, string> planItem = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                            int counter = 0;
                            foreach (var item in selectedColumns)
                            {
                                // A cell never written is DBNull, and ToString turns it into an
                                // empty string.
                                planItem[item] = row.ItemArray[counter].ToString();

                                ++counter;
                            }

                            objInfo.Add(planItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
            }

            return objInfo;
        }

        // **** Sets combo column on the Data Grid ******** //
        public void SetComboColumn(List<string> columns)
        {
            // Each header is a StackPanel whose Tag is the target name, with Children[0] a
            // TextBlock and Children[1] the ComboBox. Every other method reaches the combo through
            // index 1 and the name through Tag. It adds table columns with the same names and
            // expects to run once, because the table keeps its columns.
            dgvReports.Columns.Clear();
            foreach (var item in columns)
            {
                DataGridTextColumn col = new DataGridTextColumn();
                col.IsReadOnly = false;

                StackPanel header = new StackPanel();
                header.Tag = item;
                header.HorizontalAlignment = HorizontalAlignment.Stretch;
                header.Orientation = Orientation.Vertical;

                TextBlock tb = new TextBlock();
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.Foreground = Brushes.Gray;
                tb.Text = item;

                ComboBox combo = new ComboBox();
                // The combo's Tag is its column position. ComboBox_SelectionChanged uses it as the
                // table column index, which holds because the names in SupportedColumns are
                // distinct and the table columns are added in the same order.
                combo.Tag = columns.IndexOf(item);
                combo.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                combo.BorderThickness = new Thickness(1);
                combo.SelectionChanged += ComboBox_SelectionChanged;
                combo.DisplayMemberPath = "Key";
                // SelectedValue is matched against each item's Value, so the other methods select
                // by plain source name.
                combo.SelectedValuePath = "Value";
                combo.SelectedItem = columns.IndexOf(item);
                combo.ItemsSource = comboBoxItemSource;
                combo.Margin = new Thickness(0, 5, 0, 0);
                combo.Height = 12;
                combo.FontSize = 11;
                combo.Background = new SolidColorBrush(Color.FromArgb(100, 239, 243, 255));
                combo.FontWeight = FontWeights.ExtraLight;

                header.Children.Add(tb);
                header.Children.Add(combo);

                col.Header = header;
                // The binding path is the table column name added below, so each grid column shows
                // its own table column.
                col.Binding = new Binding(item);
                // This width is replaced by SetGridColumnWidth once all columns exist.
                col.Width = dgvReports.ActualWidth;
                dgvReports.Columns.Add(col);

                dgvDataTable.Columns.Add(item, typeof(string));
            }

            SetGridColumnWidth();
        }

        // Set uniform Grid column width
        private void SetGridColumnWidth()
        {
            int totalColumns = dgvReports.Columns.Count;
            // Integer division runs before the conversion to double: 15 columns give 1050 / 15 =
            // 70. Zero columns would divide by zero, so this must only run after columns are
            // added.
            double colWidth = 1050 / totalColumns;

            foreach (var column in dgvReports.Columns)
            {
                column.Width = colWidth;
            }
        }

        // ****** Keeps Combo list up-to-date ******** //
        private void ResolveComboColumn()
        {
            // Keeps entry 0 and removes the rest from the end backwards, so removals don't shift
            // the indexes still to be removed. On the first call the list is empty and only "None"
            // is added. For example, headers [A, B] give None, A, B; a later load with [C] gives
            // None, C.
            int n = comboBoxItemSource.Count;
            if (n > 0)
            {
                for (int i = n - 1; i > 0; i--)
                {
                    comboBoxItemSource.RemoveAt(i);
                }
            }
            else
            {
                comboBoxItemSource.Add(new ComboBoxItemData { Key = "None", Value = "None" });
            }

            // Headers come after "None" in source order.
            foreach (var item in Headers)
            {
                comboBoxItemSource.Add(new ComboBoxItemData { Key = item, Value = item });
            }
        }

        // ******* Updates Data Grid items from Import info ******* //
        private void DataUpdate()
        {
            // One row per record. Only the first cell is set to an empty string; the others start
            // as DBNull until a selection writes them.
            for (int j = 0; j < UserObjects.Count; j++)
            {
                dgvDataTable.Rows.Add(new object[] { "" });
            }

            foreach (DataGridTextColumn dg in dgvReports.Columns)
            {
                var selectedColumn = (dg.Header as StackPanel).Tag.ToString();

                // Automatic mapping: a source header equal to the target name, ignoring case, is
                // preselected, and the selection event copies its values in. The source spelling
                // from Headers is used, so it matches the item Value exactly.
                int index = Headers.FindIndex(x => x.Equals(selectedColumn, StringComparison.OrdinalIgnoreCase));

                var combo = (((dg.Header as StackPanel).Children[1])) as ComboBox;
                if (index != -1)
                {
                    combo.SelectedValue = Headers[index];
                }
                else
                {
                    // Columns with no matching header are set to None, which blanks their cells if
                    // the selection changes.
                    combo.SelectedValue = "None";
                }
            }
        }

        // ******** Perform action on combo box selection changed ******* //
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Test whether any value has been selected from the drop-down list
            if ((sender as ComboBox).SelectedItem != null)
            {
                // Key is the source field name; the Tag gives the table column index set in
                // SetComboColumn.
                string _selected = ((sender as ComboBox).SelectedItem as ComboBoxItemData).Key.ToString();
                int _index = Int32.Parse((sender as ComboBox).Tag.ToString());

                int counter = 0;
                // Assumes the table has exactly one row per UserObjects entry, in the same order.
                // An entry without the selected key gets an empty cell.
                foreach (var userObj in UserObjects)
                {
                    if (_selected != "None")
                    {
                        // For example, if the combo with Tag 3 picks a source field, row i column
                        // 3 gets UserObjects[i]'s value for that field, or an empty string if the
                        // record lacks it.
                        dgvDataTable.Rows[counter][_index] = userObj.ContainsKey(_selected) ? userObj[_selected] : string.Empty;
                    }
                    else
                    {
                        // Choosing None blanks the whole column.
                        dgvDataTable.Rows[counter][_index] = string.Empty;
                    }

                    ++counter;
                }

                // The grid is rebound so it shows the rewritten cells.
                dgvReports.ItemsSource = dgvDataTable.DefaultView;
            }
        }

        // ******** Returns items from Trello Excel ********** //
        public List<Dictionary<string, string>> GetDataFromTrelloExcel(string filePath)
        {
            // One variable takes the header output of all three sheet reads. The headers
            // themselves are not used here.
            List<string> columns;

            // cardDetails
            List<Dictionary<string, string>> cardDetails = ExcelHelper.GetDataFromExcel(filePath, General.TrelloExcel.CardDetailsSheet, false, out columns);

            // cardActivities
            List<Dictionary<string, string>> cardActivities = ExcelHelper.GetDataFromExcel(filePath, General.TrelloExcel.CardActivitiesSheet, false, out columns);

            // cardComments
            List<Dictionary<string, string>> cardComments = ExcelHelper.GetDataFromExcel(filePath, General.TaskItem.DevDescription, false, out columns);

            // The three sheet reads above (card details, card activities, and a sheet named by the
            // DevDescription constant) are handed to TrelloExcel.ResolveTrelloCards, whose result
            // becomes UserObjects.
            return TrelloExcel.ResolveTrelloCards(cardDetails, cardActivities, cardComments);
        }

        // ******* Exports Sample Template to selected path ******* //
        private void btnDownloadSample_Click(object sender, RoutedEventArgs e)
        {
            //Sample ImportTask Excel Template Location
            string _ExcelPathTemplate = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Planner\Reports\Templates\ImportTaskMapping_Sample.xlsx");

            // The template path is resolved from the directory of the executing assembly. The
            // dialog has already asked about overwriting, so the copy overwrites; copy errors are
            // not caught here.
            Microsoft.Win32.SaveFileDialog excelDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel Files | *.xlsx",
                Title = "Select path to Export Sample Template",
                FileName = Path.GetFileName(_ExcelPathTemplate),
                OverwritePrompt = true
            };

            if (excelDialog.ShowDialog().Value)
            {
                File.Copy(_ExcelPathTemplate, excelDialog.FileName, true);

                MessageBox.Show("Sample Ginger Task Excel Template has been successfully exported to selected path.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        // ********** Exports Sample Excel Template File ********* //
        private void lnkExcel_Click(object sender, RoutedEventArgs e)
        {
            //Sample ImportTask Excel Template Location
            string _ExcelTemplateFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Planner\Reports\Templates\ImportTaskMapping_Sample.xlsx");

            // Exports the same sample template as btnDownloadSample_Click, from a second control.
            Microsoft.Win32.SaveFileDialog excelDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel Files | *.xlsx",
                Title = "Select path to Export Sample Template",
                FileName = Path.GetFileName(_ExcelTemplateFilePath),
                OverwritePrompt = true
            };

            if (excelDialog.ShowDialog().Value)
            {
                File.Copy(_ExcelTemplateFilePath, excelDialog.FileName, true);

                MessageBox.Show("Sample Ginger Task Excel Template has been successfully exported to selected path.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        // ****** Exports Trello Excel Template File ******* //
        private void lnkTrelloExcel_Click(object sender, RoutedEventArgs e)
        {
            //Trello Excel Template Location
            string _TrelloExcelTemplate = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Planner\Reports\Templates\Trello_Sample.xlsx");

            // Exports the board spreadsheet sample, the layout expected by the board spreadsheet
            // import.
            Microsoft.Win32.SaveFileDialog excelDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel Files | *.xlsx",
                Title = "Select path to Export Trello Template",
                FileName = Path.GetFileName(_TrelloExcelTemplate),
                OverwritePrompt = true
            };

            if (excelDialog.ShowDialog().Value)
            {
                File.Copy(_TrelloExcelTemplate, excelDialog.FileName, true);

                MessageBox.Show("Sample Ginger Task Excel Template has been successfully exported to selected path.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        // ******* Exports Trello JSON Template File ******* //
        private void lnkTrelloJson_Click(object sender, RoutedEventArgs e)
        {
            //Trello JSON File Location
            string _TrelloJSON = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Planner\Reports\Templates\TrelloJson_Sample.json");

            // Exports the board JSON sample, the format expected by the JSON import.
            Microsoft.Win32.SaveFileDialog jsonDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Trello Json Files | *.json",
                Title = "Select path to Export Trello Json Template",
                FileName = Path.GetFileName(_TrelloJSON),
                OverwritePrompt = true
            };

            if (jsonDialog.ShowDialog().Value)
            {
                File.Copy(_TrelloJSON, jsonDialog.FileName, true);

                MessageBox.Show("Sample Ginger Task Excel Template has been successfully exported to selected path.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Only opens the settings window; the next UpdateGrid reads the saved settings again
        /// through PM_AdvancedSettings.Load.
        /// </summary>
        private void btnAdvSettings_Click(object sender, RoutedEventArgs e)
        {
            PM_AdvancedSettings_UI windowAdvSettings = new PM_AdvancedSettings_UI(true);
            windowAdvSettings.ShowDialog();
        }

        private void btnEditMode_Click(object sender, RoutedEventArgs e)
        {
            // Selects every row as a visual cue only, because GetSelectedObj returns all table
            // rows whether or not they are selected.
            dgvReports.SelectAll();
            btnEditMode.Visibility = Visibility.Hidden;
            tbOk.Text = "Click OK to continue...";
        }

        private void dgvReports_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Starting any cell edit gives the same prompt as the edit button; the edit is written
            // to dgvDataTable through the bound view.
            btnEditMode.Visibility = Visibility.Hidden;
            tbOk.Text = "Click OK to continue...";
        }


    }


}
