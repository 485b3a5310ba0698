/*
 * Shows search results from a DataTable in a modal grid dialog, with a caption that names the
 * searched text. The caller reads the rows the user picked through GetSelectedRows once the dialog
 * returns true.
 */
using System.Windows;
using System.Collections.Generic;
using System.Data;
using MahApps.Metro.Controls;

namespace ValtaDex.UtilityUI
{
    public partial class ResultGridWin : MetroWindow
    {
        public ResultGridWin(DataTable result, string descriptionKeyWord, List<string> SearchColumn)
        {
            InitializeComponent();
            ucReportDisplay1.Initialize(SearchColumn, false);
            ucReportDisplay1.Setdata(result, true);
            lblDescription.Text = string.Format("Click 'OK' to use the following configurations constants as test variable values " + "found by searching text box  value: {0}", descriptionKeyWord);            
        }


        public DataTable GetSelectedRows()
        {
            return ucReportDisplay1.GetSelectedRows();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns this value.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
