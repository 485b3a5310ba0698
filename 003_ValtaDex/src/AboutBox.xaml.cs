using System;
using System.Reflection;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using ValtaDex.Properties;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : MetroWindow
    {
        #region Attributes

        /// <summary>
        /// Returns the same resource string as AssemblyProduct, so the window title and product
        /// label show the same text.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                return Properties.Resources.GingerExTitle;
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                return Properties.Resources.GingerExDescription;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                return Properties.Resources.GingerExTitle;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                return Properties.Resources.CopyRight;
            }
        }

        /// <summary>
        /// This is the only property here that reads an attribute. The false argument skips
        /// inherited attributes, and only the first match is used.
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

        public AboutBox()
        {
            InitializeComponent();

            // Produces a title such as "About X", where X is the resource title.
            this.Title = String.Format("About {0}", AssemblyTitle);
            this.labelProductName.Text = AssemblyProduct;
            this.labelVersion.Text = String.Format("Version {0}", AssemblyVersion);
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
