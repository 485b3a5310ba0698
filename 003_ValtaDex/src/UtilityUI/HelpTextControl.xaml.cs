using ElreVan.Utilities;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI
{
    /// <summary>
    /// Interaction logic for HelpTextControl.xaml
    /// </summary>
    public partial class HelpTextControl : MetroWindow
    {
        public HelpTextControl(string path)
        {
            InitializeComponent();
            try
            {
                //Added to Fix help CHM content rendering issue
                string exeName = Process.GetCurrentProcess().MainModule.ModuleName;
                RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");
                // CreateSubKey opens the per-user key, creating it when absent; a null result
                // is skipped.
                if (registryKey != null)
                {
                    Object value = registryKey.GetValue(exeName);
                    // The value is compared as text, so a stored DWORD or string of 9000 both
                    // count as already set; anything else is overwritten.
                    if (value == null || value.ToString() != "9000")                
                        registryKey.SetValue(exeName, 9000, RegistryValueKind.DWord);                
                }

                // The same value is written under the 32-bit registry view used on 64-bit Windows.
                RegistryKey registryKey2 = Registry.CurrentUser.OpenSubKey(@"Software\Wow6432Node\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", true);
                if (registryKey2 != null)
                {
                    Object value = registryKey2.GetValue(exeName);
                    if (value == null || value.ToString() != "9000")                    
                        registryKey2.SetValue(exeName, 9000, RegistryValueKind.DWord);                    
                }

                wbBrowser.Navigate(path);
            }
            catch(Exception ex)
            {
                // Any failure, including lacking write access to the registry, is logged and the window
                // stays open without navigating.
                Tracer.LogException(ex);
            }            
        }
    }
}
