using System.Windows.Forms;

namespace GingerEx.UtilityUI
{
    /// <summary>
    /// Tells that the Office 365 scopes need the Azure AD PowerShell modules, which this machine lacks
    /// (NetworkUtil.IsADAzurePowerShellModuleInstalled), and how to install them.
    /// </summary>
    public class PSModuleInfo : Form
    {
        public PSModuleInfo() : this("Office 365 and Hybrid scopes need the MSOnline and AzureAD PowerShell modules. " +
                                     "Install them from an administrator's PowerShell, then add the scope again:\r\n\r\n" +
                                     "Install-Module MSOnline\r\nInstall-Module AzureAD")
        {
        }

        /// <summary>The dialog with another module's message.</summary>
        protected PSModuleInfo(string message)
        {
            Text = "PowerShell modules required";
            Width = 480;
            Height = 220;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                Text = message
            });
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }
    }
}
