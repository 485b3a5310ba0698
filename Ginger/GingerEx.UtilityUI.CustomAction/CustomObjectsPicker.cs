using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace GingerEx.UtilityUI.CustomAction
{
    /// <summary>
    /// Picks an action's objects from a target of the local database (ActionSource, for a
    /// PickObjectsFrom macro whose source is neither a CSV file, Office 365 nor AD): the macro's
    /// source names the target; the rows of its view are shown in the macro's columns (all of
    /// them when it names none) and the rows chosen are the objects, each carrying its text
    /// (ListBoxItemObject.TextColumnDefault: its DisplayName, else its first column).
    /// </summary>
    public class CustomObjectsPicker : Form
    {
        private readonly ActionSettings actionSettings;
        private readonly ScopeConfig scope;
        private readonly DataGridView dgvObjects = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public CustomObjectsPicker(ActionSettings settings, ScopeConfig config)
        {
            actionSettings = settings;
            scope = config;
            Text = settings.ActionName;
            Size = new System.Drawing.Size(640, 420);
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button btnOk = new Button { Text = "OK" };
            btnOk.Click += (sender, e) =>
            {
                if (dgvObjects.SelectedRows.Count > 0)
                {
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show("Please select at least one object.", Constants.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(dgvObjects);
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>Shows the rows of the macro's target.</summary>
        public void UpdateReport()
        {
            dgvObjects.DataSource = GetObjects(actionSettings, scope);
        }

        /// <summary>The chosen rows, each as its columns' values (any case).</summary>
        public List<Dictionary<string, string>> GetSelectedObj()
        {
            return dgvObjects.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => ToObject(((DataRowView)r.DataBoundItem).Row)).ToList();
        }

        /// <summary>The rows of the target the action's macro names, in its columns (the target is synced first when the scope has no table of it yet).</summary>
        public static DataTable GetObjects(ActionSettings settings, ScopeConfig config)
        {
            string macro = settings.GetReportInputs().FirstOrDefault(a => a.StartsWith(ActionProperties.PickObjectsFrom, StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
            List<string> options = macro.Replace(Constants.OpenPickObjectsFromMacro, Constants.EMPTY).Replace(Constants.EndMacro, Constants.EMPTY)
                .Split(new[] { ActionProperties.DelimOptions }, StringSplitOptions.RemoveEmptyEntries).ToList();
            TargetDetail target = options.Count > 1 ? TargetDetail.GetTargetDetail(options[1], config.OrganizationName) : null;
            if (target == null)
            {
                return new DataTable();
            }
            if (!DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
            {
                ExchangeData.UpdateExchangeData(config, target);
            }
            DataTable data = DBManager.GetData(target.DatabaseName, "SELECT * FROM [" + target.ViewName + "]");
            string[] columns = options[0].Split(new[] { Constants.COMMA }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(data.Columns.Contains).ToArray();
            return columns.Length > 0 ? new DataView(data).ToTable(false, columns) : data;
        }

        /// <summary>A row as an object: its columns' values, and its text.</summary>
        public static Dictionary<string, string> ToObject(DataRow row)
        {
            Dictionary<string, string> item = row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => Convert.ToString(row[c]), StringComparer.OrdinalIgnoreCase);
            if (!item.ContainsKey(ListBoxItemObject.TextColumnDefault))
            {
                item[ListBoxItemObject.TextColumnDefault] = Convert.ToString(row[0]);
            }
            return item;
        }
    }
}
