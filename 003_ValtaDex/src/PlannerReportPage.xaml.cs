/*
 * Builds a WPF report page from a report definition and runs the report on a worker thread. The
 * constructor loads the report, fills the scope combo box from the saved scope configurations and
 * builds one input row per input macro. Each input control is named "xMacro_" plus the macro with
 * its braces and markers stripped, and GetReportQuery later finds each control by that name and
 * turns its value into a GExArgument. StartReportGeneration checks the scope and the PowerShell
 * modules, packs its inputs into a positional list and starts GenerateReport, which fetches the
 * data and hands it to the embedded ReportViewerWpf through the dispatcher. The browse and refresh
 * buttons fill the input controls from directory pickers, file dialogs and the local database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GingerEx;
using GingerEx.Database;
using GingerEx.UtilityUI;
using GingerEx.Utilities;
using GingerEx.Settings;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using ObjectPicker;
using ClosedXML.Excel;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.DirectoryServices;
using GingerEx.Reports;
using PlannerLib;
using PlannerAddIn.Consent;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using System.Windows.Threading;
using System.Data;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for PlannerReportPage.xaml
    /// </summary>
    public partial class O365ReportsItem : Page
    {
        /// <summary>
        /// Backing field for the report property. The constructor sets it, and the status, sync and
        /// refresh handlers read it to decide visibility and whether the report ID allows a run.
        /// </summary>
        GingerEx.GingerExReport currentReport;
        /// <summary>
        /// Created in the constructor before LoadReportInputs runs, because that method initialises
        /// the viewer's controls and style for the report.
        /// </summary>
        ReportViewerWpf reportViewer;
        /// <summary>
        /// Configuration of the scope chosen in cmb_Server. It is null when no scope matched at
        /// construction, and StartReportGeneration reloads it from the current selection before
        /// each run.
        /// </summary>
        GingerEx.Settings.ScopeConfig scopeDetail;
        /// <summary>
        /// The report is fetched again by this name at each run, so every run uses a freshly loaded
        /// report definition.
        /// </summary>
        string currentReportName = string.Empty;
        /// <summary>
        /// Only the most recently started worker is kept, and btStop_Click aborts that one.
        /// </summary>
        Thread generateReportThread;
        WrapPanel wpnlInput;
        /// <summary>
        /// One shared period selector. AddPeriodInputControls places it and SetPeriod switches on
        /// its SelectedItem text.
        /// </summary>
        ComboBox cmbPeriod = new ComboBox();


        /// <summary>
        /// Captured when the page is constructed, so the main window must already exist. The worker
        /// thread posts all its status changes through this dispatcher instead of touching controls
        /// directly.
        /// </summary>
        Dispatcher dispatcher = Application.Current.MainWindow.Dispatcher;
        /// <summary>
        /// dtpFrom and dtpTo are shared by the whole page: the date cases in AddInputControls place
        /// them, SetPeriod writes them, and GetReportQuery reads their SelectedDate.Value when it
        /// builds date arguments.
        /// </summary>
        DatePicker dtpFrom = new DatePicker();
        DatePicker dtpTo = new DatePicker();

        /// <summary>
        /// Exposes the current report definition to other code and is assigned in the constructor.
        /// </summary>
        public GingerEx.GingerExReport report
        {
            get
            {
                return this.currentReport;
            }
            set
            {
                this.currentReport = value;
            }
        }

        /// <summary>
        /// The order of steps matters here: UpdateExchangeServers must fill cmb_Server before
        /// scopeDetail is read from its selection, and reportViewer must exist before
        /// LoadReportInputs configures it.
        /// </summary>
        public O365ReportsItem(string reportName)
        {
            this.InitializeComponent();
            report = GingerEx.GingerExReport.GetReport(reportName);
            UpdateExchangeServers(report);
            currentReportName = reportName;
            report = GingerEx.GingerExReport.GetReport(reportName);
            // With no scope in the list, scopeDetail stays null, and StartReportGeneration later
            // stops with a message before it uses it.
            scopeDetail = cmb_Server.SelectedItem != null ? GingerEx.Settings.ScopeConfig.GetExchConfigDetail(cmb_Server.SelectedItem.ToString()) : null;
            reportViewer = new ReportViewerWpf();
            LoadReportInputs(report.ReportName, report.ReportID);
            // The viewer's refresh request comes back through this handler, which re-runs the
            // report and keeps the current view.
            reportViewer.RefreshReportEventHandler += ReportViewer_RefreshReportEventHandler;
            // Only Planner reports show the turbo sync button, the status text and the sync panel
            // at start.
            if (report.Target.Equals(GingerEx.Utilities.Target.MicrosoftPlanner.ToString()))
            {
                btn_TurboSync.Visibility = System.Windows.Visibility.Visible;
                tb_Status.Visibility = System.Windows.Visibility.Visible;
                spSync.Visibility = System.Windows.Visibility.Visible;
                if (cmb_Server.SelectedItem != null)
                {
                    // The last sync time is looked up by the scope name and the report's first
                    // required target, so a Planner report needs at least one entry in
                    // RequiredTargets.
                    DateTime? syncTime = GingerEx.Settings.GEReportTask.GetReportTaskSyncTime(cmb_Server.SelectedItem.ToString(), report.RequiredTargets[0]);
                    tb_Status.Text = syncTime == null ? "Not synced yet !" : "Last synced time : " + syncTime.Value.ToLocalTime().ToString();
                }
            }
            // The viewer goes into the page's viewer panel after its controls and inputs are set
            // up.
            this.pnlReportViewer.Children.Add(reportViewer);
        }

        /// <summary>
        /// Configures the viewer for the report and builds the input rows. The report is looked up
        /// by ID here, while the constructor looks it up by name.
        /// </summary>
        private void LoadReportInputs(string reportName, string reportId)
        {
            GingerEx.GingerExReport report = GingerEx.GingerExReport.GetReport(reportId);
            reportViewer.InitilizeReportContols(report, scopeDetail);
            reportViewer.ReportViewerWpfStyle(report.Feature);
            // A report whose Query is "CustomQuery" takes its inputs from
            // InputMacro.GetCustomReportInputs by report name. Every other report uses the macros
            // listed for its ID.
            if (report.Query.Equals("CustomQuery"))
            {
                AddInputControls(InputMacro.GetCustomReportInputs(report.ReportName));
            }
            else
            {
                List<string> InputMacros = GingerEx.GingerExReport.GetReportInputs(reportId);
                AddInputControls(InputMacros);
            }
            // Refills the scope list a second time during construction. The previous choice is
            // restored from HeapInfo.SelectedServer when it is still in the list.
            UpdateExchangeServers(report);
        }

        #region Input Controls
        /// <summary>
        /// Builds the period picker into the panel that already holds dtpFrom. For a fromutc panel
        /// built as [lblKey, dtpFrom, lblMacro], adding dtpTo and then inserting cmbPeriod at index
        /// 1 gives [lblKey, cmbPeriod, dtpFrom, lblMacro, dtpTo].
        /// </summary>
        private void AddPeriodInputControls(Panel pnlPeriod)
        {
            string[] periodItems = new string[6]
            {
                "Current Day",
                "Last 24 Hours",
                "Last 7 Days",
                "Current Week",
                "Last 30 Days",
                "Current Month",
            };
            cmbPeriod.Items.Clear();
            // The handler is attached before the selection is set, so setting SelectedItem below
            // also runs SetPeriod once before the direct call at the end.
            cmbPeriod.SelectionChanged += CmbPeriod_SelectionChanged;
            cmbPeriod.ItemsSource = periodItems;
            pnlPeriod.Children.Add(dtpTo);
            pnlPeriod.Children.Insert(1, cmbPeriod);

            // Restores the period last stored in HeapInfo.SelectedPeriod when it matches one of
            // the six items, ignoring case. Otherwise the picker falls back to "Current Day".
            if (periodItems.ToList().Contains(HeapInfo.SelectedPeriod, StringComparer.OrdinalIgnoreCase))
            {
                cmbPeriod.SelectedItem = HeapInfo.SelectedPeriod;
            }
            else
            {
                cmbPeriod.SelectedItem = "Current Day";
            }
            SetPeriod();
        }

        private void CmbPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetPeriod();
        }

        /// <summary>
        /// Builds one WrapPanel row per input macro in pnlInput. A macro is split by macroResolver
        /// into parts: part 0 is the label and part 1 is the input type, which selects the control.
        /// The control is named so that GetReportQuery and the button handlers can find it again.
        /// </summary>
        private void AddInputControls(List<string> inputMacros)
        {
            Panel panelBind = null;
            //Macros reorder if need
            ArrageMacroifNeed(ref inputMacros);
            wpnlInput = new WrapPanel();
            wpnlInput.HorizontalAlignment = HorizontalAlignment.Left;
            foreach (var inputMac in inputMacros)
            {
                // Strips the markers to form the control name. For example, "{Days_Integer}"
                // becomes "Days_Integer", so the control is "xMacro_Days_Integer". Every lookup of
                // this control must strip the same markers or it will not find it.
                string targetCleanedUpmacro = inputMac.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "")
                 .Replace("Label:", "").Replace("EnableCustomList:", "");

                // For example, "{Days_Integer}" resolves to ["Days", "Integer"]. A resolved option
                // may also carry a keyed setting such as "Length:", "Note:" or "KeyForGraph:".
                List<string> Options = macroResolver(inputMac);
                var graphTicketManagementKeys = Options.FirstOrDefault(x => x.StartsWith("KeyForGraph:", StringComparison.OrdinalIgnoreCase));
                var targetMyAppsKeys = Options.FirstOrDefault(x => x.StartsWith("KeyForMyApps:", StringComparison.OrdinalIgnoreCase));
                Label lblMacro = new Label();
                lblMacro.VerticalContentAlignment = VerticalAlignment.Center;

                Label lblKey = new Label();
                lblKey.Width = 120;
                lblKey.HorizontalContentAlignment = HorizontalAlignment.Right;
                lblKey.VerticalAlignment = VerticalAlignment.Center;

                WrapPanel wpnlMacroItems = new WrapPanel();
                wpnlMacroItems.Margin = new Thickness(0, 10, 0, 0);

                // Typed controls need a label and a type, so at least two parts. A macro with a
                // single part falls to the plain text box branch below, and a macro with no parts
                // adds nothing.
                if (Options.Count > 1)
                {
                    lblKey.Content = Options[0];
                    string optionName = Options[1].ToLower();

                    switch (optionName)
                    {
                        case "integer":
                            {
                                Xceed.Wpf.Toolkit.IntegerUpDown intNumeric = new Xceed.Wpf.Toolkit.IntegerUpDown();
                                intNumeric.Width = 100;
                                intNumeric.Name = "xMacro_" + targetCleanedUpmacro;
                                intNumeric.Minimum = 0;
                                // The integer box starts at 10. When a KeyForGraph option exists,
                                // the text from its fourth character onward is parsed, and the
                                // value stays 10 if that text is not a number.
                                int day = 10;
                                if (!string.IsNullOrWhiteSpace(graphTicketManagementKeys))
                                {
                                    day = Int32.TryParse(graphTicketManagementKeys.Substring(3), out day) ? day : 10;
                                }
                                intNumeric.Value = day;
                                wpnlMacroItems.Children.Add(intNumeric);
                            }
                            break;
                        case "boolean":
                            {
                                CheckBox checkbox = new CheckBox();
                                // A boolean macro must have a third part, which becomes the
                                // checkbox caption.
                                checkbox.Content = Options[2];
                                checkbox.Name = "xMacro_" + targetCleanedUpmacro;
                                checkbox.Margin = new Thickness(5, 0, 0, 0);
                                wpnlMacroItems.Children.Add(checkbox);
                            }
                            break;
                        case "enum":
                            {
                                ComboBox combobox = new ComboBox();
                                combobox.Name = "xMacro_" + targetCleanedUpmacro;
                                // The items come from the "Length:" option. Its first eight
                                // characters are skipped and the rest is split on '#', so
                                // "Length:=A#B" gives the items A and B, and the first item is
                                // selected. Index 0 is the label, so only a later part counts.
                                int enumIndex = Options.FindIndex(x => x.StartsWith("Length:", StringComparison.OrdinalIgnoreCase));
                                if (enumIndex > 0)
                                {

                                    var comboItems = Options[enumIndex].Substring(8).Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                    foreach (var item in comboItems)
                                    {
                                        combobox.Items.Add(new GingerEx.Utilities.ListBoxItemObject() { Text = item, Tag = item });
                                    }
                                    combobox.SelectedIndex = 0;
                                }
                                wpnlMacroItems.Children.Add(combobox);
                            }
                            break;
                        case "datetime":
                            {
                                // A datetime macro needs a "Length:" option. It is read the same
                                // way as for enum and gives one or two field labels; with a single
                                // label, that label is used for both conditions.
                                var Indexlength = Options.FindIndex(x => x.StartsWith("Length:", StringComparison.OrdinalIgnoreCase));
                                var dateTimeLabels = Options[Indexlength].Substring(8).Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                var label1 = dateTimeLabels[0];
                                var label2 = dateTimeLabels.Count > 1 ? dateTimeLabels[1] : dateTimeLabels[0];
                                AddDateTimeExInputControls(wpnlMacroItems, targetCleanedUpmacro, label1, label2);
                            }
                            break;
                        // A "from" macro replaces the shared dtpFrom with a fresh picker set to
                        // now. Later from_param or fromutc cases and GetReportQuery then use this
                        // new instance.
                        case "from":
                            dtpFrom = new DatePicker();
                            dtpFrom.Width = 100;
                            dtpFrom.SelectedDate = DateTime.Now;
                            wpnlMacroItems.Children.Add(dtpFrom);
                            break;
                        case "from_param":
                            wpnlMacroItems.Children.Add(dtpFrom);
                            break;
                        // Records this row so that a later to_param macro can put the period
                        // picker and dtpTo into the same row instead of a row of its own.
                        case "fromutc":
                            panelBind = wpnlMacroItems;
                            wpnlMacroItems.Children.Add(dtpFrom);
                            break;
                        // If a fromutc row exists, the label and period controls join that row,
                        // and this macro's own row stays empty and is dropped. Without one, dtpTo
                        // gets its own row without a key label.
                        case "to_param":
                            {
                                if (panelBind != null)
                                {
                                    lblMacro.Content = Options[0];
                                    panelBind.Children.Add(lblMacro);
                                    AddPeriodInputControls(panelBind);
                                    break;
                                }
                                wpnlMacroItems.Children.Add(dtpTo);
                            }
                            break;
                        // File, folder and SharePoint browsing share one text box with a browse
                        // button. When the last option parses as a bool, the box becomes taller,
                        // wraps and accepts line breaks, because btBrowseArg_Click may fill it
                        // with several '#'-joined values.
                        case "browsefileandfolder":
                        case "browsesharepoint":
                            {
                                StackPanel pnlSingleInput = new StackPanel();
                                pnlSingleInput.Orientation = Orientation.Horizontal;

                                TextBox tbInput = new TextBox();
                                tbInput.Name = "xMacro_" + targetCleanedUpmacro;
                                tbInput.Text = "";
                                tbInput.Tag = inputMac.ToString();
                                tbInput.Width = 250;
                                bool isMultiSelect = false;
                                if (bool.TryParse(Options.Last(), out isMultiSelect))
                                {
                                    tbInput.Height = 35;
                                    tbInput.TextWrapping = TextWrapping.Wrap;
                                    tbInput.AcceptsReturn = true;
                                }

                                Button btnBrowse = new Button();
                                btnBrowse.Width = 25;
                                btnBrowse.Height = 25;
                                btnBrowse.Margin = new Thickness(5, 0, 0, 0);
                                Image imgbrowse = new Image();
                                BitmapImage golden_image = ImageConverter.convertBitToBitmap(Properties.Resources.folder_closed);
                                imgbrowse.Source = golden_image;
                                btnBrowse.Content = imgbrowse;
                                btnBrowse.Name = "btnBrowse";
                                // The button carries the full macro, so btBrowseArg_Click can
                                // rebuild the text box name and read the macro's options without
                                // any other state.
                                btnBrowse.Tag = inputMac;
                                btnBrowse.Click += btBrowseArg_Click;

                                pnlSingleInput.Children.Add(tbInput);
                                pnlSingleInput.Children.Add(btnBrowse);

                                wpnlMacroItems.Children.Add(pnlSingleInput);
                            }
                            break;
                        // Built the same way as the browse case above, but always single-line. Its
                        // click handler opens a scope picker instead of an object list.
                        case "browseadobject":
                            {
                                StackPanel pnlSingleInput = new StackPanel();
                                pnlSingleInput.Orientation = Orientation.Horizontal;

                                TextBox tbInput = new TextBox();
                                tbInput.Name = "xMacro_" + targetCleanedUpmacro;
                                tbInput.Text = "";
                                tbInput.Tag = inputMac.ToString();
                                tbInput.Width = 250;


                                Button btnBrowse = new Button();
                                btnBrowse.Width = 25;
                                btnBrowse.Height = 25;
                                btnBrowse.Margin = new Thickness(5, 0, 0, 0);
                                Image imgbrowse = new Image();
                                BitmapImage golden_image = ImageConverter.convertBitToBitmap(Properties.Resources.folder_closed);
                                imgbrowse.Source = golden_image;
                                btnBrowse.Content = imgbrowse;
                                btnBrowse.Name = "btnBrowse";
                                btnBrowse.Tag = inputMac;
                                btnBrowse.Click += btBrowseArg_Click;

                                pnlSingleInput.Children.Add(tbInput);
                                pnlSingleInput.Children.Add(btnBrowse);

                                wpnlMacroItems.Children.Add(pnlSingleInput);
                            }
                            break;
                        // The text box starts out holding the macro text. btBrowseDialog_Click
                        // replaces it with the chosen file or folder path, and GetReportQuery
                        // passes that text on as the argument.
                        case "file":
                        case "browsedialog":
                            {
                                TextBox tblck = new TextBox();
                                tblck.Text = inputMac.ToString();
                                tblck.Tag = inputMac.ToString();
                                tblck.Name = "xMacro_" + targetCleanedUpmacro;
                                tblck.Width = 250;

                                Button btnBrowse = new Button();
                                btnBrowse.Width = 25;
                                btnBrowse.Height = 25;
                                btnBrowse.Margin = new Thickness(5, 0, 0, 0);
                                Image imgbrowse = new Image();
                                BitmapImage golden_image = ImageConverter.convertBitToBitmap(Properties.Resources.refresh);
                                imgbrowse.Source = golden_image;
                                btnBrowse.Content = imgbrowse;
                                btnBrowse.Tag = inputMac;
                                btnBrowse.Click += btBrowseDialog_Click;
                                wpnlMacroItems.Children.Add(tblck);
                                wpnlMacroItems.Children.Add(btnBrowse);
                            }
                            break;
                        // btADBrowseArg_Click fills this box: Text receives the picked names and
                        // Tag the picked identifiers. GetReportQuery sends the Tag as the value,
                        // so the user sees names while the query gets the identifiers.
                        case "graphticketmanagement":
                        case "externalcsv":
                            {
                                StackPanel pnlSingleInput = new StackPanel();
                                pnlSingleInput.Orientation = Orientation.Horizontal;

                                TextBox tblck = new TextBox();
                                tblck.Text = inputMac.ToString();
                                tblck.Tag = inputMac.ToString();
                                tblck.Name = "xMacro_" + targetCleanedUpmacro;
                                tblck.Width = 250;

                                Button btnBrowse = new Button();
                                btnBrowse.Width = 25;
                                btnBrowse.Height = 25;
                                btnBrowse.Margin = new Thickness(5, 0, 0, 0);
                                btnBrowse.Margin = new Thickness(10, 0, 0, 0);
                                Image imgbrowse = new Image();
                                BitmapImage golden_image = ImageConverter.convertBitToBitmap(Properties.Resources.folder_closed);
                                imgbrowse.Source = golden_image;
                                btnBrowse.Content = imgbrowse;
                                btnBrowse.Name = "btnBrowse";
                                btnBrowse.Tag = inputMac;
                                btnBrowse.Click += btADBrowseArg_Click;

                                pnlSingleInput.Children.Add(tblck);
                                pnlSingleInput.Children.Add(btnBrowse);

                                wpnlMacroItems.Children.Add(pnlSingleInput);
                            }
                            break;
                        // The combo box is filled at once from the local database through
                        // UpdateComboBox. The refresh button first re-syncs the target data and
                        // then reloads the items.
                        case "combo":
                            {
                                ComboBox combobox = new ComboBox();
                                combobox.Name = "xMacro_" + targetCleanedUpmacro;
                                combobox.Width = 150;
                                UpdateComboBox(combobox, inputMac);

                                StackPanel pnlSinglecombo = new StackPanel();
                                pnlSinglecombo.Orientation = Orientation.Horizontal;
                                pnlSinglecombo.Children.Add(combobox);

                                Button refreshButton = new Button();
                                refreshButton.Width = 25;
                                refreshButton.Height = 25;
                                refreshButton.Margin = new Thickness(10, 0, 0, 0);
                                Image imgbrowse = new Image();
                                BitmapImage golden_image = ImageConverter.convertBitToBitmap(Properties.Resources.refresh);
                                imgbrowse.Source = golden_image;
                                refreshButton.Content = imgbrowse;
                                refreshButton.Name = "btnBrowse";
                                refreshButton.Tag = inputMac;
                                refreshButton.Click += btRefresh_Click;

                                pnlSinglecombo.Children.Add(refreshButton);

                                wpnlMacroItems.Children.Add(pnlSinglecombo);
                            }
                            break;
                        // Works like the combo case but allows several selections. GetReportQuery
                        // rejects the run if nothing is selected.
                        case "multiselectcombo":
                            {
                                MultiSelectComboBox mscombobox = new MultiSelectComboBox();
                                mscombobox.Name = "xMacro_" + targetCleanedUpmacro;
                                mscombobox.Width = 250;

                                UpdateMultiSelectComboBox(mscombobox, inputMac);

                                StackPanel pnlSinglecombo = new StackPanel();
                                pnlSinglecombo.Orientation = Orientation.Horizontal;
                                pnlSinglecombo.Children.Add(mscombobox);

                                Button refreshButton = new Button();
                                refreshButton.Width = 25;
                                refreshButton.Height = 25;
                                refreshButton.Margin = new Thickness(10, 0, 0, 0);
                                Image imgbrowse = new Image();
                                BitmapImage golden_image = ImageConverter.convertBitToBitmap(Properties.Resources.refresh);
                                imgbrowse.Source = golden_image;
                                refreshButton.Content = imgbrowse;
                                refreshButton.Name = "btnBrowse";
                                refreshButton.Tag = inputMac;
                                refreshButton.Click += btMSRefresh_Click;
                                pnlSinglecombo.Children.Add(refreshButton);
                                wpnlMacroItems.Children.Add(pnlSinglecombo);
                            }
                            break;
                        // The password is read back through PasswordBox.Password in
                        // GetReportQuery.
                        case "password":
                            {
                                PasswordBox pbox = new PasswordBox();
                                pbox.Name = "xMacro_" + targetCleanedUpmacro;
                                pbox.Width = 250;
                                pbox.PasswordChar = '*';
                                wpnlMacroItems.Children.Add(pbox);
                            }
                            break;
                        // No input control is built; the row shows only the key label added below.
                        // In GetReportQuery an exact "{TaskReferences}" macro is replaced with the
                        // transport server list instead.
                        case "taskreferences":
                            break;
                        // Any unknown type becomes a free-text box. Pressing Enter in it starts
                        // generation, and a KeyForMyApps option, from its fourth character onward,
                        // becomes the watermark.
                        default:
                            {
                                TextBox tbInput = new TextBox();
                                tbInput.Tag = inputMac.ToString();
                                tbInput.Name = "xMacro_" + targetCleanedUpmacro;
                                tbInput.Width = 250;
                                tbInput.KeyDown += tbInput_KeyDown;
                                //Add watermark to text box
                                if (!string.IsNullOrWhiteSpace(targetMyAppsKeys))
                                {
                                    targetMyAppsKeys = targetMyAppsKeys.Substring(3);
                                    tbInput.SetValue(TextBoxHelper.WatermarkProperty, targetMyAppsKeys);
                                }
                                wpnlMacroItems.Children.Add(tbInput);
                            }
                            break;
                    }

                    // A "Note:" option adds a trailing label holding the text after its first
                    // colon. It has to come after the label part, so index 0 does not count.
                    int notRefreshIndex = Options.FindIndex(x => x.StartsWith("Note:", StringComparison.OrdinalIgnoreCase));
                    if (notRefreshIndex > 0)
                    {
                        Label lblToolTip = new Label();
                        lblToolTip.Content = Options[notRefreshIndex].Substring((Options[notRefreshIndex].IndexOf(":") + 1));
                        wpnlMacroItems.Children.Add(lblToolTip);
                    }
                    // datetime rows add their own labels, and to_param rows either join the
                    // fromutc row or stand alone, so only the other types get the key label placed
                    // at the front.
                    if (!optionName.ToLower().Equals("to_param") && !optionName.ToLower().Equals("datetime"))
                    {
                        wpnlMacroItems.Children.Insert(0, lblKey);
                    }
                }
                else if (Options.Count == 1)
                {
                    lblKey.Content = Options[0];
                    TextBox tbInput = new TextBox();
                    tbInput.Tag = inputMac.ToString();
                    tbInput.Name = "xMacro_" + targetCleanedUpmacro;
                    tbInput.Width = 100;
                    wpnlMacroItems.Children.Add(lblKey);
                    wpnlMacroItems.Children.Add(tbInput);
                }
                // Rows that stayed empty are not added, for example a to_param row whose controls
                // went into the fromutc row.
                if (wpnlMacroItems.Children.Count > 0)
                {
                    pnlInput.Children.Add(wpnlMacroItems);
                }
            }
        }

        /// <summary>
        /// Builds a two-condition date filter: label, operator, date, an AND/OR joiner, a second
        /// label, operator and date. The control names join a prefix, the label and the id, and
        /// GetReportQuery rebuilds these same names to read the values back.
        /// </summary>
        private void AddDateTimeExInputControls(Panel wpnlOutput, string id, string key1, string key2)
        {
            Label lblKey1 = new Label();
            lblKey1.Width = 120;
            lblKey1.HorizontalContentAlignment = HorizontalAlignment.Right;
            lblKey1.VerticalContentAlignment = VerticalAlignment.Center;
            lblKey1.Content = key1 + ":";
            wpnlOutput.Children.Add(lblKey1);

            ComboBox cmbOperator1 = new ComboBox();
            cmbOperator1.Name = "cmbOperator_" + key1 + id;
            cmbOperator1.Width = 125;
            foreach (KeyValuePair<string, string> operatorItem in GingerEx.Utilities.Common.RelationalOperators)
            {
                cmbOperator1.Items.Add(new GingerEx.Utilities.ListBoxItemObject() { Text = operatorItem.Key, Tag = operatorItem.Value });
            }
            // The first operator defaults to the item at index 1 of Common.RelationalOperators and
            // the second one, below, to index 3.
            cmbOperator1.SelectedIndex = 1;
            wpnlOutput.Children.Add(cmbOperator1);

            DatePicker dtpExControl1 = new DatePicker();
            dtpExControl1.Width = 120;
            dtpExControl1.Margin = new Thickness(3, 0, 0, 0);
            dtpExControl1.SelectedDate = DateTime.Now;
            dtpExControl1.Name = "dtpExControl_" + key1 + id;
            wpnlOutput.Children.Add(dtpExControl1);

            ComboBox cmbAndOr = new ComboBox();
            cmbAndOr.Name = "cmbAndOr_" + id;
            cmbAndOr.Margin = new Thickness(6, 0, 0, 0);
            cmbAndOr.Items.Add(new GingerEx.Utilities.ListBoxItemObject() { Text = "AND", Tag = "AND" });
            cmbAndOr.Items.Add(new GingerEx.Utilities.ListBoxItemObject() { Text = "OR", Tag = "OR" });
            // Defaults to the second item, OR.
            cmbAndOr.SelectedIndex = 1;
            wpnlOutput.Children.Add(cmbAndOr);

            Label lblKey2 = new Label();
            lblKey2.VerticalContentAlignment = VerticalAlignment.Center;
            lblKey2.Margin = new Thickness(6, 0, 0, 0);
            lblKey2.Content = key2;
            wpnlOutput.Children.Add(lblKey2);

            ComboBox cmbOperator2 = new ComboBox();
            cmbOperator2.Width = 120;
            cmbOperator2.Margin = new Thickness(3, 0, 0, 0);
            cmbOperator2.Name = "cmbOperator_" + key2 + id;
            foreach (KeyValuePair<string, string> operatorItem in GingerEx.Utilities.Common.RelationalOperators)
            {
                cmbOperator2.Items.Add(new GingerEx.Utilities.ListBoxItemObject() { Text = operatorItem.Key, Tag = operatorItem.Value });
            }
            cmbOperator2.SelectedIndex = 3;
            wpnlOutput.Children.Add(cmbOperator2);

            DatePicker dtpExControl2 = new DatePicker();
            dtpExControl2.Width = 120;
            dtpExControl2.Margin = new Thickness(6, 0, 0, 0);
            dtpExControl2.SelectedDate = DateTime.Now;
            dtpExControl2.Name = "dtpExControl_" + key2 + id;
            wpnlOutput.Children.Add(dtpExControl2);

        }


        /// <summary>
        /// Sets dtpFrom and dtpTo for the selected period. dtpTo first defaults to the last second
        /// of today, which is Today plus 24 hours minus one second, and some cases then override
        /// it.
        /// </summary>
        private void SetPeriod()
        {
            dtpTo.SelectedDate = DateTime.Today.AddHours(24).AddSeconds(-1);
            switch (cmbPeriod.SelectedItem.ToString())
            {
                // If it is now 14:00, from becomes yesterday at 14:00 and to stays today at
                // 23:59:59.
                case "Current Day":
                    {
                        dtpFrom.SelectedDate = DateTime.Now.AddHours(-24);
                        break;
                    }
                // From is yesterday at midnight, and to is dtpFrom's DisplayDate plus 24 hours.
                case "Last 24 Hours":
                    {
                        dtpFrom.SelectedDate = DateTime.Today.AddDays(-1);
                        dtpTo.SelectedDate = dtpFrom.DisplayDate.AddHours(24);
                        break;
                    }
                case "Last 7 Days":
                    {
                        dtpFrom.SelectedDate = DateTime.Now.AddDays(-7);
                        break;
                    }
                // DayOfWeek counts from Sunday as 0. On a Wednesday (3), from is today minus 10
                // days and to is today minus 3 days, which is the Sunday starting this week. On a
                // Sunday, from is today minus 7 days and to is today.
                case "Current Week":
                    {
                        dtpFrom.SelectedDate = DateTime.Today.AddDays((-(int)DateTime.Now.DayOfWeek) - 7);
                        dtpTo.SelectedDate = DateTime.Today.AddDays((-(int)DateTime.Now.DayOfWeek));
                        break;
                    }
                case "Last 30 Days":
                    {
                        dtpFrom.SelectedDate = DateTime.Today.AddDays(-30);
                        break;
                    }
                // From is the first of the previous month. In April, challangeDays is DaysInMonth
                // of March, which is 31, and to is dtpFrom's DisplayDate plus those 31 days.
                case "Current Month":
                    {
                        dtpFrom.SelectedDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
                        int challangeDays = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Now.AddMonths(-1).Month);
                        dtpTo.SelectedDate = dtpFrom.DisplayDate.AddDays(challangeDays);
                        break;
                    }
                default:
                    {
                        dtpFrom.SelectedDate = DateTime.Now.AddHours(-24);
                        break;
                    }
            }
        }



        /// <summary>
        /// Validates the page state, builds the report arguments and starts GenerateReport on a new
        /// thread. isRefresh becomes reportOptions.IsSyncNow, and isKeepView tells the viewer to
        /// keep its current layout when the data arrives.
        /// </summary>
        private void StartReportGeneration(bool isRefresh, bool isKeepView = false, bool isTurboSync = false)
        {
            var selectedReport = GingerEx.GingerExReport.GetReport(currentReportName);
            //Need Enable custom List for custom report only
            var customListMacro = InputMacro.GetCustomReportInputs(selectedReport.ReportName).FirstOrDefault(x => x.StartsWith("{") && x.Contains("EnableCustomList:"));

            // When the custom report has an EnableCustomList input, its combo box must have items
            // and a selection; otherwise the run stops with a message.
            if (selectedReport != null && !string.IsNullOrEmpty(customListMacro))
            {
                var userControlKey = customListMacro.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "")
                                       .Replace("EnableCustomList:", "");
                var customComboBox = MahApps.Metro.Controls.TreeHelper.FindChild<ComboBox>(this.pnlInput, "xMacro_" + userControlKey);
                if (customComboBox.Items.Count == 0 || customComboBox.SelectedIndex < 0)
                {
                    MessageBox.Show("Select atleast one item from list", "Selection Message", MessageBoxButton.OK,
                                        MessageBoxImage.Information);
                    return;
                }
            }

            string message = string.Empty;
            // An empty scope list ends the run. An AzureAD report, whatever its scope type, asks
            // for a Microsoft 365 AD scope, and any other feature asks for an Exchange scope.
            if (cmb_Server.Items.Count == 0)
            {
                if (selectedReport.Feature == GingerEx.Utilities.Feature.AzureAD)
                {
                    if (selectedReport.ScopeType == GingerEx.Utilities.ScopeType.Organization)
                    {
                        message = "Please add Microsoft 365 AD Scope to execute this Report !";
                    }
                    else if (selectedReport.ScopeType == GingerEx.Utilities.ScopeType.Domain)
                    {
                        message = "Please add Microsoft 365 AD Scope to execute this Report !";
                    }
                    else if (selectedReport.ScopeType == GingerEx.Utilities.ScopeType.Server)
                    {
                        message = "Please add Microsoft 365 AD Scope to execute this Report !";
                    }
                    else
                    {
                        message = "Please add Microsoft 365 AD Scope to execute this Report !";
                    }
                }
                else
                {
                    message = "Please add Microsoft Exchange Scope to execute this Report !";
                }

                MessageBox.Show(message, "Selection Message", MessageBoxButton.OK);
                return;
            }

            string seleName = "";
            seleName = cmb_Server.SelectedItem.ToString();
            // The scope is re-read from the current selection, so a scope change after the page
            // was built takes effect for this run.
            scopeDetail = GingerEx.Settings.ScopeConfig.GetExchConfigDetail(seleName);

            // The run stops here if a required PowerShell module is missing; the check has already
            // shown its own dialog.
            bool isModuleInstalled = IsRequiredPowershellModuleInstalled(scopeDetail, selectedReport);
            if (isModuleInstalled)
            {
                List<object> inputs = new List<object>();
                List<string> descriptions = new List<string>();
                List<GExArgument> arguments = new List<GExArgument>();
                try
                {
                    // Validation errors thrown while reading the inputs, such as an empty
                    // multi-select, are caught below and shown as a message, and no thread is
                    // started.
                    string query = GetReportQuery(selectedReport, out descriptions, out arguments);
                    ReportCallBackInfo reportCallBackInfo = new ReportCallBackInfo();
                    ReportOptions reportOptions = new ReportOptions();
                    reportCallBackInfo.ReportControl = this;
                    reportCallBackInfo.ReportUpdateDelegate = new ReportUpdateDelegate(UpdateReportStatus);
                    reportOptions.IsSyncNow = isRefresh;
                    reportOptions.CallBackInfo = reportCallBackInfo;
                    // The worker reads this list back by position: 0 scope, 1 query, 2
                    // descriptions, 3 report, 4 isRefresh, 5 reportOptions, 7 arguments, 8
                    // isKeepView. GenerateReport never reads StringResolver.UtilityFeatures at slot 6, but
                    // it keeps the later slots in place. Add, remove or reorder entries here only
                    // together with the casts in GenerateReport.
                    inputs.Add(scopeDetail);
                    inputs.Add(query);
                    inputs.Add(descriptions);
                    inputs.Add(selectedReport);
                    inputs.Add(isRefresh);
                    inputs.Add(reportOptions);
                    inputs.Add(StringResolver.UtilityFeatures);
                    inputs.Add(arguments);
                    inputs.Add(isKeepView);

                    // The worker runs in a single-threaded apartment. The UI state changes go
                    // through the dispatcher, not directly from this thread.
                    generateReportThread = new Thread(new ParameterizedThreadStart(GenerateReport));
                    generateReportThread.SetApartmentState(ApartmentState.STA);
                    generateReportThread.Start(inputs);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Selection Message", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Worker-thread body. It posts the started and running states, unpacks the positional
        /// inputs, fetches the data through the SQL-backed or the PowerShell path, posts the
        /// stopped state and hands the data to the viewer. An abort from btStop_Click and a
        /// BadImageFormatException end the thread without a message, and the runtime re-raises the
        /// abort when its catch block ends.
        /// </summary>
        private void GenerateReport(object inputs)
        {
            try
            {
                // Each outer post runs at Send priority and queues the real update again at normal
                // priority. Start is queued before Running, so the status ends as "Report
                // Generation Running".
                dispatcher.BeginInvoke(new Action(() => dispatcher.BeginInvoke(new Action(OnReportGenerationStart))), DispatcherPriority.Send);
                dispatcher.BeginInvoke(new Action(() => dispatcher.BeginInvoke(new Action(OnReportGeneration))), DispatcherPriority.Send);
                GingerEx.Reports.ReportDetailData reportData = new GingerEx.Reports.ReportDetailData();
                // The casts below depend on the slot order built in StartReportGeneration.
                List<object> reportInputs = (List<object>)inputs;
                GingerEx.Settings.ScopeConfig scopeDetail = (GingerEx.Settings.ScopeConfig)reportInputs[0];
                GingerEx.GingerExReport report = (GingerEx.GingerExReport)reportInputs[3];
                List<GExArgument> arguments = (List<GExArgument>)reportInputs[7];
                bool isRefresh = (bool)reportInputs[4];
                bool isKeepView = (bool)reportInputs[8];
                ReportOptions reportOptions = (ReportOptions)reportInputs[5];
                if (!report.IsPowershellReport)
                {
                    // Collects the column names of all saved views for the report. If there are
                    // any, the report's own attribute columns come first and the view columns
                    // follow. For example, views ["Name","Size","Name"] and report columns
                    // ["Id","Name"] give ["Id","Name","Size"], because Union drops duplicates.
                    List<string> selectedColumns = ReportViewInfo.LoadViews(report.ReportID).SelectMany(x => x.ColumnDetails.Select(b => b.Name)).ToList();
                    if (selectedColumns.Count > 0)
                    {
                        selectedColumns = AttributeInfo.GetReportColumns(report.ReportID, report.Target).Union(selectedColumns.Distinct()).ToList();
                    }
                    reportData = GingerEx.Reports.ReportGenerator.GetReportData(scopeDetail, report, arguments, selectedColumns, reportOptions);

                }
                else
                {
                    // PowerShell reports use the query text from slot 1, which already has any
                    // TaskReferences or PSUrl replacement applied.
                    reportData = GingerEx.Reports.ReportGenerator.GetPSReportData(scopeDetail, report, arguments, reportInputs[1].ToString());
                }
                dispatcher.BeginInvoke(new Action(() => dispatcher.BeginInvoke(new Action(OnReportGenerationStop))), DispatcherPriority.Send);
                // The data reaches the viewer on the UI side through the page's BeginInvoke,
                // together with the descriptions from slot 2.
                this.BeginInvoke(() => reportViewer.SetReportData(scopeDetail, reportData, (List<string>)reportInputs[2], false, isKeepView));
            }
            catch (ThreadAbortException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            catch (Exception ex)
            {
                // The error is logged first. The UI is then returned to the stopped state, and the
                // message box is shown from the worker thread; a failure there is only logged.
                ElreVan.Utilities.Tracer.LogException(ex);
                try
                {
                    dispatcher.BeginInvoke(new Action(() => dispatcher.BeginInvoke(new Action(OnReportGenerationStop))), DispatcherPriority.Send);
                    MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "Unexpected Exception", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex2)
                {
                    ElreVan.Utilities.Tracer.LogException(ex2);
                }
            }
        }

        /// <summary>
        /// Shows the running state: the generate button is disabled, the sync panel hidden and the
        /// stop button and progress bar shown. SetProgressMessage only writes while the stop button
        /// is visible.
        /// </summary>
        private void OnReportGenerationStart()
        {
            tb_Status.Text = "Report Generation Started";
            btn_Generate.IsEnabled = false;
            spSync.Visibility = System.Windows.Visibility.Collapsed;
            tb_Status.Visibility = System.Windows.Visibility.Visible;
            btn_Stop.Visibility = System.Windows.Visibility.Visible;

            pbStatus.Visibility = System.Windows.Visibility.Visible;

        }
        private void OnReportGeneration()
        {
            tb_Status.Text = "Report Generation Running";
        }

        /// <summary>
        /// Returns the UI to idle. It runs on the dispatcher after a run and directly from
        /// btStop_Click.
        /// </summary>
        private void OnReportGenerationStop()
        {
            tb_Status.Text = "Report Generation Completed";
            btn_Generate.IsEnabled = true;
            tb_Status.Visibility = System.Windows.Visibility.Visible;
            btn_Stop.Visibility = System.Windows.Visibility.Collapsed;
            spSync.Visibility = System.Windows.Visibility.Visible;
            pnlReportViewer.Visibility = System.Windows.Visibility.Visible;
            pbStatus.Visibility = System.Windows.Visibility.Collapsed;
            tb_Status.Text = "Not synced yet !";
            // PowerShell, Teams, Skype for Business and PowerApps reports hide the sync status.
            // All other reports show it.
            if (report != null && (report.IsPowershellReport || report.Target.Equals(GingerEx.Utilities.Target.MicrosoftTeams.ToString()) ||
                report.Target.Equals(GingerEx.Utilities.Target.SkypeForBusiness.ToString()) || report.Target.Equals(GingerEx.Utilities.Target.PowerApps.ToString())))
            {
                tb_Status.Visibility = System.Windows.Visibility.Collapsed;
                spSync.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                tb_Status.Visibility = System.Windows.Visibility.Visible;
                spSync.Visibility = System.Windows.Visibility.Visible;
            }
            // The final status text is the stored sync time for the selected scope and the
            // report's first required target. This replaces the earlier "Completed" text.
            DateTime? syncTime = GingerEx.Settings.GEReportTask.GetReportTaskSyncTime(cmb_Server.SelectedItem.ToString(), report.RequiredTargets[0]);
            tb_Status.Text = syncTime == null ? "Not synced yet !" : "Last synced time : " + syncTime.Value.ToLocalTime().ToString();
        }

        /// <summary>
        /// Turns the page's input controls into the query text, the description list and the
        /// GExArgument list. Each control is found by the same "xMacro_" name that AddInputControls
        /// gave it. The method throws when a required multi-select is empty, and it rewrites
        /// report.Description with the entered text.
        /// </summary>
        private string GetReportQuery(GingerEx.GingerExReport report, out List<string> description, out List<GExArgument> arguments)
        {
            GingerEx.Settings.ScopeConfig exchConfig = GingerEx.Settings.ScopeConfig.GetExchConfigDetail(cmb_Server.SelectedItem.ToString());
            List<string> inputs = GingerEx.GingerExReport.GetReportInputs(report);
            arguments = new List<GExArgument>();
            string query = report.Query;
            description = new List<string>();
            // Every custom input that starts with a brace gets an argument whose value is the Tag
            // of the item selected in the EnableCustomList combo box. No argument is added when
            // there is no such input.
            if (report.Query.Equals("CustomQuery"))
            {
                foreach (var macro in InputMacro.GetCustomReportInputs(report.ReportName))
                {
                    if (macro.StartsWith("{"))
                    {
                        var userControlKey = InputMacro.GetCustomReportInputs(report.ReportName).Where(x => x.StartsWith("{") && x.Contains("EnableCustomList:")).FirstOrDefault();
                        var tbInput = userControlKey?.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "")
                                      .Replace("EnableCustomList:", "");
                        if (!string.IsNullOrEmpty(userControlKey))
                        {
                            var customControlData = (ListBoxItemObject)MahApps.Metro.Controls.TreeHelper.FindChild<ComboBox>(this.pnlInput, "xMacro_" + tbInput).SelectedItem;
                            arguments.Add(new GExArgument() { Macro = macro, Value = customControlData.Tag.ToString() });
                        }
                    }
                }
            }
            foreach (var macro in inputs)
            {
                //0 - Label
                //1 - Input type
                List<string> inputOptions = macroResolver(macro);
                // This macro is replaced directly in the query text instead of becoming an
                // argument. The scope's transport servers ["EX1","EX2"] become @('EX1','EX2'), and
                // an empty list becomes @().
                if (macro.Equals("{TaskReferences}", StringComparison.OrdinalIgnoreCase))
                {
                    List<string> PStemps = new List<string>();
                    foreach (string ps in exchConfig.TransportServers)
                        PStemps.Add("'" + ps + "'");
                    string CommaseparatedPStemps = String.Join(",", PStemps.ToArray());

                    string listTransportServers = "@(" + CommaseparatedPStemps + ")";
                    query = query.Replace(macro, listTransportServers);
                }
                else if (macro.Equals("{PSUrl}", StringComparison.OrdinalIgnoreCase))
                {
                    // The PSUrl macro is also replaced directly in the query text, using the
                    // scope's Exchange server.
                    query = query.Replace(macro, GingerEx.GingerExReport.GetEWSCommonQuery(exchConfig.ExchangeServer));
                }
                else if (inputOptions.Count > 1)
                {
                    // Strips the same markers as the control naming in AddInputControls, including
                    // "Label:", so the lookup finds the control built for this macro.
                    var cleanMacro = macro.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "").Replace("Label:", "")
                        .Replace("EnableCustomList:", "");
                    var type = inputOptions[1].ToLower();
                    switch (type)
                    {
                        case "integer":
                            {
                                Xceed.Wpf.Toolkit.IntegerUpDown intControl = MahApps.Metro.Controls.TreeHelper.FindChild<Xceed.Wpf.Toolkit.IntegerUpDown>(this.pnlInput, "xMacro_" + cleanMacro);
                                arguments.Add(new GExArgument() { Macro = macro, Value = intControl.Value.ToString() });
                            }
                            break;
                        case "boolean":
                            {
                                CheckBox cbControl = MahApps.Metro.Controls.TreeHelper.FindChild<CheckBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                arguments.Add(new GExArgument() { Macro = macro, Value = cbControl.IsChecked.ToString() });
                            }
                            break;
                        case "combo":
                        case "enum":
                            {
                                ComboBox controlData = MahApps.Metro.Controls.TreeHelper.FindChild<ComboBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                var selectedData = (ListBoxItemObject)controlData.SelectedItem;
                                arguments.Add(new GExArgument() { Macro = macro, Value = (selectedData.Tag).ToString() });
                            }
                            break;
                        case "multiselectcombo":
                            {
                                MultiSelectComboBox controlData = MahApps.Metro.Controls.TreeHelper.FindChild<MultiSelectComboBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                // A multi-select with nothing chosen throws, and
                                // StartReportGeneration reports the error. Otherwise the display
                                // values are turned into a SQL list value.
                                if (controlData.SelectedItems == null || controlData.SelectedItems.Count == 0)
                                {
                                    throw new Exception("Select atleast one item from list");
                                }
                                arguments.Add(new GExArgument() { Macro = macro, Value = (StringResolver.GetSqlQueryForListValues(controlData.SelectedItems.Values.Select(a=>a.ToString()).ToList())) });
                            }

                            break;
                        case "datetime":
                            {
                                // Rebuilds the control names that AddDateTimeExInputControls used.
                                // With the labels Created and Modified, the value has the form
                                // Created~op1~'date1'~joiner~Modified~op2~'date2', where op is
                                // each operator's Tag, joiner is the AND/OR combo's SelectedValue
                                // as text, and the dates use SharpPointDateFormat.
                                var Indexlength = inputOptions.FindIndex(x => x.StartsWith("Length:", StringComparison.OrdinalIgnoreCase));
                                var dateTimeLabels = inputOptions[Indexlength].Substring(8).Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                var label1 = dateTimeLabels[0];
                                var label2 = dateTimeLabels.Count > 1 ? dateTimeLabels[1] : dateTimeLabels[0];
                                ComboBox cmbOperator1 = MahApps.Metro.Controls.TreeHelper.FindChild<ComboBox>(this.pnlInput, "cmbOperator_" + label1 + cleanMacro);
                                DatePicker dtpControl1 = MahApps.Metro.Controls.TreeHelper.FindChild<DatePicker>(this.pnlInput, "dtpExControl_" + label1 + cleanMacro);
                                ComboBox cmbAndOr = MahApps.Metro.Controls.TreeHelper.FindChild<ComboBox>(this.pnlInput, "cmbAndOr_" + cleanMacro);
                                ComboBox cmbOperator2 = MahApps.Metro.Controls.TreeHelper.FindChild<ComboBox>(this.pnlInput, "cmbOperator_" + label2 + cleanMacro);
                                DatePicker dtpControl2 = MahApps.Metro.Controls.TreeHelper.FindChild<DatePicker>(this.pnlInput, "dtpExControl_" + label2 + cleanMacro);
                                string paramValue = label1 + "~" + ((ListBoxItemObject)(cmbOperator1.SelectedItem)).Tag.ToString() + "~'" + dtpControl1.SelectedDate.Value.ToString(Constants.SharpPointDateFormat) +
                                                    "'~" + cmbAndOr.SelectedValue.ToString() +
                                                    "~" + label2 + "~" + ((ListBoxItemObject)(cmbOperator2.SelectedItem)).Tag.ToString() + "~'" +
                                                    dtpControl2.SelectedDate.Value.ToString(Constants.SharpPointDateFormat) + "'";
                                arguments.Add(new GExArgument() { Macro = macro, Value = paramValue });
                            }
                            break;
                        case "fromutc":
                            {
                                // fromutc and to_param use the PowerShell date format for
                                // PowerShell reports and the SharpPoint format otherwise. The from
                                // case always uses PowershellQueryFormat, and from_param always
                                // uses yyyy-MM-dd.
                                arguments.Add(new GExArgument() { Macro = macro, Value = dtpFrom.SelectedDate.Value.ToString(report.IsPowershellReport ? Constants.PowershellDateFormat : Constants.SharpPointDateFormat) });
                            };
                            break;
                        case "from":
                            {
                                arguments.Add(new GExArgument() { Macro = macro, Value = dtpFrom.SelectedDate.Value.ToString(Constants.PowershellQueryFormat) });

                            };
                            break;
                        case "from_param":
                            {
                                arguments.Add(new GExArgument() { Macro = macro, Value = dtpFrom.SelectedDate.Value.ToString("yyyy-MM-dd") });
                            }
                            break;
                        case "to_param":
                            {
                                arguments.Add(new GExArgument() { Macro = macro, Value = dtpTo.SelectedDate.Value.ToString(report.IsPowershellReport ? Constants.PowershellDateFormat : Constants.SharpPointDateFormat) });
                            }
                            break;
                        case "graphticketmanagement":
                        case "externalcsv":
                            {
                                // The description shows the picked names from Text, while the
                                // argument carries the identifiers that btADBrowseArg_Click stored
                                // in Tag.
                                var controlData = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                report.Description = report.Description.Replace(macro, controlData.Text);
                                arguments.Add(new GExArgument() { Macro = macro, Value = controlData.Tag.ToString() });
                                break;
                            }
                        case "password":
                            {
                                var controlData = MahApps.Metro.Controls.TreeHelper.FindChild<PasswordBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                arguments.Add(new GExArgument() { Macro = macro, Value = controlData.Password });
                                break;
                            }
                        case "file":
                        case "browsedialog":
                            {
                                var controlData = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                report.Description = report.Description.Replace(macro, controlData.Text);
                                arguments.Add(new GExArgument() { Macro = macro, Value = controlData.Text });
                                break;
                            }
                        case "taskreferences":
                            {
                                arguments.Add(new GExArgument() { Macro = macro, Value = string.Empty });
                                break;
                            }
                        case "browseadobject":
                            {
                                // The argument is the text box's Tag serialized as JSON, and the
                                // description gets the visible text.
                                var controlData = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                report.Description = report.Description.Replace(macro, controlData.Text);
                                arguments.Add(new GExArgument() { Macro = macro, Value = JsonConvert.SerializeObject(controlData.Tag) });
                                break;
                            }
                        case "browsefileandfolder":
                        case "browsesharepoint":
                        default:
                            {
                                // Covers the file, folder and SharePoint browsers and every
                                // unknown type, all read from a text box.
                                TextBox controlData = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, "xMacro_" + cleanMacro);
                                //UpdateDescription if required to view on generated report
                                report.Description = report.Description.Replace(macro, controlData.Text);

                                bool isMultiSelect = false;
                                // Only whether the last option parses as a bool matters, not its
                                // value. When it does, the text is split on '#', the separator
                                // btBrowseArg_Click joins with, and the values become a SQL list
                                // or a PowerShell array string depending on the report kind.
                                if (bool.TryParse(inputOptions.Last(), out isMultiSelect))
                                {
                                    List<string> values = controlData.Text.Trim().Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                    if (values.Count == 0)
                                    {
                                        throw new Exception("Select atleast one item from list");
                                    }
                                    if (!report.IsPowershellReport)
                                    {
                                        arguments.Add(new GExArgument() { Macro = macro, Value = StringResolver.GetSqlQueryForListValues(values) });
                                    }
                                    else
                                    {
                                        arguments.Add(new GExArgument() { Macro = macro, Value = StringResolver.GetPowershellArrayString(values) });

                                    }
                                }
                                else
                                {
                                    arguments.Add(new GExArgument() { Macro = macro, Value = controlData.Text });
                                }
                            }
                            break;
                    }
                }
                else if (inputOptions.Count == 1)
                {
                    // Single-part macros are cleaned without removing "Label:", which matches a
                    // single-part macro that has no "Label:" marker.
                    var cleanMacro = macro.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "")
                        .Replace("EnableCustomList:", "");
                    //UpdateDescription if required to view on generated report
                    TextBox controlData = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, "xMacro_" + cleanMacro);
                    report.Description = report.Description.Replace(macro, controlData.Text);
                    arguments.Add(new GExArgument() { Macro = macro, Value = controlData.Text });
                }
            }
            // The description list gets at most one entry: the report description after all macro
            // replacements.
            if (!string.IsNullOrEmpty(report.Description))
            {
                description.Add(report.Description);
            }
            return query;
        }
        #endregion

        #region Control Events
        #region Report Controls Events
        #region Report Status
        /// <summary>
        /// Progress callback passed to the report generator through ReportCallBackInfo. Progress
        /// messages only update the status text. A "Help" report is shown as is, and any other
        /// partial data updates the status text and is pushed to the viewer with both of the last
        /// two flags true.
        /// </summary>
        private void UpdateReportStatus(GingerEx.Utilities.ResultInfo resultInfo)
        {

            if (resultInfo.IsProgressMsg)
            {
                if (!string.IsNullOrEmpty(resultInfo.Message))
                {
                    SetProgressMessage(resultInfo.Message);
                }
                return;
            }

            if (resultInfo.ReportData != null)
            {
                if (resultInfo.ReportData.Report.ReportName.Equals("Help"))
                {
                    reportViewer.SetReportData(resultInfo.Scope, resultInfo.ReportData, new List<string>() { resultInfo.ReportData.Report.Description }, false, false);
                    return;
                }

                // Without a message, the status counts progress, for example "Analyzing... 3 of 10
                // records."
                if (string.IsNullOrEmpty(resultInfo.Message))
                {
                    SetProgressMessage("Analyzing... " + resultInfo.ItemNo + " of " + resultInfo.TotalItems + " records.");
                }
                else
                {
                    SetProgressMessage(resultInfo.Message);
                }
                reportViewer.SetReportData(resultInfo.Scope, resultInfo.ReportData, new List<string>() { resultInfo.ReportData.Report.Description }, true, true);
            }
        }

        /// <summary>
        /// Status text changes only while the stop button is visible, so callbacks that arrive
        /// after a stop or after completion cannot overwrite the final status.
        /// </summary>
        private void SetProgressMessage(string status)
        {
            if (btn_Stop.Visibility == System.Windows.Visibility.Visible)
            {
                tb_Status.Text = status;
            }
        }

        /// <summary>
        /// A report with ID "0" is never re-run from the viewer. Otherwise the viewer's SyncNow
        /// flag becomes isRefresh and the current view is kept.
        /// </summary>
        private void ReportViewer_RefreshReportEventHandler(object sender, EventArgsExt e)
        {
            if (report.ReportID.ToString().Equals("0"))
            {
                return;
            }
            StartReportGeneration(e.SyncNow, true);
        }
        #endregion
        #endregion

        #region Framework

        /// <summary>
        /// Returns false when a needed module is missing; in that case
        /// IsThisPowershellModuleInstalled has already shown its install dialog. For a Server or
        /// All scope and a non-PowerShell report, only the first required target whose module is
        /// AzureAD is checked. A PowerShell report is checked by its own module and query for any
        /// scope type, and any other case returns true.
        /// </summary>
        private bool IsRequiredPowershellModuleInstalled(GingerEx.Settings.ScopeConfig scopeDetail, GingerEx.GingerExReport report)
        {
            bool status = true;
            if (scopeDetail.ScopeType == GingerEx.Utilities.ScopeType.Server || scopeDetail.ScopeType == GingerEx.Utilities.ScopeType.All)
            {
                if (!report.IsPowershellReport)
                {
                    foreach (string target in report.RequiredTargets)
                    {
                        TargetDetail targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(target)).FirstOrDefault();
                        if (targetDetail.PSModule == PowershellModule.AzureAD || targetDetail.CloudPSModule == PowershellModule.AzureAD)
                        {
                            status = IsThisPowershellModuleInstalled(PowershellModule.AzureAD, string.Empty);
                            break;
                        }
                    }
                    return status;
                }
            }

            if (report.IsPowershellReport)
            {
                status = IsThisPowershellModuleInstalled(report.PSModule, report.Query);
            }
            return status;
        }



        private bool IsThisPowershellModuleInstalled(PowershellModule psModule, string psQuery)
        {
            bool status = true;
            // The AzureAD branch is tested first, so a query that names both AzureAD and
            // SharePoint Online only gets the AzureAD check. Query text is matched
            // case-insensitively by lowering both sides.
            if (psModule == PowershellModule.AzureAD || psQuery.ToLower().Contains(PowershellModule.AzureAD.ToString().ToLower()) ||
                psQuery.ToLower().Contains(PowershellModule.AzureADPreview.ToString().ToLower()))
            {
                if (!GingerEx.Utilities.NetworkUtil.IsADAzurePowerShellModuleInstalled())
                {
                    status = false;
                    PSModuleInfo psModuleInfo = new PSModuleInfo();
                    psModuleInfo.ShowDialog();
                }
            }
            else if (psModule == PowershellModule.SPOService || psQuery.ToLower().Contains(PowershellModule.SPOService.ToString().ToLower()) ||
                psQuery.ToLower().Contains(PowershellModule.SPOManagementShell.ToString().ToLower()))
            {
                // The SharePoint Online module is checked the same way, and its own info dialog is
                // shown when the module is missing.
                if (!GingerEx.Utilities.NetworkUtil.IsSharePointOnlineModuleInstalled())
                {
                    status = false;
                    SPOModuleInfo msolInfo = new SPOModuleInfo();
                    msolInfo.ShowDialog();
                }
            }
            return status;
        }
        #endregion Framework

        #region Organization, Domain, Server actions

        /// <summary>
        /// Rebuilds cmb_Server from the saved scopes. Tenant scopes appear only for Graph API
        /// reports. Organization scopes appear only for AzureAD reports with an Organization or All
        /// scope type. Domain scopes appear only for Domain reports. Any other scope appears when
        /// either side is All or the two types are equal.
        /// </summary>
        public void UpdateExchangeServers(GingerEx.GingerExReport report)
        {
            cmb_Server.Items.Clear();
            List<GingerEx.Settings.ScopeConfig> servers = GingerEx.Settings.ScopeConfig.Load();
            List<string> scope = new List<string>();

            foreach (GingerEx.Settings.ScopeConfig server in servers)
            {
                if (server.ScopeType == GingerEx.Utilities.ScopeType.Tenant)
                {
                    if (report.Feature == GingerEx.Utilities.Feature.MicrosoftGraphAPI)
                        scope.Add(server.OrganizationName);
                }
                else if (server.ScopeType == GingerEx.Utilities.ScopeType.Organization)
                {
                    if (report.Feature == GingerEx.Utilities.Feature.AzureAD && (report.ScopeType == GingerEx.Utilities.ScopeType.Organization || report.ScopeType == GingerEx.Utilities.ScopeType.All))
                        scope.Add(server.OrganizationName);
                }
                else if (server.ScopeType == GingerEx.Utilities.ScopeType.Domain)
                {
                    if (report.ScopeType == GingerEx.Utilities.ScopeType.Domain)
                        scope.Add(server.OrganizationName);
                }
                else if (server.ScopeType == GingerEx.Utilities.ScopeType.All || report.ScopeType == GingerEx.Utilities.ScopeType.All || server.ScopeType == report.ScopeType)
                    scope.Add(server.OrganizationName);
            }
            foreach (var item in scope)
            {
                cmb_Server.Items.Add(item);
            }

            if (scope.Count > 0)
            {
                // The stored server is reused when it is in the list, except for Graph API
                // reports. Those always select the first entry and write it back to
                // HeapInfo.SelectedServer.
                if (report.Feature != GingerEx.Utilities.Feature.MicrosoftGraphAPI && scope.ToList().Contains(HeapInfo.SelectedServer, StringComparer.OrdinalIgnoreCase))
                {
                    cmb_Server.SelectedItem = HeapInfo.SelectedServer;
                }
                else
                {
                    cmb_Server.SelectedItem = scope[0].ToString();
                    HeapInfo.SelectedServer = cmb_Server.SelectedItem.ToString();
                }
            }
        }
        #endregion Organization, Domain, Server actions

        #region Input Data Events

        /// <summary>
        /// Enter in any free-text input starts generation, as the generate button does.
        /// </summary>
        private void tbInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnGenerate_Click(null, null);
            }
        }

        /// <summary>
        /// Removes braces and splits on '_', dropping empty parts. "{Start_From}" gives
        /// ["Start","From"]. "&lt;NotRefreshable&gt;" stays attached to whichever part holds it.
        /// </summary>
        private List<string> macroResolver(string macro)
        {
            macro = macro.Replace("{", "").Replace("}", "");
            return macro.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        /// <summary>
        /// Moves the first refreshableobject macro to the front and then the first taskreferences
        /// macro to position 1. [A, B_TaskReferences, C_RefreshableObject] becomes
        /// [C_RefreshableObject, B_TaskReferences, A]. The list is changed in place.
        /// </summary>
        private void ArrageMacroifNeed(ref List<string> Macros)
        {
            if (Macros.Any(x => x.ToLower().Contains("refreshableobject")))
            {
                var tempMacro = Macros.FirstOrDefault(x => x.ToLower().Contains("refreshableobject"));
                Macros.Remove(tempMacro);
                Macros.Insert(0, tempMacro);
            }
            if (Macros.Any(x => x.ToLower().Contains("taskreferences")))
            {
                var tempMacro = Macros.FirstOrDefault(x => x.ToLower().Contains("taskreferences"));
                Macros.Remove(tempMacro);
                Macros.Insert(1, tempMacro);
            }
        }

        /// <summary>
        /// Fills a combo box from the target's local view. For a macro shaped like
        /// "{Owner_Combo_T_D_V}", the target is T, the items show column D and carry column V as
        /// their Tag. Without a fifth part, D is used for both. Any failure is logged and leaves no
        /// selection.
        /// </summary>
        private void UpdateComboBox(ComboBox combo, string macro)
        {

            var values = macro.Replace("{", "").Replace("}", "").Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (values.Count() > 2)
            {
                try
                {
                    TargetDetail targetDetail = DBSettings.Load().TargetDetails.FirstOrDefault(x => (x.TargetName.Equals(values[2])));
                    targetDetail.OrganisationName = cmb_Server.SelectedItem.ToString();
                    combo.Items.Clear();

                    string displayNameColumn = values[3];
                    string valueNameColumn = values.Count() > 4 ? values[4] : displayNameColumn;
                    if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                    {
                        // With display D and value V, the query is "select distinct D,V from "
                        // plus the view name. The first row is selected when there are any rows.
                        string query = "select distinct " + displayNameColumn + "," + valueNameColumn + " from " + targetDetail.ViewName + " ";
                        List<Dictionary<string, object>> results = DBManager.GetDataAsDic(targetDetail.DatabaseName, query);

                        foreach (Dictionary<string, object> row in results)
                        {
                            GingerEx.Utilities.ListBoxItemObject item = new GingerEx.Utilities.ListBoxItemObject() { Tag = row[valueNameColumn].ToString(), Text = row[displayNameColumn].ToString() };
                            combo.Items.Add(item);
                        }
                        combo.SelectedIndex = results.Count > 0 ? 0 : -1;
                    }

                }
                catch (Exception ex)
                {
                    ElreVan.Utilities.Tracer.LogException(ex);
                    combo.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Fills the multi-select from the local view sorted by display column, keyed by display
        /// text. Rows with the same display text keep the last value read. A ConditionalAccess
        /// target uses the plans selected for the scope (name to plan ID) when any exist. A missing
        /// table is first filled through a loader dialog. Failures are only logged.
        /// </summary>
        private void UpdateMultiSelectComboBox(MultiSelectComboBox mscombo, string macro)
        {
            var values = macro.Replace("{", "").Replace("}", "").Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (cmb_Server.SelectedItem != null && values.Count() > 2)
            {
                try
                {
                    ScopeConfig exchConfig = ScopeConfig.GetExchConfigDetail(cmb_Server.SelectedItem.ToString());
                    if (exchConfig != null)
                    {
                        TargetDetail target = DBSettings.Load().TargetDetails.FirstOrDefault(x => (x.TargetName.Equals(values[2])));
                        target.OrganisationName = cmb_Server.SelectedItem.ToString();

                        if (target.TargetName.Equals(GingerEx.Utilities.Target.ConditionalAccess.ToString()))
                        {
                            List<PlanInfo> SelectedPlanList = PM_Settings.GetSelectedPlans(target.OrganisationName);
                            if (SelectedPlanList.Count > 0)
                            {
                                Dictionary<string, object> plans = new Dictionary<string, object>();
                                foreach (PlanInfo planItem in SelectedPlanList)
                                {
                                    plans[planItem.PlanName] = planItem.PlanId;
                                }
                                mscombo.SetSource(plans, target.TargetName, true);
                                return;
                            }
                        }

                        string displayNameColumn = values[3];
                        string valueNameColumn = values.Count() > 4 ? values[4] : displayNameColumn;
                        // The table is checked again after the loader, so the list is filled only
                        // if the update created it.
                        if (!DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
                        {
                            UtilityUI.Loader load = new UtilityUI.Loader(() =>
                            {
                                ExchangeData.UpdateExchangeData(scopeDetail, target);
                            });
                            load.ShowDialog();
                        }

                        if (DBManager.IsThisTableExists(target.TableName, target.DatabaseName))
                        {
                            string query = "select distinct " + displayNameColumn + "," + valueNameColumn + " from " + target.ViewName + " order by " + displayNameColumn;
                            List<Dictionary<string, object>> results = DBManager.GetDataAsDic(target.DatabaseName, query);

                            Dictionary<string, object> records = new Dictionary<string, object>();
                            foreach (Dictionary<string, object> row in results)
                                records[row[displayNameColumn].ToString()] = row[valueNameColumn].ToString();
                            mscombo.SetSource(records, target.TargetName, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ElreVan.Utilities.Tracer.LogException(ex);
                }
            }
        }

        #region OBJECT PICKER
        /// <summary>
        /// Handles the browse button of file, folder, SharePoint and AD-object inputs. Nothing
        /// happens without a selected scope. Picked identities are joined with '#' into the text
        /// box, the separator GetReportQuery splits on.
        /// </summary>
        private void btBrowseArg_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cmb_Server.SelectedItem != null)
            {

                this.Cursor = Cursors.Wait;
                string tempMacro = (sender as Button).Tag.ToString();
                string tbInput = "xMacro_" + tempMacro.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "")
                 .Replace("EnableCustomList:", "");
                TextBox txt = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, tbInput);
                var macroOptions = macroResolver(tempMacro);
                // A macro needs three parts unless it is BrowseSharePoint, which can do without a
                // target part because it always browses the SharePoint target.
                if (macroOptions.Count >= 3 || macroOptions[1].Equals("BrowseSharePoint", StringComparison.OrdinalIgnoreCase))
                {
                    TargetDetail targetDetail = null;
                    string identityColumn = string.Empty;
                    // For SharePoint, part 2, if present, names the identity column. For the
                    // general case, part 2 is the target and part 3 the identity column. Both fall
                    // back to the target's IdentityColumn.
                    if (macroOptions[1].Equals("BrowseSharePoint", StringComparison.OrdinalIgnoreCase))
                    {
                        targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(GingerEx.Utilities.Target.SharePoint.ToString())).FirstOrDefault();
                        identityColumn = macroOptions.Count > 2 ? macroOptions[2] : targetDetail.IdentityColumn;
                    }
                    else if (macroOptions[1].Equals("BrowseADObject", StringComparison.OrdinalIgnoreCase))
                    {
                        // BrowseADObject only opens the scope picker. targetDetail stays null, so
                        // the object browsing below is skipped and the text box is not changed
                        // here.
                        SPScopePicker SPScope = new SPScopePicker(GingerEx.Settings.ScopeConfig.GetExchConfigDetail(cmb_Server.SelectedItem.ToString()));
                        SPScope.ShowDialog();
                    }
                    else
                    {
                        targetDetail = DBSettings.Load().TargetDetails.Where(x => x.TargetName.Equals(macroOptions[2])).FirstOrDefault();
                        identityColumn = macroOptions.Count > 3 ? macroOptions[3] : targetDetail.IdentityColumn;
                    }

                    if (targetDetail != null)
                    {
                        ScopeConfig exchConfig = ScopeConfig.GetExchConfigDetail(cmb_Server.SelectedItem.ToString());
                        targetDetail.OrganisationName = exchConfig.OrganizationName;
                        List<string> AdditionalAttributesTemp = new List<string>();
                        // An option such as "AdditionalAttribute:a#b" asks the picker for the
                        // extra attributes a and b. It must come after the label part.
                        int AdditionalAttributeIndex = macroOptions.FindIndex(x => x.StartsWith("AdditionalAttribute:", StringComparison.OrdinalIgnoreCase));
                        if (AdditionalAttributeIndex > 0)
                        {
                            AdditionalAttributesTemp = macroOptions[AdditionalAttributeIndex].Substring(macroOptions[AdditionalAttributeIndex].IndexOf(":") + 1).Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        }
                        bool isMultiSelect = false;
                        bool isMultiSelectAllowed = bool.TryParse(macroOptions.Last(), out isMultiSelect);
                        List<string> objects = UtilityUI.ObjectPickerUtil.BrowseObjects(exchConfig, targetDetail.TargetName, identityColumn, AdditionalAttributesTemp, isMultiSelectAllowed);
                        if (objects.Count > 0)
                        {
                            // Duplicates are removed before joining, and an empty pick leaves the
                            // existing text alone.
                            txt.Text = (string.Join("#", objects.Distinct().ToArray()));
                        }
                    }
                }
                this.Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// Fills GraphTicketManagement and ExternalCSV inputs from a directory object picker bound
        /// to the scope's domain controller. Visible names are joined with commas into Text and
        /// identifiers into Tag, which GetReportQuery sends as the argument.
        /// </summary>
        private void btADBrowseArg_Click(object sender, EventArgs e)
        {
            if (cmb_Server.SelectedItem != null)
            {
                string selectedScope = cmb_Server.SelectedItem.ToString();
                this.Cursor = Cursors.Wait;
                Button button = (Button)sender;
                TextBox txt = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, "xMacro_" + button.Tag.ToString().Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "").Replace("Label:", "").Replace("EnableCustomList:", ""));
                var macroOptions = macroResolver(button.Tag.ToString());
                if (macroOptions.Count >= 3 || macroOptions[1].Equals("ExternalCSV", StringComparison.OrdinalIgnoreCase))
                {
                    ObjectPicker.DsObjectPicker dsPicker = null;
                    ScopeConfig exchConfig = ScopeConfig.GetExchConfigDetail(selectedScope);
                    string Serverpath = string.Format("LDAP://" + "{0}", exchConfig.DCName);
                    // ExternalCSV opens a picker built with two false flags. Other types build a
                    // scope filter from part 2 and allow multiple picks when the last part parses
                    // as a bool.
                    if (macroOptions[1].Equals("ExternalCSV", StringComparison.OrdinalIgnoreCase))
                    {
                        dsPicker = new DsObjectPicker(Serverpath, false, false, exchConfig.UserName, exchConfig.Password);
                    }
                    else
                    {
                        ObjectPicker.ScopeFilter scopeFilter = Requester.GetScopeFilter(macroOptions[2]);
                        bool isMultiSelect = false;
                        bool isMultiSelectAllowed = bool.TryParse(macroOptions.Last(), out isMultiSelect);
                        dsPicker = new DsObjectPicker(Serverpath, scopeFilter, isMultiSelectAllowed, exchConfig.UserName, exchConfig.Password);
                    }
                    List<string> distinguishednames = new List<string>();
                    List<string> commonnames = new List<string>();
                    if (dsPicker != null)
                    {
                        dsPicker.ShowDialog();
                        if (dsPicker.SelectedObjects != null && dsPicker.SelectedObjects.Count > 0)
                        {
                            txt.Text = string.Empty;
                            foreach (ObjectPicker.DSObject d in dsPicker.SelectedObjects)
                            {
                                // Part 3 chooses the identifier: distinguishedName takes the DN
                                // from the ADsPath, objectGuid takes the GUID, mail takes the
                                // object name, and any other attribute name takes the attribute's
                                // first value from the directory entry. Objects without that
                                // attribute are skipped.
                                if (macroOptions.Count > 3)
                                {
                                    if (macroOptions[3].Equals("distinguishedName", StringComparison.OrdinalIgnoreCase))
                                    {
                                        distinguishednames.Add(GingerEx.Utilities.StringResolver.GetDNFromADsPath(d.ADsPath));
                                        commonnames.Add(d.Name);
                                    }
                                    else if (macroOptions[3].Equals(LdapInfo.objectGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        distinguishednames.Add(d.ObjectGuid);
                                        commonnames.Add(d.Name);
                                    }
                                    else if (macroOptions[3].Equals("mail", StringComparison.OrdinalIgnoreCase))
                                    {
                                        commonnames.Add(d.Name);
                                        distinguishednames.Add(d.Name);
                                    }
                                    else
                                    {
                                        DirectoryEntry entry = ScopeDetailADBinder.GetDirectoryEntryFromADsPath(d.ADsPath, exchConfig.UserName, exchConfig.Password);
                                        if (entry.Properties.Contains(macroOptions[3]))
                                        {
                                            var tempFirst = entry.Properties[macroOptions[3]][0].ToString();
                                            distinguishednames.Add(tempFirst);
                                            commonnames.Add(tempFirst);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without part 3, ExternalCSV stores the DN and other types
                                    // store the object name.
                                    if (macroOptions[1].Equals("ExternalCSV", StringComparison.OrdinalIgnoreCase))
                                    {
                                        distinguishednames.Add(GingerEx.Utilities.StringResolver.GetDNFromADsPath(d.ADsPath));
                                    }
                                    else
                                    {
                                        distinguishednames.Add(d.Name);
                                    }
                                    commonnames.Add(d.Name);
                                }
                            }
                            txt.Text = string.Join(",", commonnames.ToArray());
                            txt.Tag = string.Join(",", distinguishednames.ToArray());
                        }
                    }
                }
                this.Cursor = Cursors.Arrow;
            }
        }

        #endregion

        #region Browser Path
        /// <summary>
        /// Fills a file or browsedialog input. A "file" type opens a file dialog, and any other
        /// type opens a folder browser. Either way the macro's label becomes the dialog title or
        /// description.
        /// </summary>
        private void btBrowseDialog_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Wait;
            Button button = (Button)sender;
            TextBox txt = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, "xMacro_" + button.Tag.ToString().Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "").Replace("Label:", "").Replace("EnableCustomList:", ""));

            var macroOptions = macroResolver(button.Tag.ToString());

            if (macroOptions[1].ToLower().Equals("file"))
            {
                OpenFileDialog uploadTbd = new OpenFileDialog();
                uploadTbd.Title = macroOptions[0];
                var filterExtenstion = new List<string>();
                // A "Filter:" option lists extensions separated by '#', which Common.GetFileFilter
                // turns into the dialog filter.
                var TempMacroOptions = macroOptions.FirstOrDefault(x => x.StartsWith("Filter:", StringComparison.OrdinalIgnoreCase) || x.StartsWith("Filter:=", StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(TempMacroOptions))
                {
                    filterExtenstion = TempMacroOptions.Replace("Filter:", "").Replace("Filter:=", "").Split(new string[1] { "#" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }

                uploadTbd.Filter = GingerEx.Utilities.Common.GetFileFilter(filterExtenstion);
                bool isMultiSelect = false;
                uploadTbd.Multiselect = bool.TryParse(macroOptions.Last(), out isMultiSelect);
                bool? dialogResult = uploadTbd.ShowDialog();
                if (dialogResult == true)
                {
                    // Several chosen files are joined with commas, and GetReportQuery passes that
                    // text on unchanged.
                    txt.Text = string.Join(",", uploadTbd.FileNames);
                }
                this.Cursor = Cursors.Arrow;
                return;
            }

            System.Windows.Forms.FolderBrowserDialog browser = new System.Windows.Forms.FolderBrowserDialog();
            browser.ShowNewFolderButton = true;
            browser.Description = macroOptions[0];

            if (browser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txt.Text = browser.SelectedPath;
            }
            this.Cursor = Cursors.Arrow;
        }
        #endregion

        #region Refresh Drop Down Items
        /// <summary>
        /// Re-syncs the target named by the macro's third part, for example T in
        /// "{Owner_Combo_T_D}", then reloads the combo box from the refreshed table. Nothing
        /// happens without a selected scope.
        /// </summary>
        private void btRefresh_Click(object sender, EventArgs e)
        {
            if (cmb_Server.SelectedIndex != -1)
            {
                string objectname = (sender as Button).Tag.ToString();
                string[] Target = objectname.Replace("{", "").Replace("}", "").Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                UpdateTagetSource(Target[2]);
                ComboBox cmb = MahApps.Metro.Controls.TreeHelper.FindChild<ComboBox>(this.pnlInput, "xMacro_" + objectname.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "").Replace("EnableCustomList:", ""));
                UpdateComboBox(cmb, (sender as Button).Tag.ToString());
            }
        }

        /// <summary>
        /// Does the same for a multi-select input, reloading it through UpdateMultiSelectComboBox.
        /// </summary>
        private void btMSRefresh_Click(object sender, EventArgs e)
        {
            if (cmb_Server.SelectedIndex != -1)
            {
                string objectname = (sender as Button).Tag.ToString();
                string[] Target = objectname.Replace("{", "").Replace("}", "").Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                UpdateTagetSource(Target[2]);
                MultiSelectComboBox cmb = MahApps.Metro.Controls.TreeHelper.FindChild<MultiSelectComboBox>(this.pnlInput, "xMacro_" + objectname.Replace("<NotRefreshable>", "").Replace("{", "").Replace("}", "").Replace("EnableCustomList:", ""));
                UpdateMultiSelectComboBox(cmb, (sender as Button).Tag.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Runs ExchangeData.UpdateExchangeData for the target under the selected scope inside a
        /// modal loader, so the refresh handlers read the table only after the update ends.
        /// </summary>
        private void UpdateTagetSource(string target)
        {
            string OrgName = cmb_Server.SelectedItem.ToString();
            ScopeConfig exchConfig = ScopeConfig.GetExchConfigDetail(OrgName);
            TargetDetail targetDetail = DBSettings.Load().TargetDetails.FirstOrDefault(x => (x.TargetName.Equals(target)));
            targetDetail.OrganisationName = OrgName;
            UtilityUI.Loader load = new UtilityUI.Loader(() =>
            {
                ExchangeData.UpdateExchangeData(exchConfig, targetDetail);
            });
            load.ShowDialog();
        }
        #endregion
        #endregion

        #region EVENTS
        #region Report Controls
        private void btStop_Click(object sender, RoutedEventArgs e)
        {
            if (generateReportThread != null)
            {
                // The abort surfaces in GenerateReport as a ThreadAbortException that is swallowed
                // there. The UI is then reset here directly, on the UI thread.
                generateReportThread.Abort();
            }
            OnReportGenerationStop();
        }

        /// <summary>
        /// The plan check may open the plan dialog, but its result is ignored; sync always runs
        /// with isRefresh true and keeps the current view. Turbo sync below follows the same path.
        /// </summary>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            if (report.ReportID.ToString().Equals("0"))
            {
                return;
            }
            CheckIfPlansSelectedForPlannerTask();
            StartReportGeneration(true, true, false);
        }

        private void btn_TurboSync_Click(object sender, RoutedEventArgs e)
        {
            if (report.ReportID.ToString().Equals("0"))
            {
                return;
            }
            CheckIfPlansSelectedForPlannerTask();
            StartReportGeneration(true, true, true);
        }

        /// <summary>
        /// CheckIfPlansSelectedForPlannerTask returns false only when a Planner report had no
        /// plans, the dialog was shown and plans were then chosen; that run syncs now. In every
        /// other case it returns true and the run does not force a sync.
        /// </summary>
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckIfPlansSelectedForPlannerTask())
            {
                StartReportGeneration(true);
            }
            else
            {
                StartReportGeneration(false);
            }
        }

        /// <summary>
        /// Opens the plan manager for a Planner report whose scope has no selected plans, then
        /// checks the plans again after the dialog closes.
        /// </summary>
        private bool CheckIfPlansSelectedForPlannerTask()
        {
            if (GingerEx.GingerExReport.GetReport(currentReportName).Target == GingerEx.Utilities.Target.MicrosoftPlanner.ToString() &&
                cmb_Server.SelectedItem != null && PM_Settings.GetSelectedPlans(cmb_Server.SelectedItem.ToString()).Count <= 0)
            {
                PlannerAddIn.UI.ManagePlans manPlans = new PlannerAddIn.UI.ManagePlans();
                manPlans.ShowDialog();

                if (PM_Settings.GetSelectedPlans(cmb_Server.SelectedItem.ToString()).Count > 0)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region EWS

        /// <summary>
        /// The viewer takes the height left below the top panel, for example 800 minus 120 gives
        /// 680, and the page width minus 5. It is not resized when nothing is left.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = (this.ActualHeight - pnlTop.ActualHeight);
            if (height > 0)
            {
                this.pnlReportViewer.Height = height;
                this.pnlReportViewer.Width = this.ActualWidth - 5;
            }
        }
        #endregion

        #endregion EVENTS
    }
}
