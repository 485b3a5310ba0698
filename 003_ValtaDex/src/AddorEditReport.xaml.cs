/*
 * Collects a PowerShell report definition (name, category, query, scope, module and supported
 * actions) in a MahApps window and saves it through GingerExReport. The constructor fills the
 * report-type combo and builds the module combo from the selected scope, and a change of report
 * type rebuilds the module list. For editing, callers call SetReportDetails after construction; it
 * switches to edit mode, selects the stored scope and module, and fills the fields. Save validates
 * the required text, builds a report from the controls, refuses to add a report whose ID already
 * exists, stores it and closes with DialogResult true.
 */
#pragma warning disable 
#pragma warning restore 
namespace ValtaDex {
    using ValtaDex.UtilityUI.CustomAction;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Shapes;
    using MahApps.Metro.Controls;
    using GingerEx;
    using GingerEx.Utilities;
    using GingerEx.ExchAudit;
    using System.IO;

    /// <summary>
    /// Interaction logic for AddorEditReport.xaml
    /// </summary>
    public partial class AddorEditReport : MetroWindow {
        /// <summary>
        /// Set only by SetReportDetails; it makes GetCurrentReport reuse EditreportID and lets Save
        /// skip the existing-ID check.
        /// </summary>
        bool IsEdit = false;
        string EditreportID = string.Empty;
        string EditReportName = string.Empty;
        /// <summary>
        /// Names of the supported actions, kept in step with lsbActions by the add and remove
        /// handlers and handed to the CustomActions editor as its starting list.
        /// </summary>
        List<string> supportActions = new List<string>();
        /// <summary>
        /// Becomes true once a save passes validation or the action editor reports an update, and
        /// is never reset here.
        /// </summary>
        public bool IsChanegd;

        public AddorEditReport() {
            InitializeComponent();

            cmbReportType.Items.Clear();
            cmbReportType.Items.Add(new ListBoxItemObject() { Text = "AD Subject", Tag = ScopeType.Users_Groups_Query });
            cmbReportType.Items.Add(new ListBoxItemObject() { Text = "AD Container", Tag = ScopeType.Container });
            cmbReportType.Items.Add(new ListBoxItemObject() { Text = "Setup", Tag = ScopeType.Setup });
            cmbReportType.Items.Add(new ListBoxItemObject() { Text = "Metrics", Tag = ScopeType.NotApplicable });
            // A selection must exist before UpdatePSModuleOptions runs, because it reads
            // SelectedItem's Tag and a null item would throw there.
            cmbReportType.SelectedIndex = 0;

            UpdatePSModuleOptions();

            tbCategory.Text = "Misc";

            btnHelp.ToolTip = "Click to see the available variable in PowerShell";

            Title = "Add Report";
        }

        public void SetReportDetails(GingerExReport reportToEdit) {
            Title = "Edit Report";

            // The scope is selected before the module because the module combo's entries come from
            // the selected scope.
            SelectComboBoxItem(cmbReportType, reportToEdit.ScopeType);
            SelectComboBoxItem(cmbPSModule, reportToEdit.PSModule);

            IsEdit = true;
            EditreportID = reportToEdit.ReportID;
            EditReportName = tbReportName.Text = reportToEdit.ReportName;
            tbCategory.Text = reportToEdit.Category;
            tbSubCategory.Text = reportToEdit.SubCategory;
            tbDescription.Text = reportToEdit.Description;
            tbQuery.Text = reportToEdit.Query;
            supportActions = reportToEdit.SupportedActions.ToList();
            foreach (string action in supportActions) {
                // ActionSettings.Load() runs once per action, and only actions whose ID appears in
                // the loaded settings are listed. For example, with stored [A, B] and settings
                // holding only A, the list shows A while supportActions still holds A and B until
                // the list is edited.
                if (ActionSettings.Load().Any(a => a.ActionID.Equals(action)))
                    lsbActions.Items.Add(new ListBoxItemObject() { Tag = action, Text = action });
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e) {
            string message = string.Empty;
            // On failure the first missing-field message is shown and the window stays open.
            if (Validate(out message)) {
                IsChanegd = true;
                GingerExReport currentReport = GetCurrentReport();

                // The check compares ReportID and runs only when adding; in edit mode the report
                // is expected to exist already.
                if (GingerExReport.Load().Where(a => a.ReportID.Equals(currentReport.ReportID)).Any() && !IsEdit) {
                    MessageBox.Show("Report with the same name already exists.", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The report is stored before DialogResult is set, and setting DialogResult closes
                // the dialog.
                GingerExReport.UpdateReport(currentReport);
                DialogResult = true;
            }
            else
                MessageBox.Show(message, "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool Validate(out string message) {
            bool status = false;
            message = string.Empty;

            // Fields are checked in the order name, category, query. IsNullOrEmpty lets
            // whitespace-only text through.
            if (string.IsNullOrEmpty(tbReportName.Text)) {
                message = "Please specify the report name.";
                return false;
            }
            else if (string.IsNullOrEmpty(tbCategory.Text)) {
                message = "Please specify the category.";
                return false;
            }
            else if (string.IsNullOrEmpty(tbQuery.Text)) {
                message = "Please specify the query.";
                return false;
            }
            else
                status = true;

            return status;
        }

        private GingerExReport GetCurrentReport() {
            // The casts assume both combos have a selection; the constructor and
            // UpdatePSModuleOptions each set index 0. SupportedActions and SupportedEditActions
            // both come from the list texts, and ReportID stays null for a new report.
            GingerExReport report = new GingerExReport() {
                ReportID = IsEdit ? EditreportID : null,
                ReportName = tbReportName.Text,
                Category = tbCategory.Text,
                SubCategory = tbSubCategory.Text,
                Description = tbDescription.Text,
                Query = tbQuery.Text,
                ScopeType = (ScopeType)((cmbReportType.SelectedItem as ListBoxItemObject).Tag),
                PSModule = (PowershellModule)((cmbPSModule.SelectedItem as ListBoxItemObject).Tag),
                IsPowershellReport = true,
                SupportedActions = (from x in lsbActions.Items.Cast<ListBoxItemObject>() select x.Text).ToList(),
                SupportedEditActions = (from x in lsbActions.Items.Cast<ListBoxItemObject>() select x.Text).ToList()
            };
            // A PowerShell report reads no synced target: it stands as its own.
            report.Target = report.ReportID;
            // The required target is the report's own ID, so for a new report the value added here
            // is null.
            report.RequiredTargets.Add(report.Target);
            // Only the Setup scope sets Feature; the other scopes keep whatever default
            // GingerExReport has.
            if (report.ScopeType == ScopeType.Setup)
                report.Feature = Feature.Exchange;

            return report;
        }

        private void UpdatePSModuleOptions() {
            // Rebuilding drops the previous module choice, so after any scope change the selection
            // falls back to the first entry.
            cmbPSModule.Items.Clear();

            ScopeType selectedScope = (ScopeType)((cmbReportType.SelectedItem as ListBoxItemObject).Tag);
            // Each scope maps to its own module set. For example, Setup gives two entries,
            // Exchange (Exchange_Setup) and System Commands, while AD Subject gives eight.
            if (selectedScope == ScopeType.NotApplicable) //Metrics - File System
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "File System", Tag = PowershellModule.File_System });
            else if (selectedScope == ScopeType.Users_Groups_Query) {
                //Common
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Core", Tag = PowershellModule.Core });
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Active Directory", Tag = PowershellModule.Active_Directory });
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Exchange", Tag = PowershellModule.Exchange });
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Exchange on Prem", Tag = PowershellModule.Exchange_On_Prem });

                //Office 365
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "MSOnline", Tag = PowershellModule.MSOnline });
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Azure AD", Tag = PowershellModule.Exchange_Online });
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Office 365", Tag = PowershellModule.Office365 });
            }
            else if (selectedScope == ScopeType.Setup) {
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Exchange", Tag = PowershellModule.Exchange_Setup });
            }
            else if (selectedScope == ScopeType.Container) {
                cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "Exchange", Tag = PowershellModule.Active_Directory });
            }

            // Always add system commands
            cmbPSModule.Items.Add(new ListBoxItemObject() { Text = "System Commands", Tag = PowershellModule.System_Commands });

            cmbPSModule.SelectedIndex = 0;
        }

        /// <summary>
        /// Compares ToString() of the Tag with the given value, so an enum matches by its name. If
        /// nothing matches, the current selection is left as it is.
        /// </summary>
        private void SelectComboBoxItem(ComboBox cmb, object tagValue) {
            foreach (var item in cmb.Items)
                if ((item as ListBoxItemObject).Tag.ToString() == tagValue.ToString()) {
                    cmb.SelectedItem = item;
                    break;
                }
        }

        private void cmbReportType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdatePSModuleOptions();
        }

        private void tbQuery_KeyDown(object sender, KeyEventArgs e) {
            // Ctrl+A selects the whole query text box.
            if (e.Key == Key.A)
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    (sender as TextBox)?.SelectAll();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e) {
            // The help text file is looked up beside the running executable and shown modally.
            ValtaDex.UtilityUI.HelpTextControl helpTextWindow = new ValtaDex.UtilityUI.HelpTextControl(System.IO.Path.Combine(StringResolver.ExecutingPath, "Powershell_Variables.txt"));
            helpTextWindow.ShowDialog();
        }

        private void btAddAction_Click(object sender, RoutedEventArgs e) {
            // The editor starts from the current supportActions list.
            CustomActions AddMoreExceptionPatterns = new CustomActions(false);
            AddMoreExceptionPatterns.InitializeEditView(supportActions);
            // Only on OK are the list and the field replaced, and they are rebuilt from every
            // returned name without the ActionSettings filter used when editing.
            if (AddMoreExceptionPatterns.ShowDialog().Value) {
                supportActions = AddMoreExceptionPatterns.ActionsName;
                lsbActions.Items.Clear();
                foreach (string action in supportActions) {
                    lsbActions.Items.Add(new ListBoxItemObject() { Tag = action, Text = action });
                }
            }
            // Once IsChanegd is true it stays true; otherwise it takes the editor's
            // IsActionsUpdated flag.
            IsChanegd = IsChanegd || AddMoreExceptionPatterns.IsActionsUpdated ? true : false;
        }

        /// <summary>
        /// Remove Selected Action from listbox.
        /// </summary>
        private void btRemove_Click(object sender, EventArgs e) {
            if (lsbActions.SelectedItems.Count > 0) {
                // The selected items are copied with ToList first, so removing them does not
                // change the collection being enumerated.
                foreach (var rmitem in lsbActions.SelectedItems.Cast<ListBoxItemObject>().ToList()) {
                    lsbActions.Items.Remove(rmitem);
                }
                // Rebuilds supportActions from what remains, keeping it in step with the list box.
                supportActions = (from x in lsbActions.Items.Cast<ListBoxItemObject>() select x.Text).ToList();
            }
        }

        /// <summary>
        /// Remove Actions
        /// </summary>
        private void btRemove_Click(object sender, RoutedEventArgs e) {
            // Same removal and resync as the EventArgs overload, for a RoutedEventArgs sender.
            if (lsbActions.SelectedItems.Count > 0) {
                foreach (var rmitem in lsbActions.SelectedItems.Cast<ListBoxItemObject>().ToList()) {
                    lsbActions.Items.Remove(rmitem);
                }
                supportActions = (from x in lsbActions.Items.Cast<ListBoxItemObject>() select x.Text).ToList();
            }
        }
    }
}
