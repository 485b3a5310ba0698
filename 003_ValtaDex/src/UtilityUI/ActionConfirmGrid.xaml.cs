/*
 * Shows a list of rows in a data grid under a message, with OK and Cancel buttons, and reports the
 * user's choice through DialogResult. Each constructor turns the dictionary rows into a DataTable
 * with a shared helper and binds its DefaultView; the string variant can drop named columns first.
 * As columns are generated, text columns get the "clsText" style and every column gets an equal
 * share of the window width.
 */
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for ActionConfirmGrid.xaml
    /// </summary>
    public partial class ActionConfirmGrid : MetroWindow
    {
        public ActionConfirmGrid(List<Dictionary<string, object>> data, string message)
        {
            InitializeComponent();

            // With no rows, ItemsSource is left unset and the grid stays empty.
            if (data.Count > 0)
            {
                dgvReports.ItemsSource = GingerEx.Utilities.DataUtil.GetDataAsDataTable(data).DefaultView;
            }

            // A null or empty message keeps the label's default text.
            lbMessage.Text = !string.IsNullOrEmpty(message) ? message : lbMessage.Text;
        }

        public ActionConfirmGrid(List<Dictionary<string, string>> data, string message, List<string> hideColumns = null)
        {
            InitializeComponent();

            if (data.Count > 0)
            {
                DataTable dt = GingerEx.Utilities.DataUtil.GetDataAsDataTable(data);
                // Names not found among the columns are skipped, so a missing name is not an
                // error.
                if (hideColumns != null && hideColumns.Count > 0)
                {
                    foreach (var column in hideColumns)
                    {
                        if (dt.Columns.Contains(column))
                        {
                            dt.Columns.Remove(column);
                        }
                    }
                }

                dgvReports.ItemsSource = dt.DefaultView;
            }
            lbMessage.Text = !string.IsNullOrEmpty(message) ? message : lbMessage.Text;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void dgvReports_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // This restyles the columns already in the grid each time the event fires.
            foreach (DataGridColumn col in dgvReports.Columns)
            {
                if (col is DataGridTextColumn textColumn)
                {
                    textColumn.ElementStyle = FindResource("clsText") as Style;
                }
            }
            SetColumnWidth();
        }

        private void SetColumnWidth()
        {
            double gridWidth = Width - 20;
            // For example, a window 820 wide with 4 columns gives (820 - 20) / 4 = 200 per column.
            double width = gridWidth / dgvReports.Columns.Count;

            foreach (DataGridColumn col in dgvReports.Columns)
            {
                col.Width = width;
            }
        }
    }
}
