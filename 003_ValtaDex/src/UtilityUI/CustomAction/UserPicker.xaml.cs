/*
 * Lets the user choose a report that applies to the current action, fill in that report's input
 * values, run it, and pick rows from the result grid to hand back to the caller. The constructor
 * only stores the action settings and scope. UpdateReport fills the report list. Each report
 * selection rebuilds the input rows from the report's macro strings. Generate reads the controls
 * back into arguments and binds the returned DataTable to the grid. OK validates the grid and
 * closes the window, after which GetSelectedObj turns the selected rows into dictionaries.
 * Controls are found again by the name Prefix plus the stripped macro name. The date pickers and
 * the period combo are fields shared by control building, period logic and argument reading.
 */
#pragma warning disable
using GingerEx;
using GingerEx.Database;
using GingerEx.ExchAudit;
using GingerEx.Reports;
using GingerEx.Settings;
using GingerEx.Utilities;
using ValtaDex;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using ObjectPicker;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace ValtaDex.UtilityUI.CustomAction
{
    /// <summary>
    /// Interaction logic for UserPicker.xaml
    /// </summary>
    public partial class UserPicker : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Supplies the organisation name, directory credentials, DC name, transport servers and
        /// server used by the browse, refresh and generate paths. The two browse handlers do
        /// nothing while it is null.
        /// </summary>
        ScopeConfig Scope;
        /// <summary>
        /// Provides the ActionID used to filter reports and the configured inputs that
        /// GetSelectedObj and IsValid turn into required column names.
        /// </summary>
        ActionSettings actionSettings;
        WrapPanel wpnlInput;
        /// <summary>
        /// Holds the last generated result. The search box filters its DefaultView, and
        /// btnGenerate_Click renames some of its columns after binding.
        /// </summary>
        DataTable _data = new DataTable();
        /// <summary>
        /// A single instance reused across report switches. It is moved into whichever row holds
        /// the from-date picker, which is why the selection handler clears the old rows before
        /// building new ones.
        /// </summary>
        ComboBox cmbPeriod = new ComboBox();
        /// <summary>
        /// Shared between control creation, SetPeriod and GetReportArguments. Only a datefrom-type
        /// macro replaces the instance. The dateall and datexdaysago cases reuse whatever instance
        /// the field holds at that moment.
        /// </summary>
        DatePicker dtpFrom = new DatePicker();
        /// <summary>
        /// Never replaced. The same picker is added to a new row each time a report with a
        /// till-date macro is selected.
        /// </summary>
        DatePicker dtpTo = new DatePicker();
        /// <summary>
        /// Input macros of the currently selected report, as returned by GetReportInputs for its
        /// ReportID.
        /// </summary>
        List<string> inputMacros = new List<string>();
        List<string> Headers = new List<string>();
        List<Dictionary<string, string>> UserObjects = new List<Dictionary<string, string>>();
        /// <summary>
        /// InitializeComponent must run first so the named XAML controls exist. The report list is
        /// not loaded here but only by UpdateReport.
        /// </summary>
        public UserPicker(ActionSettings settings, ScopeConfig config)
        {
            InitializeComponent();            
            Scope = config;
            actionSettings = settings;
        }

        /// <summary>
        /// Loads every report, drops those with Feature.ALL or the "#CUST" query, and keeps those
        /// IsRelevantReport accepts for this action. It then collapses entries with the same report
        /// name to the first one in load order and adds them to cmbReports with the ReportID as
        /// Tag. Example: two reports both named "Inactive users" appear once, carrying the ID of
        /// the one loaded first.
        /// </summary>
        public void UpdateReport()
        {
            // Remove the reports which are not relavant
            List<ListBoxItemObject> lstReports = GingerExReport.Load().Where(a => 
                    !a.Feature.Equals(Feature.ALL) && !a.Query.Equals("#CUST"))
                .Where(a => IsRelevantReport(a))
                .Select(a => new ListBoxItemObject
                {
                    Text = a.ReportName,
                    Tag = a.ReportID
                }).GroupBy(a => a.Text).Select(a => a.First()).ToList();

            foreach (var cmb in lstReports.ToArray())
            {
                cmbReports.Items.Add(cmb);
            }

            // Selects the first report, or none when the list is empty. Changing SelectedIndex
            // raises the combo's SelectionChanged event.
            cmbReports.SelectedIndex = lstReports.Count > 0 ? 0 : -1;
        }

        /// <summary>
        /// A report applies when the action's ID appears in either its SupportedActions or its
        /// SupportedEditActions list.
        /// </summary>
        private bool IsRelevantReport(GingerExReport a)
        {
            return a.SupportedActions.Contains(actionSettings.ActionID) || a.SupportedActions.Contains(actionSettings.ActionID)
                || a.SupportedEditActions.Contains(actionSettings.ActionID) || a.SupportedEditActions.Contains(actionSettings.ActionID);
        }

        /// <summary>
        /// Rebuilds the input area for the newly chosen report and shows the add/remove-columns
        /// button only when the report enables that feature.
        /// </summary>
        private void cmbReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbReports.SelectedItem != null)
            {
                // Emptying each row first detaches the shared dtpFrom, dtpTo and cmbPeriod
                // elements from their old parent panels. A WPF element can have only one parent,
                // so adding them to a new row while still attached would throw.
                foreach (Panel row in pnlInput.Children.OfType<Panel>())
                    row.Children.Clear();
                pnlInput.Children.Clear();
                // The combo item's Tag holds the ReportID set in UpdateReport.
                inputMacros = GingerExReport.GetReportInputs(((cmbReports.SelectedItem as ListBoxItemObject).Tag).ToString());
                AddInputControls(inputMacros);
                var curReport = GingerExReport.GetReport(((cmbReports.SelectedItem as ListBoxItemObject).Tag).ToString());
                if (curReport.AddRemoveColumnEnable)
                    btAddorRemove.Visibility = System.Windows.Visibility.Visible;
                else
                    btAddorRemove.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// For each macro, builds one WrapPanel row with a right-aligned label and an input control
        /// chosen by the macro's second underscore-separated part. Each control is named Prefix
        /// plus macroName so GetReportArguments and the click handlers can find it again with
        /// TreeHelper.FindChild.
        /// </summary>
        private void AddInputControls(List<string> inputMacros)
        {
            // Remembers the row that holds the x-days-ago date, so a later till-date macro places
            // its controls into that same row.
            Panel pnlPeiod = null;
            // Moves an id macro to the front and an email macro to second place before any row is
            // built.
            ArrageMacroifNeed(ref inputMacros);

            wpnlInput = new WrapPanel();
            wpnlInput.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Create the macro controls
            foreach (var macro in inputMacros)
            {
                // This strip sequence must produce the same name as the one repeated in the click
                // handlers and in GetReportArguments, or their FindChild lookups will not find the
                // control.
                var macroName = macro.Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, "");
                // Part 0 becomes the label text and part 1 the control type. Later parts carry
                // options such as items, tooltip or help text, target names and a trailing
                // boolean.
                var macroOptions = macroResolver(macro);
                // The first part that starts with the initial-value option. Only the datetime case
                // reads it.
                var option = macroOptions.FirstOrDefault(a => a.StartsWith(ReportConstants.InitialValueOption, StringComparison.OrdinalIgnoreCase));
                // A separate label, used only when a till-date macro adds its caption into the
                // shared period row.
                var lbl1 = new Label();
                lbl1.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                var lbl = new Label();
                lbl.Width = 120;
                lbl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                lbl.VerticalAlignment = System.Windows.VerticalAlignment.Center;


                var wpnlPanel = new WrapPanel();
                wpnlPanel.Margin = new System.Windows.Thickness(0, 10, 0, 0);
                if (macroOptions.Count > 1)
                {
                    // The options provided are based on the Macro. For now most of the options are related to input controls to be build.
                    lbl.Content = macroOptions[0];
                    // The type is lower-cased before matching, so a case only matches when its
                    // label is all lowercase.
                    switch (macroOptions[1].ToLower())
                    {
                        case ReportConstants.CntrDatetime:
                            // Despite the variable name, this is an integer spinner. Its minimum
                            // is 0 and its default is 10.
                            var dateTimeUpDown = new IntegerUpDown();
                            dateTimeUpDown.MinWidth = 100;
                            dateTimeUpDown.Name = RptObjInputConstants.Prefix + macroName;
                            dateTimeUpDown.Minimum = 0;
                            int value = 10;
                            if (!String.IsNullOrWhiteSpace(option))
                                value = Int32.TryParse(option.Substring(3), out value) ? value : 10;
                            dateTimeUpDown.Value = value;
                            wpnlPanel.Children.Add(dateTimeUpDown);
                            break;

                        case ReportConstants.CntrBool:
                            var chk = new CheckBox();
                            // Uses part 2 as the checkbox caption, so a bool macro needs at least
                            // three parts.
                            chk.Content = macroOptions[2];
                            chk.Name = RptObjInputConstants.Prefix + macroName;
                            chk.Margin = new Thickness(5, 0, 0, 0);
                            wpnlPanel.Children.Add(chk);
                            break;

                        case ReportConstants.CntrCombo:
                            var cmb = new ComboBox();
                            cmb.Name = RptObjInputConstants.Prefix + macroName;
                            // The index test is "> 0", so an items part found at position 0 is
                            // ignored. It cannot normally sit there, because part 0 is the label.
                            var opptionindex = macroOptions.FindIndex(a => a.StartsWith(ReportConstants.ItemsOption, StringComparison.OrdinalIgnoreCase));
                            if (opptionindex > 0)
                            {
                                // Skips the first eight characters of the items part, splits the
                                // rest on the pipe separator and drops empty pieces. Each piece is
                                // both the Text and the Tag of its entry, and the first entry is
                                // preselected.
                                foreach (var option1 in macroOptions[opptionindex].Substring(8).Split(new string[] { ReportConstants.PipeSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList())
                                {
                                    cmb.Items.Add(new ListBoxItemObject() { Text = option1, Tag = option1 });
                                }

                                cmb.SelectedIndex = 0;
                            }

                            wpnlPanel.Children.Add(cmb);
                            break;

                        // Add Dateofrage Control
                        case ReportConstants.CntrDateFrom:
                            // A fresh picker defaulting to now replaces the shared field. Later
                            // dateall or datexdaysago macros of the same report therefore show
                            // this same instance.
                            dtpFrom = new DatePicker();
                            dtpFrom.MinWidth = 100;
                            dtpFrom.SelectedDate = DateTime.Now;
                            wpnlPanel.Children.Add(dtpFrom);
                            break;

                        case ReportConstants.CntrDateAll:
                            // Adds the existing dtpFrom instance without resetting its date.
                            wpnlPanel.Children.Add(dtpFrom);
                            break;

                        case ReportConstants.CntrDateXDaysAgo:
                            // Records this row so a following till-date macro can join it. This
                            // only works when the x-days-ago macro comes before the till-date
                            // macro in the list.
                            pnlPeiod = wpnlPanel;
                            wpnlPanel.Children.Add(dtpFrom);
                            break;

                        case ReportConstants.CntrDateTill:
                            // With a period row, the row ends up as label, period combo,
                            // from-date, till caption, to-date. For example, [lbl, dtpFrom] gains
                            // lbl1 and dtpTo at the end, and then cmbPeriod is inserted at index
                            // 1. Without such a row, dtpTo simply sits in its own row.
                            if (pnlPeiod != null)
                            {
                                lbl1.Content = macroOptions[0];
                                pnlPeiod.Children.Add(lbl1);
                                AddPeriodInputControls(pnlPeiod);
                            }
                            else
                                wpnlPanel.Children.Add(dtpTo);

                            break;

                        // Builds a text box followed by a folder-icon button. The button's Tag
                        // keeps the raw macro, so btBrowseArg_Click can work out both the text box
                        // name and the options again.
                        case "textdirectpathbtn":
                        case "directobjectpath":
                            var TextPath = new StackPanel();
                            TextPath.Orientation = Orientation.Horizontal;
                            var txtParameter = new TextBox();
                            txtParameter.Name = RptObjInputConstants.Prefix + macroName;
                            txtParameter.Text = "";
                            txtParameter.Tag = macro.ToString();
                            txtParameter.MinWidth = 250;
                            var btn2 = new Button();
                            btn2.Width = 25;
                            btn2.Height = 25;
                            btn2.Margin = new Thickness(5, 0, 0, 0);
                            var img = new Image();
                            var imgProperties = ImageConverter.convertBitToBitmap(Properties.Resources.folder_closed);
                            img.Source = imgProperties;
                            btn2.Content = img;
                            btn2.Name = RptObjInputConstants.BtnMacroDirectoryPath;
                            btn2.Tag = macro;
                            btn2.Click += new RoutedEventHandler(btBrowseArg_Click);
                            TextPath.Children.Add(txtParameter);
                            TextPath.Children.Add(btn2);
                            wpnlPanel.Children.Add(TextPath);
                            break;

                        // Same layout and handler as the direct path case. GetReportArguments
                        // later sends this text JSON-serialized.
                        case "textdirectobjectpath":
                            var TextobjectPath = new StackPanel();
                            TextobjectPath.Orientation = Orientation.Horizontal;
                            var txtobject = new TextBox();
                            txtobject.Name = RptObjInputConstants.Prefix + macroName;
                            txtobject.Text = "";
                            txtobject.Tag = macro.ToString();
                            txtobject.MinWidth = 250;
                            var btnobject = new Button();
                            btnobject.Width = 25;
                            btnobject.Height = 25;
                            btnobject.Margin = new Thickness(5, 0, 0, 0);
                            var imgobject = new Image();
                            var imgPropertiesobject = ImageConverter.convertBitToBitmap(Properties.Resources.folder_closed);
                            imgobject.Source = imgPropertiesobject;
                            btnobject.Content = imgobject;
                            btnobject.Name = RptObjInputConstants.BtnMacroDirectoryPath;
                            btnobject.Tag = macro;
                            btnobject.Click += new RoutedEventHandler(btBrowseArg_Click);
                            TextobjectPath.Children.Add(txtobject);
                            TextobjectPath.Children.Add(btnobject);
                            wpnlPanel.Children.Add(TextobjectPath);
                            break;

                        // The text box starts out holding the raw macro text. The button opens a
                        // file or folder dialog through btBrowseDialog_Click.
                        case RptObjInputConstants.Tool_File:
                        case "textboxfile":
                            var txtbrws1 = new TextBox();
                            txtbrws1.Text = macro.ToString();
                            txtbrws1.Tag = macro.ToString();
                            txtbrws1.Name = RptObjInputConstants.Prefix + macroName;
                            txtbrws1.MinWidth = 250;
                            var btn1 = new Button();
                            btn1.Width = 25;
                            btn1.Height = 25;
                            btn1.Margin = new Thickness(5, 0, 0, 0);
                            var img1 = new Image();
                            var imgProperties1 = ImageConverter.convertBitToBitmap(Properties.Resources.refresh);
                            img1.Source = imgProperties1;
                            btn1.Content = img1;
                            btn1.Tag = macro;
                            btn1.Click += new RoutedEventHandler(btBrowseDialog_Click);
                            wpnlPanel.Children.Add(txtbrws1);
                            wpnlPanel.Children.Add(btn1);
                            break;

                        // The text box shows display names chosen in the directory picker.
                        // btADBrowseArg_Click stores the matching values in its Tag, and
                        // GetReportArguments sends that Tag.
                        case "addirectpathbtn":
                        case "adobjectpath":
                            var ADPath = new StackPanel();
                            ADPath.Orientation = Orientation.Horizontal;
                            var txtAD = new TextBox();
                            txtAD.Name = RptObjInputConstants.Prefix + macroName;
                            txtAD.Text = macro.ToString();
                            txtAD.Tag = macro.ToString();
                            txtAD.MinWidth = 250;
                            var btnAD = new Button();
                            btnAD.Width = 25;
                            btnAD.Height = 25;
                            btnAD.Margin = new Thickness(10, 0, 0, 0);
                            var imgAD = new Image();
                            var imgADProperties = ImageConverter.convertBitToBitmap(Properties.Resources.folder_closed);
                            imgAD.Source = imgADProperties;
                            btnAD.Content = imgAD;
                            btnAD.Name = RptObjInputConstants.BtnMacroDirectoryPath;
                            btnAD.Tag = macro;
                            btnAD.Click += new RoutedEventHandler(btADBrowseArg_Click);
                            ADPath.Children.Add(txtAD);
                            ADPath.Children.Add(btnAD);
                            wpnlPanel.Children.Add(ADPath);
                            break;

                        // Fills the combo from the database view of the target named in part 2.
                        // The refresh button first updates that data and then refills the combo.
                        case "adcombobox":
                            var cmbtab1 = new ComboBox();
                            cmbtab1.Name = RptObjInputConstants.Prefix + macroName;
                            cmbtab1.MinWidth = 150;
                            UpdateComboBox(cmbtab1, macro);
                            var cmbrefreshtab = new StackPanel();
                            cmbrefreshtab.Orientation = Orientation.Horizontal;
                            cmbrefreshtab.Children.Add(cmbtab1);
                            var btnrefreshtab = new Button();
                            btnrefreshtab.Width = 25;
                            btnrefreshtab.Height = 25;
                            btnrefreshtab.Margin = new Thickness(10, 0, 0, 0);
                            var imgrefreshtab = new Image();
                            var imgPropertiesrefreshtab = ImageConverter.convertBitToBitmap(Properties.Resources.refresh);
                            imgrefreshtab.Source = imgPropertiesrefreshtab;
                            btnrefreshtab.Content = imgrefreshtab;
                            btnrefreshtab.Name = RptObjInputConstants.BtnMacroDirectoryPath;
                            btnrefreshtab.Tag = macro;
                            btnrefreshtab.Click += new RoutedEventHandler(btRefresh_Click);
                            cmbrefreshtab.Children.Add(btnrefreshtab);
                            wpnlPanel.Children.Add(cmbrefreshtab);
                            break;

                        // The masked entry is read back through its Password property in
                        // GetReportArguments.
                        case "hidden":
                            // Add Hidden
                            var cmbhidden = new PasswordBox();
                            cmbhidden.Name = RptObjInputConstants.Prefix + macroName;
                            cmbhidden.MinWidth = 250;
                            cmbhidden.PasswordChar = '*';
                            wpnlPanel.Children.Add(cmbhidden);
                            break;

                        case "description":
                            // Add Description                                                    
                            var desc = new Label();
                            desc.Width = 460;
                            break;

                        // Any unmatched type becomes a text box pre-filled with the raw macro
                        // text, whose Tag also keeps the macro.
                        default:
                            // default to textbox
                            var txt = new TextBox();
                            txt.Text = macro.ToString();
                            txt.Tag = macro.ToString();
                            txt.Name = RptObjInputConstants.Prefix + macroName;
                            txt.MinWidth = 250;
                            wpnlPanel.Children.Add(txt);
                            break;
                    }

                    // For tool tip
                    var ToolTipindex = macroOptions.FindIndex(a => a.StartsWith(ReportConstants.ToolTipOption, StringComparison.OrdinalIgnoreCase) || a.StartsWith(ReportConstants.HelpOption, StringComparison.OrdinalIgnoreCase));
                    // The first tooltip or help part becomes a trailing label showing the text
                    // after its first colon. With no colon, IndexOf gives -1, so the whole part is
                    // shown.
                    if (ToolTipindex > 0)
                    {
                        var tlbl = new System.Windows.Controls.Label();
                        tlbl.Content = macroOptions[ToolTipindex].Substring(macroOptions[ToolTipindex].IndexOf(ReportConstants.Colon) + 1);
                        wpnlPanel.Children.Add(tlbl);
                    }

                    // A datetill-type macro gets no leading label. When the period row is in use,
                    // its own row is then left without children and is skipped below.
                    if (macroOptions[1].ToLower().Equals("datetill") == false)
                    {
                        wpnlPanel.Children.Insert(0, lbl);
                    }
                }
                else if (macroOptions.Count == 1)
                {
                    // If the Macro does not specify any options, then default it to a textbox
                    lbl.Content = macroOptions[0];
                    // A macro with a single part gets a label and an empty text box. This differs
                    // from the default case, which pre-fills the box with the macro text.
                    var txt = new TextBox();
                    txt.Tag = macro.ToString();
                    txt.Name = RptObjInputConstants.Prefix + macroName;
                    txt.MinWidth = 100;
                    wpnlPanel.Children.Add(lbl);
                    wpnlPanel.Children.Add(txt);
                }

                // At least if there are child you add to the design
                if (wpnlPanel.Children.Count > 0)
                {
                    // Rows that received no controls are not added to the input area.
                    pnlInput.Children.Add(wpnlPanel);
                }
            }

        }

        /// <summary>
        /// Fills the period choices and places the period combo and dtpTo into the given row. It
        /// then restores the last chosen period when it matches one of the items.
        /// </summary>
        private void AddPeriodInputControls(Panel pnlPeriod)
        {
            var items = new string[] { "custom period", "Yesterday", "Last week", "Last month", "Week to date", "Month to date" };
            // The handler is detached while ItemsSource is reset. Clearing the items clears the
            // selection, and SetPeriod would otherwise call ToString on a null SelectedItem.
            cmbPeriod.SelectionChanged -= CmbPeriod_SelectionChanged;
            cmbPeriod.ItemsSource = null;
            cmbPeriod.SelectionChanged += CmbPeriod_SelectionChanged;
            cmbPeriod.ItemsSource = items;
            pnlPeriod.Children.Add(dtpTo);
            // Index 1 puts the combo directly after the row's leading label.
            pnlPeriod.Children.Insert(1, cmbPeriod);

            // The match ignores case. Anything unknown, including a null SelectedPeriod, falls
            // back to "custom period".
            if (items.ToList().Contains(HeapInfo.SelectedPeriod, StringComparer.OrdinalIgnoreCase))
                cmbPeriod.SelectedItem = HeapInfo.SelectedPeriod;
            else
                cmbPeriod.SelectedItem = "custom period";

            // Also called directly, so both dates are set here whether or not the selection event
            // fired.
            SetPeriod();

        }
        private void CmbPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetPeriod();
        }
        /// <summary>
        /// Sets dtpFrom from the chosen period. dtpTo defaults to the last second of today, and
        /// only Yesterday and Last month override it.
        /// </summary>
        private void SetPeriod()
        {
            // Midnight today plus 24 hours minus one second gives today at 23:59:59.
            dtpTo.SelectedDate = DateTime.Today.AddHours(24).AddSeconds(-1);
            switch (cmbPeriod.SelectedItem.ToString())
            {
                case "custom period":
                    dtpFrom.SelectedDate = DateTime.Now.AddHours(-24);
                    break;
                case "Yesterday":
                    dtpFrom.SelectedDate = DateTime.Today.AddDays(-1);
                    dtpTo.SelectedDate = dtpFrom.DisplayDate.AddHours(24);
                    break;
                case "Last week":
                    dtpFrom.SelectedDate = DateTime.Now.AddDays(-7);
                    break;
                case "Last month":
                    // Runs from the first day of the previous month at midnight to one second
                    // before the first of the current month, which is the last second of the
                    // previous month.
                    dtpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                    dtpTo.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddSeconds(-1);
                    break;
                case "Week to date":
                    // DayOfWeek counts Sunday as 0, so the week starts on Sunday. On a Wednesday
                    // (3), from is three days back at midnight.
                    dtpFrom.SelectedDate = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
                    break;
                case "Month to date":
                    dtpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    break;
                // Unknown text behaves like "custom period", giving the last 24 hours.
                default:
                    dtpFrom.SelectedDate = DateTime.Now.AddHours(-24);
                    break;


            }
        }
        // Specify the sort order of macros
        // 1. Id 
        // 2. Email
        private void ArrageMacroifNeed(ref List<string> Macros)
        {
            // The id and email checks are case-insensitive and move only the first match. Example:
            // [A_x, B_email, C_id] becomes [C_id, A_x, B_email] and then [C_id, B_email, A_x].
            // When the email macro is the only item, Math.Min puts it back at index 0.
            if (Macros.Any(a => a.ToLower().Contains("_id")))
            {
                var Idmacro = Macros.FirstOrDefault(a => a.ToLower().Contains("_id"));
                Macros.Remove(Idmacro);
                Macros.Insert(0, Idmacro);
            }

            if (Macros.Any(a => a.ToLower().Contains("_email")))
            {
                var emailmacro = Macros.FirstOrDefault(a => a.ToLower().Contains("_email"));
                Macros.Remove(emailmacro);
                Macros.Insert(Math.Min(1, Macros.Count), emailmacro);
            }
        }
        /// <summary>
        /// Strips the open brace and the closing marker and splits on '_'. Option text therefore
        /// cannot contain an underscore, and repeated underscores produce no empty parts.
        /// </summary>
        private List<string> macroResolver(string macro)
        {
            macro = macro.Replace(ReportConstants.OpenBrace, "").Replace(ReportConstants.ClosedProperty, "");
            return macro.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        /// <summary>
        /// Opens the object picker for the macro on the clicked button and writes the chosen values
        /// into the matching text box, joined with the pipe separator.
        /// </summary>
        private void btBrowseArg_Click(object sender, RoutedEventArgs e)
        {
            if (Scope != null)
            {
                this.Cursor = Cursors.Wait;

                Button b = (Button)sender;
                string macro = ((Button)sender).Tag.ToString();
                string macroName = RptObjInputConstants.Prefix + macro.Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, "");
                TextBox argtext = TreeHelper.FindChild<TextBox>(pnlInput, macroName);
                List<string> macroOptions = macroResolver(b.Tag.ToString());

                // Runs only with at least three parts or for the directobjectpath type. The latter
                // can work with just a label and a type.
                if ((macroOptions.Count >= 3) || macroOptions[1].Equals("directobjectpath", StringComparison.OrdinalIgnoreCase))
                {
                    TargetDetail target = null;
                    string AttribName = string.Empty;
                    if (macroOptions[1].Equals("directobjectpath", StringComparison.OrdinalIgnoreCase))
                    {
                        target = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.Users.ToString())).FirstOrDefault();
                        // For directobjectpath the target is always the Users target, and the
                        // attribute comes from part 2 or otherwise the target's identity column.
                        // Other types name the target in part 2 and the attribute in part 3.
                        AttribName = (macroOptions.Count > 2) ? macroOptions[2] : target.IdentityColumn;
                    }
                    else
                    {
                        target = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(macroOptions[2])).FirstOrDefault();
                        AttribName = (macroOptions.Count > 3) ? macroOptions[3] : target.IdentityColumn;


                    }
                    if (target != null)
                    {
                        // Sets the organisation from the scope on the loaded target before it is
                        // used for browsing.
                        target.OrganisationName = Scope.OrganizationName;

                        List<string> ObjectOptions = new List<string>();
                        int index = macroOptions.FindIndex(a => a.StartsWith(ReportConstants.ToolTipOption, StringComparison.OrdinalIgnoreCase) || a.StartsWith(ReportConstants.HelpOption, StringComparison.OrdinalIgnoreCase));
                        // Text after the first colon of the tooltip or help part, split on pipes,
                        // is passed to the picker as object options.
                        if (index > 0)
                            ObjectOptions = macroOptions[index].Substring(macroOptions[index].IndexOf(ReportConstants.Colon) + 1).Split(new string[] { ReportConstants.PipeSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList();

                        bool IsMultiSelect = false;
                        string lastOption = macroOptions.Last();
                        // Multi-select depends on whether the last part parses as a boolean, not
                        // on its value. A trailing "false" enables it as well.
                        bool hasMultiSelectOption = bool.TryParse(lastOption, out IsMultiSelect);
                        var result = ObjectPickerUtil.BrowseObjects(Scope, target.TargetName, AttribName, ObjectOptions, hasMultiSelectOption);
                        // An empty result leaves the existing text unchanged.
                        if (result.Count > 0)
                            argtext.Text = String.Join(ReportConstants.PipeSeperator, result.ToArray());
                    }
                }
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Click event to get the directory path from the browser and set it to the textbox
        /// </summary>
        /// <param name="sender">URL button</param>
        /// <param name="e">On Click argument</param>
        private void btADBrowseArg_Click(object sender, EventArgs e)
        {
            // Returns without doing anything when no scope is set.
            if (Scope != null)
            {
                this.Cursor = Cursors.Wait;

                Button b = (Button)sender;

                TextBox argtext = TreeHelper.FindChild<TextBox>(pnlInput, RptObjInputConstants.Prefix + b.Tag.ToString().Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, ""));

                List<string> macroOptions = macroResolver(b.Tag.ToString());
                // Requires at least three parts, or the adobjectpath type, which needs only two.
                if ((macroOptions.Count >= 3) || macroOptions[1].Equals("adobjectpath", StringComparison.OrdinalIgnoreCase))
                {

                    DsObjectPicker objectSelector = null;
                    string Title = string.Format("Select the Object from {0} Active Directory", Scope.DCName);


                    // adobjectpath opens the picker without a scope filter. Other types get a
                    // scope filter from part 2 and a multi-select flag taken from whether the last
                    // part parses as a boolean.
                    if (macroOptions[1].Equals("adobjectpath", StringComparison.OrdinalIgnoreCase))
                    {
                        objectSelector = new DsObjectPicker(Title, false, false, Scope.UserName, Scope.Password);
                    }
                    else
                    {
                        var scp = Requester.GetScopeFilter(macroOptions[2]);
                        bool IsMultiSelect = false;
                        string lastOption = macroOptions.Last();
                        bool hasMultiSelectOption = bool.TryParse(lastOption, out IsMultiSelect);
                        objectSelector = new DsObjectPicker(Title, scp, hasMultiSelectOption, Scope.UserName, Scope.Password);
                    }

                    // Values passed on to the report, kept in step with ItemSource, which holds
                    // what the user sees.
                    List<string> argvalueItemSource = new List<string>();

                    List<string> ItemSource = new List<string>();
                    if (objectSelector != null)
                    {
                        objectSelector.ShowDialog();
                        if (objectSelector.SelectedObjects != null)
                        {
                            if (objectSelector.SelectedObjects.Count > 0)
                            {
                                // Reached only when something was selected, so cancelling the
                                // picker keeps the earlier text and Tag.
                                argtext.Text = string.Empty;
                                foreach (DSObject obj in objectSelector.SelectedObjects)
                                {
                                    // Part 3 chooses what is stored as the value. DisplayName
                                    // stores the distinguished name, the objectGuid option stores
                                    // the GUID, and the ObjectName option stores the name. Any
                                    // other attribute is read from the directory entry, taking its
                                    // first value, and objects lacking that attribute are skipped
                                    // entirely.
                                    if (macroOptions.Count > 3)
                                    {

                                        if (macroOptions[3].Equals(AuthenticationConstant.DisplayName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            argvalueItemSource.Add(StringResolver.GetDNFromADsPath(obj.ADsPath));
                                            ItemSource.Add(obj.Name);
                                        }
                                        else if (macroOptions[3].Equals(LdapInfo.objectGuid, StringComparison.OrdinalIgnoreCase))
                                        {
                                            argvalueItemSource.Add(obj.ObjectGuid);
                                            ItemSource.Add(obj.Name);

                                        }
                                        else if (macroOptions[3].Equals(LdapInfo.ObjectName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            ItemSource.Add(obj.Name);
                                            argvalueItemSource.Add(obj.Name);
                                        }
                                        else
                                        {

                                            var Entry = ScopeDetailADBinder.GetDirectoryEntryFromADsPath(obj.ADsPath, Scope.UserName, Scope.Password);
                                            if (Entry.Properties.Contains(macroOptions[3]))
                                            {
                                                var data = Entry.Properties[macroOptions[3]][0].ToString();
                                                argvalueItemSource.Add(data);
                                                ItemSource.Add(data);
                                            }

                                        }

                                    }
                                    else
                                    {
                                        // Without part 3, adobjectpath stores distinguished names
                                        // and other types store object names. The display text is
                                        // always the name.
                                        if (macroOptions[1].Equals("adobjectpath", StringComparison.OrdinalIgnoreCase))
                                        {
                                            argvalueItemSource.Add(StringResolver.GetDNFromADsPath(obj.ADsPath));
                                        }
                                        else
                                        {
                                            argvalueItemSource.Add(obj.Name);
                                        }
                                        ItemSource.Add(obj.Name);
                                    }
                                }
                                // The text shows the display names and the Tag holds the values,
                                // both joined with the command separator. GetReportArguments sends
                                // the Tag for these types.
                                argtext.Text = String.Join(ReportConstants.commandseperator, ItemSource.ToArray());
                                argtext.Tag = String.Join(ReportConstants.commandseperator, argvalueItemSource.ToArray());
                            }
                        }
                    }
                }
                this.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Part 1 picks between a file dialog and a folder dialog. Part 0 becomes the dialog title
        /// in both.
        /// </summary>
        private void btBrowseDialog_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Wait;

            Button b = (Button)sender;
            var argtext = TreeHelper.FindChild<TextBox>(pnlInput, RptObjInputConstants.Prefix + b.Tag.ToString().Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, ""));
            List<string> macroOptions = macroResolver(b.Tag.ToString());
            if (macroOptions[1].ToLower().Equals("tool_file"))
            {
                OpenFileDialog dlgOpenFile = new OpenFileDialog();
                dlgOpenFile.Title = macroOptions[0];
                List<string> lstFilters = new List<string>();

                // The filter part has its prefix removed and is split on pipes, and
                // Common.GetFileFilter turns the result into the dialog's filter string.
                var filters = macroOptions.FirstOrDefault(a => a.StartsWith("fltr:", StringComparison.OrdinalIgnoreCase) || a.StartsWith("fltr_", StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(filters))
                    lstFilters = filters.Replace("fltr:", "").Replace("fltr_", "").Split(new string[] { ReportConstants.PipeSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList();

                dlgOpenFile.Filter = Common.GetFileFilter(lstFilters);


                bool isMulti = false;
                // As with the pickers, a trailing part that merely parses as a boolean turns on
                // multi-select.
                dlgOpenFile.Multiselect = bool.TryParse(macroOptions.Last(), out isMulti);

                Nullable<bool> result = dlgOpenFile.ShowDialog();
                if (result == true)
                {
                    // The selected files are joined with the command separator. A cancelled dialog
                    // leaves the text unchanged.
                    argtext.Text = string.Join(ReportConstants.commandseperator, dlgOpenFile.FileNames);
                }
            }
            else
            {
                // Any type other than the file type opens a WinForms folder dialog, and the chosen
                // path replaces the text.
                System.Windows.Forms.FolderBrowserDialog folderDlgOpenFile = new System.Windows.Forms.FolderBrowserDialog();
                folderDlgOpenFile.ShowNewFolderButton = true;
                folderDlgOpenFile.Description = macroOptions[0];
                var result = folderDlgOpenFile.ShowDialog();
                if (result.Equals(System.Windows.Forms.DialogResult.OK))
                {
                    argtext.Text = folderDlgOpenFile.SelectedPath;
                }
            }
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Refreshes the stored data for the target named in part 2 of the button's macro, then
        /// refills the matching combo through UpdateComboBox.
        /// </summary>
        private void btRefresh_Click(object sender, EventArgs e)
        {

            var values = (sender as Button).Tag.ToString().Replace(ReportConstants.OpenBrace, "").Replace(ReportConstants.ClosedProperty, "").Split(new string[] { ReportConstants.UnderScoreSeperator }, StringSplitOptions.RemoveEmptyEntries);
            var target = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(values[2])).FirstOrDefault();
            target.OrganisationName = Scope.OrganizationName;
            // The refresh delegate runs inside a Loader shown modally, and the combo is refilled
            // only after ShowDialog returns.
            Loader l = new Loader(() => ExchangeData.UpdateExchangeData(Scope, target, null), null);
            l.ShowDialog();
            var macro = (sender as Button).Tag.ToString();
            var combo = TreeHelper.FindChild<ComboBox>(pnlInput, RptObjInputConstants.Prefix + macro.Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, ""));
            UpdateComboBox(combo, (sender as Button).Tag.ToString());

        }
        /// <summary>
        /// Fills a combo from the target's database view. Part 3 is the display column and part 4
        /// the value column, which defaults to the display column. Example: with four parts, each
        /// entry's Text and Tag come from the same column.
        /// </summary>
        private void UpdateComboBox(ComboBox combo, string macro)
        {
            var values = macro.Replace(ReportConstants.OpenBrace, "").Replace(ReportConstants.ClosedProperty, "").Split(new string[] { ReportConstants.UnderScoreSeperator }, StringSplitOptions.RemoveEmptyEntries);
            if (values.Count() > 2)
            {

                try
                {
                    var target = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(values[2])).FirstOrDefault();
                    target.OrganisationName = Scope.OrganizationName;
                    // Items are cleared before the table check, so a missing table leaves the
                    // combo empty.
                    combo.Items.Clear();
                    var display = values[3];
                    var @value = (values.Count() > 4) ? values[4] : display;
                    if (DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
                    {

                        // The select statement is assembled from the display and value column
                        // names and the target's view name.
                        var query = RptObjInputConstants.SelectFormat + display + ReportConstants.commandseperator + @value + RptObjInputConstants.From + target.ViewName + ReportConstants.SQCommand;
                        var result = DBManager.GetDataAsDic(target.DatabaseName, query);
                        foreach (var result2 in result)
                        {
                            var cmbItem = new ListBoxItemObject() { Tag = result2[@value].ToString(), Text = result2[display].ToString() };
                            combo.Items.Add(cmbItem);
                        }

                        // Selects the first row, or nothing when the view returned no rows.
                        if (result.Count > 0)
                            combo.SelectedIndex = 0;
                        else
                            combo.SelectedIndex = -1;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the selection is cleared. This includes a macro
                    // without part 3, an unknown target, or a query error.
                    ElreVan.Utilities.Tracer.LogException(ex);
                    combo.SelectedIndex = -1;
                }

            }
        }
        /// <summary>
        /// Runs the selected report and binds the result to the grid. The arguments are read from
        /// the input controls before the Loader starts, and the grid is bound to _data as soon as
        /// ShowDialog returns.
        /// </summary>
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            if (cmbReports.SelectedItem != null)
            {
                var report = GingerExReport.GetReport(((cmbReports.SelectedItem as ListBoxItemObject).Tag).ToString());
                var arguments = GetReportArguments(report);
                Loader l;
                // PowerShell reports pass the report's query to GetPSReportData. Others call
                // GetReportData with an empty column list and default options.
                if (report.IsPowershellReport)
                {
                    l = new Loader(() => { _data = ReportGenerator.GetPSReportData(Scope, report, arguments, report.Query).Data; }, null);
                }
                else
                {
                    l = new Loader(() => { _data = ReportGenerator.GetReportData(Scope, report, arguments, new List<string>(), new ReportOptions()).Data; }, null);
                }
                l.ShowDialog();
                dgvReports.ItemsSource = _data.DefaultView;
                lbNoOfRecords.Text = "No of records:" + _data.Rows.Count;
                foreach (DataGridColumn column in dgvReports.Columns)
                {
                    // Columns whose header starts with the RealName prefix are hidden. If no
                    // column already carries the stripped name, the data column is renamed to it,
                    // so GetSelectedObj can find it. Example: a prefixed "Mail" column becomes
                    // "Mail" when no "Mail" column exists.
                    if (column.Header != null && column.Header.ToString().StartsWith(ReportConstants.RealName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (_data.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray().Contains(column.Header.ToString().Replace(ReportConstants.RealName, "")) == false)
                            _data.Columns[column.Header.ToString()].ColumnName = column.Header.ToString().Replace(ReportConstants.RealName, "");

                        column.Visibility = Visibility.Collapsed;
                    }
                }
            }

        }

        /// <summary>
        /// Returns one case-insensitive dictionary per selected grid row. It holds the columns the
        /// action needs, plus the first column's value under "automationtabcolumn".
        /// </summary>
        public List<Dictionary<string, string>> GetSelectedObj()
        {
            List<Dictionary<string, string>> Userobjects = new List<Dictionary<string, string>>();
            List<string> cols = new List<string>();

            // get the available columns in the datagrid
            List<string> grdcols = (from c in this.dgvReports.Columns.Cast<DataGridColumn>() where c.Header != null select c.Header.ToString()).ToList();

            // get the inputs from the config for the specific action
            var inputs = (from a in actionSettings.GetReportInputs() where a.StartsWith(ReportConstants.OpenProperty, StringComparison.OrdinalIgnoreCase) == true select a).ToList();
            // Each configured input starting with the open marker has its first 21 characters
            // dropped and its closing marker removed, and is then split on the command separator.
            // Only names equal to a grid header, ignoring case, are kept.
            foreach (string ip in inputs)
            {
                var macros = ip.Substring(21).Replace(ReportConstants.ClosedProperty, "").Split(new string[] { ReportConstants.commandseperator }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < macros.Length; i++)
                {
                    var item = macros[i];
                    if (grdcols.Any(a => a.Equals(item, StringComparison.OrdinalIgnoreCase)))
                        cols.Add(item);
                }
            }

            if (cmbReports.SelectedIndex >= 0)
            {
                GingerExReport ocurGingerReport = GingerExReport.GetReport(((cmbReports.SelectedItem as ListBoxItemObject).Tag).ToString());
                // Adds the report's ColumnstoLoad that are not already listed. Except compares
                // case-sensitively and also removes duplicates.
                if (ocurGingerReport != null)
                    cols.AddRange(ocurGingerReport.ColumnstoLoad.Except(cols).ToList());
            }

            // When no column qualifies, the result is an empty list even if rows are selected.
            if (cols.Count > 0)
            {
                foreach (DataRowView tdv in dgvReports.SelectedItems)
                {
                    if(tdv != null)
                    {
                        var tDic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var col in cols)
                        {
                            tDic[col] = tdv.Row[col].ToString();
                        }
                        tDic["automationtabcolumn"] = tdv.Row[0].ToString();
                        Userobjects.Add(tDic);
                    }
                }
            }

            return Userobjects;
        }

        /// <summary>
        /// Lets the user choose report columns, saves them for the report, and reruns the report.
        /// btnGenerate_Click ignores its arguments, so calling it with nulls is enough.
        /// </summary>
        private void btAddorRemove_Click(object sender, RoutedEventArgs e)
        {
            if (cmbReports.SelectedItem != null)
            {
                var report = GingerExReport.GetReport(((cmbReports.SelectedItem as ListBoxItemObject).Tag).ToString());
                AddRemoveColumn addRemoveColumns = new AddRemoveColumn(report.ReportID, report.Target, null);
                bool? result = addRemoveColumns.ShowDialog();
                if (result.Value == true)
                {
                    // Save the selected columns for the report
                    UserReportColumn.SavedReportColumns(report.ReportID, addRemoveColumns.SelectedColumns);

                    // Reload the report with the selected columns
                    btnGenerate_Click(null, null);
                }
            }
        }
        // Data Update
        private void DataUpdate()
        {

        }
        /// <summary>
        /// Reads each input control back into a macro and value pair. Text-bearing controls also
        /// replace their macro inside report.Description with the entered text. Every macro handled
        /// here relies on a control built by AddInputControls under the same name.
        /// </summary>
        private List<GExArgument> GetReportArguments(GingerExReport report)
        {
            List<string> reportInputs = GingerExReport.GetReportInputs(report);
            List<GExArgument> arguments = new List<GExArgument>();
            string query = report.Query;
            if (report.Query.Equals("#CUST"))
            {
                // For custom reports, every input starting with the open brace gets the Tag of the
                // selected item in the combo of the first input containing "target". All such
                // inputs therefore share that one value.
                var inputs = InputMacro.GetCustomReportInputs(report.ReportName);
                                            

                foreach (var ip in inputs)
                {
                    if (ip.StartsWith(ReportConstants.OpenBrace))
                    {
                        var target = InputMacro.GetCustomReportInputs(report.ReportName).Where(a => a.StartsWith(ReportConstants.OpenBrace) && a.Contains("target")).FirstOrDefault();
                        var targetname = target.Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, "");
                        if (!string.IsNullOrEmpty(target))
                        {
                            var combo = TreeHelper.FindChild<ComboBox>(pnlInput, RptObjInputConstants.Prefix + targetname);
                            var list = (ListBoxItemObject)combo.SelectedItem;
                            arguments.Add(new GExArgument() { Macro = ip, Value = list.Tag.ToString() });
                        }
                    }
                }
            }

            foreach (var inputmacro in reportInputs)
            {
                var macroOptions = macroResolver(inputmacro);
                // The transport and server macros add no argument. They are replaced in the local
                // query string, with the transport servers quoted, comma-joined and wrapped in
                // braces.
                if (inputmacro.Equals("#TRANSPORT", StringComparison.OrdinalIgnoreCase))
                {
                    var cntrServers = new List<string>();
                    foreach (var txtsrv in Scope.TransportServers)
                    {
                        cntrServers.Add(RptObjInputConstants.SigleQurto + txtsrv + RptObjInputConstants.SigleQurto);
                    }

                    var sqlQuery = string.Join(",", cntrServers.ToArray());

                    var cntrTransport = RptObjInputConstants.BraceOpen + sqlQuery + RptObjInputConstants.BraceClosed;
                    query = query.Replace(inputmacro, cntrTransport);
                }
                else if (inputmacro.Equals("#EXCHSERVER", StringComparison.OrdinalIgnoreCase))
                {
                    query = query.Replace(inputmacro, GingerExReport.GetEWSCommonQuery(Scope.ExchangeServer));
                }
                else if (macroOptions.Count > 1)
                {
                    var name = inputmacro.Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, "");
                    switch (macroOptions[1].ToLower())
                    {
                        // The spinner value is sent as a plain number string.
                        case "datetime":
                            // Add Datetime control
                            var dateTimeUpDown = TreeHelper.FindChild<IntegerUpDown>(pnlInput, RptObjInputConstants.Prefix + name);
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = dateTimeUpDown.Value.ToString() });
                            break;

                        // IsChecked is a nullable bool, so a checked box gives "True" and an
                        // unchecked one "False".
                        case "bool":
                            // Add Boolean
                            var chk = TreeHelper.FindChild<CheckBox>(pnlInput, RptObjInputConstants.Prefix + name);
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = chk.IsChecked.ToString() });
                            break;

                        // Sends the selected entry's Tag, which is the value column for database
                        // combos or the item text for item lists.
                        case "combobox":
                        case "adcombobox":
                            // Add Combobox
                            var cmb = TreeHelper.FindChild<ComboBox>(pnlInput, RptObjInputConstants.Prefix + name);
                            var item = (ListBoxItemObject)cmb.SelectedItem;
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = item.Tag.ToString() });
                            break;

                        // All date cases read DisplayDate. From dates are fixed to midnight,
                        // dateall keeps the time, and the till date is fixed to 23:59:59. Example:
                        // a to-date showing some day yields that day followed by 23:59:59.
                        case "datefrom":
                            // Add DateOnly From
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = dtpFrom.DisplayDate.ToString("yyyy-MM-dd 00:00:00") });
                            break;

                        case "dateall":
                            // Add DateOnly From
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = dtpFrom.DisplayDate.ToString("yyyy-MM-dd HH:mm:ss") });
                            break;

                        case "datexdaysago":
                            // Add DateOnly From
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = dtpFrom.DisplayDate.ToString("yyyy-MM-dd 00:00:00") });
                            break;

                        case "datetill":
                            // Add DateOnly From
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = dtpTo.DisplayDate.ToString("yyyy-MM-dd 23:59:59") });
                            break;

                        // Sends the Tag filled by the directory picker, while the description
                        // receives the visible display names.
                        case "addirectpathbtn":
                        case "adobjectpath":
                            var txt = TreeHelper.FindChild<TextBox>(pnlInput, RptObjInputConstants.Prefix + name);
                            report.Description = report.Description.Replace(inputmacro, txt.Text);
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = txt.Tag.ToString() });
                            break;

                        case RptObjInputConstants.Tool_File:
                        case "textboxfile":
                            var txtc = TreeHelper.FindChild<TextBox>(pnlInput, RptObjInputConstants.Prefix + name);
                            report.Description = report.Description.Replace(inputmacro, txtc.Text);
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = txtc.Text });
                            break;

                        // Sends the password box content unmasked as the argument value.
                        case "hidden":
                            // Add Hidden
                            var secret = TreeHelper.FindChild<PasswordBox>(pnlInput, RptObjInputConstants.Prefix + name);
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = secret.Password });
                            break;

                        case "description":
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = string.Empty });
                            break;

                        case "textdirectobjectpath":
                            var txtobject = TreeHelper.FindChild<TextBox>(pnlInput, RptObjInputConstants.Prefix + name);
                            report.Description = report.Description.Replace(inputmacro, txtobject.Text);
                            // The text is sent JSON-serialized.
                            arguments.Add(new GExArgument() { Macro = inputmacro, Value = JsonConvert.SerializeObject(txtobject.Text) });
                            break;

                        // Add Textbox

                        default:
                            // When the last part parses as a boolean, the trimmed text is split on
                            // pipes and formatted as a PowerShell array or a SQL list, depending
                            // on the report kind. Otherwise the raw text is sent.
                            var txtDefault = TreeHelper.FindChild<TextBox>(pnlInput, RptObjInputConstants.Prefix + name);
                            report.Description = report.Description.Replace(inputmacro, txtDefault.Text);
                            bool IsMulti = false;
                            if (bool.TryParse(macroOptions.Last(), out IsMulti))
                            {
                                var values = txtDefault.Text.Trim().Split(new string[] { ReportConstants.PipeSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                if (report.IsPowershellReport)
                                    arguments.Add(new GExArgument() { Macro = inputmacro, Value = StringResolver.GetPowershellArrayString(values) });
                                else
                                    arguments.Add(new GExArgument() { Macro = inputmacro, Value = StringResolver.GetSqlQueryForListValues(values) });
                            }
                            else
                                arguments.Add(new GExArgument() { Macro = inputmacro, Value = txtDefault.Text });
                            break;
                    }
                }
                else if (macroOptions.Count == 1)
                {
                    // Add a text box by default
                    var inputName = inputmacro.Replace(ReportConstants.OpenProperty, "").Replace(ReportConstants.ClosedProperty, "").Replace(ReportConstants.Colon, "").Replace(ReportConstants.ClosedBrace, "");
                    // Single-part macros were built as plain text boxes, so a TextBox is looked up
                    // and its text sent as is.
                    var txtInput = TreeHelper.FindChild<TextBox>(pnlInput, RptObjInputConstants.Prefix + inputName);
                    report.Description = report.Description.Replace(inputmacro, txtInput.Text);
                    arguments.Add(new GExArgument() { Macro = inputmacro, Value = txtInput.Text });
                }
            }

            return arguments;


        }


        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog. A true result is given only
        /// after validation passes and at least one row is selected.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            var message = string.Empty;
            if (IsValid(out message))
            {
                if (dgvReports.SelectedItems.Count > 0)
                    this.DialogResult = true;
                else
                    System.Windows.MessageBox.Show("Please seect atleast one object to update", "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                System.Windows.MessageBox.Show(message, "Ginger", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        /// <summary>
        /// Fails when the grid is empty. Otherwise every column named in the action's inputs must
        /// appear inside some grid header, ignoring case. Example: a header "UserEmail" satisfies
        /// "email". Missing names are listed in the message.
        /// </summary>
        private bool IsValid(out string message)
        {
            message = string.Empty;
            bool valid = true;
            List<string> missingArgs = new List<string>();
            if (dgvReports.Items.Count == 0)
            {
                message = "Please select the users from the result";
                return false;
            }

            var cols = (from c in this.dgvReports.Columns.Cast<DataGridColumn>() where c.Header != null select c.Header.ToString()).ToList();
            var inputs = (from a in actionSettings.GetReportInputs() where a.StartsWith(ReportConstants.OpenProperty, StringComparison.OrdinalIgnoreCase) == true select a).ToList();
            foreach (string ip in inputs)
            {
                // Parses the inputs the same way as GetSelectedObj, which instead needs an exact
                // header match, so a column can pass here yet still be left out there.
                var macros = ip.Substring(21).Replace(ReportConstants.ClosedProperty, "").Split(new string[] { ReportConstants.commandseperator }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < macros.Length; i++)
                {
                    var item = macros[i];
                    if (cols.Any(a => a.ToLower().Contains(item.ToLower())) == false)
                        missingArgs.Add(item);
                }
            }
            if (missingArgs.Count > 0)
            {
                message = string.Format("Not all the input configurations are provided.\nPlease check the action configuration file(s) for the Headers {0}", string.Join(ReportConstants.commandseperator, missingArgs.ToArray()));
                valid = false;
            }
            return valid;


        }

        /// <summary>
        /// A false DialogResult closes the dialog without accepting a selection.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;

        }

        /// <summary>
        /// Filters the current result on every column at once. An empty search box leaves any
        /// earlier filter in place.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            var searchtext = tbFilter.Text;
            if (_data != null && !string.IsNullOrEmpty(searchtext))
            {
                var data = _data.DefaultView;
                // Builds one LIKE clause per column joined by OR, then cuts the trailing "OR ".
                // Example: columns Name and Mail with text ab give "CONVERT([Name], System.String)
                // LIKE '%ab%' OR CONVERT([Mail], System.String) LIKE '%ab%' ".
                var sb = new StringBuilder();
                var filterValue = EscapeFilterValue(searchtext);
                foreach (DataColumn col in data.Table.Columns)
                {
                    sb.AppendFormat("CONVERT([{0}], System.String) LIKE '%{1}%' OR ", col.ColumnName, filterValue);
                }

                //remove the last "OR"
                sb.Remove(sb.Length - 3, 3);
                data.RowFilter = sb.ToString();
                dgvReports.ItemsSource = data;
                // The count shown is the number of filtered rows in the view, not the size of the
                // table.
                lbNoOfRecords.Text = "No of records:" + data.Count;
            }
        }

        /// <summary>
        /// Escapes text for a DataColumn expression LIKE pattern. Wildcard and bracket characters
        /// are wrapped in brackets so they match literally, and a single quote is doubled to stay
        /// inside the string literal. Example: 50% becomes 50[%], and O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            var escaped = new StringBuilder();
            foreach (var ch in value)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                    escaped.Append('[').Append(ch).Append(']');
                else if (ch == '\'')
                    escaped.Append("''");
                else
                    escaped.Append(ch);
            }
            return escaped.ToString();
        }

        private void cbCheck_Click(object sender, RoutedEventArgs e)
        {
            // The header checkbox selects every row when checked and clears the selection
            // otherwise.
            if ((sender as CheckBox).IsChecked.Value)
                dgvReports.SelectAll();
            else
                dgvReports.UnselectAll();
        }

        /// <summary>
        /// A left press toggles the row under the pointer. Marking the event handled stops the
        /// grid's default click from replacing the selection, so rows can be added or removed
        /// without holding Ctrl.
        /// </summary>
        private void PreviewMouseDownHandler(object sender, MouseButtonEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var row = GridHelper.GetVisualParentByType((FrameworkElement)e.OriginalSource, typeof(DataGridRow)) as DataGridRow;
                row.IsSelected = !row.IsSelected;
                e.Handled = true;
            }

        }

        private void MouseEnterHandler(object sender, MouseEventArgs e)
        {
            // While the left button stays down, each row the pointer enters is toggled, which
            // gives drag selection.
            if ((e.OriginalSource is DataGridRow) && e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {

                    var row = e.OriginalSource as DataGridRow;
                    row.IsSelected = !row.IsSelected;
                    // Scrolls the following row into view. On the last row the index runs past the
                    // end, and the empty catch absorbs the resulting exception.
                    dgvReports.ScrollIntoView(dgvReports.Items.GetItemAt(dgvReports.Items.IndexOf(row.Item) + 1));
                    e.Handled = true;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
