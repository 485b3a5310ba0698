/*
 * Runs the application shell. It is a metro-style window whose navigation frame switches between
 * four pages; each page is created once as a field, so it keeps its state across switches.
 * Construction applies the Telerik theme, prepares the database table structure, sets the
 * PowerShell execution policy, and picks the start page from the first command-line argument. On
 * first render the window creates the database, checks the licence, asks for scopes when none are
 * saved, and may hand over to the Planner window. Tile handlers set the product name and rebuild
 * the title with licence status, and menu handlers open modal dialogs and push any changes to the
 * pages.
 */
using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using ValtaDex.UtilityUI;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management.Automation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using Telerik.Windows.Controls;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The same instances are reused by every navigation, so a page's open tabs survive
        /// switching, and ManageScopes and MI_CustomReport_Click update exactly these pages.
        /// </summary>
        O365Reports o365Reports = new O365Reports();
        SPReports spReports = new SPReports();
        O365Admin o365Admin = new O365Admin();
        O365Videos o365Videos = new O365Videos();

        /// <summary>
        /// Leading part of the window title; each tile handler sets it before SetProductTitle so
        /// the title names the page being shown.
        /// </summary>
        string _prTitle = string.Empty;
        /// <summary>
        /// Set on the first render so the database, licence and scope setup in OnContentRendered
        /// runs only once per window.
        /// </summary>
        bool _shown;
        // "planner": the Planner window opens instead of this one once the licence check passes.
        bool _startPlanner;

        /// <summary>
        /// Default start on the reports page, with the same setup steps as the argument
        /// constructor.
        /// </summary>
        public MainWindow()
        {            
            InitializeComponent();
            SetTelerikTheme();

            DBManager.ManageDBTableStructure();           
            EnableExecutionPolicy();
            // SetCompatibleTextRenderingDefault must be called before the first Windows Forms
            // window is created, otherwise it throws, so both calls sit in construction.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            _prTitle = "O365 Reports";
            _NavigationFrame.Navigate(o365Reports);
            SetProductTitle();
        }

        /// <summary>
        /// Start with command-line arguments, of which at least one is required because args[0] is
        /// read directly. The reports page is shown first and is replaced only for "video",
        /// compared case-insensitively, which also swaps the window icon. Example: args {"VIDEO"}
        /// gives the title "M365 Videos" and the videos page. "planner" keeps the reports page and
        /// only sets _startPlanner. Any other value behaves like the default constructor.
        /// </summary>
        public MainWindow(string[] args)
        {
            InitializeComponent();
            SetTelerikTheme();

            DBManager.ManageDBTableStructure();
            EnableExecutionPolicy();
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            _prTitle = "O365 Reports";
            _NavigationFrame.Navigate(o365Reports);
            if (args[0].Equals("video", StringComparison.OrdinalIgnoreCase))
            {
                _prTitle = "M365 Videos";
                _NavigationFrame.Navigate(o365Videos);
                this.Icon = ImageConverter.convertBitToBitmap(Properties.Resources.O365Video);
            }               
            _startPlanner = args[0].Equals("planner", StringComparison.OrdinalIgnoreCase);
            SetProductTitle();
        }


        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
            {
                return;
            }

            _shown = true;

            DBManager.CreateDatabase();

            string errMsg = string.Empty;
            // errMsg carries status text even on success; a trial reports text starting "Trial
            // Valid", which goes into the title and skips the support check below.
            var licenseRes = LicenseUtil.IsValidTrialorLicensedVersion(ref errMsg);
            if (!licenseRes)
            {
                System.Windows.MessageBox.Show(errMsg, "License Alert", MessageBoxButton.OK, MessageBoxImage.Information);
                // An invalid licence gets one chance to register: the check reruns after the modal
                // dialog closes, and the process exits with code 0 if it still fails.
                RegisterLicense();
                licenseRes = LicenseUtil.IsValidTrialorLicensedVersion(ref errMsg);
                if (!licenseRes)
                {
                    System.Environment.Exit(0);
                }
            }
            else
            {
                if (errMsg.StartsWith("Trial Valid", StringComparison.OrdinalIgnoreCase))
                { 
                    this.Title = $"{_prTitle} - {errMsg}";                                            
                }
            }

            // A valid non-trial licence also gets the support check. Only errMsg decides the title
            // here; when it is empty, the title set in the constructor stays.
            if (licenseRes)
            {
                if (!errMsg.StartsWith("Trial Valid", StringComparison.OrdinalIgnoreCase))
                {
                    licenseRes = LicenseUtil.IsValidSupportLicensedVersion(ref errMsg);
                    if (!String.IsNullOrEmpty(errMsg))
                    {
                        this.Title = $"{_prTitle} - {errMsg}";
                    }
                }
            }

            // An empty saved scope list opens the scope dialog at startup, before any Planner
            // hand-off.
            if (ScopeConfig.Load().Count == 0)
            {
                ManageScopes();
            }

            if (_startPlanner)
            {
                new PlannerHome().Show();
                // Hide, unlike Close, does not raise Closed, so the process exit in
                // MetroWindow_Closed is not reached while the Planner window is open.
                Hide();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each tile handler toggles the drawer too, so picking a tile closes the drawer that
            // was opened here.
            AppDrawerPopUp.IsOpen = !AppDrawerPopUp.IsOpen;
        }
        /// <summary>
        /// The scope dialog is modal. Only when it reports updated servers are the reports,
        /// SharePoint and videos pages told to reload their scope; the admin page is not told.
        /// </summary>
        private void ManageScopes()
        {
            ExchConfigUI exchConfigUI = new ExchConfigUI();
            exchConfigUI.ShowDialog();
            if (exchConfigUI != null && exchConfigUI.IsServersUpdated)
            {
                o365Reports.UpdateScope();
                spReports.UpdateScope();
                o365Videos.UpdateScope();
            }             
        }

        private void tileO365Reports_Click(object sender, RoutedEventArgs e)
        {        
            _prTitle =  "O365 Reports" ;
            SetProductTitle();
            _NavigationFrame.Navigate(o365Reports);
            // Resets the page to its Home tab; reopening a page otherwise shows whichever tab was
            // last selected.
            o365Reports.showHomePage();
            AppDrawerPopUp.IsOpen = !AppDrawerPopUp.IsOpen;
        }

        private void tileO365Admin_Click(object sender, RoutedEventArgs e)
        {
            _prTitle = "O365 Admin";
            SetProductTitle();
            _NavigationFrame.Navigate(o365Admin);
            AppDrawerPopUp.IsOpen = !AppDrawerPopUp.IsOpen;
        }

        private void tileSPReports_Click(object sender, RoutedEventArgs e)
        {
            _prTitle = "SharePoint Reports";
            SetProductTitle();
            _NavigationFrame.Navigate(spReports);
            spReports.showHomePage();
            AppDrawerPopUp.IsOpen = !AppDrawerPopUp.IsOpen;
        }

        private void tileVideo_Click(object sender, RoutedEventArgs e)
        {
            _prTitle = "M365 Videos";
            SetProductTitle();
            _NavigationFrame.Navigate(o365Videos);
            o365Videos.showHomePage();
            AppDrawerPopUp.IsOpen = !AppDrawerPopUp.IsOpen;
        }

        /// <summary>
        /// Does the same as MI_Scope_Click.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ManageScopes();
        }

        #region NavBar
        private void MI_Scope_Click(object sender, RoutedEventArgs e)
        {
            ManageScopes();
        }
        private void MI_Scheduler_Click(object sender, RoutedEventArgs e)
        {
            // The service status is checked before the scheduling dialog opens.
            SchedulerApi.CheckServiceStatus();
            var windowsFormsHost = new GingerEx.SchedulingForm();
            windowsFormsHost.ShowDialog();
        }
        private void MI_CustomReport_Click(object sender, RoutedEventArgs e)
        {
            ReportConfig reportConfig = new ReportConfig();
            reportConfig.ShowDialog();
            // The three report-bearing pages rebuild their tiles only when the dialog reports a
            // change; their open tabs are left as they are.
            if (reportConfig.IsReportsUpdated)
            {
                o365Reports.RefreshPage();
                spReports.RefreshPage();
                o365Videos.RefreshPage();
            }
        }
        private void MI_MailServer_Click(object sender, RoutedEventArgs e)
        {
            MailServerSettingModal m = new MailServerSettingModal();
            m.ShowDialog();
        }
        private void MI_ServiceSettings_Click(object sender, RoutedEventArgs e)
        {
            GExServiceInstaller gExServiceInstaller = new GExServiceInstaller();
            // The status is queried before ShowDialog so the dialog opens already reflecting the
            // current service state.
            gExServiceInstaller.CheckServiceStatus();
            gExServiceInstaller.ShowDialog();

        }
        private void MI_AdvSettings_Click(object sender, RoutedEventArgs e)
        {
            AdvancedSettingsWin a = new AdvancedSettingsWin();
            a.ShowDialog();
        }

        private void MI_About_Click(object sender, RoutedEventArgs e)
        {
            AboutBox a = new AboutBox();
            a.ShowDialog();
        }

        private void MI_RegLicence_Click(object sender, RoutedEventArgs e)
        {
            RegisterLicense();
            // The title is recomputed so the licence text reflects the newly registered licence.
            SetProductTitle();
        }

        /// <summary>
        /// Rebuilds the title from _prTitle using the same licence rules as OnContentRendered, but
        /// never registers or exits. A trial gives "name - trial text". A valid full licence
        /// appends the support message when there is one and otherwise shows just the name. An
        /// invalid licence appends the failure text. Example: with _prTitle "O365 Reports" and a
        /// valid licence whose support check leaves errMsg empty, the title is "O365 Reports".
        /// </summary>
        private void SetProductTitle()
        {
            string errMsg = string.Empty;
            bool licenseRes = LicenseUtil.IsValidTrialorLicensedVersion(ref errMsg);

            // The trial test comes before licenseRes, so trial text is shown whatever the check
            // returned.
            if (errMsg.StartsWith("Trial Valid", StringComparison.OrdinalIgnoreCase))
            {
                this.Title = $"{_prTitle} - {errMsg}";
            }
            else if (licenseRes)
            {
                licenseRes = LicenseUtil.IsValidSupportLicensedVersion(ref errMsg);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    this.Title = $"{_prTitle} - {errMsg}";
                }
                else
                {
                    this.Title = _prTitle;
                }
            }
            else 
            {
                this.Title = $"{_prTitle} - {errMsg}";
            }
        }


        private void RegisterLicense()
        {
            LicenseRegister licenseWin = new LicenseRegister();
            licenseWin.ShowDialog();
        }

        private void MI_CusFeedback_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://github.com/ginger-automation/Ginger/labels/O365Reports");
        }

        #endregion

        #region Private methods   
        /// <summary>
        /// Runs only while the saved IsPSExecPolicySet flag is false. It sets RemoteSigned for the
        /// process scope in an in-process PowerShell instance, logs the resulting policy list, and
        /// saves the flag so later starts skip this step. Any exception is logged and swallowed so
        /// construction continues; if it happens before the save, the flag stays false and the
        /// attempt repeats on the next start.
        /// </summary>
        private void EnableExecutionPolicy()
        {
            try
            {
                AdvancedSettings advSettings = AdvancedSettings.Load();
                if (false == advSettings.IsPSExecPolicySet)
                {
                    PowerShell ps = PowerShell.Create();
                    ps.AddScript("set-ExecutionPolicy RemoteSigned -Scope Process");
                    // The script and the command run together in the one Invoke below, and the
                    // output objects are logged one per line.
                    ps.AddCommand("get-ExecutionPolicy").AddParameter("List");
                    var res = ps.Invoke();
                    StringBuilder str = new StringBuilder();
                    foreach (var a in res)
                    {
                        str.AppendLine(a.ToString());
                    }
                    Tracer.Log(str.ToString());
                    ps.Stop();
                    advSettings.IsPSExecPolicySet = true;
                    AdvancedSettings.Save(advSettings);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
        }
        #endregion
        #region UI Automation

        /// <summary>
        /// Uses the theme name saved in the advanced settings; any failure, whether loading the
        /// settings or resolving the name, falls back to SummerTheme.
        /// </summary>
        private void SetTelerikTheme()
        {
            try
            {
                StyleManager.ApplicationTheme = ThemeManager.FromName(AdvancedSettings.Load().TelerikTheme);
            }
            catch
            {
                StyleManager.ApplicationTheme = new Telerik.Windows.Controls.SummerTheme();
            }
        }
        #endregion
        #region Events

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the whole process, including any other windows it opened.
            System.Environment.Exit(0);
        }
        
        #endregion
    }
}
