/*
 * A WPF dialog for choosing which Planner plans are selected for the signed-in organization, by
 * moving them between an available list and a selected list. On first render it fetches all plans
 * through the Graph API on a background task, shows progress messages through a status callback,
 * and rebuilds both lists. Add and Remove change selectedPlans in place and then call
 * UpdateSource. That method treats as available every fetched plan whose name is not already
 * selected. Each list has a search box that filters its default collection view by name, ignoring
 * case, and Save writes selectedPlans back to settings.
 */
using MahApps.Metro.Controls;
using PlannerAddIn;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib;
using static PlannerLib.Consent.GraphApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PlannerAddIn.UI
{
    /// <summary>
    /// Interaction logic for ManagePlans.xaml
    /// </summary>
    public partial class ManagePlans : MetroWindow
    {
        /// <summary>
        /// Every plan fetched on the last load, mapped to PlanInfo and tagged with the current
        /// organization name.
        /// </summary>
        public List<PlanInfo> allPlans = new List<PlanInfo>();
        /// <summary>
        /// The working selection that Add, Remove and Save act on; the selected list box always
        /// shows a copy of it.
        /// </summary>
        public List<PlanInfo> selectedPlans = new List<PlanInfo>();

        public ManagePlans()
        {
            InitializeComponent();
            // The saved selection is shown at once, before the plan fetch in OnContentRendered
            // completes.
            selectedPlans = PM_Settings.GetSelectedPlans(LoginInfo.OrganizationName);
            lbxSelectedCol.ItemsSource = new List<PlanInfo>(selectedPlans);
        }

        /// <summary>
        /// OnContentRendered can run more than once, so this flag makes the initial load happen
        /// only the first time.
        /// </summary>
        bool _shown;
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
                return;
            _shown = true;

            try
            {
                // InitializePlans is async void, so faults after its first await never reach this
                // catch; it catches and reports them itself.
                InitializePlans(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Common.GetDetailedMsg(ex), ResourceString.AddInMsgTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void InitializePlans(bool refresh = false)
        {
            try
            {
                ShowProgressBar(true);
                // The callback lets the background fetch push status text to UpdateProgressStatus.
                StatusCallBackInfo sts_cb_info = new StatusCallBackInfo() { ReportControl = this, StatusUpdateDelegate = new StatusUpdateDelegate(UpdateProgressStatus) };
                // Running the fetch on a worker thread keeps the window responsive; refresh is
                // true only from the Refresh button.
                var plans = await System.Threading.Tasks.Task.Run(() => PlannerLib.Consent.GraphApi.GetAllPlans(refresh, sts_cb_info));
                PM_Settings.UpdatePlanChangesInManagePlans(plans);
                allPlans = plans.Select(a => new PlanInfo()
                {
                    PlanName = a.DisplayName,
                    PlanId = a.PlanId,
                    GroupId = a.GroupId,
                    OrganizationName = PlannerLib.Consent.GraphApi.LoginInfo.OrganizationName
                }).ToList();
                // The selection is read again after the settings are updated from the fetched
                // plans, so the lists reflect that update.
                selectedPlans = PM_Settings.GetSelectedPlans(LoginInfo.OrganizationName);
                UpdateSource();
                ShowProgressBar(false);
            }
            catch (Exception ex)
            {
                ShowProgressBar(false);
                MessageBox.Show(Common.GetDetailedMsg(ex), ResourceString.AddInMsgTitle, MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        private void btnRefreshPlans_Click(object sender, RoutedEventArgs e)
        {
            InitializePlans(true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            PM_Settings.UpdateSelectedPlans(LoginInfo.OrganizationName, selectedPlans);
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void UpdateSource()
        {
            List<PlanInfo> availablePlans = new List<PlanInfo>();

            foreach (var plan in allPlans)
            {
                // Plans are matched by name, not id: if two plans are both named "Sales",
                // selecting one hides both from the available list.
                if (!selectedPlans.Any(a => a.PlanName.Equals(plan.PlanName)))
                {
                    availablePlans.Add(plan);
                }
            }

            // Each call sets new lists, and each new list gets its own default view, so both
            // filters must be assigned again below.
            lbxSelectedCol.ItemsSource = new List<PlanInfo>(selectedPlans);
            lbxAvailCol.ItemsSource = availablePlans;

            CollectionViewSource.GetDefaultView(lbxAvailCol.ItemsSource).Filter = AvailablePlanFilter;
            CollectionViewSource.GetDefaultView(lbxSelectedCol.ItemsSource).Filter = SelectedPlanFilter;
        }

        private List<PlanInfo> GetListBoxValue(ListBox listBox)
        {
            List<PlanInfo> array = new List<PlanInfo>();

            foreach (var item in listBox.Items)
            {
                array.Add(item as PlanInfo);
            }

            return array;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in lbxAvailCol.SelectedItems)
            {
                // The selected items are the PlanInfo objects from allPlans, so the same instances
                // go into selectedPlans.
                selectedPlans.Add(item as PlanInfo);
            }
            UpdateSource();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in lbxSelectedCol.SelectedItems)
            {
                // The selected list holds the same instances as selectedPlans, so Remove finds
                // each one by reference.
                selectedPlans.Remove(item as PlanInfo);
            }
            UpdateSource();
        }

        private void tbSearchAP_TextChanged(object sender, TextChangedEventArgs e)
        {
            var view1 = CollectionViewSource.GetDefaultView(lbxAvailCol.ItemsSource);
            // Refresh runs the filter again, so the list follows the new search text.
            view1?.Refresh();
            if (lbxAvailCol.ItemsSource != null)
            {
                var view2 = CollectionViewSource.GetDefaultView(lbxAvailCol.ItemsSource);
                view2.Refresh();
            }
        }

        private void tbSearchSP_TextChanged(object sender, TextChangedEventArgs e)
        {
            var view1 = CollectionViewSource.GetDefaultView(lbxSelectedCol.ItemsSource);
            view1.Refresh();
            if (lbxSelectedCol.ItemsSource != null)
            {
                var view2 = CollectionViewSource.GetDefaultView(lbxSelectedCol.ItemsSource);
                view2.Refresh();
            }
        }

        private bool AvailablePlanFilter(object item)
        {
            PlanInfo plan = item as PlanInfo;
            return SearchFilter(plan, tbSearchAP.Text);
        }
        private bool SelectedPlanFilter(object item)
        {
            PlanInfo plan = item as PlanInfo;
            return SearchFilter(plan, tbSearchSP.Text);
        }
        private bool SearchFilter(PlanInfo plan, string searchKey)
        {
            // An empty search box shows every plan.
            if (string.IsNullOrEmpty(searchKey))
            {
                return true;
            }

            // This is a substring match that ignores case, so "dev" matches "Dev Team" and "Web
            // DEV".
            return plan.PlanName.IndexOf(searchKey, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void ShowProgressBar(bool status)
        {
            // Visibility changes only when it differs from the requested state, and hiding also
            // hides the status text.
            if (status == true && this.progressBar.IsVisible != true)
            {
                this.progressBar.Visibility = Visibility.Visible;
            }
            else if (status == false && this.progressBar.IsVisible == true)
            {
                tb_Status.Visibility = Visibility.Hidden;
                this.progressBar.Visibility = Visibility.Hidden;
            }
        }

        public void UpdateProgressStatus(StatusInfo statusInfo)
        {
            try
            {
                // Messages that arrive while the progress bar is hidden are ignored, and any
                // exception here is swallowed so a status update cannot break the load.
                if (statusInfo != null && !string.IsNullOrEmpty(statusInfo.StatusMessage) && this.progressBar.Visibility == Visibility.Visible)
                {
                    this.tb_Status.Visibility = Visibility.Visible;
                    this.tb_Status.Text = statusInfo.StatusMessage;
                }
            }
            catch (Exception) { }
        }
    }
}
