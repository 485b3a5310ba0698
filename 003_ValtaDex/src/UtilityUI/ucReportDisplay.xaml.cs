/*
 * Shows search results in dataGrid1 and builds a copy of the chosen rows with every value turned
 * into a string. In multiselect (Editable) mode, Setdata inserts a leading delete-button column
 * once, each button removes its row from the bound table, and GetSelectedRows returns every
 * remaining row. Otherwise GetSelectedRows returns the selected rows, or the single row when
 * nothing is selected and the grid holds exactly one. Initialize sets the mode and must come
 * before Setdata.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for ucReportDisplay.xaml
    /// </summary>
    public partial class ucReportDisplay : UserControl
    {
        /// <summary>
        /// The table last bound to the grid. Deleting a row removes it here, and the grid follows
        /// through DefaultView.
        /// </summary>
        DataTable dgTable = new DataTable();
        bool Editable = false;
        /// <summary>
        /// Records whether the delete column currently sits at index 0, so it is inserted and
        /// removed only once.
        /// </summary>
        bool ColumnAdded = false;

        public ucReportDisplay()
        {
            InitializeComponent();
        }

        public void Initialize(List<string> searchColumn, bool IsMultiselect = false)
        {
            Editable = IsMultiselect;
            ColumnAdded = false;
        }

        public void Setdata(DataTable result, bool isMultiSelect = true)
        {
            // The source is cleared before columns change, then rebound at the end.
            dataGrid1.ItemsSource = null;
            // The selection mode comes from the argument, separately from Editable.
            dataGrid1.SelectionMode = isMultiSelect ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            if (Editable && !ColumnAdded)
            {
                DataGridTemplateColumn templateDelete = new DataGridTemplateColumn();
                templateDelete.CellTemplate = this.Resources["DeleteBtn"] as DataTemplate;
                templateDelete.Header = "";
                templateDelete.Width = 30;
                // Inserted first so GetSelectedRows can drop it by index 0.
                dataGrid1.Columns.Insert(0, templateDelete);
                ColumnAdded = true;
            }

            dgTable = result;
            dataGrid1.ItemsSource = result.DefaultView;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // The clicked button's Tag is read as the DataRowView of its row.
            DataRowView dr = ((Button)sender).Tag as DataRowView;
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            if (Editable)
            {
                dgTable.Rows.Remove(dr!.Row);
            }
        }

        public DataTable GetSelectedRows()
        {
            if (Editable && ColumnAdded)
            {
                // Must run before headers are copied, or the empty-header delete column would
                // become an output column. The next Setdata inserts it again.
                dataGrid1.Columns.RemoveAt(0);
                ColumnAdded = false;
            }
            // Output columns are named by header text and filled by position from ItemArray, so
            // grid column order must match the table's. For example, headers Name and Id with a
            // row ("Ann", 7) give ("Ann", "7").
            DataTable newDT = new DataTable();
            foreach (DataGridColumn dc in dataGrid1.Columns)
            {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                newDT.Columns.Add(dc.Header.ToString());
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            }
            if (!Editable)
            {
                if (dataGrid1.SelectedItems.Count > 0)
                {
                    foreach (DataRowView dr in dataGrid1.SelectedItems)
                    {
                        List<string> rowItems = new List<string>();
                        // Each value is stored through ToString. DBNull becomes an empty string.
                        foreach (object s in dr.Row.ItemArray)
                        {
#pragma warning disable CS8604 // Possible null reference argument.
                            rowItems.Add(s.ToString());
#pragma warning restore CS8604 // Possible null reference argument.
                        }
                        newDT.Rows.Add(rowItems.ToArray());
                    }
                }
                else if (dataGrid1.Items.Count == 1)
                {
                    foreach (DataRowView dr in dataGrid1.Items)
                    {
                        List<string> rowItems = new List<string>();
                        foreach (object s in dr.Row.ItemArray)
                        {
                            rowItems.Add(s.ToString());
                        }
                        newDT.Rows.Add(rowItems.ToArray());
                    }
                }
            }
            else
            {
                // In editable mode selection is ignored: every row left after deletions is
                // returned.
                foreach (DataRowView dr in dataGrid1.Items)
                {
                    List<string> rowItems = new List<string>();
                    foreach (var s in dr.Row.ItemArray)
                    {
                        rowItems.Add(s!.ToString()!);
                    }
                    newDT.Rows.Add(rowItems.ToArray());
                }
            }

            return newDT;
        }
    }
}
