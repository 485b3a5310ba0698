/*
 * Shows and edits the advanced settings, namely the log level and the thread count. Opening the
 * window first syncs the saved log level with the tracer's current one. Save writes the edited
 * values back and reapplies the log level.
 */
using GingerEx.Settings;
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.UtilityUI
{
    public partial class AdvancedSettingsWin : MetroWindow
    {
        AdvancedSettings advSettings;

        public AdvancedSettingsWin()
        {
            InitializeComponent();
            advSettings = AdvancedSettings.Load();

            // The stored level is replaced by the one the tracer is using now, so the combo box
            // shows the live value.
            advSettings.DebugLevel = AdvancedSettings.GetTracerLogLevel();
            AdvancedSettings.Save(advSettings);
            InitializeData();
        }

        private void InitializeData()
        {
            cbLogLevel.Text = advSettings.DebugLevel.ToString();
            nuNoOfThread.Value = advSettings.NoOfThreads;
            SetSyncDetails();
        }

        private void SetSyncDetails()
        {
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {       
            // The combo box text must match a LogLevel member name, or Enum.Parse throws.
            advSettings.DebugLevel = (LogLevel)Enum.Parse(typeof(LogLevel), cbLogLevel.Text);
            if (nuNoOfThread.Value != null)
                advSettings.NoOfThreads = Int32.Parse(nuNoOfThread.Value.ToString());
            AdvancedSettings.Save(advSettings);
            AdvancedSettings.SetTracerLogLevel();
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
