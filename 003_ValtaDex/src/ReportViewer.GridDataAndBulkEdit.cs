/*
 * Turns the rows of a report grid into exportable data and runs the grid's bulk-edit mode.
 * GetGridViewSelectedItems supplies the rows: the selection, or every item when nothing is
 * selected. GetStringCollectionData, GetReportDataAsDataTable and GetSelectedTaskIds all read from
 * those rows. The export methods skip columns at display index 0, checkbox columns and hidden
 * columns, and read each cell from the underlying row at DisplayIndex - 1. Bulk edit keeps its
 * state in btnBulkEdit.Tag, which ShowHideBulkEditUI switches between "BULK_EDIT" and
 * "EDIT_SUCCESS". The Begin* methods queue the report-generation handlers on the dispatcher.
 */
using GingerEx;
using GingerEx.ExchAudit;
using GingerEx.ReportExport;
using GingerEx.Utilities;
using ValtaDex.Planner;
using ValtaDex.UtilityUI;
using ElreVan.Utilities;
using PlannerLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds the header-keyed string dictionaries and hands them to
        /// DataUtil.GetDataAsDataTable, passing resolveColumn and the newline replacement through
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        DataTable GetReportData(RadGridView dataGrid, bool resolveColumn = true, string newLineChar = null)
        {
            Tracer.LogEntrace();
            DataTable table = GingerEx.Utilities.DataUtil.GetDataAsDataTable(GetStringCollectionData(dataGrid, resolveColumn, newLineChar));
            Tracer.LogExit(table.Rows.Count);
            return table;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        List<Dictionary<string, string>> GetStringCollectionData(RadGridView dataGrid, bool resolveColumn = true, string newLineReplaceChar = null)
        {

            Tracer.LogEntrace();
            List<Dictionary<string, string>> ldic = new List<Dictionary<string, string>>();

            Telerik.Windows.Controls.GridViewColumnCollection gridColumns = dataGrid.Columns;
            // Each row becomes one dictionary, so the result has one entry per selected row, or
            // per grid item when nothing is selected.
            foreach (DataRowView dataRowView in GetGridViewSelectedItems(dataGrid))
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (Telerik.Windows.Controls.GridViewColumn col in gridColumns)
                {
                    // Cell values are found by position. A column shown at display index 3 reads
                    // ItemArray[2], so the visible order must match the row's column order shifted
                    // by one.
                    if (col.DisplayIndex == 0 || col.GetType().Equals(typeof(DataGridCheckBoxColumn)) || col.IsVisible == false)
                        continue;
                    string colValue = null;
                    // Any exception in this block leaves colValue as it was at that point. A
                    // failed cast, a bad index, or a null value reaching Contains all end up as a
                    // null or unreplaced value rather than an error.
                    try
                    {
                        // For date-only columns, the raw value is cast to DateTime and shown as a
                        // short date, dropping the time part.
                        if (DateOnlyColumns.Contains(col.UniqueName.ToLower(), StringComparer.OrdinalIgnoreCase))
                        {
                            object dateObject = dataRowView.Row.ItemArray[col.DisplayIndex - 1];
                            colValue = dateObject != null ? ((DateTime)dateObject).ToShortDateString() : null;
                        }
                        else
                        {
                            colValue = dataRowView.Row.ItemArray[col.DisplayIndex - 1].ToString();
                        }
                        // When the replacement is the double-quote constant, the value is wrapped
                        // in quotes and its line breaks are kept. Any other replacement swaps
                        // every Environment.NewLine, so "a" + NewLine + "b" with ";" becomes
                        // "a;b".
                        if (!string.IsNullOrEmpty(newLineReplaceChar) && colValue.Contains(Environment.NewLine))
                        {
                            if (newLineReplaceChar == Constants.DOUBLE_QUOTE)
                            {
                                colValue = Constants.DOUBLE_QUOTE + colValue + Constants.DOUBLE_QUOTE;
                            }
                            else
                            {
                                colValue = colValue.Replace(Environment.NewLine, newLineReplaceChar);
                            }
                        }
                    }
                    catch { }

                    // The visible header text is the key. With resolveColumn, the mandatory and
                    // recommended affixes are removed. If two headers resolve to the same key, the
                    // later column's value overwrites the earlier one.
                    string key = col.Header.ToString();
                    if (resolveColumn)
                    {
                        key = key.Replace(redColumnsAffix.MANDATORY_AFFIX, "");
                        key = key.Replace(redColumnsAffix.RECOMMENDED_AFFIX, "");
                    }
                    dic[key] = colValue;
                }
                ldic.Add(dic);
            }
            Tracer.LogExit(ldic.Count.ToString());
            return ldic;
        }


        /// <summary>
        /// Builds a typed DataTable holding only the visible data columns of the chosen rows. Each
        /// column keeps the DataType of the same-named column in reportData.Data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        DataTable GetReportDataAsDataTable(RadGridView dataGrid)
        {

            Tracer.LogEntrace();
            DataTable table = new DataTable();

            Telerik.Windows.Controls.GridViewColumnCollection gridColumns = dataGrid.Columns;
            //Iterate on columns and select / add columns accordingly.
            foreach (Telerik.Windows.Controls.GridViewColumn col in gridColumns)
            {
                if (col.DisplayIndex == 0 || col.GetType().Equals(typeof(DataGridCheckBoxColumn)) || col.IsVisible == false)
                    continue;

                // Each shown column's UniqueName must name a column in reportData.Data, because
                // the name indexer returns null when no column has it.
                DataColumn dtcol = reportData.Data.Columns[col.UniqueName];
                DataColumn dataCol = new DataColumn(col.UniqueName, dtcol.DataType);
                table.Columns.Add(dataCol);
            }


            //Iterate on rows and select appropriate cells
            foreach (DataRowView dataRowView in GetGridViewSelectedItems(dataGrid))
            {
                // The row loop applies the same column filter as the header loop, so each value
                // lines up with the DataColumn added for it.
                List<object> colData = new List<object>();
                foreach (Telerik.Windows.Controls.GridViewColumn col in gridColumns)
                {
                    if (col.DisplayIndex == 0 || col.GetType().Equals(typeof(DataGridCheckBoxColumn)) || col.IsVisible == false)
                        continue;
                    object colObject = null;
                    try
                    {
                        colObject = dataRowView.Row.ItemArray[col.DisplayIndex - 1];
                    }
                    catch
                    {
                    }
                    // A cell that cannot be read is still added as null, which keeps the row array
                    // the same length as the table's columns.
                    colData.Add(colObject);
                }
                table.Rows.Add(colData.ToArray());
            }

            Tracer.LogExit(table.Rows.Count.ToString());
            return table;
        }

        /// <summary>
        /// The selection takes priority, and all grid items are used only when nothing is selected.
        /// Every item is cast to DataRowView, so the grid must be bound to DataView rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<DataRowView> GetGridViewSelectedItems(RadGridView dataGrid)
        {
            List<DataRowView> items = new List<DataRowView>();
            if (dataGrid.SelectedItems.Count > 0)
                ((ObservableCollection<object>)dataGrid.SelectedItems).ForEach(x => items.Add((DataRowView)x));
            else
                foreach (DataRowView item in  ((Telerik.Windows.Controls.DataControl)dataGrid).Items)
                    items.Add(item);

            return items;
        }

        /// <summary>
        /// Collects the Constants.LICENSEID value of each chosen row as a string. Rows whose table
        /// has no such column are skipped, so the list can be shorter than the row count, or empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        List<string> GetSelectedTaskIds(RadGridView dataGrid)
        {
            Tracer.LogEntrace();
            string NEW_ITEM_PLACEHOLDER_COLUMN_LABEL = Constants.LICENSEID;
            List<string> ids = new List<string>();
            foreach (DataRowView dataRowView in GetGridViewSelectedItems(dataGrid))
            {
                DataRow dr = dataRowView.Row;
                if (dr.Table.Columns.Contains(NEW_ITEM_PLACEHOLDER_COLUMN_LABEL))
                    ids.Add(dr[NEW_ITEM_PLACEHOLDER_COLUMN_LABEL].ToString());
            }
            Tracer.LogExit(ids.Count);
            return ids;
        }

        /// <summary>
        /// Builds an image-plus-text button. The text is also stored in Tag, and every button made
        /// here is wired to btnCustomAction_Click.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        System.Windows.Controls.Button GetCustomActionButton(string text, string tooltip, System.Drawing.Bitmap image, int width = 15)
        {
            System.Windows.Controls.Button btn = new System.Windows.Controls.Button() { Height = 23, ToolTip = tooltip, Margin = new System.Windows.Thickness(5, 0, 0, 0) };
            btn.Click += new RoutedEventHandler(btnCustomAction_Click);
            btn.Tag = text;
            StackPanel sp = new StackPanel();
            sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
            sp.FlowDirection = FlowDirection.LeftToRight;
            System.Windows.Controls.Image img = new System.Windows.Controls.Image()
            {
                Height = 13,
                Width = width,
            };
            System.Windows.Media.Imaging.BitmapImage bi = ImageConverter.convertBitToBitmap(image);
            img.Source = bi;
            TextBlock tb = new TextBlock() { Text = text, Margin = new System.Windows.Thickness(5, 0, 0, 0) };

            sp.Children.Add(img);
            sp.Children.Add(tb);

            btn.Content = sp;
            return btn;

        }

        /// <summary>
        /// Loads the report named by the combo box's selected value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cmbReport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GingerExReport.GetReport(cmbReport.SelectedValue.ToString());
        }

        /// <summary>
        /// The Tag value decides the action: "BULK_EDIT" opens edit mode, and any other value
        /// closes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnBulkEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (btnBulkEdit.Tag.ToString() == "BULK_EDIT")
            {
                // Edit mode opens only when report data is loaded. The edit task is then
                // initialised from the current grid contents.
                if (reportData != null && reportData.Data != null && dgvReports.Items != null)
                {
                    ShowHideBulkEditUI(true);
                    bulkEditTask.InitializeTaskDetails(dgvReports);
                }
                else
                    System.Windows.MessageBox.Show("There is no data load on screen.", "Bulk edit", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                ShowHideBulkEditUI(false);
            }
        }
        /// <summary>
        /// Applies the edits only after the user confirms them. The dialog lists the changed tasks
        /// with the Sprint, Description, Chain and Estimate fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnEditOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<Dictionary<string, string>> lstTasks = bulkEditTask.FindChangedTasks();

            if (lstTasks.Count > 0)
            {
                ActionConfirmGrid confirmForm = new ActionConfirmGrid(lstTasks, "Are you sure to update following data of tasks.",
                    new System.Collections.Generic.List<string> { "Sprint", "Description", "Chain", "Estimate" });
                Nullable<bool> result = confirmForm.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // Updates the tasks using the "HiddenSetting" action settings, then
                    // regenerates the report with KeepView set so the current view is kept.
                    ActionSettings settings = ActionSettings.GetActionSetting("HiddenSetting");
                    PlannerAction.UpdateTask(Scope, settings, lstTasks, null);
                    ReportStartOptions options = new ReportStartOptions();
                    options.KeepView = true;
                    StartReportGeneration(options);
                }
                // Edit mode closes after the dialog whether or not the change was confirmed. When
                // nothing changed, only the message appears and edit mode stays open.
                ShowHideBulkEditUI(false);
            }
            else
            {
                System.Windows.MessageBox.Show("There is no data to modify.", "Bulk edit", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnEditCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowHideBulkEditUI(false);
        }

        /// <summary>
        /// Passing true hides the normal panels and shows the edit dock. It also sets the Tag to
        /// "EDIT_SUCCESS", so the next click on btnBulkEdit leaves edit mode; passing false undoes
        /// every one of these changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowHideBulkEditUI(bool show)
        {
            if (show)
            {
                pnlDock.Visibility = System.Windows.Visibility.Hidden;
                spReportInfo.Visibility = System.Windows.Visibility.Hidden;
                pnl_GridOptions.Visibility = System.Windows.Visibility.Hidden;
                pnlDockEdit.Visibility = System.Windows.Visibility.Visible;
                tbBulkEdit.Text = "Edit Success";
                btnBulkEdit.ToolTip = "Start Edit";
                btnBulkEdit.Tag = "EDIT_SUCCESS";
            }
            else
            {
                pnlDock.Visibility = System.Windows.Visibility.Visible;
                spReportInfo.Visibility = System.Windows.Visibility.Visible;
                pnl_GridOptions.Visibility = System.Windows.Visibility.Visible;
                pnlDockEdit.Visibility = System.Windows.Visibility.Hidden;
                tbBulkEdit.Text = "Bulk Edit";
                btnBulkEdit.ToolTip = "Start Bulk Edit";
                btnBulkEdit.Tag = "BULK_EDIT";
            }
        }

        /// <summary>
        /// BeginInvoke queues OnReportGenerationStart on the dispatcher's thread and returns at
        /// once, without waiting for the handler to run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginReportGenerationStart()
        {
            dispatcher.BeginInvoke(new System.Action(OnReportGenerationStart));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginReportGenerationUpdate()
        {
            dispatcher.BeginInvoke(new System.Action(OnReportGeneration));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginReportGenerationStop()
        {
            dispatcher.BeginInvoke(new System.Action(OnReportGenerationStop));
        }
        
        /// <summary>
        /// Abort queues the same OnReportGenerationStop handler as a normal stop, so both end the
        /// run in the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginReportGenerationAbort()
        {
            dispatcher.BeginInvoke(new System.Action(OnReportGenerationStop));
        }
    }
}
