/*
 * Dialog that collects one email address in an editable combo box prefilled with addresses from
 * MailIDStore, and saves a confirmed address back to that store. The OK button and the Return key
 * in the combo box both confirm, and both run the same regex check. Only an address that passes
 * the check is saved and sets DialogResult to true, which closes the modal window. Callers show
 * the window with ShowDialog, can seed or clear its text first, and read the address afterwards
 * with GetEmailAddress.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using ElreVan.Utilities;
using System.Text.RegularExpressions;


namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for SMTPAddress.xaml
    /// </summary>
    public partial class SMTPAddress : MetroWindow
    {
        #region Constructor
        /// <summary>
        /// Fills the combo box list from the store at construction, so each new window starts with
        /// the saved addresses.
        /// </summary>
        public SMTPAddress()
        {
            Tracer.LogEntrace();
            InitializeComponent();
            loadMailIds();            
            Tracer.LogExit();
        }
        #endregion


        #region Method

        public string GetEmailAddress()
        {
            Tracer.LogEntrace();
            Tracer.Log("Email Address: ", cmbMailIDs.Text);
            Tracer.LogExit(cmbMailIDs.Text);
            return cmbMailIDs.Text;
        }

        /// <summary>
        /// Returns whatever text tbEmailType holds; nothing in this class writes to it.
        /// </summary>
        public string GetEmailType()
        {
            Tracer.LogEntrace();
            Tracer.Log("Type: ", tbEmailType.Text);
            Tracer.LogExit(tbEmailType.Text);
            return tbEmailType.Text;
        }

        #endregion
    
        #region Event
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            this.Close();
            Tracer.LogExit();
        }

        /// <summary>
        /// If the check fails, the window stays open with its text unchanged, and the warning comes
        /// from ValidateSMTPAddress.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            if (ValidateSMTPAddress(cmbMailIDs.Text))
            {
                this.DialogResult = true;
                MailIDStore.Save(cmbMailIDs.Text);
            }
            Tracer.LogExit();
        }

        private bool ValidateSMTPAddress(String mail)
        {
            Tracer.LogEntrace(mail);
            //Validate email here
            Regex emailRegex = new Regex(@"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" + @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);
            if (String.IsNullOrEmpty(mail) || !emailRegex.IsMatch(mail))
            {
                MessageBox.Show("Please enter a valid email address.", "Ginger Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            Tracer.LogExit();
            return true;
        }

        public void ClearTextBox()
        {
            Tracer.LogEntrace();
            cmbMailIDs.Text = string.Empty;
            Tracer.Log(cmbMailIDs.Text);
        }
        /// <summary>
        /// Clears the list and reloads it before setting the text, so the dropdown shows the store
        /// as it is now without repeating the entries added by the constructor.
        /// </summary>
        public void SetEmailAddress(String email)
        {
            Tracer.LogEntrace(email);
            cmbMailIDs.Items.Clear();
            loadMailIds();
            cmbMailIDs.Text = email;
            Tracer.Log("Assaigned Email Id:", cmbMailIDs.Text);
            Tracer.LogExit(cmbMailIDs.Text);
        }

        /// <summary>
        /// Loads the previously used SMTP addresses from the store.
        /// </summary>
        private void loadMailIds()
        {
            Tracer.LogEntrace();
            foreach (string mail in MailIDStore.LoadMailIdsFromStore())
                cmbMailIDs.Items.Add(mail);
            Tracer.LogExit(cmbMailIDs.Items.Count);
        }

        /// <summary>
        /// Return acts like OK, and other keys pass through untouched. Here the address is saved
        /// before DialogResult is set, the reverse of btnOk_Click, but both steps run either way.
        /// </summary>
        private void cmbMailIDs_KeyDown(object sender, KeyEventArgs e)
        {
            Tracer.LogEntrace();
            if (e.Key == Key.Return) 
            {
                if (ValidateSMTPAddress(cmbMailIDs.Text))
                {
                    MailIDStore.Save(cmbMailIDs.Text);
                    this.DialogResult = true;
                }
            }
            Tracer.LogExit();
        }

        #endregion

    }
}
