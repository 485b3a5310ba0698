/*
 * Builds a window over the schedules service: the top list shows the schedules SchedulerApi
 * returns, and the fields below edit one of them. Selecting a row or pressing New runs
 * ShowSchedule, which copies a schedule, or defaults, into the fields. Save rebuilds a
 * GExScheduleInfo and its trigger from the fields. Save, Remove and Run now each go through Call,
 * which reloads the list afterwards. Each list row carries its GExScheduleInfo in Tag, so
 * SelectedSchedule links the list, the fields and the buttons; Remove and Run now address the
 * service by schedule name.
 */
using GExService.Scheduler;
using GingerEx.Settings;
using GingerEx.Utilities;
using GingerExLib.Scheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GingerEx
{
    /// <summary>
    /// The report schedules of the schedules service (the app's Settings › Scheduler), in plain form: the
    /// stored schedules with their state, and below them the chosen schedule's settings: its report and the
    /// saved scope whose data it reads, the file it is written as, when it runs and whom it is mailed to.
    /// Save has the service store and schedule it; Remove and Run now go to the service too.
    /// </summary>
    public class SchedulingForm : Form
    {
        /// <summary>
        /// Only one row can be selected, and HideSelection false keeps the chosen row highlighted
        /// while the fields below have focus.
        /// </summary>
        private readonly ListView lvSchedules = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly TextBox tbName = new TextBox();
        private readonly TextBox tbDescription = new TextBox();
        private readonly CheckBox cbEnable = new CheckBox { Text = "Enabled", Checked = true };
        /// <summary>
        /// Items stay GingerExReport objects and only ReportName is shown, so Save and ShowSchedule
        /// can cast SelectedItem back to the report.
        /// </summary>
        private readonly ComboBox cmbReport = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "ReportName" };
        private readonly ComboBox cmbScope = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cmbFileType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cmbScheduleType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Holds local time; Save converts it to UTC and ShowSchedule converts the stored UTC start
        /// back.
        /// </summary>
        private readonly DateTimePicker dtpStart = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm" };
        /// <summary>
        /// One count serves every schedule type; Save writes it to days, weeks or hours by type,
        /// and Once and Monthly do not store it as a count.
        /// </summary>
        private readonly NumericUpDown nudEvery = new NumericUpDown { Minimum = 1, Maximum = 999, Value = 1 };
        private readonly TextBox tbMailTo = new TextBox();
        private readonly TextBox tbSubject = new TextBox();
        private readonly TextBox tbMailText = new TextBox();
        private readonly CheckBox cbInBody = new CheckBox { Text = "Report in the mail's body" };
        /// <summary>
        /// The last list read from the service. When a reload fails it is kept, and the list view
        /// is rebuilt from it.
        /// </summary>
        private List<GExScheduleInfo> schedules = new List<GExScheduleInfo>();

        public SchedulingForm()
        {
            Text = "Scheduler";
            Width = 640;
            Height = 600;
            StartPosition = FormStartPosition.CenterScreen;

            lvSchedules.Columns.Add("Schedule", 160);
            lvSchedules.Columns.Add("Enabled", 60);
            lvSchedules.Columns.Add("Status", 120);
            lvSchedules.Columns.Add("Last run", 120);
            lvSchedules.Columns.Add("Next run", 120);
            // This also fires when the selection is cleared; SelectedSchedule is then null, and
            // ShowSchedule resets the fields.
            lvSchedules.SelectedIndexChanged += (s, e) => ShowSchedule(SelectedSchedule());

            cmbReport.Items.AddRange(GingerExReport.Load().ToArray());
            // The empty first entry means no scope. Save stores it as an empty string, and
            // ShowSchedule selects it again for a null or empty stored scope.
            cmbScope.Items.Add(string.Empty);
            cmbScope.Items.AddRange(ScopeConfig.Load().Select(scope => scope.OrganizationName).ToArray<object>());
            cmbFileType.Items.AddRange(Enum.GetNames(typeof(FileType)));
            // The items are enum names, which Save turns back into a ScheduleType with Enum.Parse.
            cmbScheduleType.Items.AddRange(new object[] { ScheduleType.Once.ToString(), ScheduleType.Daily.ToString(), ScheduleType.Weekly.ToString(), ScheduleType.Monthly.ToString(), ScheduleType.Interval.ToString() });

            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 2, AutoSize = true };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddField(fields, "Name", tbName);
            AddField(fields, "Description", tbDescription);
            AddField(fields, string.Empty, cbEnable);
            AddField(fields, "Report", cmbReport);
            AddField(fields, "Scope (none: the Planner sign-in's)", cmbScope);
            AddField(fields, "File type", cmbFileType);
            AddField(fields, "Runs", cmbScheduleType);
            AddField(fields, "Starting (local time)", dtpStart);
            AddField(fields, "Every (days, weeks, months or hours)", nudEvery);
            AddField(fields, "Mail to (separate by ;)", tbMailTo);
            AddField(fields, "Mail subject", tbSubject);
            AddField(fields, "Mail text", tbMailText);
            AddField(fields, string.Empty, cbInBody);

            // With RightToLeft flow, the first button added (Close) sits rightmost and the last
            // (New) leftmost.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(NewButton("Close", (s, e) => Close()));
            buttons.Controls.Add(NewButton("Run now", btnRunNow_Click));
            buttons.Controls.Add(NewButton("Remove", btnRemove_Click));
            buttons.Controls.Add(NewButton("Save", btnSave_Click));
            buttons.Controls.Add(NewButton("New", (s, e) => { lvSchedules.SelectedItems.Clear(); ShowSchedule(null); }));

            // Docked controls are laid out from the last added, so the buttons take the very
            // bottom, the fields sit above them, and the list fills what is left.
            Controls.Add(lvSchedules);
            Controls.Add(fields);
            Controls.Add(buttons);
            // The service is first asked for schedules when the form is shown, so any error box
            // appears then rather than during construction.
            Load += (s, e) => LoadSchedules();
            // Fills the fields with the new-schedule defaults before any row exists to select.
            ShowSchedule(null);
        }

        private static void AddField(TableLayoutPanel panel, string label, Control control)
        {
            control.Dock = DockStyle.Fill;
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            panel.Controls.Add(control);
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }

        private GExScheduleInfo SelectedSchedule()
        {
            // Tag is set to the schedule when LoadSchedules builds the row.
            return lvSchedules.SelectedItems.Count == 0 ? null : (GExScheduleInfo)lvSchedules.SelectedItems[0].Tag;
        }

        /// <summary>Lists the schedules the service keeps; a failure (the service not running) is shown.</summary>
        private void LoadSchedules()
        {
            try
            {
                schedules = SchedulerApi.AllSchedules();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Common.GetDetailedMsg(ex), "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs even after a failed call, so the rows always match the schedules field.
            lvSchedules.Items.Clear();
            foreach (GExScheduleInfo schedule in schedules)
            {
                lvSchedules.Items.Add(new ListViewItem(new[] { schedule.ScheduleName, schedule.Enable ? "Yes" : "No", schedule.Status, RunTime(schedule.LastRunTime), RunTime(schedule.NextRunTime) }) { Tag = schedule });
            }
        }

        private static string RunTime(DateTime time)
        {
            // DateTime.MinValue means no run yet and shows as blank; other values are turned from
            // UTC into local time for display.
            return time == DateTime.MinValue ? string.Empty : time.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
        }

        /// <summary>Shows the schedule's settings; null clears them for a new schedule.</summary>
        private void ShowSchedule(GExScheduleInfo schedule)
        {
            // A new schedule defaults to daily, every 1 day, starting now.
            GExScheduleTrigger trigger = schedule?.TriggerDetail ?? new GExScheduleTrigger { scheduleType = ScheduleType.Daily, startTimeUTC = DateTime.UtcNow, scheduleForEveryNdays = 1 };
            GExScheduleDetail detail = schedule?.ScheduleDetail ?? new GExScheduleDetail();
            tbName.Text = schedule?.ScheduleName ?? string.Empty;
            // A stored schedule's name cannot be edited because Remove and Run now find it by
            // name; New makes the field editable again.
            tbName.ReadOnly = schedule != null;
            tbDescription.Text = schedule?.description ?? string.Empty;
            cbEnable.Checked = schedule?.Enable ?? true;
            // The form handles one report per schedule: it shows the first, and Save stores
            // exactly one.
            string reportId = detail.SelectedReports.Select(r => r.ReportID).FirstOrDefault();
            // The report is matched by ReportID. With no match, or no report at all, SelectedItem
            // becomes null and no report is selected.
            cmbReport.SelectedItem = cmbReport.Items.Cast<GingerExReport>().FirstOrDefault(r => r.ReportID == reportId);
            cmbScope.SelectedItem = detail.SelectedReports.Select(r => r.Scope).FirstOrDefault() ?? string.Empty;
            cmbFileType.SelectedItem = detail.fileType.ToString();
            cmbScheduleType.SelectedItem = trigger.scheduleType.ToString();
            // A start of DateTime.MinValue shows the current time instead.
            dtpStart.Value = trigger.startTimeUTC == DateTime.MinValue ? DateTime.Now : trigger.startTimeUTC.ToLocalTime();
            // Takes whichever count the trigger uses and floors it at 1, because NumericUpDown
            // rejects a value below its Minimum. For example, days 0, weeks 2 and interval 0 give
            // 2.
            nudEvery.Value = Math.Max(1, Math.Max(Math.Max(trigger.scheduleForEveryNdays, trigger.scheduleForEveryNweeks), trigger.scheduleForEveryNInterval));
            // Joined with ";"; Save splits the text again on ";" or ",".
            tbMailTo.Text = string.Join(";", detail.SendEmailNotificationAddress);
            tbSubject.Text = detail.sendReportSubject ?? string.Empty;
            tbMailText.Text = detail.sendReportPlainText ?? string.Empty;
            cbInBody.Checked = detail.isSendReportInEmailBody;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            GingerExReport report = cmbReport.SelectedItem as GingerExReport;
            // Name and report are required; nothing is sent without both.
            if (string.IsNullOrWhiteSpace(tbName.Text) || report == null)
            {
                MessageBox.Show("Give the schedule a name and choose its report.", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The trigger stores its start in UTC.
            DateTime start = dtpStart.Value.ToUniversalTime();
            int every = (int)nudEvery.Value;
            // Once needs only the start time, so the switch has no case for it.
            GExScheduleTrigger trigger = new GExScheduleTrigger { scheduleType = (ScheduleType)Enum.Parse(typeof(ScheduleType), (string)cmbScheduleType.SelectedItem), startTimeUTC = start };
            switch (trigger.scheduleType)
            {
                case ScheduleType.Daily:
                    // Daily stores the count as every N days.
                    trigger.scheduleForEveryNdays = every;
                    break;
                case ScheduleType.Weekly:
                    trigger.scheduleForEveryNweeks = every;
                    // Weekly runs on the weekday of the local start date.
                    trigger.days.Add(dtpStart.Value.DayOfWeek);
                    break;
                case ScheduleType.Monthly:
                    // On the start's date, in every month (or every nth month from the start's).
                    trigger.monthlyType = MonthlyType.Date;
                    trigger.scheduleForEveryDateOfMonth = dtpStart.Value.Day;
                    // Counts every-th month from the start month, wrapping past December. For
                    // example, a March start with every = 2 takes m = 0, 2, 4, 6, 8, 10, giving
                    // months 3, 5, 7, 9, 11 and 1.
                    trigger.months.AddRange(Enumerable.Range(0, 12).Where(m => m % every == 0).Select(m => (dtpStart.Value.Month - 1 + m) % 12 + 1));
                    break;
                case ScheduleType.Interval:
                    // Interval counts in hours.
                    trigger.scheduleForEveryNInterval = every;
                    trigger.intervalUnit = TimeFormat.Hours;
                    break;
            }
            // ScheduleId is null after New, when no row is selected, and otherwise is the selected
            // schedule's id.
            GExScheduleInfo schedule = new GExScheduleInfo
            {
                ScheduleId = SelectedSchedule()?.ScheduleId,
                ScheduleName = tbName.Text.Trim(),
                description = tbDescription.Text,
                Enable = cbEnable.Checked,
                TriggerDetail = trigger,
                ScheduleDetail = new GExScheduleDetail
                {
                    fileType = (FileType)Enum.Parse(typeof(FileType), (string)cmbFileType.SelectedItem ?? FileType.Excel.ToString()),
                    SelectedReports = { new ReportInfo { ReportID = report.ReportID, ReportName = report.ReportName, Category = report.Category, Scope = (string)cmbScope.SelectedItem } },
                    SendEmailNotificationAddress = tbMailTo.Text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToList(),
                    sendReportSubject = tbSubject.Text,
                    sendReportPlainText = tbMailText.Text,
                    isSendReportInEmailBody = cbInBody.Checked
                }
            };
            // Mail is switched on only when the split leaves at least one address.
            schedule.ScheduleDetail.IsSendEmail = schedule.ScheduleDetail.SendEmailNotificationAddress.Count > 0;
            // Any failure is shown by Call, and the list reloads either way.
            Call(() => SchedulerApi.AddorUpdateSchedule(schedule));
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            GExScheduleInfo schedule = SelectedSchedule();
            // Nothing happens without a selected row and a Yes answer.
            if (schedule != null && MessageBox.Show("Remove the schedule " + schedule.ScheduleName + "?", "Scheduler", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Call(() => SchedulerApi.RemoveSchedule(schedule.ScheduleName));
            }
        }

        private void btnRunNow_Click(object sender, EventArgs e)
        {
            GExScheduleInfo schedule = SelectedSchedule();
            if (schedule != null)
            {
                Call(() =>
                {
                    // A false result is not an exception, so it is shown as information and the
                    // reloaded status gives the detail.
                    if (!SchedulerApi.RunScheduleNow(schedule.ScheduleName))
                    {
                        MessageBox.Show("The schedule " + schedule.ScheduleName + " did not run; its status tells why.", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                });
            }
        }

        /// <summary>Runs a call to the service, shows its failure, and lists the schedules again.</summary>
        private void Call(Action call)
        {
            try
            {
                // Set inside try so that the finally block always restores the cursor, even if the
                // call throws.
                Cursor = Cursors.WaitCursor;
                call();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Common.GetDetailedMsg(ex), "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            // Reloads after success or failure, so the rows show the service's state after the
            // call.
            LoadSchedules();
        }
    }
}
