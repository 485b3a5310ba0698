using System.Windows.Forms;

namespace PlannerAddIn
{
    /// <summary>Asks for a link of a task: its address and the text shown for it.</summary>
    public class LinkDetails : Form
    {
        private readonly TextBox tbAddress = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox tbDisplayText = new TextBox { Dock = DockStyle.Top };

        public LinkDetails(string address, string displayText)
        {
            Text = "Link";
            Width = 420;
            Height = 190;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            tbAddress.Text = address;
            tbDisplayText.Text = displayText;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(tbDisplayText);
            Controls.Add(new Label { Text = "Text to display", Dock = DockStyle.Top });
            Controls.Add(tbAddress);
            Controls.Add(new Label { Text = "Address", Dock = DockStyle.Top });
            Controls.Add(cancel);
            Controls.Add(ok);
            // A link without an address is no link: OK closes only once one is given.
            FormClosing += (sender, e) => e.Cancel = DialogResult == DialogResult.OK && string.IsNullOrWhiteSpace(Address);
        }

        public string Address => tbAddress.Text.Trim();

        /// <summary>The text shown for the link; the address when none is given.</summary>
        public string DisplayText => string.IsNullOrWhiteSpace(tbDisplayText.Text) ? Address : tbDisplayText.Text.Trim();
    }
}
