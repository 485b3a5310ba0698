/*
 * Shows the saved scope configurations (on-premise Exchange, on-premise SharePoint, Active
 * Directory, Office 365 and hybrid) in a grid, and lets the user add, edit or remove them through
 * separate modal dialogs. The grid columns are built in code once, and the rows are rebuilt from
 * ScopeConfig.Load each time PopulateGridView runs. That happens on window load and after every
 * dialog that returns true or every confirmed delete. Each of those changes also sets
 * IsServersUpdated, so code that opened this window can tell afterwards whether anything changed.
 * Office 365 and hybrid dialogs open only after a PowerShell module check passes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using GingerEx.UtilityUI;
using GingerEx.Utilities;
using ElreVan.Utilities;


namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ExchConfigUI.xaml
    /// </summary> 
    public partial class ExchConfigUI :MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Reset to false on construction and set to true after each successful add, edit or
        /// delete; nothing in this class sets it back to false later.
        /// </summary>
        public bool IsServersUpdated = false;
        public ExchConfigUI()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it uses dgvServers and the window
            // resources that the XAML creates.
            InitializeGridView();
            IsServersUpdated = false;
        }

        /// <summary>
        /// Inserts seven columns at fixed indexes 0 to 6, ahead of any columns already declared on
        /// the grid: a delete-button column, an edit-button column, a hidden unbound text column,
        /// then four text columns bound to ServerData properties.
        /// </summary>
        private void InitializeGridView()
        {
            Tracer.LogEntrace();
            DataGridTemplateColumn spacerColumnDel = new DataGridTemplateColumn();
            // The template comes from this window's Resources; if the key is missing, the as cast
            // yields null and the column has no cell template.
            spacerColumnDel.CellTemplate = this.Resources["SpacerColumnTemplate"] as DataTemplate;
            spacerColumnDel.Header = "";
            spacerColumnDel.Width = 30;
            dgvServers.Columns.Insert(0, spacerColumnDel);

            DataGridTemplateColumn spacerColumnEdit = new DataGridTemplateColumn();
            spacerColumnEdit.CellTemplate = this.Resources["SpacerColumnTemplateEdit"] as DataTemplate;
            spacerColumnEdit.Header = "";
            spacerColumnEdit.Width = 30;
            dgvServers.Columns.Insert(1, spacerColumnEdit);

            DataGridTextColumn spacerColumn = new DataGridTextColumn();
            spacerColumn.Header = "";
            spacerColumn.Visibility = Visibility.Collapsed;
            dgvServers.Columns.Insert(2, spacerColumn);

            DataGridTextColumn column = new DataGridTextColumn();           
            TextBlock header1= new TextBlock();
            header1.Text = "OrganizationName";
            column.Header = header1;
            column.Binding = new System.Windows.Data.Binding("OrganizationName");
            // The cell style comes from application-level resources, not from this window's
            // resources.
            column.ElementStyle = System.Windows.Application.Current.Resources["ColumDataStlye"] as Style;
            dgvServers.Columns.Insert(3, column);

            DataGridTextColumn columnScopeType = new DataGridTextColumn();            
            TextBlock header = new TextBlock();
            header.Text = "ScopeType";
            columnScopeType.Header = header;
            columnScopeType.Binding = new System.Windows.Data.Binding("ScopeType");
            columnScopeType.ElementStyle = System.Windows.Application.Current.Resources["ColumDataStlye"] as Style;
            dgvServers.Columns.Insert(4, columnScopeType);

            DataGridTextColumn column1 = new DataGridTextColumn();            
            TextBlock header2 = new TextBlock();
            header2.Text = "ExchangeServer";
            column1.Header = header2; 
            column1.Binding = new System.Windows.Data.Binding("ExchangeServer");
            column1.ElementStyle = System.Windows.Application.Current.Resources["ColumDataStlye"] as Style;
            dgvServers.Columns.Insert(5, column1);

            DataGridTextColumn column2 = new DataGridTextColumn();           
            TextBlock header3 = new TextBlock();
            header3.Text = "User Name";
            column2.Header = header3;
            // The header text has a space, but the binding path must match the property name
            // UserName.
            column2.Binding = new System.Windows.Data.Binding("UserName");
            column2.ElementStyle = System.Windows.Application.Current.Resources["ColumDataStlye"] as Style;
            dgvServers.Columns.Insert(6, column2);

            Tracer.LogExit();
        }
        private void btAddServer_Click(object sender, RoutedEventArgs e)
        {
            AddExchConfig addExchConfigWin = new AddExchConfig();
            // Like the other add handlers, this reloads the grid and flags a change only when the
            // dialog result is true; a cancelled dialog leaves both unchanged.
            if (addExchConfigWin.ShowDialog().Value)
            {
                PopulateGridView();
                IsServersUpdated = true;
            }
            
        }

        private void btOnPremiseSharePt_Click(object sender, RoutedEventArgs e)
        {
            SharePtConfigWin addOnPremiseSharePt = new SharePtConfigWin();
            if(addOnPremiseSharePt.ShowDialog().Value)
            {
                PopulateGridView();
                IsServersUpdated = true;
            }
        }

        private void btADDomain_Click(object sender, RoutedEventArgs e)
        {
            ADConfigWin addADConfigWin = new ADConfigWin();
            if (addADConfigWin.ShowDialog().Value)
            {
                PopulateGridView();
                IsServersUpdated = true;
            }
        }

        private void btnAddOffice365_Click(object sender, RoutedEventArgs e)
        {
            // If the module is missing, the check itself shows an information dialog, and the
            // Office 365 dialog is never opened.
            if (IsRequiredPowershellModuleInstalled())
            {
                Office365ConfigUI cfgOffice365 = new Office365ConfigUI();
                if (cfgOffice365.ShowDialog().Value)
                {
                    PopulateGridView();
                    IsServersUpdated = true;
                }
            }
        }

       private void PopulateGridView()
        {
            Tracer.LogEntrace();
            // Clearing ItemsSource first makes the grid drop its old rows. A plain List raises no
            // change notifications, so every change is shown by rebuilding and reassigning the
            // whole list.
            dgvServers.ItemsSource = null;
            // Custom scopes are filtered out here, so they never appear in the grid and cannot be
            // edited or deleted from this window.
            var settingsScopes = GingerEx.Settings.ScopeConfig.Load().Where(x => x.ScopeType != ScopeType.Custom).ToList();
            List<ServerData> servers = new List<ServerData>();
            foreach (GingerEx.Settings.ScopeConfig scope in settingsScopes)
            {
                // ScopeType is turned into its name string for display. Office365Account is copied
                // as well, although none of the columns added in InitializeGridView binds to it.
                servers.Add(new ServerData() { ExchangeServer = scope.ExchangeServer,OrganizationName = scope.OrganizationName, ScopeType = scope.ScopeType.ToString(), UserName = scope.UserName,Office365Account = scope.Office365Account});

            }            
            dgvServers.ItemsSource = servers;
            SetGridColumnWidth();
            Tracer.LogExit();
        }

        private void SetGridColumnWidth()
        {
        }

        /// <summary>
        /// To confirm to do setup for using Office365 PowerShell module or not.
        /// </summary>
        private bool IsRequiredPowershellModuleInstalled()
        {        
            // Starts as true and becomes false only when the module check fails. In that case the
            // PSModuleInfo dialog is shown modally, its result is ignored, and false is returned
            // so the caller stops.
            bool result = true;
            if (!NetworkUtil.IsADAzurePowerShellModuleInstalled())
            {
                result = false;               
                GingerEx.UtilityUI.PSModuleInfo psModuleInfo = new GingerEx.UtilityUI.PSModuleInfo();
                psModuleInfo.ShowDialog();
            }      
            return result;
        }

        private void btnHybrid_Click(object sender, RoutedEventArgs e)
        {
            if (IsRequiredPowershellModuleInstalled())
            {
                HybridConfig HybCfgWin = new HybridConfig();
                if (HybCfgWin.ShowDialog().Value)
                {
                    PopulateGridView();
                    IsServersUpdated = true;
                }
            }
        }

        private void ExchServerConfig_Load(object sender, RoutedEventArgs e)
        {
            // The grid stays empty until this Load handler runs the first population.
            PopulateGridView();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Depends on the clicked button's Tag holding that row's ServerData object.
            ServerData server = (sender as Button).Tag as ServerData;           
            if(MessageBox.Show("Are you sure you want to remove the selected Server?","Remove Server",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Removal is keyed by OrganizationName, which is how the grid identifies a row.
                GingerEx.Settings.ScopeConfig.Remove(server.OrganizationName);
                PopulateGridView();
                IsServersUpdated = true;
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            ServerData sData = (sender as Button).Tag as ServerData;
            // ServerData holds only display fields, so the full configuration is reloaded by
            // OrganizationName before a dialog can be prefilled.
            GingerEx.Settings.ScopeConfig scopeToShow = GingerEx.Settings.ScopeConfig.GetExchConfigDetail(sData.OrganizationName);

            // Office 365 and hybrid scopes both need the PowerShell module. If it is missing, the
            // method returns before any edit dialog opens.
            if (scopeToShow.ScopeType == ScopeType.Office365 || scopeToShow.ScopeType == ScopeType.Hybrid)
            {
                //Check if powershell module installed.
                if (!IsRequiredPowershellModuleInstalled())
                    return;
            }

            // Dispatches on scope type. Each branch prefills its dialog through that dialog's own
            // setter before ShowDialog, then reloads and flags a change only when the result is
            // true.
            if (scopeToShow.ScopeType == ScopeType.OnpremiseExchange)
            {
                AddExchConfig EditOnePremExchWin = new AddExchConfig();
                EditOnePremExchWin.SetServerDetails(scopeToShow);
                if (EditOnePremExchWin.ShowDialog().Value)
                {
                    PopulateGridView();
                    IsServersUpdated = true;
                }
            }
            else if (scopeToShow.ScopeType == GingerEx.Utilities.ScopeType.Hybrid)
            {
                HybridConfig HybCfgWin = new HybridConfig();
                HybCfgWin.SetConfigDetails(scopeToShow);
                if (HybCfgWin.ShowDialog().Value)
                {
                    PopulateGridView();
                    IsServersUpdated = true;
                }
            }
            else if (scopeToShow.ScopeType == ScopeType.OnpremiseSharePoint)
            {
                SharePtConfigWin EditOnePremSharePtWin = new SharePtConfigWin();
                EditOnePremSharePtWin.SetServerDetails(scopeToShow);
                if (EditOnePremSharePtWin.ShowDialog().Value)
                {
                    PopulateGridView();
                    IsServersUpdated = true;
                }
            }
            else if (scopeToShow.ScopeType == ScopeType.ActiveDirectory)
            {
                ADConfigWin EditADWind = new ADConfigWin();
                EditADWind.SetDomainDetails(scopeToShow);
                if (EditADWind.ShowDialog().Value)
                {
                    PopulateGridView();
                    IsServersUpdated = true;
                }
            }
            else
            {
                // This branch catches every scope type not matched above, which includes
                // Office365, so this dialog opens for any other type too.
                Office365ConfigUI cfgOffice365 = new Office365ConfigUI();
                cfgOffice365.SetConfigDetail(scopeToShow);
                if (cfgOffice365.ShowDialog().Value)
                {
                    PopulateGridView();
                    IsServersUpdated = true;
                }
            }
        }
    }
}
