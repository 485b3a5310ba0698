/*
 * Shows the locally stored licenses in a WPF data grid and lets the user import, delete and
 * re-scope them. The constructor builds the grid's columns in code, and each column is bound to a
 * property of the LicenseDetailMV rows. PopulateGridview is the single refresh path: it reads
 * every license from LicenseUtil, turns each one into a display row in the shared allLicenses
 * list, and rebinds the grid. Load, delete, edit and file import each change or read the store and
 * then call it. LoadXml reads one license XML file into a LicenseDetail, which the import handler
 * passes on to LicenseUtil.SaveLicense.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaDex.UtilityUI.ActionUI;

namespace ValtaDex
{ 
    
    using GingerEx.Settings;

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Globalization;
    using GingerEx.UtilityUI;
    using GingerEx.Utilities;
    using ElreVan.Utilities;

    public partial class LicenseRegister : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Backing list for the grid's ItemsSource. The same instance is cleared and refilled on
        /// every refresh, so it only ever holds the rows from the latest PopulateGridview call.
        /// </summary>
        List<LicenseDetailMV> allLicenses = new List<LicenseDetailMV>();

        public LicenseRegister()
        {
            // Must run first, because InitializeGridView uses dataGridLicense and this.Resources,
            // which only exist after the XAML is loaded.
            InitializeComponent();
            InitializeGridView();
        }

        private void InitializeGridView()
        {
            Tracer.LogEntrace();
            
            //Add icon column
            DataGridTemplateColumn dataGridColumnIcon = new DataGridTemplateColumn();
            // Gets the cell template from the window's own resources by key; if the key is absent
            // the cast yields null and the column has no template.
            dataGridColumnIcon.CellTemplate = (DataTemplate)this.Resources["ValidTypeImage"];
            dataGridColumnIcon.Header = "";
            dataGridColumnIcon.Width = 30;
            // Columns are inserted at explicit positions 0 to 10 in sequence, so they appear
            // before any columns already declared in XAML. Changing one index shifts every column
            // after it.
            dataGridLicense.Columns.Insert(0, dataGridColumnIcon);

            //Add status column
            DataGridTemplateColumn dataGridColumnStatus1 = new DataGridTemplateColumn();
            // Uses the same image template as the icon column. It is built here but only inserted
            // at position 6, after Applied Scope.
            dataGridColumnStatus1.CellTemplate = (DataTemplate)this.Resources["ValidTypeImage"];
            dataGridColumnStatus1.Header = "";
            dataGridColumnStatus1.Width = 30;

            DataGridTextColumn dataGridIsActiveTextColumn = new DataGridTextColumn();
            dataGridIsActiveTextColumn.Header = "Is Active";
            // Has no binding and stays hidden, but still takes position 1, so the later indices
            // count it.
            dataGridIsActiveTextColumn.Visibility = Visibility.Hidden;
            dataGridLicense.Columns.Insert(1, dataGridIsActiveTextColumn);


            DataGridTextColumn dataGridPathName = new DataGridTextColumn();
            dataGridPathName.Header = new TextBlock() { Text = "License Name", Height = 30, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            // Binding paths must match LicenseDetailMV property names exactly; a mismatched path
            // gives an empty cell rather than an error.
            dataGridPathName.Binding = new Binding("LicenseName");
            dataGridPathName.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;

            dataGridLicense.Columns.Insert(2, dataGridPathName);

            DataGridTextColumn dataGridRunsetName = new DataGridTextColumn();
            dataGridRunsetName.Header = new TextBlock() { Text = "Product Type", Height = 30, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            dataGridRunsetName.Binding = new Binding("LicenseType");
            dataGridRunsetName.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;

            dataGridLicense.Columns.Insert(3, dataGridRunsetName);

            DataGridTextColumn dataGridPathFile = new DataGridTextColumn();
            dataGridPathFile.Header = new TextBlock() { Text = "License Terms", Height = 30, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            dataGridPathFile.Binding = new Binding("LicenseTerms");
            dataGridPathFile.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;

            dataGridLicense.Columns.Insert(4, dataGridPathFile);

            DataGridTextColumn dataAppliedScopes = new DataGridTextColumn();
            dataAppliedScopes.Header = new TextBlock() { Text = "Applied Scope", Height = 30, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            dataAppliedScopes.Binding = new Binding("AppliedScopes");
            dataAppliedScopes.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;

            dataGridLicense.Columns.Insert(5, dataAppliedScopes);

            // Places the second image column between Applied Scope and Valid From.
            dataGridLicense.Columns.Insert(6, dataGridColumnStatus1);

            DataGridTextColumn dataGridValidFromTextColumn = new DataGridTextColumn();
            dataGridValidFromTextColumn.Header = new TextBlock() { Text = "Valid From", Height = 30, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            dataGridValidFromTextColumn.Binding = new Binding("ValidFrom");
            dataGridValidFromTextColumn.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;
            dataGridLicense.Columns.Insert(7, dataGridValidFromTextColumn);

            DataGridTextColumn dataGridValidToTextColumn = new DataGridTextColumn();
            dataGridValidToTextColumn.Header = new TextBlock() { Text = "Valid To", Height = 30, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            dataGridValidToTextColumn.Binding = new Binding("ValidTo");
            dataGridValidToTextColumn.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;
            dataGridLicense.Columns.Insert(8, dataGridValidToTextColumn);

            DataGridTextColumn dataGridSuppoertValid = new DataGridTextColumn();
            dataGridSuppoertValid.Header = new TextBlock() { Text = "Support Validity", Height = 30, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            dataGridSuppoertValid.Binding = new Binding("Support");
            dataGridSuppoertValid.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;
            dataGridLicense.Columns.Insert(9, dataGridSuppoertValid);

            DataGridTextColumn dataGridLicenseStatus = new DataGridTextColumn();
            // Unlike the other headers, this one is a plain TextBlock without the fixed height,
            // centring or wrapping.
            dataGridLicenseStatus.Header = new TextBlock() { Text = "License Status" };
            dataGridLicenseStatus.Binding = new Binding("LicenseStatus");
            dataGridLicenseStatus.ElementStyle = Application.Current.Resources["$TableColumnDataCellStyle"] as Style;
            dataGridLicense.Columns.Insert(10, dataGridLicenseStatus);

            Tracer.LogExit();
        }

        private void LicenceRegister_Load(object sender, RoutedEventArgs e)
        {
            // When the store is empty, the grid is never filled and the machine details dialog
            // opens modally instead. The grid stays empty after that dialog closes.
            if (LicenseUtil.GetAllLicenseDetails().Count > 0)
                PopulateGridview();
            else
            {
                MachineDetailsDialog machineDetailsDialog = new MachineDetailsDialog();
                machineDetailsDialog.ShowDialog();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the license identifier for its row; for the edit button it
            // is matched against LicenseName.
            string licenseID = (sender as Button).Tag.ToString();
            MessageBoxResult isConfirm = MessageBox.Show("Do you want to remove the selected license?", "Remove License", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (isConfirm == MessageBoxResult.Yes)
            {
                // Removes only after a Yes answer, then rebuilds the grid from the store so the
                // deleted row disappears.
                LicenseDetail.RemoveLicense(licenseID);
                PopulateGridview();
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            string licenseID = (sender as Button).Tag.ToString();
            // Looks up the license by name without regard to case; FirstOrDefault yields null when
            // no name matches.
            LicenseDetail license = LicenseDetail.Load().Where(a => a.LicenseName.Equals(licenseID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (license.LicenseType == "Project")
            {
                var projectConfig = ScopeConfig.Load();
                // Offers every organization name from the scope configuration as a choice in a
                // multi-select modal.
                var modal = new MessageListModal(projectConfig.Select(a => a.OrganizationName).ToList(), "Select Domains", "Select the domains to be applied with license");
                if (modal.ShowDialog().Value)
                {
                    List<string> updatedScopes = modal.GetUpdatedItems();
                    // An empty selection changes nothing and shows no message.
                    if (license != null && updatedScopes.Count > 0)
                    {
                        // The selection size is capped by the license's domain count. For example,
                        // three domains picked on a license with NumberOfDomains 2 are rejected,
                        // and the stored scopes stay as they were.
                        if (updatedScopes.Count <= license.NumberOfDomains)
                        {
                            license.AppliedScopes = updatedScopes;
                            // Saves the whole LicenseDetail with its new scopes, then refreshes so
                            // the Applied Scope column shows them.
                            LicenseDetail.Save(license);
                            PopulateGridview();
                            MessageBox.Show("Selected domains added successfully", "License Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                            MessageBox.Show("Selected domains are more than license count.", "License Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
            }
            else
                MessageBox.Show("Only Project license can be applied to domains.", "License Status", MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }

        private void btBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Restricts the picker to .xml files, which is the format LoadXml parses.
            dlg.Filter = "XML Format (.xml)|*.xml";
            if (dlg.ShowDialog().Value)
            {
                if (!string.IsNullOrEmpty(dlg.FileName))
                {
                    tbFilePath.Text = dlg.FileName;
                    try
                    {
                        string message = string.Empty;
                        List<LicenseDetail> licenseList = LicenseUtil.GetAllLicenseDetails();
                        // Parse failures, including a missing element, throw inside this try and
                        // are reported through the catch below.
                        LicenseDetail licenseDetail = LoadXml(dlg.FileName);
                        // SaveLicense reports its outcome through the ref message, and that text
                        // is shown to the user whether the save succeeded or not.
                        if (LicenseUtil.SaveLicense(licenseDetail, ref message))
                        {
                            licenseList = LicenseUtil.GetAllLicenseDetails();
                        }
                        else
                        {
                            licenseList.Add(licenseDetail);
                        }

                        dataGridLicense.ItemsSource = null;
                        // The grid is always rebuilt from the store, so a license that failed to
                        // save does not appear in it.
                        PopulateGridview();

                        MessageBox.Show(message, "License Register", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    catch (Exception ex)
                    {
                        Tracer.LogException(ex);
                        MessageBox.Show("Error on Uploading File:" + ex.Message, "File Upload Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
        void PopulateGridview()
        {
            // Clearing the list and nulling ItemsSource first is needed because List<T> sends no
            // change notifications. Setting ItemsSource back to the same instance would otherwise
            // not make the grid redraw.
            allLicenses.Clear();
            dataGridLicense.ItemsSource = null;

            List<LicenseDetail> licenseList = LicenseUtil.GetAllLicenseDetails();
            foreach (LicenseDetail license in licenseList)
            {
                string fromDate = string.Empty;
                string toDate = string.Empty;
                // The product dates are filled only for product licenses; for any other license
                // the Valid From and Valid To cells are empty strings.
                if (license.IsProductLicense)
                {
                    // The stored dates must match "d-MMM,yyyy" with invariant month names, or
                    // ParseExact throws FormatException. Nothing here catches that exception, so
                    // one malformed license stops the refresh. Output is re-formatted as two-digit
                    // day, two-digit month and four-digit year, separated by slashes.
                    fromDate = DateTime.ParseExact(license.ValidFrom, "d-MMM,yyyy", CultureInfo.InvariantCulture).Date.ToString("dd/MM/yyyy");
                    toDate = DateTime.ParseExact(license.ValidTo, "d-MMM,yyyy", CultureInfo.InvariantCulture).Date.ToString("dd/MM/yyyy");
                }

                string supportTerm = string.Empty;
                if (license.IsSupportLicense)
                {
                    string formDate = DateTime.ParseExact(license.SupportValidFrom, "d-MMM,yyyy", CultureInfo.InvariantCulture).Date.ToString("dd/MM/yyyy");
                    string toSuppDate = DateTime.ParseExact(license.SupportValidTo, "d-MMM,yyyy", CultureInfo.InvariantCulture).Date.ToString("dd/MM/yyyy");
                    // Joins the two support dates into one cell as "start to end"; it stays empty
                    // when IsSupportLicense is false.
                    supportTerm = formDate + " to " + toSuppDate;
                }

                allLicenses.Add(new LicenseDetailMV
                {
                    LicenseName = license.LicenseName,
                    LicenseType = license.LicenseType,
                    LicenseTerms = license.Terms.Replace("D", "Days").Replace("M", "Months"),
                    AppliedScopes = license.AppliedScopesStr,
                    ValidFrom = fromDate,
                    ValidTo = toDate,
                    Support = supportTerm,
                    LicenseStatus = license.LicenseStatus,
                });
            }
            // Rebinding to the refilled list makes the grid read every row again.
            dataGridLicense.ItemsSource = allLicenses;
        }

        public static LicenseDetail LoadXml(string filePath)
        {
            Tracer.LogEntrace(filePath);
            // Static and stateless, so it can parse a file without a window instance.
            // XElement.Load throws on a missing file or malformed XML.
            System.Xml.Linq.XElement oRoot = System.Xml.Linq.XElement.Load(filePath);
            // Each named child element is required. If one is absent, Element returns null and
            // reading .Value throws. Every value is trimmed of surrounding whitespace.
            string _licenseName = oRoot.Element("LicenseName").Value.Trim();
            string _machineName = oRoot.Element("MachineName").Value.Trim();
            string _licenseType = oRoot.Element("LicenseType").Value.Trim();
            string _terms = oRoot.Element("Terms").Value.Trim();
            string _validFrom = oRoot.Element("ValidFrom").Value.Trim();
            string _validTo = oRoot.Element("ValidTo").Value.Trim();
            string _SupportValidFrom = oRoot.Element("SupportValidFrom").Value.Trim();
            string _SupportValidTo = oRoot.Element("SupportValidTo").Value.Trim();
            string _licenseKey = oRoot.Element("LicenseKey").Value.Trim();

            // Only these nine fields are filled from the file; AppliedScopes is left at whatever
            // LicenseDetail's constructor gives it, and scopes are set later through the edit
            // button.
            LicenseDetail licensedetail = new LicenseDetail();
            licensedetail.LicenseName = _licenseName;
            licensedetail.MachineName = _machineName;
            licensedetail.LicenseType = _licenseType;
            licensedetail.Terms = _terms;
            licensedetail.ValidFrom = _validFrom;
            licensedetail.ValidTo = _validTo;
            licensedetail.SupportValidFrom = _SupportValidFrom;
            licensedetail.SupportValidTo = _SupportValidTo;
            licensedetail.LicenseKey = _licenseKey;

            Tracer.LogExit();
            return licensedetail;
        }
    }
}
