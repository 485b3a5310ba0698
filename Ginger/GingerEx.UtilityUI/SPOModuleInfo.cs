using System.Windows.Forms;

namespace GingerEx.UtilityUI
{
    /// <summary>Tells that the SharePoint Online reports need the SharePoint Online PowerShell module, which this machine lacks, and how to install it.</summary>
    public class SPOModuleInfo : Form
    {
        public SPOModuleInfo()
        {
            Text = "PowerShell module required";
            Width = 480;
            Height = 200;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ReadOnly = true,
                Text = "SharePoint Online reports need the SharePoint Online Management Shell. Install it from an administrator's PowerShell:\r\n\r\n" +
                       "Install-Module Microsoft.Online.SharePoint.PowerShell"
            });
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }
    }
}
