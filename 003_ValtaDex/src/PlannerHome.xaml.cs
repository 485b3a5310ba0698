/*
 * Main planner window: it builds report and action tiles that call its own click handlers, opens
 * each chosen report in a new closable tab, and sends most menu commands through a sign-in gate
 * before showing their dialogs. The gate, CheckSignInStatus, tries an interactive login when the
 * Graph API has no session, then updates the tile control's sign-in display. The static
 * IsRefreshReportList flag is state shared with other code: once it is set, the next switch to the
 * Dashboard tab clears it and rebuilds the tiles. Closing this window ends the whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using System.Diagnostics;
using Planner.UtilityUI;
using PlannerLib.Consent;
using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Utilities;
using ValtaDex.Planner.UtilityUI;
using ValtaDex.Planner.UtilityUI.SettingsUI;
using ValtaDex.UtilityUI;
using ElreVan.Utilities;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for PlannerHome.xaml
    /// </summary>
    public partial class PlannerHome : MetroWindow
    {
        /// <summary>
        /// Public and static so other windows can set it. It is read and cleared only in
        /// reportTab_SelectionChanged, which then rebuilds the tiles once.
        /// </summary>
        public static bool IsRefreshReportList = false;
        
        /// <summary>
        /// Set on the first render so the new-version notice in OnContentRendered runs once per
        /// window.
        /// </summary>
        private bool _shown;
        public PlannerHome()
        {
            // The Telerik application theme is set before InitializeComponent so controls created
            // from the XAML pick it up.
            SetTelerikTheme();
            LicenseUtil.IsPlannerModule = true;
            InitializeComponent();
            // Both handlers are handed to the tiles and LoadSlider follows. RefreshPage repeats
            // this same sequence after clearing the controls.
            ucReports.setTileControl(Feature.PlannerAddIn, btnReport_Click, btnAction_Click);
            ucReports.LoadSlider();
            dashBoard.InitializeDashBoard(false);
        }

        public void showHomePage()
        {
            reportTab.SelectedIndex = 0;
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            // Each report click passes the sign-in gate first. When it returns false, nothing else
            // happens beyond the gate's own messages.
            if (CheckSignInStatus())
            {
                try
                {
                    // The Label in grid column 0 of the button's content carries both values: its
                    // Content becomes the tab header and its Tag names the report passed to
                    // O365ReportsItem.
                    Label lbl = ((sender as Button).Content as Grid).Children.Cast<UIElement>().Where(i => Grid.GetColumn(i) == 0).FirstOrDefault() as Label;

                    MetroTabItem ReportTab = new MetroTabItem();
                    ReportTab.Header = lbl.Content as string;
                    ControlsHelper.SetHeaderFontSize(ReportTab, 14);
                    ReportTab.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    ReportTab.Margin = new Thickness(0, 8, 0, 0);
                    ReportTab.CloseButtonEnabled = true;
                    // The tab holds a Frame, and the Frame holds the report page. UpdateScope
                    // unwraps tab, then Frame, then O365ReportsItem in that order.
                    Frame f = new Frame();

                    ReportTab.Content = f;
                    f.Content = new O365ReportsItem(lbl.Tag as string);
                    reportTab.Items.Add(ReportTab);
                    ReportTab.Focus();
                    // Marks the routed event handled so it stops bubbling to parent elements.
                    e.Handled = true;
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            if (CheckSignInStatus())
            {
                try
                {
                    // The button's Tag holds the action name. It is compared case-sensitively with
                    // the saved ActionSettings and the first match is used; with no match, setting
                    // is null.
                    string actionName = (sender as System.Windows.Controls.Button).Tag.ToString();
                    var setting = ActionSettings.Load().FirstOrDefault(a => a.ActionName.Equals(actionName));
                    // Runs the action against the current planner scope with an empty list of
                    // rows.
                    PlannerAction.ExecuteAction(PlannerScope.GetCurrentScope(), setting, new List<Dictionary<string, string>>());
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Returns true at once if already signed in. Otherwise it attempts a login, reports any
        /// error, checks again, and returns true only if that second check succeeds. The sign-in
        /// display is refreshed only on this login path.
        /// </summary>
        private bool CheckSignInStatus()
        {
            bool CheckSignInStatus = false;
            if (!GraphApi.IsSignedIn())
            {
                try
                {
                    PlannerScope.LogintoPlanner();
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    // Matching is case-insensitive through ToLower. For example, a message
                    // containing "AzureAD" is shown raw as information instead of as a detailed
                    // error.
                    if (ex.Message.ToLower().Contains("azuread"))
                    {
                        MessageBox.Show(ex.Message, "Sign In Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // Checked again whether or not the login threw, so the result reflects the session
                // actually in place.
                if (!GraphApi.IsSignedIn())
                {
                    MessageBox.Show("You need to sign-in to API to perform Planner/O365 operations.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);                    
                }
                else
                {
                    CheckSignInStatus = true;
                }
                ucReports.UpdateSignInControl();
            }
            else
            {
                CheckSignInStatus = true;
            }
            return CheckSignInStatus;
        }

        public void UpdateScope()
        {
            // Every tab not headed "Dashboard" is treated as a report tab built by
            // btnReport_Click. Each one reloads the exchange servers for its own report.
            foreach (var item in reportTab.Items)
            {
                if ((item as MetroTabItem).Header.ToString() != "Dashboard")
                {                    
                    var rItem = ((Frame)(item as MetroTabItem).Content).Content as O365ReportsItem;
                    rItem.UpdateExchangeServers(rItem.report);
                }                
            }
        }

        public void RefreshPage()
        {
            // The controls are cleared before the tiles are set up again, so the rebuilt list
            // replaces the one shown.
            ucReports.ClearControls();
            ucReports.setTileControl(Feature.PlannerAddIn, btnReport_Click, btnAction_Click);
            ucReports.LoadSlider();
        }

        private void SetTelerikTheme()
        {
            try
            {
                // The theme name comes from the advanced settings. Any exception while loading or
                // resolving it falls back to the Summer theme.
                Telerik.Windows.Controls.StyleManager.ApplicationTheme = ThemeManager.FromName(AdvancedSettings.Load().TelerikTheme);                                                
            }
            catch
            {
                Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Telerik.Windows.Controls.SummerTheme();
            }
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Exits with code 0, so closing this window ends the application even if other windows
            // are still open.
            System.Environment.Exit(0);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            PM_AboutBox about = new global::Planner.UtilityUI.PM_AboutBox();
            about.ShowDialog();
        }

        private void miManageLicense_Click(object sender, RoutedEventArgs e)
        {
            // Opens the address with the shell, which normally uses the default browser.
            System.Diagnostics.Process.Start("http://www.thermaltake.com");
        }

        private void miHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://docs.microsoft.com/en-us/exchange/exchange-planner");
        }

        private void MI_CustomFields_Click(object sender, RoutedEventArgs e)
        {
            if (CheckSignInStatus())
            {
                CustomFieldsConfig customfieldsconfig = new CustomFieldsConfig();
                customfieldsconfig.ShowDialog();
            }
        }

        private void MI_AdvSettings_Click(object sender, RoutedEventArgs e)
        {
            PlannerAddIn.UI.PM_AdvancedSettings_UI pam = new PlannerAddIn.UI.PM_AdvancedSettings_UI(false);
            pam.ShowDialog();
        }

        private void MI_ManagePlans_Click(object sender, RoutedEventArgs e)
        {
            if (CheckSignInStatus())
            {
                PlannerAddIn.UI.ManagePlans mpui = new PlannerAddIn.UI.ManagePlans();
                mpui.ShowDialog();
            }
        }

        private void MI_ServiceSettings_Click(object sender, RoutedEventArgs e)
        {
            // The service status is checked before the dialog opens, so the dialog shows the
            // current state.
            GExServiceInstaller gExServiceInstaller = new GExServiceInstaller();
            gExServiceInstaller.CheckServiceStatus();
            gExServiceInstaller.ShowDialog();
        }

        private void reportTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flag is cleared before RefreshPage runs, so each time it is set the tiles are
            // rebuilt only on the next move to the Dashboard tab.
            if (IsRefreshReportList)
            {
                if (reportTab.SelectedItem != null &&
                    (reportTab.SelectedItem as MetroTabItem).Header.ToString() == "Dashboard")
                {
                    IsRefreshReportList = false;
                    RefreshPage();
                }
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (_shown)
                return;

            _shown = true;

            // Thanks to _shown, this runs once per window, on the first content render.
            PlannerAddIn.BE.Common.CheckAndShow_NewVersionInfo();
        }


        private void miOndriveScheduler_Click(object sender, RoutedEventArgs e)
        {
            if (CheckSignInStatus())
            {
                // The scheduler service status is checked after sign-in, even though only a
                // message follows.
                SchedulerApi.CheckServiceStatus();
               
                // OneDriveSchedule stays out of the build (README: its texts go through a string decoder).
                MessageBox.Show("The OneDrive schedule window is not part of this build.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void miBackupScheduler_Click(object sender, RoutedEventArgs e)
        {
            if (CheckSignInStatus())
            {
                SchedulerApi.CheckServiceStatus();
                // The dialog receives the planner scope that is current when it opens.
                BackupScheduler bkps = new BackupScheduler(PlannerScope.GetCurrentScope());
                bkps.ShowDialog();
            }  
        }
    }
}
