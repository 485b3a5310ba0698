using MahApps.Metro.Controls;
using GingerEx.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static GingerEx.UtilityUI.ActionUI.LicenseDetails;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for MultiLicenceWin.xaml
    /// </summary>
    public partial class MultiLicenceWin : MetroWindow
    {
        /// <summary>
        /// Constructor For MultiLicenceWin
        /// </summary>
        /// <param name="config">Scope configuration</param>
        /// <param name="selectedObject">Selected objects to edit</param>
        public MultiLicenceWin(ScopeConfig config, List<Dictionary<string, string>> selectedObject)
        {
            InitializeComponent();
            licenseDetails.InitializeData(config, selectedObject);
        }
        /// <summary>
        /// Get list of Details 
        /// </summary>
        public List<object> Settings
        {
            get
            {
                // Callers read these by position: 0 available details, 1 current data, 2 isAdd, 3
                // Country, 4 IsRemovePlan. Reordering or inserting entries shifts every index.
                return new List<object> {
                        licenseDetails.AvailableDetail,
                        licenseDetails.CurrentData,
                        licenseDetails.isAdd,
                        licenseDetails.Country,
                        licenseDetails.IsRemovePlan};
            }
        }
        /// <summary>
        ///eventHandler for the update button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window; on failure it stays open with the
            // message.
            if (ValidateData())
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please change at least one licence setting before updating.", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        ///eventHandler for the cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// to verify that values is been changed 
        /// </summary>
        /// <returns></returns>
        private bool ValidateData()
        {
            // Any licence that is selected or has at least one selected feature counts as a
            // change, so an empty CurrentData falls through to the later checks.
            if (licenseDetails.CurrentData.Where(a => a.IsSelected || a.SelectedFeatures.Count > 0).Any())
            {
                return true;
            }
            // isAdd being false is treated as a change on its own, even with no licence touched.
            if (!licenseDetails.isAdd)
            {
                return true;
            }
            // "India" is the location that counts as unchanged; any other value, null included,
            // lets the update go ahead.
            if (licenseDetails.Country != "India")
            {
                return true;
            }
            return false;
        }
    }
}
