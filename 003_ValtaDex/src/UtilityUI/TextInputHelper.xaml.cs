/*
 * Modal prompt that shows a header line, takes one line of text and exposes it through the public
 * Result field once the user confirms a non-empty value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for TextInputHelper.xaml
    /// </summary>
    public partial class TextInputHelper : MetroWindow
    {
        /// <summary>
        /// Stays empty unless OK succeeded, so it only holds user text when ShowDialog returned
        /// true.
        /// </summary>
        public String Result;


        #region Constructor
        public TextInputHelper(string headerText, String title = null)
        {
            Result = String.Empty;
            InitializeComponent();
            lbHeader.Text = headerText;
            if (!String.IsNullOrEmpty(title))
                Title = title;
        }
        #endregion

        #region Event

        /// <summary>
        /// Empty input shows a notice and keeps the window open, while setting DialogResult closes
        /// it.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(tbInput.Text))
            {
                MessageBox.Show("Please enter text value.", "Ginger Information", MessageBoxButton.OK, MessageBoxImage.Information
                    );
                return;
            }
            Result = tbInput.Text;
            DialogResult = true;
        }

        #endregion
    }
}
