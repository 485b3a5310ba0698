/*
 * Collects a new password twice, plus a change-at-next-logon flag, in a modal dialog. On OK,
 * matching passwords are stored in Parameters and DialogResult is set to true; a mismatch shows a
 * message and leaves the dialog open.
 */
using ElreVan.Utilities;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    public partial class GetPassword : MetroWindow
    {
        private List<object> _parameters;
        public List<object> Parameters
        {
            get
            {                
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }

        public GetPassword()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            // string.Equals compares ordinally and case-sensitively, so "Abc" and "abc" do not
            // match.
            if (tbPassword.Password.Equals(tbConfirmPassword.Password))
            {
                // Callers read the list by position: index 0 is the password string and index 1 is
                // the checkbox's nullable bool.
                List<object> parameterList = new List<object>();
                parameterList.Add(tbPassword.Password);
                parameterList.Add(cbChangePwdAtNextLogon.IsChecked);
                Parameters = parameterList;
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show("Password & Confirm Password do not match.");
            }
            Tracer.LogExit();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so ShowDialog returns false and Parameters
            // keeps its previous value.
            this.Close();
        }
    }
}
