/*
 * Handles saved views, free-text search, the selection counter and row-to-dictionary extraction
 * for the ReportViewer grid. Applying or clearing a view rebinds dgvReports to
 * reportData.Data.DefaultView and stores that same DataView in dgvReportData. SearchData and the
 * search button then filter rows by setting RowFilter on that shared view. RV_Model.SearchTag
 * switches between "Search" and "Delete", so one button either runs a search or removes it. After
 * any change to filtering or selection, SetNoOfRowsCount refreshes the record label. The static
 * GetWpfSelectedObjects and GetSelectedObject turn grid rows into string dictionaries keyed by the
 * object ID column and by columns with the generic-property prefix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using ElreVan.Utilities;
using GingerEx;
using ValtaDex.Filters;
using GingerEx.Reports;
using GingerExLib.Functions;
using GingerExLib;
using GingerEx.ExchAudit;
using static GingerEx.ExchAudit.ActionSettings;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : UserControl
    {
        /// <summary>
        /// Saves the selected view as the default for the current report, then reloads the views
        /// list with UpdateViewSource.
        /// </summary>
        private void btSetDefaultView_Click(object sender, RoutedEventArgs e)
        {
            if (lvViews.SelectedItem != null)
            {
                ReportViewInfo rvi = lvViews.SelectedItem as ReportViewInfo;
                // If the selected item is not a ReportViewInfo, the cast gives null and nothing
                // happens; the message below is shown only when nothing is selected.
                if (rvi != null)
                {
                    ReportViewInfo.SetAsDefaultView(CurrentReport.ReportID, rvi.Name);
                    UpdateViewSource();
                }
            }
            else
            {
                MessageBox.Show("No view item was selected to set it as Default view.", "GINGER - Report Viewer", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Resets the grid to the full table. Column order and visibility are reset first, then
        /// filters, search, sort and grouping are cleared, and the selection is dropped last.
        /// </summary>
        private void btnClearView_Click(object sender, RoutedEventArgs e)
        {
            ReorderVisibleColumns(null);
            ClearView();
            // ItemsSource is set to null before it is given the DefaultView again, so the grid
            // sees a changed value even when the DataView instance is the same one.
            dgvReports.ItemsSource = null;
            dgvReports.ItemsSource = reportData.Data.DefaultView;
            // dgvReportData must be the same DataView the grid shows, because SearchData and
            // btnSearch_Click filter rows through its RowFilter.
            dgvReportData = reportData.Data.DefaultView;
            SetVisibleColumns(null);
            dgvReports.UnselectAll();
        }

        /// <summary>
        /// Clear all view settings like filter sort and grouping
        /// </summary>
        private void ClearView()
        {
            // Column filters are cleared only when some exist. Notifications are suspended so the
            // grid does not refilter once for each column.
            if (dgvReports.FilterDescriptors.Count > 0)
            {
                dgvReports.FilterDescriptors.SuspendNotifications();
                foreach (Telerik.Windows.Controls.GridViewColumn gridViewcolumn in dgvReports.Columns)
                {
                    gridViewcolumn.ClearFilters();
                    gridViewcolumn.DataControl.FilterDescriptors.Clear();
                    // A checkbox filter control is replaced with a new instance, so the old one's
                    // selections are not carried into the next filter.
                    if (gridViewcolumn.FilteringControl is CheckBoxFilterControl)
                        gridViewcolumn.FilteringControl = new CheckBoxFilterControl();
                }
                dgvReports.FilterDescriptors.ResumeNotifications();
            }
            // With SearchText empty, SearchData sets RowFilter to an empty string, puts the button
            // back in "Search" mode, rebinds the view and updates the row count.
            RV_Model.SearchText = string.Empty;
            SearchData();
            if (this.dgvReports.SortDescriptors.Count > 0)
            {
                this.dgvReports.SortDescriptors.Clear();
            }
            if (this.dgvReports.GroupDescriptors.Count > 0)
            {
                this.dgvReports.GroupDescriptors.Clear();
            }
            lbView.Text = "No View Selected";
        }

        /// <summary>
        /// Apply selected view settings like filter sort and grouping
        /// </summary>
        /// <param name="view"></param>
        private void ApplyView(ReportViewInfo view, out string message)
        {
            // The view's column list is used twice: once to set the column order before the reset
            // and once to set which columns are visible after rebinding.
            ReorderVisibleColumns(view.ColumnDetails.Select(x=>x.ColumnName).ToList());
            ClearView();
            dgvReports.ItemsSource = null;
            dgvReports.ItemsSource = reportData.Data.DefaultView;
            dgvReportData = reportData.Data.DefaultView;
            //columns visibilty
            SetVisibleColumns(view.ColumnDetails.Select(x => x.ColumnName).ToList());
            dgvReports.UnselectAll();

            // message is assigned here, but LoadColumnFilters overwrites it through its out
            // parameter.
            message = String.Empty;

            //Apply filters
            RadGridUtil.LoadColumnFilters(dgvReports, view.Filters, out message);

            //Apply search
            if (string.IsNullOrEmpty(view.SearchText) == false)
            {
                // The text search is applied after the column filters. RowFilter acts on the
                // DataView and the filter descriptors act in the grid, so a row must pass both to
                // be shown.
                RV_Model.SearchText = view.SearchText;
                SearchData();
            }

            //sorting
            if (view.SortSetting != null && dgvReports.Columns[view.SortSetting.ColumnUniqueName] != null)
            {
                // Only one sort column is restored. If the view names a column the grid no longer
                // has, no sort is applied.
                this.dgvReports.SortDescriptors.Clear();
                SortDescriptor sd = new SortDescriptor();
                sd.Member = view.SortSetting.ColumnUniqueName;
                sd.SortDirection = view.SortSetting.SortDirection;
                this.dgvReports.SortDescriptors.Add(sd);
            }
            //grouping
            if (view.Groups != null && view.Groups.Count > 0)
            {
                // Group settings whose column is missing are skipped; the other groups are still
                // added in the saved order.
                this.dgvReports.GroupDescriptors.Clear();
                foreach (GroupSetting gs in view.Groups)
                {
                    if (dgvReports.Columns[gs.ColumnUniqueName] != null)
                    {
                        GroupDescriptor gd = new GroupDescriptor();
                        gd.Member = gs.ColumnUniqueName;
                        gd.SortDirection = gs.SortDirection;
                        this.dgvReports.GroupDescriptors.Add(gd);
                    }
                }

                // expandedGroups holds groups that were expanded earlier. Each one is expanded
                // again, and then any ancestor that is not itself in the list is collapsed.
                if (expandedGroups != null && expandedGroups.Count > 0)
                {
                    //Expanding nested Groups
                    List<object> sortedOfGKey = expandedGroups.Select(x => x.GroupKey).ToList();
                    foreach (Telerik.Windows.Data.IGroup expandGroup in expandedGroups)
                    {
                        try
                        {
                            dgvReports.ExpandGroup(expandGroup);
                        }
                        catch { }  //This method called more than once so it is possible that group is already expanded
                    }

                    //expanding Parent group if an child of that group is expanded
                    foreach (Telerik.Windows.Data.IGroup childNode in expandedGroups)
                    {
                        try
                        {
                            ResolveParentGroup(childNode, expandedGroups);
                        }
                        catch { }  //This method called more than once so it is possible that group is already expanded
                    }

                    // The keys were copied before the loops ran, and every stored group with one
                    // of those keys is removed here. This means the list is used up, and a later
                    // ApplyView will not expand the same groups again.
                    foreach (object g2 in sortedOfGKey)
                    {
                        expandedGroups.RemoveAll(x => x.GroupKey.Equals(g2));
                    }
                }
            }
            // A view without a name keeps the current label, which after ClearView is "No View
            // Selected".
            lbView.Text = string.IsNullOrEmpty(view.Name) ? lbView.Text : view.Name;
            SetNoOfRowsCount();
        }

        /// <summary>
        /// Walks up the ParentGroup chain to the root and collapses each ancestor whose GroupKey
        /// matches no entry in expandedGroups. For a chain A &gt; B &gt; C with C and A in the
        /// list, only B is collapsed.
        /// </summary>
        private void ResolveParentGroup(IGroup group, List<IGroup> expandedGroups)
        {
            if (group.ParentGroup != null)
            {
                if (!expandedGroups.Any(x => x.GroupKey.Equals(group.ParentGroup.GroupKey)))
                {
                    dgvReports.CollapseGroup(group.ParentGroup);
                }

                ResolveParentGroup(group.ParentGroup, expandedGroups);
            }
        }

        /// <summary>
        /// Enter runs the same search as the search button does in "Search" mode.
        /// </summary>
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (dgvReports.ItemsSource == null)   //added it to solve  Error- when nothing is there in grid and still we are Searching
                    return;

                SearchData();
            }
        }

        /// <summary>
        /// A "Delete" tag means a search is active, so this press removes it. It clears RowFilter
        /// and SearchText directly and resets the icon and tag here, because SearchData is not
        /// called.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            //Search mode
            if (RV_Model.SearchTag.ToString().Equals("Delete"))
            {
                DataView dv = dgvReportData;
                //About:Default mode
                RV_Model.SearchImage = Properties.Resources.view;
                RV_Model.SearchTag = "Search";

                dv.RowFilter = string.Empty;
                RV_Model.SearchText = string.Empty;
                SetNoOfRowsCount();
            }
            else
            {
                SearchData();
            }
        }

        private void btn_Grid_ClearFilter_Click(object sender, RoutedEventArgs e)
        {
            dgvReports.ShowSearchPanel = false;
            // The clear-view handler does not use its sender or event arguments, so it can be
            // called with nulls.
            btnClearView_Click(null, null);
        }
        /// <summary>
        /// Builds one RowFilter that ORs a LIKE condition for every named column that does not
        /// start with the generic-property prefix, so a row matches if any such column contains the
        /// text. RowFilter string comparisons follow the DataTable's CaseSensitive setting, which
        /// is false by default, so lowercasing the search text still matches mixed-case data.
        /// </summary>
        public void SearchData()
        {
            if (dgvReportData != null)
            {
                DataView dv = dgvReportData;
                string strRowFilter = string.Empty;

                if (!string.IsNullOrEmpty(RV_Model.SearchText))
                {
                    //About:Search mode
                    RV_Model.SearchImage = Properties.Resources.view_delete;
                    RV_Model.SearchTag = "Delete";

                    foreach (DataColumn col in dv.Table.Columns)
                    {
                        if (!string.IsNullOrEmpty(col.ColumnName) && !col.ColumnName.StartsWith(GingerOperations.GINGER_GENERIC_PROPS_START))
                        {
                            // The name is bracketed in the filter, with "\" and "]" escaped.
                            string columnName = col.ColumnName.Replace("\\", "\\\\").Replace("]", "\\]");
                            // The type check compares the full type name, ignoring case. Only
                            // System.String columns are matched as they are; every other type goes
                            // through CONVERT.
                            if (col.DataType.FullName.Equals("System.String", StringComparison.OrdinalIgnoreCase))
                            {
                                string columnCondition = string.Format("[{0}] LIKE '%{1}%'", columnName, EscapeLikeValue(RV_Model.SearchText.ToLower()));
                                strRowFilter = string.IsNullOrEmpty(strRowFilter) ? columnCondition : strRowFilter + " OR " + columnCondition;
                            }
                            else
                            {
                                // Non-string columns are converted to text so that numbers and
                                // dates can match too. With a string column Name, an int column
                                // Size and the search "ab", the filter becomes "[Name] LIKE '%ab%'
                                // OR CONVERT([Size], System.String) LIKE '%ab%'".
                                string columnCondition = string.Format("CONVERT([{0}], System.String) LIKE '%{1}%'", columnName, EscapeLikeValue(RV_Model.SearchText.ToLower()));
                                strRowFilter = string.IsNullOrEmpty(strRowFilter) ? columnCondition : strRowFilter + " OR " + columnCondition;
                            }
                        }
                    }
                }
                else
                {
                    //About:Default mode
                    RV_Model.SearchImage = Properties.Resources.view;
                    RV_Model.SearchTag = "Search";
                }
                // An empty filter string shows all rows. The grid is rebound to the same view and
                // the count is refreshed.
                dv.RowFilter = strRowFilter;
                dgvReports.ItemsSource = dv;
                SetNoOfRowsCount();
            }
        }

        /// <summary>
        /// Makes the search text literal inside a LIKE pattern. The wildcard characters * and %,
        /// and the brackets, are each wrapped in [ ], and a single quote is doubled so the quoted
        /// literal does not end early. For example, 50%'s becomes 50[%]''s.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private void dgvReports_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            SetNoOfRowsCount();
        }

        private void dgvReports_Filtered(object sender, GridViewFilteredEventArgs e)
        {
            SetNoOfRowsCount();
        }

        /// <summary>
        /// Writes "selected/total" to the record label. For example, 3 selected rows out of 120
        /// items gives "3/120", and no selection gives "0/120". If Items is null, the label is
        /// cleared.
        /// </summary>
        private void SetNoOfRowsCount()
        {
            if (dgvReports.Items != null)
            {
                if (this.dgvReports.SelectedItems != null && this.dgvReports.SelectedItems.Count > 0)
                {
                    lbNoOfRecords.Text = (((ObservableCollection<object>)dgvReports.SelectedItems).Count.ToString() + "/" + dgvReports.Items.Count);
                }
                else
                {
                    lbNoOfRecords.Text = "0/" + dgvReports.Items.Count;
                }
            }
            else
            {
                lbNoOfRecords.Text = string.Empty;
            }
        }

        /// <summary>
        /// Right-clicking a row that is not selected replaces the selection with that row, so a
        /// context action works on the row under the pointer. Right-clicking a row that is already
        /// selected keeps a multi-row selection.
        /// </summary>
        private void RadGridViewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridViewRow row = (e.OriginalSource as FrameworkElement).ParentOfType<GridViewRow>();
            if (row != null && !row.IsSelected)
            {
                this.dgvReports.SelectedItems.Clear();
                row.IsSelected = true;
            }
        }

        /// <summary>
        /// For a custom action, the ID column is the generic ID column. Each non-empty report input
        /// has its VE_START and VE_END markers removed and is split on commas, and the first piece
        /// becomes an output column; an input with no pieces adds the generic ID column instead.
        /// For example, an input that reads Name,Size once the markers are removed adds Name. Other
        /// actions use settings.ObjectIDColumn.
        /// </summary>
        public static List<Dictionary<string,string>> GetWpfSelectedObjects(RadGridView gridView, ActionSettings settings)
        {
            Tracer.LogEntrace();
            string objIDColumn = string.Empty;
            List<string> outputValueColumns=new List<string>();
            if (settings.IsCustomAction)
            {
                objIDColumn = GingerOperations.gINGER_GENERIC_ID_COL;
                foreach (string sOut in settings.GetReportInputs().Where(x => string.IsNullOrEmpty(x)==false))
                {
                    IEnumerable<string> validObjIDProps = sOut.Replace(GingerOperations.VE_START, "").Replace(GingerOperations.VE_END, "").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList().Where(y => string.IsNullOrEmpty(y) == false);
                    string col = validObjIDProps.Count() > 0 ? validObjIDProps.FirstOrDefault() : GingerOperations.gINGER_GENERIC_ID_COL;
                    outputValueColumns.Add(col);
                }
            }
            else
            {
                objIDColumn = settings.ObjectIDColumn;
            }

            // We will be filling this list and return it
            List <Dictionary<string, string>> selectedRowList = new List<Dictionary<string, string>>();

            // Filling generic field object for all objects
            foreach (DataRowView dataRWView in gridView.SelectedItems)
            {
                DataRow dataRW = dataRWView.Row;
                // Creating a dictionary of key value from the columns
                Dictionary<string, string> selectedRow = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // The ID value is stored twice, under "ReportID" and under the ID column's own
                // name. A prefixed column whose stripped name equals the ID column is handled
                // later in the loop and overwrites both entries.
                if (dataRW.Table.Columns.Contains(objIDColumn))
                {
                    selectedRow["ReportID"] = dataRW[objIDColumn].ToString();
                    selectedRow[objIDColumn] = dataRW[objIDColumn].ToString();
                }
                //add any other values as output

                foreach (DataColumn column in dataRW.Table.Columns)
                {
                    // Every prefixed column is copied under its name with the prefix removed. A
                    // column without the prefix is copied only if it exactly matches an output
                    // column name, including case.
                    if (column.ColumnName.StartsWith(GingerOperations.GINGER_GENERIC_PROPS_START))//added for GingerGenericFields
                    {

                        string keyColumn = column.ColumnName.Replace(GingerOperations.GINGER_GENERIC_PROPS_START,"");
                        if (keyColumn.Equals(objIDColumn, StringComparison.OrdinalIgnoreCase))
                        {
                            selectedRow["ReportID"] = dataRW[column.ColumnName].ToString();
                            selectedRow[objIDColumn] = dataRW[column.ColumnName].ToString();
                        }
                        else
                        {
                            selectedRow[keyColumn] = dataRW[column.ColumnName].ToString();
                        }
                    }
                    else if(outputValueColumns.Any(x=>x== column.ColumnName))
                    {
                        selectedRow[column.ColumnName] = dataRW[column.ColumnName].ToString();
                    }
                }
                selectedRowList.Add(selectedRow);
            }
            Tracer.LogExit(selectedRowList.Count);
            return selectedRowList;
        }

        /// <summary>
        /// Builds a dictionary for a single row using the same rules as GetWpfSelectedObjects. The
        /// difference is that this dictionary uses the default comparer, so keys that differ only
        /// in case stay as separate entries.
        /// </summary>
        public static Dictionary<string, string> GetSelectedObject(DataRowView selectedItem, ActionSettings settings)
        {
            Tracer.LogEntrace();
            string objIDColumn = string.Empty;
            DataRow dataRW = selectedItem.Row;
            List<string> outputValueColumns = new List<string>();
            if (settings.IsCustomAction)
            {
                objIDColumn = GingerOperations.gINGER_GENERIC_ID_COL;
                foreach (string sOut in settings.GetReportInputs().Where(x => string.IsNullOrEmpty(x) == false))
                {
                    IEnumerable<string> validObjIDProps = sOut.Replace(GingerOperations.VE_START, "").Replace(GingerOperations.VE_END, "").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList().Where(y => string.IsNullOrEmpty(y) == false);
                    string col = validObjIDProps.Count() > 0 ? validObjIDProps.FirstOrDefault() : GingerOperations.gINGER_GENERIC_ID_COL;
                    outputValueColumns.Add(col);
                }
            }
            else
            {
                objIDColumn = settings.ObjectIDColumn;
            }

            // We will be filling this dictionary and return it
            Dictionary<string, string> selectedRow = new Dictionary<string, string>();

            // Filling generic field object for all objects
            if (dataRW.Table.Columns.Contains(objIDColumn))
            {
                selectedRow["ReportID"] = dataRW[objIDColumn].ToString();
                
                selectedRow[objIDColumn] = dataRW[objIDColumn].ToString();
                
            }
           
            foreach (DataColumn column in dataRW.Table.Columns)
            {
                if (column.ColumnName.StartsWith(GingerOperations.GINGER_GENERIC_PROPS_START))//added for GingerGenericFields
                {
                    string keyColumn = column.ColumnName.Replace(GingerOperations.GINGER_GENERIC_PROPS_START, "");
                    if (keyColumn.Equals(objIDColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        selectedRow["ReportID"] = dataRW[column.ColumnName].ToString();
                        selectedRow[objIDColumn] = dataRW[column.ColumnName].ToString();
                    }
                    else
                    {
                        selectedRow[keyColumn] = dataRW[column.ColumnName].ToString();
                    }
                   
                }
                else if (outputValueColumns.Any(x => x == column.ColumnName))
                {
                    selectedRow[column.ColumnName] = dataRW[column.ColumnName].ToString();
                }
            }

            Tracer.LogExit(selectedRow);
            return selectedRow;
        }


        
        /// <summary>
        /// Collects the headers of visible columns, skipping the column at display index 0 and any
        /// empty header. The two asterisk span markups are removed, so "Name&lt;span
        /// style='color:Red'&gt;*&lt;/span&gt;" becomes "Name".
        /// </summary>
        private Collection<string> GetColumnNames(RadGridView datagridView)
        {
            Collection<string> columns = new Collection<string>();
            foreach (Telerik.Windows.Controls.GridViewColumn col in datagridView.Columns)
            {
                if (col.DisplayIndex != 0 && col.IsVisible)
                {
                    if (col.Header.ToString() != string.Empty)
                    {
                        columns.Add(col.Header.ToString().Replace("<span style='color:Red'>*</span>", "").Replace("<span style='color:black'>*</span>", ""));
                    }
                }
            }
            return columns;
        }
    }
}
