/*
 * A WPF control that lists license products grouped by product name, with a checkbox per product
 * group and per feature, so the user can choose licenses and features for one selected object or
 * for a new one. InitializeData fills the product list from a snapshot table, running a modal
 * Loader fetch first if the table gives no rows. In edit mode it then marks the features the
 * selected object already holds, and CurrentData is bound to lvLicense with grouping and sorting
 * by name. The checkbox handlers edit CurrentData items through the list's editable view. The
 * Expand list remembers which groups the user opened, and Refresh rebuilds the data and binds it
 * again.
 */
using GingerEx.Utilities;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using GingerExLib;
using System.Management.Automation;

using GingerEx;

using static GingerEx.UtilityUI.ActionUI.LicenseDetails;
using static GingerEx.Reports.ExchangeData;
using GingerEx.Reports;

using System.Windows.Threading;
using GingerEx.ExchAudit;
using GingerEx.Database;
using System.Data;
using System.Threading;
using System.Management.Automation.Runspaces;
using GingerEx.GExManager;
using GingerEx.GExManager.Utility;
using GingerEx.Settings;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for UCSingleLicence.xaml
    /// </summary>
    public partial class UcSingleLicence : UserControl
    {
        /// <summary>
        /// Its OrganizationName is copied onto each TargetDetail before a query or update, so it
        /// must be set before UpdateLicenseDetails or Update runs.
        /// </summary>
        ScopeConfig Scope;
        /// <summary>
        /// Attribute map of the object being edited; PRIMARY_KEY is required and EMAIL_DEFAULT is
        /// optional. Only the two-argument InitializeData sets it.
        /// </summary>
        Dictionary<string, string> SelectedObj;
        /// <summary>
        /// Loaded products with the object's current features marked; UI edits do not reach it,
        /// because CurrentData holds new items with copied lists.
        /// </summary>
        public List<LicenseData> AvailableDetail = new List<LicenseData>();
        /// <summary>
        /// The list that is bound to lvLicense and edited by the checkboxes; UpdateLicenseDetails
        /// replaces it with a new list object.
        /// </summary>
        public List<LicenseData> CurrentData = new List<LicenseData>();
        SingleLicenceWin are;
        /// <summary>
        /// Tags of group expanders the user opened, so Expander_Loaded can reopen them when
        /// containers are regenerated after a rebind.
        /// </summary>
        List<string> Expand = new List<string>();

        /// <summary>
        /// Returns the Tag of the selected country item: ALL_COUNTRIES or SUITABLE_COUNTRY at index
        /// 0, otherwise a country short name. It throws if nothing is selected.
        /// </summary>
        public string UserLocation
        {
            get { return ((ListBoxItemObject)cmbCountry.SelectedItem).Tag.ToString(); }
        }

        public SingleLicenceWin Parents
        {
            get
            {
                return are;
            }
            set
            {
                this.are = value;
            }
        }

        /// <summary>
        /// Countries are loaded here, before any InitializeData call, because create mode's
        /// ViewAlign replaces the entry at index 0.
        /// </summary>
        public UcSingleLicence()
        {
            InitializeComponent();
            LoadCountries();
        }

        /// <summary>
        /// Edit mode resolves the licenses the selected object already holds, so selectedObject
        /// must contain PRIMARY_KEY and Parents must be set.
        /// </summary>
        public void InitializeData(ScopeConfig config, Dictionary<string, string> selectedObject)
        {
            this.Scope = config;
            this.SelectedObj = selectedObject;
            UpdateLicenseDetails();
            ListUpdate();
        }


        /// <summary>
        /// Create mode has no selected object, so it hides Refresh, loads every license unmarked
        /// and replaces the first country entry.
        /// </summary>
        public void InitializeData(ScopeConfig config)
        {
            btRefresh.Visibility = System.Windows.Visibility.Hidden;
            this.Scope = config;
            UpdateLicenseDetails(true);

            ViewAlign();
            ListUpdate();
        }

        private void ViewAlign()
        {
            ScrollViewer.SetHorizontalScrollBarVisibility(lvLicense, ScrollBarVisibility.Disabled);

            // Margin is a struct, so it is copied, changed and assigned back.
            var temp = lbCountry.Margin;
            temp.Left = -3;
            lbCountry.Margin = temp;
            temp = cmbCountry.Margin;
            temp.Left = temp.Left + 10;
            cmbCountry.Margin = temp;
            // Swaps the ALL_COUNTRIES entry for SUITABLE_COUNTRY, so [ALL, A, B] becomes
            // [SUITABLE, A, B], and selects it again.
            cmbCountry.Items.RemoveAt(0);
            cmbCountry.Items.Insert(0, new ListBoxItemObject(Constants.SUITABLE_COUNTRY, Constants.SUITABLE_COUNTRY));
            cmbCountry.Width = 197;
            cmbCountry.SelectedIndex = 0;
        }

        private void ListUpdate()
        {
            // This must run again after each UpdateLicenseDetails, because the list object is
            // replaced and the new list gets its own default view with no grouping.
            lvLicense.ItemsSource = CurrentData;

            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(lvLicense.ItemsSource);
            PropertyGroupDescription groupDescription = new PropertyGroupDescription(Constants.NAME);
            // Each group holds the items that share a product Name; Header_Checked reads that
            // group from its checkbox's DataContext.
            view.GroupDescriptions.Add(groupDescription);

            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(Constants.NAME, ListSortDirection.Ascending));
        }

        private void UpdateLicenseDetails(bool IsCreate = false)
        {
            List<LicenseData> retVal = new List<LicenseData>();
            CurrentData = new List<LicenseData>();

            // A settings entry named after this target must exist, because the FirstOrDefault
            // result is used without a null check.
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(f => f.TargetName.Equals(Enum.GetName(typeof(Target), Target.MicrosoftOffice365License))).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;
            GetAllLicenseDetails(retVal, targetDetail);

            targetDetail = DBSettings.Load().TargetDetails.Where(f => f.TargetName.Equals(Enum.GetName(typeof(Target), Target.MicrosoftLicense))).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;

            // In create mode there is no object whose licenses need marking.
            if (!IsCreate)
            {
                ResolveSpecificUserLicense(retVal, targetDetail);
            }

            AvailableDetail = retVal.ToList();
            // Each item gets fresh Features and SelectedFeatures lists, so checkbox edits change
            // CurrentData only.
            CurrentData = retVal.Select(item => new LicenseData()
            {
                Name = item.Name,
                IsSelected = item.IsSelected,
                Features = item.Features.ToList(),
                SelectedFeatures = item.SelectedFeatures.ToList()
            }).ToList();
        }

        private void GetAllLicenseDetails(List<LicenseData> retVal, TargetDetail targetDetail)
        {
            List<Dictionary<string, object>> allDic = new List<Dictionary<string, object>>();
            string query = string.Format(Constants.SNAPSHOT_QUERY, targetDetail.ViewName);
            // If the table is missing, allDic stays empty and the fetch below is triggered.
            if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
            {
                allDic = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
            }
            if (allDic.Count == 0)
            {
                // The fetch runs synchronously inside a modal Loader, and the snapshot is then
                // queried again without the table check.
                var loader = new Loader(() => { ExchangeData.UpdateExchangeData(Scope, targetDetail); });
                loader.ShowDialog();
                allDic = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
            }

            foreach (var dic in allDic)
            {
                // Rows that lack either column are skipped. Features are split with empty segments
                // dropped, so if the separator were ';', "A;;B" would give [A, B].
                if (dic.ContainsKey(Constants.PRODUCT_NAME) && dic.ContainsKey(Constants.COMPONENT))
                {
                    LicenseData data = new LicenseData();
                    data.Name = dic[Constants.PRODUCT_NAME].ToString();
                    data.Features = dic[Constants.COMPONENT].ToString().Split(new string[] { Constants.COMBINED_FEATURES_SEPERATOR }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                    data.SelectedFeatures = new List<string>();

                    retVal.Add(data);
                }
            }
        }

        private void ResolveSpecificUserLicense(List<LicenseData> licData, TargetDetail targetDetail)
        {
            List<Dictionary<string, object>> tempDic = new List<Dictionary<string, object>>();
            // Single quotes in the key and email are replaced with the DOUBLE_QUOTE constant
            // before these values are formatted into the query text.
            string query = string.Format(Constants.LICENSE_DATA_SPECIFIC_USER, targetDetail.ViewName, SelectedObj[Constants.PRIMARY_KEY].Replace(Constants.SINGLE_QUOTE, Constants.DOUBLE_QUOTE));
            if (SelectedObj.ContainsKey(Constants.EMAIL_DEFAULT))
            {
                query += string.Format(Constants.LICENSE_DATA_SPECIFIC_USER_WITH_EMAIL, SelectedObj[Constants.EMAIL_DEFAULT].Replace(Constants.SINGLE_QUOTE, Constants.DOUBLE_QUOTE));
            }
            query += Constants.LICENSE_DATA_SPECIFIC_USER_EXTENSION;

            if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
            {
                tempDic = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);
            }

            // No rows and no usable email shows a warning and disables the parent's button; any
            // other case enables it. Both changes are queued on the dispatcher, so they run later
            // on the UI thread.
            if (tempDic.Count == 0 && (!SelectedObj.ContainsKey(Constants.EMAIL_DEFAULT) || string.IsNullOrEmpty(SelectedObj[Constants.EMAIL_DEFAULT])))
            {
                this.Dispatcher.BeginInvoke(new System.Action(() => { Parents.buttonEnable(false); }));
                System.Windows.Forms.MessageBox.Show(Constants.LICENSE_ERROR, "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else
            {
                this.Dispatcher.BeginInvoke(new System.Action(() => { Parents.buttonEnable(true); }));
            }

                foreach (var dic in tempDic)
            {
                if (dic.ContainsKey(Constants.COMPONENT))
                {
                    // Each entity is a name, then LIC_NAME_SEPERATOR, then a feature list. With
                    // '|', ':' and ';' as separators, "P1:A;B|P2:C" gives P1 [A, B] and P2 [C].
                    // Each entity needs both parts, because licPart[1] is indexed directly.
                    foreach (var licStr in dic[Constants.COMPONENT].ToString().Split(new string[] { Constants.COMBINED_ENTITY_SEPERATOR }, System.StringSplitOptions.RemoveEmptyEntries).ToList())
                    {
                        string[] licPart = licStr.Split(new string[] { Constants.LIC_NAME_SEPERATOR }, System.StringSplitOptions.RemoveEmptyEntries).ToArray();
                        string licName = licPart[0];
                        List<string> features = licPart[1].Split(new string[] { Constants.COMBINED_FEATURES_SEPERATOR }, System.StringSplitOptions.RemoveEmptyEntries).ToList();

                        // Names missing from licData are ignored.
                        LicenseData target = licData.Where(a => a.Name.Equals(licName)).FirstOrDefault();

                        if (target != null)
                        {
                            foreach (var fet in target.Features)
                            {
                                // Only features already in the product's Features are marked, and
                                // IsSelected becomes true once any of them matches.
                                if (features.Where(a => a.Equals(fet)).Any())
                                {
                                    target.SelectedFeatures.Add(fet);
                                    target.IsSelected = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index 0 is ALL_COUNTRIES. Each country then follows, with its short name as Tag and its
        /// full name as text, and index 0 is selected.
        /// </summary>
        private void LoadCountries()
        {
            cmbCountry.Items.Clear();

            ListBoxItemObject TimelineTypes = new ListBoxItemObject { Tag = Constants.ALL_COUNTRIES, Text = Constants.ALL_COUNTRIES };
            cmbCountry.Items.Add(TimelineTypes);

            List<CountryInfo> countries = CountryInfo.Load();
            foreach (var counrty in countries)
            {
                ListBoxItemObject li = new ListBoxItemObject { Tag = counrty.CountryShortName, Text = counrty.CountryName };
                cmbCountry.Items.Add(li);
            }
            cmbCountry.SelectedIndex = 0;
        }

        /// <summary>
        /// Starts an edit only when none is in progress. At Loaded priority it then moves focus
        /// from the item's container to the next element.
        /// </summary>
        private void ViewUpdateBegin(LicenseData data, IEditableCollectionView ecv)
        {
            if (data != null && !ecv.IsEditingItem)
            {
                ecv.EditItem(data);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Threading.ThreadStart(() =>
                {
                    UIElement container = (lvLicense.ItemContainerGenerator.ContainerFromItem(data) as UIElement);
                    if (container != null)
                    {
                        container.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
                ));
            }
        }

        /// <summary>
        /// Commits only if this item is the one being edited, so an edit of another item that made
        /// Begin skip is left open. The item then becomes current.
        /// </summary>
        private void ViewUpdateCommit(LicenseData data, IEditableCollectionView ecv)
        {
            if (data != null && ecv.IsEditingItem && ecv.CurrentEditItem == data)
            {
                ecv.CommitEdit();
                lvLicense.Items.MoveCurrentTo(data);
            }
        }

        /// <summary>
        /// Refreshes the Office 365 license snapshot and then the selected object's license rows,
        /// and rebuilds both lists. It does not rebind; btRefresh_Click calls ListUpdate
        /// afterwards.
        /// </summary>
        private void Update()
        {
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(f => f.TargetName.Equals(Enum.GetName(typeof(Target), Target.MicrosoftOffice365License))).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;
            ExchangeData.UpdateExchangeData(Scope, targetDetail);
            targetDetail = DBSettings.Load().TargetDetails.Where(f => f.TargetName.Equals(Enum.GetName(typeof(Target), Target.MicrosoftLicense))).FirstOrDefault();
            targetDetail.OrganisationName = Scope.OrganizationName;
            ExchangeData.UpdateSelectedObjects(Scope, targetDetail, new List<Dictionary<string, string>>() { SelectedObj }, null);
            UpdateLicenseDetails();
        }

        /// <summary>
        /// Reads IsChecked, so the same handler works for checking and for clearing. A group whose
        /// Features are [A, B] gets SelectedFeatures [A, B] and IsSelected true when checked, and
        /// [] and false when cleared.
        /// </summary>
        private void Header_Checked(object sender, RoutedEventArgs e)
        {
            var ecv = lvLicense.Items;
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
            bool select = cb.IsChecked == true;
            var items = (cb.DataContext as CollectionViewGroup).Items;
            for (int i = 0; i < items.Count; ++i)
            {
                LicenseData data = items[i] as LicenseData;
                ViewUpdateBegin(data, ecv);
                data.IsSelected = select;
                data.SelectedFeatures = select ? data.Features.Select(a => (string)a.Clone()).ToList() : new List<string>();
                ViewUpdateCommit(data, ecv);
            }
        }

        /// <summary>
        /// The group is shown as checked when any CurrentData item with the header's Tag name is
        /// selected. This is worked out again each time the header loads.
        /// </summary>
        private void Header_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
            bool IsParentChecked = false;
            if (CurrentData.Where(a => a.Name.Equals(cb.Tag.ToString()) && a.IsSelected).Any())
            {
                IsParentChecked = true;
            }
            cb.IsChecked = IsParentChecked;
        }

        /// <summary>
        /// The checkbox's DataContext is the feature string and its Tag is the owning LicenseData.
        /// </summary>
        private void Features_Click(object sender, RoutedEventArgs e)
        {
            var ecv = lvLicense.Items;
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;

            string feature = (string)cb.DataContext;
            LicenseData data = cb.Tag as LicenseData;
            ViewUpdateBegin(data, ecv);
            {
                if (cb.IsChecked.HasValue && cb.IsChecked.Value)
                {
                    data.SelectedFeatures.Add(feature);
                }
                else
                {
                    data.SelectedFeatures.Remove(feature);
                }
                // IsSelected follows whether any features remain, so unchecking A from [A] leaves
                // [] and IsSelected false.
                data.IsSelected = data.SelectedFeatures.Count > 0;
            }
            ViewUpdateCommit(data, ecv);
        }

        private void Expander_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Expander ex = sender as Expander;
            // Reopens a regenerated expander that the user had opened before.
            if (Expand.Where(a => a.Equals(ex.Tag.ToString())).Any())
            {
                ex.IsExpanded = true;
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Expander ex = sender as Expander;
            // A recorded tag on an expander that is not expanded is removed; in every other case
            // the tag is added, and Distinct then drops repeats.
            if (Expand.Where(a => a.Equals(ex.Tag.ToString())).Any() && !ex.IsExpanded)
            {
                Expand.Remove(ex.Tag.ToString());
            }
            else
            {
                Expand.Add(ex.Tag.ToString());
            }
            Expand = Expand.Distinct().ToList();
        }

        private void Features_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
            string feature = (string)cb.DataContext;

            LicenseData data = (LicenseData)(cb.Tag);
            // The starting value from IsSelected is always overwritten: the box is checked only
            // when this feature is in SelectedFeatures.
            bool IsComponentChecked = data.IsSelected;
            if (data.SelectedFeatures != null && data.SelectedFeatures.Where(a => a.Equals(feature)).Any())
            {
                IsComponentChecked = true;
            }
            else
            {
                IsComponentChecked = false;
            }
            cb.IsChecked = IsComponentChecked;
        }

        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Update runs inside a modal Loader, and ListUpdate then binds the new CurrentData.
            var loader = new Loader(() => { this.Update(); });
            loader.ShowDialog();
            ListUpdate();
        }

        /// <summary>
        /// Replaces the header text with the friendly license name looked up from its Tag.
        /// </summary>
        private void lbHeader_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as TextBlock).Text = GingerEx.GExManager.Utility.ResourceDetails.GetFriendlyOffice365LicenseName((sender as TextBlock).Tag.ToString());
        }

        /// <summary>
        /// Replaces the label content with the friendly feature name looked up from its Tag.
        /// </summary>
        private void lbFeatures_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Label).Content = GingerEx.GExManager.Utility.ResourceDetails.GetFriendlyOffice365LicenseFeature((sender as Label).Tag.ToString());
        }

    }
}
