/*
 * Shows one report's rows in a RadGridView and lets the user search, filter, group, save and apply
 * named views, print, send or export rows, and run configured actions on them.
 * InitilizeReportContols must run first: it builds the action and edit menus and the visibility
 * flags that ReportViewerWpfStyle turns into the action bar, and SetReportData then binds the
 * DataTable and applies a kept, default or plain view. Most menu, button and double-click actions
 * go through DoThisAction or DoThisEditAction. These gather objects from the selected rows, open
 * the action dialogs, store the objects in SelectedObjects and call RefreshReport, whose loader
 * runs RefreshData before RefreshReportEventHandler asks the host to reload. Views are applied by
 * reordering the DataTable's own columns before rebinding, because the export helpers read cell
 * values by display position; expandedGroups carries the user's expanded groups across regrouping.
 */
using GingerEx;
using GingerEx.ExchAudit;
using GingerEx.Utilities;
using ValtaDex.Filters;
using ValtaDex.Planner.UtilityUI;
using ValtaDex.UtilityUI;
using ValtaDex.UtilityUI.ActionUI;
using ElreVan.Reports;
using ElreVan.Utilities;
using Microsoft.Win32;
using PlannerLib;
using PlannerAddIn.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using GridViewColumnCollection = Telerik.Windows.Controls.GridViewColumnCollection;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewerWpf.xaml
    /// </summary>
    public partial class ReportViewerWpf : UserControl
    {
        /// <summary>
        /// The last report result passed to SetReportData. Its Data table is what the grid binds
        /// to, what column reordering changes, and where the export code gets column types and the
        /// target. Most handlers check it for null and show the reload prompt instead of acting.
        /// </summary>
        GingerEx.Reports.ReportDetailData reportData;
        /// <summary>
        /// The DataView currently bound to the grid. SearchData and the clear branch of
        /// btnSearch_Click write its RowFilter, so it is set again each time ItemsSource is rebound
        /// to the table's DefaultView.
        /// </summary>
        DataView dgvReportData;
        GingerEx.GingerExReport currentReport;
        GingerEx.GingerExReport CurrentReport
        {
            get
            {
                return currentReport;
            }
            set
            {
                currentReport = value;
            }
        }
        /// <summary>
        /// Scope handed to every action, dialog, licence check and refresh; both
        /// InitilizeReportContols and SetReportData replace it.
        /// </summary>
        GingerEx.Settings.ScopeConfig Scope;

        /// <summary>
        /// These texts also serve as the state stored in btnSearch.Tag: text_Search means the next
        /// click searches, and text_Clear means the next click clears the row filter.
        /// </summary>
        public const string text_Search = "Search...";
        public const string text_Clear = "Clear";
        /// <summary>
        /// Label shown in lbView when no named view is applied. btSaveView_Click refuses it as a
        /// name, and btAddorRemove_Click uses it to decide whether to save columns into a view or
        /// as user report columns.
        /// </summary>
        public const string text_DefaultView = "Select View";

        /// <summary>
        /// Menu opened by the Actions button. cmsEditActions below is the grid's right-click menu
        /// and is attached only when the report has edit actions; InitilizeReportContols rebuilds
        /// both.
        /// </summary>
        ContextMenu cmsActions = new ContextMenu();
        ContextMenu cmsEditActions = new ContextMenu();

        /// <summary>
        /// Objects the last action worked on. RefreshReport reads this field, not a local, when it
        /// hands objects to RefreshData, so the action paths assign it before refreshing.
        /// </summary>
        public List<Dictionary<string, string>> SelectedObjects = new List<Dictionary<string, string>>();

        /// <summary>
        /// Lines passed as the description block of exported files. Export works on a copy, so the
        /// trial notice is never added here.
        /// </summary>
        public List<string> Description = new List<string>();

        /// <summary>
        /// Groups the user has expanded, at most one per key, kept so ApplyView can expand them
        /// again after the grid is regrouped.
        /// </summary>
        List<IGroup> expandedGroups = new List<IGroup>();

        /// <summary>
        /// Raised after an action or a column change so the host can reload the report; only
        /// btAddorRemove_Click sets EventArgsExt.SyncNow.
        /// </summary>
        internal event EventHandler<EventArgsExt> RefreshReportEventHandler;

        /// <summary>
        /// Flags computed by InitilizeReportContols and read by ReportViewerWpfStyle, so the style
        /// method has to run after the initialiser for the buttons to match the report.
        /// </summary>
        bool isAddOrRemoveVisible = true;
        bool isbtActionVisible = true;
        bool isbtImportCsvVisible = true;

        /// <summary>
        /// First action, normal actions before edit actions and each in list order, whose
        /// IsDoubleClickAction is set; a left double click on a row runs it. Null turns
        /// double-click handling off.
        /// </summary>
        GingerEx.ExchAudit.ActionSettings doubleClickAction = null;

        public ReportViewerWpf()
        {
            InitializeComponent();
            dgvReports.IsLocalizationLanguageRespected = false;
            // Hooked before any data is bound so the special columns are set up as they are
            // generated; the handler reads reportData, which SetReportData sets before it assigns
            // ItemsSource.
            dgvReports.AutoGeneratingColumn += dgvReports_AutoGeneratingColumn;
            expandedGroups = new List<IGroup>();
            this.dgvReports.GroupRowIsExpandedChanged += dgvReports_GroupRowIsExpandedChanged;
        }

        /// <summary>
        /// Resets the viewer for a new report and rebuilds both action menus from SupportedActions
        /// and SupportedEditActions. TOOLBAR_ACTION is held back from both loops and appended at
        /// the end. An action gets an entry only when a scope is given and the scope types match,
        /// and entries with a Category go into a submenu of that name, which is flattened
        /// afterwards.
        /// </summary>
        public void InitilizeReportContols(GingerEx.GingerExReport report, GingerEx.Settings.ScopeConfig scope)
        {
            CurrentReport = report;
            Scope = scope;
            // Unbinds the previous report's rows so they are not shown under the new report's
            // menus before SetReportData runs.
            dgvReports.ItemsSource = null;
            this.lbNoOfRecords.Text = Constants.text_NoOfRecords;

            // Flags start from their hidden state and are switched on below as matching actions
            // are found.
            this.isAddOrRemoveVisible = CurrentReport.AddRemoveColumnEnable;
            this.isbtActionVisible = false;
            this.isbtImportCsvVisible = false;
            this.doubleClickAction = null;
            // Loads the new report's saved views into the views list; it reads CurrentReport, so
            // it has to follow the assignment above.
            UpdateViewSource();

            // Cleared even when the new report has no actions, so no entries from the previous
            // report survive.
            cmsActions.Items.Clear();
            if (report.SupportedActions.Count > 0)
            {
                isbtActionVisible = true;
                foreach (string item in report.SupportedActions.Where(a => !a.Equals(ActionSettings.TOOLBAR_ACTION, StringComparison.OrdinalIgnoreCase)))
                {
                    GingerEx.ExchAudit.ActionSettings actionsetting = GingerEx.ExchAudit.ActionSettings.GetActionSetting(item);
                    if (actionsetting != null)
                    {
                        if (doubleClickAction == null && actionsetting.IsDoubleClickAction)
                        {
                            doubleClickAction = actionsetting;
                        }
                        // The import button appears when any supported action identifies objects
                        // by the Key column. This check runs before the scope test, so an action
                        // that scope hides from the menu still counts.
                        if (isbtImportCsvVisible == false)
                        {
                            isbtImportCsvVisible = actionsetting.ObjectIDColumn.Equals("Key");
                        }

                        if (scope != null)
                        {
                            // Scope rule: a scope of All sees every action, an action of All is
                            // seen by every scope, and otherwise the two types must be equal. With
                            // a null scope no menu entries are added at all.
                            if (scope.ScopeType == ScopeType.All || actionsetting.ScopeType == ScopeType.All || scope.ScopeType == actionsetting.ScopeType)
                            {
                                // The add/remove columns action is listed only when the scope type
                                // is All.
                                if (actionsetting.ActionName.Equals(ActionSettings.ADDREMOVECOLUMNSBUTTON) == false || scope.ScopeType == ScopeType.All)
                                {
                                    MenuItem actionItem = new MenuItem();
                                    actionItem.Header = actionsetting.ActionName;
                                    // The Tag carries the setting itself; tsmiAction_Click casts
                                    // it straight back.
                                    actionItem.Tag = actionsetting;
                                    actionItem.Click += new RoutedEventHandler(tsmiAction_Click);
                                    if (string.IsNullOrEmpty(actionsetting.Category))
                                    {
                                        cmsActions.Items.Add(actionItem);
                                    }
                                    else
                                    {
                                        MenuItem actionCategory = null;
                                        // Submenus are matched by header text, so all actions with
                                        // the same Category share one submenu. Every top-level
                                        // item is a MenuItem, which the foreach cast depends on.
                                        foreach (MenuItem menuItem in cmsActions.Items)
                                        {
                                            if (menuItem.Header.Equals(actionsetting.Category))
                                            {
                                                actionCategory = menuItem;
                                                break;
                                            }
                                        }
                                        if (actionCategory == null)
                                        {
                                            actionCategory = new MenuItem();
                                            actionCategory.Header = actionsetting.Category;
                                            cmsActions.Items.Add(actionCategory);
                                        }
                                        actionCategory.Items.Add(actionItem);
                                    }
                                }
                            }
                        }
                    }
                }
                // Flattening pass over a copied list, since items are moved. A submenu with
                // exactly one child is replaced by that child, which goes to the end. Example:
                // actions x(A), y(B), w (no category), z(B) give [A{x}, B{y,z}, w]; after this
                // pass the menu is [B{y,z}, w, x]. Plain entries have no children and stay put.
                foreach (MenuItem categoryMenuIterm in cmsActions.Items.Cast<MenuItem>().ToList())
                {
                    if (categoryMenuIterm.Items.Count == 1)
                    {
                        cmsActions.Items.Remove(categoryMenuIterm);
                        object obj = categoryMenuIterm.Items[0];
                        categoryMenuIterm.Items.Remove(obj);
                        cmsActions.Items.Add(obj);
                    }
                }
                // When everything ended up in one submenu with several entries, its children are
                // lifted to the top level so the menu does not open onto a single category.
                if (cmsActions.Items.Count == 1)
                {
                    MenuItem categoryMenuIterm = (MenuItem)cmsActions.Items[0];
                    if (categoryMenuIterm.Items.Count > 1)
                    {
                        cmsActions.Items.Remove(categoryMenuIterm);
                        foreach (MenuItem childMenu in categoryMenuIterm.Items.Cast<MenuItem>().ToList())
                        {
                            categoryMenuIterm.Items.Remove(childMenu);
                            cmsActions.Items.Add(childMenu);
                        }
                    }
                }
            }

            cmsEditActions.Items.Clear();
            if (report.SupportedEditActions.Count > 0)
            {
                // The grid gets a right-click menu only when the report has edit actions;
                // otherwise it is set to null below.
                dgvReports.ContextMenu = cmsEditActions;
                foreach (string item in report.SupportedEditActions.Where(a => !a.Equals(ActionSettings.TOOLBAR_ACTION, StringComparison.OrdinalIgnoreCase)))
                {
                    GingerEx.ExchAudit.ActionSettings actionsetting = GingerEx.ExchAudit.ActionSettings.GetActionSetting(item);
                    if (actionsetting != null)
                    {
                        if ((this.doubleClickAction == null) && actionsetting.IsDoubleClickAction)
                        {
                            this.doubleClickAction = actionsetting;
                        }

                        if (scope != null)
                        {
                            if (scope.ScopeType == ScopeType.All || actionsetting.ScopeType == ScopeType.All || scope.ScopeType == actionsetting.ScopeType)
                            {
                                if (actionsetting.ActionName.Equals(ActionSettings.ADDREMOVECOLUMNSBUTTON) == false || scope.ScopeType == ScopeType.All)
                                {
                                    MenuItem actionItem = new MenuItem();
                                    actionItem.Header = actionsetting.ActionName;
                                    // Edit entries wrap the setting in a one-element list and
                                    // tsmiEditAction_Click unwraps element 0, so each Tag shape
                                    // must stay paired with its handler.
                                    actionItem.Tag = new List<object> { actionsetting };
                                    actionItem.Click += new RoutedEventHandler(tsmiEditAction_Click);
                                    if (string.IsNullOrEmpty(actionsetting.Category))
                                    {
                                        cmsEditActions.Items.Add(actionItem);
                                    }
                                    else
                                    {
                                        MenuItem actionCategory = null;
                                        foreach (MenuItem menuItem in cmsEditActions.Items)
                                        {
                                            if (menuItem.Header.Equals(actionsetting.Category))
                                            {
                                                actionCategory = menuItem;
                                                break;
                                            }
                                        }
                                        if (actionCategory == null)
                                        {
                                            actionCategory = new MenuItem();
                                            actionCategory.Header = actionsetting.Category;
                                            cmsEditActions.Items.Add(actionCategory);
                                        }
                                        actionCategory.Items.Add(actionItem);
                                    }
                                }
                            }
                        }
                    }
                }

                // Same flattening as for cmsActions, applied to the edit menu.
                foreach (MenuItem categoryMenuIterm in cmsEditActions.Items.Cast<MenuItem>().ToList())
                {
                    if (categoryMenuIterm.Items.Count == 1)
                    {
                        cmsEditActions.Items.Remove(categoryMenuIterm);
                        object obj = categoryMenuIterm.Items[0];
                        categoryMenuIterm.Items.Remove(obj);
                        cmsEditActions.Items.Add(obj);
                    }
                }

                if (cmsEditActions.Items.Count == 1)
                {
                    MenuItem categoryMenuIterm = (MenuItem)cmsEditActions.Items[0];
                    if (categoryMenuIterm.Items.Count > 1)
                    {
                        cmsEditActions.Items.Remove(categoryMenuIterm);
                        foreach (MenuItem childMenu in categoryMenuIterm.Items.Cast<MenuItem>().ToList())
                        {
                            categoryMenuIterm.Items.Remove(childMenu);
                            cmsEditActions.Items.Add(childMenu);
                        }
                    }
                }

            }
            else
            {
                dgvReports.ContextMenu = null;
            }

            // TOOLBAR_ACTION listed in either collection becomes one extra entry at the end of
            // each menu, added after flattening so it never lands in a submenu. Both entries use
            // tsmiAction_Click with the setting as a direct Tag, not the list form the other edit
            // entries use.
            if (report.SupportedActions.Contains(ActionSettings.TOOLBAR_ACTION, StringComparer.OrdinalIgnoreCase) ||
            report.SupportedEditActions.Contains(ActionSettings.TOOLBAR_ACTION, StringComparer.OrdinalIgnoreCase))
            {
                GingerEx.ExchAudit.ActionSettings tooBarAction = GingerEx.ExchAudit.ActionSettings.GetActionSetting(ActionSettings.TOOLBAR_ACTION);
                if (tooBarAction != null)
                {
                    MenuItem actItem = new MenuItem();
                    actItem.Header = tooBarAction.ActionName;
                    actItem.Tag = tooBarAction;
                    actItem.Click += new RoutedEventHandler(tsmiAction_Click);
                    cmsActions.Items.Add(actItem);

                    MenuItem editActItem = new MenuItem();
                    editActItem.Header = tooBarAction.ActionName;
                    editActItem.Tag = tooBarAction;
                    editActItem.Click += new RoutedEventHandler(tsmiAction_Click);
                    cmsEditActions.Items.Add(editActItem);
                }
            }
        }

        /// <summary>
        /// Builds the action bar in pnlactionleft from the flags set by InitilizeReportContols,
        /// plus buttons that depend on the feature. Each call adds another StackPanel to
        /// pnlactionleft.
        /// </summary>
        public void ReportViewerWpfStyle(GingerEx.Utilities.Feature feature)
        {
            // The search button starts in its search state: view icon and Tag text_Search.
            imgSearch.Source = ImageConverter.convertBitToBitmap(Properties.Resources.view);
            btnSearch.Tag = text_Search;

            // action group
            StackPanel sp = new StackPanel();
            sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
            Button button = new Button();
            button.Height = 23;
            button.Width = 65;
            button.Margin = new Thickness(0, 0, 0, 0);

            StackPanel childsp = new StackPanel();
            childsp.Orientation = System.Windows.Controls.Orientation.Horizontal;

            Image img = new Image();
            img.Height = 13;
            img.Width = 15;
            BitmapImage bitmapImageChange = ImageConverter.convertBitToBitmap(Properties.Resources.navigate_right);
            img.Source = bitmapImageChange;
            TextBlock childtext = new TextBlock();
            childtext.Text = Constants.text_Actions;
            childtext.Margin = new Thickness(5, 0, 0, 0);
            childsp.Children.Add(childtext);
            childsp.Children.Add(img);

            button.Content = childsp;
            button.ContextMenu = cmsActions;
            // Right-clicking the Actions button does not open its menu; btActions_Click opens
            // cmsActions on a left click instead.
            button.SetValue(ContextMenuService.IsEnabledProperty, false);
            button.Visibility = this.isbtActionVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            button.Click += btActions_Click;
            sp.Children.Add(button);

            // The import button is built only when some action uses Key as its object id, because
            // btnCSV_Click matches CSV rows to grid rows through the Key column.
            if (this.isbtImportCsvVisible)
            {
                Button importCSV = new Button();
                importCSV.Height = 23;
                importCSV.Width = 125;
                importCSV.Margin = new Thickness(3, 0, 0, 0);
                importCSV.Content = new TextBlock() { Text = Constants.text_ImportCSVbutton };
                importCSV.Click += btnCSV_Click;
                importCSV.Visibility = this.isbtImportCsvVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                sp.Children.Add(importCSV);
            }

            // Planning adds three quick-action buttons. Each Tag is both the action name
            // btQuickAction_Click looks up and, on the paired help icon, the help file name
            // llActionHelp_Click opens.
            if (feature == Feature.Planning)
            {
                Button btWeekPlan = new Button();
                btWeekPlan.Height = 23;
                btWeekPlan.Width = 120;
                btWeekPlan.Content = new TextBlock() { Text = GlobalTexts.WeekPlan };
                btWeekPlan.Click += btQuickAction_Click;
                btWeekPlan.Tag = "WeekPlan";

                Image imgHelp1 = new System.Windows.Controls.Image();
                imgHelp1.Cursor = System.Windows.Input.Cursors.Help;
                imgHelp1.Margin = new Thickness(5, 0, 0, 0);
                imgHelp1.Source = ImageConverter.convertBitToBitmap(Properties.Resources.help);
                imgHelp1.Height = 15;
                imgHelp1.Width = 15;
                imgHelp1.Tag = "WeekPlan";
                imgHelp1.MouseDown += llActionHelp_Click;

                Button btAssignToUser = new Button();
                btAssignToUser.Height = 23;
                btAssignToUser.Width = 138;
                btAssignToUser.Margin = new Thickness(5, 0, 0, 0);
                btAssignToUser.Content = new TextBlock() { Text = GlobalTexts.AssignToUser };
                btAssignToUser.Click += btQuickAction_Click;
                btAssignToUser.Tag = "AssignToUser";

                Image imgHelp2 = new Image();
                imgHelp2.Tag = "AssignToUser";
                imgHelp2.Margin = new Thickness(5, 0, 0, 0);
                imgHelp2.Source = ImageConverter.convertBitToBitmap(Properties.Resources.help);

                imgHelp2.Cursor = System.Windows.Input.Cursors.Help;

                imgHelp2.Height = 15;
                imgHelp2.Width = 15;
                imgHelp2.MouseDown += llActionHelp_Click;

                Button btReOrder = new Button();
                btReOrder.Height = 23;
                btReOrder.Width = 120;
                btReOrder.Margin = new Thickness(5, 0, 0, 0);
                btReOrder.Content = new TextBlock() { Text = "Re-Order" };
                btReOrder.Click += btQuickAction_Click;
                btReOrder.Tag = "ReOrder";

                Image imgHelp3 = new System.Windows.Controls.Image();
                imgHelp3.Margin = new Thickness(5, 0, 0, 0);
                imgHelp3.Source = ImageConverter.convertBitToBitmap(Properties.Resources.help);
                imgHelp3.Cursor = System.Windows.Input.Cursors.Help;
                imgHelp3.Height = 15;
                imgHelp3.Width = 15;
                imgHelp3.MouseDown += llActionHelp_Click;
                imgHelp3.Tag = "ReOrder";

                sp.Children.Add(btWeekPlan);
                sp.Children.Add(imgHelp1);
                sp.Children.Add(btAssignToUser);
                sp.Children.Add(imgHelp2);
                sp.Children.Add(btReOrder);
                sp.Children.Add(imgHelp3);
            }
            else if (feature == Feature.JIRA_Report && CurrentReport != null)
            {
                // These buttons appear only when the report target equals the JiraItems target
                // text; Gantt, Share, Calendar and Scheduler also need the report query to contain
                // Jira_Report_GantChart_Query.
                if (CurrentReport.Target == GingerEx.Utilities.Target.JiraItems.ToString())
                {
                    Button btETW = new Button();
                    btETW.Height = 23;
                    btETW.Width = 70;
                    btETW.Margin = new Thickness(5, 0, 0, 0);
                    btETW.Content = new TextBlock() { Text = Constants.text_ImportButton };
                    btETW.Click += BtETWpf_Click;

                    Button btSyncAll = new Button();
                    btSyncAll.Height = 23;
                    btSyncAll.Width = 70;
                    btSyncAll.Margin = new Thickness(5, 0, 0, 0);
                    btSyncAll.Content = new TextBlock() { Text = "Sync All" };
                    btSyncAll.Click += btQuickAction_Click;
                    btSyncAll.Tag = "Sync All";

                    // GetCustomActionButton tags each button with its text, which
                    // btnCustomAction_Click switches on; the last argument widens the icon to 19
                    // for the two calendar buttons.
                    Button btGantt = GetCustomActionButton("Gantt", "Gantt", Properties.Resources.chart_bar);
                    Button btShare = GetCustomActionButton("Share", "Share", Properties.Resources.share);
                    Button btCalendar = GetCustomActionButton("Calendar", "Calendar", Properties.Resources.calendar, 19);
                    Button btScheduler = GetCustomActionButton("Scheduler", "Scheduler", Properties.Resources.timeline_view_16, 19);

                    sp.Children.Add(btETW);
                    sp.Children.Add(btSyncAll);
                    if (CurrentReport.Query.Contains(GingerEx.General.Jira_Report_GantChart_Query))
                    {
                        sp.Children.Add(btGantt);
                        sp.Children.Add(btShare);
                        sp.Children.Add(btCalendar);
                        sp.Children.Add(btScheduler);
                    }
                }
            }

            pnlactionleft.Children.Add(sp);
        }

        /// <summary>
        /// Binds a new report result and restores a view. With rows present it keeps the current
        /// grid state (isKeepView, only when something is already bound), applies the report's
        /// default saved view, or falls back to the plain table, then sizes columns, clears the
        /// selection and updates the count. With no rows it empties the grid and, unless this is a
        /// callback, tells the user why.
        /// </summary>
        public void SetReportData(GingerEx.Settings.ScopeConfig scope, GingerEx.Reports.ReportDetailData reportdata, List<string> description, bool isCallBack, bool isKeepView = false)
        {
            // A callback is ignored when new data came in and the viewer already shows rows.
            // Example: a callback arriving while the grid holds 20 rows returns here untouched;
            // the same callback while the current table has 0 rows goes on and replaces it.
            if (isCallBack && reportdata != null && reportData != null && reportData.Data.Rows.Count > 0)
            {
                return;
            }
            Scope = scope;
            Description = description;
            reportData = reportdata;
            if (reportData != null)
            {
                pnl_GridOptions.Visibility = System.Windows.Visibility.Visible;
                pnlactionleft.Visibility = System.Windows.Visibility.Visible;
                if (reportData.Data.Rows.Count > 0)
                {
                    RadGridUtil.ResolveDataSource(reportData.Data, reportData.Report.Target);
                    lbNoRecords.Visibility = System.Windows.Visibility.Collapsed;
                    List<ColumnInfo> columnDetails = new List<ColumnInfo>();
                    if (isKeepView == true && dgvReportData != null && dgvReports.ItemsSource != null)
                    {
                        // Layout, filters and search text are read back from the grid before
                        // ApplyView rebinds it, so the user's current view survives the data swap.
                        var currentView = RadGridUtil.GetCurrentViewSettings(CurrentReport, lbView.Text, dgvReports, tbSearch.Text);
                        string message = "";
                        ApplyView(currentView, out message);
                        columnDetails = currentView.ColumnDetails;
                    }
                    else
                    {
                        // A fresh load starts with no remembered expanded groups.
                        expandedGroups = new List<IGroup>();
                        ReportViewInfo view = ReportViewInfo.GetDefaultViewDetail(CurrentReport.ReportID, CurrentReport.ReportName);
                        if (view != null)
                        {
                            string message = "";
                            ApplyView(view, out message);
                            columnDetails = view.ColumnDetails;
                        }
                        else
                        {
                            // Plain path: order the table columns to the report's column list
                            // before rebinding so the generated grid columns follow it, then hide
                            // the columns not in the list.
                            ReorderVisibleColumns(null);
                            ClearView();
                            dgvReports.ItemsSource = null;
                            dgvReports.ItemsSource = reportData.Data.DefaultView;
                            dgvReportData = reportData.Data.DefaultView;
                            SetVisibleColumns(null);
                        }
                    }
                    // Saved widths from the applied view take precedence; the plain path passes an
                    // empty list, so every column gets the computed default.
                    SetColumnSize(columnDetails);
                    dgvReports.UnselectAll();
                    SetNoOfRowsCount();
                }
                else
                {
                    // Empty result: the count label is reset and the grid unbound, while the grid
                    // options and action bar stay visible.
                    lbNoOfRecords.Text = Constants.text_NoOfRecords;
                    dgvReports.ItemsSource = null;
                    lbNoRecords.Visibility = System.Windows.Visibility.Visible;
                    if (isCallBack == false)
                    {
                        // A licence message carried by the data takes priority over the generic
                        // no-records note; callbacks show neither.
                        if (!string.IsNullOrEmpty(reportData.LicenseMessage))
                        {
                            MessageBox.Show(reportData.LicenseMessage, "License Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show("No record found based on current selection. Please modify selection and try again.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the named DataTable columns to the front in list order and leaves the rest after
        /// them in their old relative order. Example: table [A,B,C,D] with list [C,A] ends as
        /// [C,A,B,D]. A null or empty list falls back to the report's stored column list, names the
        /// table lacks are skipped because the DataColumnCollection name indexer returns null for
        /// them, and nothing happens when the report disables column add/remove.
        /// </summary>
        private void ReorderVisibleColumns(List<string> columns = null)
        {
            if (CurrentReport.AddRemoveColumnEnable)
            {
                columns = (columns == null || columns.Count() == 0) ? GingerEx.AttributeInfo.GetReportColumns(CurrentReport.ReportID, CurrentReport.Target) : columns;
                if (columns != null && columns.Count > 0)
                {
                    // The ordinal counter advances only for columns that exist, so positions stay
                    // packed from 0.
                    int column = 0;
                    foreach (string item in columns)
                    {
                        DataColumn dc = reportData.Data.Columns[item];
                        if (dc != null)
                        {
                            dc.SetOrdinal(column++);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows grid columns whose UniqueName is in the list and hides the rest; columns with an
        /// empty UniqueName are always shown. A null or empty list falls back to the report's
        /// stored columns, as in ReorderVisibleColumns.
        /// </summary>
        private void SetVisibleColumns(List<string> columns = null)
        {
            if (CurrentReport.AddRemoveColumnEnable)
            {
                columns = (columns == null || columns.Count() == 0) ? GingerEx.AttributeInfo.GetReportColumns(CurrentReport.ReportID, CurrentReport.Target) : columns;
                foreach (GridViewColumn dgvc in dgvReports.Columns)
                {
                    if (!string.IsNullOrEmpty(dgvc.UniqueName) && !columns.Contains(dgvc.UniqueName))
                    {
                        dgvc.IsVisible = false;
                    }
                    else
                    {
                        dgvc.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each visible data column a width: a saved width above 1 when columnDetails has its
        /// name, otherwise an equal share of the control width. It acts only when 1 to 14 columns
        /// are visible; with none or with 15 or more the widths are left as they are. Example:
        /// ActualWidth 1000 and 4 visible columns give 250, plus (250 - 25) / 4 = 56 by integer
        /// division, so 306 each.
        /// </summary>
        private void SetColumnSize(List<ColumnInfo> columnDetails = null)
        {
            ElreVan.Utilities.Tracer.LogEntrace();

            int columnCount = 0;
            foreach (GridViewColumn dgvc in dgvReports.Columns)
            {
                if (dgvc.IsVisible)
                {
                    columnCount += 1;
                }
            }

            var defaultGridWidth = 0;
            if (columnCount > 0 && columnCount < 15)
            {
                defaultGridWidth = Convert.ToInt32((this.ActualWidth) / columnCount);

                //set columns width based on existing grid width after removing checkbox column and left over column
                //if the width of columns are less than total width then decide the remaining additional width by total columns count and divide it with (columnCount).
                //then again assign the remaining width into each column

                int leftoverDefaultWidth = (defaultGridWidth - 25) / columnCount;

                foreach (GridViewColumn column in dgvReports.Columns)
                {
                    // The column at display index 0 and check box columns are skipped; the cast
                    // below expects every other visible column to be a GridViewDataColumn.
                    if (column.DisplayIndex != 0 && (!column.GetType().Equals(typeof(DataGridCheckBoxColumn))) && (column.IsVisible))
                    {
                        var columnInfo = columnDetails != null ? columnDetails.FirstOrDefault(c => c.Name.Equals(column.UniqueName)) : null;
                        GridViewDataColumn col = (GridViewDataColumn)column;
                        if (columnInfo != null && columnInfo.Width > 1)
                        {
                            col.Width = columnInfo.Width;
                        }
                        else
                        {
                            col.Width = defaultGridWidth + leftoverDefaultWidth;
                        }
                    }
                }
            }

            ElreVan.Utilities.Tracer.LogExit();
        }

        /// <summary>
        /// Runs for each generated column and only changes PortfolioItems reports: IsEpic gets a
        /// check box template and check box filter and cannot be grouped, and the target's
        /// date-only columns use the short date format "d" so no time part shows.
        /// </summary>
        private void dgvReports_AutoGeneratingColumn(object sender, Telerik.Windows.Controls.GridViewAutoGeneratingColumnEventArgs e)
        {
            if (reportData.Report.Target.Equals("PortfolioItems"))
            {
                if (e.Column.UniqueName == "IsEpic")
                {
                    GridViewDataColumn column = (GridViewDataColumn)e.Column;
                    column.IsGroupable = false;
                    column.FilteringControl = new CheckBoxFilterControl();
                    column.CellTemplate = (DataTemplate)FindResource("CheckBoxTemplate");
                }
                else if (GingerEx.Database.TargetDetail.GetDateOnlyColumns(reportData.Report.Target).Contains(e.Column.UniqueName, StringComparer.OrdinalIgnoreCase))
                {
                    ((GridViewDataColumn)e.Column).DataFormatString = "d";
                }
            }
        }

        /// <summary>
        /// Keeps expandedGroups in step with the grid: an expanded group is added unless one with
        /// the same key is already stored, and a collapsed one is removed by key. Any exception,
        /// including First finding no stored match for a collapsed group, is swallowed, so a group
        /// toggle never surfaces an error.
        /// </summary>
        private void dgvReports_GroupRowIsExpandedChanged(object sender, GroupRowEventArgs e)
        {
            try
            {
                IGroup reqGroupToDel = null;

                if (e.Row.IsExpanded)
                {
                    if (!expandedGroups.Where(x => (x.Key == e.Row.Group.Key)).Any())
                    {
                        expandedGroups.Add(e.Row.Group);
                    }
                }
                else
                {
                    reqGroupToDel = expandedGroups.Where(x => (x.Key == e.Row.Group.Key)).First();
                    if (reqGroupToDel != null)
                    {
                        expandedGroups.Remove(reqGroupToDel);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispatches on the Tag set by GetCustomActionButton. Gantt, Calendar and Scheduler
        /// receive the grid itself; Share receives the Key values of the selected rows, or of all
        /// rows when none are selected. Calendar and Scheduler open the same window and differ only
        /// in its last flag.
        /// </summary>
        private void btnCustomAction_Click(object sender, RoutedEventArgs e)
        {
            if (reportData != null && reportData.Data != null && dgvReports.Items != null)
            {
                string customType = (sender as Button).Tag.ToString();
                if (customType == "Gantt")
                {
                    GanttChart ganttChart = new GanttChart(Scope, this.dgvReports);
                    ganttChart.ShowDialog();
                }
                else if (customType == "Share")
                {
                    List<string> selecteItemIds = GetSelectedTaskIds(dgvReports);
                    ShareUI shareUI = new ShareUI(Scope, selecteItemIds);
                    shareUI.ShowDialog();
                }
                else if (customType == "Calendar")
                {
                    CalendarView calendar1 = new CalendarView(Scope, this.dgvReports, false);
                    calendar1.ShowDialog();
                }
                else if (customType == "Scheduler")
                {
                    CalendarView calendar2 = new CalendarView(Scope, this.dgvReports, true);
                    calendar2.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show(Constants.text_ReloadReport, "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Opens the column chooser with the columns now in the grid, or null when nothing is
        /// bound. The choice is saved into the applied named view when one exists, otherwise as the
        /// user's report columns, and the host is then asked to reload.
        /// </summary>
        private void btAddorRemove_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentReport != null)
            {
                List<string> columns = dgvReports.ItemsSource != null ? RadGridUtil.GetColumnDetails(dgvReports).Select(x => x.Name).ToList() : null;
                ValtaDex.UtilityUI.AddRemoveColumn wnd = new ValtaDex.UtilityUI.AddRemoveColumn(CurrentReport.ReportID, CurrentReport.Target, columns);
                if (wnd.ShowDialog() == true)
                {
                    bool isSyncNeeded = false;
                    // SyncTaskComments is switched on when a description column is newly chosen,
                    // so the reload can fetch the text. A column counts as new only if neither
                    // description column was shown before, and SyncNow is requested only when the
                    // setting actually changed from off.
                    if (columns == null || (!columns.Contains(GingerEx.EntityFieldInfo.Flag_description_col_name) && !columns.Contains(GingerEx.EntityFieldInfo.Flag_descriptionHdr_col_name)))
                    {
                        if (wnd.SelectedColumns.Contains(GingerEx.EntityFieldInfo.Flag_description_col_name) || wnd.SelectedColumns.Contains(GingerEx.EntityFieldInfo.Flag_descriptionHdr_col_name))
                        {
                            PM_AdvancedSettings pmSettings = PM_AdvancedSettings.Load();
                            if (!pmSettings.SyncTaskComments)
                            {
                                pmSettings.SyncTaskComments = true;
                                PM_AdvancedSettings.Save(pmSettings);
                                isSyncNeeded = true;
                            }
                        }
                    }

                    // A view name in lbView that no longer has a saved view falls back to saving
                    // user report columns, the same as the default label.
                    if (lbView.Text != text_DefaultView)
                    {
                        ReportViewInfo view = ReportViewInfo.GetViewDetail(CurrentReport.ReportID, lbView.Text);
                        if (view != null)
                        {
                            view.SetNewColumnDetails(wnd.SelectedColumns);
                            ReportViewInfo.Save(view);
                        }
                        else
                        {
                            GingerEx.UserReportColumn.SavedReportColumns(CurrentReport.ReportID, wnd.SelectedColumns);
                        }
                    }
                    else
                    {
                        GingerEx.UserReportColumn.SavedReportColumns(CurrentReport.ReportID, wnd.SelectedColumns);
                    }

                    // No reload is requested while no data has been loaded; the saved columns
                    // apply on the next load.
                    if (reportData != null && RefreshReportEventHandler != null)
                    {
                        RefreshReportEventHandler(this, new EventArgsExt { SyncNow = isSyncNeeded });
                    }
                }
            }
            else
            {
                MessageBox.Show(Constants.text_ReloadReport, "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void btActions_Click(object sender, RoutedEventArgs e)
        {
            this.cmsActions.IsOpen = true;
        }

        /// <summary>
        /// Opens the help text for a quick action. The path is ExecutingPath combined with
        /// Settings\HelpText_, then Plan\ and the image's Tag, so the tag WeekPlan reads
        /// &lt;ExecutingPath&gt;\Settings\HelpText_Plan\WeekPlan.
        /// </summary>
        private void llActionHelp_Click(object sender, EventArgs e)
        {
            Image lb = (Image)sender;
            ValtaDex.UtilityUI.HelpTextControl help = new ValtaDex.UtilityUI.HelpTextControl(Path.Combine(GingerEx.Utilities.StringResolver.ExecutingPath, "Settings\\HelpText_") + "Plan\\" + lb.Tag.ToString());
            help.ShowDialog();
        }

        /// <summary>
        /// Looks the action up by the button Tag (WeekPlan, AssignToUser, ReOrder or Sync All) and
        /// runs it like a menu action.
        /// </summary>
        private void btQuickAction_Click(object sender, EventArgs e)
        {
            GingerEx.ExchAudit.ActionSettings actionsetting = GingerEx.ExchAudit.ActionSettings.GetActionSetting(((Button)sender).Tag.ToString());
            DoThisAction(actionsetting);
        }

        private void tsmiAction_Click(object sender, EventArgs e)
        {
            MenuItem button = (MenuItem)sender;
            DoThisAction((GingerEx.ExchAudit.ActionSettings)button.Tag);
        }

        /// <summary>
        /// Unwraps the one-element list Tag used by edit menu entries.
        /// </summary>
        private void tsmiEditAction_Click(object sender, EventArgs e)
        {
            MenuItem button = (MenuItem)sender;
            GingerEx.ExchAudit.ActionSettings actionsetting = (GingerEx.ExchAudit.ActionSettings)((List<object>)button.Tag)[0];
            DoThisAction(actionsetting);
        }

        /// <summary>
        /// Runs doubleClickAction on a left double click over a data row. The row is found among
        /// the clicked element's ancestors, so clicks on headers or empty space do nothing.
        /// Feature.JIRA_Report actions execute directly on that one row and refresh only if
        /// execution reports success; all others go through DoThisEditAction.
        /// </summary>
        private void dgvReports_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if ((this.doubleClickAction != null && e.ChangedButton == System.Windows.Input.MouseButton.Left))
            {
                System.Windows.FrameworkElement element = e.OriginalSource as FrameworkElement;
                if ((element != null))
                {
                    var row = element.ParentOfType<GridViewRow>();
                    if (row != null && row.Item != null)
                    {
                        List<Dictionary<string, string>> items = new List<Dictionary<string, string>>();
                        Dictionary<string, string> obj = GetSelectedObject(row.Item as DataRowView, this.doubleClickAction);
                        items.Add(obj);

                        if (this.doubleClickAction.Feature == Feature.JIRA_Report)
                        {
                            if (PlannerAction.ExecuteAction(this.Scope, this.doubleClickAction, items) && RefreshReportEventHandler != null)
                            {
                                RefreshReportEventHandler(this, new EventArgsExt());
                            }
                        }
                        else
                        {
                            DoThisEditAction(this.doubleClickAction, row.Item as DataRowView);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs an action on grid rows along one of three paths. Feature.JIRA_Report actions
        /// execute directly through PlannerAction; actions needing no input fetch their inputs,
        /// using the grid selection only for SYNCTASKSBUTTON, then open ActionPerformer and
        /// refresh; all other actions need loaded data and a non-empty selection, confirm, gather
        /// inputs, open ActionPerformer and refresh. The local SelectedObjects hides the public
        /// field of the same name, and the field is written only where shown.
        /// </summary>
        private bool DoThisAction(GingerEx.ExchAudit.ActionSettings actionSettings)
        {
            bool updated = false;

            List<Dictionary<string, string>> SelectedObjects = new List<Dictionary<string, string>>();
            List<object> requiredInputs = new List<object>();
            if (actionSettings.Feature == Feature.JIRA_Report)
            {
                SelectedObjects = GetWpfSelectedObjects(dgvReports, actionSettings);
                // For a non-bulk JIRA action with several rows selected, the action runs on the
                // first selected row only, after a notice is shown.
                if ((!actionSettings.IsBulkAction && SelectedObjects.Count > 1))
                {
                    SelectedObjects = new List<Dictionary<string, string>>() { SelectedObjects[0] };
                    MessageBox.Show("Selected action only supports single instance selection. First item out of selected items is considered for this action execution.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                if (PlannerAction.ExecuteAction(this.Scope, actionSettings, SelectedObjects) && RefreshReportEventHandler != null)
                {
                    RefreshReportEventHandler(this, new EventArgsExt());
                }
            }
            else if (!actionSettings.IsInputRequired)
            {
                if ((actionSettings.ActionName.Equals(GingerEx.ExchAudit.ActionSettings.SYNCTASKSBUTTON, StringComparison.OrdinalIgnoreCase)))
                {
                    SelectedObjects = GetWpfSelectedObjects(dgvReports, actionSettings);
                }
                // Element 0 of the returned list is the object list the action works on; an empty
                // result means there is nothing to do, so the method stops without refreshing.
                requiredInputs = ValtaDex.UtilityUI.ActionUI.ActionSettingsUtil.GetRequiredObjectSettings(Scope, actionSettings, SelectedObjects, null);
                if (requiredInputs.Count == 0)
                {
                    return false;
                }
                // The local and the field both take the objects, because RefreshReport reads the
                // field.
                this.SelectedObjects = SelectedObjects = (List<Dictionary<string, string>>)requiredInputs[0];

                this.Cursor = System.Windows.Input.Cursors.IBeam;

                ValtaDex.UtilityUI.ActionPerformer wnd = new ValtaDex.UtilityUI.ActionPerformer(this.Scope, actionSettings, SelectedObjects, requiredInputs);
                wnd.ShowDialog();

                this.Cursor = System.Windows.Input.Cursors.Arrow;

                RefreshReport(actionSettings);
            }
            else
            {
                if (CurrentReport == null)
                {
                    MessageBox.Show(Constants.text_ReloadReport, "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (reportData != null && reportData.Data != null)
                {
                    SelectedObjects = GetWpfSelectedObjects(dgvReports, actionSettings);
                    if (SelectedObjects.Count > 0)
                    {
                        // A row gives an empty dictionary when its table has none of the id
                        // column, Hidden. columns or input columns, so an empty first entry is
                        // treated like no selection.
                        if (SelectedObjects[0].Keys.Count > 0)
                        {
                            if (!actionSettings.IsBulkAction && SelectedObjects.Count > 1)
                            {
                                SelectedObjects = new List<Dictionary<string, string>>() { SelectedObjects[0] };
                                MessageBox.Show("Selected action only supports single instance selection. First item out of selected items is considered for this action execution.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            // TOOLBAR_ACTION skips confirmation and ActionPerformer and goes
                            // straight to the refresh, where RefreshData reloads the report data
                            // for the objects.
                            if (!actionSettings.ActionName.Equals(GingerEx.ExchAudit.ActionSettings.TOOLBAR_ACTION))
                            {
                                if (!actionSettings.IsCustomAction)
                                {
                                    // Custom actions skip this confirmation. The modal lists the
                                    // objects and may hand back a shorter list, which is why the
                                    // count is checked again below; cancelling stops without a
                                    // refresh.
                                    string message = string.IsNullOrEmpty(actionSettings.ConfirmMsg) ? ("Are you sure you want to " + actionSettings.ActionName + " selected Object(s) ?") : actionSettings.ConfirmMsg;
                                    ValtaDex.UtilityUI.ActionUI.MessageListModal modal = new ValtaDex.UtilityUI.ActionUI.MessageListModal(SelectedObjects, message, null);
                                    if (modal.ShowDialog() == true)
                                    {
                                        SelectedObjects = modal.GetUpdatedObj();
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }

                                if (SelectedObjects.Count == 0)
                                {
                                    MessageBox.Show("Please select atleast one item from report.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return false;
                                }

                                List<object> inputParams = new List<object>();
                                requiredInputs = ValtaDex.UtilityUI.ActionUI.ActionSettingsUtil.GetRequiredObjectSettings(Scope, actionSettings, SelectedObjects, inputParams);

                                // For these four actions the inputs helper may rebuild the object
                                // list, and its element 0 then replaces the selection passed to
                                // ActionPerformer.
                                if (actionSettings.ActionName.Equals(ActionSettings.SENDMAILBUTTON) || actionSettings.ActionName.Equals(ActionSettings.ADDREMOVECOLUMNSBUTTON) || actionSettings.ActionName.Equals(ActionSettings.THISPIT_BUTTON) || actionSettings.ActionName.Equals(ActionSettings.PIT_ENDED_BUTTON))
                                {
                                    if (requiredInputs.Count > 0)
                                    {
                                        SelectedObjects = (List<Dictionary<string, string>>)requiredInputs[0];
                                    }
                                }

                                if (requiredInputs.Count == 0)
                                {
                                    return false;
                                }

                                this.Cursor = System.Windows.Input.Cursors.IBeam;

                                ValtaDex.UtilityUI.ActionPerformer wnd = new ValtaDex.UtilityUI.ActionPerformer(this.Scope, actionSettings, SelectedObjects, requiredInputs);
                                wnd.ShowDialog();
                                // After OPENMAILBUTTON, objects returned by UpdateNewUPNObjects
                                // are appended, so the refresh includes them.
                                if (actionSettings.ActionName == GingerEx.ExchAudit.ActionSettings.OPENMAILBUTTON)
                                {
                                    SelectedObjects.AddRange(ValtaDex.UtilityUI.ActionUI.ActionSettingsUtil.UpdateNewUPNObjects(SelectedObjects, requiredInputs).ToArray());
                                }
                                this.Cursor = System.Windows.Input.Cursors.Arrow;
                            }
                            this.SelectedObjects = SelectedObjects;

                            RefreshReport(actionSettings);
                        }
                        else
                        {
                            MessageBox.Show("Please select atleast one row to perform this action.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please select atleast one row to perform this action.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show(Constants.text_ReloadReport, "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            return updated;
        }

        /// <summary>
        /// Single-row counterpart of DoThisAction, used for double clicks. Custom actions stop when
        /// the row gives an empty dictionary, confirmation appears only when ConfirmMsg is set, and
        /// inputs come from GetEditObjectSettings for that row, with SENDMAILBUTTON able to swap in
        /// the list from element 0. TOOLBAR_ACTION skips all of this and only refreshes.
        /// </summary>
        private bool DoThisEditAction(GingerEx.ExchAudit.ActionSettings actionSettings, DataRowView currentRow)
        {
            bool updated = false;
            List<Dictionary<string, string>> selectedObjects = new List<Dictionary<string, string>>();

            Dictionary<string, string> SelectedObject = GetSelectedObject(currentRow, actionSettings);

            if (actionSettings.IsCustomAction && SelectedObject.Keys.Count == 0)
            {
                MessageBox.Show("No match found for objects you selected in existing report data.Please reload data and try again.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return updated;
            }
            selectedObjects.Add(SelectedObject);

            if ((!actionSettings.ActionName.Equals(GingerEx.ExchAudit.ActionSettings.TOOLBAR_ACTION)) && selectedObjects.Count > 0)
            {
                if (!string.IsNullOrEmpty(actionSettings.ConfirmMsg))
                {
                    string message = actionSettings.ConfirmMsg;
                    ValtaDex.UtilityUI.ActionUI.MessageListModal modal = new ValtaDex.UtilityUI.ActionUI.MessageListModal(selectedObjects, message, null);
                    if (modal.ShowDialog() == true)
                    {
                        selectedObjects = modal.GetUpdatedObj();
                    }
                    else
                    {
                        return false;
                    }
                }

                List<object> requiredInputs = ValtaDex.UtilityUI.ActionUI.ActionSettingsUtil.GetEditObjectSettings(Scope, actionSettings, SelectedObject);

                if (actionSettings.ActionName.Equals(ActionSettings.SENDMAILBUTTON) && requiredInputs.Count > 0)
                {
                    selectedObjects = (List<Dictionary<string, string>>)requiredInputs[0];
                }

                if (requiredInputs.Count == 0)
                {
                    return false;
                }

                ValtaDex.UtilityUI.ActionPerformer wnd = new ValtaDex.UtilityUI.ActionPerformer(this.Scope, actionSettings, selectedObjects, requiredInputs);
                wnd.ShowDialog();
                if (actionSettings.ActionName == GingerEx.ExchAudit.ActionSettings.OPENMAILBUTTON)
                {
                    selectedObjects.AddRange(ValtaDex.UtilityUI.ActionUI.ActionSettingsUtil.UpdateNewUPNObjects(selectedObjects, requiredInputs).ToArray());
                }
            }

            // Set before refreshing because RefreshReport passes the field to RefreshData.
            this.SelectedObjects = selectedObjects;

            RefreshReport(actionSettings);
            return updated;
        }

        /// <summary>
        /// Runs RefreshData inside the modal Loader window, then raises RefreshReportEventHandler
        /// so the host reloads the grid. The lambda reads Scope, CurrentReport and SelectedObjects
        /// at the time the loader invokes it.
        /// </summary>
        private void RefreshReport(GingerEx.ExchAudit.ActionSettings actionSettings)
        {
            ValtaDex.UtilityUI.Loader window = new ValtaDex.UtilityUI.Loader(() => RefreshData(this.Scope, actionSettings, this.CurrentReport, this.SelectedObjects), null);
            window.ShowDialog();
            if (RefreshReportEventHandler != null)
            {
                RefreshReportEventHandler(this, new EventArgsExt());
            }
        }

        private void RefreshData(GingerEx.Settings.ScopeConfig scope, GingerEx.ExchAudit.ActionSettings actionSettings, GingerEx.GingerExReport report, List<Dictionary<string, string>> selectedObjects)
        {
            // TOOLBAR_ACTION reloads the report's data for the given objects and skips the
            // per-target updates.
            if ((actionSettings.ActionName.Equals(GingerEx.ExchAudit.ActionSettings.TOOLBAR_ACTION)))
            {
                GingerEx.Reports.ReportGenerator.ReloadExchangeData(scope, report, selectedObjects);
                return;
            }

            if (actionSettings.UpdateTargets.Count > 0)
            {
                // Waits 4000 ms once before any target is updated, however many targets there are.
                System.Threading.Thread.Sleep(4000);

                foreach (string target in actionSettings.UpdateTargets)
                {
                    // Settings are loaded again for each target name and the first TargetDetail
                    // with exactly that name is used; its OrganisationName is set from the scope
                    // before the selected objects are updated.
                    GingerEx.Database.TargetDetail targetDetail = GingerEx.Database.DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(target)).FirstOrDefault();
                    targetDetail.OrganisationName = scope.OrganizationName;
                    GingerEx.Reports.ExchangeData.UpdateSelectedObjects(scope, targetDetail, selectedObjects, null);
                }
            }
        }

        /// <summary>
        /// Selects grid rows listed in a CSV file. The file must yield at least one row and its
        /// first row must have a Key column, otherwise the invalid-file message is shown. Read
        /// errors go into readerrors and are not displayed here.
        /// </summary>
        private void btnCSV_Click(object sender, RoutedEventArgs e)
        {
            List<Dictionary<string, string>> UserObjects = new List<Dictionary<string, string>>();
            List<string> readerrors = new List<string>();
            if (reportData != null && reportData.Data != null)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "CSV files (.csv)|*.csv";
                dlg.Title = "Select CSV file to read data";
                if (dlg.ShowDialog() == true)
                {
                    UserObjects = GingerEx.Utilities.FileExtractor.GetDataFromCsv(dlg.FileName, ref readerrors);
                    if (UserObjects.Count > 0 && UserObjects[0].ContainsKey("Key"))
                    {
                        GridViewUpdate(UserObjects);
                    }
                    else
                    {
                        MessageBox.Show("Invalid CSV file, to select records in report from excel 'Key' column must exist.", "Ginger", MessageBoxButton.OK);
                    }
                }
            }
            else
            {
                MessageBox.Show(Constants.text_ReloadReport, "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Clears the selection, then selects each grid row whose Key equals a CSV Key ignoring
        /// case. Matching runs over dgvReports.Items, so rows hidden by a filter or search are
        /// reported as not found. Example: CSV keys A-1, a-2 and X-9 against grid keys A-1 and A-2
        /// select both rows and list X-9.
        /// </summary>
        private void GridViewUpdate(List<Dictionary<string, string>> UserObjects)
        {
            dgvReports.UnselectAll();
            // Take the current items in the Datagrid
            // ItemsSource is a collection of DataRowView
            var ItemsSource = dgvReports.Items.Cast<DataRowView>().ToList();
            List<string> notExisting = new List<string>();
            foreach (Dictionary<string, string> Obj in UserObjects)
            {
                // Get Datarowview that has the corresponding value in the requested cell
                DataRowView match = ItemsSource.Where(x => (x["Key"].ToString()).Equals(Obj["Key"], StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (match != null)
                {
                    // Before multi-selection, get the element that represents the Datarowview object
                    FrameworkElement MatchingElement = (FrameworkElement)dgvReports.ItemContainerGenerator.ContainerFromItem(match);
                    // Set the corresponding DataGridRow property IsSelected to true.
                    var ro = MatchingElement as GridViewRow;
                    // A row with a generated container is selected through its GridViewRow; a row
                    // without one is added to SelectedItems directly.
                    if (ro != null)
                    {
                        ro.IsSelected = true;
                    }
                    else
                    {
                        dgvReports.SelectedItems.Add(match);
                    }
                }
                else
                {
                    notExisting.Add(Obj["Key"]);
                }
            }
            dgvReports.Focus();
            // When every key is missing one generic message is shown; when only some are missing
            // they are listed in a dialog.
            if (UserObjects.Count == notExisting.Count)
            {
                MessageBox.Show("Deesn't contains any data,copy data from excel and paste to CSV file.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else if (notExisting.Count > 0)
            {
                ValtaDex.UtilityUI.ActionUI.MessageListModal wnd = new ValtaDex.UtilityUI.ActionUI.MessageListModal(notExisting);
                wnd.ShowDialog();
            }
        }

        /// <summary>
        /// Prints selected rows, or all rows when none are selected, with headers from
        /// GetColumnNames. Trial licences with more than 2 rows keep the first half by integer
        /// division and note it in the header: 7 rows become 3, shown as 3 of 7.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (dgvReports.Items.Count > 0)
            {
                var columnNames = GetColumnNames(dgvReports);
                var results = GetStringCollectionData(dgvReports, true, GingerEx.General.REPROT_NEW_LINE_REPLACE_CHAR).Select(row => row.ToDictionary(k => k.Key, k => (object)k.Value)).ToList();
                string generatedFor = "Generated for " + DateTime.Now.ToString() + " on ";
                if (GingerEx.Utilities.LicenseUtil.IsTrialVersion(Scope, true) && results.Count > 2)
                {
                    generatedFor += "(Trial version result records ( " + (results.Count / 2) + " of " + results.Count + " ) have been cut to hide client identity).";
                    results = results.Take(results.Count / 2).ToList();
                }
                ReportUtil.ShowReport(ReportUtil.GetDataAsStream(results, columnNames.ToArray()), CurrentReport.ReportName, generatedFor, results.Count);
            }
            else
            {
                MessageBox.Show("There is no data to show in report.", "Ginger Enterprise", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Collects send options from SendReportModal, then builds the table from selected or all
        /// rows. Header markers are stripped only for attachments that are not html, and line
        /// breaks in values are handled for html or for types whose name contains .csv. The same
        /// trial halving as printing applies before SendReportBgw is shown without blocking.
        /// </summary>
        private void btnSendReport_Click(object sender, RoutedEventArgs e)
        {
            if (dgvReports.Items.Count > 0)
            {
                ValtaDex.UtilityUI.SendReportModal wnd = new ValtaDex.UtilityUI.SendReportModal(CurrentReport.ReportName);
                if (wnd.ShowDialog() == true)
                {
                    GingerEx.Utilities.SendReportDetails SendReportDetails = wnd.sendReportDetails;
                    SendReportDetails.ColumnNames = GetColumnNames(dgvReports);

                    string FileType = SendReportDetails.ReportFileType.ToString().ToLower();
                    bool resolveColumn = (SendReportDetails.IsSendReportAsAttachement && !(FileType.Contains("html") || FileType.Contains(".html"))) ? true : false;
                    // For html, GetStringCollectionData does not replace line breaks with this
                    // marker; it wraps the whole value in html tags instead.
                    string newLineChar = (FileType.Contains("html") || FileType.Contains(".html")) ? "</br>" : FileType.Contains(".csv") ? "|" : null;
                    System.Data.DataTable dataDT = GetReportData(dgvReports, resolveColumn, newLineChar);

                    SendReportDetails.ReportDescription = "Generated for " + DateTime.Now.ToString() + " on ";

                    if (GingerEx.Utilities.LicenseUtil.IsTrialVersion(Scope, true) && dataDT.Rows.Count > 2)
                    {
                        SendReportDetails.ReportDescription += "(Trial version result records ( " + (dataDT.Rows.Count / 2) + " of " + dataDT.Rows.Count + " ) have been cut to hide client identity).";
                        dataDT = dataDT.Rows.Cast<DataRow>().Take(dataDT.Rows.Count / 2).CopyToDataTable();
                    }

                    ValtaDex.UtilityUI.SendReportBgw window = new ValtaDex.UtilityUI.SendReportBgw(dataDT, SendReportDetails);
                    window.Show();
                }
            }
            else
            {
                MessageBox.Show("There is no data to show in report.", "Ginger Enterprise", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Exports to an .xlsx file through ExportForm using GetReportDataAsDataTable, which keeps
        /// the source column types rather than strings. Trial halving applies and is announced
        /// before the save dialog; the export menu's xlsx item also lands here.
        /// </summary>
        private void BtETWpf_Click(object sender, RoutedEventArgs e)
        {
            if (dgvReports.ItemsSource != null && dgvReports.Items.Count > 0)
            {
                DataTable dataDT = GetReportDataAsDataTable(dgvReports);

                if (GingerEx.Utilities.LicenseUtil.IsTrialVersion(Scope, true) && dataDT.Rows.Count > 2)
                {
                    string msg = "Trial version result records ( " + (dataDT.Rows.Count / 2) + " of " + dataDT.Rows.Count + " ) have been cut to hide client identity.";
                    dataDT = dataDT.Rows.Cast<DataRow>().Take(dataDT.Rows.Count / 2).CopyToDataTable();
                    MessageBox.Show(msg, "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "Excel Workbook (*.xlsx)|*.xlsx", DefaultExt = ".xlsx" };
                saveFileDialog.FileName = CurrentReport.ReportName;

                // ShowDialog returns a nullable bool whose Value is false when the user cancels,
                // and then nothing is exported.
                if (saveFileDialog.ShowDialog().Value)
                {
                    PlannerAddIn.UI.ExportForm exportForm = new ExportForm(saveFileDialog.FileName, dataDT, (List<string>)null);
                    exportForm.Show();
                }
            }
            else
            {
                MessageBox.Show("There is no data to show in report.", "Ginger Enterprise", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The export options menu opens only when rows are bound; each of its items then picks a
        /// file type.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ElreVan.Utilities.Tracer.LogEntrace();
            if (dgvReports.ItemsSource != null && dgvReports.Items.Count > 0)
            {
                cmExportOptions.IsOpen = true;
            }
            else
            {
                MessageBox.Show("There is no data to show in report.", "Ginger Enterprise", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            ElreVan.Utilities.Tracer.LogExit();
        }

        /// <summary>
        /// CSV export; an exception from the dialog or from Export is logged and swallowed.
        /// </summary>
        private void exMICSV_Click(object sender, RoutedEventArgs e)
        {
            ElreVan.Utilities.Tracer.LogEntrace();
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "CSV file (*.csv)|*.CSV", DefaultExt = ".csv" };
                saveFileDialog.FileName = CurrentReport.ReportName;
                if (saveFileDialog.ShowDialog().Value)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
            }
            ElreVan.Utilities.Tracer.LogExit();
        }
        /// <summary>
        /// Reuses the xlsx export button handler.
        /// </summary>
        private void exMIExcel_Click(object sender, RoutedEventArgs e)
        {
            ElreVan.Utilities.Tracer.LogEntrace();
            BtETWpf_Click(sender, e);
            ElreVan.Utilities.Tracer.LogExit();
        }

        /// <summary>
        /// Same flow as the CSV item with a .pdf filter; Export chooses the format from the
        /// extension.
        /// </summary>
        private void exMIPDF_Click(object sender, RoutedEventArgs e)
        {
            ElreVan.Utilities.Tracer.LogEntrace();
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "PDF Files (*.pdf)|*.pdf", DefaultExt = ".pdf" };
                saveFileDialog.FileName = CurrentReport.ReportName;
                if (saveFileDialog.ShowDialog().Value)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch
            {
                ElreVan.Utilities.Tracer.LogExit();
            }
            ElreVan.Utilities.Tracer.LogExit();
        }

        private void exMIHTML_Click(object sender, RoutedEventArgs e)
        {
            ElreVan.Utilities.Tracer.LogEntrace();
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "HTML files (*.html)|*.html", DefaultExt = ".html" };
                saveFileDialog.FileName = CurrentReport.ReportName;
                if (saveFileDialog.ShowDialog().Value)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch
            {
                ElreVan.Utilities.Tracer.LogExit();
            }
            ElreVan.Utilities.Tracer.LogExit();
        }

        /// <summary>
        /// Shared by the CSV, PDF and HTML items; the file extension, lower-cased and without its
        /// dot, chooses the formatting. html keeps header markers and wraps multi-line values,
        /// while other types strip the markers. The control's Description lines are copied, so the
        /// trial notice is added only to this export.
        /// </summary>
        private void Export(string filePath)
        {
            string FileType = Path.GetExtension(filePath).ToLower().Replace(".", string.Empty);
            bool resolveColumn = (!(FileType.Contains("html") || FileType.Contains(".html"))) ? true : false;
            string newLineChar = (FileType.Contains("html") || FileType.Contains(".html")) ? "</br>" : FileType.Contains(".csv") ? "|" : null;

            System.Data.DataTable dataDT = GetReportData(dgvReports, resolveColumn, newLineChar);
            List<string> Description = this.Description.ToList();
            if (GingerEx.Utilities.LicenseUtil.IsTrialVersion(Scope, true) && dataDT.Rows.Count > 2)
            {
                string msg = "Trial version result record ( " + (dataDT.Rows.Count / 2) + " of " + dataDT.Rows.Count + " ) have been cut to hide client identity.";
                dataDT = dataDT.Rows.Cast<System.Data.DataRow>().Take(dataDT.Rows.Count / 2).CopyToDataTable();
                Description.Add(msg);
            }

            ExportReport exportReport = new ExportReport(dataDT, filePath, CurrentReport.ReportName, Description);
            exportReport.Show();
        }
        /// <summary>
        /// Reloads CurrentReport's saved views into lvViews as anonymous Name, Description and
        /// DefaultView items, attaches the name filter and sets the watermark to say whether any
        /// views exist. Runs again after each delete, save, apply or default change.
        /// </summary>
        private void UpdateViewSource()
        {
            var ViewList = ReportViewInfo.LoadViews(CurrentReport.ReportID);
            this.lvViews.ItemsSource = ViewList.Select(a => new
            {
                Name = a.Name,
                Description = a.Name,
                DefaultView = a.IsDefaultView
            }).ToList();
            // The filter is attached anew each time because the new list gets its own default
            // collection view.
            System.Windows.Data.CollectionViewSource.GetDefaultView(this.lvViews.ItemsSource).Filter = UserFilter;
            if (ViewList.Count == 0)
            {
                this.txtFilter.SetValue(MahApps.Metro.Controls.TextBoxHelper.WatermarkProperty, "No Save Views");
            }
            else
            {
                this.txtFilter.SetValue(MahApps.Metro.Controls.TextBoxHelper.WatermarkProperty, "Search...");
            }
        }

        /// <summary>
        /// Case-insensitive substring match on the view name; dynamic reads Name because the items
        /// are anonymous. Example: the filter eek keeps Weekly and drops Monthly, and an empty
        /// filter keeps every view.
        /// </summary>
        private bool UserFilter(Object item)
        {
            return (string.IsNullOrEmpty(txtFilter.Text))
            ? true
            : ((((dynamic)item).Name.IndexOf(txtFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reapplies UserFilter to the list on each keystroke.
            System.Windows.Data.CollectionViewSource.GetDefaultView(this.lvViews.ItemsSource).Refresh();
        }

        /// <summary>
        /// The button Tag holds the name of the view to delete.
        /// </summary>
        private void btDeleteView_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ReportViewInfo.Remove(CurrentReport.ReportID, button.Tag.ToString());
            UpdateViewSource();
        }

        private void btCloseView_Click(object sender, RoutedEventArgs e)
        {
            this.popView.IsOpen = false;
        }

        /// <summary>
        /// A double click on a view applies it like the Apply button; that handler does not use its
        /// arguments.
        /// </summary>
        protected void HandleLVDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.btApplyView_Click(null, null);
        }

        /// <summary>
        /// Applies the selected saved view to loaded data, sizes columns from the view's saved
        /// widths and shows any message from loading its filters. The popup closes and the list
        /// reloads even when the view can no longer be found.
        /// </summary>
        private void btApplyView_Click(object sender, RoutedEventArgs e)
        {
            if (reportData != null && reportData.Data != null)
            {
                if (lvViews.SelectedItem != null)
                {
                    var item = (dynamic)this.lvViews.SelectedItem;
                    ReportViewInfo ViewInfo = ReportViewInfo.GetViewDetail(CurrentReport.ReportID, item.Name);
                    if (ViewInfo != null)
                    {
                        string message = "";
                        ApplyView(ViewInfo, out message);
                        SetColumnSize(ViewInfo.ColumnDetails);

                        if (!string.IsNullOrEmpty(message))
                        {
                            System.Windows.MessageBox.Show(message, "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    popView.IsOpen = false;
                    UpdateViewSource();
                }
                else
                {
                    MessageBox.Show("Please select atleast one view to apply", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                MessageBox.Show("No report data to be applied on, please generate report and select view", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void btCloseSF_Click(object sender, RoutedEventArgs e)
        {
            popSaveView.IsOpen = false;
        }
        /// <summary>
        /// Saves the grid's current state under tbViewName, as a view when cbSaveAsView is checked
        /// and as a filter otherwise. Empty names and the reserved text_DefaultView are refused. An
        /// existing view asks before being overwritten; a filter name is checked against reports,
        /// where an existing client filter report may be overwritten but any other report blocks
        /// the save.
        /// </summary>
        private void btSaveView_Click(object sender, RoutedEventArgs e)
        {
            string viewOrFilter = cbSaveAsView.IsChecked.Value ? "View" : "Filter";
            if (string.IsNullOrEmpty(this.tbViewName.Text))
            {
                System.Windows.MessageBox.Show(viewOrFilter + ": please enter the " + viewOrFilter.ToLower() + " name in textbox provided and then click Save", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (this.tbViewName.Text == text_DefaultView)
            {
                System.Windows.MessageBox.Show("Please save the " + viewOrFilter.ToLower() + " with different name. '" + this.tbViewName.Text + " ' is reserved keyword.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (cbSaveAsView.IsChecked.Value)
            {
                if (ReportViewInfo.GetViewDetail(CurrentReport.ReportID, this.tbViewName.Text) != null)
                {
                    if (System.Windows.MessageBox.Show("View already exist with name '" + this.tbViewName.Text + "'. Do you want to override?", "Ginger", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
            }
            else
            {
                GingerEx.GingerExReport UserView = GingerEx.GingerExReport.GetReportByName(this.tbViewName.Text);
                if (UserView != null)
                {
                    if (UserView.IsClientFilterReport)
                    {
                        if (System.Windows.MessageBox.Show("Filter already exist with name '" + this.tbViewName.Text + "'. Do you want to override?", "Ginger", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Report already exist with name '" + this.tbViewName.Text + "', please save the filter with different name", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
            }
            // The third argument is true for filters. Only a saved view becomes the applied label;
            // the name box and checkbox are reset either way.
            RadGridUtil.SaveCurrentView(CurrentReport.ReportID, this.tbViewName.Text, !cbSaveAsView.IsChecked.Value, dgvReports, tbSearch.Text);
            this.popSaveView.IsOpen = false;
            if (cbSaveAsView.IsChecked.Value)
            {
                lbView.Text = this.tbViewName.Text;
            }
            this.tbViewName.Text = string.Empty;

            if (!cbSaveAsView.IsChecked.Value)
            {
                MessageBox.Show("Filter saved successfully. You can apply it from applied view list.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            cbSaveAsView.IsChecked = false;
            UpdateViewSource();
        }

        /// <summary>
        /// The button Tag carries the name of the view that stops being the default.
        /// </summary>
        private void btRemoveDefaultView_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ReportViewInfo.RemoveAsDefaultView(CurrentReport.ReportID, button.Tag.ToString());
            UpdateViewSource();
        }

        /// <summary>
        /// The view is looked up before being made default, so a list entry whose saved view is
        /// gone is ignored without a message.
        /// </summary>
        private void btSetDefaultView_Click(object sender, RoutedEventArgs e)
        {
            dynamic item = this.lvViews.SelectedItem;
            if (item != null)
            {
                ReportViewInfo ViewInfo = ReportViewInfo.GetViewDetail(CurrentReport.ReportID, item.Name);
                if (ViewInfo != null)
                {
                    ReportViewInfo.SetAsDefaultView(CurrentReport.ReportID, ViewInfo.Name);
                    UpdateViewSource();
                }
            }
            else
            {
                MessageBox.Show("No view is selected to set as default, please select a view in list and then set as default.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Resets to the report's plain column order and visibility with no filter, search, sort or
        /// grouping; it reads reportData.Data directly, so data has to be loaded.
        /// </summary>
        private void btnClearView_Click(object sender, RoutedEventArgs e)
        {
            ReorderVisibleColumns(null);
            ClearView();
            dgvReports.ItemsSource = null;
            dgvReports.ItemsSource = reportData.Data.DefaultView;
            dgvReportData = reportData.Data.DefaultView;
            SetVisibleColumns(null);
            dgvReports.UnselectAll();
        }

        /// <summary>
        /// Removes column filters, search text, sort and grouping and sets the label to
        /// text_DefaultView, without rebinding or changing column order.
        /// </summary>
        private void ClearView()
        {
            if (dgvReports.FilterDescriptors.Count > 0)
            {
                // Notifications are suspended while every column is cleared, so the grid refilters
                // once on resume rather than once per column.
                dgvReports.FilterDescriptors.SuspendNotifications();
                foreach (GridViewColumn column in dgvReports.Columns)
                {
                    column.ClearFilters();
                    column.DataControl.FilterDescriptors.Clear();

                    // Check box filter controls are swapped for new instances so the next filter
                    // popup starts without earlier choices.
                    if (column.FilteringControl is CheckBoxFilterControl)
                    {
                        column.FilteringControl = new CheckBoxFilterControl();
                    }
                }
                dgvReports.FilterDescriptors.ResumeNotifications();
            }
            tbSearch.Text = string.Empty;
            // With the search box empty, SearchData clears the DataView row filter and puts the
            // search button back in its search state.
            SearchData();

            if (dgvReports.SortDescriptors.Count > 0)
            {
                dgvReports.SortDescriptors.Clear();
            }
            if (dgvReports.GroupDescriptors.Count > 0)
            {
                dgvReports.GroupDescriptors.Clear();
            }
            lbView.Text = text_DefaultView;
        }

        /// <summary>
        /// Applies a saved view in a fixed order: reorder the table columns to the view and clear
        /// the old state, rebind so the grid regenerates its columns, then set visibility, filters,
        /// search, sort and groups and expand remembered groups. Sort and group settings naming a
        /// column the grid lacks are skipped, and message returns the text from loading the
        /// filters.
        /// </summary>
        private void ApplyView(ReportViewInfo view, out string message)
        {
            // Column order is set on the DataTable itself because the export helpers read values
            // at DisplayIndex - 1 of the row, so table ordinals must follow the grid's display
            // order.
            ReorderVisibleColumns(view.ColumnDetails.Select(a => a.Name).ToList());

            ClearView();
            // Setting null first makes the grid drop and regenerate its columns from the reordered
            // table.
            dgvReports.ItemsSource = null;
            dgvReports.ItemsSource = reportData.Data.DefaultView;
            dgvReportData = reportData.Data.DefaultView;
            SetVisibleColumns(view.ColumnDetails.Select(a => a.Name).ToList());
            dgvReports.UnselectAll();
            message = string.Empty;
            RadGridUtil.LoadColumnFilters(dgvReports, view.Filters, out message);
            if (!string.IsNullOrEmpty(view.SearchText))
            {
                tbSearch.Text = view.SearchText;
                SearchData();
            }

            if (view.SortSetting != null)
            {
                if (dgvReports.Columns[view.SortSetting.ColumnUniqueName] != null)
                {
                    dgvReports.SortDescriptors.Clear();
                    SortDescriptor sortDesc = new SortDescriptor();
                    sortDesc.Member = view.SortSetting.ColumnUniqueName;
                    sortDesc.SortDirection = view.SortSetting.SortDirection;
                    dgvReports.SortDescriptors.Add(sortDesc);
                }
            }

            if (view.Groups != null && view.Groups.Count > 0)
            {
                dgvReports.GroupDescriptors.Clear();
                foreach (GroupSetting group in view.Groups)
                {
                    if (dgvReports.Columns[group.ColumnUniqueName] != null)
                    {
                        GroupDescriptor gd = new GroupDescriptor();
                        gd.Member = group.ColumnUniqueName;
                        gd.SortDirection = group.SortDirection;
                        dgvReports.GroupDescriptors.Add(gd);
                    }
                }

                // Each remembered group is expanded again, with failures ignored. Afterwards every
                // entry whose key was captured before the loop is removed, including any with
                // those keys added by expand events during it.
                if (expandedGroups != null && expandedGroups.Count > 0)
                {
                    var oldGKey = expandedGroups.Select(x => x.Key).ToList();

                    foreach (var eg in expandedGroups)
                    {
                        try
                        {
                            dgvReports.ExpandGroup(eg);
                        }
                        catch
                        {
                        }
                    }

                    foreach (var oldKey in oldGKey)
                    {
                        expandedGroups.RemoveAll(x => x.Key == oldKey);
                    }
                }
            }

            // A view without a name keeps the current label.
            lbView.Text = String.IsNullOrEmpty(view.Name) ? lbView.Text : view.Name;
            SetNoOfRowsCount();
        }

        /// <summary>
        /// Enter runs the search; nothing happens while no data is bound.
        /// </summary>
        private void tbSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (dgvReports.ItemsSource == null)
                {
                    return;
                }

                this.Cursor = System.Windows.Input.Cursors.IBeam;
                SearchData();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// The Tag gives the button's state. In the clear state it removes the row filter directly,
        /// resets icon, tag and text, and recounts; otherwise it searches. The clear path uses
        /// dgvReportData, which is set once data has been bound.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (btnSearch.Tag.ToString().Equals(text_Clear))
            {
                DataView dv = dgvReportData;
                imgSearch.Source = ImageConverter.convertBitToBitmap(Properties.Resources.view);
                btnSearch.Tag = text_Search;
                dv.RowFilter = string.Empty;
                tbSearch.Text = string.Empty;
                SetNoOfRowsCount();
            }
            else
            {
                SearchData();
            }
        }

        /// <summary>
        /// Builds one DataView RowFilter that ORs a LIKE test over every named column not starting
        /// with Hidden.; string columns compare directly, others go through CONVERT to
        /// System.String. Example with string Name, int Count and the text ab: [Name] LIKE '%ab%'
        /// OR CONVERT([Count], System.String) LIKE '%ab%'. The text is lower-cased and escaped
        /// first, and matching then follows the table's CaseSensitive setting; empty text gives an
        /// empty filter, which shows all rows.
        /// </summary>
        private void SearchData()
        {
            if (dgvReportData != null)
            {
                DataView dv = dgvReportData;
                string searchvalue = string.Empty;
                if (!string.IsNullOrEmpty(tbSearch.Text))
                {
                    imgSearch.Source = ImageConverter.convertBitToBitmap(Properties.Resources.view_delete);
                    btnSearch.Tag = text_Clear;
                    foreach (DataColumn col in dv.Table.Columns)
                    {
                        if (!string.IsNullOrEmpty(col.ColumnName) && (!col.ColumnName.StartsWith("Hidden.")))
                        {
                            if (col.DataType.FullName.Equals("System.String", StringComparison.OrdinalIgnoreCase))
                            {
                                string str = string.Format(@"[{0}] LIKE '%{1}%'", col.ColumnName, EscapeLikeValue(tbSearch.Text.ToLower()));
                                searchvalue = string.IsNullOrEmpty(searchvalue) ? (str) : (searchvalue + " OR " + str);
                            }
                            else
                            {
                                string str = string.Format(@"CONVERT([{0}], System.String) LIKE '%{1}%'", col.ColumnName, EscapeLikeValue(tbSearch.Text.ToLower()));
                                searchvalue = string.IsNullOrEmpty(searchvalue) ? (str) : (searchvalue + " OR " + str);
                            }
                        }
                    }
                }
                else
                {
                    imgSearch.Source = ImageConverter.convertBitToBitmap(Properties.Resources.view);
                    btnSearch.Tag = text_Search;
                }
                dv.RowFilter = searchvalue;
                // Rebinding the view lets the grid pick up the new filter before the count is
                // refreshed.
                dgvReports.ItemsSource = dv;

                SetNoOfRowsCount();
            }
        }

        /// <summary>
        /// Escapes text for a RowFilter LIKE literal: *, %, [ and ] are wrapped in brackets so they
        /// match themselves, and a single quote is doubled so it does not end the literal. Example:
        /// 50% O'Neil becomes 50[%] O''Neil.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    sb.Append("''");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The count label is refreshed on both selection and filter changes so it tracks both.
        /// </summary>
        private void dgvReports_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            SetNoOfRowsCount();
        }

        private void dgvReports_Filtered(object sender, GridViewFilteredEventArgs e)
        {
            SetNoOfRowsCount();
        }

        /// <summary>
        /// With rows selected the label reads like Items Selected : 3 | Total Items : 40, otherwise
        /// only the total is shown.
        /// </summary>
        private void SetNoOfRowsCount()
        {
            if (dgvReports.Items != null)
            {
                if (dgvReports.SelectedItems != null && dgvReports.SelectedItems.Count > 0)
                {
                    lbNoOfRecords.Text = "Items Selected : " + dgvReports.SelectedItems.Count.ToString() + " | Total Items : " + dgvReports.Items.Count;
                }
                else
                {
                    lbNoOfRecords.Text = "Total Items : " + dgvReports.Items.Count.ToString();
                }
            }
            else
            {
                lbNoOfRecords.Text = Constants.text_NoOfRecords;
            }
        }

        /// <summary>
        /// A right click on an unselected row makes it the only selection, so the edit menu acts on
        /// the clicked row; a right click inside an existing selection keeps it.
        /// </summary>
        private void RadGridViewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var row = (e.OriginalSource as FrameworkElement).ParentOfType<GridViewRow>();
            if (row != null && !row.IsSelected)
            {
                dgvReports.SelectedItems.Clear();
                row.IsSelected = true;
            }
        }

        /// <summary>
        /// Turns each selected row into a case-insensitive dictionary for the action code. The id
        /// column value is stored under both Flag_key and the id column name; columns prefixed
        /// Hidden. are copied with the prefix removed, and a hidden copy of the id column overrides
        /// the visible value. For custom actions the id column is Key and extra columns come from
        /// report inputs containing +key.
        /// </summary>
        public static List<Dictionary<string, string>> GetWpfSelectedObjects(RadGridView gridView, GingerEx.ExchAudit.ActionSettings settings)
        {
            ElreVan.Utilities.Tracer.LogEntrace();

            string ObjectIDColumn = string.Empty;
            List<string> paramsFilters = new List<string>();
            if (settings.IsCustomAction)
            {
                ObjectIDColumn = "Key";
                // Input parsing: brackets are removed, the text split on +, and key parts dropped;
                // the first remaining part is kept, or Key when none remain. Example:
                // [Owner]+[Key] adds Owner, and [Key]+[Key] adds Key.
                foreach (string reportInput in settings.GetReportInputs().Where(a => a.ToLower().Contains("+key")))
                {
                    List<string> columns = reportInput.Replace("[", "").Replace("]", "").Split(new string[] { "+" }, StringSplitOptions.RemoveEmptyEntries).ToList().Where(a => !a.ToLower().Equals("key")).ToList();
                    string paramsFilter = columns.Count() > 0 ? columns.FirstOrDefault() : "Key";
                    paramsFilters.Add(paramsFilter);
                }
            }
            else
            {
                ObjectIDColumn = settings.ObjectIDColumn;
            }

            List<Dictionary<string, string>> SelectedObjects = new List<Dictionary<string, string>>();
            foreach (System.Data.DataRowView dataRow in gridView.SelectedItems)
            {
                DataRow currentRow = dataRow.Row;
                Dictionary<string, string> o = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (currentRow.Table.Columns.Contains(ObjectIDColumn))
                {
                    o[GingerEx.EntityFieldInfo.Flag_key] = currentRow[ObjectIDColumn].ToString();
                    o[ObjectIDColumn] = currentRow[ObjectIDColumn].ToString();
                }
                foreach (DataColumn column in currentRow.Table.Columns)
                {
                    if (column.ColumnName.StartsWith("Hidden."))
                    {
                        string colName = column.ColumnName.Replace("Hidden.", "");
                        if (colName.Equals(ObjectIDColumn, StringComparison.OrdinalIgnoreCase))
                        {
                            o[GingerEx.EntityFieldInfo.Flag_key] = currentRow[column.ColumnName].ToString();
                            o[ObjectIDColumn] = currentRow[column.ColumnName].ToString();
                        }
                        else
                        {
                            o[colName] = currentRow[column.ColumnName].ToString();
                        }
                    }
                    else if (paramsFilters.Any(a => a.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase)))
                    {
                        o[column.ColumnName] = currentRow[column.ColumnName].ToString();
                    }
                }
                SelectedObjects.Add(o);
            }
            ElreVan.Utilities.Tracer.LogExit(SelectedObjects.Count);
            return SelectedObjects;
        }

        /// <summary>
        /// Single-row version of GetWpfSelectedObjects with the same id, Hidden. and custom-input
        /// rules. Its dictionary uses the default case-sensitive comparer, unlike the multi-row
        /// version, so lookups into it must match case.
        /// </summary>
        public static Dictionary<string, string> GetSelectedObject(DataRowView selectedItem, GingerEx.ExchAudit.ActionSettings settings)
        {
            ElreVan.Utilities.Tracer.LogEntrace();

            string ObjectIDColumn = string.Empty;
            DataRow currentRow = selectedItem.Row;
            List<string> paramsFilters = new List<string>();
            if (settings.IsCustomAction)
            {
                ObjectIDColumn = "Key";
                foreach (string reportInput in settings.GetReportInputs().Where(a => a.ToLower().Contains("+key")))
                {
                    List<string> columns = reportInput.Replace("[", "").Replace("]", "").Split(new string[] { "+" }, StringSplitOptions.RemoveEmptyEntries).ToList().Where(a => !a.ToLower().Equals("key")).ToList();
                    string paramsFilter = columns.Count() > 0 ? columns.FirstOrDefault() : "Key";
                    paramsFilters.Add(paramsFilter);
                }
            }
            else
            {
                ObjectIDColumn = settings.ObjectIDColumn;
            }

            Dictionary<string, string> o = new Dictionary<string, string>();
            if (currentRow.Table.Columns.Contains(ObjectIDColumn))
            {
                o[GingerEx.EntityFieldInfo.Flag_key] = currentRow[ObjectIDColumn].ToString();
                o[ObjectIDColumn] = currentRow[ObjectIDColumn].ToString();
            }
            foreach (DataColumn column in currentRow.Table.Columns)
            {
                if (column.ColumnName.StartsWith("Hidden."))
                {
                    string colName = column.ColumnName.Replace("Hidden.", "");
                    if (colName.Equals(ObjectIDColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        o[GingerEx.EntityFieldInfo.Flag_key] = currentRow[column.ColumnName].ToString();
                        o[ObjectIDColumn] = currentRow[column.ColumnName].ToString();
                    }
                    else
                    {
                        o[colName] = currentRow[column.ColumnName].ToString();
                    }
                }
                else if (paramsFilters.Any(a => a.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase)))
                {
                    o[column.ColumnName] = currentRow[column.ColumnName].ToString();
                }
            }
            ElreVan.Utilities.Tracer.LogExit(o);
            return o;
        }

        /// <summary>
        /// Header texts of visible columns, except the column at display index 0 and empty headers,
        /// with both no-resolution markers removed, in column collection order.
        /// </summary>
        private System.Collections.ObjectModel.Collection<string> GetColumnNames(RadGridView datagridView)
        {
            System.Collections.ObjectModel.Collection<string> headers = new System.Collections.ObjectModel.Collection<string>();

            foreach (GridViewColumn column in datagridView.Columns)
            {
                if (column.DisplayIndex != 0 && column.IsVisible && !column.Header.ToString().Equals(string.Empty))
                {
                    headers.Add(column.Header.ToString().Replace(GingerEx.Reports.ReportDetailData.NoResolution, "").Replace(GingerEx.Reports.ReportDetailData.NoResolutionWithPound, ""));
                }
            }
            return headers;
        }

        /// <summary>
        /// Turns the string rows from GetStringCollectionData into a DataTable through DataUtil;
        /// selected rows only, or all rows when none are selected.
        /// </summary>
        private System.Data.DataTable GetReportData(RadGridView dataGrid, bool resolveColumn = true, string newLineChar = null)
        {
            ElreVan.Utilities.Tracer.LogEntrace();

            System.Data.DataTable gridViewData = GingerEx.Utilities.DataUtil.GetDataAsDataTable(GetStringCollectionData(dataGrid, resolveColumn, newLineChar));

            ElreVan.Utilities.Tracer.LogExit(gridViewData.Rows.Count);
            return gridViewData;
        }

        /// <summary>
        /// One dictionary per selected row (all rows when none are selected), keyed by header text,
        /// for visible data columns. Each value is read from the row's ItemArray at DisplayIndex -
        /// 1, which relies on the table ordinals set by ReorderVisibleColumns matching the display
        /// order shifted by one. Columns sharing a header overwrite each other within a row.
        /// </summary>
        private List<Dictionary<string, string>> GetStringCollectionData(RadGridView dataGrid, bool resolveColumn = true, string newLineReplaceChar = null)
        {
            ElreVan.Utilities.Tracer.LogEntrace();

            List<Dictionary<string, string>> gridViewData = new List<Dictionary<string, string>>();
            GridViewColumnCollection dataGridColumns = dataGrid.Columns;
            foreach (System.Data.DataRowView dataRow in GetGridViewSelectedItems(dataGrid))
            {
                Dictionary<string, string> row = new Dictionary<string, string>();
                foreach (GridViewColumn column in dataGridColumns)
                {
                    if (column.DisplayIndex != 0 && (!column.GetType().Equals(typeof(System.Windows.Controls.DataGridCheckBoxColumn))) && (column.IsVisible))
                    {
                        string value = null;
                        try
                        {
                            // The target's date-only columns are written as short dates; a value
                            // that is not a DateTime, such as DBNull, throws in the cast and the
                            // empty catch leaves the value null.
                            if (GingerEx.Database.TargetDetail.GetDateOnlyColumns(reportData.Report.Target).Contains(column.UniqueName, StringComparer.OrdinalIgnoreCase))
                            {
                                object itemArray = dataRow.Row.ItemArray[column.DisplayIndex - 1];
                                value = itemArray != null ? ((DateTime)itemArray).ToShortDateString() : null;
                            }
                            else
                            {
                                value = dataRow.Row.ItemArray[column.DisplayIndex - 1].ToString();
                            }

                            // When a replacement is given and the value has a line break, html
                            // output wraps the whole value in html tags and other outputs swap
                            // each break for the given text.
                            if (!string.IsNullOrEmpty(newLineReplaceChar) && (value.Contains(GingerEx.Reports.ReportDetailData.NewLineChar)))
                            {
                                if (newLineReplaceChar == "</br>")
                                {
                                    value = "<html>" + value + "</html>";
                                }
                                else
                                {
                                    value = value.Replace(GingerEx.Reports.ReportDetailData.NewLineChar, newLineReplaceChar);
                                }
                            }
                        }
                        catch
                        {
                        }

                        string columnHeader = column.Header.ToString();
                        if (resolveColumn)
                        {
                            columnHeader = columnHeader.Replace(GingerEx.Reports.ReportDetailData.NoResolution, "").Replace(GingerEx.Reports.ReportDetailData.NoResolutionWithPound, "");
                        }
                        row[columnHeader] = value;
                    }
                }
                gridViewData.Add(row);
            }
            ElreVan.Utilities.Tracer.LogExit(gridViewData.Count.ToString());
            return gridViewData;
        }

        /// <summary>
        /// Builds a typed table for the xlsx export: one column per visible data column, named by
        /// UniqueName and typed like the matching source column, then one row per selected row, or
        /// per row when none are selected. Values are read at DisplayIndex - 1 as in
        /// GetStringCollectionData; a failed read adds null so each row still has one value per
        /// column.
        /// </summary>
        private System.Data.DataTable GetReportDataAsDataTable(RadGridView dataGrid)
        {
            ElreVan.Utilities.Tracer.LogEntrace();

            System.Data.DataTable gridViewData = new System.Data.DataTable();
            GridViewColumnCollection dataGridColumns = dataGrid.Columns;
            foreach (GridViewColumn column in dataGridColumns)
            {
                if (column.DisplayIndex != 0 && (!column.GetType().Equals(typeof(System.Windows.Controls.DataGridCheckBoxColumn))) && (column.IsVisible))
                {
                    DataColumn dc = reportData.Data.Columns[column.UniqueName];
                    DataColumn newdc = new DataColumn(column.UniqueName, dc.DataType);

                    gridViewData.Columns.Add(newdc);
                }
            }
            foreach (DataRowView dataRow in GetGridViewSelectedItems(dataGrid))
            {
                List<object> values = new List<object>();
                foreach (GridViewColumn column in dataGridColumns)
                {
                    if (column.DisplayIndex != 0 && (!column.GetType().Equals(typeof(System.Windows.Controls.DataGridCheckBoxColumn))) && (column.IsVisible))
                    {
                        object value = null;
                        try
                        {
                            value = dataRow.Row.ItemArray[column.DisplayIndex - 1];
                        }
                        catch
                        {
                        }
                        values.Add(value);
                    }
                }
                gridViewData.Rows.Add(values.ToArray());
            }

            ElreVan.Utilities.Tracer.LogExit(gridViewData.Rows.Count.ToString());
            return gridViewData;
        }

        /// <summary>
        /// The rows an export or action works on: the selection when there is one, otherwise every
        /// item in dgvReports.Items.
        /// </summary>
        private List<DataRowView> GetGridViewSelectedItems(RadGridView dataGrid)
        {
            var items = new List<DataRowView>();
            if (dataGrid.SelectedItems.Count > 0)
            {
                dataGrid.SelectedItems.ForEach(a => items.Add(a as DataRowView));
            }
            else
            {
                foreach (DataRowView item in dataGrid.Items)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Key values of the selected rows, or of all rows when none are selected; rows whose table
        /// has no Key column add nothing.
        /// </summary>
        private List<string> GetSelectedTaskIds(RadGridView dataGrid)
        {
            ElreVan.Utilities.Tracer.LogEntrace();

            string ObjectIDColumn = "Key";
            List<string> selectedIds = new List<string>();
            foreach (System.Data.DataRowView dataRow in GetGridViewSelectedItems(dataGrid))
            {
                DataRow currentRow = dataRow.Row;
                if (currentRow.Table.Columns.Contains(ObjectIDColumn))
                {
                    selectedIds.Add(currentRow[ObjectIDColumn].ToString());
                }
            }
            ElreVan.Utilities.Tracer.LogExit(selectedIds.Count);
            return selectedIds;
        }

        /// <summary>
        /// Icon-then-text button for the custom actions; Tag holds the text that
        /// btnCustomAction_Click compares against, and width sets only the icon width.
        /// </summary>
        private Button GetCustomActionButton(string text, string tooltip, System.Drawing.Bitmap image, int width = 15)
        {
            Button customActionButton = new Button() { Height = 23, ToolTip = tooltip, Margin = new Thickness(5, 0, 0, 0) };
            customActionButton.Click += btnCustomAction_Click;
            customActionButton.Tag = text;
            StackPanel sp = new StackPanel();
            sp.Orientation = System.Windows.Controls.Orientation.Horizontal;
            sp.FlowDirection = FlowDirection.LeftToRight;
            Image img = new Image();
            img.Height = 13;
            img.Width = width;
            BitmapImage imgSet = ImageConverter.convertBitToBitmap(image);
            img.Source = imgSet;
            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            textBlock.Margin = new Thickness(5, 0, 0, 0);
            sp.Children.Add(img);
            sp.Children.Add(textBlock);
            customActionButton.Content = sp;
            return customActionButton;
        }
    }
}
