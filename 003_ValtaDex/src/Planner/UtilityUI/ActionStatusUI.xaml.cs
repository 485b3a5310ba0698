/*
 * Lists running and finished actions from the shared PlannerActionUtil.ActionStatusModel. Each
 * row's buttons take their ActionData from the button's DataContext and act on it by JobId.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for ActionStatusUI.xaml
    /// </summary>
    public partial class ActionStatusUI : UserControl
    {
        public ActionStatusUI()
        {
            InitializeComponent();
            DataContext = PlannerActionUtil.ActionStatusModel;
        }

        private void btViewResult_Click(object sender, RoutedEventArgs e)
        {
            ActionData aData = (ActionData)((Button)sender).DataContext;
            // Without result data there is nothing to show, so a message box appears instead of
            // the result window.
            if(aData.ResultData != null)
            {
                ActionResultUI resultUI = new ActionResultUI(aData);
                // The window opens modally, which blocks this control until it is closed.
                resultUI.ShowDialog();
            }
            else
            {
                MessageBox.Show("Data not available!", "Information!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btStop_Click(object sender, RoutedEventArgs e)
        {
            ActionData aData = (ActionData)((Button)sender).DataContext;
            // Stopping and removing both go through the shared model, so every view bound to it
            // sees the change.
            PlannerActionUtil.ActionStatusModel.StopActionProcess(aData.JobId);
        }

        private void btCloseResult_Click(object sender, RoutedEventArgs e)
        {
            ActionData aData = (ActionData)((Button)sender).DataContext;
            PlannerActionUtil.ActionStatusModel.RemoveActionData(aData.JobId);
        }
    }
}
