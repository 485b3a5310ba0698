/*
 * Shows the user and domain for the selected objects in two combo boxes. On Update, the boxes'
 * current text is stored in Settings as [user, domain] and the window closes with DialogResult
 * true.
 */
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for UpdateUPN.xaml
    /// </summary>
    public partial class UpdateUPN : MetroWindow
    {
        /// <summary>
        /// Stays empty until Update is clicked; Cancel leaves it empty.
        /// </summary>
        public List<object> Settings;
        public UpdateUPN(List<Dictionary<string, string>> _selectedObj)
        {
            Settings = new List<object>();
            InitializeComponent();
            LoadDetails(_selectedObj);
        }

        private void LoadDetails(List<Dictionary<string, string>> _selectedObj)
        {
            // The identifier comes from the OBJECT key, else USER. With one object both boxes are
            // filled from it; with several, the user box shows a disabled "Multiple Users"
            // placeholder and the domain comes from the first object only. An empty list leaves
            // both boxes blank.
            if (_selectedObj.Count == 1)
            {
                var objId = _selectedObj[0].ContainsKey("OBJECT") ? _selectedObj[0]["OBJECT"].ToString() : _selectedObj[0]["USER"].ToString();

                cmbUser.Items.Add(GingerEx.Utilities.StringResolver.GetDomainResolvedUserName(objId));
                cmbUser.SelectedIndex = 0;
                cmbDomain.Items.Add(GingerEx.Utilities.StringResolver.GetDomainNameFromUserName(objId));
                cmbDomain.SelectedIndex = 0; 
            }
            else if (_selectedObj.Count > 1)
            {
                var objId = _selectedObj[0].ContainsKey("OBJECT") ? _selectedObj[0]["OBJECT"].ToString() : _selectedObj[0]["USER"].ToString();

                cmbUser.Items.Add("Multiple Users");
                cmbUser.IsEnabled = false;
                cmbUser.SelectedIndex = 0;

                cmbDomain.Items.Add(GingerEx.Utilities.StringResolver.GetDomainNameFromUserName(objId));
                cmbDomain.SelectedIndex = 0;
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Settings = new List<object>();
            // The box text is read, so with several objects selected the first element is the
            // literal "Multiple Users".
            Settings.Add(cmbUser.Text);
            Settings.Add(cmbDomain.Text);
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
