/*
 * Shows a modal search window around the ucSearchByName1 control and returns the rows the user
 * picked as a DataTable. The caller builds it, calls ShowDialog, and reads SelectedObject only
 * after a true result. The OK handler keeps the window open until at least one row is selected.
 */
using GingerEx.Settings;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using System.Windows;
using System.Windows.Annotations.Storage;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI
{
    public partial class ObjectPickerUI : MetroWindow
    {
        /// <summary>
        /// Filled from the search control when OK is pressed or GetSelectedObj is called, and read
        /// by callers after ShowDialog returns true.
        /// </summary>
        public DataTable SelectedObject { get; set; }

        public ObjectPickerUI(ScopeConfig scope, string target, List<string> searchColumn, bool isMultiSelect = false)
        {
            InitializeComponent();            

            ucSearchByName1.Initialize(scope, target, searchColumn, isMultiSelect);
            ucSearchByName1.Visibility = Visibility.Visible;
        }

        //This simply sets the result of the window to true and closes it  
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedObject = GetSelectedObj();
            if (SelectedObject.Rows.Count > 0)
            {
                DialogResult = true;
            }
            else
            {
                // With no rows selected, DialogResult stays unset and the window stays open, so
                // the user must pick a row or cancel.
                MessageBox.Show("Please Select atleast one product and then Click on ok. Otherwise Click on cancel.", "Selection", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public DataTable GetSelectedObj()
        {
            SelectedObject = ucSearchByName1.GetSelectedRows();
            return SelectedObject;
        }

        //Like the method above, but sets the result to false  
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
