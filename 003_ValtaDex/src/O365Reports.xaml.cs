/*
 * Presents report tiles and opens each chosen report in its own closable tab next to the Home tab.
 * The main window calls UpdateScope and RefreshPage to push scope and report-definition changes
 * into this page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Ink;
using GingerEx.Reports;
using System.Linq;
using Telerik.Windows.Controls;
using MahApps.Metro.Controls;
using GingerEx.Utilities;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for O365Reports.xaml
    /// </summary>
    public partial class O365Reports: UserControl
    {
        public O365Reports()
        {   
            InitializeComponent();           
            ucReports.setTileControl(Feature.Report, btnReport_Click);
            ucReports.LoadSlider();
        }

        public void showHomePage()
        {
            reportTab.SelectedIndex = 0;
        }
        
        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            // A tile button must hold a Grid whose column-0 child is a Label; that label's Content
            // becomes the tab header and its Tag names the report for O365ReportsItem.
            System.Windows.Controls.Label lblTile = ((sender as System.Windows.Controls.Button).Content as Grid).Children.Cast<UIElement>().Where(i => Grid.GetColumn(i) == 0).FirstOrDefault() as System.Windows.Controls.Label;

            MetroTabItem tabItem = new MetroTabItem();
            tabItem.Header = lblTile.Content as string;
            tabItem.CloseButtonEnabled = true;
            ControlsHelper.SetHeaderFontSize(tabItem, 14);
            tabItem.VerticalAlignment = VerticalAlignment.Center;
            tabItem.Margin = new Thickness(0, 8, 0, 0);
            Frame frame = new Frame();
            frame.Content = new O365ReportsItem(lblTile.Tag as string);
            tabItem.Content = frame;

            // Each click adds a new tab, so the same report can be open in several tabs at once.
            reportTab.Items.Add(tabItem);
            tabItem.Focus();
            e.Handled = true;
        }


        /// <summary>
        /// Every tab not headed "Home" must host a Frame containing an O365ReportsItem; each of
        /// these reloads its servers for its own report.
        /// </summary>
        public void UpdateScope()
        {
            foreach (MetroTabItem tab in reportTab.Items)
            {
                if (tab.Header.ToString() != "Home")
                {
                    O365ReportsItem o365Item = ((Frame)(tab.Content)).Content as O365ReportsItem;
                    o365Item.UpdateExchangeServers(o365Item.report);
                }
            }
        }

        public void RefreshPage()
        {
            // Tiles are cleared before being rebuilt so they are not duplicated; open report tabs
            // are left as they are.
            ucReports.ClearControls();
            ucReports.setTileControl(Feature.Report, btnReport_Click);
            ucReports.LoadSlider();
        }
    }
}
