/*
 * A dialog collects a custom action's name, category, type, PowerShell module and query, and
 * returns them as an ActionSettings in ActionSetting when it closes with DialogResult true. The
 * module list depends on the chosen type, and cmbActionType_SelectionChanged rebuilds it. Callers
 * that edit an action call InitializeEdit after construction. This fills the fields, selects the
 * saved type and module, and turns off the duplicate-name check. Save validates the fields first
 * and builds the settings only when every check passes.
 */
using GingerEx.ExchAudit;
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace ValtaDex.UtilityUI.CustomAction
{
    /// <summary>
    /// Interaction logic for AddAction.xaml
    /// </summary>
    public partial class AddAction : MetroWindow
    {
        public ActionSettings ActionSetting { get; set; }
        /// <summary>
        /// The category shown in the box when none is stored. GetCurrentSettings saves this value
        /// as an empty string, and InitializeEdit turns an empty category back into it.
        /// </summary>
        string General = "General";
        public AddAction()
        {
            InitializeComponent();
            tbCategory.Text = General;
            InitializeControls();
            this.Title = "Add custom actions";
        }
        public void InitializeControls()
        {
            cmbActionType.Items.Clear();
            cmbActionType.Items.Add(new ListBoxItemObject() { Text = "Validation Action", Tag = ScopeType.PowerShellCmdlets });
            cmbActionType.Items.Add(new ListBoxItemObject() { Text = "Modification Action", Tag = ScopeType.PowerShellFunction });
            cmbActionType.Items.Add(new ListBoxItemObject() { Text = "Discovery Action", Tag = ScopeType.PowerShellAction });
            cmbActionType.Items.Add(new ListBoxItemObject() { Text = "Report Action", Tag = ScopeType.ReportAction });
            // Selecting the first type also lets the module list be built for that type, so the
            // dialog opens with a module already chosen.
            cmbActionType.SelectedIndex = 0;
        }
        /// <summary>
        /// Set only by InitializeEdit. When true, isValid skips the duplicate-name check.
        /// </summary>
        bool isEdit = false;
        public void InitializeEdit(ActionSettings settings)
        {
            isEdit = true;
            this.Title = "Edit custom actions";
            tbActionName.Text = settings.ActionName;
            tbCategory.Text = string.IsNullOrEmpty(settings.Category) ? General : settings.Category;
            tbQuery.Text = settings.ActionQuery;
            // This raises SelectionChanged, which rebuilds the module list and selects its first
            // entry, so the type is selected before the saved module.
            SelectComboBoxItem(cmbActionType, settings.ScopeType);
            // Matches against the module list built for the saved type.
            SelectComboBoxItem(cmbPSModule, settings.PSModule);
        }
        /// <summary>
        /// Matches items by comparing their Tag's ToString with tagValue's ToString, so enum values
        /// match by name. If nothing matches, the current selection stays. A null tagValue, or an
        /// item that is not a ListBoxItemObject, throws.
        /// </summary>
        private void SelectComboBoxItem(ComboBox cmb, object tagValue)
        {
            foreach (var item in cmb.Items)
            {
                if (((item as ListBoxItemObject).Tag).ToString() == tagValue.ToString())
                {
                    cmb.SelectedItem = item;
                    return;
                }
            }
        }
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpTextControl helpTextControl = new HelpTextControl(System.IO.Path.Combine(StringResolver.ExecutingPath, @"UtilityUI\CustomAction\helptext.txt"));
            helpTextControl.ShowDialog();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to the
            // caller.
            this.DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            if (isValid(out message))
            {
                GetCurrentSettings();
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show(message, "Result", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, so message always holds a single
        /// reason. The module is checked before the type.
        /// </summary>
        private bool isValid(out string message)
        {
            bool isValid = true;
            message = string.Empty;
            if (string.IsNullOrEmpty(tbActionName.Text))
            {
                message = "Please enter action name";
                return false;
            }
            if (cmbPSModule.SelectedIndex < 0)
            {
                message = "Please select PowerShell module";
                return false;
            }
            if (cmbActionType.SelectedIndex < 0)
            {
                message = "Please select action type";
                return false;
            }
            // The query must contain the {0} placeholder, for example "Get-Mailbox {0}".
            if (string.IsNullOrEmpty(tbQuery.Text) || !tbQuery.Text.Contains("{0}"))
            {
                message = "Please enter action query and replace object query dynamic part with '{0}'";
                return false;
            }
            // Any loaded action that matches HasSameName causes a rejection, but only when adding.
            // In edit mode this check is skipped.
            if (ActionSettings.Load().Any(HasSameName) && !isEdit)
            {
                message = "Action with this name already exist please put some other name";
                return false;
            }
            return isValid;
        }
        private void GetCurrentSettings()
        {
            ActionSettings setting = new ActionSettings();
            setting.ActionName = tbActionName.Text;
            // The category is trimmed only for this test, so " general " is saved as empty. Text
            // such as "Mail " is kept with its space.
            setting.Category = string.IsNullOrEmpty(tbCategory.Text.Trim()) || tbCategory.Text.Trim().Equals(General, StringComparison.OrdinalIgnoreCase) ?
                                  string.Empty : tbCategory.Text;
            setting.IsCustomAction = true;
            // These casts depend on isValid having confirmed that both combo boxes have a
            // selection.
            setting.PSModule = (PowershellModule)(cmbPSModule.SelectedItem as ListBoxItemObject).Tag;
            setting.ScopeType = (ScopeType)(cmbActionType.SelectedItem as ListBoxItemObject).Tag;
            setting.ActionQuery = tbQuery.Text;
            // Only the Discovery type, tagged PowerShellAction, gets a Feature value here. Other
            // types leave Feature at whatever ActionSettings sets by default.
            if (setting.ScopeType.Equals(ScopeType.PowerShellAction))
            {
                setting.Feature = Feature.ReportAction;
            }
            ActionSetting = setting;
        }

        /// <summary>
        /// Ctrl+A selects the whole query text.
        /// </summary>
        private void tbQuery_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    (sender as TextBox)?.SelectAll();
                }
            }
        }

        private void cmbActionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then the module list is left as it
            // was.
            if (cmbActionType.SelectedIndex >= 0)
            {
                // The old modules are cleared first so the list holds only the new type's entries.
                // For example, choosing Modification leaves "PlannerLib-Scripts" and then
                // "Powershell Commands".
                cmbPSModule.Items.Clear();
                ScopeType scopeType = (ScopeType)(cmbActionType.SelectedItem as ListBoxItemObject).Tag;
                if (scopeType == ScopeType.PowerShellFunction)
                {
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "PlannerLib-Scripts", Tag = PowershellModule.PlannerLibModule });
                }
                else if (scopeType == ScopeType.PowerShellCmdlets)
                {
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Exchange-Management-Shell Cmdlets", Tag = PowershellModule.ExchangeModule });
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "PlannerLib-Scripts", Tag = PowershellModule.PlannerLibModule });
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "AzureAD-Module Cmdlets", Tag = PowershellModule.AzureADModule });
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "AzureRM-Module Cmdlets", Tag = PowershellModule.AzureRMModule });
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "MSOnline-Module Cmdlets", Tag = PowershellModule.MSOnlineModule });
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "AzureADPreview-Module Cmdlets", Tag = PowershellModule.AzureADPreview });
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "ExchangeOnline-Module Cmdlets", Tag = PowershellModule.ExchangeOnlineModule });
                }
                else if (scopeType == ScopeType.PowerShellAction)
                {
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "MSGraph - Pwsh7 Module Cmdlets", Tag = PowershellModule.MSGraph });
                }
                else if (scopeType == ScopeType.ReportAction)
                {
                    cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Microsoft-Graph-Api", Tag = PowershellModule.MicrosoftGraphApi });
                }

                // Every type ends with the generic command entry, so the list is never empty and
                // index 0 is always valid.
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Powershell Commands", Tag = PowershellModule.PowershellCommand });
                cmbPSModule.SelectedIndex = 0;
            }
        }

        private bool HasSameName(ActionSettings settings)
        {
            // Compares a loaded action's ActionID with the entered name, ignoring case, so
            // "MyAction" and "myaction" count as the same.
            return settings.ActionID.Equals(tbActionName.Text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
