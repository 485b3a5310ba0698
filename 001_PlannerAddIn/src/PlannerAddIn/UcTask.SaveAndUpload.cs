/*
 * Handles the task window's Save and upload-attachment buttons. Saving shows the progress bar and
 * calls Save; on an exception it hides the bar and logs the error. Uploading lets the user pick
 * one file, uploads it for the selected plan's group, and then either adds the returned name and
 * web address to the window's attachment list or shows an error box.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using PlannerAddIn.Consent;
using Plan = PlannerAddIn.Consent.Plan;
using Task = System.Threading.Tasks.Task;
using static PlannerLib.Consent.GraphApi;

namespace PlannerAddIn
{
    /// <summary>
    /// Interaction logic for a task
    /// </summary>
    public partial class UcTask : MetroWindow
    {
        /// <summary>
        /// Saves the form
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProgressBar(true);

                Save();
            }
            catch (Exception ex)
            {
                ShowProgressBar(false);

                Log.Error(ex);
            }
        }

        /// <summary>
        /// Saves the attachment into OneDrive
        /// </summary>
        private async void btnUploadAttachment_Click(object sender, RoutedEventArgs e)
        {
            // Opening the attachment
            var ofd = new OpenFileDialog
            {
                Multiselect = false,
            };
            var result = ofd.ShowDialog();

            // ShowDialog returns a nullable bool, so only an explicit true, meaning a file was
            // picked and confirmed, goes on to the upload.
            if (result == true)
            {
                ShowProgressBar(true);

                Log.Info(ofd.FileName);

                {
                    var taskId = taskVM.CurrentTw.Id;

                    // The file is uploaded to the group that owns the plan chosen in the plans
                    // drop-down.
                    var groupid = (ddbtnPlans.SelectedItem as Plan).GroupId;

                    var attachResult = UploadAttachment(groupid, ofd.FileName);

                    if (attachResult != null)
                    {
                        // The add runs through the window's dispatcher at Send priority, so the
                        // list changes on the UI thread.
                        await Task.Run(() => Dispatcher.Invoke(() =>
                        {
                            _allAttachments.Add(new TaskAttachment()
                            {
                                Name = attachResult.Name,
                                Address = attachResult.WebUrl
                            });
                        }, System.Windows.Threading.DispatcherPriority.Send));
                    }
                    else
                        System.Windows.MessageBox.Show("Received empty response from server", "Error",
                                           MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    ShowProgressBar(false);
                }
            }
        }
    }
}
