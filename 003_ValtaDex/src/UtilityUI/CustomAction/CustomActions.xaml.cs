/*
 * Shows the custom actions (those from ActionSettings.Load() with IsCustomAction set) in a grid
 * and lets the user add, edit, delete, import and export them as JSON. In edit view the user can
 * also tick actions and save the choice. Every change goes through ActionSettings first.
 * UpdateGride then rebuilds dgItems from a fresh Load(), and IsActionsUpdated is set.
 * InitializeEditView works on the rows the constructor already loaded, and Save leaves the names
 * of the ticked actions in ActionsName before closing with DialogResult true.
 */
using GingerEx.ExchAudit;
using ElreVan.Utilities;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI.CustomAction
{
    /// <summary>
    /// Interaction logic for CustomActions.xaml
    /// </summary>
    public partial class CustomActions : MetroWindow
    {
        /// <summary>
        /// Set by the constructor and read only by IsValid: when false, Save needs at least one
        /// ticked row.
        /// </summary>
        private bool IsCreate;
        /// <summary>
        /// Filled only by IsValid when Save succeeds, so it stays null until then; it holds the
        /// names of the ticked actions that GetActionSetting could resolve.
        /// </summary>
        public List<string> ActionsName { get; set; }
        /// <summary>
        /// Set to true after a successful import, add, edit or delete and never reset in this
        /// window.
        /// </summary>
        public bool IsActionsUpdated = false;

        /// <summary>
        /// The grid's ItemsSource; UpdateGride clears and refills this same list instance.
        /// </summary>
        List<DataGridItems> dgItems = new List<DataGridItems>();

        /// <summary>
        /// The columns must exist before UpdateGride binds rows. Save and the checkbox column stay
        /// hidden until InitializeEditView shows them.
        /// </summary>
        public CustomActions(bool iscreate = true)
        {
            InitializeComponent();
            IsCreate = iscreate;
            InitializeGridView();
            UpdateGride();
            btnSave.Visibility = Visibility.Hidden;
            tbCancelText.Text = "Cancel";
        }

        /// <summary>
        /// Ticked rows are matched by ActionName, not ActionId, so two rows that share a name are
        /// both ticked. A null list ticks nothing.
        /// </summary>
        public void InitializeEditView(List<string> actions)
        {
            dgvReports.Columns[0].Visibility = Visibility.Visible;
            btnSave.Visibility = Visibility.Visible;
            tbCancelText.Text = "Close";
            foreach (var item in dgItems)
            {
                // Rows whose action name is in the actions list passed in start ticked here.
                if (actions != null && actions.Contains(item.ActionName))
                {
                    item.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Builds six columns at fixed positions 0 to 5; InitializeEditView depends on the checkbox
        /// being column 0. Template columns take their cell templates from window resources by key,
        /// and a missing key leaves a null template.
        /// </summary>
        void InitializeGridView()
        {
            Tracer.LogEntrace();
            dgvReports.Columns.Clear();

            DataGridCheckBoxColumn checkboxcol = new DataGridCheckBoxColumn();
            checkboxcol.Header = "";
            checkboxcol.Binding = new System.Windows.Data.Binding("IsChecked");
            checkboxcol.Width = 25;
            checkboxcol.Visibility = Visibility.Hidden;
            dgvReports.Columns.Insert(0, checkboxcol);

            DataGridTemplateColumn action_btn_expand_col = new DataGridTemplateColumn();
            action_btn_expand_col.CellTemplate = Resources["action_btn_expand_col_template"] as DataTemplate;
            action_btn_expand_col.Header = "";
            action_btn_expand_col.Width = 30;
            dgvReports.Columns.Insert(1, action_btn_expand_col);

            DataGridTemplateColumn action_btn2_edit_col = new DataGridTemplateColumn();
            action_btn2_edit_col.CellTemplate = Resources["action_btn2_edit_col_template"] as DataTemplate;
            action_btn2_edit_col.Header = "";
            action_btn2_edit_col.Width = 30;
            dgvReports.Columns.Insert(2, action_btn2_edit_col);

            DataGridTextColumn action_name_col = new DataGridTextColumn();
            action_name_col.Header = (new TextBlock { Text = "Action Name" });
            action_name_col.Binding = new System.Windows.Data.Binding("ActionName");
            dgvReports.Columns.Insert(3, action_name_col);

            DataGridTextColumn Category_col = new DataGridTextColumn();
            Category_col.Header = (new TextBlock { Text = "Category" });
            Category_col.Binding = new System.Windows.Data.Binding("Category");
            dgvReports.Columns.Insert(4, Category_col);

            DataGridTemplateColumn btnSaveEdit_col = new DataGridTemplateColumn();
            btnSaveEdit_col.CellTemplate = Resources["btnSaveEdit_col_template"] as DataTemplate;
            btnSaveEdit_col.Header = "";
            btnSaveEdit_col.Width = 30;
            dgvReports.Columns.Insert(5, btnSaveEdit_col);
            Tracer.LogExit();
        }

        /// <summary>
        /// Only a JSON array of ActionSettings is accepted, and each entry is passed to
        /// ActionSettings.Update in turn. Any failure is logged and shown as one message; this
        /// includes an unreadable file, bad JSON, or a file holding just null, which throws in the
        /// loop. Entries updated before the failure stay, but the grid and IsActionsUpdated are
        /// left as they were.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            Tracer.LogEntrace();
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "JSON files |*.json";
            openFileDialog.Title = "Please select a file";

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Deserialise the file
                    List<ActionSettings> olist = JsonConvert.DeserializeObject<List<ActionSettings>>(File.ReadAllText(openFileDialog.FileName));

                    foreach (ActionSettings actionsetting in olist)
                    {
                        ActionSettings.Update(actionsetting);
                    }

                    UpdateGride();
                    IsActionsUpdated = true;
                }
                catch (Exception ex)
                {
                    Tracer.LogException(ex);
                    MessageBox.Show("Not a valid actions json.", "Import", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// ItemsSource is cleared first because the same list instance is assigned again, and the
        /// grid would not re-read it otherwise. Rows are new objects, so any ticks made in edit
        /// view are lost after an add, edit, delete or import.
        /// </summary>
        private void UpdateGride()
        {
            dgvReports.ItemsSource = null;
            dgItems.Clear();

            foreach (ActionSettings action in ActionSettings.Load().Where(x => x.IsCustomAction).ToList())
            {
                // A null or empty category is shown as "ALL".
                dgItems.Add(new DataGridItems() { ActionId = action.ActionID, ActionName = action.ActionName, Category = String.IsNullOrEmpty(action.Category) ? "ALL" : action.Category });
            }

            dgvReports.ItemsSource = dgItems;
        }

        private void btnExportAll_Click(object sender, RoutedEventArgs e)
        {
            // The check uses the grid's item count rather than dgItems; both come from the same
            // list.
            if (dgvReports.Items.Count > 0)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "JSON files |*.json";

                if (saveFileDialog.ShowDialog() == true)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        ExportReport(saveFileDialog.FileName);
                    }
                }
            }
            else
            {
                MessageBox.Show("No Record present to export.", "Export", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Callers pass an ActionId in actionname, and it is compared with ActionID. In the
        /// whole-grid path, Load() is called once per row. Ids that no longer resolve are skipped,
        /// so the file can be just "[]". Write errors are not caught here.
        /// </summary>
        private void ExportReport(string filename, string actionname = "", bool isrowselect = false)
        {
            // central place to get the action details
            List<ActionSettings> toexport = new List<ActionSettings>();
            if (isrowselect)
            {
                ActionSettings tmp = ActionSettings.Load().FirstOrDefault(a => a.ActionID.Equals(actionname));
                if (tmp != null)
                {
                    toexport.Add(tmp);
                }
            }
            else
            {
                foreach (DataGridItems row in dgItems)
                {
                    // get action by id
                    ActionSettings tmp = ActionSettings.Load().Where(a => a.ActionID.Equals(row.ActionId)).FirstOrDefault();
                    if (tmp != null)
                    {
                        toexport.Add(tmp);
                    }
                }
            }


            // The check is case-sensitive, so "out" becomes "out.json" but "out.JSON" becomes
            // "out.JSON.json".
            if (!filename.EndsWith(".json"))
            {
                filename += ".json";
            }

            File.WriteAllText(filename, JsonConvert.SerializeObject(toexport));
            MessageBox.Show("Export full successfully.", "Export", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// The new action is stored only if the dialog returns true.
        /// </summary>
        private void btnAddAction_Click(object sender, RoutedEventArgs e)
        {
            AddAction addAction = new AddAction();
            if (addAction.ShowDialog() == true)
            {
                ActionSettings.Update(addAction.ActionSetting);
                UpdateGride();
                IsActionsUpdated = true;
            }
        }

        /// <summary>
        /// On a failed check, IsValid's preset message is shown and the window stays open.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string message = string.Empty;
            if (IsValid(out message) == true)
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(message, "Save", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The result is false only when nothing is ticked and IsCreate is false. In create view,
        /// an empty selection passes and ActionsName becomes an empty list. Ticked ids that
        /// GetActionSetting cannot resolve are dropped without a message.
        /// </summary>
        private bool IsValid(out string message)
        {
            message = "At least one Action is Required.";
            List<DataGridItems> actionids = dgItems.Where(x => x.IsChecked).ToList();
            if (actionids.Count <= 0 && !IsCreate)
            {
                return false;
            }
            List<ActionSettings> action = new List<ActionSettings>();

            foreach (DataGridItems actionItem in actionids)
            {
                ActionSettings individualaction = ActionSettings.GetActionSetting(actionItem.ActionId);
                if (individualaction != null)
                {
                    action.Add(individualaction);
                }
            }

            ActionsName = action.Select(x => x.ActionName).ToList();
            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window with a false result.
            DialogResult = false;
        }

        /// <summary>
        /// The button's Tag carries the row's DataGridItems, set by its cell template. Removal by
        /// id happens only after the user answers Yes.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string actionid = ((sender as Button).Tag as DataGridItems).ActionId;
            if (System.Windows.MessageBox.Show("Are you sure want to delete Action?", "Delete", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                ActionSettings.Remove(actionid);

                UpdateGride();
                IsActionsUpdated = true;
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The action is looked up by the row's id and used to prefill the dialog. Its result
            // is then written back through Update.
            ActionSettings edit = ActionSettings.GetActionSetting(((sender as Button).Tag as DataGridItems).ActionId);

            AddAction addAction = new AddAction();
            addAction.InitializeEdit(edit);
            if (addAction.ShowDialog() == true)
            {
                ActionSettings.Update(addAction.ActionSetting);
                UpdateGride();
                IsActionsUpdated = true;
            }
        }

        /// <summary>
        /// Exports just this row's action by handing its id to ExportReport with isrowselect set to
        /// true.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string actionid = ((sender as Button).Tag as DataGridItems).ActionId;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "JSON files |*.json";

            if (saveFileDialog.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    ExportReport(saveFileDialog.FileName, actionid, true);
                }
            }
        }

    }

    /// <summary>
    /// One grid row: ActionId links the row back to ActionSettings, and IsChecked is bound to the
    /// checkbox column and read by IsValid.
    /// </summary>
    public class DataGridItems
    {
        public string ActionId { get; set; }
        public string ActionName { get; set; }
        public string Category { get; set; }
        public bool IsChecked { get; set; }
    }
}
