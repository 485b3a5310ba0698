/*
 * Handles exporting the report grid and managing its saved views. The export button opens a format
 * menu only when the grid has rows. The CSV, PDF and HTML items ask for a path seeded with the
 * report name and pass it to Export. Export chooses grid-data options from the file extension,
 * halves the rows in trial mode and hands the table to an ExportReport window. The view section
 * lists the stored views for the current report ID with a text filter, lets the user apply, delete
 * or un-default them, and saves the grid layout as a view or as a report, reloading the list
 * afterwards.
 */
using GingerEx;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using ElreVan.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : UserControl
    {
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // Both checks are needed: ItemsSource can be set while the grid holds no rows, and the
            // menu should only open when there is something to export.
            if (dgvReports.ItemsSource != null && dgvReports.Items.Count > 0)
            {
                cmExportOptions.IsOpen = true;
            }
            else
            {
                MessageBox.Show("No data available to export.", "Export Data", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Tracer.LogExit();
        }
        
        #region Common
        private void exMICSV_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = "CSV Files (*.csv)|*.csv",
                    DefaultExt = ".csv"
                };
                // Seeds the dialog with the report name; the filter and DefaultExt supply the
                // extension, which Export later reads to choose the output format.
                saveFileDialog.FileName = CurrentReport.ReportName;
                // ShowDialog returns a nullable bool whose Value is false when the user cancels,
                // so Export is skipped.
                if (saveFileDialog.ShowDialog().Value)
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

        private void exMIExcel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // Excel export goes through BtETWpf_Click instead of Export, so it gets neither the
            // trial row limit nor the ExportReport window here.
            BtETWpf_Click(sender, e);
            Tracer.LogExit();
        }
        
        private void exMIPDF_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = "PDF Files (*.pdf)|*.pdf",
                    DefaultExt = ".pdf"
                };
                saveFileDialog.FileName = CurrentReport.ReportName;
                if (saveFileDialog.ShowDialog().Value)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch
            {
                Tracer.LogExit();
            }
            Tracer.LogExit();
        }
        
        private void exMIHTML_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Filter = "HTML Files (*.html)|*.html",
                    DefaultExt = ".html"
                };
                saveFileDialog.FileName = CurrentReport.ReportName;
                if (saveFileDialog.ShowDialog().Value)
                {
                    Export(saveFileDialog.FileName);
                }
            }
            catch
            {
                Tracer.LogExit();
            }
            Tracer.LogExit();
        }

        private void Export(string filePath)
        {
            // Normalizes the extension for the checks below, e.g. "Sales.CSV" becomes "csv" and
            // "Sales.pdf" becomes "pdf".
            string extension = System.IO.Path.GetExtension(filePath).ToLower().Replace(".", string.Empty);
            // IsXLS is true for every extension other than csv or html, including pdf.
            bool IsXLS = (extension.Contains("csv") || extension.Contains("html")) ? false : true;
            // The exporter value is "FKG" for csv and html, ".pdf" for pdf and null otherwise;
            // both values go to GetReportData unchanged.
            string exporter = extension.Contains("csv") || extension.Contains("html") ? "FKG" : extension.Contains("pdf") ? ".pdf" : null;
            DataTable dtExport = GetReportData(dgvReports, IsXLS, exporter);

            // Works on a copy, so the trial note added below does not end up in Description
            // itself.
            List<string> desc = new List<string>(Description);
            // Tables of two rows or fewer are exported in full. With 7 rows, integer division
            // keeps the first 3 and the note reads "3 of 7".
            if (LicenseUtil.IsTrialVersion(Scope, true) && dtExport.Rows.Count > 2)
            {
                string strDes = "Remaining records for export are limited to: " + dtExport.Rows.Count / 2 + " of " + dtExport.Rows.Count + ".";
                // CopyToDataTable builds a new table from the first half of the rows, replacing
                // dtExport.
                dtExport = dtExport.Rows.Cast<DataRow>().Take(dtExport.Rows.Count / 2).CopyToDataTable();
                desc.Add(strDes);
            }

            // The window receives the table, target path, report name and description lines, and
            // is responsible for producing the file.
            ExportReport exportReport = new ExportReport(dtExport, filePath, CurrentReport.ReportName, desc);
            exportReport.Show();
        }
        #endregion

        #region View
        /// <summary>
        /// Shows the data GenerateReport read (reportData) in the grid, keeping the current view when
        /// asked, then reloads the saved views.
        /// </summary>
        private void UpdateViewSource(bool isKeepView)
        {
            // Pushes the loaded reportData back into the grid with the report's description as its
            // only description line, before the view list is rebuilt.
            SetReportData(Scope, reportData, new List<string> { CurrentReport.Description }, false, isKeepView);
            UpdateViewSource();
        }

        private void UpdateViewSource()
        {
            List<ReportViewInfo> views = ReportViewInfo.LoadViews(CurrentReport.ReportID);
            // Each view becomes an anonymous object with Name, Shared and IsDefault. UserFilter
            // and btApplyView_Click read Name back through dynamic, so renaming it breaks both at
            // run time, not at compile time.
            lvViews.ItemsSource = views.Select(s => new { Name = s.Name, Shared = s.IsReportView ? "Share with all users" : "Only visible to Owner", IsDefault = s.IsDefaultView }).ToList();
            // The filter is attached to the default collection view, which is the same view
            // txtFilter_TextChanged refreshes.
            CollectionViewSource.GetDefaultView(lvViews.ItemsSource).Filter = UserFilter;

            //set default view placeholder text
            if (views.Count == 0)
            {
                // The watermark tells the user whether any views exist; "Search View" set below is
                // also refused as a name in SaveReport.
                txtFilter.SetValue(MahApps.Metro.Controls.TextBoxHelper.WatermarkProperty, "No Saved View Found");
            }
            else
            {
                txtFilter.SetValue(MahApps.Metro.Controls.TextBoxHelper.WatermarkProperty, "Search View");
            }

        }

        #region Control events handler

        private void txtFilter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(lvViews.ItemsSource);
            // Refresh re-runs UserFilter over every item in the list.
            view.Refresh();
        }

        private bool UserFilter(object item)
        {
            // An empty box shows all views. Otherwise the match is a case-insensitive substring,
            // so "sal" matches "Monthly Sales".
            if (string.IsNullOrEmpty(txtFilter.Text))
                return true;
            else
                return (((dynamic)item).Name.IndexOf(txtFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void btDeleteView_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            // The button's Tag carries the view name to remove for the current report.
            ReportViewInfo.Remove(CurrentReport.ReportID, bt.Tag.ToString());
            UpdateViewSource();
        }

        private void btCloseView_Click(object sender, RoutedEventArgs e)
        {
            popView.IsOpen = false;
        }

        protected void HandleLVDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The apply handler is reused with null arguments; it reads neither sender nor e.
            btApplyView_Click(null, null);
        }

        private void btApplyView_Click(object sender, RoutedEventArgs e)
        {
            // A view can only be applied once GenerateReport data is loaded into reportData.
            if (reportData != null && reportData.Data != null)
            {
                if (lvViews.SelectedItem != null)
                {
                    // Fetches the stored view using the report ID and the Name of the selected
                    // list item.
                    ReportViewInfo viewSelected = ReportViewInfo.GetViewDetail(CurrentReport.ReportID, ((dynamic)lvViews.SelectedItem).Name);
                    if (viewSelected != null)
                    {
                        string warnMSG = string.Empty;
                        // ApplyView reports missing columns through warnMSG; that warning is shown
                        // only after the column sizes are set.
                        ApplyView(viewSelected, out warnMSG);
                        SetColumnSize(viewSelected.ColumnDetails);
                        if (!string.IsNullOrEmpty(warnMSG))   //Showing warning about missing column name
                        {
                            MessageBox.Show(warnMSG, "Report View", MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                    }
                    // The popup closes and the list reloads whenever an item is selected, even
                    // when the lookup returned null.
                    popView.IsOpen = false;

                    UpdateViewSource();
                }
                else
                {
                    MessageBox.Show("Please select desired report view.", "Report View", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("Report is empty.", "Report View", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        //Save View CONTROL
        private void btCloseSF_Click(object sender, RoutedEventArgs e)
        {
            popSaveView.IsOpen = false;
        }

        private void btSaveView_Click(object sender, RoutedEventArgs e)
        {
            SaveReport();
        }

        private object SaveReport()
        {
            GingerEx.GingerExReport selectedInstance = null;
            GingerEx.GingerExReport sharedInstance = null;
            // The checkbox decides between saving a view and saving a report, and the word is
            // reused in every message below.
            string saveViewNameStr = cbSaveAsView.IsChecked.Value ? "View" : "Report";
            if (string.IsNullOrEmpty(tbViewName.Text))
            {
                MessageBox.Show(saveViewNameStr + " name can not be empty. Please type desired " + saveViewNameStr.ToLower() + " name.", "Report View", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            if (tbViewName.Text == "Search View")
            {
                MessageBox.Show("Can not use reserved " + saveViewNameStr.ToLower() + " name : " + tbViewName.Text + " !", "Report View", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }


            if (cbSaveAsView.IsChecked.Value)
            {
                // Saving a view under an existing name replaces it only after the user answers
                // Yes.
                if (ReportViewInfo.GetViewDetail(CurrentReport.ReportID, tbViewName.Text) != null)
                {
                    if (MessageBox.Show("View name : " + tbViewName.Text + " already exist.\r\nDo you want to replace it with current view?", "Report View", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return null;
                    }
                }
            }
            else
            {
                // Report names are looked up globally. Only an existing client-filter report can
                // be replaced, and only after confirmation; any other match blocks the save.
                selectedInstance = GingerEx.GingerExReport.GetReportByName(tbViewName.Text);
                if (selectedInstance != null)
                {
                    if (selectedInstance.IsClientFilterReport)
                    {
                        if (MessageBox.Show("Report name : " + tbViewName.Text + " already exist.\r\nDo you want to replace it with current view?", "Report View", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Report name : " + tbViewName.Text + " already exist.\r\nPlease enter another name.", "Report View", MessageBoxButton.OK, MessageBoxImage.Information);
                        return null;
                    }
                }
            }

            // The third argument is true when saving as a report. The model's current search text
            // is stored with the grid layout.
            sharedInstance = RadGridUtil.SaveCurrentView(CurrentReport.ReportID, tbViewName.Text, !cbSaveAsView.IsChecked.Value, dgvReports, RV_Model.SearchText);

            popSaveView.IsOpen = false;
            // Only a view save updates the lbView label with the new name.
            if (cbSaveAsView.IsChecked.Value)
            {
                lbView.Text = tbViewName.Text;
            }
            tbViewName.Text = string.Empty;
            if (cbSaveAsView.IsChecked.Value == false)
                MessageBox.Show("Report Saved Successfully", "Save Report", MessageBoxButton.OK, MessageBoxImage.Information);
            // The checkbox is cleared only after its last read above, because every earlier branch
            // depends on its value.
            cbSaveAsView.IsChecked = false;
            UpdateViewSource();

            // The saved instance comes first, then the replaced report when one was found. Every
            // cancel or validation stop returns null instead, and btSaveView_Click ignores the
            // result.
            List<object> SavedObject = new List<object>();
            SavedObject.Add(sharedInstance);
            if (selectedInstance != null)
            {
                SavedObject.Add(selectedInstance);
            }

            return SavedObject;
        }

        private void btRemoveDefaultView_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            // The Tag holds the view name whose default flag is cleared for this report, and the
            // list is then reloaded.
            ReportViewInfo.RemoveAsDefaultView(CurrentReport.ReportID, bt.Tag.ToString());
            UpdateViewSource();
        }
        #endregion
        #endregion
    }
}
