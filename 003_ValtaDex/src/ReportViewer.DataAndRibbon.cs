/*
 * Loads generated report data into the report grid and handles the ribbon, menu and button
 * commands that work on it. CheckIfPlansSelectedForPlannerTask, LoadReportInputs and
 * ResolveReportQuery prepare a run: they make sure plans are chosen, collect input values, and
 * substitute those values into the report query. SetReportData then takes the result and either
 * applies a saved or default view or falls back to the user's stored column order and visibility,
 * before SetColumnSize spreads the available width across the columns. The methods share instance
 * state: CurrentReport, reportData, ReportInput, Scope and expandedGroups. CurrentReport must be
 * set before any of them runs, because almost every branch reads it. DoRibbonAction turns ribbon
 * command strings into exports, views, actions and dialogs, and several commands end by calling
 * StartReportGeneration to rebuild the data.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;
using GingerEx;
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using System.Collections.Generic;
using PlannerAddIn.BE;
using PlannerLib;
using Telerik.Windows.Data;
using ValtaDex.UtilityUI;
using ElreVan.Utilities;
using ClosedXML;
using System.Linq;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : UserControl
    {
        /// <summary>
        /// Applies only to reports whose Target is Activity. If the current organization has no
        /// selected plans, the plan manager dialog opens. The method returns false only when no
        /// plans were selected beforehand and the dialog produced at least one. It returns true in
        /// every other case, including when Scope is null, when plans already exist, and when the
        /// dialog is closed with none chosen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckIfPlansSelectedForPlannerTask()
        {
            if (CurrentReport.Target == Target.Activity.ToString())
            {
                if (Scope != null && PM_Settings.GetSelectedPlans(Scope.OrganizationName).Count <= 0)
                {
                    PlannerAddIn.UI.ManagePlans ME = new PlannerAddIn.UI.ManagePlans();
                    ME.ShowDialog();
                    if (PM_Settings.GetSelectedPlans(Scope.OrganizationName).Count > 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Asks for report inputs only when a reload is forced or ReportInput is still empty, so
        /// stored values are reused on later runs. It returns false only when an input dialog was
        /// shown and closed without a true result, and in that case ReportInput is left unchanged.
        /// If ReportInputUI.LoadReportInputs reports false, no dialog opens and the method returns
        /// true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool LoadReportInputs(bool reLoadInputs = false)
        {
            //Check if report have inputs and ask user to enter data
            if (reLoadInputs || ReportInput.Count <= 0)
            {
                // The dialog receives the current ReportInput, so a forced reload starts from the
                // previously entered values.
                ReportInputUI ReportInputUI = new ReportInputUI(Scope, CurrentReport, ReportInput);
                if (ReportInputUI.LoadReportInputs())
                {
                    bool? result = ReportInputUI.ShowDialog();
                    // ShowDialog can return null, so only an explicit true accepts the inputs.
                    if (result.HasValue && (bool)result)
                    {
                        //Load the Array now !!!
                        ReportInput = ReportInputUI.InputData;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        //replace $$$$ with Value
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ResolveReportQuery()
        {
            // Substitution always starts from the stored query, so earlier runs never leak
            // replaced values into later ones.
            string XQuery = CurrentReport.Query;
            foreach (var inputData in ReportInput)
            {
                // Every occurrence of each macro is replaced, one input at a time in list order.
                // For example, with a query containing the macro twice and an input whose Value is
                // 5, both occurrences become 5. Later inputs work on text already changed by
                // earlier ones.
                XQuery = XQuery.Replace(inputData.Macro, inputData.Value);
            }
            return XQuery;
        }

        /// <summary>
        /// Receives the result of a generation run and binds it to the grid. isKeepView keeps the
        /// current layout, filters and search text. isCallBack marks a repeated delivery, which is
        /// ignored when the grid already has rows and suppresses the empty-result message box.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetReportData(ScopeConfig scope, ReportDetailData reportdata, List<string> description, bool isCallBack, bool isKeepView = false)
        {
            // This compares the incoming argument (reportdata) with the field (reportData). A
            // callback is dropped only when both are set and the rows already shown are not empty,
            // so a refresh never overwrites a populated grid.
            if (isCallBack && reportdata != null && reportData != null && reportData.Data.Rows.Count > 0)
            {
                return;
            }
            // These fields are assigned before the null check, so passing a null reportdata clears
            // reportData and leaves the grid untouched.
            Scope = scope;
            Description = description;
            reportData = reportdata;

            if (reportData != null)
            {
                // Bottom options should show after Click on Generate Report                  
                ShowHideBulkEditUI(false);
                // Grid options become visible even for an empty result, so they appear only after
                // a report has been generated.
                pnl_GridOptions.Visibility = Visibility.Visible;

                if (reportData.Data.Rows.Count > 0)
                {
                    if (CurrentReport.Target == Target.Activity.ToString())
                    {
                        // DateOnlyColumns has to be filled before the grid auto-generates its
                        // columns, because dgvReports_AutoGeneratingColumn reads it to format
                        // dates.
                        DateOnlyColumns = TargetDetail.GetDateOnlyColumns(CurrentReport.Target);
                    }
                    RadGridUtil.ResolveDataSource(reportData.Data, reportData.Report.Target);
                    lbNoRecords.Visibility = Visibility.Collapsed;
                    List<ColumnInfo> columnDetails = new List<ColumnInfo>();
                    //Load saved view
                    if (isKeepView && dgvReportData != null && dgvReports.ItemsSource != null)
                    {
                        // Keeping the view captures the live grid state under the current view
                        // name and search text, then reapplies it to the new data.
                        ReportViewInfo viewDetail = RadGridUtil.GetCurrentViewSettings(CurrentReport, lbView.Text, dgvReports, RV_Model.SearchText);
                        string Error = string.Empty;
                        ApplyView(viewDetail, out Error);
                        columnDetails = viewDetail.ColumnDetails;
                    }
                    else
                    {
                        // Collapsed or expanded group state only carries over when the view is
                        // kept; a fresh load resets the tracked expanded groups.
                        expandedGroups = new List<IGroup>();
                        // The report's default saved view wins; the stored column list is used
                        // only when there is no default view.
                        ReportViewInfo viewInfo = ReportViewInfo.GetDefaultViewDetail(CurrentReport.ReportID, CurrentReport.ReportName);

                        if (viewInfo != null)
                        {
                            string Error = string.Empty;
                            ApplyView(viewInfo, out Error);
                            columnDetails = viewInfo.ColumnDetails;
                        }
                        else
                        {
                            ReorderVisibleColumns(null);
                            ClearView();
                            // Setting ItemsSource to null first forces the grid to regenerate its
                            // columns, even when the same view object is bound again.
                            dgvReports.ItemsSource = null;
                            dgvReports.ItemsSource = reportData.Data.DefaultView;
                            dgvReportData = reportData.Data.DefaultView;
                            SetVisibleColumns(null);
                        }
                    }
                    // Runs for all three branches. Widths saved in the view take priority; when
                    // there are none, as in the fallback branch, the evenly shared default width
                    // is used.
                    SetColumnSize(columnDetails);
                    dgvReports.UnselectAll();
                    SetNoOfRowsCount();
                }
                else
                {
                    // Empty result: the count is reset and the grid is unbound. The message box is
                    // shown only for user-started runs, and a license message takes precedence
                    // over the generic one.
                    lbNoOfRecords.Text = "0";
                    dgvReports.ItemsSource = null;
                    lbNoRecords.Visibility = Visibility.Visible;
                    if (!isCallBack)
                    {
                        if (!string.IsNullOrEmpty(reportData.LicenseMessage))
                        {
                            MessageBox.Show(reportData.LicenseMessage, "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("No Records Found.", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the listed columns of the DataTable to positions 0, 1, 2 and so on, in list order,
        /// and skips names the table does not contain. Unlisted columns keep their relative order
        /// after the listed ones. It does nothing unless the report allows adding and removing
        /// columns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReorderVisibleColumns(List<string> columns = null)
        {
            if (CurrentReport.AddRemoveColumnEnable)
            {
                // An empty or null list falls back to the columns stored for this report and
                // target.
                columns = (columns == null || columns.Count() == 0) ?
                    AttributeInfo.GetReportColumns(CurrentReport.ReportID, CurrentReport.Target) : columns;

                if ((columns != null) && (columns.Count > 0))
                {
                    int i = 0;
                    foreach (string columnName in columns)
                    {
                        // The DataColumnCollection indexer returns null for an unknown name, so
                        // missing columns are skipped and i advances only for columns that were
                        // moved.
                        DataColumn column = reportData.Data.Columns[columnName];
                        if (column != null)
                        {
                            column.SetOrdinal(i);
                            i++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the grid columns whose UniqueName is in the list and hides the others. A column
        /// with an empty UniqueName stays visible. Like ReorderVisibleColumns, it falls back to the
        /// stored columns when the list is empty and does nothing unless adding and removing
        /// columns is enabled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetVisibleColumns(List<string> columns = null)
        {
            if (CurrentReport.AddRemoveColumnEnable)
            {
                columns = (columns == null || columns.Count() == 0) ? AttributeInfo.GetReportColumns(CurrentReport.ReportID, CurrentReport.Target) : columns;
                foreach (Telerik.Windows.Controls.GridViewColumn column in dgvReports.Columns)
                {
                    if (!string.IsNullOrEmpty(column.UniqueName) && !columns.Contains(column.UniqueName))
                    {
                        column.IsVisible = false;
                    }
                    else
                    {
                        column.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps text in every visible column. When there are between 1 and 14 visible columns it
        /// also sets widths; with 15 or more, widths are left as they are. For example, if
        /// ActualWidth is 1000 and 4 columns are visible, defaultColWidth is 250 and
        /// extendedColWidth is (250 - 25) / 4 = 56 by integer division, so each column without a
        /// saved width gets 306.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetColumnSize(List<ColumnInfo> columnDetails = null)
        {
            Tracer.LogEntrace();
            int numberofVisibleColumns = 0;
            //Get no of Visible Columns
            foreach (Telerik.Windows.Controls.GridViewColumn column in dgvReports.Columns)
            {
                if (column.IsVisible)
                {
                    numberofVisibleColumns++;
                    column.TextWrapping = TextWrapping.Wrap;
                }
            }
            //Get column size from the available width
            int defaultColWidth = 0;
            if (numberofVisibleColumns > 0 && numberofVisibleColumns < 15)
            {
                defaultColWidth = Convert.ToInt32(ActualWidth / numberofVisibleColumns);
                // The extra width is an integer share of one column's width minus 25, which adds a
                // little padding to each column.
                int extendedColWidth = (defaultColWidth - 25) / numberofVisibleColumns;
                foreach (Telerik.Windows.Controls.GridViewColumn column in dgvReports.Columns)
                {
                    //Set only if visible columns
                    if (column.DisplayIndex != 0 && column.GetType() != typeof(DataGridCheckBoxColumn) && column.IsVisible)
                    {
                        // Saved column names are matched to the grid's UniqueName without regard
                        // to case.
                        ColumnInfo colDetails = columnDetails != null ?
                                    columnDetails.FirstOrDefault(x => x.ColumnName.ToLower() == column.UniqueName.ToLower()) : null;

                        Telerik.Windows.Controls.GridViewDataColumn resultColumn = (Telerik.Windows.Controls.GridViewDataColumn)column;
                        // A saved width of 1 or less counts as unset, and the computed default is
                        // used instead.
                        if (colDetails != null && colDetails.Width > 1)
                        {
                            resultColumn.Width = colDetails.Width;
                        }
                        else
                        {
                            resultColumn.Width = new Telerik.Windows.Controls.GridViewLength(defaultColWidth + extendedColWidth);
                        }
                    }
                }
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Customizes columns while the grid generates them, but only for Activity reports.
        /// ExecStatus becomes a check box cell with its own filter and cannot be grouped. Columns
        /// listed in DateOnlyColumns use the short date format "{0:d}", so no time is shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dgvReports_AutoGeneratingColumn(object sender, Telerik.Windows.Controls.GridViewAutoGeneratingColumnEventArgs e)
        {
            if (reportData.Report.Target.Equals("Activity"))
            {
                if (e.Column.UniqueName == "ExecStatus")
                {
                    Telerik.Windows.Controls.GridViewDataColumn colCheckbox = ((Telerik.Windows.Controls.GridViewDataColumn)e.Column);
                    colCheckbox.IsGroupable = false;
                    colCheckbox.FilteringControl = (Telerik.Windows.Controls.GridView.IFilteringControl)new Filters.CheckBoxFilterControl();
                    colCheckbox.CellTemplate = (DataTemplate)FindResource("checkboxTemplate");
                }
                else
                {
                    // Not showing the time in date only columns, only the date
                    if (DateOnlyColumns.Contains(e.Column.UniqueName.ToLower(), StringComparer.OrdinalIgnoreCase))
                    {
                        ((Telerik.Windows.Controls.GridViewDataColumn)e.Column).DataFormatString = "{0:d}";
                    }
                }
            }
        }

        /// <summary>
        /// Records the keys of expanded groups in expandedGroups, compared as strings, so group
        /// expansion can be restored after a refresh. An expanded group is added only if its key is
        /// not already present; a collapsed group is removed by key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dgvReports_GroupRowIsExpandedChanged(object sender, Telerik.Windows.Controls.GridView.GroupRowEventArgs e)
        {
            try
            {
                //Maintain Expanding and collapsing group when refreshing report
                if (e.Row.IsExpanded && !expandedGroups.Where(x => x.Key.ToString() == e.Row.Group.Key.ToString()).Any())
                {
                    expandedGroups.Add(e.Row.Group);
                }
                else if (!e.Row.IsExpanded)
                {
                    IGroup groupToRemove = expandedGroups.Where(x => x.Key.ToString() == e.Row.Group.Key.ToString()).First();
                    if (groupToRemove != null)
                    {
                        expandedGroups.Remove(groupToRemove);
                    }
                }
            }
            catch
            {
                // Don't do anything, just continue app normal flow, in case there was issue with the expend\collapse
            }

        }

        /// <summary>
        /// Runs the custom action named in the button's Tag. The Gantt chart and calendar dialogs
        /// receive the grid itself, and SharePlan receives the IDs of the selected tasks. An
        /// unknown tag does nothing. The records check only tests that data and items are present;
        /// it does not require any rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnCustomAction_Click(object sender, RoutedEventArgs e)
        {
            if (reportData != null && reportData.Data != null && dgvReports.Items != null)
            {
                string CustomActionName = ((Button)sender).Tag.ToString();
                if (CustomActionName == "GanttChart")
                {
                    //Gantt Chart code
                    Planner.UtilityUI.GanttChart GanttChartPage = new Planner.UtilityUI.GanttChart(Scope, dgvReports);
                    GanttChartPage.ShowDialog();
                }
                else if (CustomActionName == "SharePlan")
                {
                    List<string> ids = GetSelectedTaskIds(dgvReports);
                    Planner.UtilityUI.ShareUI ShareUIWin = new Planner.UtilityUI.ShareUI(Scope, ids);
                    ShareUIWin.ShowDialog();
                }
                else if (CustomActionName == "CalendarView")
                {
                    //Calendar View code-CVC
                    Planner.UtilityUI.CalendarView calendarView = new Planner.UtilityUI.CalendarView(Scope, dgvReports, false);
                    calendarView.ShowDialog();
                }
                else if (CustomActionName == "TimeLineView")
                {
                    //Calendar View in timeline mode
                    Planner.UtilityUI.CalendarView calendarView = new Planner.UtilityUI.CalendarView(Scope, dgvReports, true);
                    calendarView.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show("No records found to perform custom action.", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Maps a ribbon command string to an action. Prefixes are tested in order and the first
        /// match wins, so a new command must not begin with an earlier prefix. The return value is
        /// null except for Save, which returns the result of SaveReport.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object DoRibbonAction(string action)
        {
            object ret = null;

            // "AutoRefresh" does not start with "Refresh", so the two commands never collide.
            if (action.StartsWith("Refresh"))
            {
                //Refresh report
                StartReportGeneration(new ReportStartOptions());
            }
            else if (action.StartsWith("AutoRefresh"))
            {
                // Stop the Background thread for auto refresh if any
                if (generateReportThread != null)
                {
                    // The previous generation thread is stopped first so that two background runs
                    // do not update the grid at once.
                    generateReportThread.Abort();
                }

                // Run the background therad
                StartReportGeneration(new ReportStartOptions() { Refresh = true, KeepView = true });
            }
            else if (action.StartsWith("Action:"))
            {
                //You can click on Action button or by clicking on select Action
                ActionSettings aSetting = ActionSettings.GetActionSetting(action.Replace("Action:", ""));
                // Actions that need user input must be listed in the report's SupportedActions or
                // SupportedEditActions, compared without regard to case. Actions that need no
                // input run on any report.
                if (aSetting.IsInputRequired &&
                    !CurrentReport.SupportedActions.Contains(aSetting.ActionName, StringComparer.OrdinalIgnoreCase) &&
                    !CurrentReport.SupportedEditActions.Contains(aSetting.ActionName, StringComparer.OrdinalIgnoreCase))
                {
                    MessageBox.Show("Selected action is not supported in report: " + CurrentReport.ReportName + ".", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                else
                {
                    DoThisAction(aSetting);
                }
            }
            else if (action.StartsWith("ExportAs"))
            {
                //Export as
                action = action.Replace("ExportAs", "").ToLower();

                // The prefix is removed and the rest lowercased, so "ExportAsExcel" becomes
                // "excel". A format not listed here does nothing.
                if (action == "excel")
                {
                    exMIExcel_Click(null, null);
                }
                else if (action == "pdf")
                {
                    exMIPDF_Click(null, null);
                }
                else if (action == "html5")
                {
                    exMIHTML_Click(null, null);
                }
                else if (action == "csv")
                {
                    exMICSV_Click(null, null);
                }
            }
            else if (action.StartsWith("Save"))
            {
                //Save View
                TextInputHelper sView = new TextInputHelper("Save View", "View name");
                // The view name is taken only when the dialog returns true; cancelling leaves
                // tbViewName and the return value unchanged.
                bool? result = sView.ShowDialog();
                if (result != null && (bool)result)
                {
                    tbViewName.Text = sView.Result;
                    ret = SaveReport();
                }
            }
            else if (action.StartsWith("AddRemoveColumn"))
            {
                btAddorRemove_Click(null, null);
            }
            else if (action.StartsWith("Print"))
            {
                btnPrint_Click(null, null);
            }
            else if (action.StartsWith("Send"))
            {
                btnSendReport_Click(null, null);
            }
            else
            {
                // Names without a prefix are compared exactly. Advanced settings can skip the
                // browser extension check before the browser is started at
                // AdvancedSettings.EdgeAppLocation.
                var ps = AdvancedSettings.Load();
                if (action == "GanttChart")
                {
                    // When the setting ShowGanttChart is on, the built-in Gantt dialog is used and
                    // no browser or extension check takes place.
                    if (PM_AdvancedSettings.Load().ShowGanttChart)
                    {
                        Planner.UtilityUI.GanttChart Win = new Planner.UtilityUI.GanttChart(Scope, dgvReports);
                        Win.ShowDialog();
                    }
                    else
                    {
                        try
                        {
                            // If the extension is missing, the user is asked and the browser opens
                            // its extension page only on Yes. Any failure to check or start the
                            // browser is reported in an error box.
                            if (ps.SkipGanttExtInstallCheck || GingerEx.Utilities.NetworkUtil.IsMSEdgeGanttExtensionInstalled())
                            {
                                System.Diagnostics.Process.Start(@AdvancedSettings.EdgeAppLocation, "--new-window http://schedule/");
                            }
                            else
                            {
                                if (MessageBox.Show("It looks you don't have Gantt chart extension in current MS edge, do you want to proceed with installation?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    System.Diagnostics.Process.Start(@AdvancedSettings.EdgeAppLocation, "edge://extensions/?id=nmokhikodnenkpkebmjgdbjppdlhgmfm");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Failed to find Gantt Chart.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        }
                    }
                }
                else if (action == "PowerBI")
                {
                    try
                    {
                        if (ps.SkipPowerBIExtInstallCheck || GingerEx.Utilities.NetworkUtil.IsMSEdgePowerBIExtensionInstalled())
                        {
                            System.Diagnostics.Process.Start(@AdvancedSettings.EdgeAppLocation, "--new-window http://app.powerbi.com/");
                        }
                        else
                        {
                            if (MessageBox.Show("It looks you don't have Power BI extension in current MS edge, do you want to proceed with installation?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                System.Diagnostics.Process.Start(@AdvancedSettings.EdgeAppLocation, "edge://extensions/?id=appgocplghinjddichmeamddckeehdpj");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Failed to find Gantt Chart.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                else if (action == "Planner")
                {
                    try
                    {
                        if (ps.SkipPMExtInstallCheck || GingerEx.Utilities.NetworkUtil.IsMSEdgePMExtensionInstalled())
                        {
                            System.Diagnostics.Process.Start(@AdvancedSettings.EdgeAppLocation, "--new-window http://tasks.office.com/");
                        }
                        else
                        {
                            if (MessageBox.Show("It looks you don't have MS Project extension in current MS edge, do you want to proceed with installation?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                System.Diagnostics.Process.Start(@AdvancedSettings.EdgeAppLocation, "edge://extensions/?id=bhimlobpmjihalblnfmkkahdnibdpcgd");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Failed to find Gantt Chart.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    //chek whether there are records in report before generating
                    if (reportData != null && reportData.Data != null && dgvReports.Items != null)
                    {
                        if (action == "CalendarView" || action == "TimeLineView")
                        {
                            //Show calendar view
                            Planner.UtilityUI.CalendarView Win = new Planner.UtilityUI.CalendarView(Scope, dgvReports, action == "TimeLineView");
                            Win.ShowDialog();
                        }
                    }
                    else
                    {
                        MessageBox.Show("No records found to perform custom action.", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Opens the column picker with the grid's current columns, or with null when nothing is
        /// bound. Accepted columns are saved to the named view if one exists; otherwise they are
        /// stored as the user's columns for this report. The report is then regenerated with the
        /// view kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btAddorRemove_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                List<string> columns = dgvReports.ItemsSource != null ? RadGridUtil.GetColumnDetails(dgvReports).Select(x => x.ColumnName).ToList() : null;
                AddRemoveColumn addRemoveCol = new AddRemoveColumn(CurrentReport.ReportID, CurrentReport.Target, columns);
                bool? result = addRemoveCol.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    bool refresh = false;
                    // Comment sync is switched on only when a comment column is newly added and
                    // sync is off. Only then does refresh become true, so the data is fetched
                    // again and the new columns get values.
                    if (columns == null || (!columns.Contains("PlannerCommentsCount") && !columns.Contains("TaskModifiedCommentRequired")))
                    {
                        if (addRemoveCol.SelectedColumns.Contains("PlannerCommentsCount") || addRemoveCol.SelectedColumns.Contains("TaskModifiedCommentRequired"))
                        {
                            PM_AdvancedSettings ps = PM_AdvancedSettings.Load();
                            if (!ps.SyncTaskComments)
                            {
                                ps.SyncTaskComments = true;
                                PM_AdvancedSettings.Save(ps);
                                refresh = true;
                            }
                        }
                    }
                    //Save columns
                    if (lbView.Text != "Default View")
                    {
                        ReportViewInfo viewDetails = ReportViewInfo.GetViewDetail(CurrentReport.ReportID, lbView.Text);
                        if (viewDetails != null)
                        {
                            viewDetails.SetNewColumnDetails(addRemoveCol.SelectedColumns);
                            ReportViewInfo.Save(viewDetails);
                        }
                        else
                        {
                            UserReportColumn.SavedReportColumns(CurrentReport.ReportID, addRemoveCol.SelectedColumns);
                        }
                    }
                    else
                    {
                        UserReportColumn.SavedReportColumns(CurrentReport.ReportID, addRemoveCol.SelectedColumns);
                    }
                    //Refresh report
                    if (reportData != null)
                    {
                        // The report is regenerated only if data was already loaded, so changing
                        // columns before the first run does not start generation.
                        StartReportGeneration(new ReportStartOptions() { Refresh = refresh, KeepView = true });
                    }
                }
            }
            else
            {
                MessageBox.Show("No records found to add or remove columns.", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btActions_Click(object sender, RoutedEventArgs e)
        {
            // Opens the actions context menu; a menu item click then reaches tsmiAction_Click.
            cmsActions.IsOpen = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void llActionHelp_Click(object sender, EventArgs e)
        {
            Image llActionHelp = (Image)sender;
            // The help file path is the Metadata folder under the executing path, followed by
            // WebHelpFiles and the file name stored in the image's Tag.
            HelpTextControl HTC = new HelpTextControl(System.IO.Path.Combine(StringResolver.ExecutingPath, "Metadata") + @"/WebHelpFiles/" + llActionHelp.Tag.ToString());
            HTC.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btQuickAction_Click(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            // Quick action buttons store the action name in their Tag, and it is looked up in
            // ActionSettings. Unlike the ribbon path, no check against the report's supported
            // actions is made here.
            ActionSettings aSetting = ActionSettings.GetActionSetting(b.Tag.ToString());
            DoThisAction(aSetting);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tsmiAction_Click(object sender, EventArgs e)
        {
            // Menu items store the ActionSettings object itself in their Tag, so no lookup is
            // needed.
            MenuItem m = (MenuItem)sender;
            DoThisAction((ActionSettings)m.Tag);
        }
    }
}
