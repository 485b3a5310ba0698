/*
 * Provides a dialog for creating a new custom field or editing an existing one, held in
 * CurrentField. The constructor fills the type list and, when given a field, copies its title,
 * type, required flag and options into the controls. Changing the type shows only the panels that
 * type uses and resizes the window. Options are kept in a local collection that Enter in the
 * option box adds to and delete buttons remove from. Saving validates the input, creates the field
 * if there is none, writes the settings back and closes the dialog with a true result.
 */
using MahApps.Metro.Controls;
using PlannerLib.BE;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValtaDex.Planner.UtilityUI.SettingsUI
{
    /// <summary>
    /// Interaction logic for UpdateCustomField.xaml
    /// </summary>
    public partial class UpdateCustomField : MetroWindow
    {
        /// <summary>
        /// Starts null for a new field; stays null until saving creates the field, and is the
        /// object the caller reads once the dialog returns true.
        /// </summary>
        private CustomField bro = null;
        public CustomField CurrentField
        {
            get { return bro; }
            set { bro = value; }
        }
        /// <summary>
        /// Builds a new list on each read; the save and selection handlers compare against the
        /// "select" and "planner" entries by exact string.
        /// </summary>
        private List<string> FieldTypes
        {
            get
            {
                List<string> li = new List<string>
                {
                    "text",
                    "textarea",
                    "int",
                    "float",
                    "date",
                    "time",
                    "assignee",
                    "select",
                    "planner"
                };

                return li;
            }
        }

        /// <summary>
        /// Working copy of the options; field settings are only overwritten from it when a "select"
        /// field is saved.
        /// </summary>
        private ObservableCollection<string> Options = new ObservableCollection<string>();

        /// <summary>
        /// Attribute names offered for mapping when the type is "planner"; a new collection is
        /// returned on every read.
        /// </summary>
        private ObservableCollection<string> Label_Mapped_Attributes
        {
            get
            {
                return new ObservableCollection<string>
                {
                    "title",
                    "assignments",
                    "labels",
                    "planId",
                    "bucketId",
                    "assigneePriority",
                    "percentComplete",
                    "startDateTime",
                    "createdDateTime",
                    "dueDateTime",
                    "hasDescription",
                    "completedDateTime",
                    "previewType",
                    "completedBy",
                    "referenceCount",
                    "checklistItemCount",
                    "activeChecklistItemCount",
                    "appliedCategories",
                    "assignedTo",
                    "bucket",
                    "location",
                    "plan",
                    "details",
                    "progress",
                    "priority",
                    "status"
                };
            }
        }



        public UpdateCustomField(CustomField customField = null)
        {

            InitializeComponent();
            this.cmbFieldType.ItemsSource = FieldTypes.ToList();
            // Index 0 is "text", so a new field starts as a plain text field.
            this.cmbFieldType.SelectedIndex = 0;
            this.tbAddOption.Text = string.Empty;
            if (customField != null)
            {
                // Assigned before the type is selected so that selection-change handling for a
                // "planner" field can find the stored mapped attribute.
                this.CurrentField = customField;
                this.tbTitle.Text = customField.DisplayName;
                // The title cannot be changed on an existing field, so its Id stays as created.
                this.tbTitle.IsReadOnly = true;
                this.cmbFieldType.SelectedItem = customField.FieldSetting.FieldType;
                this.cbIsRequired.IsChecked = customField.FieldSetting.IsRequired;
                // Copies the stored options so that edits leave the field untouched until the
                // dialog is saved.
                this.Options = (customField.FieldSetting.Options != null) ? new ObservableCollection<string>(customField.FieldSetting.Options) : new ObservableCollection<string>();
            }

            // Bound after Options may have been replaced above, so the list shows the collection
            // that the handlers change.
            this.listOptions.ItemsSource = this.Options;
        }

        private void btSaveCF_Click(object sender, RoutedEventArgs e)
        {
            // A title of only spaces passes this check.
            if (string.IsNullOrEmpty(tbTitle.Text))
            {
                MessageBox.Show("Title can not be empty!!!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Only "select" needs at least one option; other types may save with an empty list.
            if (this.cmbFieldType.SelectedItem.ToString() == "select" && this.Options.Count <= 0)
            {
                MessageBox.Show("At least one option required!!!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (CurrentField == null)
            {
                CurrentField = new CustomField
                {
                    DisplayName = this.tbTitle.Text,
                    Id = this.tbTitle.Text.Replace("ginger", ""),
                };
            }

            if (CurrentField.FieldSetting == null)
            {
                CurrentField.FieldSetting = new FieldSetting();
            }

            CurrentField.FieldSetting.FieldType = this.cmbFieldType.SelectedItem.ToString();
            CurrentField.FieldSetting.IsRequired = this.cbIsRequired.IsChecked.Value;
            // Planner flags are reset first and then set again only for "planner", so a field
            // whose type changed loses its old mapping.
            CurrentField.FieldSetting.IsPlannerField = false;
            CurrentField.FieldSetting.MappedPlannerAttribute = null;

            if (this.cmbFieldType.SelectedItem.ToString() == "select")
            {
                // For other types, any options the field already had are left in place.
                CurrentField.FieldSetting.Options = this.Options.ToList();
            }
            else if (this.cmbFieldType.SelectedItem.ToString() == "planner")
            {
                CurrentField.FieldSetting.IsPlannerField = true;
                CurrentField.FieldSetting.MappedPlannerAttribute = this.cmbMappedAttribute.SelectedItem.ToString();
            }

            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }
        private void cmbFieldType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Everything optional is hidden first, then only the panels for the chosen type are
            // shown again.
            this.spOptions.Visibility = Visibility.Collapsed;
            this.spMapAttribute.Visibility = Visibility.Collapsed;
            this.cbIsRequired.Visibility = Visibility.Collapsed;

            if (cmbFieldType.SelectedItem.ToString() == "select")
            {
                this.Height = 380;
                this.spOptions.Visibility = Visibility.Visible;
                this.cbIsRequired.Visibility = Visibility.Visible;
            }
            else if (cmbFieldType.SelectedItem.ToString() == "planner")
            {
                this.Height = 260;

                this.spMapAttribute.Visibility = Visibility.Visible;
                this.cmbMappedAttribute.ItemsSource = Label_Mapped_Attributes;
                // Defaults to the first attribute; a stored mapping is reapplied below only when
                // the saved type is also "planner".
                this.cmbMappedAttribute.SelectedIndex = 0;

                if (this.CurrentField != null)
                {
                    if (this.CurrentField.FieldSetting?.FieldType == "planner")
                    {
                        string selected = this.Label_Mapped_Attributes.FirstOrDefault(a => a.Equals(this.CurrentField.FieldSetting.MappedPlannerAttribute));
                        if (!string.IsNullOrEmpty(selected))
                        {
                            this.cmbMappedAttribute.SelectedItem = selected;
                        }
                    }
                }

            }
            else
            {
                // Every type except "select" and "planner" shows only the required checkbox.
                cbIsRequired.Visibility = Visibility.Visible;
                this.Height = 230;
            }


        }

        private void btnDeleteOption_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            // The button's Tag holds the option text; Remove drops the first equal entry, and
            // duplicates are never added.
            this.Options.Remove(bt.Tag.ToString());
        }

        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                if (!string.IsNullOrEmpty(tb.Text))
                {
                    // The duplicate check is exact and case-sensitive, so "High" and "high" can
                    // both be added; on a duplicate the text stays in the box.
                    if (!Options.Where(a => a.Equals(tb.Text)).Any())
                    {
                        this.Options.Add(tb.Text);
                        tb.Text = string.Empty;
                    }
                    else
                    {
                        MessageBox.Show("Duplicate option not possible!!!", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }
    }
}
