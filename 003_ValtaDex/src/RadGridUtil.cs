/*
 * Saves and restores the layout of a Telerik grid, covering filters, first sort, grouping, visible
 * column widths and search text, as a ReportViewInfo. It can also register a saved view as a
 * separate client-filter report. Separately, it turns a Tasks table's comma-separated label text
 * into TaskLabelModel objects with background brushes. SaveCurrentView and GetCurrentViewSettings
 * both start from GetViewSettings, which reads the grid's descriptors and calls GetColumnDetails.
 * LoadColumnFilters works the other way, clearing every column filter before re-applying a saved
 * FilterSetting list. The only shared state is the static brush dictionary, filled on the first
 * read of LabelColorCodes.
 */
using PlannerAddIn;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace ValtaDex
{
    /// <summary>
    /// Every member is static, so the class keeps no state per grid; each call works only on the
    /// grid or table passed in.
    /// </summary>
    public class RadGridUtil
    {
        /// <summary>
        /// Cache that maps a label id to its brush. The static constructor creates it empty, and
        /// LabelColorCodes fills it on first read.
        /// </summary>
        private static Dictionary<string, System.Windows.Media.SolidColorBrush> _labelColorCodes;
        /// <summary>
        /// Captures the grid's current settings and stamps them with the id, name and report flag.
        /// When showAsReport is true, it also stores a client-filter copy of the original report
        /// and links the view to that copy. Returns the new report, or null when showAsReport is
        /// false.
        /// </summary>
        public static GingerEx.GingerExReport SaveCurrentView(string reportId, string viewName, bool showAsReport, GridViewDataControl grid, string searchTxt)
        {
            GingerEx.GingerExReport clientfilterReport = null;

            ReportViewInfo viewInfo = GetViewSettings(grid, searchTxt);
            viewInfo.ReportID = reportId;
            viewInfo.Name = viewName;
            viewInfo.IsReportView = showAsReport;

            //Remove filter if already exist for that view as saving again
            if (showAsReport)
            {
                // The derived id joins the base id and the trimmed view name, for example "R1" and
                // " Open " give "R1_Open".
                string newReportId = reportId + "_" + viewName.Trim();

                GingerEx.GingerExReport originalReport = GingerEx.GingerExReport.GetReport(reportId);
                // A client-filter report that already has this name but a different id is removed,
                // and its id is reused. This replaces the old copy instead of adding a second
                // report with the same name. If the existing id already equals the derived id,
                // nothing is removed.
                GingerEx.GingerExReport existingView = GingerEx.GingerExReport.GetReportByName(viewName);
                if (existingView != null && existingView.IsClientFilterReport && !existingView.ReportID.Equals(newReportId))
                {
                    GingerEx.GingerExReport.RemoveReport(existingView.ReportID);

                    newReportId = existingView.ReportID;
                }
                // GetReport must return a report for reportId, because its properties are read
                // here without a null check.
                clientfilterReport = new GingerEx.GingerExReport()
                {
                    Target = originalReport.Target,
                    Category = originalReport.Category,
                    ColumnstoLoad = originalReport.ColumnstoLoad,
                    Description = originalReport.Description,
                    Feature = originalReport.Feature,
                    IsPowershellReport = originalReport.IsPowershellReport,
                    RequiredTargets = originalReport.RequiredTargets,
                    Office365Query = originalReport.Office365Query,
                    Query = originalReport.Query,
                    PSModule = originalReport.PSModule,
                    ScopeType = originalReport.ScopeType,
                    ReportName = originalReport.ReportName,
                    SupportedActions = originalReport.SupportedActions,
                    SupportedEditActions = originalReport.SupportedEditActions
                };
                // These assignments run after the copied fields, so the copied ReportName is
                // replaced by the view name.
                clientfilterReport.SubCategory = GingerEx.GingerExReport.OAV;
                clientfilterReport.ReportID = newReportId;
                clientfilterReport.ReportName = viewName;
                clientfilterReport.IsClientFilterReport = true;

                GingerEx.GingerExReport.UpdateReport(clientfilterReport);
                // Marks the report list for refresh now that a report has been added or replaced.
                PlannerHome.IsRefreshReportList = true;
                // The view is stored under the new id, so it belongs to the client-filter report
                // rather than the original one.
                viewInfo.ReportID = newReportId;
            }

            // The view is saved in both cases; when showAsReport is false, it keeps the reportId
            // passed in.
            ReportViewInfo.Save(viewInfo);
            return clientfilterReport;
        }
        /// <summary>
        /// Builds settings from the grid, then replaces the column list. It uses the saved view's
        /// columns when that view has any, and otherwise the report's column list. ReportID is not
        /// set on the result.
        /// </summary>
        public static ReportViewInfo GetCurrentViewSettings(GingerEx.GingerExReport report, string viewName, GridViewDataControl grid, string searchTxt)
        {
            ReportViewInfo viewInfo = GetViewSettings(grid, searchTxt);
            viewInfo.Name = viewName;

            List<ColumnInfo> columnInfo = new List<ColumnInfo>();
            ReportViewInfo view = ReportViewInfo.GetViewDetail(report.ReportID, viewName);
            if (view != null && view.ColumnDetails.Count > 0)
            {
                columnInfo = view.ColumnDetails;
            }
            else
            {
                System.Collections.Generic.List<string> repColumns = GingerEx.AttributeInfo.GetReportColumns(report.ReportID, report.Target);
                foreach (var col in repColumns)
                {
                    columnInfo.Add(new ColumnInfo { Name = col });
                }
            }
            // Widths come from the grid where the header text matches by exact string. For
            // example, saved columns Title and Owner, with only Title visible at width 120, give
            // Title width 120 while Owner keeps its stored or default width.
            foreach (ColumnInfo colInfo in columnInfo)
            {
                var f = viewInfo.ColumnDetails.ToList().FirstOrDefault(a => a.Name.Equals(colInfo.Name));
                if (f != null)
                {
                    colInfo.Width = f.Width;
                }
            }
            viewInfo.ColumnDetails = columnInfo;
            return viewInfo;
        }
        
        /// <summary>
        /// Reads filters, the first sort descriptor, all group descriptors and the visible columns
        /// into a new ReportViewInfo.
        /// </summary>
        private static ReportViewInfo GetViewSettings(GridViewDataControl grid, string searchTxt)
        {
            List<FilterSetting> filters = new List<FilterSetting>();
            foreach (IFilterDescriptor filter in grid.FilterDescriptors)
            {
                // Two kinds of descriptor are handled: column filter descriptors from the built-in
                // filter UI, and composite descriptors such as those LoadColumnFilters adds for
                // checkbox custom filters. Any other kind is ignored.
                IColumnFilterDescriptor f = filter as IColumnFilterDescriptor;
                if (f != null)
                {
                    FilterSetting setting = new FilterSetting();
                    setting.ColumnUniqueName = f.Column.UniqueName;
                    setting.SelectedDistinctValues.AddRange(f.DistinctFilter.DistinctValues);
                    // Filter1 and Filter2 are stored only when active, so a null proxy means the
                    // filter was inactive; LoadColumnFilters depends on that null check.
                    if (f.FieldFilter.Filter1.IsActive)
                    {
                        setting.Filter1 = new FilterDescriptorProxy();
                        setting.Filter1.Operator = f.FieldFilter.Filter1.Operator;
                        setting.Filter1.Value = f.FieldFilter.Filter1.Value;
                        setting.Filter1.IsCaseSensitive = f.FieldFilter.Filter1.IsCaseSensitive;
                    }
                    setting.FieldFilterLogicalOperator = f.FieldFilter.LogicalOperator;
                    if (f.FieldFilter.Filter2.IsActive)
                    {
                        setting.Filter2 = new FilterDescriptorProxy();
                        setting.Filter2.Operator = f.FieldFilter.Filter2.Operator;
                        setting.Filter2.Value = f.FieldFilter.Filter2.Value;
                        setting.Filter2.IsCaseSensitive = f.FieldFilter.Filter2.IsCaseSensitive;
                    }
                    filters.Add(setting);
                }
                else
                {
                    CompositeFilterDescriptor cf = filter as CompositeFilterDescriptor;
                    // Empty composite descriptors are skipped, so no setting is saved without
                    // values.
                    if ((cf != null) && (cf.FilterDescriptors.Count > 0))
                    {
                        FilterSetting setting = new FilterSetting();
                        setting.CustomFilter = new List<FilterDescriptorProxy>();
                        foreach (FilterDescriptor fd in cf.FilterDescriptors)
                        {
                            // The column name is rewritten on every pass, so the last descriptor's
                            // member wins, with brackets removed: "[Status]" becomes "Status". The
                            // proxy keeps the bracketed Member so the descriptor can be rebuilt
                            // unchanged.
                            setting.ColumnUniqueName = fd.Member.Replace("[", "").Replace("]", "");

                            FilterDescriptorProxy fdp = new FilterDescriptorProxy();
                            fdp.Operator = fd.Operator;
                            fdp.Value = fd.Value;
                            fdp.Member = fd.Member;
                            setting.CustomFilter.Add(fdp);
                        }
                        filters.Add(setting);
                    }
                }
            }
            ReportViewInfo viewInfo = new ReportViewInfo();
            viewInfo.Filters = filters;
            viewInfo.SearchText = searchTxt;
            // Only the first sort descriptor is saved, and any later ones are dropped. A column
            // sort saves the column's unique name, while a plain SortDescriptor saves its Member.
            if (grid.SortDescriptors.Count > 0)
            {
                ColumnSortDescriptor columnSort = grid.SortDescriptors.First() as ColumnSortDescriptor;
                if (columnSort != null)
                {
                    viewInfo.SortSetting = new SortSetting()
                    {
                        ColumnUniqueName = columnSort.Column.UniqueName,
                        SortDirection = columnSort.SortDirection,
                    };
                }
                else
                {
                    SortDescriptor sort = grid.SortDescriptors.First() as SortDescriptor;
                    if (sort != null)
                    {
                        viewInfo.SortSetting = new SortSetting()
                        {
                            ColumnUniqueName = sort.Member,
                            SortDirection = sort.SortDirection
                        };
                    }
                }
            }
            // Group descriptors are saved in grid order. A column group uses the column's unique
            // name and a plain group uses its Member; any other kind is skipped.
            if (grid.GroupDescriptors.Count > 0)
            {
                foreach (IGroupDescriptor groupDescriptors in grid.GroupDescriptors)
                {
                    ColumnGroupDescriptor columnGroup = groupDescriptors as ColumnGroupDescriptor;
                    if (columnGroup != null)
                    {
                        viewInfo.Groups.Add(new GroupSetting()
                        {
                            ColumnUniqueName = columnGroup.Column.UniqueName,
                            SortDirection = columnGroup.SortDirection,
                        });
                    }
                    else
                    {
                        GroupDescriptor group = groupDescriptors as GroupDescriptor;
                        if (group != null)
                        {
                            viewInfo.Groups.Add(new GroupSetting()
                            {
                                ColumnUniqueName = group.Member,
                                SortDirection = group.SortDirection,
                            });
                        }
                    }
                }
            }
            // Column names here are header text, not unique names, and GetCurrentViewSettings
            // matches on that.
            viewInfo.ColumnDetails = GetColumnDetails(grid);
            return viewInfo;
        }

        /// <summary>
        /// Lists the visible columns by header text and current width. It skips the column at
        /// display index 0, hidden columns and columns with a blank header.
        /// </summary>
        public static List<ColumnInfo> GetColumnDetails(GridViewDataControl grid)
        {
            List<ColumnInfo> columnDetails = new List<ColumnInfo>();
            foreach (var col in grid.Columns)
            {
                //if Diaplay Index is 0 its then sel type column which is having blank space. Need to skip it
                if (col.DisplayIndex != 0 && col.IsVisible && col.Header.ToString() != string.Empty)
                    columnDetails.Add(new ColumnInfo() { Name = col.Header.ToString(), Width = col.Width.Value });
            }
            return columnDetails;
        }

        /// <summary>
        /// Clears every filter in the grid, then applies each saved setting whose column still
        /// exists. message stays empty when every column is found; otherwise it names the missing
        /// and the applied columns.
        /// </summary>
        public static void LoadColumnFilters(GridViewDataControl grid, List<FilterSetting> savedSettings, out string message)
        {
            message = string.Empty;
            // Notifications are suspended so the grid does not re-filter after each change; they
            // are resumed once, after all filters are applied.
            grid.FilterDescriptors.SuspendNotifications();

            foreach (GridViewColumn column in grid.Columns)
            {
                // Clearing the data control's descriptor collection also removes composite
                // descriptors from an earlier load, which are not attached to any column.
                column.ClearFilters();
                column.DataControl.FilterDescriptors.Clear();
                if (column.FilteringControl is Filters.CheckBoxFilterControl)
                {
                    //reset the checkbox filter control back to default
                    //in order to regenerate checkbox filters from the original data
                    column.FilteringControl = new Filters.CheckBoxFilterControl();
                }
            }

            List<string> filtersApplied = new List<string>();
            List<string> columnFilterMissing = new List<string>();
            // Columns are looked up by unique name; a name with no matching column is collected
            // for the message instead of being applied.
            foreach (FilterSetting filterSetting in savedSettings.ToList())
            {
                var col = grid.Columns[filterSetting.ColumnUniqueName];
                if (col != null)
                {
                    filtersApplied.Add(filterSetting.ColumnUniqueName);
                    IColumnFilterDescriptor filter = col.ColumnFilterDescriptor;
                    // A null CustomFilter means the setting came from a column filter descriptor,
                    // so it is restored through the column's own distinct and field filters.
                    if (filterSetting.CustomFilter == null)
                    {
                        foreach (object obj in filterSetting.SelectedDistinctValues)
                        {
                            filter.DistinctFilter.AddDistinctValue(obj);
                        }
                        if (filterSetting.Filter1 != null)
                        {
                            filter.FieldFilter.Filter1.Operator = filterSetting.Filter1.Operator;
                            // Null and empty operators take no operand, so no Value is assigned
                            // for them; for example, IsEmpty sets only the operator and the case
                            // flag.
                            if ((filterSetting.Filter1.Operator != FilterOperator.IsNull)
                                && (filterSetting.Filter1.Operator != FilterOperator.IsNotNull)
                                && (filterSetting.Filter1.Operator != FilterOperator.IsEmpty)
                                && (filterSetting.Filter1.Operator != FilterOperator.IsNotEmpty))
                            {
                                filter.FieldFilter.Filter1.Value = filterSetting.Filter1.Value;
                            }
                            filter.FieldFilter.Filter1.IsCaseSensitive = filterSetting.Filter1.IsCaseSensitive;
                        }
                        // The logical operator is always restored, matching GetViewSettings, which
                        // always saves it.
                        filter.FieldFilter.LogicalOperator = filterSetting.FieldFilterLogicalOperator;
                        if (filterSetting.Filter2 != null)
                        {
                            filter.FieldFilter.Filter2.Operator = filterSetting.Filter2.Operator;
                            if ((filterSetting.Filter2.Operator != FilterOperator.IsNull)
                                && (filterSetting.Filter2.Operator != FilterOperator.IsNotNull)
                                && (filterSetting.Filter2.Operator != FilterOperator.IsEmpty)
                                && (filterSetting.Filter2.Operator != FilterOperator.IsNotEmpty))
                            {
                                filter.FieldFilter.Filter2.Value = filterSetting.Filter2.Value;
                            }
                            filter.FieldFilter.Filter2.IsCaseSensitive = filterSetting.Filter2.IsCaseSensitive;
                        }
                    }
                    else
                    {
                        // Custom checkbox filters are rebuilt as one OR composite, so a row passes
                        // when it matches any saved value.
                        col.ClearFilters();
                        CompositeFilterDescriptor compositeFilter = new CompositeFilterDescriptor();
                        compositeFilter.LogicalOperator = FilterCompositionLogicalOperator.Or;

                        // Prepare runs before CustomItems is read, so the checkbox items exist
                        // when the saved values are ticked below.
                        Filters.CheckBoxFilterControl fc = col.FilteringControl as Filters.CheckBoxFilterControl;
                        fc.Prepare(col);
                        foreach (FilterDescriptorProxy fdp in filterSetting.CustomFilter)
                        {
                            FilterDescriptor fd = new FilterDescriptor(fdp.Member, fdp.Operator, fdp.Value);
                            compositeFilter.FilterDescriptors.Add(fd);

                            // Tick the matching item so the control shows the restored selection.
                            // A saved value that matches no item is not ticked.
                            Filters.CheckBoxCustomFilterType customFilter = fc.CustomItems.FirstOrDefault(a => a.InternalSomeType.Equals(fdp.Value));
                            if (customFilter != null)
                                customFilter.Checked = true;
                        }

                        // The composite goes into the data control's collection rather than the
                        // column's descriptor, which is where GetViewSettings finds it on the next
                        // save.
                        col.DataControl.FilterDescriptors.Add(compositeFilter);
                    }
                }
                else
                {
                    columnFilterMissing.Add(filterSetting.ColumnUniqueName);
                }
            }

            // Resuming triggers a single refresh covering every filter restored above.
            grid.FilterDescriptors.ResumeNotifications();

            // For example, missing Owner and applied Title give "...are missing: Owner.  Please
            // note, the filter(s) for the following columns were successfully applied: Title."
            if (columnFilterMissing.Count != 0)
            {
                message = "The report columns have changed since the view was created, so the following filters could not be applied since the column(s) specified in the view are missing: " + string.Join(", ", columnFilterMissing.ToArray()) + ".";
                if (filtersApplied.Count != 0)
                {
                    message += "  Please note, the filter(s) for the following columns were successfully applied: " + string.Join(", ", filtersApplied.ToArray()) + ".";
                }
            }
        }
        
        /// <summary>
        /// Creates the cache empty; LabelColorCodes fills it on first use.
        /// </summary>
        static RadGridUtil()
        {
            _labelColorCodes = new Dictionary<string, System.Windows.Media.SolidColorBrush>();
        }
        /// <summary>
        /// Fills the cache on first read while it is empty, with 25 brushes keyed "0" to "24", and
        /// then returns the same instance. ResolveDataSource looks up label ids here, and an id
        /// with no key throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<string, System.Windows.Media.SolidColorBrush> LabelColorCodes
        {
            get
            {
                if (_labelColorCodes.Keys.Count == 0)
                {
                    _labelColorCodes["1"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 221, 240));
                    _labelColorCodes["2"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233, 199, 205));
                    _labelColorCodes["3"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 237, 206));
                    _labelColorCodes["4"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(189, 218, 155));
                    _labelColorCodes["5"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(208, 231, 248));
                    _labelColorCodes["6"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(216, 204, 231));
                    _labelColorCodes["7"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(241, 217, 204));
                    _labelColorCodes["8"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 242, 211));
                    _labelColorCodes["9"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(194, 231, 231));
                    _labelColorCodes["10"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 228, 227));
                    _labelColorCodes["11"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(234, 238, 239));
                    _labelColorCodes["12"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(226, 209, 203));
                    _labelColorCodes["0"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(197, 15, 31));
                    _labelColorCodes["13"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(218, 59, 1));
                    _labelColorCodes["14"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 140, 0));
                    _labelColorCodes["15"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(234, 163, 0));
                    _labelColorCodes["16"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(19, 161, 14));
                    _labelColorCodes["17"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(11, 106, 11));
                    _labelColorCodes["18"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 183, 195));
                    _labelColorCodes["19"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 136, 200));
                    _labelColorCodes["20"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 57, 102));
                    _labelColorCodes["21"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(113, 96, 235));
                    _labelColorCodes["22"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(119, 0, 77));
                    _labelColorCodes["23"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(122, 117, 116));
                    _labelColorCodes["24"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(57, 65, 70));
                }
                return _labelColorCodes;
            }
        }

        /// <summary>
        /// For the target "Tasks" only (an exact, case-sensitive match), replaces the string Labels
        /// column with a TaskLabelModel column of the same name at the same position. Other targets
        /// return true with the table unchanged. Returns false when Labels is missing or a step
        /// outside the per-row handling throws.
        /// </summary>
        public static bool ResolveDataSource(DataTable table, string target)
        {
            if (target.Equals("Tasks"))
            {
                string labelInfoColumnName = "Labels";
                if (!table.Columns.Contains(labelInfoColumnName))
                {
                    return false;
                }
                DataColumn column = table.Columns[labelInfoColumnName];
                try
                {
                    int rowInd = 0;
                    // The new column first gets a temporary name, because the table cannot hold
                    // two columns named Labels. If a LabelInfo column already exists, Add throws
                    // and the method returns false.
                    DataColumn col = new DataColumn("LabelInfo", typeof(TaskLabelModel));
                    table.Columns.Add(col);
                    foreach (DataRow row in table.Rows)
                    {
                        // rowInd is counted before the per-row try, so ids stay 1-based row
                        // positions even when a row fails; the first row gets Id 1.
                        ++rowInd;
                        try
                        {
                            // A row that throws is skipped and its LabelInfo cell stays empty.
                            if (row[labelInfoColumnName] != null)
                            {
                                List<TaskCategory> categories = new List<TaskCategory>();
                                string labels = row[labelInfoColumnName].ToString();
                                foreach (var lbl in GingerEx.Utilities.FileExtractor.GetCommaSeperatedValues(labels))
                                {
                                    try
                                    {
                                        string id;
                                        string name = "";
                                        // Without a colon, the id is the last space-separated
                                        // token and the whole label becomes the name: "Urgent 3"
                                        // gives id "3" and name "Urgent 3". With a colon, the id
                                        // is the last part and the name is the first: "a:b:4"
                                        // gives id "4" and name "a".
                                        if (lbl.IndexOf(':') == -1)
                                        {
                                            string[] x = lbl.Split(' ');
                                            id = x[x.Length - 1];
                                        }
                                        else
                                        {
                                            string[] x = lbl.Split(':');
                                            id = x[x.Length - 1];
                                            name = x[0];
                                        }

                                        // Map prefixes the id, as in "label3". An id with no brush
                                        // key throws, and the empty catch drops just that label
                                        // while the rest of the row's labels are kept.
                                        categories.Add(new TaskCategory() { Id = id, Map = "label" + id, Name = string.IsNullOrEmpty(name) ? lbl : name, Status = true, BgColor = LabelColorCodes[id] });
                                    }
                                    catch { }
                                }
                                // Label keeps the raw text, and Categories holds only the labels
                                // that parsed.
                                TaskLabelModel taskLabel = new TaskLabelModel() { Id = rowInd, Label = labels, Categories = categories };
                                row["LabelInfo"] = taskLabel;
                            }
                        }
                        catch {; }
                    }
                    // Swaps the columns. For example, with Labels at ordinal 2, it is removed, the
                    // new column is renamed to Labels and moved from last place back to ordinal 2.
                    var index = table.Columns.IndexOf(labelInfoColumnName);
                    table.Columns.Remove(labelInfoColumnName);
                    col.ColumnName =labelInfoColumnName;
                    col.SetOrdinal(index);
                }
                catch (Exception) { return false; }
            }
            return true;
        }
    }
}
