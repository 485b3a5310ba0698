/*
 * Shows planner task rows picked in a grid as an editable Telerik Gantt chart, where the user can
 * filter, group and choose columns, and sends edited tasks back through an action window. The
 * constructor reads the rows into AllTasks, which serves as the baseline. UpdateGanttChart filters
 * that baseline by the radio buttons and clones the matches. It can nest the clones under group
 * rows via GroupTasksByColumn, then binds them in a new GanttViewModel. Edits touch only the
 * clones: FindChanges compares each edited clone with its AllTasks entry by TaskId and keeps
 * TaskChangeInfo records. UpdateTaskChanges, run on Save or on closing, offers to send those
 * records, copies returned results into AllTasks and rebuilds the chart.
 */
using GingerEx;
using GingerEx.Database;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.Reports.Planner;
using ValtaDex.UtilityUI;
using MahApps.Metro.Controls;
using PlannerAddIn.BE;
using PlannerAddIn.Consent;
using static PlannerLib.UI.UIUtil;
using PlannerLib.UI.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Scheduling;
using Window = System.Windows.Window;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for GanttChart.xaml
    /// </summary>
    public partial class GanttChart : MetroWindow
    {
        /// <summary>
        /// Baseline tasks as read from the grid. The chart only ever shows clones of these, so a
        /// clone that differs from its entry here has been edited; entries change only after a save
        /// or a double-click edit.
        /// </summary>
        private List<MyGanttTask> AllTasks = new List<MyGanttTask>();
        /// <summary>
        /// Chart clones for which a TaskEditing event has arrived without its TaskEdited yet;
        /// cleared on every chart rebuild and on save.
        /// </summary>
        private List<MyGanttTask> Tasks_Editing = new List<MyGanttTask>();
        /// <summary>
        /// At most one record per TaskId, holding only the fields that differ from the baseline;
        /// the whole list is the argument of the update action.
        /// </summary>
        private List<TaskChangeInfo> Task_Changes = new List<TaskChangeInfo>();
        private GingerEx.Settings.ScopeConfig Scope;
        private GanttViewModel ganttViewModel;
        /// <summary>
        /// Column definitions taken out of the chart, held so UpdateColumns can put them back by
        /// their header text.
        /// </summary>
        private List<Telerik.Windows.Controls.GanttView.ColumnDefinition> _removedColumns = new List<Telerik.Windows.Controls.GanttView.ColumnDefinition>();

        /// <summary>
        /// The pick lists must be filled before UpdateColumns and UpdateGanttChart read them, and
        /// the task filter must be chosen before the first chart build.
        /// </summary>
        public GanttChart(ScopeConfig scope,
                          RadGridView dataGrid)
        {
            try
            {
                // Makes WPF format dates by the current culture. OverrideMetadata throws if
                // FrameworkElement's language metadata was already overridden in this process, as
                // on a second chart window, so the failure is ignored.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
            catch { }
            InitializeComponent();
            Scope = scope;
            SetColumnValues();
            SetGroupByValues();
            AllTasks = GetTasks(dataGrid);
            if (AllTasks.Count > 0)
            {
                UpdateColumns();
                // With no task having both dates, the both-dates filter would be empty, so the
                // start-only filter is checked if any task lacks an end, else the due-only one.
                if (!AllTasks.Where(x => !x.IsNoStart && !x.IsNoEnd).Any())
                {
                    if (AllTasks.Where(x => x.IsNoEnd).Any())
                    {
                        rbTasks_Start.IsChecked = true;
                    }
                    else if (AllTasks.Where(x => x.IsNoStart).Any())
                    {
                        rbTasks_End.IsChecked = true;
                    }
                }
                UpdateGanttChart();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Selected Tasks contain incomplete information to generate Gantt Chart.", "Ginger", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                // The message box shows during construction, before the window exists on screen,
                // so closing waits until the window has rendered.
                this.ContentRendered += (s, e) => { Close(); };
            }
        }

        /// <summary>
        /// Keeps only rows with a TaskId, a Title and at least one of start or due date; every date
        /// is cut to its day, and one-day tasks end at 23:00 so their bars have width.
        /// </summary>
        private List<MyGanttTask> GetTasks(RadGridView dataGrid)
        {
            var columns = dataGrid.Columns;
            string startDate = "StartDateTime", dueDate = "DueDateTime", title = "Title", progress = "PercentCompleted", taskId = "TaskId", assignedTo = "AssignedToTaskBoardFormat";
            string bucketName = "BucketName", planName = "PlanTitle", planId = "PlanId", parentTask = "ParentTask", parentTaskId = "ParentTaskId";
            List<MyGanttTask> tasks = new List<MyGanttTask>();
            foreach (DataRowView drv in dataGrid.Items)
            {
                if ((!(drv[startDate] is DBNull) || !(drv[dueDate] is DBNull)) && ((!(drv[taskId] is DBNull) && !(drv[title] is DBNull))))
                {
                    // Progress is taken from the column's text: "Not started" gives 0, "Completed"
                    // gives 100 and any other text gives 50.
                    string progressValue = drv[progress].ToString();
                    MyGanttTask task = new MyGanttTask
                    {
                        Plan = (drv[planName] is DBNull ? "" : drv[planName].ToString()),
                        Bucket = (drv[bucketName] is DBNull ? "" : drv[bucketName].ToString()),
                        AssignedTo = (drv[assignedTo] is DBNull ? "" : drv[assignedTo].ToString()),
                        Title = drv[title].ToString(),
                        Progress = (progressValue.Equals("Not started", StringComparison.OrdinalIgnoreCase) ? 0 : (progressValue.Equals("Completed", StringComparison.OrdinalIgnoreCase) ? 100 : 50)),
                        TaskId = drv[taskId].ToString(),
                        PlanId = drv[planId].ToString(),
                        //Plan Task Grouping
                        ParentTask = (drv[parentTask] is DBNull ? "" : drv[parentTask].ToString()),
                        ParentTaskId = (drv[parentTaskId] is DBNull ? "" : drv[parentTaskId].ToString()),
                    };

                    // One date missing: both ends use the known day. A due date only, on day D,
                    // gives Start D 00:00, End D 23:00 and IsNoStart; FindChanges relies on these
                    // flags.
                    if (drv[startDate] is DBNull || drv[dueDate] is DBNull)
                    {
                        DateTime date;
                        if (!(drv[startDate] is DBNull))
                        {
                            date = ((DateTime)drv[startDate]).Date;
                        }
                        else
                        {
                            date = ((DateTime)drv[dueDate]).Date;
                        }
                        task.Start = date; task.End = date.AddHours(23.00);
                        if (drv[startDate] is DBNull)
                        {
                            task.IsNoStart = true;
                        }
                        else
                        {
                            task.IsNoEnd = true;
                        }
                    }
                    else
                    {
                        task.Start = ((DateTime)drv[startDate]).Date;
                        task.End = ((DateTime)drv[dueDate]).Date;
                        // Start and due on the same day would give a zero-length bar, so the end
                        // moves to 23:00 of that day.
                        if (task.Start == task.End)
                        {
                            task.End = task.End.Date.AddHours(23.00);
                        }
                    }

                    tasks.Add(task);
                }
            }
            return tasks;
        }

        // Handle Edits and Changes to chart
        #region Edit Tasks
        private void ganttView_TaskEdited(object sender, TaskEditedEventArgs e)
        {
            // e.Task is a chart clone, not the AllTasks entry; CheckChanges runs before it leaves
            // Tasks_Editing so RefreshControls sees the new state.
            MyGanttTask cTask = e.Task as MyGanttTask;
            CheckChanges(cTask);
            Tasks_Editing.Remove(cTask);
            RefreshControls();
        }

        private void ganttView_TaskEditing(object sender, TaskEditingEventArgs e)
        {
            Tasks_Editing.Add(e.Task as MyGanttTask);
            RefreshControls();
        }

        /// <summary>Opens the double-clicked task in the task window; what it saves shows in the chart.</summary>
        private void ganttView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MyGanttTask shown = ganttView.SelectedItem as MyGanttTask;
            // Maps the selected clone to its baseline entry by TaskId; nothing selected or a group
            // row, which has no matching TaskId, gives null.
            MyGanttTask loaded = AllTasks.FirstOrDefault(a => shown != null && a.TaskId == shown.TaskId);
            // A group row is no task.
            if (loaded == null)
                return;
            var actionSettings = new GingerEx.ExchAudit.ActionSettings { ActionName = "PlannerData", Feature = Feature.PlannerData, PSModule = PowershellModule.Planner };
            // Null means the task window was not saved, so nothing changes.
            var saved = PlannerAction.EditCurrentTask(Scope, actionSettings, loaded.PlanId, loaded.TaskId);
            if (saved == null)
                return;
            // Baseline and clone get the same saved values, so FindChanges sees no difference from
            // this edit and it is not sent a second time. A missing percentage or date keeps the
            // current value.
            foreach (MyGanttTask task in new[] { loaded, shown })
            {
                task.Title = saved.Title;
                task.Progress = saved.PercentComplete ?? task.Progress;
                task.Start = saved.StartDateTime?.DateTime.Date ?? task.Start;
                task.End = saved.DueDateTime?.DateTime.Date ?? task.End;
                // As loaded: a task of one day ends at 23:00, so that its bar has width.
                if (task.End == task.Start)
                    task.End = task.End.AddHours(23.00);
            }
        }

        /// <summary>
        /// A group row is summary-only, for example when its bar is dragged, so the check recurses
        /// through its children down to the real tasks.
        /// </summary>
        private void CheckChanges(MyGanttTask cTask)
        {
            if (!cTask.IsSummary)
            {
                FindChanges(cTask);
            }
            else
            {
                foreach (MyGanttTask task in cTask.Children.OfType<MyGanttTask>().ToList())
                {
                    CheckChanges(task);
                }
            }
        }

        /// <summary>
        /// Records how an edited clone differs from its baseline. Unchanged fields are marked as ""
        /// for Title, -1 for Progress and null for dates. An edit brought back to the baseline
        /// drops the task's record.
        /// </summary>
        private void FindChanges(MyGanttTask cTask)
        {
            if (!cTask.IsSummary)
            {
                // Tasks not found in the baseline are not tracked.
                MyGanttTask oTask = AllTasks.FirstOrDefault(a => a.TaskId.Equals(cTask.TaskId));
                if (oTask == null)
                {
                    return;
                }
                TaskChangeInfo task_change = Task_Changes.FirstOrDefault(a => a.TaskId.Equals(cTask.TaskId));

                //Check with initial tasks
                if (!oTask.Title.Equals(cTask.Title) || !oTask.Progress.Equals(cTask.Progress) || !oTask.Start.Equals(cTask.Start) || !oTask.End.Equals(cTask.End))
                {
                    if (task_change == null)
                    {
                        task_change = new TaskChangeInfo { TaskId = cTask.TaskId, PlanId = cTask.PlanId };
                        Task_Changes.Add(task_change);
                    }
                    task_change.Title = (oTask.Title.Equals(cTask.Title) ? "" : cTask.Title);
                    // Progress is cast to int, dropping any fraction; -1 is the no-change mark
                    // that UpdateTaskChanges tests.
                    task_change.Progress = (oTask.Progress.Equals(cTask.Progress) ? -1 : (int)cTask.Progress);
                    // A task that was loaded with one date shows a made-up date for the missing
                    // one. Any date change therefore sends both Start and Due together, so the
                    // service ends up with both set; dates moved back to the loaded ones are
                    // sent as unchanged.
                    if (oTask.IsNoStart || oTask.IsNoEnd)
                    {
                        if (!oTask.Start.Equals(cTask.Start) || !oTask.End.Equals(cTask.End))
                        {
                            task_change.StartDate = cTask.Start;
                            task_change.DueDate = cTask.End;
                        }
                        else
                        {
                            task_change.StartDate = null;
                            task_change.DueDate = null;
                        }
                    }
                    else
                    {
                        // For a task with both dates only the moved end is sent: moving just the
                        // due date from day 10 to day 12 sends DueDate 12 and StartDate null.
                        task_change.StartDate = (oTask.Start.Equals(cTask.Start) ? (DateTime?)null : (DateTime?)cTask.Start);
                        task_change.DueDate = (oTask.End.Equals(cTask.End) ? (DateTime?)null : (DateTime?)cTask.End);
                    }
                }
                else //No changes, except those which exist from previous edit.
                {

                    // Reached when the clone matches the baseline again, which removes the record
                    // an earlier edit made.
                    Task_Changes.Remove(task_change);
                }
            }
        }
        #endregion

        #region Update
        private void btnClosePopColumns_Click(object sender, RoutedEventArgs e)
        {
            popColumns.IsOpen = false;
        }

        private void btnClosePopGroupBy_Click(object sender, RoutedEventArgs e)
        {
            popGroupBy.IsOpen = false;
        }

        private void btnCloseVisibleRange_Click(object sender, RoutedEventArgs e)
        {
            popVisibleRange.IsOpen = false;
        }

        private void btnCloseCatView_Click(object sender, RoutedEventArgs e)
        {
            popCatView.IsOpen = false;
        }

        private void btnClosePopFilterBy_Click(object sender, RoutedEventArgs e)
        {
            popFilterBy.IsOpen = false;
        }

        private void btnRefreshChart_Click(object sender, RoutedEventArgs e)
        {
            // Columns are rebuilt first because they depend on the group-by picks; the chart
            // rebuild then clears any unsaved edits.
            UpdateColumns();
            UpdateGanttChart();
        }

        /// <summary>
        /// Filters: both dates; start only (IsNoEnd); due only (IsNoStart); or either date, which
        /// keeps every task GetTasks loaded, since no task there lacks both.
        /// </summary>
        private void UpdateGanttChart()
        {
            List<MyGanttTask> allTasks = new List<MyGanttTask>();
            if (rbTasks_Start_End.IsChecked.HasValue && rbTasks_Start_End.IsChecked.Value)
            {
                allTasks = AllTasks.Where(x => !x.IsNoStart && !x.IsNoEnd).ToList();
            }
            else if(rbTasks_Start.IsChecked.HasValue && rbTasks_Start.IsChecked.Value)
            {
                allTasks = AllTasks.Where(x => x.IsNoEnd).ToList();
            }
            else if (rbTasks_End.IsChecked.HasValue && rbTasks_End.IsChecked.Value)
            {
                allTasks = AllTasks.Where(x => x.IsNoStart).ToList();
            }
            else if (rbTasks_Start_Or_End.IsChecked.HasValue && rbTasks_Start_Or_End.IsChecked.Value)
            {
                allTasks = AllTasks.Where(x => !x.IsNoStart || !x.IsNoEnd).ToList();
            }
            if (allTasks.Count > 0)
            {
                //Find Column Set to be Grouped
                allTasks.Sort(new DateComparer());
                // Clones keep chart edits away from AllTasks, which stays the baseline for
                // FindChanges.
                ObservableCollection<MyGanttTask> allMyGanttTasks_Copy = new ObservableCollection<MyGanttTask>(allTasks.Select(x => x.Clone()));
                List<MyColumn> groupByValues = lvGroupBy.ItemsSource as List<MyColumn>;
                if (groupByValues.Where(a => a.IsSelected == true).Count() > 0)
                {
                    // The group-by list order gives the nesting: with Plan and Bucket picked, plan
                    // rows hold bucket rows that hold tasks.
                    allMyGanttTasks_Copy = GetGroupedTasks(allMyGanttTasks_Copy, groupByValues.Where(a => a.IsSelected == true).Select(a => a.PropertyName).ToList());
                }

                DateTime minDateRange = allMyGanttTasks_Copy.Min(a => a.Start);
                // The visible range runs from the earliest start to two months after the latest
                // end.
                DateTime maxDateRange = allMyGanttTasks_Copy.Max(a => a.End).AddMonths(2);

                ganttViewModel = new GanttViewModel();
                ganttViewModel.Tasks = allMyGanttTasks_Copy;
                ganttViewModel.VisibleRange = new DateRange(minDateRange, maxDateRange);
                myGrid.DataContext = ganttViewModel;
            }
            else
            {
                ganttViewModel = new GanttViewModel();
                myGrid.DataContext = ganttViewModel;
                System.Windows.Forms.MessageBox.Show("There are no tasks present in the Filtered Criteria.", "Ginger", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
            // The new clones equal the baseline, so any earlier change records and open edits no
            // longer apply and are dropped.
            Task_Changes = new List<TaskChangeInfo>();
            Tasks_Editing = new List<MyGanttTask>();
            RefreshControls();
        }
        #endregion

        #region For Columns and Group By

        /// <summary>
        /// Moves every column into _removedColumns, then puts back, in pick-list order, each picked
        /// column that is not grouped on. With the default picks Plan, Title, Progress and Task Id,
        /// and Plan grouped, the chart shows Title, Progress and Task Id.
        /// </summary>
        private void UpdateColumns()
        {
            List<MyColumn> mcolumns = lvColumns.ItemsSource as List<MyColumn>;
            for (int columnIndex = ganttView.Columns.Count - 1; columnIndex >= 0; columnIndex--)
            {
                Telerik.Windows.Controls.GanttView.ColumnDefinitionBase column = ganttView.Columns[columnIndex];
                _removedColumns.Add(column as Telerik.Windows.Controls.GanttView.ColumnDefinition);
                ganttView.Columns.Remove(column);
            }
            List<string> groupby = (lvGroupBy.ItemsSource as List<MyColumn>).Where(a => a.IsSelected == true).Select(a => a.DisplayName).ToList();
            foreach (MyColumn mycolumn in mcolumns)
            {
                // Matching is by DisplayName against each column's Header text, so the two must
                // agree.
                if (mycolumn.IsSelected && !groupby.Contains(mycolumn.DisplayName) && !ColumnExists(mycolumn.DisplayName))
                {
                    ganttView.Columns.Add(CreateGanttColumn(mycolumn.DisplayName));
                }
            }
            RefreshGantt();
        }

        private void SetColumnValues()
        {
            List<MyColumn> mycolumns;
            // Title is the only entry with IsEnabled false; Start and End are the only entries
            // whose PropertyName differs from their DisplayName.
            mycolumns = new List<MyColumn>
            {
                new MyColumn { DisplayName = "Plan", PropertyName = "Plan", IsSelected = true, IsEnabled = true },
                new MyColumn { DisplayName = "Bucket", PropertyName = "Bucket", IsSelected = false, IsEnabled = true },
                new MyColumn { DisplayName = "Title", PropertyName = "Title", IsSelected = true, IsEnabled = false },
                new MyColumn { DisplayName = "Progress", PropertyName = "Progress", IsSelected = true, IsEnabled = true },
                new MyColumn { DisplayName = "Assigned To", PropertyName = "Assigned To", IsSelected = false, IsEnabled = true },
                new MyColumn { DisplayName = "Start Date", PropertyName = "Start", IsSelected = false, IsEnabled = true },
                new MyColumn { DisplayName = "Due Date", PropertyName = "End", IsSelected = false, IsEnabled = true },
                new MyColumn { DisplayName = "Task Id", PropertyName = "Task Id", IsSelected = true, IsEnabled = true },
                new MyColumn { DisplayName = "Parent Task Id", PropertyName = "Parent Task Id", IsSelected = false, IsEnabled = true }
            };
            lvColumns.ItemsSource = mycolumns;
        }

        private void SetGroupByValues()
        {
            List<MyColumn> mycolumns;
            // The default grouping is Plan, then Bucket. PropertyName values here are the keys
            // GetGroupKeys and GetGroupTasks test, and the list order is the nesting order.
            mycolumns = new List<MyColumn>
            {
                new MyColumn { DisplayName = "Plan", PropertyName = "Plan", IsSelected = true, IsEnabled = true },
                new MyColumn { DisplayName = "Bucket", PropertyName = "Bucket", IsSelected = true, IsEnabled = true },
                new MyColumn { DisplayName = "Assigned To", PropertyName = "Assigned To", IsSelected = false, IsEnabled = true },
                new MyColumn { DisplayName = "Parent Task Id", PropertyName = "Parent Task Id", IsSelected = false, IsEnabled = true }
            };
            lvGroupBy.ItemsSource = mycolumns;
        }

        private Telerik.Windows.Controls.GanttView.ColumnDefinition CreateGanttColumn(string mycolumn)
        {
            // Taking the definition out of _removedColumns means it is held either in the chart or
            // in the store, not both.
            Telerik.Windows.Controls.GanttView.ColumnDefinition column = _removedColumns.Where(a => a.Header.Equals(mycolumn)).FirstOrDefault();
            _removedColumns.Remove(column);
            return column;
        }

        /// <summary>
        /// Moves every chart column with this header into _removedColumns.
        /// </summary>
        private void RemoveColumn(string columnName)
        {
            for (int columnIndex = ganttView.Columns.Count - 1; columnIndex >= 0; columnIndex--)
            {
                Telerik.Windows.Controls.GanttView.ColumnDefinitionBase column = ganttView.Columns[columnIndex];
                if ((column.Header as string) == columnName)
                {
                    _removedColumns.Add(column as Telerik.Windows.Controls.GanttView.ColumnDefinition);
                    ganttView.Columns.Remove(column);
                }
            }
        }

        /// <summary>
        /// Compares headers as strings; a column with a non-string header never matches.
        /// </summary>
        private bool ColumnExists(string columnName)
        {
            for (int columnIndex = ganttView.Columns.Count - 1; columnIndex >= 0; columnIndex--)
            {
                Telerik.Windows.Controls.GanttView.ColumnDefinitionBase column = ganttView.Columns[columnIndex];
                if ((column.Header as string) == columnName)
                {
                    return true;
                }
            }
            return false;
        }

        private void RefreshGantt()
        {
            // Reapplying the template makes the column changes visible.
            var template = ganttView.Template;
            ganttView.Template = null;
            ganttView.Template = template;
        }
        #endregion

        #region General Methods

        private void RefreshControls()
        {
            // Change records win over open edits for the label; with neither, the save panel is
            // hidden.
            if(Task_Changes.Where(a=>a.IsChanged == true).Any())
            {
                pnlSave.Visibility = System.Windows.Visibility.Visible;
                lbEditTask.Text = "Tasks Changed";
            }
            else if (Tasks_Editing.Count > 0)
            {
                pnlSave.Visibility = System.Windows.Visibility.Visible;
                lbEditTask.Text = "Tasks Editing";
            }
            else
            {
                pnlSave.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        // ----- Logic to Group Tasks by ----
        private ObservableCollection<MyGanttTask> GetGroupedTasks(ObservableCollection<MyGanttTask> allTasks, List<string> groupBy)
        {
            // When grouping by parent id, tasks whose own TaskId is some task's ParentTaskId are
            // left out at leaf level, since their group row stands for them.
            List<string> parentTaskIds = new List<string>();
            if (groupBy.Contains("Parent Task Id"))
            {
                parentTaskIds = allTasks.Select(x => x.ParentTaskId).ToList();
            }
            return new ObservableCollection<MyGanttTask>(GroupTasksByColumn(groupBy.First(), groupBy, parentTaskIds, allTasks));
        }

        /// <summary>
        /// Recursive: each call groups tasks by one column and calls itself with the next column on
        /// each group's tasks; an empty column means leaf level, returning the tasks. Top-level
        /// group rows are returned, while deeper ones are attached to rootNode. For Plan then
        /// Bucket: plan row P, then bucket rows under P, then tasks under each bucket row.
        /// </summary>
        private List<MyGanttTask> GroupTasksByColumn(string column, List<string> groupBy, List<string> parentTaskIds, IEnumerable<MyGanttTask> tasks, MyGanttTask rootNode = null)
        {
            List<MyGanttTask> list = new List<MyGanttTask>();
            if (!string.IsNullOrEmpty(column))
            {
                int nextGroupIndex = groupBy.IndexOf(column) + 1;
                // After the last group column, nextColumn is "", which makes the next call the
                // leaf level.
                string nextColumn = groupBy.Count - 1 >= nextGroupIndex ? groupBy[nextGroupIndex] : "";
                foreach (string groupNode in GetGroupKeys(column, tasks))
                {
                    List<MyGanttTask> ts = GetGroupTasks(column, groupNode, tasks);
                    // Tasks with an empty key share one group titled "Not Scheduled" for Assigned
                    // To, "Not in a Task Group" for Parent Task Id and "Unknown" otherwise.
                    string grpTitle = (string.IsNullOrEmpty(groupNode) ? (column.Equals("Assigned To") ? "Not Scheduled" : (column.Equals("Parent Task Id") ? "Not in a Task Group" : "Unknown")) : groupNode);
                    // A group row takes the Plan of its enclosing group row, and when grouping by
                    // bucket it also takes its own title as Bucket.
                    MyGanttTask groupedTask = GetRootGanttTask(grpTitle, rootNode==null ? "" : rootNode.Plan, column.Equals("Bucket") ? grpTitle : "", "");
                    if(column.Equals("Parent Task Id") && !string.IsNullOrEmpty(groupNode))
                    {
                        // The group row's title is the parent task title stored on the first task
                        // of the group.
                        MyGanttTask parentTask = tasks.FirstOrDefault(a => a.ParentTaskId.Equals(groupNode));
                        groupedTask.Title = parentTask.ParentTask;
                        groupedTask.ParentTaskId = groupNode;
                        groupedTask.IsParentTask = true;
                    }
                    List<MyGanttTask> resultList = GroupTasksByColumn(nextColumn, groupBy, parentTaskIds, ts, groupedTask);
                    if (rootNode == null)
                    {
                        list.Add(groupedTask);
                    }
                    else
                    {
                        groupedTask.Parent = rootNode;
                        // Below the top level, a group row is attached only if its recursion
                        // returned tasks or already attached deeper group rows to it.
                        if(resultList.Count>0 || groupedTask.Children.Count > 0)
                            rootNode.Children.Add(groupedTask);
                    }
                    foreach (MyGanttTask currently in resultList)
                    {
                        currently.Parent = groupedTask;
                        groupedTask.Children.Add(currently);
                    }
                    if (groupedTask.Children.Count > 0)
                    {
                        List<MyGanttTask> tasklst = groupedTask.Children.OfType<MyGanttTask>().ToList();
                        // Group values come from direct children after the deeper rows were
                        // filled, so progress is a floored mean of means. Bucket A holding one
                        // task at 100 and bucket B holding three at 0 give A 100, B 0 and their
                        // plan 50, not 25.
                        groupedTask.Progress = Math.Floor(tasklst.Sum(x => x.Progress) / tasklst.Count());
                        groupedTask.Start = tasklst.Min(a => a.Start);
                        groupedTask.End = tasklst.Max(a => a.End);
                    }
                }
            }
            else
                list.AddRange(tasks.Where(x=> !parentTaskIds.Contains(x.TaskId)));
            return list;
        }

        /// <summary>
        /// Returns the distinct values of the column in the given tasks; a column name not listed
        /// gives an empty list and so no groups.
        /// </summary>
        private List<String> GetGroupKeys(string column, IEnumerable<MyGanttTask> tasks)
        {
            List<string> values = new List<string>();
            if (column.Equals("Plan"))
            {
                values = tasks.Select(x => x.Plan).Distinct().ToList();
            }
            else if (column.Equals("Bucket"))
            {
                values = tasks.Select(x => x.Bucket).Distinct().ToList();
            }
            else if (column.Equals("Assigned To"))
            {
                values = tasks.Select(x => x.AssignedTo).Distinct().ToList();
            }
            else if (column.Equals("Parent Task Id"))
            {
                values = tasks.Select(x => x.ParentTaskId).Distinct().ToList();
            }
            // The empty key moves to the end, so the catch-all group comes after the named ones.
            if (values.Contains(string.Empty))
            {
                values.Remove(string.Empty);
                values.Add(string.Empty);
            }
            return values;
        }

        /// <summary>
        /// Exact, case-sensitive match on the column's value, the same value GetGroupKeys returned.
        /// </summary>
        private List<MyGanttTask> GetGroupTasks(string column, string value, IEnumerable<MyGanttTask> tasks)
        {
            List<MyGanttTask> list = new List<MyGanttTask>();
            if (column.Equals("Plan"))
            {
                list = tasks.Where(x => x.Plan.Equals(value)).ToList();
            }
            else if (column.Equals("Bucket"))
            {
                list = tasks.Where(x => x.Bucket.Equals(value)).ToList();
            }
            else if (column.Equals("Assigned To"))
            {
                list = tasks.Where(x => x.AssignedTo.Equals(value)).ToList();
            }            
            else if (column.Equals("Parent Task Id"))
            {
                list = tasks.Where(x => x.ParentTaskId.Equals(value)).ToList();
            }
            return list;
        }

        /// <summary>
        /// Group rows get no TaskId, dates or progress here; GroupTasksByColumn fills those in from
        /// the children.
        /// </summary>
        private MyGanttTask GetRootGanttTask(string title, string plan, string bucket, string assignedTo)
        {
            MyGanttTask mgTask = new MyGanttTask
            {
                Plan = plan,
                Bucket = bucket,
                AssignedTo = assignedTo,
                Title = title
            };
            return mgTask;
        }
        #endregion

        #region Save and a=Close
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            UpdateTaskChanges();
        }

        /// <summary>
        /// Asks to save the pending task changes and applies the saved ones to the chart.
        /// </summary>
        /// <param name="isWindowClosing">True when called while the window is closing.</param>
        private void UpdateTaskChanges(bool isWindowClosing = false)
        {
            foreach (MyGanttTask cTask in Tasks_Editing)
            {
                CheckChanges(cTask);
            }
            Tasks_Editing = new List<MyGanttTask>();
            if (Task_Changes.FirstOrDefault(a => a.IsChanged == true) != null)
            {
                if (System.Windows.Forms.MessageBox.Show("You have " + Task_Changes.Where(a => a.IsChanged == true).Count() + " Tasks pending to be Saved. Do you wish to save?", "Ginger", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)== System.Windows.Forms.DialogResult.Yes)
                {
                    // The whole change list goes to the action window as a single argument.
                    List<object> args = new List<object>
                    {
                        Task_Changes
                    };
                     
                    GingerEx.ExchAudit.ActionSettings actionSettings = new GingerEx.ExchAudit.ActionSettings
                    {
                        ActionName = "Update-Task-Changes",
                        Feature = Feature.Planner,
                        PSModule = PowershellModule.Planner
                    };
                    ActionPerformer window = new ActionPerformer(Scope, actionSettings, new List<Dictionary<string, string>>(), args);
                    // Blocks until the action window closes; its actionResults are then read.
                    window.ShowDialog();
                    DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.Planner.ToString())).FirstOrDefault().OrganisationName = Scope.OrganizationName;
                    if (window.actionResults != null)
                    {
                        // Each result is a dictionary whose ResultHeader entry holds the updated
                        // Microsoft.Graph.PlannerTask.
                        foreach (Dictionary<string, object> updateTask in window.actionResults)
                        {
                            // Only tasks the service returned in its result are updated locally.
                            // Others keep their edited state only in the discarded clones.
                            if (updateTask.ContainsKey(Constants_Headers.ResultHeader) && updateTask[Constants_Headers.ResultHeader] != null)
                            {
                                Microsoft.Graph.PlannerTask taskW = (Microsoft.Graph.PlannerTask)updateTask[Constants_Headers.ResultHeader];

                                //Update View of Specfic Record
                                MyGanttTask currTask = AllTasks.FirstOrDefault(a => a.TaskId.Equals(taskW.Id));
                                TaskChangeInfo taskChanges = Task_Changes.FirstOrDefault(a => a.TaskId.Equals(taskW.Id));

                                if (taskChanges != null && currTask != null)
                                {
                                    // The title comes from the service; progress and dates come
                                    // from the sent record, where -1 and null keep the baseline
                                    // value.
                                    currTask.Title = taskW.Title;
                                    currTask.Progress = (taskChanges.Progress != -1 ? taskChanges.Progress : currTask.Progress);
                                    currTask.Start = taskChanges.StartDate ?? currTask.Start;
                                    currTask.End = taskChanges.DueDate ?? currTask.End;

                                    // Both dates were sent, so the task now counts as having both
                                    // and moves to the both-dates filter.
                                    if (taskChanges.StartDate != null && taskChanges.DueDate != null)
                                    {
                                        currTask.IsNoStart = currTask.IsNoEnd = false;
                                    }
                                }
                            }
                        }
                        if (!isWindowClosing)
                        {
                            UpdateGanttChart();
                        }

                        //Update WS
                        using (new WaitCursor())
                        {
                            // The action results are also passed to PlannerReporter, under a wait
                            // cursor.
                            PlannerReporter.UpdateSelectedTaskWs(Scope, window.actionResults);
                        }
                    }
                }
            }
            else
            {
                // Without pending changes, Save still rebuilds the chart, which clears any open
                // edits.
                if (!isWindowClosing)
                {
                    UpdateGanttChart();
                }
            }
            if (!isWindowClosing)
            {
                RefreshControls();
            }
        }

        /// <summary>
        /// The close is never cancelled here; answering No to the save prompt lets the window close
        /// and drops the changes.
        /// </summary>
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            UpdateTaskChanges(true);
        }

        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            // Passes the TaskId of every loaded task, not only those shown by the current filter.
            ShareUI shareUI = new ShareUI(Scope, AllTasks.Select(x=>x.TaskId).ToList<string>());
            shareUI.ShowDialog();
        }

        private void miNewTask_Click(object sender, RoutedEventArgs e)
        {
            // Opens the new-task flow; the chart is not rebuilt afterwards.
            PlannerAction.AddTask(Scope, null);
        }

        /// <summary>
        /// On Yes, reads current details of every loaded task from the database, writes them into
        /// Template.xlsx in the temp storage folder and opens that file with the program registered
        /// for it. No does nothing.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show("Click Yes if you wish to Refresh Data from the Planner.", "Ginger", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                //Loading Selected Tasks from DB.
                using (new WaitCursor())
                {
                    //Get Work Book path and type
                    string File_Name = Path.Combine(GingerEx.Utilities.Common.GetAppsProTempStoragePath(), "Template.xlsx");

                    DataTable dataTable = ShareUI.ConvertTasksToDataTable(DBInfoUtil.GetTaskDetailsFromDB(Scope, AllTasks.Select(x => x.TaskId).ToList()));
                    //Update data in temp WS, fixing the link of template.
                    ExcelHelper.LoadGanttExcelAddInData(File_Name, dataTable);

                    //Load in Excel
                    Process excelProcess = Process.Start(File_Name);
                }
            }
        }
        #endregion
    }
}
