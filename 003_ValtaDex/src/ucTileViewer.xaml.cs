/*
 * Hosts a tile browser made of a sidebar list of categories and a panel of group boxes holding
 * report or action tiles. A caller first gives the feature and click handlers through
 * setTileControl, then calls LoadSlider, which fills the sidebar and selects its first entry; that
 * selection raises lbSideBar_SelectionChanged, which asks Models.LoadGroupBox for group boxes and
 * puts them in pnlTiles. The filter box, the favourites toggle and the delete handler rebuild the
 * same gbControls list the same way, and SetGroupBoxWidth sizes each box to the control's width.
 * selectedFeature, selectedcategory, gbName and the stored handlers are shared state read by every
 * rebuild. For the planner feature, buttons sign in and out, and UpdateSignInControl shows the
 * license and sign-in panels.
 */
using GingerEx;
using GingerEx.ExchAudit;
using GingerEx.Utilities;
using Newtonsoft.Json.Linq;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.UI;
using PlannerLib.Consent;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Linq;
using ElreVan.Utilities;
using GingerEx.Settings;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ucTileViewer.xaml
    /// </summary>
    public partial class ucTileViewer : UserControl
    {
        /// <summary>
        /// Group boxes currently placed in pnlTiles; every rebuild replaces this list, and
        /// SetGroupBoxWidth walks it, so it must match what is on screen.
        /// </summary>
        List<System.Windows.Controls.GroupBox> gbControls = new List<System.Windows.Controls.GroupBox>();
        /// <summary>
        /// Category passed to LoadGroupBox; the sidebar title "Available reports" is stored here as
        /// "All".
        /// </summary>
        private string selectedcategory = string.Empty;
        private RoutedEventHandler reportHandler;
        private RoutedEventHandler actionHandler;
        /// <summary>
        /// Handler wired to each tile's favourite icon; LoadSlider picks the report or action
        /// toggle by feature.
        /// </summary>
        private MouseButtonEventHandler favReportorActionHandler;
        /// <summary>
        /// Only LoadSlider's planner branch assigns this, so for other features it stays null
        /// unless it was set on an earlier load.
        /// </summary>
        private MouseButtonEventHandler deleteReportHandler;
        /// <summary>
        /// Read by LoadSlider and every rebuild, so setTileControl must run before LoadSlider.
        /// </summary>
        private Feature selectedFeature;
        private bool showReportAction = false;//Once true then populate the groupbox with action setting details as well
        /// <summary>
        /// Header name for the fixed sidebar entries such as "Available reports"; stays empty for
        /// real category names.
        /// </summary>
        private string gbName = string.Empty;

        public ucTileViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Leaves showReportAction and actionHandler as they are, so a control first set up through
        /// the three-argument overload keeps its action tiles.
        /// </summary>
        public void setTileControl(Feature feature, RoutedEventHandler reporthandler)
        {
            selectedFeature = feature;
            reportHandler = reporthandler;
            // The planner feature refreshes its license and sign-in panels as soon as it is
            // chosen.
            if (feature == Feature.O365_Planner)
            {
                UpdateSignInControl();
            }
        }

        public void setTileControl(Feature feature, RoutedEventHandler o365reporthandler, RoutedEventHandler o365actionhandler)
        {
            // Once set, the filter merges MS_Sentinel action tiles into its results.
            showReportAction = true;
            selectedFeature = feature;
            reportHandler = o365reporthandler;
            actionHandler = o365actionhandler;
            if (feature == Feature.O365_Planner)
            {
                UpdateSignInControl();
            }
        }

        //Load the left slider with category.
        public void LoadSlider()
        {
            // Stays empty unless the feature is E3_Report, Test_Manager or MS_Sentinel, so the
            // remaining features get only their two fixed entries.
            List<string> categories = new List<string>();
            List<SliderItems> sliderItem = new List<SliderItems>();
            if (selectedFeature == Feature.E3_Report || selectedFeature == Feature.Test_Manager)
            {
                favReportorActionHandler = btnToogleFavReport_Click;
                categories = GingerExReport.GetReportCategories(selectedFeature);
            }
            else if (selectedFeature == Feature.MS_Sentinel)
            {
                favReportorActionHandler = btnFavouriteAction_Click;
                // Category names come from the saved action settings, leaving out planner entries
                // and blank categories, without duplicates.
                categories = ActionSettings.Load().Where(a => a.Feature != Feature.O365_Planner).Where(a => a.Feature != Feature.O365_Planner && a.Category != "").Select(a => a.Category).Distinct().ToList();
                sliderItem.Add(new SliderItems() { Title = "Favourite Actions", ImageData = @"/Ginger;component/images/ActionFavDrpDn.ico" });
            }
            else if (selectedFeature == Feature.O365_Planner)
            {
                favReportorActionHandler = btnToogleFavReport_Click;
                deleteReportHandler = btnDeleteReport_Click;
                sliderItem.Add(new SliderItems() { Title = "Available actions", ImageData = @"/Ginger;component/images/table.ico" });
                sliderItem.Add(new SliderItems() { Title = "Favourite actions", ImageData = @"/Ginger;component/images/ActionFavDrpDn.ico" });
            }
            else
            {
                favReportorActionHandler = btnToogleFavReport_Click;
                sliderItem.Add(new SliderItems() { Title = "Available reports", ImageData = @"/Ginger;component/images/table.ico" });
                sliderItem.Add(new SliderItems() { Title = "Favourite reports", ImageData = @"/Ginger;component/images/ActionFavDrpDn.ico" });
            }
            // Example: MS_Sentinel with saved categories "A" and "B" gives the sidebar "Favourite
            // Actions", "A", "B", all three with the favourite icon.
            foreach (string s in categories)
            {
                sliderItem.Add(new SliderItems() { Title = s, ImageData = (selectedFeature == Feature.MS_Sentinel) ? @"/Ginger;component/images/ActionFavDrpDn.ico" : @"/Ginger;component/images/table.ico" });
            }
            lbSideBar.ItemsSource = sliderItem;
            // Selecting the first entry raises lbSideBar_SelectionChanged, which loads the first
            // set of tiles.
            lbSideBar.SelectedIndex = 0;
        }


        /// <summary>
        /// Also called directly with null arguments by btnDeleteReport_Click, so it must not read
        /// sender or e.
        /// </summary>
        private void lbSideBar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null after ClearControls empties the sidebar, and then nothing is
            // loaded.
            if (lbSideBar.SelectedItem != null)
            {
                gbName = string.Empty;
                tbtnFavouriteReports.IsChecked = false;
                // If the box held text, clearing it raises tbFilter_TextChanged, which rebuilds
                // the tiles with the old selectedcategory because it is only set on the next line;
                // the rebuild below then replaces those tiles.
                tbFilter.Text = string.Empty;
                selectedcategory = ((SliderItems)lbSideBar.SelectedItem).Title;
                // Example: "Available reports" becomes category "All" with header "Available
                // reports", while "Favourite Actions" with a capital A matches none of these
                // checks, so gbName stays empty and the title itself becomes the header.
                if (selectedcategory.Equals("Available reports"))
                {
                    selectedcategory = "All";//For fetch query of all available reports
                    gbName = "Available reports";//To view as a header name
                }
                else if (selectedcategory.Equals("Favourite reports"))
                {
                    gbName = "Favourite reports";//To view as a header name
                }
                if (selectedcategory.Equals("Available actions"))
                {
                    gbName = "Available actions";//To view as a header name
                }
                else if (selectedcategory.Equals("Favourite actions"))
                {
                    gbName = "Favourite actions";//To view as a header name
                }
                if (tbtnFavouriteReports.IsChecked.Value)
                {
                    tbHeading.Text = "Favourite Reports";
                }
                else
                {
                    tbHeading.Text = string.IsNullOrEmpty(gbName) ? selectedcategory : gbName;
                }
                pnlTiles.Children.Clear();
                Models models = new Models();
                gbControls = models.LoadGroupBox(selectedFeature, reportHandler, favReportorActionHandler, deleteReportHandler, tbtnFavouriteReports.IsChecked.Value, showReportAction, String.Empty, selectedcategory, gbName);

                // For Office365_Report favourites, favourite MS_Sentinel action tiles are appended
                // after the report tiles, wired to the action handler and the action favourite
                // toggle.
                if (selectedFeature.Equals(Feature.Office365_Report) && selectedcategory.Equals("Favourite reports"))
                {
                    List<System.Windows.Controls.GroupBox> gBoxTmp = models.LoadGroupBox(Feature.MS_Sentinel, actionHandler, btnFavouriteAction_Click, btnDeleteReport_Click, tbtnFavouriteReports.IsChecked.Value, showReportAction, String.Empty, selectedcategory, gbName);
                    gbControls.AddRange(gBoxTmp);
                }

                // The planner feature's favourite entry appends MS_Sentinel action tiles the same
                // way.
                if (selectedFeature.Equals(Feature.O365_Planner) && selectedcategory.Equals("Favourite actions"))
                {
                    List<System.Windows.Controls.GroupBox> o365GroupBox = models.LoadGroupBox(Feature.MS_Sentinel, actionHandler, btnFavouriteAction_Click, btnDeleteReport_Click, tbtnFavouriteReports.IsChecked.Value, showReportAction, String.Empty, selectedcategory, gbName);
                    gbControls.AddRange(o365GroupBox);
                }
                foreach (System.Windows.Controls.GroupBox t in gbControls)
                {
                    this.pnlTiles.Children.Add(t);
                }
                // Uses the current rendered width so the new boxes get the right column count
                // without waiting for a resize.
                SetGroupBoxWidth(this.RenderSize.Width);
            }
        }

        //Toogle favourite action 
        private void btnFavouriteAction_Click(object sender, RoutedEventArgs e)
        {
            // The icon's Tag holds the action key; any other sender is ignored but the event is
            // still marked handled.
            if (sender is Image im)
            {
                ActionSettings action = ActionSettings.GetActionSetting(((string)im.Tag));
                if (action.IsFavouriteAction)
                {
                    action.IsFavouriteAction = false;
                    im.Source = ImageConverter.convertBitToBitmap(Properties.Resources.bookmark_plus_outline);
                    im.ToolTip = "Mark as favourite";
                }
                else
                {
                    action.IsFavouriteAction = true;
                    im.Source = ImageConverter.convertBitToBitmap(Properties.Resources.bookmark_plus);
                    im.ToolTip = "Click to unmark";
                }
                // The change is saved only after the icon and tooltip already show the new state.
                ActionSettings.Update(action);
            }

            // Stops the routed event from reaching further handlers up the element tree.
            e.Handled = true;
        }


        //Toogle favourite reports
        private void btnToogleFavReport_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Image im)
            {
                // The icon's Tag holds the report key; the flip mirrors the action toggle above.
                GingerExReport report = GingerExReport.GetReport(((string)im.Tag));
                if (report.IsFavouriteReport)
                {
                    report.IsFavouriteReport = false;
                    im.Source = ImageConverter.convertBitToBitmap(Properties.Resources.bookmark_plus_outline);
                    im.ToolTip = "Mark as favourite";
                }
                else
                {
                    report.IsFavouriteReport = true;
                    im.Source = ImageConverter.convertBitToBitmap(Properties.Resources.bookmark_plus);
                    im.ToolTip = "Click to unmark";
                }
                GingerExReport.UpdateReport(report);
            }
            e.Handled = true;
        }


        /// <summary>
        /// This method will remove the report and its views after confirmation, then reload the tiles.
        /// </summary>
        private void btnDeleteReport_Click(object sender, RoutedEventArgs e)
        {
            // The icon's Tag holds the report key, used to remove both the report and its saved
            // views.
            if (sender is Image im)
            {
                if (MessageBox.Show("Are you sure want to delete", "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    GingerExReport.RemoveReport(((string)im.Tag));
                    ReportViewInfo.RemoveAllViews((string)im.Tag);
                    // Reloads the current category so the deleted tile disappears; the null
                    // arguments are not read.
                    lbSideBar_SelectionChanged(null, null);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Example: a width of 950 gives (int)(950 / 300) = 3 columns in each box; each box's
        /// Content must be a UniformGrid or the cast throws.
        /// </summary>
        private void SetGroupBoxWidth(double width)
        {
            foreach (System.Windows.Controls.GroupBox gb in gbControls)
            {
                ((UniformGrid)gb.Content).Columns = (int)(width / 300);
            }
        }

        //Filter the tile using search option
        private void tbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The sender is tbFilter, whose text is passed to LoadGroupBox as the filter.
            string filteredtext = (sender as TextBox).Text;
            Models models = new Models();
            // The header name is "Available reports" whenever gbName is set, and empty otherwise.
            gbControls = models.LoadGroupBox(selectedFeature, reportHandler, favReportorActionHandler, deleteReportHandler, tbtnFavouriteReports.IsChecked.Value, showReportAction, filteredtext, selectedcategory, string.IsNullOrEmpty(gbName) ? string.Empty : "Available reports");
            // Only the three-argument setup adds matching MS_Sentinel action tiles to the search
            // results.
            if (showReportAction)
            {
                List<System.Windows.Controls.GroupBox> o365GroupBox = models.LoadGroupBox(Feature.MS_Sentinel, actionHandler, btnFavouriteAction_Click, deleteReportHandler, tbtnFavouriteReports.IsChecked.Value, showReportAction, filteredtext, selectedcategory, gbName);
                gbControls.AddRange(o365GroupBox);
            }
            pnlTiles.Children.Clear();
            foreach (System.Windows.Controls.GroupBox t in gbControls)
            {
                this.pnlTiles.Children.Add(t);
            }
            // With no text, the header falls back to the category, which for "Available reports"
            // reads "All"; typing "disk" shows "Search results for 'disk'".
            if (string.IsNullOrEmpty(filteredtext))
            {
                tbHeading.Text = selectedcategory;
            }
            else
            {
                tbHeading.Text = "Search results for '" + filteredtext + "'";
            }
            SetGroupBoxWidth(this.RenderSize.Width);
        }

        /// <summary>
        /// Every size change works out the column count again from the new width.
        /// </summary>
        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            SetGroupBoxWidth(this.RenderSize.Width);
        }

        /// <summary>
        /// Switches the tiles between all entries and the favourite ones.
        /// </summary>
        private void showHideFavReports_Click(object sender, RoutedEventArgs e)
        {
            // Clearing a non-empty box raises tbFilter_TextChanged, which rebuilds once before the
            // rebuild below.
            tbFilter.Text = string.Empty;
            Models models = new Models();
            gbControls = models.LoadGroupBox(selectedFeature, reportHandler, favReportorActionHandler, deleteReportHandler, tbtnFavouriteReports.IsChecked.Value, showReportAction, String.Empty, selectedcategory, string.IsNullOrEmpty(gbName) ? String.Empty : gbName);
            // Favourite categories, or the toggle turned on for Office365_Report, also bring in
            // favourite MS_Sentinel action tiles.
            if (selectedcategory == "Favourite actions" || selectedcategory == "Favourite reports" || (tbtnFavouriteReports.IsChecked.Value && selectedFeature == Feature.Office365_Report))
            {
                // For "Favourite actions" the tiles from the selected feature are dropped, so only
                // the MS_Sentinel action tiles remain.
                if (selectedcategory == "Favourite actions") { gbControls.Clear(); }
                List<System.Windows.Controls.GroupBox> gBoxTmp = models.LoadGroupBox(Feature.MS_Sentinel, actionHandler, btnFavouriteAction_Click, btnDeleteReport_Click, tbtnFavouriteReports.IsChecked.Value, showReportAction, String.Empty, selectedcategory, string.IsNullOrEmpty(gbName) ? String.Empty : gbName);
                gbControls.AddRange(gBoxTmp);
            }
            pnlTiles.Children.Clear();
            // The tooltip names what the next click will do, the opposite of the state now shown.
            if (tbtnFavouriteReports.IsChecked.Value)
            {
                tbtnFavouriteReports.ToolTip = "Show all reports";
                tbHeading.Text = "Favourite Reports";
            }
            else
            {
                tbtnFavouriteReports.ToolTip = "Show selected favourite reports";
                tbHeading.Text = selectedcategory;
            }
            foreach (System.Windows.Controls.GroupBox t in gbControls)
            {
                this.pnlTiles.Children.Add(t);
            }
            SetGroupBoxWidth(this.RenderSize.Width);
        }

        private void tbFilter_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape empties the box, and the resulting TextChanged reloads the unfiltered tiles.
            if (e.Key == Key.Escape)
            {
                tbFilter.Text = string.Empty;
            }
        }

        /// <summary>
        /// Afterwards SelectedItem is null, so no tiles load until LoadSlider runs again.
        /// </summary>
        public void ClearControls()
        {
            this.lbSideBar.ItemsSource = null;
            this.pnlTiles.Children.Clear();
        }

        private void btnPlLogout_Click(object sender, RoutedEventArgs e)
        {
            PlannerScope.SignOutPlanner();
            // Refreshes the panels so the login button shows again after signing out.
            UpdateSignInControl();
        }

        private void btnPlLogin_Click(object sender, RoutedEventArgs e)
        {
            // Any sign-in failure is logged and shown, and the panels are refreshed whether or not
            // sign-in worked.
            try
            {
                PlannerScope.LogintoPlanner();
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                // A case-insensitive check of the message picks an information box with the raw
                // message, and otherwise an error box with the detailed message.
                if (ex.Message.ToLower().Contains("need admin approval"))
                {
                    System.Windows.MessageBox.Show(ex.Message, "Calmelio - Enable Planner Add-In", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    System.Windows.MessageBox.Show(GingerEx.Utilities.Common.GetDetailedMsg(ex), "Calmelio - Planner Add-In", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            UpdateSignInControl();
        }

        public void UpdateSignInControl()
        {
            // A non-empty license message shows the license panel with that text, and an empty one
            // hides it.
            String lic = PlannerScope.CheckLicenseMessage();
            if (!string.IsNullOrEmpty(lic))
            {
                lbLicMsg.Text = lic;
                spPlLicMsg.Visibility = Visibility.Visible;
            }
            else
            {
                spPlLicMsg.Visibility = Visibility.Collapsed;
            }
            // Exactly one of the login and logout panels is visible, depending on the current
            // sign-in state.
            if (GraphApi.IsSignedIn())
            {
                spPlLogin.Visibility = Visibility.Collapsed;
                spPlLogout.Visibility = Visibility.Visible;
            }
            else
            {
                spPlLogout.Visibility = Visibility.Collapsed;
                spPlLogin.Visibility = Visibility.Visible;
            }
        }

        private void btnActivateLic_Click(object sender, RoutedEventArgs e)
        {
            // Opens the consent page in the system's default handler for the address.
            System.Diagnostics.Process.Start("https://adminconsent.example");
        }

        private void btnManagePl_Click(object sender, RoutedEventArgs e)
        {
            ManagePlans mp = new ManagePlans();
            // Modal: the call blocks until the plan dialog closes.
            mp.ShowDialog();
        }

    }
}
