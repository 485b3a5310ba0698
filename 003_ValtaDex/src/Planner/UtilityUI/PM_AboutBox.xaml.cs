using MahApps.Metro.Controls;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ValtaDex.Properties;

namespace Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for PM_AboutBox.xaml
    /// </summary>
    public partial class PM_AboutBox : MetroWindow
    {
        #region Attributes

        public string AssemblyTitle
        {
            get
            {
                return "GingerEx: Agile Test Automation";
            }
        }

        public string AssemblyVersion
        {
            get
            {
                // The entry assembly is the process's startup executable, which can differ from
                // the assembly that defines this window.
                var versionNumber = Assembly.GetEntryAssembly()?.GetName().Version;
                return versionNumber.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                return "Rebranded from Ginger";
            }
        }

        public string AssemblyProduct
        {
            get
            {
                return "GingerEx: Agile Test Automation";
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                return ValtaDex.Properties.Resources.CopyRight;
            }
        }

        /// <summary>
        /// Reads the company from the executing assembly, while the version above reads from the
        /// entry assembly, so the two can come from different assemblies.
        /// </summary>
        public string AssemblyCompany
        {
            get
            {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion Attributes

        public PM_AboutBox()
        {
            InitializeComponent();
            this.Title = String.Format("About {0}", AssemblyTitle);
            this.labelProductName.Text = AssemblyProduct;
            this.labelVersion.Text = String.Format("Version {0}", AssemblyVersion);

            DesktopBridge.Helpers d = new DesktopBridge.Helpers();
            if (d.IsRunningAsUwp())
            {
                this.labelVersion.Text += " Microsoft Store";
            }
            this.labelCopyright.Text = AssemblyCopyright;
            this.labelCompanyName.Text = AssemblyCompany;
            this.textBoxDescription.Text = AssemblyDescription;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
