/*
 * Shows an action's result table in a grid through a DataView owned by this window. The search box
 * turns its text into a LIKE row filter across every column of that view. The export button opens
 * a four-item menu; each item asks for a file path and passes it to Export. Export hands
 * ExportReport the rows the filter currently lets through, minus collapsed columns. Resizing the
 * window splits the grid width equally among its columns.
 */
using ElreVan.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Text;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for ActionResultUI.xaml
    /// </summary>
    public partial class ActionResultUI : MetroWindow
    {
        private DataView dgvReportData= null;
        private ActionData actionData = null;
        public ActionResultUI(ActionData _actionData)
        {
            InitializeComponent();

            actionData = _actionData;
            // Each window uses its own view of the table, so a search filter set here is not
            // applied the next time the same result is opened.
            dgvReportData = new DataView(_actionData.ResultData);
            dgvReports.DataContext = dgvReportData;
            Title =  "Results  -  " + _actionData.ActionName;
            // The count is read once here, so it does not follow later search filtering.
            lbActionResults.Text = "Results (" + dgvReports.Items.Count;
        }

        #region Operations

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();

            // The window closes only when the button's label reads something other than Cancel;
            // while it reads Cancel, the click only logs.
            if (!tbCancelText.Text.Equals("Cancel"))
                Close();

            Tracer.LogExit();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // A new menu is built and opened on every click, and the handlers are wired to these
            // new items.
            MenuItem miCSV = new MenuItem();
            miCSV.Header = "CSV File";
            miCSV.Tag = "CSV File";
            miCSV.Click += new RoutedEventHandler(this.MiCSV_Click);

            MenuItem miPDF = new MenuItem();
            miPDF.Header = "PDE File";
            miPDF.Tag = "PDE File";
            miPDF.Click += new RoutedEventHandler(this.MiPDF_Click);


            MenuItem miHtml = new MenuItem();
            miHtml.Header = "HTML File";
            miHtml.Tag = "HTML File";
            miHtml.Click += new RoutedEventHandler(this.MiHTML_Click);

            MenuItem miXML = new MenuItem();
            miXML.Header = "EXCEL File";
            miXML.Tag = "EXCEL File";
            miXML.Click += new RoutedEventHandler(this.MiEXCEL_Click);

            btnExport.ContextMenu = new ContextMenu();
            btnExport.ContextMenu.Items.Add(miCSV);
            btnExport.ContextMenu.Items.Add(miPDF);
            btnExport.ContextMenu.Items.Add(miHtml);
            btnExport.ContextMenu.Items.Add(miXML);
            btnExport.ContextMenu.IsOpen = true;
        }

        private void MiEXCEL_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();

            // Errors from the dialog or the export are only logged, not shown to the user. The
            // other three export handlers follow the same pattern with a different file filter.
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Excel Files (.xlsx)|*.xlsx";
                saveFileDialog.DefaultExt = "xlsx";
                bool? fileSelected = saveFileDialog.ShowDialog();

                if (fileSelected == true)
                {
                    // Only the chosen path goes to Export; this handler passes no format of its
                    // own.
                    Export(saveFileDialog.FileName );
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void MiHTML_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Html Files (.html)|*.html";
                bool? fileSelected = saveFileDialog.ShowDialog();

                if (fileSelected == true)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void MiPDF_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Files (.PDF)|*.pdf";
                bool? fileSelected = saveFileDialog.ShowDialog();

                if (fileSelected == true)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void MiCSV_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "CSV Files (.csv)|*.csv";
                bool? fileSelected = saveFileDialog.ShowDialog();

                if (fileSelected == true)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
            }
            Tracer.LogExit();
        }

        private void Export(string filePath)
        {
            // The report title comes from actionData.Action.ActionName, while the window title
            // uses actionData.ActionName.
            ExportReport exportReport = new ExportReport(GetReportData(), filePath, actionData.Action.ActionName, new List<string>());
            exportReport.Show();
        }

        public DataTable GetReportData()
        {
            // ToTable copies only the rows the current search filter lets through, in view order.
            DataTable dt = ((DataView)dgvReports.ItemsSource).ToTable();

            foreach (DataGridColumn GC in dgvReports.Columns)
            {
                if (GC.Visibility == Visibility.Collapsed)
                {
                    // Grid columns are matched to table columns by header text. For example, with
                    // grid columns Name, Owner and Due and Owner collapsed, the exported table
                    // keeps only Name and Due.
                    dt.Columns.Remove(GC.Header.ToString());
                }
            }
            return dt;
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchvalue = (sender as TextBox).Text;

            if (dgvReportData != null)
            {
                DataView dv = dgvReportData;
                StringBuilder stringBuilder = new StringBuilder();
                string escapedValue = EscapeLikeValue(searchvalue);

                foreach (DataColumn dc in dv.Table.Columns)
                {
                    // A ']' in a column name is escaped as "\]" so it cannot close the bracketed
                    // name early.
                    stringBuilder.AppendFormat("[{0}] Like '%{1}%' OR ", dc.ColumnName.Replace("]", @"\]"), escapedValue);
                }

                // This assumes at least one column. It cuts the last "OR " and leaves a trailing
                // space, so the columns Name and Owner with search "ab" give "[Name] Like '%ab%'
                // OR [Owner] Like '%ab%' ".
                stringBuilder.Remove(stringBuilder.Length - 3, 3);
                dv.RowFilter = stringBuilder.ToString();

                // dv is the same view the window owns, so the filter stays on it.
                dgvReports.ItemsSource = dv;
            }
        }

        /// <summary>
        /// Makes user text literal inside a DataColumn LIKE pattern. Wildcards and brackets are
        /// wrapped in brackets and a single quote is doubled, so "50%" becomes "50[%]" and "O'Neil"
        /// becomes "O''Neil"; null becomes empty.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                    escaped.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    escaped.Append("''");
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }
        #endregion

        #region Grid Handling

        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The 10-unit margin keeps the grid inside the window's frame.
            dgvReports.Width = this.ActualWidth-10;
            SetColumnWidth();
        }

        private void SetColumnWidth()
        {
            double w = dgvReports.Width - 20;
            foreach (DataGridColumn dc in dgvReports.Columns)
            {
                // Collapsed columns are counted too. For example, a 1030-wide window gives a 1020
                // grid, and 1000 split over 4 columns makes each 250 wide.
                dc.Width = w / dgvReports.Columns.Count;
            }
        }
        #endregion
    }
}
