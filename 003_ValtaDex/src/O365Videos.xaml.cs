/*
 * Hosts a tile control whose report buttons each open a new closable tab holding an
 * O365ReportsItem, and whose action buttons run an action chosen by the button's Tag. The
 * constructor and RefreshPage wire the same two click handlers into the tile control and then load
 * its slider. UpdateScope walks the open tabs, skips the home-page tab and asks each report page
 * to update its Exchange servers. It relies on the tab layout that btnReport_Click builds.
 */
using MahApps.Metro.Controls;
using GingerEx.GExManager;
using GingerEx.Utilities;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for O365Videos.xaml
    /// </summary>
    public partial class O365Videos : Page
    {
        private List<GroupBox> gbControls = new List<GroupBox>();
        string selectedcategory = string.Empty;

        public O365Videos()
        {
            InitializeComponent();
            // Both handlers must be registered before LoadSlider, so the slider's tiles are built
            // with click behaviour attached.
            ucOffice365.setTileControl(Feature.Office365Reports, new RoutedEventHandler(btnReport_Click), new RoutedEventHandler(btnAction_Click));
            ucOffice365.LoadSlider();
        }

        public void showHomePage()
        {
            // Selects the first tab, which leaves any open report tab in place.
            reportTab.SelectedIndex = 0;
        }

        void btnReport_Click(object sender, RoutedEventArgs e)
        {
            // Expects the button's Content to be a Grid with a Label in column 0; the label's text
            // becomes the tab header and its Tag names the report to load.
            var label = ((sender as Button).Content as Grid).Children.Cast<UIElement>().Where(i => Grid.GetColumn(i) == 0).FirstOrDefault() as Label;
            MetroTabItem tab = new MetroTabItem
            {
                Header = label.Content as string,
                CloseButtonEnabled = true
            };
            ControlsHelper.SetHeaderFontSize(tab, 12);
            tab.VerticalAlignment = VerticalAlignment.Center;
            tab.Margin = new Thickness(0, 8, 0, 0);

            // The Frame-wrapped O365ReportsItem is the shape that UpdateScope later casts each
            // non-home tab back to.
            tab.Content = new Frame { Content = new O365ReportsItem(label.Tag as string) };
            reportTab.Items.Add(tab);
            tab.Focus();
            // Marks the click as handled so it does not bubble further up the visual tree.
            e.Handled = true;
        }

        void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag text is the action identifier passed to ActionUtil.
            ActionUtil.ExecuteAction((sender as Button).Tag.ToString());
        }

        public void UpdateScope()
        {
            foreach (MetroTabItem tabitem in reportTab.Items)
            {
                // The home-page tab is recognised by a header equal to the configured home-page
                // name; every other tab is assumed to be a report tab.
                if(tabitem.Header.ToString() != GingerException.Get(GingerException.Code.Config, Configs.O365HomePage))
                {
                    O365ReportsItem reportitem = (tabitem.Content as Frame).Content as O365ReportsItem;
                    // Each report refreshes its Exchange servers using its own current report
                    // value.
                    reportitem.UpdateExchangeServers(reportitem.report);
                }                
            }
        }

        public void RefreshPage()
        {
            // Existing tiles are cleared first so rebuilding does not duplicate them; the wiring
            // then repeats the constructor's sequence.
            ucOffice365.ClearControls();
            ucOffice365.setTileControl(Feature.Office365Reports, new RoutedEventHandler(btnReport_Click), new RoutedEventHandler(btnAction_Click));
            ucOffice365.LoadSlider();
        }
    }
}
