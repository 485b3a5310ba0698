/*
 * Builds a page whose tab control starts with SharePoint report tiles and gains one closable tab
 * for each tile clicked. The tile control is wired to btnReport_Click, which reads the clicked
 * tile's column-0 Label and opens a report view keyed by that label's Tag. UpdateScope walks the
 * open report tabs and asks each view to reload its servers. RefreshPage rebuilds the tiles the
 * same way the constructor does.
 */
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for SPReports.xaml
    /// </summary>
    public partial class SPReports : Page
    {
        List<GroupBox> gbControls;
        string selectedcategory;
        public SPReports()
        {
            gbControls = new List<GroupBox>();
            selectedcategory = string.Empty;
            InitializeComponent();
            // Every tile button routes its click to btnReport_Click; LoadSlider follows
            // setTileControl here and again in RefreshPage.
            ucSharePoint.setTileControl(Feature.SharePoint, new RoutedEventHandler(btnReport_Click));
            ucSharePoint.LoadSlider();
        }

        public void showHomePage()
        {
            // Only changes the selection; report tabs opened earlier stay open.
            reportTab.SelectedIndex = 0;
        }

        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            Button btnSender = sender as Button;
            // The button's Content must be a Grid whose column-0 child is a Label: its Content
            // becomes the tab header and its Tag is the report key.
            Label lbl = (btnSender.Content as Grid).Children.Cast<UIElement>().Where(i => Grid.GetColumn(i) == 0).FirstOrDefault() as Label;

            MetroTabItem tbtmReport = new MetroTabItem { Header = lbl.Content as string, CloseButtonEnabled = true };
            ControlsHelper.SetHeaderFontSize(tbtmReport, 12);
            tbtmReport.VerticalAlignment = VerticalAlignment.Center;
            tbtmReport.Margin = new Thickness(0, 8, 0, 0);
            // UpdateScope later unwraps exactly this Frame-around-O365ReportsItem nesting.
            tbtmReport.Content = new Frame() { Content = new O365ReportsItem(lbl.Tag as string) };
            reportTab.Items.Add(tbtmReport);
            tbtmReport.Focus();
            // Marks the routed click as handled so it stops bubbling past this page.
            e.Handled = true;
        }

        public void UpdateScope()
        {
            foreach (MetroTabItem tbItem in reportTab.Items)
            {
                // Every tab not headed "Home" is assumed to hold the Frame built by
                // btnReport_Click.
                if (tbItem.Header.ToString() != "Home")
                {
                    O365ReportsItem frame = ((Frame)tbItem.Content).Content as O365ReportsItem;
                    frame.UpdateExchangeServers(frame.report);
                }
            }
        }

        public void RefreshPage()
        {
            // Clears the tile control, then repeats the constructor's tile setup.
            ucSharePoint.ClearControls();
            ucSharePoint.setTileControl(Feature.SharePoint, new RoutedEventHandler(btnReport_Click));
            ucSharePoint.LoadSlider();
        }
    }
}
