/*
 * Registers an Excel workbook as a plan template under a given scope. The browse button lets the
 * user pick one .xlsx or .xlsm file, fills the path box, and fills the name box from the file name
 * if it is empty. The save button checks that name against the scope's existing template names,
 * asks before reusing one, then calls PlanTemplateUtil.CreateExcelTemplate. On success it closes
 * the dialog with DialogResult true. Any failure is logged and shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GingerExLib.GExManagement.Planner;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.IO;
using GingerEx.Settings;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for CreateExcelTemplate.xaml
    /// </summary>
    public partial class CreateExcelTemplate : MetroWindow
    {
        /// <summary>
        /// Set once in the constructor and used for both the duplicate-name lookup and template
        /// creation.
        /// </summary>
        private ScopeConfig Scope;

        public CreateExcelTemplate(ScopeConfig scope)
        {
            InitializeComponent();
            Scope = scope;
        }

        private void btnBrowseExcel_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialogEx = new OpenFileDialog()
                {
                    Filter = "Excel Workbook(*.xlsx, *.xlsm)|*.xlsx;*.xlsm",
                    Multiselect = false
                };

                // ShowDialog returns a nullable bool, so only an explicit true counts as the user
                // confirming a file.
                if (openFileDialogEx.ShowDialog() == true &&
                    openFileDialogEx.FileNames != null &&
                    openFileDialogEx.FileNames.Count() > 0)
                {
                    tbFilePath.Text = openFileDialogEx.FileNames[0];
                    // Only fills an empty name and keeps a typed one, so C:\data\Plan.xlsx gives
                    // "Plan".
                    if (string.IsNullOrEmpty(tbTemplateName.Text))
                        tbTemplateName.Text = Path.GetFileNameWithoutExtension(tbFilePath.Text);
                }
            }
            catch (Exception ex)
            {
                ElreVan.Utilities.Tracer.LogException(ex);
                MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error Occured", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            // With no file path, save does nothing and the dialog stays open.
            if (!string.IsNullOrEmpty(tbFilePath.Text))
            {
                tbTemplateName.Text = string.IsNullOrEmpty(tbTemplateName.Text) ? Path.GetFileNameWithoutExtension(tbFilePath.Text) : tbTemplateName.Text;

                List<string> existingTemplateNames = PlanTemplateUtil.GetTemplateNames(Scope, true);
                // Equals is an exact, case-sensitive match, so "Plan" does not clash with "plan".
                if (existingTemplateNames != null && existingTemplateNames.Any(name => name.Equals(tbTemplateName.Text)))
                {
                    // Yes goes on and writes over the existing template, while No returns with the
                    // dialog still open.
                    if (MessageBox.Show("Template name '" + tbTemplateName.Text + "' already exists, please overwrite or change template name.", "Error Occured", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
                }

                try
                {
                    PlanTemplateUtil.CreateExcelTemplate(Scope, tbTemplateName.Text, tbFilePath.Text);
                }
                catch (Exception ex)
                {
                    ElreVan.Utilities.Tracer.LogException(ex);
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Error Occured", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Returning here keeps the dialog open so the user can correct the input and
                    // retry.
                    return;
                }

                MessageBox.Show("Created Successfully!!!", "Error Occured", MessageBoxButton.OK, MessageBoxImage.Information);
                // Setting DialogResult closes a modally shown window and reports success to the
                // caller.
                this.DialogResult = true;
            }
        }
    }
}
