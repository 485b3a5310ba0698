/*
 * Hosts the main Planner window: a ribbon whose tabs each show a cached page of report groups and
 * open report tabs, or an action status page. LoadReportControls builds or reuses a
 * ReportPageModel per ribbon tab and stores it in rp_Model, which the click, sizing and tab
 * handlers then read and change. LoadSelectedReport turns rp_Model.CurrentReport into a new report
 * tab with its own ReportViewer. Most actions first call CheckSignInStatus, which tries a sign-in
 * when none is active and refreshes the bound PlannerHomeModel. Sizing is derived from the window
 * size minus the ribbon row height, and is recomputed on resize, ribbon minimize and report
 * switches.
 */
using ValtaDex.Planner.UtilityUI;
using ValtaDex.Planner.UtilityUI.SettingsUI;
using ValtaDex.UtilityUI;
using ElreVan.Utilities;
using MahApps.Metro;
using PlannerAddIn.BE;
using PlannerAddIn.UI;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;
using Telerik.Windows.Controls.TabControl;
using static Telerik.Windows.Controls.RadRibbonButton;
using static Telerik.Windows.Controls.RadToggleButton;
using static Telerik.Windows.Controls.StyleManager;
using Telerik.Windows.Data;
using GingerEx;
using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;

namespace ValtaDex.Planner
{
    public partial class PlannerHomeNew : MahApps.Metro.Controls.MetroWindow
    {
        public static bool IsRefreshReportList = false;
        /// <summary>
        /// Cache of report page models keyed by the ribbon tab header ("Home", "BA", "PO" or "QA"),
        /// so returning to a tab restores its open report tabs instead of rebuilding them; cleared
        /// by CheckAndClearReportControls when the signed-in organization changes.
        /// </summary>
        Dictionary<string, ReportPageModel> reportPageModels = new Dictionary<string, ReportPageModel>();
        /// <summary>
        /// Page model currently on screen; set by LoadReportControls and read by nearly every
        /// handler below, so those handlers rely on a report tab having been shown first.
        /// </summary>
        ReportPageModel rp_Model = null;          // View Model for the report page
        private PlannerHomeModel myViewModel;
        public PlannerHomeModel MyViewModel
        {
            get
            {
                return myViewModel;
            }
            set
            {
                myViewModel = value;
            }
        }
        /// <summary>
        /// Command-line action passed to the constructor and carried out once, after the window
        /// first renders.
        /// </summary>
        string runAsAction;
        /// <summary>
        /// Guards OnContentRendered so its startup work runs a single time for this window.
        /// </summary>
        bool _shown;
        // Use this ctor from UWP app
        public PlannerHomeNew(bool isRunningAsUWP = false, string _runAsAction=null)
        {
            // Set Telerik theme            
            SetTelerikTheme();
            
            // Set before InitializeComponent so license checks made while the window is built
            // already see the Planner module.
            LicenseUtil.IsPlannerModule = true;

            InitializeComponent();

            this.Icon = ImageConverter.convertBitToBitmap(Properties.Resources.jalvimex_48);
           
            Office2013Palette.LoadPreset(Office2013Palette.ColorVariation.White);
            StyleManager.SetTheme(radRibbonView, new Office2016Theme());
            StyleManager.SetTheme(radTabControl, new Office2013Theme());
           
            // The view model becomes the window's DataContext, and UpdateSignInControl fills its
            // sign-in and license fields right away so the bindings start in the correct state.
            MyViewModel = new PlannerHomeModel();
            MyViewModel.ActionStatusModel = PlannerActionUtil.ActionStatusModel;
            myWindow.DataContext = MyViewModel;
            UpdateSignInControl();
            
            runAsAction = _runAsAction;
            // When running under UWP, the backup, service and sync ribbon groups are hidden.
            if (isRunningAsUWP)
            {
                rrgBackup.Visibility = Visibility.Collapsed;
                rrgService.Visibility = Visibility.Collapsed;
                rrgSync.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // ContentRendered can fire again if the content is replaced; the flag keeps the report
            // load, version notice and run-as action from repeating.
            if (_shown)                
                return;            
            _shown = true;          

            // Loaded normally fires before ContentRendered, so this may be the second call; with
            // the same tab selected it finds the page model already cached and only rebinds it.
            LoadReportControls();
            
            // Check if new version is available and show a build info
            PlannerAddIn.BE.Common.CheckAndShow_NewVersionInfo();

            // A non-empty action is passed to StartRunAsAdminAction, which ignores values it does
            // not recognize.
            if (!string.IsNullOrEmpty(runAsAction))
            {
                StartRunAsAdminAction(runAsAction);
            }
        }

        private void myWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadReportControls();
        }

        /// <summary>
        /// Picks the page for the selected ribbon tab: the tab header chooses which Planner reports
        /// belong to it, the page model is taken from the cache or built, and the group panels,
        /// data contexts and sizes are applied. A tab outside the four headers shows the action
        /// page when its Tag is "Action". Nothing is shown unless the user is signed in or becomes
        /// so.
        /// </summary>
        private void LoadReportControls()
        {
            // Check that view has been properly initialized
            if (pnlReportViewer == null)
                return;
            
            // CheckSignInStatus may start an interactive sign-in, so opening a tab while signed
            // out prompts for one.
            if (CheckSignInStatus())
            {
                // Get selected view tab from radribbonview                 
                string selectedTab = radRibbonView.SelectedTab != null ? radRibbonView.SelectedTab.Header.ToString() : "Home";

                // Every saved report is loaded each time, then filtered to the Planner feature
                // before the per-tab filters below.
                List<GingerExReport> myReports = GingerExReport.Load().Where(x => x.Feature.Equals(Feature.Planner)).ToList();

                List<GingerExReport> matchingReports = new List<GingerExReport>();

                if (selectedTab == "Home")
                {
                    matchingReports = myReports.Where(x => x.Target == Target.TestCases.ToString()).ToList();
                }
                else if (selectedTab == "BA")
                {
                    matchingReports = myReports.Where(x => x.Target == Target.Scenario.ToString() || x.Target == "PlannerAction").ToList();
                }
                else if (selectedTab == "PO")
                {
                    matchingReports = myReports.Where(x => x.Target == Target.TestModules.ToString() || x.Target == Target.Deployment.ToString()).ToList();
                }
                else if (selectedTab == "QA")
                {
                    matchingReports = myReports.Where(x => x.Target == "TestPlan").ToList();
                }
                else
                {
                    // "None" marks a tab with no report group, so the branch below falls through
                    // to the Action or default handling.
                    selectedTab = "None";
                }

                if (selectedTab != "None")
                {
                    pnlReportPage.Visibility = Visibility.Visible;
                    pnlActionPage.Visibility = Visibility.Collapsed;

                    // A cached model is reused as is, so its report list is the one built on the
                    // first visit; reports saved since then show up only after the cache is
                    // cleared.
                    if (reportPageModels.ContainsKey(selectedTab))
                        rp_Model = reportPageModels[selectedTab];
                    else
                    {
                        // Create the data model for the view page
                        rp_Model = new ReportPageModel();
                        rp_Model.Reports = new List<GingerExReport>(matchingReports);
                        // The first matching report opens by default when the group contains at
                        // least one report.
                        if (rp_Model.Reports.Count > 0)
                            rp_Model.CurrentReport = rp_Model.Reports[0];
                        // Each group panel wires its report button to btnReport_Click and its
                        // delete image to btnDeleteReport_Click.
                        rp_Model.ReportGroupPnls = Models.LoadReportGroupPanels(matchingReports, btnReport_Click, null, btnDeleteReport_Click);
                        // Opens the first report only for a newly built model; a cached model
                        // keeps whatever tabs were open before.
                        if (rp_Model.Reports.Count > 0)
                            LoadSelectedReport();
                    }

                    // The picker panel is emptied first because the same GroupBox instances are
                    // moved between cached models as tabs change.
                    spReportPic.Children.Clear();
                    foreach (GroupBox gp in rp_Model.ReportGroupPnls)
                    {
                        spReportPic.Children.Add(gp);
                    }

                    // Set wrap panel width
                    SetGroupBoxWidth();

                    // Bind Ribbon Control Tab to model
                    ((RadRibbonTab)radRibbonView.SelectedTab).DataContext = rp_Model;
                    // The report page shares the model with the ribbon tab, so both bind to the
                    // same current report and report tabs.
                    pnlReportPage.DataContext = rp_Model; // bind to action pane

                    // Storing under the same header key replaces any earlier entry.
                    reportPageModels[selectedTab] = rp_Model;

                    // Set report viewer height after report page data context is set
                    SetReportViewerHeight();
                }
                else if (radRibbonView.SelectedTab != null && radRibbonView.SelectedTab.Tag != null && radRibbonView.SelectedTab.Tag.ToString() == "Action")
                {
                    // The action UI is created once and kept inside the panel for later visits.
                    if (pnlActionPage.Children.Count == 0)
                    {
                        ActionStatusUI actionUI = new ActionStatusUI();
                        pnlActionPage.Children.Add(actionUI);
                    }

                    // Same height formula as SetReportViewerHeight: with a 800-unit-high window
                    // and the 102-unit ribbon row the page gets 800 - 102 - 68 = 630; if the
                    // window is still too small to give a positive value, the old size is kept.
                    double height = this.ActualHeight - rowRibbon.Height.Value - 68;
                    if (height > 0)
                    {
                        pnlActionPage.Height = height;
                        pnlActionPage.Width = this.ActualWidth - 20;
                    }
                    pnlActionPage.Visibility = Visibility.Visible;
                    pnlReportPage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    pnlReportPage.Visibility = Visibility.Visible;
                    pnlActionPage.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Opens rp_Model.CurrentReport in a new report tab placed first in the tab list, makes it
        /// the current tab and shows its viewer. CurrentReport must not be null. Each call adds a
        /// new tab, even if the same report already has one open.
        /// </summary>
        private void LoadSelectedReport()
        {
            // A new list is built and assigned back to ReportTabs instead of inserting into the
            // existing list.
            List<ReportTabModel> new_tabs = new List<ReportTabModel>(rp_Model.ReportTabs);

            // A fresh GUID gives each tab its own TabId, since several tabs can carry the same
            // ReportID.
            ReportTabModel rm_tab = new ReportTabModel { ReportName = rp_Model.CurrentReport.ReportName, ReportID = rp_Model.CurrentReport.ReportID, TabId = Guid.NewGuid().ToString() };
            // The viewer is bound to the scope current at this moment; CheckAndClearReportControls
            // later compares that scope's organization with the active one.
            rm_tab.ReportViewer = new ReportViewer(PlannerScope.GetCurrentScope(), rp_Model.CurrentReport);
            rm_tab.ReportViewer.Margin = new Thickness(5, 0, 5, 0);
                       
            // Add report view
            new_tabs.Insert(0, rm_tab);
            rp_Model.ReportTabs = new_tabs;

            //Bind new tab to view
            rp_Model.CurrentReportTab = rm_tab;
            // Only one viewer is hosted at a time; the panel is emptied before the current tab's
            // viewer is added.
            pnlReportViewer.Children.Clear();
            pnlReportViewer.Children.Add(rp_Model.CurrentReportTab.ReportViewer);

            // Sizing happens before the viewer builds its controls and fills its data, so it
            // starts at the final window size.
            SetReportViewerHeight();

            rp_Model.CurrentReportTab.ReportViewer.InitilizeReportContols();

            // Ready to populate report
            rp_Model.CurrentReportTab.ReportViewer.PopulateReport();
        }

        // Reload reports group pictures
        void LoadReportPic()
        {
            // Rebuilds the group panels from rp_Model.Reports, used after a report is copied or
            // deleted so the picker matches the list.
            rp_Model.ReportGroupPnls = Models.LoadReportGroupPanels(rp_Model.Reports, btnReport_Click, null, btnDeleteReport_Click);
            spReportPic.Children.Clear();
            foreach (GroupBox gp in rp_Model.ReportGroupPnls)
            {
                spReportPic.Children.Add(gp);
            }

            SetGroupBoxWidth();
        }

        /// <summary>
        /// Despite its name this sets column counts, not widths: each group's UniformGrid is laid
        /// out in three columns; every GroupBox content is assumed to be a UniformGrid.
        /// </summary>
        private void SetGroupBoxWidth()
        {
            foreach (GroupBox gb in rp_Model.ReportGroupPnls)
            {
                ((UniformGrid)gb.Content).Columns = 3;
            }
        }

        /// <summary>
        /// Ribbon commands on a report tab: the "Action" tag switches the ribbon to the tab at
        /// index 6, and any other tag is passed to the current viewer's DoRibbonAction. Errors are
        /// logged and shown in a dialog.
        /// </summary>
        private void RadRibbonButton_Click(object sender, RoutedEventArgs e)
        {           
            if (CheckSignInStatus())
            {
                try
                {
                    string tag = (sender as RadRibbonButton).Tag.ToString();
                    if (tag == "Action")
                    {
                        // Setting SelectedIndex raises radRibbonView_SelectionChanged, which calls
                        // LoadReportControls for that tab.
                        radRibbonView.SelectedIndex = 6;
                    }
                    else
                    {
                        // Needs rp_Model and its CurrentReportTab to be set; if not, the resulting
                        // exception is caught and shown below.
                        object obj = rp_Model.CurrentReportTab.ReportViewer.DoRibbonAction(tag);

                        // For a copy, the result is a list. Item 0 is the copied report, and item
                        // 1, when present, is the report that was selected. DoRibbonAction's "Save"
                        // command saves the current view as a report, which is the copy.
                        if (tag.StartsWith("Save")) // i.e.Ribbon commmand is copy report
                        {
                            if (obj != null)
                            {
                                List <object > new_report = (List<object>)obj; //list of copied new report and possible selected report
                                if (new_report.Count > 0)
                                {
                                    GingerExReport copied_report = ((GingerExReport)new_report[0]);

                                    // Add report only if its new
                                    if (new_report.Count>1)
                                    {   
                                        GingerExReport selectedReport = ((GingerExReport)new_report[1]);

                                        // Report IDs are compared, so a save that returned the
                                        // selected report itself (same ID) does not add a
                                        // duplicate entry.
                                        if (!copied_report.ReportID.Equals(selectedReport.ReportID))    // unique reports, add copied report
                                        {
                                            rp_Model.Reports.Add(copied_report);
                                            LoadReportPic();
                                        }     
                                    }
                                    else      // if single report copy t selected report
                                    {
                                        rp_Model.Reports.Add(copied_report);
                                        LoadReportPic();
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Settings and help commands, chosen by the button Tag with hyphens removed, so a Tag of
        /// "Manage-plans" matches "Manageplans". Most cases first require sign-in; service
        /// settings, license and help do not. A Tag that matches no case does nothing.
        /// </summary>
        private void RR_SettingButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var buttonName = (sender as RadRibbonButton).Tag.ToString().Replace("-", "");                                                

                switch (buttonName)
                {
                        
                    case "Manageplans":
                        if (CheckSignInStatus())
                        {
                            ManagePlans plansWindow = new ManagePlans();
                            plansWindow.ShowDialog();
                        }
                        break;                    
                    case "Customfields":

                        if (CheckSignInStatus())
                        {
                            CustomFieldsConfig cs = new CustomFieldsConfig();
                            cs.ShowDialog();
                            // Custom field changes can affect the test case table, so the open
                            // report may need a refresh once the dialog closes.
                            RefreshCurrentReportIfNeeded();
                        }
                        break;
                    case "Advancesettings":
                        if (CheckSignInStatus())
                        {                            
                            PM_AdvancedSettings_UI advSetting = new PM_AdvancedSettings_UI(false);
                            advSetting.ShowDialog();
                        }
                        break;

                    case "Servicesettings":
                        // The service status is checked before the dialog opens so the installer
                        // window reflects the current state.
                        GExServiceInstaller siw = new GExServiceInstaller();
                        siw.CheckServiceStatus();
                        siw.ShowDialog();
                        break;

                    case "Installdatelist":
                        if (CheckSignInStatus())
                        {
                            SchedulerApi.CheckServiceStatus();
                            // OneDriveSchedule stays out of the build (README: its texts go through a string decoder).
                            MessageBox.Show("The OneDrive schedule window is not part of this build.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        break;

                    case "Backupscheduler":
                        if (CheckSignInStatus())
                        {
                            SchedulerApi.CheckServiceStatus();
                            BackupScheduler bs = new BackupScheduler(PlannerScope.GetCurrentScope());
                            bs.ShowDialog();
                        }
                        break;

                    case "Plannersync":
                        if (CheckSignInStatus())
                        {
                            SchedulerApi.CheckServiceStatus();
                            // SyncSettingsUI stays out of the build (README: its captions come from a language table not in the tree).
                            MessageBox.Show("The Planner sync settings window is not part of this build.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        break;
                    case "License":
                        // When signed in, the license page is built from the signed-in Office 365
                        // account; otherwise a fixed page opens.
                        Process.Start(GraphApi.IsSignedIn() ? ProductSetting.GetManageLicenseLink(GraphApi.LoginInfo.Office365Account) : @"https://license.product.example");
                        break;
                    case "Help":
                        Process.Start("http://help.product.example");
                        break;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// After custom fields change, refreshes the current viewer when its report targets test
        /// cases and the matching table is not found in its database. Failures are logged only,
        /// with no message shown.
        /// </summary>
        private void RefreshCurrentReportIfNeeded()
        {
            try
            {
                ReportViewer rv = rp_Model?.CurrentReportTab?.ReportViewer;
                if (rv?.Scope != null && rv?.RV_Model != null)
                {
                    // Only test case reports are checked; reports for other targets are left as
                    // they are.
                    if (rv.RV_Model.CurrentReport.Target.Equals(Target.TestCases.ToString()))
                    {
                        var targetDetail = TargetDetail.GetTargetDetail(Target.TestCases.ToString(), rv.Scope.OrganizationName);
                        if (!DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                        {
                            rv.DoRibbonAction("RefreshView");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        /// <summary>
        /// The ribbon row is set to 25 units when minimized and 102 when expanded, and the report
        /// area is resized to take up the difference.
        /// </summary>
        private void radRibbonView_MinimizedChanged(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (radRibbonView.IsMinimized)
            {
                rowRibbon.Height = new GridLength(25);
            }
            else
                rowRibbon.Height = new GridLength(102);

            SetReportViewerHeight();
        }

        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetReportViewerHeight();
        }

        /// <summary>
        /// Fits the report area to the window: height is ActualHeight minus the ribbon row minus
        /// 68, the panel and tab control get ActualWidth - 10 and the viewer ActualWidth - 20. With
        /// a 1000 by 700 window and a minimized ribbon: height 700 - 25 - 68 = 607, panel width
        /// 990, viewer width 980. Nothing changes while the height would be zero or less or before
        /// a page model exists.
        /// </summary>
        private void SetReportViewerHeight()
        {
            double height = this.ActualHeight - rowRibbon.Height.Value - 68;
            // adjust size to window height
            if (height > 0 && rp_Model != null)
            {
                pnlReportViewer.Height = height;
                radTabControl.Width = pnlReportViewer.Width = this.ActualWidth - 10;
                if (rp_Model.CurrentReportTab != null)
                {
                    rp_Model.CurrentReportTab.ReportViewer.Height = height;
                    rp_Model.CurrentReportTab.ReportViewer.Width = this.ActualWidth - 20;
                }
            }
        }

        /// <summary>
        /// SelectedTab is null while the ribbon is still being built, so loading waits until a tab
        /// is selected.
        /// </summary>
        private void radRibbonView_SelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            // Make sure its not during initialization
            if (radRibbonView.SelectedTab != null)
                LoadReportControls();
        }
        /// <summary>
        /// Shows the viewer of the tab now current and points CurrentReport at the report with that
        /// tab's ReportID.
        /// </summary>
        private void radTabControl_SelectionChanged(object sender, Telerik.Windows.Controls.RadSelectionChangedEventArgs e)
        {
            pnlReportViewer.Children.Clear();
            pnlReportViewer.Children.Add(rp_Model.CurrentReportTab.ReportViewer);
            // FirstOrDefault leaves CurrentReport null when the report has been removed from the
            // list.
            rp_Model.CurrentReport = rp_Model.Reports.FirstOrDefault(a => a.ReportID.Equals(rp_Model.CurrentReportTab.ReportID));
            SetReportViewerHeight();
        }

        /// <summary>
        /// Closes one report tab but never the last one; the first remaining tab becomes current.
        /// </summary>
        private void btRemoveReportView_Click(object sender, RoutedEventArgs e)
        {
            ReportTabModel tab_m = (ReportTabModel)((RadButton)sender).DataContext;            
            List<ReportTabModel> newtabs = new List<ReportTabModel>(rp_Model.ReportTabs);
            if (newtabs.Count > 1)
            {
                newtabs.Remove(tab_m);
                rp_Model.ReportTabs = newtabs;              
                rp_Model.CurrentReportTab = rp_Model.ReportTabs[0];
                // The current report is re-matched by ID to the new current tab, so ribbon actions
                // apply to the visible report.
                rp_Model.CurrentReport = rp_Model.Reports.FirstOrDefault(a => a.ReportID.Equals(rp_Model.CurrentReportTab.ReportID));                
            }
        }

        private void btnReportPic_Click(object sender, RoutedEventArgs e)
        {  
            // The report picker popup opens next to the toggle button that was clicked.
            popReportPic.PlacementTarget = (RadToggleButton)sender;
            popReportPic.IsOpen = true;
        }

        private void btnCloseReportPic_Click(object sender, RoutedEventArgs e)
        {
            popReportPic.IsOpen = false;
        }

        /// <summary>
        /// Opens the report picked in the popup: the clicked button's content is a Grid, and the
        /// Label in its column 0 carries the report ID in its Tag. The popup closes and the report
        /// opens in a new tab.
        /// </summary>
        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            if (CheckSignInStatus())
            {
                try
                {
                    Grid grid = (sender as Button).Content as Grid;
                    var column = grid.Children.Cast<UIElement>().Where(i => Grid.GetColumn(i) == 0).FirstOrDefault() as Label;
                    rp_Model.CurrentReport = rp_Model.Reports.FirstOrDefault(a => a.ReportID == column.Tag.ToString());

                    popReportPic.IsOpen = false;
                    LoadSelectedReport();
                    // Marking the routed event handled stops it from bubbling further up the
                    // visual tree.
                    e.Handled = true;
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Deletes the report whose ID is stored in the clicked image's Tag, after a Yes/No
        /// confirmation: it is removed from storage, its saved views and this page's report list,
        /// and any tabs showing it are closed. If tabs remain the first becomes current; if not,
        /// the first remaining report is opened in a new tab, and with no reports left no report is
        /// shown. The picker is rebuilt at the end.
        /// </summary>
        private void btnDeleteReport_Click(object sender, RoutedEventArgs e)
        {
            Image btnDeleteReport = sender as Image;
            if (btnDeleteReport != null &&
            MessageBox.Show("Are you sure you want to delete this report view?", "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                //remove report image
                GingerExReport.RemoveReport(btnDeleteReport.Tag as string);

                ReportViewInfo.RemoveAllViews(btnDeleteReport.Tag as string);
                rp_Model.Reports.RemoveAll(a => a.ReportID == btnDeleteReport.Tag.ToString());

                //remove report tab
                List<ReportTabModel> newtabs = new List<ReportTabModel>(rp_Model.ReportTabs);                
                newtabs.RemoveAll(a => a.ReportID == btnDeleteReport.Tag.ToString());
                rp_Model.ReportTabs = newtabs;

                //move next or previous avail tabs
                if (newtabs.Count > 0)
                {
                    rp_Model.CurrentReportTab = rp_Model.ReportTabs[0];
                    rp_Model.CurrentReport = rp_Model.Reports.FirstOrDefault(a => a.ReportID.Equals(rp_Model.CurrentReportTab.ReportID));
                }
                else if (rp_Model.Reports.Count > 0)
                {
                    rp_Model.CurrentReport = rp_Model.Reports[0];
                    LoadSelectedReport();
                }   
                LoadReportPic();
            }
            // Set whether or not anything was deleted, so the click never goes on to the report
            // button that contains the image.
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when a sign-in is active, trying an interactive sign-in first when none is.
        /// Sign-in errors are logged and shown, with a permissions title when the message mentions
        /// a Graph service exception, and a sign-in prompt when it still fails. The bound sign-in
        /// state is refreshed after any attempt, but not when the user was already signed in.
        /// </summary>
        public bool CheckSignInStatus()
        {
            bool isSignedIn = false;
            if (!GraphApi.IsSignedIn())
            {
                try
                {
                    PlannerScope.LogintoPlanner();
                    // The backup tab depends on the license, so it is re-evaluated after each
                    // successful sign-in.
                    showOrHideBackupTab();
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    // The message is lowercased so the Graph service exception text matches
                    // regardless of case.
                    if (ex.Message.ToLower().Contains("microsoft.graph.serviceexception"))
                    {
                        MessageBox.Show(ex.Message, "Insufficient Permissions to access Office 365 tenant", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                if (!GraphApi.IsSignedIn())
                    MessageBox.Show("Please Sign-in to Office 365 to use the Platform and Microsoft OneDrive...", "Sign-in required", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    isSignedIn = true;

                UpdateSignInControl();
            }
            else
                isSignedIn = true;
            return isSignedIn;
        }

        /// <summary>
        /// After sign-out only the bound sign-in state is updated; cached report pages stay in
        /// place until the next sign-in checks the organization.
        /// </summary>
        private void btnPlLogout_Click(object sender, RoutedEventArgs e)
        {
            PlannerScope.SignOutPlanner();
            UpdateSignInControl();
        }

        /// <summary>
        /// Same sign-in and error handling as in CheckSignInStatus; on success, cached report pages
        /// that belong to another organization are dropped and the selected tab is reloaded.
        /// </summary>
        private void btnPlLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PlannerScope.LogintoPlanner();
                showOrHideBackupTab();
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                if (ex.Message.ToLower().Contains("microsoft.graph.serviceexception"))
                {
                    MessageBox.Show(ex.Message, "Insufficient Permissions to access Office 365 tenant", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            UpdateSignInControl();

            // Clear the cached report pages when Sign-Out/Sign-in so that they get all reloaded
            if (GraphApi.IsSignedIn())
            {
                // Clear report controls if org differs from current session as it might be showing wrong report data                
                CheckAndClearReportControls();

                // Reload report view controls
                LoadReportControls();
            }
        }

        /// <summary>
        /// The backup tab is shown for trial licenses and for signed-in users with a pro license,
        /// and hidden for everyone else.
        /// </summary>
        private void showOrHideBackupTab()
        {
            //if user login succesfully based on the license planner shows backup tab. 
            if (LicenseUtil.IsTrialVersion(PlannerScope.GetCurrentScope(),true))
            {
                rrtBackup.Visibility = Visibility.Visible;
            }
            else
            {
                LicenseInfo licInfo = new LicenseInfo { };
                if (GraphApi.IsSignedIn() && ProductSetting.IsProLicensedUser(GraphApi.LoginInfo.Office365Account, out licInfo))
                    rrtBackup.Visibility = Visibility.Visible;
                else
                    rrtBackup.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Copies sign-in and license state into the view model; the license message is shown only
        /// when it is non-empty and a user is signed in, and the account name is set only while
        /// signed in.
        /// </summary>
        public void UpdateSignInControl()
        {
            // update ViewModel
            var licenseMsg = PlannerScope.CheckLicenseMessage();
            MyViewModel.LicenseMessage = licenseMsg;
            if (!string.IsNullOrEmpty(licenseMsg))              
                MyViewModel.ShowLicenseMessage = true;
            else
                MyViewModel.ShowLicenseMessage = false;

            if (GraphApi.IsSignedIn())
            {
                MyViewModel.IsLogin = true;
                MyViewModel.LoginAccount = GraphApi.LoginInfo.Office365Account;
            }
            else
            {
                MyViewModel.IsLogin = false;
                MyViewModel.ShowLicenseMessage = false;
            }
        }
        /// <summary>
        /// Clears every cached report page when any open viewer's scope belongs to an organization
        /// other than the current one (compared case-insensitively), so reports from the old
        /// session are not shown. A single mismatch is enough to drop the whole cache. Errors are
        /// logged only.
        /// </summary>
        void CheckAndClearReportControls()
        {
            try
            {
                // Clear report controls if org differs from current session as it might be showing wrong report data
                bool isClering = false;
                ScopeConfig scopeConfig = PlannerScope.GetCurrentScope();
                foreach (KeyValuePair<string, ReportPageModel> kv in reportPageModels)
                {
                    foreach (ReportTabModel rtm in kv.Value.ReportTabs.Where(a => a.ReportViewer != null))
                    {
                        if (rtm.ReportViewer.Scope != null && !rtm.ReportViewer.Scope.OrganizationName.Equals(scopeConfig.OrganizationName, StringComparison.OrdinalIgnoreCase))
                        {
                            isClering = true;
                            break;
                        }
                    }
                }

                if (isClering)
                {
                    reportPageModels.Clear();
                    pnlReportPage.DataContext = null;
                    pnlReportViewer.Children.Clear();
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        /// <summary>
        /// Runs the service command passed on the command line, with surrounding whitespace
        /// removed: start, install or uninstall the scheduler service. Unknown values are ignored
        /// and failures are logged only. Static, so it does not depend on window state.
        /// </summary>
        internal static void StartRunAsAdminAction(string action)
        {
            try
            {
                switch (action.Trim())
                {
                    case "--sssservice_netstart":                        
                            SchedulerApi.StartService();
                        break;

                    case "--sssservice_install":                        
                            SchedulerApi.InstallService();                   
                        break;

                    case "--sssservice_uninstall":                        
                            SchedulerApi.UnInstallService();
                        break;
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }

        /// <summary>
        /// Sets the application-wide Telerik theme; it runs before InitializeComponent so the
        /// controls are built with that theme.
        /// </summary>
        void SetTelerikTheme()
        {
            try
            {
                StyleManager.ApplicationTheme = new SummerTheme();               
            }
            catch      // In case you get errors                
            {
                StyleManager.ApplicationTheme = new SummerTheme();
            }
        }

        /// <summary>
        /// Ends the whole process with exit code 0 when this window closes, including any other
        /// windows or threads still running.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {            
            Environment.Exit(0);
        }
        /// <summary>
        /// Opens a fixed help page on importing and running manual test cases.
        /// </summary>
        private void miHelp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://help.product.example/ImportAndExecuteManualTestCases.htm");
        }
    }
}
