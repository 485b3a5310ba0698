using ElreVan.Utilities;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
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
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main", true);
                // OpenSubKey returns null when the key is absent, so a missing key is skipped
                // rather than created.
                if (registryKey != null)
                {
                    Object value = registryKey.GetValue("FEATURE_BROWSER_EMULATION");
                    // The value is compared as text, so a stored DWORD or string of 9000 both
                    // count as already set; anything else is overwritten.
                    if (value == null || value.ToString() != "9000")                
                        registryKey.SetValue("FEATURE_BROWSER_EMULATION", 9000, RegistryValueKind.DWord);                
                }

                // The same value is written under the 32-bit registry view used on 64-bit Windows.
                RegistryKey registryKey2 = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Internet Explorer\Main", true);
                if (registryKey2 != null)
                {
                    Object value = registryKey2.GetValue("FEATURE_BROWSER_EMULATION");
                    if (value == null || value.ToString() != "9000")                    
                        registryKey2.SetValue("FEATURE_BROWSER_EMULATION", 9000, RegistryValueKind.DWord);                    
                }

                wbBrowser.Navigate(path);
            }
            catch(Exception ex)
            {
                // Any failure, including lacking write access to HKLM, is logged and the window
                // stays open without navigating.
                Tracer.LogException(ex);
            }            
        }
    }
}
