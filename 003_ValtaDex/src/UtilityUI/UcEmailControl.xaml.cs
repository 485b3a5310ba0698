/*
 * Reusable control that keeps an editable list of email addresses in an ObservableCollection bound
 * to a DataGrid, and uses the SMTPAddress dialog to add and edit entries. Add and Edit each open a
 * new dialog, read its address after a true result and update the collection, which the grid then
 * shows without further calls. The Edit and Delete buttons start disabled on load, are enabled by
 * a mouse press on a data row and are disabled again once the grid is empty. Hosts fill the list
 * with SetEmailAddresses and read it back with GetEmailAddresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ElreVan.Utilities;
using System.Collections.ObjectModel;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for UcEmailControl.xaml
    /// </summary>
    public partial class UcEmailControl : UserControl
    {
        /// <summary>
        /// Backing list for the grid; every change goes through this collection so the bound grid
        /// refreshes itself.
        /// </summary>
        ObservableCollection<Data> emailList = new ObservableCollection<Data>();

        #region Constructor
        public UcEmailControl()
        {
            Tracer.LogEntrace();
            InitializeComponent();
            dgvEmailAddresses.ItemsSource = emailList;
            Tracer.LogExit();
        }        
        #endregion

        #region Event
        /// <summary>
        /// Checks for duplicates with the ElreVan comparer against a snapshot of the current
        /// addresses. A duplicate leaves the list unchanged and only shows a notice.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();

            SMTPAddress smtpAddressWindow = new SMTPAddress();
            smtpAddressWindow.ClearTextBox();
            if ((bool)smtpAddressWindow.ShowDialog())
            {
                var email = smtpAddressWindow.GetEmailAddress();
                if (String.Empty != email)
                {
                    if(!GetEmailAddresses().Contains(email, new ElreVan.Collections.Generic.ElreVanIEqualityStringComparer()))
                    {
                        emailList.Add(new Data { Address = email });
                        smtpAddressWindow.ClearTextBox();
                    }
                    else
                    {
                        MessageBox.Show(email + " already exists!", "Ginger Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

                Tracer.Log("Email Address:", email);
            }
            Tracer.LogExit();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            Edit();            
            Tracer.LogExit();
        }

        /// <summary>
        /// Removes the first entry whose Address equals that of the selected row, then disables
        /// both buttons if the grid has no rows left.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            if(emailList.Count > 0 && dgvEmailAddresses.SelectedItem != null)
            {
                var selectedId = (Data)dgvEmailAddresses.SelectedItem;
                emailList.Remove(emailList.Where(b => b.Address == selectedId.Address).FirstOrDefault());
            }

            if(dgvEmailAddresses.Items.Count == 0)
            {
                btnDelete.IsEnabled = false;
                btnEdit.IsEnabled = false;
            }
            Tracer.LogExit();
        }
        #endregion

        #region Method
        /// <summary>
        /// Replaces the selected entry by removing it and appending the new address, so an edited
        /// entry moves to the end of the list. An empty result removes the entry outright.
        /// </summary>
        private void Edit()
        {
            Tracer.LogEntrace();
            if (dgvEmailAddresses.SelectedItems.Count > 0)
            {
                SMTPAddress smtpAddressWindow = new SMTPAddress();
                var email = ((Data)dgvEmailAddresses.SelectedItem).Address;
                Tracer.Log("Email Address:", email);
                // Seeds the dialog with the current value so the user edits it rather than
                // retyping it.
                smtpAddressWindow.SetEmailAddress(email);

                if ((bool)smtpAddressWindow.ShowDialog())
                {
                    var newEmail = smtpAddressWindow.GetEmailAddress();
                    if(String.Empty == newEmail)
                    {
                        emailList.Remove(emailList.Where(b => b.Address == email).FirstOrDefault());
                    }
                    else
                    {
                        emailList.Remove(emailList.Where(b => b.Address == email).FirstOrDefault());
                        emailList.Add(new Data { Address = newEmail });
                    }
                    Tracer.Log("Email Address:", newEmail);
                }
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Appends each non-empty input not already present and keeps existing entries. Presence is
        /// checked with default string equality against the addresses held when the call starts, so
        /// a value repeated within input is added each time.
        /// </summary>
        public void SetEmailAddresses(List<String> input)
        {
            Tracer.LogEntrace(input.Count);
            List<String> emailAddresses = GetEmailAddresses();
            foreach (var email in input)
            {
                if (!String.IsNullOrEmpty(email) && !emailAddresses.Contains(email))
                    emailList.Add(new Data { Address = email });
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Copies the Address of each entry, in display order, into a new list, so changes to the
        /// returned list do not touch the control.
        /// </summary>
        public List<String> GetEmailAddresses()
        {
            Tracer.LogEntrace();
            var emailAddresses = new List<String>();
            foreach (Data a in emailList)
            {
                emailAddresses.Add(a.Address);
            }
            Tracer.LogExit(emailAddresses.Count);
            return emailAddresses;
        }
        #endregion

        #region Event
        /// <summary>
        /// Nothing is selected when the control first shows, so Edit and Delete start disabled.
        /// </summary>
        private void ucEmailControl_Loaded(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            Tracer.LogExit();
        }

        private void dgvEmailAddresses_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) is DataGridRow) // To ignore header row double click.

            {
                Tracer.LogEntrace();
                Edit();
                Tracer.LogExit();
            }
        }

        /// <summary>
        /// The preview event fires before the grid changes its selection, so any press on a row
        /// enables the buttons, including the first one.
        /// </summary>
        private void dgvEmailAddresses_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) is DataGridRow) // To ignore header row selection click.
            {
                Tracer.LogEntrace();
                if (dgvEmailAddresses.Items.Count > 0)
                {
                    btnEdit.IsEnabled = true;
                    btnDelete.IsEnabled = true;
                }
                Tracer.LogExit();
            }
        }
        #endregion
    }

    /// <summary>
    /// Row type for the grid, holding one address string.
    /// </summary>
    public class Data
    {
        public string Address { get; set; }
    }
}
