using MahApps.Metro.Controls;
using GingerEx.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static GingerEx.UtilityUI.ActionUI.LicenseDetails;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for SingleLicenceWin.xaml
    /// </summary>
    public partial class SingleLicenceWin : MetroWindow
    {
        /// <summary>
        /// get list pf all setting details
        /// </summary>
        public List<object> Settings
        {
            get
            {
                // Callers read these by position: 0 available details, 1 current data, 2 user
                // location.
                return new List<object> {
                        licenseDetails.AvailableDetail,
                        licenseDetails.CurrentData,
                        licenseDetails.UserLocation
                    };
            }
        }
        /// <summary>
        /// constructor to initialize details
        /// </summary>
        /// <param name="config">Scope configuration</param>
        /// <param name="selectedObject">Selected object to edit</param>
        public SingleLicenceWin(ScopeConfig config, Dictionary<string, string> selectedObject)
        {
            InitializeComponent();
            // Parents is set before InitializeData so the control already has the window when
            // loading data.
            licenseDetails.Parents = this;
            licenseDetails.InitializeData(config, selectedObject);
        }

        /// <summary>
        /// to change the status of button based on the proceed result
        /// </summary>
        /// <param name="isEnable"></param>
        public void buttonEnable(Boolean isEnable)
        {
            btnUpdate.IsEnabled = isEnable;
        }
        
        /// <summary>
        /// to perform action when click update button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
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
        /// call to cancel the current window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// to validate if the current values has been change 
        /// </summary>
        /// <returns></returns>
        private bool ValidateData()
        {
            bool featurechanges = false;
            foreach (LicenseData item in licenseDetails.CurrentData)
            {
                // Entries are matched by Name. If no available entry has that name, availableItem
                // is null and the IsSelected checks below throw.
                LicenseData availableItem = licenseDetails.AvailableDetail.Where(a => a.Name.Equals(item.Name)).FirstOrDefault();
                
                // Selecting or clearing a licence compared with its available state is a change by
                // itself.
                if (item.IsSelected && !availableItem.IsSelected)
                {
                    return true;
                }
                if (!item.IsSelected && availableItem.IsSelected)
                {
                    return true;
                }
                if (item.IsSelected)
                {
                    List<string> unselectedFeatures = new List<string>();
                    if (availableItem.IsSelected)
                    {
                        // Differences in either direction count, so a feature added or removed is
                        // a change; order does not matter.
                        if (item.SelectedFeatures.Except(availableItem.SelectedFeatures).ToList().Count > 0
                            || availableItem.SelectedFeatures.Except(item.SelectedFeatures).ToList().Count > 0)
                            return true;
                    }
                    else
                    {
                        // A newly selected licence counts as changed only when some of its
                        // features are left unselected; with every feature selected it does not.
                        unselectedFeatures = item.Features.Except(item.SelectedFeatures).ToList();
                        if (unselectedFeatures.Count > 0)
                            return true;
                    }
                }
            }
            // Reached only when no licence differs. UserLocation must not be null here, or Equals
            // throws.
            if (!licenseDetails.UserLocation.Equals("India"))
            {
                return true;
            }
            // featurechanges is never set to true, so reaching this line always returns false.
            return featurechanges;
        }
    }
}
