/*
 * Reads task rows out of a Telerik grid's DataRowView items into TaskInfo objects and keeps them
 * as an unedited snapshot. It hands clones of those tasks to the view through a BulkEditTaskModel
 * set as DataContext. Later it compares snapshot and clones to build one dictionary of changed
 * columns per task. InitializeTaskDetails has to run before FindChangedTasks returns anything,
 * because AllTaks starts empty and BulkEditModel is only created there. The remaining handlers
 * manage editing in a checklist DataGrid and hover popups inside grid cells.
 */
using Microsoft.Graph;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using PlannerLib.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace ValtaDex.Planner
{
    public partial class BulkEditTask : UserControl
    {
        /// <summary>
        /// Created in InitializeTaskDetails; its AllTasks holds the clones the view edits, matched
        /// back to AllTaks by TaskId.
        /// </summary>
        BulkEditTaskModel BulkEditModel { get; set; }
        /// <summary>
        /// Registered with no metadata, so the value starts as null until something sets it.
        /// </summary>
        public static readonly DependencyProperty BulkEditResultProperty = DependencyProperty.Register(nameof(BulkEditResult), typeof(object), typeof(BulkEditTask));
        /// <summary>The bulk edit's outcome as the report viewer binds it.</summary>
        public object BulkEditResult { get => GetValue(BulkEditResultProperty); set => SetValue(BulkEditResultProperty, value); }
        /// <summary>
        /// Snapshot of tasks as read from the grid; FindChangedTasks treats these as the "before"
        /// values.
        /// </summary>
        List<TaskInfo> AllTaks;
        
        public BulkEditTask()
        {
            AllTaks = new List<TaskInfo>();
            InitializeComponent(); 
            this.dgvEditTask.IsLocalizationLanguageRespected = false;
        }

        public void InitializeTaskDetails(RadGridView dataGrid)
        {
            // A fresh model on each call, so calling again discards any edits made against the
            // previous one.
            BulkEditModel = new BulkEditTaskModel();

            AllTaks = GetTasks(dataGrid);

            // The view binds to what Clone returns, while AllTaks keeps the objects GetTasks built
            // for comparison.
            BulkEditModel.AllTasks = new ObservableCollection<TaskInfo>(AllTaks.Select(x => x.Clone()));
            List<string> attachments = BulkEditModel.AllTasks.Select(a => a.PlanId).ToList();

            // Set after AllTasks is filled, so bindings resolve against the complete collection.
            this.DataContext = BulkEditModel;
        }


        /// <summary>
        /// Each item is cast to DataRowView, and columns are read by header text, so a
        /// non-DataRowView item or a missing column throws instead of being skipped.
        /// </summary>
        private List<TaskInfo> GetTasks(RadGridView dataGrid)
        {
            var cols = dataGrid.Columns;

            string dueDate = "Due Date";
            string startDate = "Start Date";
            string taskTitle = "Task Title";
            string taskId = "Task ID";
            string progress = "Progress";
            string assignedTo = "Assigned To";
            string checklist = "Checklist";
            string planId = "Plan ID";

            List<TaskInfo> AllTasks = new List<TaskInfo>();

            foreach (DataRowView obj in dataGrid.Items)
            {
                // Rows with no Task ID are not tasks and produce no TaskInfo.
                if (!(obj[taskId] is System.DBNull))
                {
                    // DBNull.ToString() yields an empty string, so a null Progress becomes ""
                    // rather than throwing.
                    string prgress = obj[progress].ToString();
                    var plan = obj["Plan"];
                    var bucket = obj["Bucket"];
                    var assignedUser = obj[assignedTo];
                    var desc = obj["Description"];
                    var list = obj[checklist];

                    // Optional columns map DBNull to "" explicitly; Title, TaskId and PlanId rely
                    // on ToString, which also gives "" for DBNull.
                    TaskInfo task = new TaskInfo()
                    {
                        Plan = plan is DBNull ? "" : plan.ToString(),
                        Bucket = bucket is DBNull ? "" : bucket.ToString(),
                        AssignedTo = assignedUser is DBNull ? "" : assignedUser.ToString(),
                        Title = obj[taskTitle].ToString(),
                        Progress = prgress,
                        TaskId = obj[taskId].ToString(),
                        PlanId = obj[planId].ToString(),
                        Description = desc is DBNull ? "" : desc.ToString(),
                        Checklist = list is DBNull ? "" : list.ToString()
                    };


                    // For a DBNull checklist this passes "", which splits into nothing and yields
                    // an empty list.
                    List<CheckListItem> checklistItems = GetChecklist(list.ToString());

                    // GetChecklist gives every item a non-empty Guid Id, so this check always
                    // passes and every task ends with exactly one blank item.
                    if (!checklistItems.Any(a => string.IsNullOrEmpty(a.Id) && string.IsNullOrEmpty(a.Title)))
                    {
                        checklistItems.Add(new CheckListItem());
                    }

                    task.ChecklistItems = checklistItems;



                    // Only the date part is kept; the cast assumes the column holds DateTime
                    // values.
                    if (!(obj[startDate] is System.DBNull))
                    {
                        task.StartDate = ((DateTime)obj[startDate]).Date;
                    }
                    if (!(obj[dueDate] is System.DBNull))
                    {
                        task.DueDate = ((DateTime)obj[dueDate]).Date;
                    }

                    AllTasks.Add(task);
                }
            }

            return AllTasks;
        }

        /// <summary>
        /// Parses a cell like "Call vendor,:Yes-Draft memo" into items: "-" separates items, then
        /// the first comma-separated value is the title and the second, with colons removed and
        /// lowercased, marks completion only when it equals "yes". A hyphen inside a title splits
        /// it into two items.
        /// </summary>
        private static List<CheckListItem> GetChecklist(string checklist)
        {
            List<CheckListItem> allChecklist = new List<CheckListItem>();
            try
            {
                var tasksAssignedUsers = string.Empty;
                // RemoveEmptyEntries means "a--b" gives two pieces, not an empty third one.
                var tasks = checklist.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                if (tasks != null && tasks.Count() > 0)
                {
                    foreach (var taskStr in tasks)
                    {
                        List<string> taskInfo = PlannerAddIn.BE.Common.GetCommaSeperatedValues(taskStr);
                        // A piece whose first value is empty is dropped.
                        if (taskInfo.Count > 0 && !string.IsNullOrEmpty(taskInfo[0]))
                        {
                            CheckListItem checklistTemp = new CheckListItem()
                            {
                                Title = taskInfo[0],
                                IsCompleted = (taskInfo.Count > 1) && !string.IsNullOrEmpty(taskInfo[1]) ? taskInfo[1].Replace(":", string.Empty).ToLower().Equals("yes") : false
                            };
                            checklistTemp.Id = Guid.NewGuid().ToString();//ALl checklist items written in one cell are being added on one by one row on grid, to differentiate between them it is required
                            allChecklist.Add(checklistTemp);
                        }
                    }
                    return allChecklist;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null input, is logged, and the items parsed so far
                // are returned.
                ElreVan.Utilities.Tracer.LogException(ex);
            }
            return allChecklist;
        }

        private void listCkList_RowEditEnding(object sender, System.Windows.Controls.DataGridRowEditEndingEventArgs e)
        {
            var editAction = e.EditAction;
        }

        /// <summary>
        /// Only a cell whose exact type is DataGridCell is handled; a derived cell type fails the
        /// GetType check.
        /// </summary>
        private void listCkList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                var cell = e.OriginalSource as DataGridCell;

                // In the second column the key starts editing, and the cell's first TextBox gets
                // its text selected and focus, so the typed key replaces the old text.
                if (cell?.Column.DisplayIndex == 1)
                {
                    (sender as DataGrid).BeginEdit(e);

                    var sw = FindVisualChild<TextBox>(cell);
                    if ((sw != null) && (!sw.IsFocused))
                    {
                        sw.SelectAll();
                        sw.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of type T, or null when
        /// none exists; the start object itself is never returned.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is T)
                    return (T)child;

                var childOfChild = FindVisualChild<T>(child);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }


        /// <summary>
        /// Returns one dictionary per edited task, in the columns PlannerManager.UpdateTasks reads.
        /// Plan, task and bucket names are always present. Changed fields, plan and task ids are
        /// added only when something differs. Tasks missing from the model are skipped.
        /// </summary>
        public List<Dictionary<string, string>> FindChangedTasks()
        {
            List<Dictionary<string, string>> updatedTasks = new List<Dictionary<string, string>>();

            foreach (TaskInfo oldTask in AllTaks)
            {
                // Clones keep their TaskId, so each snapshot task finds its edited copy; a task
                // absent from the model is skipped.
                TaskInfo newTask = BulkEditModel.AllTasks.FirstOrDefault(a => a.TaskId.Equals(oldTask.TaskId));
                if (newTask != null)
                {
                    Dictionary<string, string> updatedTask = new Dictionary<string, string>();

                    // These three names go into every dictionary, but the dictionary is only
                    // returned when some field changed.
                    updatedTask[Constants_Headers.PlanHeader] = newTask.Plan;
                    updatedTask[Constants_Headers.TaskHeader] = newTask.Title;
                    updatedTask[Constants_Headers.BucketHeader] = newTask.Bucket;

                    bool taskEdited = false;
                    if (!oldTask.Title.Equals(newTask.Title))
                    {
                        taskEdited = true;
                    }

                    // The change is detected on the bucket name, but the id written is the new
                    // BucketId.
                    if (!oldTask.Bucket.Equals(newTask.Bucket))
                    {
                        taskEdited = true;
                        updatedTask[Constants_Headers.BucketIdHeader] = newTask.BucketId;
                    }

                    if (!oldTask.Progress.Equals(newTask.Progress))
                    {
                        taskEdited = true;
                        updatedTask["Progress"] = newTask.Progress;
                    }

                    // Nullable Equals treats two nulls as equal. A cleared date is written as an
                    // empty string, and a set date in the current culture's short format.
                    if (!oldTask.StartDate.Equals(newTask.StartDate))
                    {
                        taskEdited = true;
                        updatedTask[Constants_Headers.StartDateHeader] = newTask.StartDate.HasValue ? newTask.StartDate.Value.ToShortDateString() : string.Empty;
                    }

                    if (!oldTask.DueDate.Equals(newTask.DueDate))
                    {
                        taskEdited = true;
                        updatedTask[Constants_Headers.DueDateHeader] = newTask.DueDate.HasValue ? newTask.DueDate.Value.ToShortDateString() : string.Empty;
                    }
                    if (!oldTask.Description.Equals(newTask.Description))
                    {
                        taskEdited = true;
                        updatedTask["Description"] = newTask.Description;
                    }


                    // Compares assignees both ways against the old " ; "-separated text, matching
                    // each entry by display name or id. Example: old "Ann ; Bob" and new users
                    // [Ann] leave Bob unmatched in the first pass. Any mismatch writes both the
                    // text and the ";"-joined ids.
                    if (newTask.assignedUsers != null)
                    {
                        List<string> oldpassiyned = oldTask.AssignedTo.Split(new string[] { " ; " }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        foreach (string user in oldpassiyned)
                        {

                            UserWrapper userObj = newTask.assignedUsers.FirstOrDefault(a => a.DisplayName.Equals(user) || a.Id.Equals(user));
                            if (userObj == null)
                            {
                                taskEdited = true;
                                updatedTask["AssignedTo"] = newTask.AssignedTo;
                                updatedTask[Constants_Headers.AssignToIdHeader] = String.Join(";", newTask.assignedUsers.Select(a => a.Id).ToList());
                                break;
                            }
                        }
                        // The reverse pass, which finds newly added users, only runs when the
                        // first pass found no removed user.
                        if (!updatedTask.ContainsKey("AssignedTo"))
                        {
                            foreach (var userObj in newTask.assignedUsers)
                            {
                                string user = oldpassiyned.FirstOrDefault(a => userObj.DisplayName.Equals(a) || userObj.Id.Equals(a));
                                if (user == null)
                                {
                                    taskEdited = true;
                                    updatedTask["AssignedTo"] = newTask.AssignedTo;
                                    updatedTask[Constants_Headers.AssignToIdHeader] = String.Join(";", newTask.assignedUsers.Select(a => a.Id).ToList());
                                    break;
                                }
                            }
                        }

                    }
                    // This text check also runs when assignedUsers is null. On its own it sets
                    // AssignedTo but not the assignees' ids.
                    if (!oldTask.AssignedTo.Equals(newTask.AssignedTo))
                    {
                        taskEdited = true;
                        updatedTask["AssignedTo"] = newTask.AssignedTo;
                    }
                    // The checklist is compared as a whole serialized string, not item by item.
                    if (!oldTask.Checklist.Equals(newTask.Checklist))
                    {
                        taskEdited = true;
                        updatedTask["Checklist"] = newTask.Checklist;
                    }

                    // Plan and task ids are added only here, so unchanged tasks are never
                    // returned.
                    if (taskEdited)
                    {
                        updatedTask[Constants_Headers.PlanIdHeader] = newTask.PlanId;
                        updatedTask[Constants_Headers.TaskIdHeader] = newTask.TaskId;
                        updatedTasks.Add(updatedTask);
                    }
                }
            }
            return updatedTasks;
        }


        /// <summary>
        /// When the pointer leaves the popup, it closes, and a cell still in edit mode commits so
        /// the value chosen in the popup is kept.
        /// </summary>
        private void editPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            // HOVER END
            Popup agoItemsPopup = (Popup)sender;
            agoItemsPopup.IsOpen = false;
            GridViewCell gridCell = agoItemsPopup.ParentOfType<GridViewCell>();
            if (gridCell != null && gridCell.IsInEditMode)
            {
                gridCell.CommitEdit();
            }
        }

        private void editGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // HOVER BEGIN
            Popup popup = FindVisualChild<Popup>((Grid)sender);
            if (popup != null)
            {
                popup.IsOpen = true;
            }
        }

        private void editGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // HOVER END
            Popup popup = FindVisualChild<Popup>((Grid)sender);

            if (popup != null)
            {
                if (popup.IsOpen)
                {
                    // Leaving the grid for the popup itself keeps it open; the popup's own
                    // MouseLeave then closes it.
                    if (!popup.IsMouseOver)
                    {
                        popup.IsOpen = false;
                    }
                }
            }
        }
    }


    /// <summary>
    /// View model bound as DataContext: the editable task clones plus the choices offered for
    /// Progress.
    /// </summary>
    public class BulkEditTaskModel : PlannerLib.UI.ViewModelBase
    {
        public ObservableCollection<TaskInfo> AllTasks { get; set; }

        Dictionary<string, string> progressItems;
        public Dictionary<string, string> ProgressItems
        {
            get
            {
                // The constructor guarantees a non-null dictionary, so the first read fills it;
                // keys and values are identical display strings.
                if (progressItems.Keys.Count == 0)
                {
                    progressItems = new Dictionary<string, string>();
                    progressItems["Not Started"] = "Not Started";
                    progressItems["In progress"] = "In progress";
                    progressItems["Completed"] = "Completed";
                }
                return progressItems;
            }
        }

        public BulkEditTaskModel()
        {
            progressItems = new Dictionary<string, string>();
        }
    }

}
