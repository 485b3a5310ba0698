using System;
using System.Windows.Forms;

namespace GingerEx.UtilityUI
{
    /// <summary>
    /// Shown while no licence is registered: the machine details a licence is issued for (a licence
    /// file names the machine it is for, LicenseUtil.SaveLicense).
    /// </summary>
    public class MachineDetailsDialog : Form
    {
        public MachineDetailsDialog()
        {
            Text = "Machine details";
            Width = 420;
            Height = 170;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new TextBox { Dock = DockStyle.Top, ReadOnly = true, Text = Environment.MachineName });
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 40, Text = "No licence is registered. A licence is issued for this machine; send its name to obtain one, then import the licence file:" });
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }
    }
}
