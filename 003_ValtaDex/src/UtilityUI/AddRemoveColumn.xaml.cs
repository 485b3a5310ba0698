/*
 * Lets the user pick and order a report's columns using two list boxes, one of available columns
 * and one of chosen columns. On load, the chosen list is filled from the columns passed in, or
 * failing that from the report's stored columns. The available list gets every visible column of
 * the target that is not already chosen. Add and Remove move highlighted entries between the
 * boxes, Up and Down reorder one entry, and Save or Cancel close the dialog with a result. Callers
 * read the final order through SelectedColumns, which is rebuilt from the chosen list box whenever
 * its cached copy is empty.
 */
using GingerEx;
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for AddRemoveColumn.xaml
    /// </summary>
    public partial class AddRemoveColumn : MetroWindow
    {
        string _id = string.Empty;
        string _target = string.Empty;
        /// <summary>
        /// Columns handed in by the caller; null or empty means the report's saved columns are used
        /// on load.
        /// </summary>
        public List<string> _selectedColumns = new List<string>();
        /// <summary>
        /// Cached copy of the chosen list box's order; it is emptied after Add or Remove so that
        /// the next SelectedColumns read rebuilds it.
        /// </summary>
        List<string> selectedColumn = new List<string>();

        public AddRemoveColumn(string reportID, string target, List<string> selectedColumns = null)
        {
            InitializeComponent();
            _id = reportID;
            _target = target;
            _selectedColumns = selectedColumns;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void AddRemoveColumns_Loaded(object sender, RoutedEventArgs e)
        {
            // A null or empty list from the caller falls back to the columns stored for this
            // report ID and target.
            List<string> selectedColumns = _selectedColumns != null && _selectedColumns.Count > 0 ? _selectedColumns : AttributeInfo.GetReportColumns(_id, _target);
            foreach (string col in selectedColumns)
            {
                lbxSelectedCol.Items.Add(col);
            }

            List<string> allColumns = AttributeInfo.GetColumnInfoForThisTarget(_target).Where(z => z.IsVisible == true).Select(z => z.DisplayName).ToList();
            foreach (string col in allColumns)
            {
                // The comparison ignores case, so "Name" already chosen keeps "NAME" out of the
                // available list.
                if (!selectedColumns.Any(p => p.Equals(col, StringComparison.OrdinalIgnoreCase)))
                {
                    lbxAvailCol.Items.Add(col);
                }
            }
        }

        internal List<string> SelectedColumns
        {
            get
            {
                // An empty cache is treated as stale and refilled from the list box; if the list
                // box is also empty, the result stays empty.
                if (selectedColumn.Count == 0)
                {
                    selectedColumn = GetListBoxValue(lbxSelectedCol);
                }
                return selectedColumn;
            }
            set
            {
                selectedColumn = value;
            }
        }

        private List<string> GetListBoxValue(ListBox listBox)
        {
            List<string> selectedColumns = new List<string>();
            foreach (string i in listBox.Items)
            {
                selectedColumns.Add(i);
            }
            return selectedColumns;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // The selection is copied to an array first because moving an item out of the list box
            // also drops it from SelectedItems, which would change the collection being walked.
            string[] selectedItems = new string[lbxAvailCol.SelectedItems.Count];
            lbxAvailCol.SelectedItems.CopyTo(selectedItems, 0);
            for (int i = 0; i < selectedItems.Length; i++)
            {
                if (!lbxSelectedCol.Items.Contains(selectedItems[i]))
                {
                    lbxAvailCol.Items.Remove(selectedItems[i]);
                    lbxSelectedCol.Items.Add(selectedItems[i]);
                }
            }
            // Clearing the cache makes the next SelectedColumns read reflect the new list box
            // contents.
            selectedColumn = new List<string>();
            Tracer.LogExit();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            string[] selectedItems = new string[lbxSelectedCol.SelectedItems.Count];
            lbxSelectedCol.SelectedItems.CopyTo(selectedItems, 0);
            for (int i = 0; i < selectedItems.Length; i++)
            {
                if (!lbxAvailCol.Items.Contains(selectedItems[i]))
                {
                    lbxSelectedCol.Items.Remove(selectedItems[i]);
                    lbxAvailCol.Items.Add(selectedItems[i]);
                }
            }
            selectedColumn = new List<string>();
            Tracer.LogExit();
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            if (lbxSelectedCol.SelectedItems.Count > 0)
            {
                string selectedItem = lbxSelectedCol.SelectedItems[0].ToString();
                int selectedIndex = lbxSelectedCol.SelectedIndex;
                if (selectedIndex != lbxSelectedCol.Items.Count - 1)
                {
                    // Keeps the cached list in step with the list box; reading SelectedColumns
                    // here fills the cache from the list box first if it is empty. Example: [A, B,
                    // C] with B at index 1 becomes [A, C, B].
                    SelectedColumns.RemoveAt(selectedIndex);
                    SelectedColumns.Insert(selectedIndex + 1, selectedItem);
                    lbxSelectedCol.Items.RemoveAt(selectedIndex);
                    lbxSelectedCol.Items.Insert(selectedIndex + 1, selectedItem);
                    // Reselecting the moved item lets repeated clicks keep moving it.
                    lbxSelectedCol.SelectedItem = selectedItem;
                }
            }
            Tracer.LogExit();
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            if (lbxSelectedCol.SelectedItems.Count > 0)
            {
                string selectedItem = lbxSelectedCol.SelectedItems[0].ToString();
                int selectedIndex = lbxSelectedCol.SelectedIndex;
                // The top item cannot move up, so index 0 does nothing.
                if (selectedIndex != 0)
                {
                    SelectedColumns.RemoveAt(selectedIndex);
                    SelectedColumns.Insert(selectedIndex - 1, selectedItem);
                    lbxSelectedCol.Items.RemoveAt(selectedIndex);
                    lbxSelectedCol.Items.Insert(selectedIndex - 1, selectedItem);
                    lbxSelectedCol.SelectedItem = selectedItem;
                }
            }
            Tracer.LogExit();
        }
    }
}
