/*
 * Shows a Planner task's details in a window bound to a TaskDetailViewModel, loading the task when
 * the window loads. Checklist edits are sent to Microsoft Graph: a committed row edit or a Delete
 * command builds a PlannerTaskDetails patch holding only the affected item. That patch goes
 * through GraphApi.UpdateTaskDetails, the returned details are stored on the view model, and
 * CheckLists is rebuilt from them.
 */
using Microsoft.Graph;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



namespace PlannerLib.UI
{
    /// <summary>
    /// Interaction logic for TaskDetailView.xaml
    /// </summary>
    public partial class TaskDetailView : Window
    {
        TaskDetailViewModel etvm;
        public TaskDetailView()
        {
            InitializeComponent();
            this.DataContext = etvm = new TaskDetailViewModel();
        }

        /// <summary>
        /// Reads and writes the view model's TaskId; the window keeps no copy of its own.
        /// </summary>
        public string TaskId { get => etvm.TaskId; set => etvm.TaskId = value; }

        async private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await etvm.LoadTask();
        }

        private void btnCklistPromote_Click(object sender, RoutedEventArgs e)
        {
        }

        async private void DataGrid_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                var selectedItem = dgEx.SelectedItem as ChecklistItem;
                PlannerTaskDetails ptd = new PlannerTaskDetails() { Checklist = new PlannerChecklistItems() };
                // A null Id marks a row added in the grid, so it goes in as a new checklist item.
                // A row with an Id is patched under that key with its edited title and checked
                // state.
                if(selectedItem.Id == null)
                {
                    ptd.Checklist.AddChecklistItem(selectedItem.Title);
                }
                else
                {
                    ptd.Checklist.AdditionalData.Add(selectedItem.Id, new PlannerChecklistItem() { Title = selectedItem.Title, IsChecked
                    = selectedItem.IsCompleted});
                }
                etvm.currentTaskDetails = Consent.GraphApi.UpdateTaskDetails(etvm.currentTaskDetails, ptd);
                // Rebuilds the rows from the returned checklist, taking each entry's key as its Id
                // so later edits and deletes can address it.
                etvm.CheckLists = etvm.currentTaskDetails.Checklist.Select(kv => new ChecklistItem() { Title = kv.Value.Title, IsCompleted = kv.Value.IsChecked.Value, Id = kv.Key }).ToList();
            }
        }

        async private void DataGrid_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((ApplicationCommands.Delete == e.Command))
            {
                PlannerTaskDetails ptd = new PlannerTaskDetails() { Checklist = new PlannerChecklistItems() };
                var selectedItem = dgEx.SelectedItem as ChecklistItem;
                if (selectedItem.Id != null)
                {
                    // A null value under the item's Id asks for that checklist item to be removed.
                    // A row without an Id adds nothing, so an empty patch is sent and the list is
                    // still refreshed.
                    ptd.Checklist.AdditionalData.Add(selectedItem.Id, null);
                }
                etvm.currentTaskDetails = Consent.GraphApi.UpdateTaskDetails(etvm.currentTaskDetails, ptd);
                etvm.CheckLists = etvm.currentTaskDetails.Checklist.Select(kv => new ChecklistItem() { Title = kv.Value.Title, IsCompleted = kv.Value.IsChecked.Value, Id = kv.Key }).ToList();
            }
        }

        private void btnCklistDelete_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
