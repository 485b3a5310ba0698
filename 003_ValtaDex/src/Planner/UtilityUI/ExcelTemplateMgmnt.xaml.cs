/*
 * Dialog with two modes chosen by radio buttons: store an .xlsx file as a named planner template
 * in a scope, or pick a stored template and hand its Excel path back to the caller. The
 * constructor picks the starting mode, and the rest of the setup waits for the first render: the
 * layout for the mode, a scope if none was passed in, and the template list. Import closes the
 * window with DialogResult true only when a path was resolved, leaving it in ExcelTemplatePath.
 * Save checks the chosen name against existing templates and asks before overwriting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GingerExLib.GExManagement.Planner;
using GingerEx.Settings;
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using PlannerAddIn.BE;
using ElreVan.Utilities;
using System.IO;
using Microsoft.Win32;

using System.Windows.Controls;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for ExcelTemplateMgmnt.xaml
    /// </summary>
    public partial class ExcelTemplateMgmnt : MetroWindow
    {
        /// <summary>
        /// May arrive null from the caller; OnContentRendered tries to resolve it once, and save
        /// and import use whatever it holds after that.
        /// </summary>
        ScopeConfig Scope;
        /// <summary>
        /// Read by the caller after the dialog returns true; it stays empty on cancel or when no
        /// file was found.
        /// </summary>
        public string ExcelTemplatePath;
        public ExcelTemplateMgmnt(ScopeConfig _scope, bool isSelectTemplate = false)
        {
            ExcelTemplatePath = string.Empty;
            InitializeComponent();
            Scope = _scope;
            // Only the radio state is set here; the matching grid and height are applied by
            // ChangeView on first render.
            rbImportExcelTemplate.IsChecked = isSelectTemplate;
        }

        /// <summary>
        /// Makes the setup below run at most once, even if ContentRendered is raised again.
        /// </summary>
        private bool _shown;
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (_shown)
                return;

            _shown = true;
            try
            {
                ChangeView();
                if (Scope == null)
                {
                    // Falls back to the first loaded scope, and if there is none, logs into
                    // Planner and loads again; a scope still null after that is reported by
                    // UpdateTemplates.
                    Scope = PlannerScope.Load().FirstOrDefault();
                    if (Scope == null)
                    {
                        PlannerScope.LogintoPlanner();
                        Scope = PlannerScope.Load().FirstOrDefault();
                    }
                }
                UpdateTemplates();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void UpdateTemplates()
        {
            if (Scope != null)
            {
                List<string> templates = PlanTemplateUtil.GetTemplateNames(Scope, true);    
                foreach (string tname in templates)
                {
                    // Tag and Text both carry the template name.
                    ListBoxItemObject tmpl = new ListBoxItemObject() {Tag=tname, Text = tname };
                    cmbTmpls.Items.Add(tmpl);
                }
                // Selects the first template, or nothing (-1) when the list is empty, which
                // Validate then reports.
                cmbTmpls.SelectedIndex = templates.Count > 0 ? 0 : -1;
            }
            else
            {
                MessageBox.Show("Planner Scope is missing", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void btnImportTemplate_Click(object sender, RoutedEventArgs e)
        {
            string errMsg=string.Empty;
            if (Validate(out errMsg))
            {
                try
                {
                    string tmplName = cmbTmpls.SelectedItem.ToString();
                    this.ExcelTemplatePath = PlanTemplateUtil.GetExcelTemplatePath(Scope, tmplName);
                    // An empty path means the template has no Excel file, so the dialog stays open
                    // for another choice.
                    if (!string.IsNullOrEmpty(this.ExcelTemplatePath))
                        this.DialogResult = true;
                    else
                        MessageBox.Show("Excel file was not found in templates folder: " + cmbTmpls.SelectedItem.ToString(), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show(errMsg, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: an empty list first, then a missing
        /// selection, each with its own message.
        /// </summary>
        private bool Validate(out string message)
        {
            bool ret = true;
            message = string.Empty;
            if (cmbTmpls.Items == null || cmbTmpls.Items.Count == 0)
            {
                message = "Planner templates are missing. Please use Save Template Option to save planner template first.";
                return false;
            }
            if (cmbTmpls.SelectedItem == null)
            {
                message = "Please Select a planner template to import.";
                return false;
            }
            return ret;
        }
        private void btnBrowseExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Limited to a single .xlsx file.
                OpenFileDialog op = new OpenFileDialog();
                op.Filter = "Excel Files (*.xlsx)|*.xlsx";
                op.Multiselect = false;
                if (op.ShowDialog() == true)
                {
                    if (op.FileNames != null && op.FileNames.Count() > 0)
                    {
                        this.tbFilePath.Text = op.FileNames[0];
                        // A name the user already typed is kept; only a blank name is filled from
                        // the file.
                        if (string.IsNullOrEmpty(this.tbTemplateName.Text))
                        {
                            this.tbTemplateName.Text = Path.GetFileNameWithoutExtension(this.tbFilePath.Text);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }
        private void btnSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            // With no file path the click does nothing and shows no message.
            if (!string.IsNullOrEmpty(this.tbFilePath.Text))
            {
                try
                {
                // A blank name falls back to the file name, e.g. C:\data\Budget.xlsx gives
                // "Budget".
                this.tbTemplateName.Text = string.IsNullOrEmpty(this.tbTemplateName.Text) ? Path.GetFileNameWithoutExtension(this.tbFilePath.Text) : this.tbTemplateName.Text;
                var templates = PlanTemplateUtil.GetTemplateNames(Scope, true);
                // String.Equals compares ordinally and case-sensitively, so "budget" does not
                // count as a clash with "Budget".
                if (templates != null && templates.Any(a => a.Equals(this.tbTemplateName.Text)))
                { 
                    if (MessageBox.Show("Planner template with name '" + this.tbTemplateName.Text + "' already exists, Do you want to overwrite it?", "Confirm Overwrite", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;
                }
                // Reached when there is no name clash or the user confirmed the overwrite.
                PlanTemplateUtil.CreateExcelTemplate(Scope, this.tbTemplateName.Text, this.tbFilePath.Text);
                MessageBox.Show("Planner template saved successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Both radio handlers call ChangeView, which decides from the save button's state alone.
        /// </summary>
        private void rbSaveExcelTemplate_Click(object sender, RoutedEventArgs e)
        {
            ChangeView();
        }

        private void rbImportExcelTemplate_Click(object sender, RoutedEventArgs e)
        {
            ChangeView();
        }
        private void ChangeView()
        {
            // Save mode shows its grid at height 210; any other state shows the import grid at
            // 160.
            if (rbSaveExcelTemplate.IsChecked.Value)
            {
                gridSaveTemplate.Visibility = System.Windows.Visibility.Visible;
                gridImportTemplate.Visibility = System.Windows.Visibility.Collapsed;
                this.Height = 210;
            }
            else
            {
                gridImportTemplate.Visibility = System.Windows.Visibility.Visible;
                gridSaveTemplate.Visibility = System.Windows.Visibility.Collapsed;
                this.Height = 160;
            }
        }
    }
}
