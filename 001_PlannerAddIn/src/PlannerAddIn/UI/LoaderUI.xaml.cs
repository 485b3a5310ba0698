/*
 * Shows a window while a given Action runs on a BackgroundWorker that the constructor starts at
 * once, and closes the window when the action ends. An exception from the action reaches
 * RunWorkerCompleted as e.Error and is shown in a message box before closing. A non-empty message
 * argument is put into tbMsg.
 */
using System;
using System.Windows;

namespace PlannerAddIn.UI
{
    /// <summary>
    /// Interaction logic for LoaderUI.xaml
    /// </summary>
    public partial class LoaderUI : MahApps.Metro.Controls.MetroWindow
    {
        Action Action;
        System.ComponentModel.BackgroundWorker bgw1;

        public LoaderUI(Action method, string message = null)
        {
            InitializeComponent();

            Action = method;

            bgw1 = new System.ComponentModel.BackgroundWorker();
            bgw1.DoWork += new System.ComponentModel.DoWorkEventHandler(Bgw1_DoWork);
            bgw1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(Bgw1_RunWorkerCompleted);
            // The worker starts during construction, before the message text is set and before the
            // window is shown.
            bgw1.RunWorkerAsync();
            bgw1.WorkerSupportsCancellation = true;

            if (!string.IsNullOrEmpty(message))
            {
                this.tbMsg.Text = message;
            }

        }

        private void Bgw1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Rethrowing lets BackgroundWorker catch the exception and pass it to
            // Bgw1_RunWorkerCompleted as e.Error.
            try
            {
                Action.Invoke();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Bgw1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending, which the action cannot see, so the
            // action keeps running on its thread while the window closes.
            bgw1.CancelAsync();
            this.Close();
        }
    }
}
