using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GingerEx.UtilityUI
{
    /// <summary>
    /// The plain Windows Forms dialog the action input windows are made of: labelled fields from
    /// top to bottom, then OK and Cancel. OK closes the dialog (DialogResult.OK) only when Accept
    /// has set Settings; otherwise its message is shown.
    /// </summary>
    public class ActionInputForm : Form
    {
        private readonly TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(8) };

        public ActionInputForm(string title)
        {
            Text = title;
            Size = new Size(510, 260);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button btnOk = new Button { Text = "OK" };
            btnOk.Click += (sender, e) =>
            {
                string message = string.Empty;
                if (Accept(ref message))
                {
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            Controls.Add(fields);
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>What the dialog gives its action (set by Accept).</summary>
        public object Settings { get; protected set; }

        /// <summary>Checks the fields and sets Settings; false with a message says what is missing.</summary>
        protected virtual bool Accept(ref string message)
        {
            return true;
        }

        protected T AddField<T>(string label, T control) where T : Control
        {
            control.Dock = DockStyle.Fill;
            fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            fields.Controls.Add(control);
            return control;
        }

        protected TextBox AddText(string label, string text = "", bool multiline = false)
        {
            return AddField(label, new TextBox { Text = text, Multiline = multiline, Height = multiline ? 80 : 22, ScrollBars = multiline ? ScrollBars.Vertical : ScrollBars.None });
        }

        protected ComboBox AddChoice(string label, params object[] items)
        {
            ComboBox combo = AddField(label, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            combo.Items.AddRange(items);
            combo.SelectedIndex = items.Length > 0 ? 0 : -1;
            return combo;
        }

        /// <summary>The names written in the box, one a line (or split by "," or ";").</summary>
        public static List<string> Names(string text)
        {
            return (text ?? string.Empty).Split(new[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(n => n.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
