/*
 * A WPF Metro dialog where the user chooses a data scope (organisation) and builds a list of
 * target objects for a custom action. The constructor fills the scope combo from ScopeConfig
 * according to the action's scope type. It also sets up the browse button's context menu, whose
 * browse, CSV import and report items are shown, hidden and labelled from the action's report
 * inputs. Each menu handler resolves the selected scope, checks the license, gathers objects as
 * string dictionaries from a CSV importer, a report picker, an AD picker, an Office 365 search or
 * a custom picker, and passes them through ResolveObjectsColumn. The results are appended to
 * lsbObjects. Once Next closes the dialog with true, callers read the results through
 * GetSelectedObj and GetSelectedScope.
 */
using GingerEx;
using GingerEx.ExchAudit;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerEx.UtilityUI.CustomAction;
using ValtaDex.Properties;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObjectPicker;

namespace ValtaDex.UtilityUI.CustomAction
{
    /// <summary>
    /// Interaction logic for ActionSource.xaml
    /// </summary>
    public partial class ActionSource : MetroWindow
    {
        /// <summary>
        /// The action being configured; it supplies the scope filter, the licensed feature and the
        /// report inputs that hold the pick-objects macro. It is assigned after
        /// LoadContextMenuItems, so only code running after construction may read it.
        /// </summary>
        ActionSettings ActionSettings;

        /// <summary>
        /// Context menu that the browse button opens on a normal click; it is built in the
        /// constructor before LoadContextMenuItems fills it.
        /// </summary>
        ContextMenu cmBrowse;
        /// <summary>
        /// Menu items are created with the fields so they already exist when LoadContextMenuItems
        /// sets their icons and handlers and the constructor sets their headers.
        /// </summary>
        MenuItem tsmReport = new MenuItem() { FontSize = 12 };
        MenuItem tsmBrowseObject = new MenuItem() { FontSize = 12 };
        MenuItem tsmImportCsv = new MenuItem() { FontSize = 12 };

        /// <summary>
        /// Class Construction
        /// </summary>
        public ActionSource(ActionSettings settings)
        {
            // Must exist before LoadContextMenuItems sets its properties, and LoadContextMenuItems
            // must run after InitializeComponent because it targets btnBrowse.
            cmBrowse = new ContextMenu();

            //loads the graphic icons to context menu items 
            InitializeComponent();

            // Wires the menu without reading ActionSettings, so running it before ActionSettings
            // is assigned is fine.
            LoadContextMenuItems();

            ActionSettings = settings;

            List<ScopeConfig> scopeFilteredList;
            // For an action of ScopeType.All, scopes of type AD, AAD or All are offered; any other
            // action type is offered only scopes of exactly its own type.
            if (ActionSettings.ScopeType == ScopeType.All)
            {
                scopeFilteredList = ScopeConfig.Load().Where(a => a.ScopeType.Equals(ScopeType.AD) || a.ScopeType.Equals(ScopeType.AAD) ||
                                                                  a.ScopeType.Equals(ScopeType.All)).ToList();
            }
            else
            {
                scopeFilteredList = ScopeConfig.Load().Where(a => a.ScopeType.Equals(ActionSettings.ScopeType)).ToList();
            }

            //For all supported combos
            foreach (string organisationName in scopeFilteredList.Select(a => a.OrganizationName).ToArray())
            {
                // The combo stores only organisation names; every handler later turns the selected
                // name back into a ScopeConfig through GetExchConfigDetail.
                cmbScope.Items.Add(organisationName);
            }

            // The first organisation is selected by default. With no matching scope the index
            // stays -1, so the handlers show their select-scope message and btnNext refuses to
            // close.
            if (scopeFilteredList.Count > 0)
            {
                this.cmbScope.SelectedIndex = 0;
            }
            else
            {
                this.cmbScope.SelectedIndex = -1;
            }

            // Hide import option for func & widget
           List<ListBoxItemObject> reportsComboitems = GingerExReport.Load().Where(a => !a.Feature.Equals(Feature.FUNCTION)).Where(a => a.SupportedActions.Contains(ActionSettings.ActionName) ||
                                                                                            a.SupportedActions.Contains(ActionSettings.ActionID) ||
                                                                                            a.SupportedEditActions.Contains(ActionSettings.ActionName) ||
                                                                                            a.SupportedEditActions.Contains(ActionSettings.ActionID))
                                                                                                   .Select(a=> new ListBoxItemObject() { Text=a.ReportName,Tag=a.ReportID }).ToList();

            // Only the count of matching reports is used. These are reports outside the FUNCTION
            // feature whose supported or edit actions contain this action's name or ID. With none,
            // the report menu item is collapsed.
            if(reportsComboitems == null || reportsComboitems.Count == 0)
            {
                tsmReport.Visibility = Visibility.Collapsed;
            }



            // The browse item is shown only when some report input starts with PickObjectsFrom;
            // the CSV import item stays visible in either case.
            if (ActionSettings.GetReportInputs().Any(a => a.StartsWith(ActionProperties.PickObjectsFrom, StringComparison.OrdinalIgnoreCase)))
            {
                tsmBrowseObject.Visibility = Visibility.Visible;
            }
            else
            {
                tsmBrowseObject.Visibility = Visibility.Collapsed;
            }

            // With no PickObjectsFrom input, FirstOrDefault gives null and GetObjectName falls
            // back to Constants.WorkItem, so all three headers still get a name.
            string objectName = GetObjectName(ActionSettings.GetReportInputs().FirstOrDefault(a => a.StartsWith(ActionProperties.PickObjectsFrom, StringComparison.OrdinalIgnoreCase)));

            tsmBrowseObject.Header = objectName;
            // Each header is the object name plus fixed constants, so all three items share the
            // label chosen from the macro.
            tsmImportCsv.Header = objectName+ Constants.Import+ Constants.CSV;
            tsmReport.Header = objectName + Constants.Report;
        }


        /// <summary>
        /// Load the context menu items of the browse button and attach their click handlers.
        /// Add the Icons to the context menu using graphic files
        /// </summary>
        private void LoadContextMenuItems()
        {

            // Pre load resource files to menu items as icons for each popup menucontext
            tsmReport.Icon = new Image { Source = ImageConverter.convertBitToBitmap(Properties.Resources.report) };
            // Each icon is built from a bitmap resource converted to an image source for WPF.
            tsmBrowseObject.Icon = new Image { Source = ImageConverter.convertBitToBitmap(Properties.Resources.browse) };
            tsmImportCsv.Icon = new Image { Source = ImageConverter.convertBitToBitmap(Properties.Resources.export) };


            //report popup menu
            tsmReport.Click += TsmReport_Click;

            // Browsing popup menu
            tsmBrowseObject.Click += TsmBrowseObject_Click;
            //csv popup menu
            tsmImportCsv.Click += TsmImportCsv_Click;


            //context menu for the browse button in add/edit page ( combined with  import popup options )

            cmBrowse.PlacementTarget = btnBrowse;
            // Relative placement puts the menu against btnBrowse's top-left corner, and the offset
            // of 28 moves it down by that many device-independent pixels.
            cmBrowse.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            cmBrowse.VerticalOffset = 28;
            // The order of these Add calls sets the menu order: browse, CSV import, report.
            cmBrowse.Items.Add(tsmBrowseObject);
            cmBrowse.Items.Add(tsmImportCsv);
            cmBrowse.Items.Add(tsmReport);
            // add contextmenu to the browse button

            btnBrowse.ContextMenu = cmBrowse;
        }


        /// <summary>
        /// Handle the import CSV popup context menu item and show the CSV importer
        /// </summary>
        private void TsmImportCsv_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected organisation there is no config to import into, so only the
            // select-scope message is shown.
            if (cmbScope.SelectedItem != null)
            {

                // The config is looked up by the organisation name shown in the combo.
                ScopeConfig config = ScopeConfig.GetExchConfigDetail(cmbScope.SelectedItem.ToString());
                string warningMessage = string.Empty;
                // The license is checked per organisation and per action feature; on failure, the
                // text the call wrote into warningMessage is shown instead.
                if (LicenseUtil.CheckLicenseForThisFeature(config.OrganizationName, ActionSettings.Feature, ref warningMessage))
                {
                    CsvImporter importpage = new CsvImporter(ActionSettings, config);

                    // Columns listed in Common.RemoveColumn are taken out of the importer's column
                    // list, matched ignoring case and first occurrence only. They are remembered
                    // in removedcol so ResolveObjectsColumn can fill them in afterwards.
                    List<string> filters = GetFilters();
                    List<string> removedcol = new List<string>();

                    foreach (var delcol in Common.RemoveColumn)
                    {
                        var removecol = filters.FirstOrDefault(a => a.Equals(delcol, StringComparison.OrdinalIgnoreCase));
                        if(!string.IsNullOrEmpty(removecol))
                        {
                            filters.Remove(removecol);
                            removedcol.Add(removecol);
                        }
                    }

                    // When every column was removed, or the macro gave none, there is nothing to
                    // map, and the UnnecessaryImport message is shown.
                    if(filters.Count > 0)
                    {
                        importpage.SetComboColumn(filters);
                        
                        if (importpage.ShowDialog().Value)
                        {
                            // Each returned row is indexed by TextColumnDefault below, so a row
                            // without that key makes the Dictionary indexer throw.
                            List<Dictionary<string, string>> objs = importpage.GetSelectedObj();
                            // Refills the removed columns before the rows become list items.
                            objs = ResolveObjectsColumn(objs, removedcol,config);
                            foreach (Dictionary<string, string> workitem in objs)
                            {
                                lsbObjects.Items.Add(new ListBoxItemObject(workitem[ListBoxItemObject.TextColumnDefault], workitem));
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(Constants.UnnecessaryImport, Constants.Information, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    
                }
                else
                {
                    MessageBox.Show(warningMessage, Constants.Warning, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show(Constants.SelectDataScope, Constants.Information, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Handle the  popup context menu item and show the object picker in browse mode
        /// </summary>
        private void TsmBrowseObject_Click(object sender, RoutedEventArgs e)
        {
            if (cmbScope.SelectedItem != null)
            {
                ScopeConfig config = ScopeConfig.GetExchConfigDetail(cmbScope.SelectedItem.ToString());
                string warningMessage = string.Empty;
                if (LicenseUtil.CheckLicenseForThisFeature(config.OrganizationName, ActionSettings.Feature, ref warningMessage))
                {
                    // Reads the same macro input that made this item visible; the empty check
                    // still covers a call where no such input exists.
                    string resolveMacro = ActionSettings.GetReportInputs().FirstOrDefault
                        (a => a.StartsWith(ActionProperties.PickObjectsFrom, StringComparison.OrdinalIgnoreCase));
                    if (!string.IsNullOrEmpty(resolveMacro))
                    {
                        // Segment 1 of the split macro names the source; with only one segment,
                        // nothing is shown and nothing is added.
                        List<string> macroOptions = MacroResolver(resolveMacro);
                        if(macroOptions.Count > 1)
                        {
                            // ToLower makes the source keyword case-insensitive.
                            switch (macroOptions[1].ToLower())
                            {
                                case "csv":
                                    // The csv source reuses the CSV import handler, which repeats
                                    // the scope and license checks itself.
                                    TsmImportCsv_Click(null, null);
                                    break;
                                case "office365":
                                case "o365":
                                    {
                                        // GetObjectsformOffice365 already ran
                                        // ResolveObjectsColumn. This second pass with an empty
                                        // removed list only rewrites rows that contain TicketId.
                                        List<Dictionary<string, string>> objectDictionaries = GetObjectsformOffice365(macroOptions);

                                        foreach (Dictionary<string, string> objDictionary in ResolveObjectsColumn(objectDictionaries, new List<string>(),config))
                                        {
                                            lsbObjects.Items.Add(new ListBoxItemObject(objDictionary[ListBoxItemObject.TextColumnDefault], objDictionary));
                                        }
                                    }
                                    break;
                                case "ad":
                                case "activedirectory":
                                    {
                                        // Returns an empty list when the macro does not meet
                                        // GetObjectsformAD's segment rule, so nothing is added.
                                        List<Dictionary<string, string>> objectDictionaries = GetObjectsformAD(macroOptions);
                                        foreach (Dictionary<string, string> objDictionary in ResolveObjectsColumn(objectDictionaries, new List<string>(), config))
                                        {
                                            lsbObjects.Items.Add(new ListBoxItemObject(objDictionary[ListBoxItemObject.TextColumnDefault], objDictionary));
                                        }
                                    }
                                    break;
                                default:
                                    {
                                        // Any unrecognised source keyword falls back to the custom
                                        // picker for this action and scope.
                                        CustomObjectsPicker objectPickerWindow = new CustomObjectsPicker(ActionSettings, config);
                                        // The picker loads its report before being shown; its
                                        // ShowDialog returns a Windows Forms DialogResult, hence
                                        // the comparison with OK.
                                        objectPickerWindow.UpdateReport();
                                        if (objectPickerWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                        {
                                            foreach (Dictionary<string, string> workitem in ResolveObjectsColumn(objectPickerWindow.GetSelectedObj(), new List<string>(),config))
                                            {
                                                lsbObjects.Items.Add(new ListBoxItemObject(workitem[ListBoxItemObject.TextColumnDefault], workitem));
                                            }
                                        }
                                    }
                                    break;
                            }
                        }                        
                    }
                    else
                    {
                        MessageBox.Show(Constants.InValidMacro, Constants.Information, MessageBoxButton.OK, MessageBoxImage.Information);
                    }


                }
                else
                {
                    MessageBox.Show(warningMessage, Constants.Warning, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show(Constants.SelectSourceOrganisation, Constants.Information, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Handle the report popup context menu item and show the object picker in user mode
        /// </summary>
        private void TsmReport_Click(object sender, RoutedEventArgs e)
        {
            if (cmbScope.SelectedItem != null)
            {
                ScopeConfig config = ScopeConfig.GetExchConfigDetail(cmbScope.SelectedItem.ToString());
                string warningMessage = string.Empty;
                if (LicenseUtil.CheckLicenseForThisFeature(config.OrganizationName, ActionSettings.Feature, ref warningMessage))
                {
                    // The report picker is loaded with UpdateReport before showing, and its rows
                    // are appended only when the dialog returns true.
                    UserPicker reportWindow = new UserPicker(ActionSettings, config);
                    reportWindow.UpdateReport();
                    if (reportWindow.ShowDialog().Value)
                    {
                        foreach (Dictionary<string, string> workitem in ResolveObjectsColumn(reportWindow.GetSelectedObj(), new List<string>(), config))
                        {
                            lsbObjects.Items.Add(new ListBoxItemObject(workitem[ListBoxItemObject.TextColumnDefault], workitem));
                        }
                    }
                }
                else
                {
                    MessageBox.Show(warningMessage, Constants.Warning, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                // Same guard as the other handlers: no organisation selected means no config to
                // query.
                MessageBox.Show(Constants.SelectSourceOrganisation, Constants.Information, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }



        /// <summary>
        /// get the object name for Report/Select/Import
        /// </summary>
        /// <param name="macro"></param>
        /// <returns></returns>
        private string GetObjectName(string macro)
        {
            // Constants.WorkItem stays the result when the macro is null or empty, has fewer than
            // three segments, or has a third segment that matches no case.
            string objectName = Constants.WorkItem;
            if(!string.IsNullOrEmpty(macro))
            {
                var macroOptions = MacroResolver(macro);
                // This reads segment 2, while the browse handler picks its source from segment 1.
                // For a macro whose third segment is "csv", the name becomes Constants.CSV.
                if (macroOptions.Count > 2)
                {
                    switch (macroOptions[2].ToLower())
                    {
                        case "csv":
                            objectName = Constants.CSV;
                            break;
                        case "office365":
                        case "o365":
                            objectName = Constants.Objects;
                            break;
                        case "ad":
                        case "activedirectory":
                            objectName = Constants.ADD;
                            break;
                        case "report":
                            objectName = Constants.ExchangeMailBoxes;
                            break;
                        case "resource":
                            objectName = Constants.Resources;
                            break;
                        case "alltenant":
                            objectName = Constants.OrganizationList;
                            break;
                        case "group":
                            objectName = Constants.Group;
                            break;
                        case "lifecycle":
                            objectName = Constants.LifeCycle;
                            break;
                        case "logstate":
                            objectName = Constants.LogState;
                            break;
                        case "catchstate":
                            objectName = Constants.CatchState;
                            break;
                        case "labels":
                            objectName = Constants.Label;
                            break;
                    }
                }
            }



            return objectName;
        }



        /// <summary>
        /// This method will split the Macro to sub strings
        /// </summary>
        private List<string> MacroResolver(string macro)
        {
            // Tracing brackets the split; the exit entry records the number of segments produced.
            Tracer.LogEntrace();
            // Removes every occurrence of the opening and closing macro markers, then splits on
            // DelimOptions, dropping empty segments. Callers read segment 1 as the source, segment
            // 2 as the kind, and search for the page segment by its prefix.
            List<string> macroOptions = macro.Replace(Constants.OpenPickObjectsFromMacro, Constants.EMPTY).Replace(Constants.EndMacro, Constants.EMPTY).Split(new string[] { ActionProperties.DelimOptions }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Tracer.LogExit(macroOptions.Count);
            return macroOptions;
        }

        /// <summary>
        /// To get object details from office 365
        /// </summary>
        /// <param name="macroOptions"></param>
        /// <returns></returns>
        private List<Dictionary<string, string>> GetObjectsformOffice365(List<string> macroOptions)
        {
            // Stays null when no target matches, and the method then returns an empty list.
            GingerEx.Database.TargetDetail targetDetails;


            List<Dictionary<string, string>> selectedObjDictionaries = new List<Dictionary<string, string>>();

            // For o365 the target is named by segment 2, which must exist or the list indexer
            // throws. For office365 the fixed target Target.Object is used.
            if (macroOptions[1].Equals("o365", StringComparison.OrdinalIgnoreCase))
            {
                targetDetails = GingerEx.Database.DBSettings.Load().TargetDetails.FirstOrDefault(a => a.TargetName.Equals(macroOptions[2]));
            }
            else
            {
                targetDetails = GingerEx.Database.DBSettings.Load().TargetDetails.FirstOrDefault(a => a.TargetName.Equals(Target.Object.ToString()));
            }
            if (targetDetails != null)
            {
                // The loaded target detail is tagged with the selected organisation name before
                // the search.
                targetDetails.OrganisationName = cmbScope.SelectedItem.ToString();
                List<string> searchCol = new List<string>();
                // Finds the segment that starts with the loaded-pages or page-count macro; its
                // contents become the search columns.
                int index = macroOptions.FindIndex(w => w.StartsWith(Constants.MacroGetLoadedPages, StringComparison.OrdinalIgnoreCase) || w.StartsWith(Constants.MacroGetPageCount, StringComparison.OrdinalIgnoreCase)); ;
                // A match at index 0 is ignored, as is a missing one (-1), leaving searchCol
                // empty.
                if (index > 0)
                {
                    // Takes the text after the first OpenRoundBracket and splits it on Comma. If
                    // there is no bracket, IndexOf gives -1, the +1 makes Substring start at 0,
                    // and the whole segment is split.
                    searchCol = macroOptions[index].Substring(macroOptions[index].IndexOf(Constants.OpenRoundBracket) + 1).Split(new string[] { Constants.Comma }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }

                List<string> Column = new List<string>();
                List<string> removedcol = new List<string>();

                // From every PickObjectsFrom input, the first 21 characters are skipped and
                // EndMacro is removed. The first DelimOptions segment is then split on COMMA to
                // give the columns to fetch.
                foreach (string option in ActionSettings.GetReportInputs().Where(a => a.StartsWith(ActionProperties.PickObjectsFrom, StringComparison.OrdinalIgnoreCase)))
                {
                    string macroOptionss = option.Substring(21).Replace(Constants.EndMacro, Constants.EMPTY);
                    Column.AddRange(macroOptionss.Split(new string[] { ActionProperties.DelimOptions }, StringSplitOptions.RemoveEmptyEntries).First().Split(new string[] { Constants.COMMA }, StringSplitOptions.RemoveEmptyEntries));
                }

                // Same RemoveColumn filtering as the CSV import: removed names are kept so they
                // can be filled back in later.
                foreach (var delcol in Common.RemoveColumn)
                {
                    var col = Column.FirstOrDefault(a => a.Equals(delcol, StringComparison.OrdinalIgnoreCase));
                    if (!string.IsNullOrEmpty(col))
                    {
                        Column.Remove(col);
                        removedcol.Add(col);
                    }
                }

                // The config is looked up again by the selected name for the search call.
                var config = ScopeConfig.GetExchConfigDetail(cmbScope.SelectedItem.ToString());
                // The one flag passed through to the search is isMultiSelect (the search has no
                // other): several objects may be picked. The search columns come from the page
                // macro segment.
                selectedObjDictionaries = ObjectPickerUtil.GetSelectedObjectsWithSearchColumn(config, targetDetails.TargetName, Column, searchCol, isMultiSelect: true);

                // Refills removed columns before returning, so callers receive rows with the
                // display text and organisation already set.
                selectedObjDictionaries = ResolveObjectsColumn(selectedObjDictionaries, removedcol, config);
            }

            return selectedObjDictionaries;
        }

        /// <summary>
        /// Rewrites each row in place and returns the same list. If TicketId was removed, the
        /// display text becomes the TicketId value. If OrganizationName was removed, it is set to
        /// the scope type's name. If neither was removed, only rows that contain TicketId get both.
        /// In the first two cases every row must contain TicketId, or the indexer throws.
        /// </summary>
        private List<Dictionary<string, string>> ResolveObjectsColumn(List<Dictionary<string, string>> objs, List<string> removedcol, ScopeConfig config)
        {
            /*Removal of Column*/
            if(removedcol.Any(a => a.Equals(ActionProperties.TicketId, StringComparison.OrdinalIgnoreCase)))
            {
                // Both removed: each row gets its TicketId as display text and the scope type as
                // organisation.
                if(removedcol.Any(a => a.Equals(ActionProperties.OrganizationName, StringComparison.OrdinalIgnoreCase)))
                {
                    foreach (Dictionary<string, string> objDictionary in objs)
                    {
                        objDictionary[ListBoxItemObject.TextColumnDefault] = objDictionary[ActionProperties.TicketId];
                        objDictionary[ActionProperties.OrganizationName] = config.ScopeType.ToString();
                    }
                }
                else
                {
                    // Only TicketId removed: the organisation value the source gave is kept.
                    foreach (Dictionary<string, string> objDictionary in objs)
                    {
                        objDictionary[ListBoxItemObject.TextColumnDefault] = objDictionary[ActionProperties.TicketId];
                    }
                }
            }
            else if(removedcol.Any(a => a.Equals(ActionProperties.OrganizationName, StringComparison.OrdinalIgnoreCase)))
            {
                // Only OrganizationName removed: the display text the source gave is kept.
                foreach (Dictionary<string, string> objDictionary in objs)
                {
                    objDictionary[ActionProperties.OrganizationName] = config.ScopeType.ToString();
                }
            }
            else
            {
                foreach (Dictionary<string, string> objDictionary in objs)
                {
                    // The key check lets rows without TicketId pass through unchanged.
                    if (objDictionary.ContainsKey(ActionProperties.TicketId))
                    {
                        objDictionary[ListBoxItemObject.TextColumnDefault] = objDictionary[ActionProperties.TicketId];
                        objDictionary[ActionProperties.OrganizationName] = config.ScopeType.ToString();
                    }
                }
            }

            return objs;
        }

        /// <summary>
        ///  To get object details from AD 
        /// </summary>
        /// <param name="macroOptions"></param>
        /// <returns></returns>
        private List<Dictionary<string, string>> GetObjectsformAD(List<string> macroOptions)
        {
            List<Dictionary<string, string>> selectedObjDictionaries = new List<Dictionary<string, string>>();
            // The caller has already checked that segment 1 exists; the scope supplies the domain
            // controller and credentials.
            ScopeConfig config = ScopeConfig.GetExchConfigDetail(cmbScope.SelectedItem.ToString());

            // The picker runs for any macro with at least three segments, or for the
            // activedirectory keyword. An "ad" macro with only two segments returns an empty list
            // without a dialog.
            if (macroOptions.Count >= 3 || macroOptions[1].Equals("activedirectory", StringComparison.OrdinalIgnoreCase))
            {
                ObjectPicker.DsObjectPicker picker = null;
                string dcPath1 = string.Format("{0}://{1}", "LDAP", config.DCName);
                if (macroOptions[1].Equals("activedirectory", StringComparison.OrdinalIgnoreCase))
                {
                    // The activedirectory keyword opens the picker without a scope filter.
                    // Otherwise segment 2 is turned into a ScopeFilter by Requester.
                    picker = new ObjectPicker.DsObjectPicker(dcPath1, false, false, config.UserName, config.Password);
                }
                else
                {
                    ObjectPicker.ScopeFilter filter = Requester.GetScopeFilter(macroOptions[2]);
                    picker = new ObjectPicker.DsObjectPicker(dcPath1, filter, true, config.UserName, config.Password);
                }
                // The columns to fill are the full GetFilters list, including any RemoveColumn
                // names, since nothing is removed here.
                List<string> searchCol = GetFilters();
                if (picker != null)
                {
                    // The dialog is modal, so SelectedObjects is read only after the user closes
                    // it.
                    picker.ShowDialog();
                    if (picker.SelectedObjects != null && picker.SelectedObjects.Count > 0)
                    {
                        foreach (ObjectPicker.DSObject selectedObject in picker.SelectedObjects)
                        {
                            // Keys ignore case, so a column name differing only in case overwrites
                            // the same entry.
                            Dictionary<string, string> searchedObjDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            foreach (string selCol in searchCol)
                            {
                                // DN, objectGuid and the display column come straight from the
                                // picker result; any other column needs a directory lookup.
                                if (selCol.Equals("DN", StringComparison.OrdinalIgnoreCase))
                                {
                                    searchedObjDic[selCol] = StringResolver.GetDNFromADsPath(selectedObject.ADsPath);
                                }
                                else if (selCol.Equals(LdapInfo.objectGuid, StringComparison.OrdinalIgnoreCase))
                                {
                                    searchedObjDic[selCol] = selectedObject.ObjectGuid;
                                }
                                else if (selCol.Equals(ListBoxItemObject.TextColumnDefault, StringComparison.OrdinalIgnoreCase))
                                {
                                    searchedObjDic[selCol] = selectedObject.Name;
                                }
                                else
                                {
                                    // Binds a DirectoryEntry with the scope credentials for each
                                    // such column of each object. Only the first value of a
                                    // multi-valued property is kept, and missing properties leave
                                    // the column out.
                                    DirectoryEntry objdirEntry = ScopeDetailADBinder.GetDirectoryEntryFromADsPath(selectedObject.ADsPath, config.UserName, config.Password);
                                    if (objdirEntry.Properties.Contains(selCol))
                                    {
                                        string searchedColumnValue = objdirEntry.Properties[selCol][0].ToString();
                                        searchedObjDic[selCol] = searchedColumnValue;
                                    }
                                }
                            }
                            // Objects with no filled column are dropped. Kept objects always get
                            // the picker name as display text, overriding any value set above.
                            if (searchedObjDic.Count > 0)
                            {
                                // Add name the seelcted list standardly
                                searchedObjDic[ListBoxItemObject.TextColumnDefault] = selectedObject.Name;
                                selectedObjDictionaries.Add(searchedObjDic);
                            }
                        }
                    }
                }
            }
            return selectedObjDictionaries;
        }


        /// <summary>
        /// Method to get selected objects selected through object picker or through csv import
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, string>> GetSelectedObj()
        {
            // Empty when nothing has been added.
            List<Dictionary<string, string>> selectedObjDictionaries = new List<Dictionary<string, string>>();
            if (lsbObjects.Items.Count > 0)
            {
                // Every item in the list is a ListBoxItemObject, as all adds in this class create
                // them. The `as` cast yields null for a tag that is not a string dictionary.
                selectedObjDictionaries = lsbObjects.Items.Cast<ListBoxItemObject>().ToList().Select(a => a.Tag as Dictionary<string, string>).ToList();
            }
            return selectedObjDictionaries;
        }

        /// <summary>
        /// Method to get the csv filters for selected object
        /// </summary>
        /// <returns></returns>
        private List<string> GetFilters()
        {
            // Stays empty when the action has no PickObjectsFrom input.
            List<string> result = new List<string>();
            var resolveMacro = ActionSettings.GetReportInputs().FirstOrDefault(a=> a.StartsWith(ActionProperties.PickObjectsFrom, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(resolveMacro))
            {
                // Page-segment columns are found by their prefix among the macro's segments, and
                // the prefix text is stripped before splitting on Comma.
                var selcolumns = MacroResolver(resolveMacro).FirstOrDefault(w => w.StartsWith(Constants.MacroGetLoadedPages, StringComparison.OrdinalIgnoreCase) || w.StartsWith(Constants.MacroGetPageCount, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(selcolumns))
                {
                    result = selcolumns.Replace(Constants.MacroGetLoadedPages, Constants.EMPTY).Replace(Constants.MacroGetPageCount, Constants.EMPTY).Split(new string[] { Constants.Comma }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }

                // Columns from every PickObjectsFrom input are appended after the page-segment
                // columns without removing duplicates.
                foreach (string option in ActionSettings.GetReportInputs().Where(a => a.StartsWith(ActionProperties.PickObjectsFrom, StringComparison.OrdinalIgnoreCase)))
                {
                    resolveMacro = option.Substring(21).Replace(Constants.EndMacro, Constants.EMPTY);
                    result.AddRange(resolveMacro.Split(new string[] { ActionProperties.DelimOptions }, StringSplitOptions.RemoveEmptyEntries).First().Split(new string[] { Constants.COMMA }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            return result;
        }

        /// <summary>
        /// Method to get the ScopeDetail which assigned with selected object
        /// </summary>
        /// <returns></returns>
        public ScopeConfig GetSelectedScope()
        {
            // Throws if no organisation is selected; btnNext closes with true only when
            // SelectedIndex is at least 0.
            return ScopeConfig.GetExchConfigDetail(cmbScope.SelectedItem.ToString());
        }

        /// <summary>
        /// Handle cancel button and quit the page
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and returns false to the caller.
            DialogResult = false;
        }
        
        /// <summary>
        /// Handle next button and quit the page
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Next is accepted when objects have been listed, or when the action's macro asks for
            // no columns. A scope must also be selected; otherwise the data-scope message is
            // shown.
            if (lsbObjects.Items.Count>0 || GetFilters().Count == 0)
            {
                if(cmbScope.SelectedIndex >= 0)
                {
                    DialogResult = true;
                    return;
                }                
            }
            MessageBox.Show(Constants.Msg_DataScope, Constants.Information, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Whenever browse button is pressed then call context menu
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Opens the menu on a normal left click; a WPF ContextMenu would otherwise open only
            // on right click.
            cmBrowse.IsOpen = true;
        }

        /// <summary>
        /// Handle delete button to delete the select object from list
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems is copied with ToList first, because removing items changes that
            // collection while it is being enumerated.
            foreach (var item in lsbObjects.SelectedItems.Cast<ListBoxItemObject>().ToList())
            {
                lsbObjects.Items.Remove(item);
            }
        }
    }
}
