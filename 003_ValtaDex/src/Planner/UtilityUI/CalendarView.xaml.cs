/*
 * Shows Planner task rows from a report grid as a calendar, or as a timeline when the flag is set.
 * The constructor turns qualifying grid rows into MyAppointment objects, builds Plan, Bucket and
 * AssignedTo resource types from their distinct values, and binds a CalendarViewModel made from
 * clones of them. The schedule view's own editing and dialogs are cancelled; a double-click edit
 * goes to the UcTask editor instead. After a save, the matching bound appointment takes the new
 * title and dates, and the bucket and assignee too when the Power BI database view returns the
 * row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.ScheduleView;
using MahApps.Metro.Controls;
using Microsoft.Graph;
using GingerExLib.Reports.Planner;
using PlannerLib.UI;
using PlannerAddIn;
using System.Windows.Forms;

namespace ValtaDex.Planner.UtilityUI
{
    /// <summary>
    /// Interaction logic for CalenderView.xaml
    /// </summary>
    public partial class CalendarView : MetroWindow
    {
        /// <summary>
        /// Appointments read from the grid; the view model is built from Clone() results of these
        /// rather than from these objects.
        /// </summary>
        List<MyAppointment> AllTasks = new List<MyAppointment>();
        /// <summary>
        /// Built with an empty list so the field is set before the grid is read; UpdateCalendarView
        /// replaces it and makes it the DataContext.
        /// </summary>
        CalendarViewModel calendarVM;
        GingerEx.Settings.ScopeConfig Scope = null;
        /// <summary>
        /// When set, the window is retitled, the ribbon is hidden, dummyPanel is shown and view
        /// definition index 4 becomes active.
        /// </summary>
        bool IsTimelineView = false;
        public CalendarView(GingerEx.Settings.ScopeConfig scope, Telerik.Windows.Controls.RadGridView dataGrid, bool isTimelineView = false)
        {
            InitializeComponent();

            StyleManager.SetTheme(scheduleview, new Windows8Theme());
            StyleManager.SetTheme(calendar, new Windows8Theme());
            StyleManager.SetTheme(ribbonView, new Windows8Theme());
            StyleManager.SetTheme(tabControl, new Windows8Theme());
            Scope = scope;
            IsTimelineView = isTimelineView;
            calendarVM = new CalendarViewModel(new List<MyAppointment>());
            AllTasks = GetTasks(dataGrid);
            // UpdateCalendarView is only reached with at least one task, because Min and Max over
            // an empty list would throw.
            if (AllTasks.Count > 0)
            {
                if (IsTimelineView)
                {
                    this.Title = "Tasks Timeline";
                    ribbonView.Visibility = Visibility.Collapsed;
                    dummyPanel.Visibility = Visibility.Visible;
                    lvGroupItems.Height = 300;
                }
                ResourceType planType = new ResourceType("Plan");
                foreach (string item in AllTasks.Select(a => a.Plan).Distinct())
                {
                    planType.Resources.Add(new Resource(item));
                }

                ResourceType bucketType = new ResourceType("Bucket");
                foreach (string item in AllTasks.Select(a => a.Bucket).Distinct())
                {
                    bucketType.Resources.Add(new Resource(item));
                }

                // GetTasks turns a missing assignee into "", so after Distinct at most one "<Not
                // Assigned>" resource is added.
                ResourceType assignToType = new ResourceType("AssignedTo");
                foreach (string item in AllTasks.Select(a => a.AssignedTo).Distinct())
                {
                    if (string.IsNullOrEmpty(item))
                    {
                        assignToType.Resources.Add(new Resource("<Not Assigned>"));
                        continue;
                    }
                    assignToType.Resources.Add(new Resource(item));
                }

                scheduleview.ResourceTypesSource = new ResourceTypeCollection(new List<Telerik.Windows.Controls.ResourceType> { planType, bucketType, assignToType });
                UpdateCalendarView();
                // A larger grid count means GetTasks skipped rows; for example 10 rows with 7
                // usable gives "Showing 7 of 10 task(s)."
                if (dataGrid.Items.Count > AllTasks.Count)
                {
                    string type = IsTimelineView ? "Tasks Timeline" : "Tasks Calendar";
                    System.Windows.Forms.MessageBox.Show("Tasks which don't have Start Date or End Date or Due Date will not be displayed in " + type + ". Showing " + AllTasks.Count + " of " + dataGrid.Items.Count + " task(s).", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Currently report doesn't have tasks with start date, end date and due date, hence unable to show Calendar.", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The close waits for the first render instead of happening inside the
                // constructor.
                this.ContentRendered += (sender, e) => { this.Close(); };
            }
        }

        /// <summary>
        /// A row becomes an appointment only when its start date, end date, task id and title are
        /// all non-DBNull. Plan, bucket and assignee fall back to "" when DBNull.
        /// </summary>
        private List<MyAppointment> GetTasks(RadGridView dataGrid)
        {
            var cols = dataGrid.Columns;
            string startDate = PlannerReporter.TaskStartDateAttributes;
            string endDate = PlannerReporter.TaskEnddateAttributes;
            string dueDate = PlannerReporter.TaskDueDateAttributes;
            string subject = PlannerReporter.TaskTitleAttributes;
            string taskId = PlannerLib.PlannerEntities.DashboardWorkItem.eAttrbuteName.EntityId.ToString();
            string bucket = PlannerLib.PlannerEntities.DashboardWorkItem.eAttrbuteName.Bucket.ToString();
            string assignTo = PlannerLib.PlannerEntities.DashboardWorkItem.eAttrbuteName.AssignedPersonFriendlyName.ToString();
            string planName = PlannerLib.PlannerEntities.DashboardWorkItem.eAttrbuteName.PlanName.ToString();
            string planId = PlannerLib.PlannerEntities.DashboardWorkItem.eAttrbuteName.PlanId.ToString();
            List<MyAppointment> myAppointmentList = new List<MyAppointment>();
            // Each grid item is cast to DataRowView, so an item of any other type throws
            // InvalidCastException.
            foreach (DataRowView drv in dataGrid.Items)
            {
                if (!(drv[startDate] is DBNull)
                        && !(drv[endDate] is DBNull)
                        && !(drv[taskId] is DBNull)
                        && !(drv[subject] is DBNull))
                {
                    // Both dates drop their time of day, so the appointment spans whole days.
                    DateTime st = ((DateTime)drv[startDate]).Date;
                    DateTime end = ((DateTime)drv[endDate]).Date;

                    string due = drv[dueDate].ToString();
                    var planObjName = drv[planName];
                    var bucketObjName = drv[bucket];
                    var assignedTo = drv[assignTo];

                    // End becomes the last millisecond of the end day: an end date of day D gives
                    // D 23:59:59.999, so a one-day task with start and end on D covers all of D.
                    myAppointmentList.Add(new MyAppointment { Plan = (planObjName is DBNull) ? "" : planObjName.ToString(), Bucket = (bucketObjName is DBNull) ? "" : bucketObjName.ToString(), AssignedTo = (assignedTo is DBNull) ? "" : assignedTo.ToString(), Subject = drv[subject].ToString(), Start = st, End = end.AddDays(1).AddMilliseconds(-1), TaskId = drv[taskId].ToString(), PlanId = drv[planId].ToString() });
                }
            }
            return myAppointmentList;
        }

        /// <summary>
        /// Works on clones of AllTasks. Setting DataContext to the new model is what the XAML
        /// bindings read from. Callers must make sure AllTasks is not empty.
        /// </summary>
        private void UpdateCalendarView()
        {
            var appointments = AllTasks.Select(x => x.Clone()).ToList();
            DateTime start = appointments.Min(a => a.Start);
            DateTime end = appointments.Max(a => a.End).AddMonths(2);
            calendarVM = new CalendarViewModel(appointments);
            if (IsTimelineView) calendarVM.ActiveViewDefinitionIndex = 4;
            DataContext = calendarVM;
        }
        /// <summary>
        /// Built-in editing is always cancelled. Changes are made in the task editor, and the
        /// result is copied onto the bound appointment with the same TaskId.
        /// </summary>
        private void scheduleview_AppointmentEditing(object sender, AppointmentEditingEventArgs e)
        {
            e.Cancel = true;
            if (e.Appointment != null)
            {
                MyAppointment task = (MyAppointment)e.Appointment;

                GingerEx.ExchAudit.ActionSettings actionSettings = new GingerEx.ExchAudit.ActionSettings() { ActionName = "PlannerData", Feature = GingerEx.Utilities.Feature.PlannerData, PSModule = GingerEx.Utilities.PowershellModule.Planner };
                PlannerTask updatedTask = ShowEditTask(Scope, actionSettings, task.PlanId, task.TaskId);
                if (updatedTask != null)
                {
                    GingerEx.Database.TargetDetail target = GingerEx.Database.DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals("Power BI")).FirstOrDefault();
                    // The organisation name from the current scope is written onto the loaded
                    // target before any query runs.
                    if (target != null) target.OrganisationName = Scope.OrganizationName;
                    List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
                    if (target != null && GingerEx.Database.DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
                    {
                        // Single quotes in the plan and task ids are doubled, so they stay inside
                        // the SQL string literals.
                        string whereClause = "SELECT * FROM " + target.ViewName + " WHERE " + "planId" + " = '" + updatedTask.PlanId?.Replace("'", "''") + "' AND " + "Id" + " = '" + updatedTask.Id?.Replace("'", "''") + "'";
                        result = GingerEx.Database.DBManager.GetDataAsDic(target.DatabaseName, whereClause);
                    }
                    // The appointment is looked up in the bound view model rather than through the
                    // edited instance. First throws if no TaskId matches.
                    MyAppointment appointment = this.calendarVM.Appointments.First((MyAppointment a) => a.TaskId.Equals(task.TaskId));
                    appointment.Subject = updatedTask.Title;
                    // If the saved task has no start or due date, the appointment keeps its
                    // earlier value. A new due date replaces End as given, without the end-of-day
                    // extension used in GetTasks.
                    appointment.Start = (updatedTask.StartDateTime.HasValue ? updatedTask.StartDateTime.Value.DateTime : task.Start);
                    appointment.End = (updatedTask.DueDateTime.HasValue ? updatedTask.DueDateTime.Value.DateTime : task.End);
                    // Bucket and assignee change only when the view returned a row; otherwise they
                    // keep their old values.
                    if (result.Count > 0)
                    {
                        appointment.Bucket = result[0]["Bucket"].ToString();
                        appointment.AssignedTo = result[0]["assignedPersonFriendlyName"].ToString();
                    }
                    this.calendarVM.UpdatePropertyChanges();
                }
            }
        }
        /// <summary>
        /// All of the schedule view's own dialogs are suppressed, so only the UcTask editor opens
        /// from this window.
        /// </summary>
        private void scheduleview_ShowDialog(object sender, ShowDialogEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Opens the UcTask editor for one task and returns the edited PlannerTask. It returns null
        /// when the dialog is not confirmed, or when it is confirmed with fewer than three result
        /// items. On a confirmed save, the ResolvedTaskWrapper is passed to
        /// PlannerReporter.UpdateSelectedTaskWrapper while a wait cursor shows.
        /// </summary>
        private static PlannerTask ShowEditTask(GingerEx.Settings.ScopeConfig scope, GingerEx.ExchAudit.ActionSettings actionSettings, string planId, string taskId)
        {
            PlannerTask selectedPlannerTask = null;

            UcTask appTaskWin = new UcTask();
            appTaskWin.InitializeEditTask(planId, taskId);
            var res = appTaskWin.ShowDialog();

            if (res.HasValue && res.Value == true)
            {
                // Items 1 and 2 are read only when at least three are present. The "as" casts give
                // null for a wrong type, and a null task makes the caller skip its update.
                if (appTaskWin.ResultData.Count > 2)
                {
                    selectedPlannerTask = appTaskWin.ResultData[1] as PlannerTask;
                    var selectedTask = appTaskWin.ResultData[2] as ResolvedTaskWrapper;
                    using (new PlannerLib.UI.UIUtil.WaitCursor())
                    {
                        PlannerReporter.UpdateSelectedTaskWrapper(scope, selectedTask, false);
                    }
                }
            }
            else if (appTaskWin.ResultData.Count == 2)
            {
                // The editor deleted the task: its row goes.
                PlannerReporter.DeleteTaskRows(scope, new List<string> { taskId });
            }

            return selectedPlannerTask;
        }
    }
}
