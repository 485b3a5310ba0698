/*
 * Dialog that collects auto-reply settings: an internal message, an external audience with its
 * message, and an optional date window. Update validates the input, builds an AutoReplySettings,
 * stores it in Settings and closes with DialogResult true, so callers read Settings only after
 * that.
 */
using GingerEx.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for AutoReplyWin.xaml
    /// </summary>
    public partial class AutoReplyWin : MahApps.Metro.Controls.MetroWindow
    {
        AutoReplySettings autoReplySettings;
        public AutoReplySettings Settings { get => autoReplySettings; set => autoReplySettings = value; }
        public AutoReplyWin()
        {
            InitializeComponent();
            // The default window runs from now to ten days later at the same time of day.
            dtpFrom.SelectedDate = DateTime.Now;
            dtpTo.SelectedDate = DateTime.Now.AddDays(10);
            // Selecting the first audience makes sure SelectedValue is not null when IsValid and
            // Update read it.
            cmbExtAudience.SelectedIndex = 0;
        }

        private void cmbExtAudience_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Compares the selected item's text with the name of ExternalAudience.None and
            // disables the external message box for that choice.
            if (cmbExtAudience.SelectedItem.ToString() == ExternalAudience.None.ToString())
            {
                tbExternalMsg.IsEnabled = false;
            }
            else
            {
                tbExternalMsg.IsEnabled = true;
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                AutoReplySettings settings = new AutoReplySettings()
                {
                    InternalMessage = tbInternalMsg.Text,
                    ExternalAudience = cmbExtAudience.SelectedValue.ToString(),
                    ExternalMessage = tbExternalMsg.Text
                };
                // IsSchedule is just the checkbox value; StartDate and EndDate are set only when
                // it is true.
                settings.IsSchedule = cbSchedule.IsChecked.Value ? cbSchedule.IsChecked.Value : false;
                if (settings.IsSchedule)
                {
                    settings.StartDate = dtpFrom.SelectedDate;
                    settings.EndDate = dtpTo.SelectedDate;
                }
                Settings = settings;
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure shows a message and returns false, which
        /// keeps the dialog open.
        /// </summary>
        private bool IsValid()
        {
            if (string.IsNullOrEmpty(tbInternalMsg.Text)) {
                MessageBox.Show("Please Enter Internal Message", "Message box", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else if(!cmbExtAudience.SelectedValue.ToString().Equals(ExternalAudience.None.ToString()) && string.IsNullOrEmpty(tbExternalMsg.Text)){
                MessageBox.Show("Please Enter External Message", "Message box", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else
            {
                return true;
            }
        }
    }
    
}
