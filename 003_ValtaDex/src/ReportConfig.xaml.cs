/*
 * Lists the stored reports that have IsPowershellReport set in a grid, and lets the user add,
 * edit, delete, import and export them, or open the custom actions window. The constructor builds
 * the grid columns in code and then fills the rows. PopulateGridView is called again after every
 * change to reload rows from GingerExReport.Load into fresh DataGridItems objects. The per-row
 * buttons read their row from the button's Tag. The public IsReportsUpdated flag starts false and
 * is raised by any handler that changes reports or actions.
 */
using ValtaDex.UtilityUI.CustomAction;
using ElreVan.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportConfig.xaml
    /// </summary>
    public partial class ReportConfig : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Only ever raised once the window is open: each handler ORs in its own change, so once
        /// true it stays true.
        /// </summary>
        public bool IsReportsUpdated;
        /// <summary>
        /// Holds the rows currently bound to the grid; Export All walks this list rather than
        /// reloading every stored report.
        /// </summary>
        List<DataGridItems> dgItems;
        public ReportConfig()
        {
            dgItems = new List<DataGridItems>();
            InitializeComponent();
            InitilizdDataGrid();
            // The stored reports are listed on open: their rows hold the edit, delete and export buttons.
            PopulateGridView();
            IsReportsUpdated = false;
        }
        /// <summary>
        /// Adds all seven columns at fixed positions 0 to 6: edit, delete, hidden id, name,
        /// category, description, export.
        /// </summary>
        private void InitilizdDataGrid()
        {
            //Add edit action column as first/extreme left column
            Tracer.LogEntrace();
            DataGridTemplateColumn btnUpdateActionColumn = new DataGridTemplateColumn();
            btnUpdateActionColumn.CellTemplate = Resources["EditAction"] as DataTemplate;
            btnUpdateActionColumn.Header = "";
            btnUpdateActionColumn.Width = 30;
            dgvReports.Columns.Insert(0, btnUpdateActionColumn);

            DataGridTemplateColumn btnDeleteActionColumn = new DataGridTemplateColumn();
            btnDeleteActionColumn.CellTemplate = Resources["DeleteAction"] as DataTemplate;
            btnDeleteActionColumn.Header = "";
            btnDeleteActionColumn.Width = 30;
            dgvReports.Columns.Insert(1, btnDeleteActionColumn);

            DataGridTextColumn textColumn1 = new DataGridTextColumn();
            textColumn1.Header = new TextBlock { Text = "ReportId" };
            textColumn1.Binding = new System.Windows.Data.Binding("ReportId");
            // The id column stays collapsed, so the id travels with the row without being shown.
            textColumn1.Visibility = Visibility.Collapsed;
            dgvReports.Columns.Insert(2, textColumn1);

            DataGridTextColumn textColumn2 = new DataGridTextColumn();
            textColumn2.Header = new TextBlock { Text = "Report Name" };
            textColumn2.Binding = new System.Windows.Data.Binding("ReportName");
            dgvReports.Columns.Insert(3, textColumn2);

            DataGridTextColumn textColumn3 = new DataGridTextColumn();
            textColumn3.Header = new TextBlock { Text = "Category" };
            textColumn3.Binding = new System.Windows.Data.Binding("ReportCategory");
            dgvReports.Columns.Insert(4, textColumn3);

            DataGridTextColumn textColumn4 = new DataGridTextColumn();
            textColumn4.Header = new TextBlock { Text = "Description" };
            textColumn4.Binding = new System.Windows.Data.Binding("ReportDescription");
            dgvReports.Columns.Insert(5, textColumn4);

            DataGridTemplateColumn btnExportColumn = new DataGridTemplateColumn();
            btnExportColumn.CellTemplate = Resources["ExportAction"] as DataTemplate;
            btnExportColumn.Header = "";
            btnExportColumn.Width = 30;
            dgvReports.Columns.Insert(6, btnExportColumn);
            Tracer.LogExit();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is expected to hold the row's DataGridItems; the report id used
            // below comes from it.
            DataGridItems item = (sender as Button).Tag as DataGridItems;
            if (MessageBox.Show("Are sure want remove the selected report?", "Delete Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The grid is refreshed only when the user confirms with Yes; answering No leaves
                // both the grid and the flag unchanged.
                GingerEx.GingerExReport.RemoveReport(item.ReportId);
                PopulateGridView();
                IsReportsUpdated = true;
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataGridItems item = (sender as Button).Tag as DataGridItems;
            var report = GingerEx.GingerExReport.GetReport(item.ReportId);
            AddorEditReport reportWindow = new AddorEditReport();
            reportWindow.SetReportDetails(report);
            // The grid reloads only when the dialog returns true, but the flag below still takes
            // IsChanegd even when it returns false.
            if (reportWindow.ShowDialog().Value)
            {
                PopulateGridView();
            }
            IsReportsUpdated = (IsReportsUpdated || reportWindow.IsChanegd) ? true : false;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DataGridItems item = (sender as Button).Tag as DataGridItems;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Json files (*.json)|*.json";
            if (sfd.ShowDialog().Value)
            {
                if (!string.IsNullOrEmpty(sfd.FileName))
                {
                    // Passing true makes ExportReport match only this row's ReportId instead of
                    // every grid row.
                    ExportReport(sfd.FileName, item.ReportId, true);
                }
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Json files (*.json)|*.json";
            ofd.Title = "Select report to import";
            if (ofd.ShowDialog().Value)
            {
                try
                {
                    string fileString = File.ReadAllText(ofd.FileName);
                    // The file must hold a JSON array of reports, the shape ExportReport writes;
                    // malformed JSON, or a top-level null that leaves updateRpts null, throws and
                    // is caught below.
                    List<GingerEx.GingerExReport> updateRpts = JsonConvert.DeserializeObject<List<GingerEx.GingerExReport>>(fileString);
                    foreach (GingerEx.GingerExReport report in updateRpts)
                    {
                        // Each imported report goes to UpdateReport in file order; if one throws,
                        // earlier ones have already been passed on and the grid is not refreshed.
                        GingerEx.GingerExReport.UpdateReport(report);
                    }
                    PopulateGridView();
                    IsReportsUpdated = true;
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show("Failed to import reports", "Failed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            Tracer.LogExit();
        }

        private void PopulateGridView()
        {
            Tracer.LogEntrace();
            // ItemsSource is cleared and a new list built because a plain List sends no change
            // notices, so the grid only shows new rows when it is rebound.
            dgvReports.ItemsSource = null;
            dgItems = new List<DataGridItems>();
            // Reports without IsPowershellReport stay in storage but never appear here, so Export
            // All skips them too.
            foreach (GingerEx.GingerExReport Rpt in GingerEx.GingerExReport.Load().Where(a => a.IsPowershellReport).ToList())
            {
                dgItems.Add(new DataGridItems
                {
                    ReportId = Rpt.ReportID,
                    ReportName = Rpt.ReportName,
                    ReportCategory = Rpt.Category,
                    ReportDescription = Rpt.Description,
                });
            }
            dgvReports.ItemsSource = dgItems;
            Tracer.LogExit();
        }

        private void btnExportAll_Click(object sender, RoutedEventArgs e)
        {
            // Counts the rows shown in the grid; with none, no save dialog opens and a failure
            // message appears instead.
            if (dgvReports.Items.Count > 0)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "Json files (*.json)|*.json";
                if (sfd.ShowDialog().Value)
                {
                    if (!string.IsNullOrEmpty(sfd.FileName))
                    {
                        ExportReport(sfd.FileName);
                    }
                }
            }
            else
            {
                MessageBox.Show("No report avaliable to export", "Failed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Re-reads each report through Load, so the file holds whole stored reports rather than
        /// the four grid fields. Load is called once per exported report.
        /// </summary>
        private void ExportReport(string filename, string reportname = "", bool isrowselect = false)
        {
            List<GingerEx.GingerExReport> rptList = new List<GingerEx.GingerExReport>();
            if (isrowselect)
            {
                // If no stored report matches, rptList stays empty and the file is still written
                // as an empty JSON array with the success message.
                var rpt = GingerEx.GingerExReport.Load().Where(a => a.ReportID.Equals(reportname)).FirstOrDefault();
                if (rpt != null)
                {
                    rptList.Add(rpt);
                }
            }
            else
            {
                foreach (var row in dgItems)
                {
                    var rpt = GingerEx.GingerExReport.Load().Where(a => a.ReportID.Equals(row.ReportId)).FirstOrDefault();
                    if (rpt != null)
                    {
                        rptList.Add(rpt);
                    }
                }
            }
            // The check is case-sensitive, so for example "rpt.JSON" is saved as "rpt.JSON.json".
            if (!filename.EndsWith(".json"))
            {
                filename = filename + ".json";
            }
            // WriteAllText replaces any existing file at that path, and a write failure is not
            // caught here.
            File.WriteAllText(filename, JsonConvert.SerializeObject(rptList));
            MessageBox.Show("Report exported", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnAddAction_Click(object sender, RoutedEventArgs e)
        {
            // The window is modal, so the flag below is read only after it closes.
            CustomActions mycustomactionpage = new CustomActions(true);
            mycustomactionpage.ShowDialog();
            IsReportsUpdated = (IsReportsUpdated || mycustomactionpage.IsActionsUpdated || IsReportsUpdated) ? true : false;
        }

        private void btnAddReport_Click(object sender, RoutedEventArgs e)
        {
            AddorEditReport reportWindow = new AddorEditReport();
            // As in edit, only a true dialog result reloads the grid, while IsChanegd alone can
            // raise the flag.
            if (reportWindow.ShowDialog().Value)
            {
                PopulateGridView();
            }
            IsReportsUpdated = (IsReportsUpdated || reportWindow.IsChanegd) ? true : false;
        }
    }

    /// <summary>
    /// One grid row; the property names must match the binding paths set in InitilizdDataGrid, or
    /// those cells show nothing.
    /// </summary>
    public class DataGridItems
    {
        public string ReportId { get; set; }
        public string ReportName { get; set; }
        public string ReportCategory { get; set; }
        public string ReportDescription { get; set; }
    }
}
