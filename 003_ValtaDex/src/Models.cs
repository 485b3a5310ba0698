/*
 * Builds WPF GroupBox panels filled with clickable tiles for audit actions or reports, grouped by
 * category or subcategory. LoadGroupBox picks the items from ActionSettings or GingerExReport
 * using, in order of precedence, a name filter, a favourites-only flag or the selected category.
 * It then hands each item to GetReportTile, directly or through loadReportGroupBoxByCategory.
 * Click, favourite and delete handlers are passed in by the caller and attached to each tile, so
 * every user action is handled outside this class. LoadReportGroupPanels builds the same
 * subcategory panels from a report list the caller has already chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GingerExLib;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Newtonsoft.Json;
using GingerEx;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;
using GingerEx.Utilities;
using System.Windows;
using GingerEx.ExchAudit;

namespace ValtaDex
{
    class Models
    {
        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        public List<GroupBox> LoadGroupBox(GingerEx.Utilities.Feature feature, System.Windows.RoutedEventHandler eh, MouseButtonEventHandler eventFavourite, MouseButtonEventHandler deleteReport, bool isFavReportAlone, bool showReportAction, string filter, string selectedcategory, string gbName)
        {

            List<GroupBox> list = new List<GroupBox>();
            IEnumerable<ActionSettings> actions;
            // The Exchange audit feature shows ActionSettings entries; every other feature shows
            // GingerExReport entries and goes to the else branch below.
            if (feature == GingerEx.Utilities.Feature.EXCHANGE_GINGER_AUDIT){
                actions = null;
                // With showReportAction false, actions are chosen by name filter, favourites or
                // category, and a bulk box of default actions may be added first; with it true,
                // actions are chosen by the feature that the category maps to.
                if (showReportAction is false){
                    if (!string.IsNullOrEmpty(filter)){
                        // Matching is case-insensitive because both sides are lowered, so the
                        // filter "inb" matches an action named "Inbox Rules".
                        actions = ActionSettings.Load().Where(a => a.ActionName.ToLower().Contains(filter.ToLower())).ToList();
                    }
                    else if (isFavReportAlone){
                        actions = ActionSettings.Load().Where(a => a.IsFavouriteAction == true).ToList();

                    }
                    else{
                        // This query is not materialised, so ActionSettings.Load() runs when actions
                        // is enumerated below.
                        actions = ActionSettings.Load().Where(a => a.Category.Equals(selectedcategory));
                    }
                    // The bulk box is built only when the Bulk category is selected, when showing
                    // favourites alone, or when a filter is active, so those views also list
                    // matching default actions.
                    if (selectedcategory.Equals(GingerDicser.GetTermResValue(GingerDicser.eTermResKey.Bulk)) || isFavReportAlone || !string.IsNullOrEmpty(filter)){

                        GroupBox groupBoxBulk = new GroupBox()
                        {
                            Header = new TextBlock()
                            {
                                Text = GingerDicser.GetTermResValue(GingerDicser.eTermResKey.Bulk),
                                Foreground = System.Windows.Media.Brushes.White
                            },
                            Tag = GingerDicser.GetTermResValue(GingerDicser.eTermResKey.Bulk)
                        };
                        UniformGrid uniformBulk = new UniformGrid();
                        // Each default action ID is looked up on its own, so tiles follow the
                        // order that Common.DefaultActions returns, not the order of the stored
                        // settings.
                        foreach (string actionID in Common.DefaultActions()){
                            ActionSettings actionBulk = null;
                            if (!string.IsNullOrEmpty(filter))
                            {
                                // With a filter, the default actions are matched on their name,
                                // as every other branch matches on the action name.
                                actionBulk = ActionSettings.Load().Where(a => a.ActionID.Equals(actionID) && a.ActionName.ToLower().Contains(filter.ToLower())).FirstOrDefault();
                            }
                            else
                            {
                                // Here filter is null or empty, so the name test becomes
                                // Contains(""), which is true for every name; only the ID match
                                // decides.
                                actionBulk = ActionSettings.Load().Where(a => a.ActionID.Equals(actionID)).Where(a => a.ActionName.ToLower().Contains((filter ?? string.Empty).ToLower())).FirstOrDefault();
                            }
                            if (isFavReportAlone && actionBulk != null)
                            {
                                // In the favourites-only view, a default action found above is
                                // kept only if a favourite entry with the same ID exists, compared
                                // without regard to case.
                                actionBulk = ActionSettings.Load().Where(a => a.IsFavouriteAction == true && a.ActionID.Equals(actionBulk.ActionID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            }
                            if (actionBulk != null){
                                uniformBulk.Children.Add(GetReportTile(actionBulk.ActionName, actionBulk.ActionID, actionBulk.IsFavouriteAction, eh, eventFavourite));
                            }
                        }
                        // An empty bulk box is never added to the result, so a filter that matches
                        // no default action leaves no empty panel.
                        if (uniformBulk.Children.Count > 0){
                            groupBoxBulk.Content = uniformBulk;
                            list.Add(groupBoxBulk);
                        }
                    }
                }
                ////Non Bulk actions
                else{
                    // Only the SharePoint category term maps to SHAREPOINT_WORKBENCH; any other
                    // category, including an unknown one, falls back to MANAGE_LICENSE.
                    var ft = selectedcategory.Equals(GingerDicser.GetTermResValue(GingerDicser.eTermResKey.SharePoint)) ? GingerEx.Utilities.Feature.SHAREPOINT_WORKBENCH : GingerEx.Utilities.Feature.MANAGE_LICENSE;
                    if (!string.IsNullOrEmpty(filter)){
                        actions = ActionSettings.Load().Where(a => a.Feature.Equals(ft) && a.ActionName.ToLower().Contains(filter.ToLower())).ToList();
                    }
                    else if (isFavReportAlone){
                        actions = ActionSettings.Load().Where(a => a.Feature.Equals(ft) && a.IsFavouriteAction == true).ToList();
                    }
                    else{
                        actions = ActionSettings.Load().Where(a => a.Feature.Equals(ft));
                    }
                    if (ft == GingerEx.Utilities.Feature.SHAREPOINT_WORKBENCH){
                        // For SharePoint, actions that need input are dropped after the filter or
                        // favourite choice, whichever branch ran.
                        actions = actions.Where(a => a.IsInputRequired == false);
                    }
                }
                if (actions != null)
                {
                    // Enumerating here runs any query left deferred above, including the calls to
                    // ActionSettings.Load inside it.
                    foreach (ActionSettings action in actions)
                    {
                        // Default actions are skipped here because the bulk box already shows
                        // them, and the action named by the License term is never shown as a tile.
                        if (!Common.DefaultActions().Contains(action.ActionID, StringComparer.OrdinalIgnoreCase) && !action.ActionName.Equals(GingerDicser.GetTermResValue(GingerDicser.eTermResKey.License)))
                        {
                            // An action with no category is grouped under the term stored for the
                            // Syncfusion key.
                            string category = string.IsNullOrEmpty(action.Category) ? GingerDicser.GetTermResValue(GingerDicser.eTermResKey.Syncfusion) : action.Category;


                            UniformGrid uniform = new UniformGrid();
                            // Boxes are matched on Tag, which always holds the category, so
                            // actions of one category share a box even when gbName replaces the
                            // header text; an action whose category equals the Bulk term joins the
                            // bulk box.
                            GroupBox gb = list.Find(a => a.Tag.ToString().Equals(category));
                            if (gb != null)
                            {
                                // The existing box's content is always the UniformGrid set when
                                // the box was created, so the cast holds for every box this method
                                // adds.
                                uniform = (UniformGrid)gb.Content;
                            }
                            else
                            {
                                gb = new GroupBox()
                                {
                                    Header = new TextBlock()
                                    {
                                        Text = string.IsNullOrEmpty(gbName) ? category : gbName,
                                        Foreground = System.Windows.Media.Brushes.White
                                    },
                                    Tag = category
                                };


                                list.Add(gb);
                            }

                            uniform.Children.Add(GetReportTile(action.ActionName, action.ActionID, action.IsFavouriteAction, eh, eventFavourite));
                            // For an existing box this assigns the same grid again; for a new box
                            // it attaches the fresh grid.
                            gb.Content = uniform;
                        }
                    }
                }
            }
            //runs for not Exchange Ginger Audit cases
            else
            {
                List<GingerExReport> reportsToDisplay = new List<GingerExReport>();
                if (!string.IsNullOrEmpty(filter))
                {
                    foreach (string subcat in GingerExReport.GetReportCategories(feature))
                    {
                        // reportsToDisplay is replaced on each pass, so each category adds only
                        // its own matching reports, and a category with no match adds no box.
                        reportsToDisplay = GingerExReport.GetReportsForThisCategory(feature, subcat).Where(a => a.ReportName.ToLower().Contains(filter.ToLower())).ToList();
                        list = loadReportGroupBoxByCategory(feature, list, reportsToDisplay, subcat, gbName, eh, eventFavourite, deleteReport);
                    }
                }
                //Favourite only filter
                else if (isFavReportAlone)
                {
                    // Favourites are read from all reports of this feature and then split by
                    // Category here and by SubCategory in loadReportGroupBoxByCategory.
                    reportsToDisplay = GingerExReport.Load().Where(a => a.Feature == feature && a.IsFavouriteReport).ToList();
                    foreach (string subcat in reportsToDisplay.Select(a => a.Category).Distinct().ToList())
                    {
                        List<GingerExReport> reportsToDisplayStaging = reportsToDisplay.Where(a => a.Category.Equals(subcat)).ToList();
                        list = loadReportGroupBoxByCategory(feature, list, reportsToDisplayStaging, subcat, gbName, eh, eventFavourite, deleteReport);
                    }
                }
                //Category filter
                else
                {
                    reportsToDisplay = GingerExReport.GetReportsForThisCategory(feature, selectedcategory);
                    list = loadReportGroupBoxByCategory(feature, list, reportsToDisplay, selectedcategory, gbName, eh, eventFavourite, deleteReport);
                }
            }
                
            return list;
        }


        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        public List<GroupBox> loadReportGroupBoxByCategory(GingerEx.Utilities.Feature feature, List<GroupBox> lgb, List<GingerExReport> reportsToDisplay, string selectedcategory, string gbName, System.Windows.RoutedEventHandler eh, MouseButtonEventHandler eventFavourite, MouseButtonEventHandler deleteReport)
        {
            // Adds one box per subcategory to the list passed in and returns that same list, so
            // callers can chain calls on one list. Subcategories that differ only in case share a
            // box.
            foreach (string subcat in reportsToDisplay.Select(a => a.SubCategory).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList())
            {
                GroupBox gb = new GroupBox()
                {
                    Header = new TextBlock()
                    {
                        Text = string.IsNullOrEmpty(gbName) ? selectedcategory + " - " + subcat : gbName,
                        Foreground = System.Windows.Media.Brushes.White
                    }
                };

                UniformGrid uniform = new UniformGrid();
                // Reports are matched to their subcategory ignoring case, in line with the
                // case-insensitive Distinct above.
                foreach (GingerExReport report in reportsToDisplay.Where(a => a.SubCategory.Equals(subcat, StringComparison.OrdinalIgnoreCase)))
                {

                    // IsClientFilterReport marks a report as custom, which gives its tile the
                    // extra delete column when a delete handler is supplied.
                    uniform.Children.Add(GetReportTile(report.ReportName, report.ReportID, report.IsFavouriteReport, eh, eventFavourite, report.IsClientFilterReport, deleteReport));
                }
                gb.Content = uniform;
                // These boxes carry no Tag, unlike the ones built for audit actions.
                lgb.Add(gb);
            }
            return lgb;
        }

        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        public UIElement getItems(string ItemName,string ItemId, System.Windows.RoutedEventHandler eh)
        {
            // Returns a bordered row 50 units high: the item name as a button on the left, which
            // carries ItemId in its Tag for the click handler, and an 80-unit column holding a
            // help icon.
            Border border = new Border()
            {
                BorderBrush = System.Windows.Media.Brushes.LightGray,
                BorderThickness = new System.Windows.Thickness(1)
            };
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(80) });
            Button button = new Button()
            {
                Content = ItemName,
                Tag = ItemId
            };
            if (eh != null)
            {
                button.Click += eh;
            }
            Image image = new Image()
            {
                Height = 25,
                Width = 25,
                Margin = new System.Windows.Thickness(3)
            };
            BitmapImage bitmap = new BitmapImage();
            // UriSource may only be set between BeginInit and EndInit; the image is loaded from
            // the relative path when EndInit runs.
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("/Images/help_information_icon.png", UriKind.Relative);
            bitmap.EndInit();
            image.Source = bitmap;
            image.SetValue(Grid.ColumnProperty, 1);
            Grid.SetColumn(button, 0);
            Grid.SetColumn(image, 1);
            grid.Children.Add(button);
            grid.Children.Add(image);
            border.Child = grid;
            return border;
        }



        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        private UIElement GetReportTile(string ItemName, string ItemId, bool isFavReport, System.Windows.RoutedEventHandler eventTile, MouseButtonEventHandler eventFavourite, bool isCustom = false, MouseButtonEventHandler eventDelete = null)
        {

            // The tile button holds the report name in its Tag, while the label and icons hold the
            // ID, so the click handler reads the name and the favourite and delete handlers read
            // the ID from their sender.
            Button buttonReport = new Button();
            buttonReport.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            buttonReport.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
            buttonReport.Height = 40;
            buttonReport.Tag = ItemName;

            // A new style is built for each tile: white background, 0.5 border, and a SkyBlue
            // background while the mouse is over the button.
            Style miStyle = new Style(typeof(Button));
            miStyle.Setters.Add(new Setter(Button.BackgroundProperty, System.Windows.Media.Brushes.White));
            miStyle.Setters.Add(new Setter(Border.BorderThicknessProperty, new System.Windows.Thickness(0.5)));
            Trigger tr = new Trigger { Property = Button.IsMouseOverProperty, Value = true };
            tr.Setters.Add(new Setter(Button.BackgroundProperty, System.Windows.Media.Brushes.SkyBlue));
            miStyle.Triggers.Clear();
            miStyle.Triggers.Add(tr);
            buttonReport.Style = miStyle;

            if (eventTile != null)
            {
                buttonReport.Click += eventTile;
            }

            Grid gridTile = new Grid();
            // Columns are a stretching name column, a 20-unit icon column, a second 20-unit column
            // for custom tiles, and a 10-unit right margin; for example, a custom tile gets name,
            // delete, favourite and margin.
            gridTile.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            gridTile.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(20) });
            if (isCustom)
            {
                gridTile.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(20) });
            }
            gridTile.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(10) });

            Label lblName = new Label();
            lblName.Content = ItemName;
            lblName.Tag = ItemId;
            lblName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            lblName.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            Grid.SetColumn(lblName, 0);
            gridTile.Children.Add(lblName);

            Image imageFavourite = new Image();
            // With no favourite handler, the image is created but never added, so the tile shows
            // no bookmark icon.
            if (eventFavourite != null)
            {
                imageFavourite.Cursor = System.Windows.Input.Cursors.Hand;
                imageFavourite.Tag = ItemId;

                // The bookmark icon and tooltip reflect the current favourite state; the handler
                // gets the ID from the image's Tag.
                if (isFavReport)    //Filled bookmark icon
                {
                    imageFavourite.Source = ImageConverter.convertBitToBitmap(Properties.Resources.bookmark_plus);
                    imageFavourite.ToolTip = "Remove from Favorite Reports";
                }
                else                //Outline bookmark icon
                {
                    imageFavourite.Source = ImageConverter.convertBitToBitmap(Properties.Resources.bookmark_plus_outline);
                    imageFavourite.ToolTip = "Add to Favorite Reports";
                }
                imageFavourite.MouseDown += eventFavourite;
                imageFavourite.SetValue(Grid.ColumnProperty, 1);
                Grid.SetColumn(imageFavourite, 1);
            }
            // The delete icon appears only when the tile is custom and a delete handler is given;
            // it takes column 1 and moves the favourite icon to column 2.
            if (eventDelete != null & isCustom == true)
            {
                Image imageDelete = new Image();
                imageDelete.Tag = ItemId;
                imageDelete.Source = ImageConverter.convertBitToBitmap(Properties.Resources.delete_forever_mdi);
                imageDelete.ToolTip = "Delete";
                imageDelete.MouseDown += eventDelete;
                Grid.SetColumn(imageDelete, 1);
                gridTile.Children.Add(imageDelete);

                if (eventFavourite != null)
                {
                    Grid.SetColumn(imageFavourite, 2);
                }

            }

            if (eventFavourite != null)
            {
                // The favourite image is added after the delete image, so its column is final by
                // the time it joins the grid.
                gridTile.Children.Add(imageFavourite);
            }


            buttonReport.Content = gridTile;
            return buttonReport;
        }


        [MethodImpl(methodImplOptions: MethodImplOptions.NoInlining)]
        public static List<GroupBox> LoadReportGroupPanels(List<GingerExReport> reportsToDisplay, System.Windows.RoutedEventHandler eh, MouseButtonEventHandler eventFavourite, MouseButtonEventHandler deleteReport)
        {
            // A Models instance is needed because GetReportTile is an instance method and this
            // method is static.
            Models m = new Models();
            List<GroupBox> list = new List<GroupBox>();
            foreach (string subcat in reportsToDisplay.Select(a => a.SubCategory).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList())
            {
                GroupBox gb = new GroupBox()
                {
                    Header = new TextBlock()
                    {
                        Text = subcat,
                        Foreground = System.Windows.Media.Brushes.White
                    }
                };
                // Background and border use the same #292929 brush, so the box border blends into
                // its background.
                gb.Background = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#292929");
                gb.BorderBrush = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#292929");

                UniformGrid uniform = new UniformGrid();
                foreach (GingerExReport report in reportsToDisplay.Where(a => a.SubCategory.Equals(subcat, StringComparison.OrdinalIgnoreCase)))
                {
                    uniform.Children.Add(m.GetReportTile(report.ReportName, report.ReportID, report.IsFavouriteReport, eh, eventFavourite, report.IsClientFilterReport, deleteReport));

                }
                gb.Content = uniform;
                list.Add(gb);
            }
            return list;
        }
        
    }
}
