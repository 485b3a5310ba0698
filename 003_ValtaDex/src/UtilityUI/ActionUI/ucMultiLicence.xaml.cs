/*
 * Presents a grouped, checkable list of licences and their service plans, with a country picker
 * and an add/remove mode choice. InitializeData stores the scope, loads one entry per licence from
 * the Azure target's database view and binds them to lvLicense, grouped and sorted by Name. If the
 * view returns nothing, the target data is first rebuilt through a modal Loader. The checkbox
 * handlers keep each entry's IsSelected and SelectedFeatures in step, and each change is wrapped
 * in an edit and commit on the list's editable collection view. The mode sets the selection rule:
 * in add mode an entry is selected when it has any plan chosen, and in remove mode only when it
 * has all of its plans chosen.
 */
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.GExManager.Utility;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using static GingerEx.UtilityUI.ActionUI.LicenseDetails;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace ValtaDex.UtilityUI.ActionUI
{
        /// <summary>
        /// Interaction logic for ucMultiLicence.xaml
        /// </summary>
        public partial class UcMultiLicence : UserControl
        {
                #region Object

                #region Variable

                private ScopeConfig Scope;
                private List<Dictionary<string, string>> SelectedObj;
                public Dictionary<string, List<LicenseData>> AvailableDetail = new Dictionary<string, List<LicenseData>>();
                /// <summary>
                /// Entries bound to lvLicense. UpdateLicenseDetails replaces this with a new list,
                /// so the binding in ListUpdate must run after it.
                /// </summary>
                public List<LicenseData> CurrentData = new List<LicenseData>();
                /// <summary>
                /// Tags of the group expanders the user has opened, so that an expander that loads
                /// again gets its earlier state back.
                /// </summary>
                private List<string> Expand = new List<string>();
                #endregion

                #region Property
                /// <summary>
                /// Reads the add radio button. The remove mode is read from rbRemove instead.
                /// </summary>
                public bool isAdd { get => rbAdd.IsChecked.Value; }

                public bool IsRemovePlan { get => rbRemove.IsChecked.Value; }

                /// <summary>
                /// Tag of the chosen combo item: a country short name, or "All Countries" for the
                /// first entry.
                /// </summary>
                public string Country { get => (string)(cmbCountry.SelectedItem as ListBoxItemObject).Tag; }
                #endregion

                #endregion

                #region Constructor
                public UcMultiLicence()
                {
                        InitializeComponent();
                        // Runs after InitializeComponent because cmbCountry only exists once the
                        // XAML is loaded.
                        LoadCountries();
                }
                #endregion

                #region Constructor

                #region InitializeData
                [MethodImpl(MethodImplOptions.NoInlining)]
                public void InitializeData(ScopeConfig config, List<Dictionary<string, string>> selectedObject)
                {
                        // Scope must be set before UpdateLicenseDetails, which copies its
                        // organisation name onto the target detail.
                        Scope = config;
                        SelectedObj = selectedObject;
                        UpdateLicenseDetails();
                        ListUpdate();
                }
                #endregion

                #region LoadCountries
                [MethodImpl(MethodImplOptions.NoInlining)]
                private void LoadCountries()
                {
                        cmbCountry.Items.Clear();
                        // The first entry uses the same text as its tag and display text. Index 0
                        // selects it, so Country starts as "All Countries".
                        ListBoxItemObject selectItem = new ListBoxItemObject { Tag = "All Countries", Text = "All Countries" };
                        cmbCountry.Items.Add(selectItem);
                        foreach (var country in CountryInfo.Load())
                        {
                                // The short name goes into Tag, which Country returns, and the
                                // full name is shown.
                                ListBoxItemObject item = new ListBoxItemObject { Tag = country.CountryShortName, Text = country.CountryName };
                                cmbCountry.Items.Add(item);
                        }
                        cmbCountry.SelectedIndex = 0;
                }
                #endregion

                #endregion


                #region Method
                [MethodImpl(MethodImplOptions.NoInlining)]
                private void ListUpdate()
                {
                        lvLicense.ItemsSource = CurrentData;
                        // The default view of the newly assigned list gets grouping by Name. This
                        // feeds the group header and expander handlers, whose CollectionViewGroup
                        // and Tag come from these groups.
                        CollectionView dataView = (CollectionView)CollectionViewSource.GetDefaultView(lvLicense.ItemsSource);
                        PropertyGroupDescription groupDescription = new PropertyGroupDescription("Name");
                        dataView.GroupDescriptions.Add(groupDescription);
                        dataView.SortDescriptions.Clear();
                        dataView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void UpdateLicenseDetails(bool Isrefresh = false)
                {
                        List<LicenseData> retVal = new List<LicenseData>();
                        CurrentData = new List<LicenseData>();
                        // Takes the first Azure target entry from the settings and stamps the
                        // scope's organisation name on it before GetAllLicenseDetails uses its
                        // table, view and database names.
                        TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.MicrosoftAzure.ToString())).FirstOrDefault();
                        targetDetail.OrganisationName = Scope.OrganizationName;

                        GetAllLicenseDetails(retVal, targetDetail);


                        targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(Target.MicrosoftAD.ToString())).FirstOrDefault();
                        targetDetail.OrganisationName = Scope.OrganizationName;
                        // Each entry is copied, with new Features and SelectedFeatures lists, so
                        // CurrentData holds no list instances shared with retVal.
                        CurrentData = retVal.Select(a => new LicenseData()
                        {
                                Name = a.Name,
                                IsSelected = a.IsSelected,
                                Features = a.Features.ToList(),
                                SelectedFeatures = a.SelectedFeatures.ToList()
                        }).ToList();
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void GetAllLicenseDetails(List<LicenseData> retVal, TargetDetail targetDetail)
                {
                        List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
                        // One row per licence: the inner query keeps each distinct licence/plan
                        // pair across all snapshots, and Group_concat joins that licence's plans
                        // with commas. For example, rows (E3, A), (E3, B), (E3, A) give Name "E3"
                        // and Plans "A,B".
                        // The view, made here when missing, is then read.
                        string azureQuery = string.Format("CREATE VIEW IF NOT EXISTS {0} AS SELECT Name, Group_concat(Service_Plan_Name) AS Plans FROM(SELECT Name, Service_Plan_Name, MIN(snapshot_date), MAX(snapshot_date) FROM Office365Licences GROUP BY Name, Service_Plan_Name) GROUP BY Name", targetDetail.ViewName) + "; SELECT * FROM " + targetDetail.ViewName;
                        // The query runs only when the source table exists. Otherwise result stays
                        // empty and the refresh below runs.
                        if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                        {
                                result = DBManager.GetDataAsDic(targetDetail.DatabaseName, azureQuery);
                        }
                        if (result.Count == 0)
                        {
                                // ShowDialog blocks until the loader closes, so the second query
                                // sees whatever UpdateExchangeData wrote for this scope and
                                // target.
                                Loader loader = new Loader(() => { ExchangeData.UpdateExchangeData(Scope, targetDetail, null); }, null);
                                loader.ShowDialog();
                                result = DBManager.GetDataAsDic(targetDetail.DatabaseName, azureQuery);
                        }

                        foreach (Dictionary<string, object> row in result)
                        {
                                // Rows without both columns are skipped. RemoveEmptyEntries drops
                                // blank pieces, so "A,,B" gives the plans A and B.
                                if (row.ContainsKey("Name") && row.ContainsKey("Plans"))
                                {
                                        LicenseData fd = new LicenseData();
                                        fd.Name = row["Name"].ToString();
                                        fd.Features = row["Plans"].ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                        fd.SelectedFeatures = new List<string>();
                                        retVal.Add(fd);
                                }
                        }


                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void ViewUpdateBegin(LicenseData data, IEditableCollectionView ecv)
                {
                        // A new edit starts only when none is open. If another item is being
                        // edited, this item's changes still happen but are not bracketed by an
                        // edit.
                        if (data != null && !ecv.IsEditingItem)
                        {
                                ecv.EditItem(data);
                                // Loaded priority defers the focus move until the list has laid
                                // out, so the row's container can be found. If it has no
                                // container, nothing moves.
                                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
                                {
                                        UIElement uiElement = lvLicense.ItemContainerGenerator.ContainerFromItem(data) as UIElement;
                                        if (uiElement != null)
                                        {
                                                uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                                        }
                                }));
                        }
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void ViewUpdateCommit(LicenseData data, IEditableCollectionView ecv)
                {
                        // Commits only the edit that ViewUpdateBegin opened for this same item,
                        // then makes that item the list's current one.
                        if (data != null && ecv.IsEditingItem && (ecv.CurrentEditItem == data))
                        {
                                ecv.CommitEdit();
                                lvLicense.Items.MoveCurrentTo(data);
                        }
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void Header_Checked(object sender, RoutedEventArgs e)
                {
                        IEditableCollectionView ecv = lvLicense.Items;
                        CheckBox cb = sender as CheckBox;
                        bool isSelected = (cb.IsChecked == true);
                        // The header checkbox's DataContext is the group, so every entry sharing
                        // that Name is set to the header's state.
                        ReadOnlyObservableCollection<object> items = (cb.DataContext as CollectionViewGroup).Items;
                        for (int i = 0; i < items.Count; i++)
                        {

                                LicenseData data = items[i] as LicenseData;

                                ViewUpdateBegin(data, ecv);
                                data.IsSelected = isSelected;
                                // Checking selects every plan, using a new list rather than the
                                // Features instance. Unchecking clears them all.
                                data.SelectedFeatures = isSelected ? data.Features.Select(a => (string)a.Clone()).ToList() : new List<string>();
                                ViewUpdateCommit(data, ecv);
                        }
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void Header_Loaded(object sender, RoutedEventArgs e)
                {
                        CheckBox cb = sender as CheckBox;
                        bool result = false;

                        // Tag holds the licence name. The header stays unchecked unless some entry
                        // with that name is selected.
                        if ((CurrentData.Where(a => a.Name.Equals(cb.Tag.ToString()) && a.IsSelected)).Any())
                        {
                                // In add mode a selected entry is enough. In remove mode some
                                // entry must also have every plan chosen; for example, 2 of 3
                                // plans leaves it unchecked.
                                result = ((rbRemove.IsChecked == false) || (CurrentData.Where(a => a.Name.Equals(cb.Tag.ToString())).Where(a => a.SelectedFeatures.Count == a.Features.Count)).Any());

                        }
                        cb.IsChecked = result;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void Features_Click(object sender, RoutedEventArgs e)
                {
                        IEditableCollectionView ecv = lvLicense.Items;
                        CheckBox cb = sender as CheckBox;
                        // A plan checkbox carries the plan name as DataContext and its owning
                        // entry as Tag.
                        string check = (string)cb.DataContext;
                        LicenseData data = cb.Tag as LicenseData;
                        ViewUpdateBegin(data, ecv);
                        if (cb.IsChecked == true)
                        {
                                data.SelectedFeatures.Add(check);
                        }
                        else
                        {
                                data.SelectedFeatures.Remove(check);
                        }
                        // For example, with Features [A, B, C] and only A chosen, add mode gives
                        // true and remove mode gives false.
                        data.IsSelected = (rbRemove.IsChecked == false) ? data.SelectedFeatures.Count > 0 : data.Features.Count == data.SelectedFeatures.Count;
                        ViewUpdateCommit(data, ecv);
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void Expander_Loaded(object sender, RoutedEventArgs e)
                {
                        Expander ex = sender as Expander;
                        // Expand is matched on the expander's Tag, so expanders that share a tag
                        // share a state.
                        if (Expand.Where(a => a.Equals(ex.Tag.ToString())).Any())
                        {
                                ex.IsExpanded = true;
                        }
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void Expander_Expanded(object sender, RoutedEventArgs e)
                {
                        Expander ex = sender as Expander;
                        // A listed tag is removed only when the expander is now collapsed. In
                        // every other case the tag is added, and the Distinct below keeps one copy
                        // per tag.
                        if (Expand.Where(a => a.Equals(ex.Tag.ToString())).Any() && (!ex.IsExpanded))
                        {
                                Expand.Remove(ex.Tag.ToString());
                        }
                        else
                        {
                                Expand.Add(ex.Tag.ToString());
                        }
                        Expand = Expand.Distinct().ToList();
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void Features_Loaded(object sender, RoutedEventArgs e)
                {
                        CheckBox cb = sender as CheckBox;
                        string feature = (string)cb.DataContext;
                        LicenseData header = (LicenseData)cb.Tag;
                        bool flag = header.IsSelected;
                        // The plan's box shows only whether it is in SelectedFeatures. With a null
                        // list it is unchecked, whatever header.IsSelected holds.
                        if (header.SelectedFeatures != null && header.SelectedFeatures.Where(x => x.Equals(feature)).Any())
                        {
                                flag = true;
                        }
                        else
                        {
                                flag = false;
                        }
                        cb.IsChecked = flag;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void lbHeader_Loaded(object sender, RoutedEventArgs e)
                {
                        (sender as TextBlock).Text = ResourceDetails.GetFriendlyOffice365LicenseName((sender as TextBlock).Tag.ToString());
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void lbFeatures_Loaded(object sender, RoutedEventArgs e)
                {
                        (sender as Label).Content = ResourceDetails.GetFriendlyOffice365LicenseFeature((sender as Label).Tag.ToString());
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                private void rbOption_Checked(object sender, RoutedEventArgs e)
                {
                        // A null rbRemove is handled like add mode, so the handler can run before
                        // that field has been set.
                        if (rbRemove != null && rbRemove.IsChecked == true)
                        {
                                // Switching to remove only re-checks entries that are already
                                // selected, and can only clear them. With [A, B] and just A
                                // chosen, IsSelected becomes false.
                                foreach (var item in CurrentData.Where(a => a.IsSelected))
                                {
                                        ViewUpdateBegin(item, lvLicense.Items);
                                        item.IsSelected = (item.SelectedFeatures.Count == item.Features.Count);
                                        ViewUpdateCommit(item, lvLicense.Items);
                                }
                        }
                        else
                        {
                                // Switching to add re-checks every entry, so the same entry with A
                                // chosen becomes selected again.
                                foreach (LicenseData item in CurrentData)
                                {
                                        ViewUpdateBegin(item, lvLicense.Items);
                                        item.IsSelected = (item.SelectedFeatures.Count > 0);
                                        ViewUpdateCommit(item, lvLicense.Items);
                                }
                        }
                }
        }
        #endregion
}
