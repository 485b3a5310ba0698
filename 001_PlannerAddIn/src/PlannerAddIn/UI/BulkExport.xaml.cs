/*
 * Builds a window that lists plans for a bulk export and lets the user pick a target .xlsx path.
 * It then hands the chosen plan, the path and the completed-tasks option to a new ExportForm,
 * which runs the export while this window closes. The plan list is filled once in the constructor
 * from the plans passed in.
 */
using PlannerLib.UI.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static PlannerLib.Utility;

namespace PlannerAddIn.UI
{
    /// <summary>
    /// Interaction logic for BulkExport.xaml
    /// </summary>
    public partial class BulkExport : MahApps.Metro.Controls.MetroWindow
    {
        List<PlannerAddIn.Consent.Plan> AllPlans;

        public BulkExport(List<PlannerAddIn.Consent.Plan> plans)
        {
            AllPlans = plans;
            InitializeComponent();

            // A placeholder entry with an empty Tag goes first and is selected at the end, so the
            // list always opens on it rather than on a real plan.
            cmbPlans.Items.Clear();
            ComboBoxItem myComboBoxItem = new ComboBoxItem();
            myComboBoxItem.Tag = "";
            myComboBoxItem.Content = "m_pleaseselect";
            cmbPlans.Items.Add(myComboBoxItem);

            // Plans whose DisplayName equals DisplayName_UserTasks are left out; each other plan
            // becomes an item carrying its PlanId in Tag and its name as text.
            foreach (var p in plans.Where(o => !o.DisplayName.Equals(DisplayName_UserTasks)))
            {
                ComboBoxItem myComboBoxItem2 = new ComboBoxItem();
                myComboBoxItem2.Tag = p.PlanId;
                myComboBoxItem2.Content = p.DisplayName;
                cmbPlans.Items.Add(myComboBoxItem2);
            }

            cmbPlans.SelectedIndex = 0;
        }

        private void btnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Excel Worksheets(*.xlsx)|*.xlsx";
            saveFileDialog.DefaultExt = ".xlsx";
            // ShowDialog returns a nullable bool, so only an explicit true (the user confirmed a
            // path) updates the text box; the caret is moved to the end so the file name stays
            // visible.
            if (saveFileDialog.ShowDialog() == true)
            {
                tbFilePath.Text = saveFileDialog.FileName;
                tbFilePath.Focus();
                tbFilePath.CaretIndex = tbFilePath.Text.Length;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty path is rejected; whatever entry is selected, including the
            // placeholder, goes to the plan-based ExportForm constructor, and this window closes
            // once that form is shown.
            if (!string.IsNullOrEmpty(tbFilePath.Text))
            {
                var eform = new PlannerAddIn.UI.ExportForm(this.tbFilePath.Text, cmbPlans.SelectedValue.ToString(), cbIsExportCompletedTasks.IsChecked.Value);
                eform.Show();

                this.Close();
            }
            else
            {
                System.Windows.MessageBox.Show("m_filelocation", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
