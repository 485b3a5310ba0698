/*
 * Hosts a report grid and runs report generation in the background. The constructor themes the
 * Telerik grid, hooks its column and group events, and binds a new ReportViewerModel that holds
 * the report. InitilizeReportContols resets the grid, status text and flags, then builds two
 * context menus from the report's supported actions. The actions are filtered by scope, grouped by
 * category and then flattened. The generate, sync and populate entry points choose
 * ReportStartOptions and call StartReportGeneration, which packs positional arguments into a list
 * and runs GenerateReport on an STA worker thread. The worker fills reportData and posts status
 * changes and the view refresh back to the UI dispatcher.
 */
using GingerEx.ExchAudit;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using PlannerAddIn.BE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using Telerik.Windows.Data;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : UserControl
    {

        /// <summary>
        /// Reassigned on the worker thread in GenerateReport, first to an empty instance and then
        /// to the generator's result. The UI-thread view refresh is queued only after that
        /// assignment.
        /// </summary>
        private GingerEx.Reports.ReportDetailData reportData = null;
        private DataView dgvReportData = null;
        GingerEx.GingerExReport _currentReport;
        /// <summary>
        /// The report this control renders. The constructor sets it together with
        /// RV_Model.CurrentReport. The worker does not read this property; it gets the same object
        /// as element 3 of its inputs list.
        /// </summary>
        private GingerEx.GingerExReport CurrentReport
        {
            // NoInlining keeps the JIT from inlining this accessor. The same attribute is on every
            // member of this class.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _currentReport;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _currentReport = value;
            }
        }

        /// <summary>
        /// May be null. When it is, InitilizeReportContols adds no scope-filtered action to either
        /// menu and skips the sync-time lookup, but Scope is still passed to the worker as element
        /// 0.
        /// </summary>
        public GingerEx.Settings.ScopeConfig Scope;
        ReportViewerModel _rvmodel;
        public ReportViewerModel RV_Model
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _rvmodel;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _rvmodel = value;
            }
        }
        public const string text_Search = "Search...";
        public const string text_Clear = "Clear";
        public const string text_DefaultView = "Select View";
        ContextMenu cmsActions = new ContextMenu();
        ContextMenu cmsEditActions = new ContextMenu();
        public List<Dictionary<string, string>> SelectedObjects = new List<Dictionary<string, string>>();
        public List<string> Description = new List<string>();
        List<IGroup> expandedGroups = new List<IGroup>();

        /// <summary>
        /// InitializeComponent must run first because dgvReports and the other named controls are
        /// created by it. Before the constructor body runs, the dispatcher field initializer has
        /// already read Application.Current.MainWindow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReportViewer(GingerEx.Settings.ScopeConfig scope, GingerEx.GingerExReport report)
        {

            InitializeComponent();
            StyleManager.SetTheme(dgvReports, new Telerik.Windows.Controls.Office2016Theme());
            Scope = scope;

            //dgvReports foramt
            dgvReports.IsLocalizationLanguageRespected = false;
            // Hooked before any ItemsSource is assigned, so every column the grid generates passes
            // through the handler.
            dgvReports.AutoGeneratingColumn += dgvReports_AutoGeneratingColumn;
            expandedGroups = new List<IGroup>();
            dgvReports.GroupRowIsExpandedChanged += dgvReports_GroupRowIsExpandedChanged;

            // The model is created and given the report before it becomes the DataContext, so the
            // first bindings already see the report.
            RV_Model = new ReportViewerModel();
            CurrentReport = RV_Model.CurrentReport = report;
            this.DataContext = RV_Model;
        }


        /// <summary>
        /// Arguments handed to the worker by reference as element 7 of its inputs list.
        /// InitilizeReportContols replaces it with an empty list.
        /// </summary>
        private List<GingerEx.GExArgument> ReportInput = new List<GingerEx.GExArgument>();
        /// <summary>
        /// Resets the grid for CurrentReport and rebuilds both context menus. It must run before
        /// generation so that flags such as doubleClickAction and isbtImportCsvVisible match the
        /// current report.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitilizeReportContols()
        {
            ReportInput = new List<GingerEx.GExArgument>();

            // Detaches the previous report's rows before the new layout is set up.
            dgvReports.ItemsSource = null;

            // Only Planner plan reports show the sync panel here. The text is the last sync time
            // of the first required target, converted to local time, or a fixed label when no time
            // is recorded. RequiredTargets must hold at least one entry.
            if (CurrentReport.Target == GingerEx.Utilities.Target.PlannerPlan.ToString())
            {
                tb_Status.Visibility = Visibility.Visible;
                spSync.Visibility = Visibility.Visible;
                if (Scope != null)
                {
                    DateTime? syncTime = GingerEx.Settings.GEReportTask.GetReportTaskSyncTime(Scope.OrganizationName, CurrentReport.RequiredTargets[0]);
                    tb_Status.Text = syncTime == null ? GingerEx.Constants.LastSyncDateTime : GingerEx.Constants.LastSyncOn + syncTime.Value.ToLocalTime().ToString();
                }
            }

            lbNoOfRecords.Text = GingerEx.Constants.NoRecords;

            // These flags are reset before the action loops, so the loops recompute them from
            // scratch for each report.
            isAddOrRemoveVisible = CurrentReport.AddRemoveColumnEnable;
            isbtImportCsvVisible = false;
            doubleClickAction = null;
            // Runs before the menus are built, with reportData still holding whatever the last run
            // produced.
            UpdateViewSource();

            // Refresh conext menu items
            cmsActions.Items.Clear();
            if (CurrentReport.SupportedActions.Count > 0)
            {
                // Action names with no ActionSettings entry are dropped. GetActionSetting is
                // called twice for each kept name.
                IEnumerable<ActionSettings> actions = CurrentReport.SupportedActions
                    .Where(a => ActionSettings.GetActionSetting(a) != null)
                    .Select(a => ActionSettings.GetActionSetting(a));
                foreach (ActionSettings action in actions)
                {
                    // if we have an action configured as double click action
                    // we should save it to assign doubleclick event to grid rows
                    if (doubleClickAction == null && action.IsDoubleClickAction)
                    {
                        doubleClickAction = action;
                    }

                    // Once true, the flag stays true. It becomes true when any action's
                    // ObjectIDColumn equals the email-address constant. This is checked before the
                    // scope filter, so actions that are filtered out still count.
                    isbtImportCsvVisible = isbtImportCsvVisible ? isbtImportCsvVisible : action.ObjectIDColumn.Equals(GingerEx.Constants.EmailAddress);

                    if (Scope != null)
                    {
                        // Scope filter: the action is listed if the viewer's scope is YOURSELF, if
                        // the action's own scope is YOURSELF, or if both scopes match. For
                        // example, a viewer scope and an action scope that differ, with neither
                        // being YOURSELF, drop the action.
                        if (Scope.ScopeType == GingerEx.Utilities.ScopeType.YOURSELF || action.ScopeType == GingerEx.Utilities.ScopeType.YOURSELF || Scope.ScopeType == action.ScopeType)
                        {
                            // The Delete action is listed only when the viewer's scope is
                            // YOURSELF, even if it passed the scope filter.
                            if (action.ActionName.Equals(GingerEx.Constants.Delete) == false || Scope.ScopeType == GingerEx.Utilities.ScopeType.YOURSELF)
                            {
                                MenuItem mi = new MenuItem();
                                mi.Header = action.ActionName;
                                // The click handler reads the chosen ActionSettings from Tag.
                                mi.Tag = action;
                                mi.Click += tsmiAction_Click;

                                if (string.IsNullOrEmpty(action.Category))
                                {
                                    cmsActions.Items.Add(mi);
                                }
                                else
                                {
                                    // Looks for an existing category header so that actions
                                    // sharing a Category end up under one parent item. Every
                                    // top-level item is a MenuItem at this point, so the cast in
                                    // the foreach holds.
                                    MenuItem mc = null;
                                    foreach (MenuItem miItem in cmsActions.Items)
                                    {
                                        if (miItem.Header.Equals(action.Category))
                                        {
                                            mc = miItem;
                                            break;
                                        }
                                    }
                                    if (mc == null)
                                    {
                                        mc = new MenuItem();
                                        mc.Header = action.Category;
                                        cmsActions.Items.Add(mc);
                                    }
                                    mc.Items.Add(mi);
                                }
                            }
                        }
                    }
                }

                // if only 1 category then put all items under main categories, remove the category
                foreach (MenuItem itemMc in cmsActions.Items.Cast<MenuItem>().ToList())
                {
                    // Any top-level category with exactly one child is replaced by that child,
                    // which is appended at the end of the menu. For example, category A with one
                    // action and B with two become A's action plus B. Plain action items have no
                    // children and stay untouched.
                    if (itemMc.Items.Count == 1)
                    {
                        cmsActions.Items.Remove(itemMc);
                        object o = itemMc.Items[0];
                        itemMc.Items.Remove(o);
                        cmsActions.Items.Add(o);
                    }
                }
                // if only 1 category then put all sub items under main categories, remove the category
                if (cmsActions.Items.Count == 1)
                {
                    // If a single category is all that remains and it holds more than one item,
                    // its children are moved up to the top level. For example, a lone category
                    // with three actions becomes three top-level items.
                    MenuItem itemMc = (MenuItem)cmsActions.Items[0];
                    if (itemMc.Items.Count > 1)
                    {
                        cmsActions.Items.Remove(itemMc);

                        foreach (MenuItem mi in itemMc.Items.Cast<MenuItem>().ToList())
                        {
                            itemMc.Items.Remove(mi);
                            cmsActions.Items.Add(mi);
                        }
                    }
                }
            }

            //Edit in Cells Clear context menu and add edit columns with drop down 
            cmsEditActions.Items.Clear();
            if (CurrentReport.SupportedEditActions.Count > 0)
            {
                // The grid's own context menu is the edit-actions menu, but only when edit actions
                // exist. Otherwise it is cleared in the else branch below.
                dgvReports.ContextMenu = cmsEditActions;
                IEnumerable<ActionSettings> actions = CurrentReport.SupportedEditActions
                    .Where(a => ActionSettings.GetActionSetting(a) != null)
                    .Select(a => ActionSettings.GetActionSetting(a));
                foreach (ActionSettings action in actions)
                {
                    // if we have an action configured as double click action
                    // we should save it to assign doubleclick event to grid rows
                    if (doubleClickAction == null && action.IsDoubleClickAction)
                    {
                        // Only reached when no supported action was flagged, so an edit action can
                        // become the double-click action only in that case.
                        doubleClickAction = action;
                    }
                    if (Scope != null)
                    {
                        // Same scope and Delete rules as the supported-actions menu above.
                        if (Scope.ScopeType == GingerEx.Utilities.ScopeType.YOURSELF || action.ScopeType == GingerEx.Utilities.ScopeType.YOURSELF || Scope.ScopeType == action.ScopeType)
                        {
                            if (action.ActionName.Equals(GingerEx.Constants.Delete) == false || Scope.ScopeType == GingerEx.Utilities.ScopeType.YOURSELF)
                            {
                                MenuItem mi = new MenuItem();
                                mi.Header = action.ActionName;
                                // Unlike the supported-actions menu, Tag wraps the ActionSettings
                                // in a List<object> for tsmiEditAction_Click.
                                mi.Tag = new List<object> { action };
                                mi.Click += tsmiEditAction_Click;

                                if (string.IsNullOrEmpty(action.Category))
                                {
                                    cmsEditActions.Items.Add(mi);
                                }
                                else
                                {
                                    MenuItem mc = null;
                                    foreach (MenuItem miItem in cmsEditActions.Items)
                                    {
                                        if (miItem.Header.Equals(action.Category))
                                        {
                                            mc = miItem;
                                            break;
                                        }
                                    }
                                    if (mc == null)
                                    {
                                        mc = new MenuItem();
                                        mc.Header = action.Category;
                                        cmsEditActions.Items.Add(mc);
                                    }
                                    mc.Items.Add(mi);
                                }
                            }
                        }
                    }
                }

                // if only 1 category then put all items under main categories, remove the category
                foreach (MenuItem itemMc in cmsEditActions.Items.Cast<MenuItem>().ToList())
                {
                    // Same flattening as above, applied to the edit menu: single-child categories
                    // are unwrapped first, then a lone category is dissolved.
                    if (itemMc.Items.Count == 1)
                    {
                        cmsEditActions.Items.Remove(itemMc);
                        object o = itemMc.Items[0];
                        itemMc.Items.Remove(o);
                        cmsEditActions.Items.Add(o);
                    }
                }
                // if only 1 category then put all sub items under main categories, remove the category
                if (cmsEditActions.Items.Count == 1)
                {
                    MenuItem itemMc = (MenuItem)cmsEditActions.Items[0];
                    if (itemMc.Items.Count > 1)
                    {
                        cmsEditActions.Items.Remove(itemMc);

                        foreach (MenuItem mi in itemMc.Items.Cast<MenuItem>().ToList())
                        {
                            itemMc.Items.Remove(mi);
                            cmsEditActions.Items.Add(mi);
                        }
                    }
                }
            }
            else
            {
                dgvReports.ContextMenu = null;
            }


            // Add the export action to both context menus when the report supports it
            if (CurrentReport.SupportedActions.Contains(GingerEx.Constants.Export, StringComparer.OrdinalIgnoreCase)
                || CurrentReport.SupportedEditActions.Contains(GingerEx.Constants.Export, StringComparer.OrdinalIgnoreCase))
            {
                // Export is matched case-insensitively in either list. It is appended after
                // flattening, to both menus, and in both cases it is routed to tsmiAction_Click
                // with the bare ActionSettings as Tag.
                GingerEx.ExchAudit.ActionSettings action = GingerEx.ExchAudit.ActionSettings.GetActionSetting(GingerEx.Constants.Export);
                if (action != null)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = action.ActionName;
                    mi.Tag = action;
                    mi.Click += tsmiAction_Click;
                    cmsActions.Items.Add(mi);

                    MenuItem ei = new MenuItem();
                    ei.Header = action.ActionName;
                    ei.Tag = action;
                    ei.Click += tsmiAction_Click;
                    cmsEditActions.Items.Add(ei);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReportViewerWpfStyle(GingerEx.Utilities.Feature feature)
        {
            // Sets the search icon and tooltip text on the bound model.
            RV_Model.SearchImage = ValtaDex.Properties.Resources.view;
            RV_Model.SearchTag = "Search Grid";

            StackPanel sp = new StackPanel();
            sp.Orientation = System.Windows.Controls.Orientation.Horizontal;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btStop_Click(object sender, RoutedEventArgs e)
        {
            // The thread is null until the first generation starts. Once it has been set, it keeps
            // referring to the last worker started.
            if (generateReportThread != null)
            {
                generateReportThread.Abort();
            }
            // Called directly because the worker swallows ThreadAbortException and posts no stop
            // update of its own.
            OnReportGenerationStop();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            // The bulk-edit report is never re-synced from this button. The ID is compared as a
            // string.
            if (CurrentReport.ReportID.ToString() != GingerEx.Constants.BulkEditReportId)
            {
                // The result of the plan check is ignored here. A sync always refreshes and keeps
                // the current view.
                CheckIfPlansSelectedForPlannerTask();
                StartReportGeneration(new ReportStartOptions() { Refresh = true, KeepView = true });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_TurboSync_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Behaves the same as btnSync_Click: the bulk-edit report is excluded, and the run
            // always refreshes and keeps the view.
            if (CurrentReport.ReportID.ToString() != GingerEx.Constants.BulkEditReportId)
            {
                CheckIfPlansSelectedForPlannerTask();
                StartReportGeneration(new ReportStartOptions() { Refresh = true, KeepView = true });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btnGenerate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // When the plan check returns true, inputs are reloaded without a refresh. Otherwise
            // the run both refreshes and reloads inputs.
            if (CheckIfPlansSelectedForPlannerTask())
            {
                StartReportGeneration(new ReportStartOptions() { ReloadInput = true });
            }
            else
            {
                StartReportGeneration(new ReportStartOptions() { Refresh = true, ReloadInput = true });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopulateReport()
        {
            // Uses the same option choice as btnGenerate_Click, for callers outside this control.
            if (CheckIfPlansSelectedForPlannerTask())
            {
                StartReportGeneration(new ReportStartOptions() { ReloadInput = true });
            }
            else
            {
                StartReportGeneration(new ReportStartOptions() { Refresh = true, ReloadInput = true });
            }
        }
        Thread generateReportThread;
        /// <summary>
        /// Captured from the main window when the control is constructed. The worker uses it to
        /// post status changes to the UI thread.
        /// </summary>
        Dispatcher dispatcher = Application.Current.MainWindow.Dispatcher;
        List<string> DateOnlyColumns = new List<string>();
        bool isAddOrRemoveVisible = true;
        bool isbtImportCsvVisible = true;
        GingerEx.ExchAudit.ActionSettings doubleClickAction;

        /// <summary>
        /// Validates inputs on the UI thread, then starts a new worker. It returns silently when
        /// LoadReportInputs reports failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartReportGeneration(ReportStartOptions rsoptions)
        {
            List<object> inputs = new List<object>();
            List<String> wdattrNames = new List<string>();

            try
            {
                if (LoadReportInputs(rsoptions.ReloadInput) == false)
                {
                    return;
                }

                string callSearchCommad = ResolveReportQuery();
                // Lets the generator push progress and partial data back through
                // UpdateReportStatus.
                GingerEx.Utilities.ReportCallBackInfo callBackInfo = new GingerEx.Utilities.ReportCallBackInfo()
                {
                    ReportControl = this,
                    ReportUpdateDelegate = UpdateReportStatus
                };
                GingerEx.Utilities.ReportOptions BULKeditdata = new GingerEx.Utilities.ReportOptions()
                {
                    IsSyncNow = rsoptions.Refresh,
                    CallBackInfo = callBackInfo,
                };

                // The order is a contract with GenerateReport, which reads by index: 0 scope, 1
                // query, 3 report, 4 refresh flag, 5 options, 7 inputs, 8 keep-view flag. Elements
                // 2 and 6 are not read there.
                inputs.Add(Scope);
                inputs.Add(callSearchCommad);
                inputs.Add(wdattrNames);
                inputs.Add(CurrentReport);
                inputs.Add(rsoptions.Refresh);
                inputs.Add(BULKeditdata);
                inputs.Add(GingerEx.Utilities.StringResolver.UtilityFeatures);
                inputs.Add(ReportInput);
                inputs.Add(rsoptions.KeepView);

                generateReportThread = new Thread(GenerateReport);
                // The worker runs in a single-threaded apartment.
                generateReportThread.SetApartmentState(ApartmentState.STA);
                generateReportThread.Start(inputs);
            }
            catch (Exception ex)
            {
                // Catches only setup failures on the UI thread. Exceptions inside the worker are
                // handled in GenerateReport.
                MessageBox.Show(Common.GetDetailedMsg(ex), GingerEx.Constants.GingerExAddInName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// Runs on the worker thread and touches UI controls only through the dispatcher. The start
        /// and generating status updates are queued at Send priority before any data is fetched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateReport(object inputs)
        {
            try
            {
                dispatcher.BeginInvoke(new System.Action(OnReportGenerationStart), DispatcherPriority.Send);
                dispatcher.BeginInvoke(new System.Action(OnReportGeneration), DispatcherPriority.Send);
                reportData = new GingerEx.Reports.ReportDetailData();
                List<object> reportInputs = (List<object>)inputs;
                GingerEx.Settings.ScopeConfig scopeDetail = (GingerEx.Settings.ScopeConfig)reportInputs[0];
                GingerEx.GingerExReport sr = (GingerEx.GingerExReport)reportInputs[3];
                List<GingerEx.GExArgument> reportinput = (List<GingerEx.GExArgument>)reportInputs[7];
                bool isrefresh = (bool)reportInputs[4];
                bool isKeepView = (bool)reportInputs[8];
                GingerEx.Utilities.ReportOptions BULKeditdata = (GingerEx.Utilities.ReportOptions)reportInputs[5];

                if (sr.IsPowershellReport == false)
                {
                    // Column names come from every saved view of the report, in the order the
                    // views list them.
                    List<ReportViewInfo> viewsOfThisReport = ReportViewInfo.LoadViews(sr.ReportID);
                    List<String> selectedAttrs = viewsOfThisReport.SelectMany(x => x.ColumnDetails.Select(y => y.Name)).ToList();

                    // If the views yield any names, the report's default columns are put first,
                    // then the view names are added with duplicates removed. For example, defaults
                    // [A,B] and view names [B,C,C] give [A,B,C]. If the views yield none, the list
                    // stays empty.
                    if (selectedAttrs.Count > 0)
                    {
                        //in some cases report views are created before some attributes used in report extraction are added... or report was added without attr be selected to be displayed
                        //so adding regular attributes reports to supplement
                        selectedAttrs = GingerEx.AttributeInfo.GetReportColumns(sr.ReportID, sr.Target).Union(selectedAttrs.Distinct()).ToList();
                    }

                    reportData = GingerEx.Reports.ReportGenerator.GetReportData(scopeDetail, sr, reportinput, selectedAttrs, BULKeditdata);
                }
                else
                {
                    // PowerShell reports are generated from the resolved query string in element 1
                    // instead of a column list.
                    reportData = GingerEx.Reports.ReportGenerator.GetPSReportData(scopeDetail, sr, reportinput, reportInputs[1].ToString());
                }

                // The stop status is queued at Send priority and the view refresh at Background
                // priority, so the status reset is processed before the grid is rebound.
                dispatcher.BeginInvoke(new System.Action(OnReportGenerationStop), DispatcherPriority.Send);
                // Set the source of the view in the context on the UI thread.
                MahApps.Metro.Controls.Extensions.BeginInvoke(this, new System.Action(() => UpdateViewSource(isKeepView)), DispatcherPriority.Background);
            }
            catch (ThreadAbortException)
            {
            }
            catch (BadImageFormatException)
            {

            }
            catch (Exception ex)
            {
                // Any other failure is logged, the stop status is posted, and a message box is
                // shown from the worker thread. The inner try logs failures of that reporting
                // itself.
                ElreVan.Utilities.Tracer.LogException(ex);
                try
                {
                    dispatcher.BeginInvoke(new System.Action(OnReportGenerationStop), DispatcherPriority.Send);
                    MessageBox.Show(Common.GetDetailedMsg(ex), GingerEx.Constants.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex1)
                {
                    ElreVan.Utilities.Tracer.LogException(ex1);
                }
            }
        }

        /// <summary>
        /// Disables Generate, shows the stop button and progress bar, and opens the status row to
        /// 30 pixels. SetProgressMessage relies on btn_Stop being visible.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReportGenerationStart()
        {
            tb_Status.Text = GingerEx.Constants.StatusStarting;
            btn_Generate.IsEnabled = false;
            spSync.Visibility = Visibility.Hidden;
            tb_Status.Visibility = Visibility.Visible;
            btn_Stop.Visibility = Visibility.Visible;
            pbStatus.Visibility = Visibility.Visible;
            rowStatus.Height = new GridLength(30);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReportGeneration()
        {
            tb_Status.Text = GingerEx.Constants.StatusGenerating;
        }

        /// <summary>
        /// Undoes OnReportGenerationStart and collapses the status row. The status text is written
        /// up to three times, and only the last write is shown: the sync time when Scope and the
        /// report exist, otherwise the fixed last-sync label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReportGenerationStop()
        {
            tb_Status.Text = GingerEx.Constants.StatusDone;
            btn_Generate.IsEnabled = true;
            tb_Status.Visibility = Visibility.Visible;
            btn_Stop.Visibility = Visibility.Hidden;
            spSync.Visibility = Visibility.Visible;
            pbStatus.Visibility = Visibility.Hidden;
            rowStatus.Height = new GridLength(0);
            tb_Status.Text = GingerEx.Constants.LastSyncDateTime;
            if (CurrentReport != null)
            {
                // PowerShell reports and the user, Planner and group resource targets hide both
                // the status text and the sync panel. Every other case shows them.
                if (CurrentReport.IsPowershellReport == true || (CurrentReport.Target.Equals(GingerEx.Utilities.Target.UserResources.ToString()) || CurrentReport.Target.Equals(GingerEx.Utilities.Target.PlannerResources.ToString()) || CurrentReport.Target.Equals(GingerEx.Utilities.Target.GroupResources.ToString())))
                {
                    tb_Status.Visibility = Visibility.Hidden;
                    spSync.Visibility = Visibility.Hidden;
                }
                else
                {
                    tb_Status.Visibility = Visibility.Visible;
                    spSync.Visibility = Visibility.Visible;
                }
            }
            else
            {
                tb_Status.Visibility = Visibility.Visible;
                spSync.Visibility = Visibility.Visible;
            }

            if (Scope != null && CurrentReport != null)
            {
                // Like the lookup in InitilizeReportContols, this reads RequiredTargets[0], so the
                // report needs at least one required target.
                DateTime? syncTime = GingerEx.Settings.GEReportTask.GetReportTaskSyncTime(Scope.OrganizationName, CurrentReport.RequiredTargets[0]);
                tb_Status.Text = syncTime == null ? GingerEx.Constants.LastSyncDateTime : GingerEx.Constants.LastSyncOn + syncTime.Value.ToLocalTime().ToString();
            }
        }

        /// <summary>
        /// Reached through the ReportUpdateDelegate given to the generator. Progress-only results
        /// update the text when they carry a message. Data results are forwarded to SetReportData.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateReportStatus(GingerEx.Utilities.ResultInfo resultInfo)
        {
            if (resultInfo.IsProgressMsg)
            {
                if (!string.IsNullOrEmpty(resultInfo.Message))
                {
                    this.SetProgressMessage(resultInfo.Message);
                }
            }
            else
            {
                if (resultInfo.ReportData != null)
                {
                    // A report named with the missing-attributes constant is passed on with both
                    // flags false and no progress text.
                    if (resultInfo.ReportData.Report.ReportName.Equals(GingerEx.Constants.MissingAtt))
                    {
                        SetReportData(resultInfo.Scope, resultInfo.ReportData, new List<string> { resultInfo.ReportData.Report.Description }, false, false);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(resultInfo.Message))
                            this.SetProgressMessage(GingerEx.Constants.LoadingRecords + resultInfo.ItemNo + GingerEx.Constants.OfTitle + resultInfo.TotalItems + "...");
                        else
                        {
                            this.SetProgressMessage(resultInfo.Message);
                        }
                        SetReportData(resultInfo.Scope, resultInfo.ReportData, new List<string> { resultInfo.ReportData.Report.Description }, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Status text changes only while the stop button is visible, that is, between the start
        /// and stop handlers. Progress messages that arrive after the stop are dropped, so they
        /// cannot overwrite the last-sync text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetProgressMessage(string status)
        {
            if (btn_Stop.Visibility == Visibility.Visible)
            {
                tb_Status.Text = status;
            }
        }

    }
}
