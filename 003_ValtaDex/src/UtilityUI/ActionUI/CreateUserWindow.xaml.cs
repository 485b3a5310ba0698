/*
 * A WPF dialog collects the details for a new user account (names, user name, domain, password
 * mode and license choices held by the licenseDetails control). The constructor sets the defaults
 * and fills the domain list from the given scope. Create validates the input and sets DialogResult
 * to true only on success. Cancel sets it to false. After an accepted dialog, the caller reads
 * Settings, which builds a user-detail dictionary and a single action string from the current
 * control values.
 */
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerEx.UtilityUI.ActionUI;
using ValtaDex.UtilityUI.ActionUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace ValtaDex.UtilityUI.ActionUI
{
    /// <summary>
    /// Interaction logic for CreateUserWindow.xaml
    /// </summary>
    public partial class CreateUser : MetroWindow
    {
        public CreateUser(ScopeConfig scope)
        {
            // InitializeComponent must run before Initialize, because Initialize reads and sets
            // named controls that only exist after it.
            InitializeComponent();
            Initialize(scope);
        }

        private void Initialize(ScopeConfig scope)
        {
            rbAuto.IsChecked = true;
            // Starting checked matches what rbAuto_Click forces while automatic password mode is
            // on.
            cbChangePwdAtNextLogon.IsChecked = true;
            licenseDetails.InitializeData(scope);
            // For Office 365 scopes, the text after the last '@' of the account is added first, so
            // it becomes index 0 and is preselected. If the account has no '@', the whole account
            // string is added.
            if (scope.ScopeType == ScopeType.Office365)
            {
                cmbDomain.Items.Add(scope.Office365Account.Split('@').Last());
            }
            // The organization name is always offered, but it is preselected only for scopes other
            // than Office 365.
            cmbDomain.Items.Add(scope.OrganizationName);
            cmbDomain.SelectedIndex = 0;
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            string validationMessage = string.Empty;
            // On failure, the message is shown and the window stays open. Setting DialogResult is
            // what closes a window shown with ShowDialog.
            if (IsValid(ref validationMessage))
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(validationMessage, Ginger.General.DJfm3VfdAWQgh65bXN(808), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The checks run in order and the first failure sets message and returns false. When
        /// everything passes, message is left untouched.
        /// </summary>
        private bool IsValid(ref string message)
        {
            // IsNullOrEmpty lets whitespace-only names through.
            if (string.IsNullOrEmpty(tbDisplayName.Text) || string.IsNullOrEmpty(tbUserName.Text))
            {
                message = Ginger.General.DJfm3VfdAWQgh65bXN(47272);
                return false;
            }
            // Password rules apply only in manual mode: both boxes must be non-empty and hold
            // identical text.
            if (rbEnterPass.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(tbcPassword.Password) || string.IsNullOrEmpty(tbPassword.Password) || tbPassword.Password != tbcPassword.Password)
                {
                    message = Ginger.General.DJfm3VfdAWQgh65bXN(47348);
                    return false;
                }
            }
            // This rejects the input when any license has selected features while UserLocation
            // equals the string for key 47396. GetActionString compares against the same string to
            // decide whether to leave the location out.
            if (licenseDetails.CurrentData.Where(a => a.SelectedFeatures.Count > 0).Any() 
                && licenseDetails.UserLocation == Ginger.General.DJfm3VfdAWQgh65bXN(47396))
            {
                message = Ginger.General.DJfm3VfdAWQgh65bXN(47428);
                return false;
            }
            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public List<object> Settings {
            // Each read builds a new list from the controls' current state. Element 0 is the
            // user-detail list and element 1 is the action string.
            get { return new List<object>() { GetUserDetail(), GetActionString() }; }
        }

        private List<Dictionary<string, string>> GetUserDetail()
        {
            List<Dictionary<string, string>> UserDetails = new List<Dictionary<string, string>>();
            // The first three keys all receive the same user name, separator and domain value. The
            // fourth is fixed to Organization, whatever scope was passed to the constructor.
            Dictionary<string, string> UserDetail = new Dictionary<string, string>();
            // SelectedIndex -1 means no list item is selected, so the combo box's typed Text
            // supplies the domain instead of SelectedItem.
            UserDetail[Ginger.General.DJfm3VfdAWQgh65bXN(2556)] = cmbDomain.SelectedIndex == -1 ? tbUserName.Text + Ginger.General.DJfm3VfdAWQgh65bXN(46484) + cmbDomain.Text : tbUserName.Text + Ginger.General.DJfm3VfdAWQgh65bXN(46484) + cmbDomain.SelectedItem.ToString();
            UserDetail[Ginger.General.DJfm3VfdAWQgh65bXN(16318)] = cmbDomain.SelectedIndex == -1 ? tbUserName.Text + Ginger.General.DJfm3VfdAWQgh65bXN(46484) + cmbDomain.Text : tbUserName.Text + Ginger.General.DJfm3VfdAWQgh65bXN(46484) + cmbDomain.SelectedItem.ToString();
            UserDetail[Ginger.General.DJfm3VfdAWQgh65bXN(42864)] = cmbDomain.SelectedIndex == -1 ? tbUserName.Text + Ginger.General.DJfm3VfdAWQgh65bXN(46484) + cmbDomain.Text : tbUserName.Text + Ginger.General.DJfm3VfdAWQgh65bXN(46484) + cmbDomain.SelectedItem.ToString();
            UserDetail[Ginger.General.DJfm3VfdAWQgh65bXN(37574)] = ScopeType.Organization.ToString();
            UserDetails.Add(UserDetail);
            return UserDetails;
        }

        private string GetActionString()
        {
            string actionString = string.Empty;
            int i = 0;
            List<string> featureStrings = new List<string>();
            List<string> removingLicensesString = new List<string>();

            // Only selected licenses are visited. A license's features minus its selected features
            // form its removal list.
            foreach (LicenseDetails.LicenseData licenseData in licenseDetails.CurrentData.Where(a => a.IsSelected))
            {
                List<string> removingLicenses = licenseData.Features.Except(licenseData.SelectedFeatures).ToList();
                if (removingLicenses.Count > 0)
                {
                    // i grows only for licenses that have removed features, so the indices stay
                    // consecutive. For example, with three selected licenses where the second
                    // keeps all its features, the first gets 0 and the third gets 1.
                    string licenseInfo = Ginger.General.DJfm3VfdAWQgh65bXN(47484) + i.ToString();
                    // The += inside Add stores the full fragment back into licenseInfo, so
                    // removingLicensesString receives the same complete text as featureStrings.
                    featureStrings.Add(licenseInfo += Ginger.General.DJfm3VfdAWQgh65bXN(47502) + licenseData.Name + Ginger.General.DJfm3VfdAWQgh65bXN(47588) + string.Join(Ginger.General.DJfm3VfdAWQgh65bXN(47628), removingLicenses.ToArray()) + Ginger.General.DJfm3VfdAWQgh65bXN(47636));
                    removingLicensesString.Add(licenseInfo);
                    i++;
                }
            }
            // The fragments are joined with the string for key 6766. Nothing is added when no
            // license lost features.
            actionString += featureStrings.Count > 0 ? string.Join(Ginger.General.DJfm3VfdAWQgh65bXN(6766), featureStrings.ToArray()) : string.Empty;
            // In each inserted user value, occurrences of the key-8268 string are replaced by the
            // key-22558 string. The same key-8268 string is appended after values as a closing
            // piece. The domain text is inserted without this replacement.
            actionString += Ginger.General.DJfm3VfdAWQgh65bXN(47644) + tbDisplayName.Text.Replace(Ginger.General.DJfm3VfdAWQgh65bXN(8268), Ginger.General.DJfm3VfdAWQgh65bXN(22558)) + Ginger.General.DJfm3VfdAWQgh65bXN(47756) + tbUserName.Text.Replace(Ginger.General.DJfm3VfdAWQgh65bXN(8268), Ginger.General.DJfm3VfdAWQgh65bXN(22558)) + Ginger.General.DJfm3VfdAWQgh65bXN(46484);
            actionString += cmbDomain.SelectedIndex == -1 ? cmbDomain.Text + Ginger.General.DJfm3VfdAWQgh65bXN(8268) : cmbDomain.SelectedItem.ToString() + Ginger.General.DJfm3VfdAWQgh65bXN(8268);
            actionString += !string.IsNullOrEmpty(tbFirstName.Text) ? Ginger.General.DJfm3VfdAWQgh65bXN(47804) + tbFirstName.Text.Replace(Ginger.General.DJfm3VfdAWQgh65bXN(8268), Ginger.General.DJfm3VfdAWQgh65bXN(22558)) + Ginger.General.DJfm3VfdAWQgh65bXN(8268) : string.Empty;
            actionString += !string.IsNullOrEmpty(tbLastName.Text) ? Ginger.General.DJfm3VfdAWQgh65bXN(47834) + tbLastName.Text.Replace(Ginger.General.DJfm3VfdAWQgh65bXN(8268), Ginger.General.DJfm3VfdAWQgh65bXN(22558)) + Ginger.General.DJfm3VfdAWQgh65bXN(8268) : string.Empty;
            actionString += !string.IsNullOrEmpty(tbDepartment.Text) ? Ginger.General.DJfm3VfdAWQgh65bXN(47862) + tbDepartment.Text.Replace(Ginger.General.DJfm3VfdAWQgh65bXN(8268), Ginger.General.DJfm3VfdAWQgh65bXN(22558)) + Ginger.General.DJfm3VfdAWQgh65bXN(8268) : string.Empty;
            // In automatic mode, no password fragment is written at all.
            actionString += rbEnterPass.IsChecked.Value ? Ginger.General.DJfm3VfdAWQgh65bXN(47894) + tbPassword.Password.Replace(Ginger.General.DJfm3VfdAWQgh65bXN(8268), Ginger.General.DJfm3VfdAWQgh65bXN(22558)) + Ginger.General.DJfm3VfdAWQgh65bXN(8268) : string.Empty;
            // Exactly one of two fragments is always appended, depending on the
            // change-at-next-logon box.
            actionString += cbChangePwdAtNextLogon.IsChecked.Value ? Ginger.General.DJfm3VfdAWQgh65bXN(47982) : Ginger.General.DJfm3VfdAWQgh65bXN(47922);
            // Selected license names are joined with the key-8274 string. The removal fragments on
            // the next line use the same separator.
            actionString += licenseDetails.CurrentData.Where(a => a.IsSelected).Any() ? Ginger.General.DJfm3VfdAWQgh65bXN(48040) + string.Join(Ginger.General.DJfm3VfdAWQgh65bXN(8274), licenseDetails.CurrentData.Where(a => a.IsSelected).Select(a => a.Name).ToArray()) : string.Empty;
            actionString += removingLicensesString.Count > 0 ? Ginger.General.DJfm3VfdAWQgh65bXN(48084) + string.Join(Ginger.General.DJfm3VfdAWQgh65bXN(8274), removingLicensesString.ToArray()) : string.Empty;
            // The location is written only when it differs from the key-47396 string.
            actionString += licenseDetails.UserLocation != Ginger.General.DJfm3VfdAWQgh65bXN(47396) ? Ginger.General.DJfm3VfdAWQgh65bXN(48122) + licenseDetails.UserLocation : string.Empty;
            // A fixed closing fragment always ends the string, even when every optional part is
            // empty.
            actionString += Ginger.General.DJfm3VfdAWQgh65bXN(48158);
            return actionString;
        }

        private void rbAuto_Click(object sender, RoutedEventArgs e)
        {
            // Automatic mode disables both password boxes and the change-password box and forces
            // that box checked. Leaving automatic mode re-enables them but keeps the box's current
            // checked state.
            if (rbAuto.IsChecked.Value)
            {
                tbcPassword.IsEnabled = false;
                tbPassword.IsEnabled = false;
                cbChangePwdAtNextLogon.IsEnabled = false;
                cbChangePwdAtNextLogon.IsChecked = true;
            }
            else
            {
                tbPassword.IsEnabled = true;
                tbcPassword.IsEnabled = true;
                cbChangePwdAtNextLogon.IsEnabled = true;
            }
        }
    }
}
