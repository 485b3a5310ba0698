/*
 * Builds a dialog that turns a report's input macros into WPF input controls and, when the user
 * presses OK, reads those controls back into a list of macro/value arguments. The constructor
 * stores the scope, the report and any earlier arguments. The caller then calls LoadReportInputs,
 * which fetches the macro strings, moves the DateTimeEx start and end macros to the front, and
 * adds a row to pnlInput for each macro that yields controls. Controls are named ControlIDPrefix
 * plus the macro with its delimiters stripped. GetReportInput and the browse and refresh handlers
 * find them again by that name through TreeHelper.FindChild. The fields dtpFrom, dtpTo and
 * cmbPeriod are shared across rows: SetPeriod rewrites them, and GetReportInput reads them for the
 * date-typed macros.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using GingerEx;
using GingerEx.Settings;
using GingerEx.Utilities;
using System.Windows.Input;
using GingerEx.Database;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.DirectoryServices;
using ObjectPicker;
using System.Linq;
using PlannerLib;
using PlannerAddIn.Consent;

namespace ValtaDex.UtilityUI
{
	/// <summary>
	/// Interaction logic for ReportInputUI.xaml
	/// </summary>
	public partial class ReportInputUI : MetroWindow
    {
        /// <summary>
        /// The report's name becomes the window title, so report must not be null. inputData holds
        /// earlier arguments used to prefill the controls, and btOk_Click replaces it with the
        /// newly built list.
        /// </summary>
        public ReportInputUI(ScopeConfig scope, GingerExReport report, List<GingerEx.GExArgument> inputData)
		{
			this.InitializeComponent();
            Scope = scope;
            Report = report;
            InputData = inputData;
            base.Title = Report.ReportName;
        }
        WrapPanel wpnlInput;
        /// <summary>
        /// Single period selector. AddPeriodInputControls places it in the StringLine row, and
        /// SetPeriod reads its selected item.
        /// </summary>
        ComboBox cmbPeriod = new ComboBox();
        /// <summary>
        /// Shared start-date picker. The DatePicker, String and StringLine rows display it,
        /// SetPeriod writes it, and GetReportInput formats whichever picker this field points at
        /// when OK is pressed.
        /// </summary>
        DatePicker dtpFrom = new DatePicker();
        /// <summary>
        /// Shared end-date picker for the Period macro. It is filled by SetPeriod and read by
        /// GetReportInput.
        /// </summary>
        DatePicker dtpTo = new DatePicker();
        ScopeConfig Scope;
        GingerExReport Report;
        /// <summary>
        /// Macro strings in display order. LoadReportInputs fills the list and GetReportInput walks
        /// it, so both must see the same list for the control names to line up.
        /// </summary>
        List<string> reportInputs = new List<string>();
        /// <summary>
        /// Input and output of the dialog. Before loading, it holds saved values used to prefill
        /// controls. After OK, it holds the arguments built from the controls.
        /// </summary>
        public List<GExArgument> InputData = new List<GExArgument>();

        /// <summary>
        /// Returns true when the report has at least one input macro. The controls are built in
        /// either case, so a caller can skip showing the dialog when this returns false. Reports
        /// whose query is "Custom" get their inputs by report name. Other reports get them from the
        /// report object.
        /// </summary>
        public bool LoadReportInputs()
        {
            if (Report.Query.Equals("Custom"))
            {
                reportInputs = InputMacro.GetCustomReportInputs(Report.ReportName);
            }
            else
            {
                reportInputs = GingerExReport.GetReportInputs(Report);
            }
            // Puts the DateTimeEx start and end macros at positions 0 and 1, so their rows are
            // built, and later read, before the others.
            ArrageMacroifNeed(ref reportInputs);
            AddInputControls();
            return (reportInputs.Count > 0);
        }
  
        /// <summary>
        /// GetReportInput throws when a multi-value input is empty or a control cannot be read. The
        /// message is then shown and DialogResult stays unset, so the window remains open for
        /// correction. Setting DialogResult to true closes a window opened with ShowDialog and
        /// makes ShowDialog return true.
        /// </summary>
        void btOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // InputData is replaced only when reading every control succeeds. A failure leaves
                // the caller's original list in place.
                InputData = GetReportInput();
                DialogResult = true;
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(PlannerAddIn.BE.Common.GetDetailedMsg(ex), "GingerEx", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing with false leaves InputData as the caller passed it.
            DialogResult = false;
        }
        
        /// <summary>
        /// Adds a row to pnlInput for each entry of reportInputs. macroResolver splits each macro
        /// into options: option 0 is the caption, option 1 the control type, and later options may
        /// carry a source list, an initial value, a watermark, instructions or a trailing bool that
        /// marks multi-value input. Values from InputData prefill the controls. Rows are built in
        /// list order, and a Period macro depends on that order, because it joins a StringLine row
        /// built earlier.
        /// </summary>
        private void AddInputControls()
        {
            string iMacroLabel = string.Empty;
            // Holds the StringLine row, so that a later Period macro can add its label, end picker
            // and period combo to that row instead of creating its own.
            Panel pnlPeriod = null;
            wpnlInput = new WrapPanel();
            wpnlInput.HorizontalAlignment = HorizontalAlignment.Left;
            foreach (string inputMacro in reportInputs)
            {
                // Control-name suffix: the macro with its braces, trigger delimiter, parameter
                // separator and list indicator removed. GetReportInput and the click handlers
                // rebuild the same suffix to find the control again.
                string cleanInputMacro = inputMacro.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.ListValueIndicator, "").Replace(InputMacro.InputMacroBraceClose, "");
                List<string> macroOptions = macroResolver(inputMacro);
                // Found by case-insensitive prefix. Both lookups return null when the macro has no
                // such option.
                string strIntialValue = macroOptions.FirstOrDefault(a => a.StartsWith(CommandMacroProcessor.InitialValueKeyMacro, StringComparison.OrdinalIgnoreCase));
                string watermark = macroOptions.FirstOrDefault(a => a.StartsWith(CommandMacroProcessor.WatermarkKeyMacro, StringComparison.OrdinalIgnoreCase));
                // refargument is the saved value stored under this exact macro. refargument2 is
                // the entry stored under ValuePrefix plus the macro, which GetReportInput writes
                // for DateTimeEx macros with their five raw parts for prefilling.
                GExArgument refargument = InputData.FirstOrDefault(a => a.Macro.Equals(inputMacro));
                GExArgument refargument2 = InputData.FirstOrDefault(a => a.Macro.Equals(InputMacro.ValuePrefix + inputMacro));
                Label newLabel = new Label();
                newLabel.VerticalContentAlignment = VerticalAlignment.Center;
                Label outputPreLabel = new Label();
                outputPreLabel.Width = 120;
                outputPreLabel.HorizontalContentAlignment = HorizontalAlignment.Right;
                outputPreLabel.VerticalAlignment = VerticalAlignment.Center;
                WrapPanel wpnlOutput = new WrapPanel();
                wpnlOutput.Margin = new Thickness(0, 10, 0, 0);
                // Two or more options mean a typed macro. A single option gives a captioned plain
                // text box. Zero options add nothing, so the row is dropped at the end.
                if (macroOptions.Count > 1)
                {
                    outputPreLabel.Content = macroOptions[0];
                    // The type is lower-cased before matching, so a case label matches only if its
                    // constant is written in lower case.
                    switch (macroOptions[1].ToLower())
                    {
                        case InputMacro.InputMacroTypeDigit:
                            // Numeric input with a minimum of 0. The value comes from the saved
                            // argument if there is one, otherwise from the initial-value option
                            // after its first three characters, otherwise 10. A saved "25" gives
                            // 25. A saved "abc" fails to parse and falls back to 10.
                            IntegerUpDown newIntegerUpDown = new IntegerUpDown();
                            newIntegerUpDown.Width = 100;
                            newIntegerUpDown.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            newIntegerUpDown.Minimum = 0;
                            int val = 10;
                            if (refargument != null)
                            {
                                val = int.TryParse(refargument.Value, out val) ? val : 10;
                            }
                            else if (!string.IsNullOrWhiteSpace(strIntialValue))
                            {
                                val = int.TryParse(strIntialValue.Substring(3), out val) ? val : 10;
                            }
                            newIntegerUpDown.Value = val;
                            wpnlOutput.Children.Add(newIntegerUpDown);
                            break;
                        case InputMacro.InputMacroTypeBool:
                            // Option 2 is the checkbox caption, so a bool macro needs at least
                            // three options, or indexing it throws.
                            CheckBox newCheckBox = new CheckBox();
                            newCheckBox.Content = macroOptions[2];
                            newCheckBox.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            newCheckBox.Margin = new Thickness(5,0,0,0);

                            wpnlOutput.Children.Add(newCheckBox);
                            // GetReportInput stores bool?.ToString(), for example "True". That
                            // value is lower-cased before the comparison, so a saved checked state
                            // is restored.
                            if(refargument!=null && refargument.Value.ToLower()== BoolVal.True)
                                newCheckBox.IsChecked = true;
                            break;
                        
                        // Drop-down with a fixed list. The source option must sit after index 0 to
                        // count. Its text, minus the first 8 characters, is split on
                        // ParameterSeperator with empty parts dropped. Each part becomes both the
                        // display text and the Tag. Without a source option, the combo stays
                        // empty.
                        case InputMacro.InputMacroTypeDDL:
                            ComboBox newCombo = new ComboBox();
                            newCombo.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            int indx = macroOptions.FindIndex(c => c.StartsWith(CommandMacroProcessor.SourceKeyMacro, StringComparison.OrdinalIgnoreCase));
                            if (indx>0)
                            {
                               foreach (string item in macroOptions[indx].Substring(8).Split(new string[] { Delimiters.ParameterSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList())
                               {
                                newCombo.Items.Add(new ListBoxItemObject() { Text = item, Tag = item});
                                }
                                // The first item is the default. A saved value reselects the item
                                // with an equal Tag, and the ?? keeps the default when nothing
                                // matches.
                                newCombo.SelectedIndex = 0;
                                if(refargument != null && (!string.IsNullOrEmpty(refargument.Value)))
                                {
                                    newCombo.SelectedItem = newCombo.Items.Cast<ListBoxItemObject>().FirstOrDefault(i => refargument.Value.Equals(i.Tag)) ?? newCombo.SelectedItem;
                                }
                            }
                            wpnlOutput.Children.Add(newCombo);      
                            break;
                        case InputMacro.InputMacroTypeDateTimeEx:
                            // The source option of a DateTimeEx macro lists one or two keys
                            // separated by ParameterSeperator. "A" + separator + "B" gives A and
                            // B. A lone "A" is used for both keys. A DateTimeEx macro must carry a
                            // source option, since FindIndex returns -1 without one.
                            int sIndx = macroOptions.FindIndex(c => c.StartsWith(CommandMacroProcessor.SourceKeyMacro, StringComparison.OrdinalIgnoreCase));
                            List<string> dateTimeExKeys = macroOptions[sIndx].Substring(8).Split(new string[] { Delimiters.ParameterSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            string key1 = dateTimeExKeys[0];
                            string key2 = dateTimeExKeys.Count > 1 ? dateTimeExKeys[1] : dateTimeExKeys[0];
                            // Passes refargument2, the ValuePrefix entry whose five parts restore
                            // the operators and dates.
                            AddDateTimeExInputControls(wpnlOutput, cleanInputMacro, key1, key2, refargument2);
                            break;
                        case InputMacro.InputMacroTypeDatePicker:
                             // Replaces the shared start picker with a new one set to the current
                             // time. Later String or StringLine rows then copy this picker's date.
                             dtpFrom = new DatePicker();
                            dtpFrom.Width = 100;
                            dtpFrom.SelectedDate = DateTime.Now;
                            wpnlOutput.Children.Add(dtpFrom);
                            break;
                        case InputMacro.InputMacroTypString:
                            // A WPF element can have only one parent. If dtpFrom already sits in
                            // another row, a new picker carrying the same date is created, and the
                            // field moves to it. GetReportInput then reads this newest picker.
                            if (dtpFrom.Parent != null)
                                dtpFrom = new DatePicker() { SelectedDate = dtpFrom.SelectedDate };
                            wpnlOutput.Children.Add(dtpFrom);
                            break;
                        case InputMacro.InputMacroTypStringLine:
                            // Remembers this row so a following Period macro can attach to it.
                            pnlPeriod = wpnlOutput;
                            if (dtpFrom.Parent != null)
                                dtpFrom = new DatePicker() { SelectedDate = dtpFrom.SelectedDate };
                            wpnlOutput.Children.Add(dtpFrom);
                            break;
                        case InputMacro.InputMacroPeriod:
                           
                            if (pnlPeriod != null)
                            {
                                newLabel.Content = macroOptions[0];
                                pnlPeriod.Children.Add(newLabel);
                               AddPeriodInputControls(pnlPeriod);
                                break;
                            }
                            wpnlOutput.Children.Add(dtpTo);
                            break;
                        // Text box with a browse button. The box's Tag keeps the full macro text.
                        // If the last option parses as a bool ("true" or "false"), the box becomes
                        // a taller, wrapping box for several values. btBrowseArg_Click fills the
                        // box from the object picker.
                        case InputMacro.InputMacroTypArgument:
                            StackPanel spInput = new StackPanel();
                            spInput.Orientation = Orientation.Horizontal;

                            TextBox tbInput = new TextBox();
                            tbInput.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            tbInput.Text = "";
                            tbInput.Tag = inputMacro.ToString();
                            tbInput.Width = 250;
                            bool hasMultiValues = false;
                            if (bool.TryParse(macroOptions.Last(), out hasMultiValues))
                            {
                                tbInput.Height = 35;
                                tbInput.TextWrapping = TextWrapping.Wrap;
                                tbInput.AcceptsReturn = true;
                            }
                            if (refargument != null && (!string.IsNullOrEmpty(refargument.Value)))
                            {
                                tbInput.Text = refargument.Value;
                            }
                            Button btBrowseArg = new Button();
                            btBrowseArg.Width = 25;
                            btBrowseArg.Height = 25;
                            btBrowseArg.Margin = new Thickness(5, 0, 0, 0);
                            Image imgBrowseArg = new Image();
                            BitmapImage LogoImage1 = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.folder_closed);
                            imgBrowseArg.Source = LogoImage1;
                            btBrowseArg.Content = imgBrowseArg;
                            // Browse buttons are named with the bare prefix. Lookups by prefix
                            // plus macro therefore find the text box, not the button. The Tag
                            // carries the macro, from which the handler rebuilds the box's name
                            // and options.
                            btBrowseArg.Name = InputMacro.ControlIDPrefix;
                            btBrowseArg.Tag = inputMacro;
                            btBrowseArg.Click += new RoutedEventHandler(btBrowseArg_Click);

                            spInput.Children.Add(tbInput);                   
                            spInput.Children.Add(btBrowseArg);
                            wpnlOutput.Children.Add(spInput);
                            break;
                        // Same layout as the Argument row, without prefill. btBrowseArg_Click
                        // opens the scope picker and replaces the box's Tag with the chosen
                        // database configuration. GetReportInput serializes that Tag to JSON.
                        // Until a pick is made, the Tag is still the macro string.
                        case InputMacro.InputMacroTypeDBArgument:
                             StackPanel spDBInput = new StackPanel();
                            spDBInput.Orientation = Orientation.Horizontal;

                            TextBox tbDBInput = new TextBox();
                            tbDBInput.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            tbDBInput.Text = "";
                            tbDBInput.Tag = inputMacro.ToString();
                            tbDBInput.Width = 250;
                            Button btDBBrowseArg = new Button();
                            btDBBrowseArg.Width = 25;
                            btDBBrowseArg.Height = 25;
                            btDBBrowseArg.Margin = new Thickness(5, 0, 0, 0);
                            Image imgDBBrowseArg = new Image();
                            BitmapImage LogoImage2 = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.folder_closed);
                            imgDBBrowseArg.Source = LogoImage2;
                            btDBBrowseArg.Content = imgDBBrowseArg;
                            btDBBrowseArg.Name = InputMacro.ControlIDPrefix;
                            btDBBrowseArg.Tag = inputMacro;
                            btDBBrowseArg.Click += new RoutedEventHandler(btBrowseArg_Click);

                            spDBInput.Children.Add(tbDBInput);
                            spDBInput.Children.Add(btDBBrowseArg);
                            wpnlOutput.Children.Add(spDBInput);
                            break;
                        // File or folder path row. The box starts out holding the macro text. The
                        // button runs btBrowseDialog_Click, which writes the chosen path or paths
                        // into Text, and GetReportInput sends Text.
                        case InputMacro.InputMacroTypStringRefresh:
                        case InputMacro.InputMacroTypeDBDropdown:
                            TextBox refTextBox= new TextBox();
                            refTextBox.Text= inputMacro.ToString();
                            refTextBox.Tag = inputMacro.ToString();
                            refTextBox.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            refTextBox.Width = 250;
                            Button btRefreshArg = new Button();
                            btRefreshArg.Width = 25;
                            btRefreshArg.Height = 25;
                            btRefreshArg.Margin = new Thickness(5, 0, 0, 0);
                            Image imgRefresh = new Image();
                            BitmapImage LogoImage3 = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.refresh);
                            imgRefresh.Source = LogoImage3;
                            btRefreshArg.Content = imgRefresh;
                            btRefreshArg.Tag = inputMacro;
                            btRefreshArg.Click += new RoutedEventHandler(btBrowseDialog_Click);
                            wpnlOutput.Children.Add(refTextBox);
                            wpnlOutput.Children.Add(btRefreshArg);
                            break;
                        // Directory object row. Text starts as the macro text. btADBrowseArg_Click
                        // puts the chosen objects' names in Text and their key values in Tag.
                        // GetReportInput sends Tag, so without a pick the value is the macro text.
                        case InputMacro.InputMacroTypeAD:
                        case InputMacro.InputMacroTypArgumentRefresh:
                            StackPanel spADInput = new StackPanel();
                            spADInput.Orientation = Orientation.Horizontal;
                            TextBox adRefTextBox = new TextBox();
                            adRefTextBox.Text = inputMacro.ToString();
                            adRefTextBox.Tag = inputMacro.ToString();
                            adRefTextBox.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            adRefTextBox.Width = 250;

                            Button btADBrowseArg = new Button();
                            btADBrowseArg.Width = 25;
                            btADBrowseArg.Height = 25;
                            btADBrowseArg.Margin = new Thickness(5, 0, 0, 0);

                            btADBrowseArg.Margin = new Thickness(10, 0, 0, 0);
                            Image imgADBrowseArg = new Image();
                            BitmapImage ADLogoImage = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.folder_closed);
                            imgADBrowseArg.Source = ADLogoImage;
                            btADBrowseArg.Content = imgADBrowseArg;
                            btADBrowseArg.Name = InputMacro.ControlIDPrefix;
                            btADBrowseArg.Tag = inputMacro;
                            btADBrowseArg.Click += new RoutedEventHandler(btADBrowseArg_Click);

                            spADInput.Children.Add(adRefTextBox);
                            spADInput.Children.Add(btADBrowseArg);
                            wpnlOutput.Children.Add(spADInput);
                            break;
                        // Combo filled from a database view by UpdateComboBox, with the first row
                        // selected. The refresh button runs btRefresh_Click, which reloads the
                        // target's data and refills the combo.
                        case InputMacro.InputMacroTypMultiDBDropdown:
                            ComboBox mcombo = new ComboBox();
                            mcombo.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            mcombo.Width = 150;
                            UpdateComboBox(mcombo, inputMacro);
                            StackPanel mspInput = new StackPanel();
                            mspInput.Orientation = Orientation.Horizontal;
                            mspInput.Children.Add(mcombo);
                            Button mcbRefresh = new Button();
                            mcbRefresh.Width = 25;
                            mcbRefresh.Height = 25;
                            mcbRefresh.Margin = new Thickness(10, 0, 0, 0);
                            Image imgMRefresh = new Image();
                            BitmapImage MLogoImage = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.refresh);
                            imgMRefresh.Source = MLogoImage;
                            mcbRefresh.Content = imgMRefresh;
                            mcbRefresh.Name = InputMacro.ControlIDPrefix;
                            mcbRefresh.Tag = inputMacro;
                            mcbRefresh.Click += new RoutedEventHandler(btRefresh_Click);
                            mspInput.Children.Add(mcbRefresh);
                            wpnlOutput.Children.Add(mspInput);
                            break;
                        // Multi-select combo filled by UpdateMultiSelectComboBox, which also
                        // preselects values saved in InputData. The refresh button runs
                        // btMSRefresh_Click.
                        case InputMacro.InputMacroTypMultiDBSelect:
                            MultiSelectComboBox msCombo = new MultiSelectComboBox();
                            msCombo.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            msCombo.Width = 250;
                            UpdateMultiSelectComboBox(msCombo, inputMacro);
                            StackPanel msposInput = new StackPanel();
                            msposInput.Orientation = Orientation.Horizontal;
                            msposInput.Children.Add(msCombo);
                            Button msBrowseDBArg = new Button();
                            msBrowseDBArg.Width = 25;
                            msBrowseDBArg.Height = 25;
                            msBrowseDBArg.Margin = new Thickness(10, 0, 0, 0);
                            Image imgMSDBBrowseArg = new Image();
                            BitmapImage MSLogoImage = ImageConverter.convertBitToBitmap(ValtaDex.Properties.Resources.refresh);
                            imgMSDBBrowseArg.Source = MSLogoImage;
                            msBrowseDBArg.Content = imgMSDBBrowseArg;
                            msBrowseDBArg.Name = InputMacro.ControlIDPrefix;
                            msBrowseDBArg.Tag = inputMacro;
                            msBrowseDBArg.Click += new RoutedEventHandler(btMSRefresh_Click);
                            msposInput.Children.Add(msBrowseDBArg);
                            wpnlOutput.Children.Add(msposInput);
                            break;

                        // Masked input, prefilled from a saved non-empty value. GetReportInput
                        // reads the Password property.
                        case InputMacro.InputMacroTypePassword:
                            PasswordBox newPasswordBox = new PasswordBox();
                            newPasswordBox.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            newPasswordBox.Width = 250;
                            newPasswordBox.PasswordChar = '*';
                            wpnlOutput.Children.Add(newPasswordBox);
                            if (refargument != null && !string.IsNullOrEmpty(refargument.Value))
                            {
                                newPasswordBox.Password = refargument.Value;
                            }
                            break;
                        // Section lines get no input control in this row. GetReportInput sends an
                        // empty string for them.
                        case InputMacro.InputMacroSectionLine:
                            Label lblLine = new Label();
                            lblLine.Width = 460;
                            break;
                        // Any other type gets a plain 250-wide text box, prefilled from a
                        // non-empty saved value. A watermark option, minus its first three
                        // characters, is shown as placeholder text through the MahApps
                        // TextBoxHelper.
                        default:
                            TextBox newTextBox = new TextBox();
                            newTextBox.Tag = inputMacro.ToString();
                            newTextBox.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                            newTextBox.Width = 250;
                            if (refargument != null && (!string.IsNullOrEmpty(refargument.Value)))
                            {
                                newTextBox.Text = refargument.Value;
                            }
                            newTextBox.KeyDown += tbInput_KeyDown;
                            if (!string.IsNullOrWhiteSpace(watermark))
                            {
                                watermark = watermark.Substring(3);
                                TextBoxHelper.SetWatermark(newTextBox, watermark);
                            }
                            
                            wpnlOutput.Children.Add(newTextBox);
                            
                            break;
                            
                    }
                  // The instruction option counts only after index 0. The label shows the text
                  // after the option's first ParameterSeperator. If the option has no separator,
                  // IndexOf gives -1 and the whole option is shown.
                  int indxInst = macroOptions.FindIndex(c => c.StartsWith(CommandMacroProcessor.InstructionsKeyMacro, StringComparison.OrdinalIgnoreCase));
                    if(indxInst>0)
                    {
                        Label lblLine = new Label();
                        lblLine.Content = macroOptions[indxInst].Substring(macroOptions[indxInst].IndexOf(Delimiters.ParameterSeperator) + 1);
                        wpnlOutput.Children.Add(lblLine);
                            
                    }
                 
                  // Period and DateTimeEx rows carry their own labels, so they get no caption.
                  // Both sides are lower-cased before comparing.
                  if(!new string[2] {InputMacro.InputMacroPeriod,InputMacro.InputMacroTypeDateTimeEx }.Any(str => str.ToLower().Equals(macroOptions[1].ToLower())))
                    wpnlOutput.Children.Insert(0,outputPreLabel);
                }
                else if (macroOptions.Count == 1)
                {
                    outputPreLabel.Content = macroOptions[0];
                    TextBox newtextBox = new TextBox();
                    newtextBox.Tag = inputMacro.ToString();
                    newtextBox.Name = InputMacro.ControlIDPrefix + cleanInputMacro;
                    newtextBox.Width = 100;
                    wpnlOutput.Children.Add(outputPreLabel);
                    wpnlOutput.Children.Add(newtextBox);
                }
                // Rows that received no controls are not added. This is the case for a Period
                // macro merged into the StringLine row without instructions, and for a macro that
                // resolved to no options.
                if (wpnlOutput.Children.Count > 0)
                {
                    pnlInput.Children.Add(wpnlOutput);
                   
                }
            }
        }

        /// <summary>
        /// This function creates a value object from data in UI.
        /// </summary>
        /// <returns></returns>
        private List<GExArgument> GetReportInput()
        {
            // Reads each row back in reportInputs order, finding its control by the same name
            // AddInputControls gave it, and produces one argument per macro. A DateTimeEx macro
            // adds a second argument. Custom reports may also add extra pair entries first. The
            // method throws when a multi-value input is empty, and btOk_Click catches that and
            // shows the message.
            List<GExArgument> argumentList = new List<GExArgument>();
            if (Report.Query.Equals("Custom"))
            {
                // For a Custom report, each input that starts with the open brace gets an entry
                // holding the selected Tag of one combo: the combo named after the first input
                // that contains TriggerDelimiter. These entries come before the regular ones built
                // below.
                foreach (string targetMacro in InputMacro.GetCustomReportInputs(Report.ReportName))
                {
                    if (targetMacro.StartsWith(InputMacro.InputMacroBraceOpen))
                    {
                        string selectedPair = InputMacro.GetCustomReportInputs(Report.ReportName).Where(s => s.StartsWith(InputMacro.InputMacroBraceOpen) && s.Contains(InputMacro.TriggerDelimiter)).FirstOrDefault();
                        if (!string.IsNullOrEmpty(selectedPair))
                        {
                            string pairMacro = selectedPair.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.InputMacroBraceClose, "");
                            ComboBox combTargetName = TreeHelper.FindChild<ComboBox>(pnlInput, InputMacro.ControlIDPrefix + pairMacro);
                            ListBoxItemObject item = (ListBoxItemObject)combTargetName.SelectedItem;
                            argumentList.Add(new GExArgument() { Macro = targetMacro, Value = item.Tag.ToString() });
                        }
                    }
                }
            }
            foreach (string macro in reportInputs)
            {
                List<string> macroOptions = macroResolver(macro);
                // The value for this macro comes from the scope, not from a control. Each
                // transport server is wrapped in single quotes, the names are joined with
                // ListSeperator and the result is wrapped in parentheses. Servers A and B give
                // "('A'" + ListSeperator + "'B')". No servers give "()".
                if (macro.Equals(InputMacro.SqlOptionDBName, StringComparison.OrdinalIgnoreCase))
                {
                    List<String> servers = new List<string>();
                    foreach (string dbServer in Scope.TransportServers)
                    {
                        servers.Add("'" + dbServer + "'");
                    }
                    string servernames = string.Join(Delimiters.ListSeperator, servers.ToArray());
                    string servernamesForMacro = "(" + servernames + ")";
                    argumentList.Add(new GExArgument() { Macro = macro, Value = servernamesForMacro });
                }
                else if (macro.Equals(InputMacro.MailStatDbIDs, StringComparison.OrdinalIgnoreCase))
                {
                    // Also built from the scope: the query that GetEWSCommonQuery returns for the
                    // scope's ExchangeServer.
                    argumentList.Add(new GExArgument() { Macro = macro, Value = GingerExReport.GetEWSCommonQuery(Scope.ExchangeServer) });
                }
                else if (macroOptions.Count > 1)
                {
                    string cleanInputMacro = macro.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.ListValueIndicator, "").Replace(InputMacro.InputMacroBraceClose, "");
                    string ddlType = macroOptions[1].ToLower();
                    switch (ddlType)
                    {
                        case InputMacro.InputMacroTypeDigit:
                            IntegerUpDown upDown = TreeHelper.FindChild<IntegerUpDown>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            // Value is an int?, so an empty up-down gives an empty string.
                            argumentList.Add(new GExArgument() { Macro = macro, Value = upDown.Value.ToString() });
                            break;
                        case InputMacro.InputMacroTypeBool:
                            CheckBox checkBox = TreeHelper.FindChild<CheckBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            // Gives "True" or "False", the form that AddInputControls lower-cases
                            // when it restores the checkbox.
                            argumentList.Add(new GExArgument() { Macro = macro, Value = checkBox.IsChecked.ToString() });
                            break;
                        case InputMacro.InputMacroTypMultiDBDropdown:
                        // Both combo kinds hold ListBoxItemObject items, so the selected item's
                        // Tag is the value sent.
                        case InputMacro.InputMacroTypeDDL:
                            ComboBox combo = TreeHelper.FindChild<ComboBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            ListBoxItemObject item = (ListBoxItemObject)combo.SelectedItem;
                            argumentList.Add(new GExArgument() { Macro = macro, Value = item.Tag.ToString() });
                            break;
                        case InputMacro.InputMacroTypMultiDBSelect:
                            MultiSelectComboBox  msCombo = TreeHelper.FindChild<MultiSelectComboBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);

                            // Nothing selected is an error, reported by btOk_Click. Otherwise, the
                            // selected values are turned into an SQL value list by StringResolver.
                            if (msCombo.SelectedItems == null || msCombo.SelectedItems.Count == 0)
                            throw new Exception("No value selected");

                            argumentList.Add(new GExArgument() { Macro = macro, Value = StringResolver.GetSqlQueryForListValues(msCombo.SelectedItems.Values.Select(b=>b.ToString()).ToList())});
                            break;
                        case InputMacro.InputMacroTypeDateTimeEx:
                            // Rebuilds key1 and key2 exactly as the build step did, so the five
                            // control names match those given in AddDateTimeExInputControls.
                            int dIndx = macroOptions.FindIndex(c => c.StartsWith(CommandMacroProcessor.SourceKeyMacro, StringComparison.OrdinalIgnoreCase));
                            List<string> dateTimeKeys = macroOptions[dIndx].Substring(8).Split(new string[] { Delimiters.ParameterSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            string key1 = dateTimeKeys[0];
                            string key2 = dateTimeKeys.Count > 1 ? dateTimeKeys[1] : dateTimeKeys[0];
                            ComboBox expCombo1 = TreeHelper.FindChild<ComboBox>(pnlInput, InputMacro.ControlIDPrefix + key1 + cleanInputMacro);
                            DatePicker expDatePicker1= TreeHelper.FindChild<DatePicker>(pnlInput, InputMacro.ControlIDPrefixDate + key1 + cleanInputMacro);
                            ComboBox expCombo2 = TreeHelper.FindChild<ComboBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            ComboBox expCombo3 = TreeHelper.FindChild<ComboBox>(pnlInput, InputMacro.ControlIDPrefix + key2 + cleanInputMacro);
                            DatePicker expDatePicker2 = TreeHelper.FindChild<DatePicker>(pnlInput, InputMacro.ControlIDPrefixDate + key2 + cleanInputMacro);
                            // Expression value, built in this order: key1, TriggerDelimiter, first
                            // operator, a quote, first date, separator, logical operator,
                            // TriggerDelimiter, key2, TriggerDelimiter, second operator,
                            // separator, second date, closing quote. Dates use the d/M/yyyy
                            // format: day and month without leading zeros.
                            argumentList.Add(new GExArgument() { Macro = macro, Value = (key1 + InputMacro.TriggerDelimiter + expCombo1.SelectedValue + "'" + expDatePicker1.SelectedDate.Value.ToString("d/M/yyyy") + Delimiters.ParameterSeperator + expCombo2.SelectedValue + InputMacro.TriggerDelimiter + key2 + InputMacro.TriggerDelimiter + expCombo3.SelectedValue + Delimiters.ParameterSeperator + expDatePicker2.SelectedDate.Value.ToString("d/M/yyyy") + "'") });
                            List<String> dateTimeList = new List<string>();
                            dateTimeList.Add(expCombo1.SelectedValue.ToString());
                            dateTimeList.Add(expDatePicker1.SelectedDate.Value.ToString("d/M/yyyy"));
                            dateTimeList.Add(expCombo2.SelectedValue.ToString());
                            dateTimeList.Add(expCombo3.SelectedValue.ToString());
                            dateTimeList.Add(expDatePicker2.SelectedDate.Value.ToString("d/M/yyyy"));
                            // Second entry under ValuePrefix plus the macro. Its five parts
                            // (operator 1, date 1, logical operator, operator 2, date 2) match
                            // indexes 0 to 4 that AddDateTimeExInputControls reads when
                            // prefilling.
                            argumentList.Add(new GExArgument() { Macro = InputMacro.ValuePrefix + macro, Value = string.Join(Delimiters.ParameterSeperator, (dateTimeList).ToArray()) });
                            break;
                        case InputMacro.InputMacroTypStringLine:
                            // The format depends on the report kind: "dd-MM-yyyy HH:mm:ss" when
                            // IsPowershellReport is set, d/M/yyyy otherwise. The same rule applies
                            // to the Period end date below.
                            argumentList.Add(new GExArgument() { Macro = macro, Value = dtpFrom.SelectedDate.Value.ToString(Report.IsPowershellReport ? "dd-MM-yyyy HH:mm:ss" : "d/M/yyyy") });
                            break;
                        case InputMacro.InputMacroTypeDatePicker:
                            // These macros read the shared dtpFrom, not a named control. With
                            // several date rows, the value comes from the picker the field pointed
                            // to last.
                            argumentList.Add(new GExArgument() { Macro = macro, Value = dtpFrom.SelectedDate.Value.ToString("yyyy-MM-dd") });
                            break;
                        case InputMacro.InputMacroTypString:
                            argumentList.Add(new GExArgument() { Macro = macro, Value = dtpFrom.SelectedDate.Value.ToString("yyyy-MM-dd HH:mm:ss") });
                            break;
                        case InputMacro.InputMacroPeriod:
                            argumentList.Add(new GExArgument() { Macro = macro, Value = dtpTo.SelectedDate.Value.ToString(Report.IsPowershellReport ? "dd-MM-yyyy HH:mm:ss" : "d/M/yyyy") });
                            break;
                        case InputMacro.InputMacroTypeAD:
                        case InputMacro.InputMacroTypArgumentRefresh:
                            TextBox linkControl = TreeHelper.FindChild<TextBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            // Sends Tag, which holds the key values of the picked objects, not the
                            // names shown in Text.
                            argumentList.Add(new GExArgument() { Macro= macro, Value= linkControl.Tag.ToString() });
                            break;
                        case InputMacro.InputMacroTypePassword:
                            PasswordBox passwordControl = TreeHelper.FindChild<PasswordBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            argumentList.Add(new GExArgument() { Macro = macro, Value = passwordControl.Password });
                            break;
                        case InputMacro.InputMacroTypStringRefresh:
                        case InputMacro.InputMacroTypeDBDropdown:
                            TextBox refreshControl = TreeHelper.FindChild<TextBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            argumentList.Add(new GExArgument() { Macro = macro, Value = refreshControl.Text });
                            break;
                        case InputMacro.InputMacroSectionLine:
                            argumentList.Add(new GExArgument() { Macro = macro, Value = string.Empty });
                            break;
                        // The Tag is serialized to JSON. After a pick it holds the chosen database
                        // configuration. Before a pick it holds the macro string, which serializes
                        // as a quoted string.
                        case InputMacro.InputMacroTypeDBArgument:
                            TextBox argumentControl = TreeHelper.FindChild<TextBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);                         
                            CheckBox checkBoxText = TreeHelper.FindChild<CheckBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                            argumentList.Add(new GExArgument() { Macro = macro, Value = Newtonsoft.Json.JsonConvert.SerializeObject(argumentControl.Tag)});
                            break;
                        // Argument rows and all unlisted types are read from a text box. When the
                        // last option parses as a bool, the trimmed text is split on
                        // ParameterSeperator with empties dropped. An empty list throws. Otherwise
                        // the parts become an SQL value list, or a PowerShell array string for
                        // IsPowershellReport reports.
                        case InputMacro.InputMacroTypArgument:
                        default:
                            TextBox textboxControl = TreeHelper.FindChild<TextBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);

                            bool hasMultiValues = false;
                            if (bool.TryParse(macroOptions.Last(), out hasMultiValues))
                            {
                                List<string> listValue = textboxControl.Text.Trim().Split(new string[] { Delimiters.ParameterSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                                if (listValue.Count == 0)
                                    throw new Exception("No value selected");
                                if (!Report.IsPowershellReport)
                                {
                                    argumentList.Add(new GExArgument() { Macro = macro, Value = StringResolver.GetSqlQueryForListValues(listValue) });
                                }
                                else
                                {
                                    argumentList.Add(new GExArgument() { Macro = macro, Value = StringResolver.GetPowershellArrayString(listValue) });
                                }
                            }
                            else
                                argumentList.Add(new GExArgument() { Macro = macro, Value = textboxControl.Text });
                            break;

                    }

                    
                }
                else if (macroOptions.Count == 1)
                {
                    // Single-option macro: the text box value is sent as typed.
                    string cleanInputMacro = macro.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.InputMacroBraceClose, "");
                    TextBox textboxControl = TreeHelper.FindChild<TextBox>(pnlInput, InputMacro.ControlIDPrefix + cleanInputMacro);
                    argumentList.Add(new GExArgument() { Macro = macro, Value = textboxControl.Text });
                }
            }
            return argumentList;
        }

        /// <summary>
        /// Completes the StringLine row with the period controls. With no instruction label, the
        /// row's order becomes: caption, period combo, dtpFrom, period label, dtpTo. dtpTo is
        /// appended first, and then the combo is inserted at index 1.
        /// </summary>
        private void AddPeriodInputControls(Panel pnlPeriod)
        {

            string[] periodOptions = new string[6] { Period.Last24Hours, Period.Yesterday, Period.Last7Days, Period.LastWeek, Period.Last30Days, Period.LastMonth };
            cmbPeriod.Items.Clear();
            cmbPeriod.SelectionChanged += new SelectionChangedEventHandler(CmbPeriod_SelectionChanged);
            cmbPeriod.ItemsSource = periodOptions;
            pnlPeriod.Children.Add(dtpTo);
            pnlPeriod.Children.Insert(1, cmbPeriod);
            // Reuses the period stored in HeapInfo.SelectedPeriod when it matches one of the six
            // options, ignoring case. Otherwise the default is Last24Hours.
            if ((periodOptions.ToList()).Contains(HeapInfo.SelectedPeriod, StringComparer.OrdinalIgnoreCase))
            {
                cmbPeriod.SelectedItem = HeapInfo.SelectedPeriod;
            }
            else
            {
                cmbPeriod.SelectedItem = Period.Last24Hours;
            }
            // Fills both pickers directly, so they hold the period's dates even when assigning
            // SelectedItem raised no selection change.
            SetPeriod();
        }

        private void CmbPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetPeriod();
        }

        /// <summary>
        /// Builds three lines stacked vertically. The first holds key1's label, a
        /// relational-operator combo and a date. The second holds a logical-operator combo. The
        /// third holds key2's label, a relational-operator combo and a date. The names combine the
        /// prefix, the key and id, which GetReportInput rebuilds to read them back. The logical
        /// combo is named ControlIDPrefix plus id, the same name other types use.
        /// </summary>
        private void AddDateTimeExInputControls(Panel wpnlOutput, string id, string key1, string key2, GExArgument refArgument)
        {
            StackPanel spInput1 = new StackPanel();
            StackPanel spInput = new StackPanel();
            spInput.Orientation = Orientation.Horizontal;
            // Saved parts from the ValuePrefix entry, in the order GetReportInput writes them.
            // With no saved entry, the list is empty and every control keeps its default.
            List<string> refValues = refArgument != null ? refArgument.Value.Split(new string[] { Delimiters.ParameterSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
            Label lbl1 = new Label();
            lbl1.VerticalContentAlignment = VerticalAlignment.Center;
            lbl1.Content = key1 + " :";
            spInput.Children.Add(lbl1);
            ComboBox cmb1 = new ComboBox();
            cmb1.Name = InputMacro.ControlIDPrefix + key1 + id;
            cmb1.Width = 150;
            cmb1.VerticalContentAlignment = VerticalAlignment.Center;
            cmb1.ItemsSource = Common.RelationalOperators;
            cmb1.SelectedValuePath = "Value";
            cmb1.DisplayMemberPath = "Key";
            // Index defaults: the first relational combo starts at item 1, the logical combo at
            // item 1, and the second relational combo at item 3. A saved part then selects by the
            // "Value" member.
            cmb1.SelectedIndex = 1;
            if (refValues.Count > 0)
            {
                cmb1.SelectedValue = refValues[0];
            }
            spInput.Children.Add(cmb1);
            DatePicker dtpFrom1 = new DatePicker();
            dtpFrom1.Width = 120;
            dtpFrom1.Margin = new Thickness(3, 0, 0, 0);
            dtpFrom1.SelectedDate = DateTime.Now;
            dtpFrom1.Name = InputMacro.ControlIDPrefixDate + key1 + id;
            DateTime parsedDate;
            // The saved date must be in the same d/M/yyyy form GetReportInput writes. Text that
            // fails to parse leaves the picker on the current time.
            if (refValues.Count > 1 && DateTime.TryParseExact(refValues[1], "d/M/yyyy", null, System.Globalization.DateTimeStyles.None, out parsedDate))
            {
                dtpFrom1.SelectedDate = parsedDate;
            }
            spInput.Children.Add(dtpFrom1);
            spInput1.Children.Add(spInput);
            ComboBox cmb2 = new ComboBox();
            cmb2.Name = InputMacro.ControlIDPrefix + id;
            cmb2.Width = 60;
            cmb2.Margin = new Thickness(6, 5, 0, 5);
            cmb2.ItemsSource = Common.LogicalOperators;
            cmb2.SelectedValuePath = "Value";
            cmb2.DisplayMemberPath = "Key";
            cmb2.SelectedIndex = 1;
            if (refValues.Count > 2)
            {
                cmb2.SelectedValue = refValues[2];
            }
            spInput1.Children.Add(cmb2);
            StackPanel spInput2 = new StackPanel();
            spInput2.Orientation = Orientation.Horizontal;
            Label lbl2 = new Label();
            lbl2.VerticalContentAlignment = VerticalAlignment.Center;
            lbl2.Content = key2 + " :";
            spInput2.Children.Add(lbl2);
            ComboBox cmb3 = new ComboBox();
            cmb3.Width = 150;
            cmb3.Margin = new Thickness(3, 0, 0, 0);
            cmb3.Name = InputMacro.ControlIDPrefix + key2 + id;
            cmb3.ItemsSource = Common.RelationalOperators;
            cmb3.SelectedValuePath = "Value";
            cmb3.DisplayMemberPath = "Key";
            cmb3.SelectedIndex = 3;
            if (refValues.Count > 3)
            {
                cmb3.SelectedValue = refValues[3];
            }
            spInput2.Children.Add(cmb3);
            DatePicker dtpFrom2 = new DatePicker();
            dtpFrom2.Width = 120;
            dtpFrom2.Margin = new Thickness(6, 0, 0, 0);
            dtpFrom2.SelectedDate = DateTime.Now;
            dtpFrom2.Name = InputMacro.ControlIDPrefixDate + key2 + id;
            DateTime parsedDate1;
            if (refValues.Count > 4 && DateTime.TryParseExact(refValues[4], "d/M/yyyy", null, System.Globalization.DateTimeStyles.None, out parsedDate1))
            {
                dtpFrom2.SelectedDate = parsedDate1;
            }
            spInput2.Children.Add(dtpFrom2);
            spInput1.Children.Add(spInput2);
            wpnlOutput.Children.Add(spInput1);
        }


        private void tbInput_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.OemMinus:
                    break;
            }
        }

        private void SetPeriod()
        {
            // The default end is the last second of today: midnight plus 24 hours minus one
            // second, that is, 23:59:59.
            dtpTo.SelectedDate = DateTime.Today.AddHours(24).AddSeconds(-1);
            // Each period sets the start, and some also move the end. LastWeek uses DayOfWeek,
            // where Sunday is 0. On a Wednesday (3), the start is today minus 10 days, the Sunday
            // before last, and the end is today minus 3 days, this week's Sunday at midnight.
            switch (cmbPeriod.SelectedItem.ToString())
            {
                case Period.Last24Hours:
                    dtpFrom.SelectedDate = DateTime.Now.AddHours(-24);
                    break;
                case Period.Yesterday:
                    // Yesterday runs from midnight yesterday to dtpFrom's DisplayDate plus 24
                    // hours.
                    dtpFrom.SelectedDate = DateTime.Today.AddDays(-1);
                    dtpTo.SelectedDate = dtpFrom.DisplayDate.AddHours(24);
                    break;
                case Period.Last7Days:
                    dtpFrom.SelectedDate = DateTime.Now.AddDays(-7);
                    break;
                case Period.LastWeek:
                    dtpFrom.SelectedDate = DateTime.Today.AddDays(-(int)DateTime.Now.DayOfWeek - 7);
                    dtpTo.SelectedDate = DateTime.Today.AddDays(-(int)DateTime.Now.DayOfWeek);
                    break;
                case Period.Last30Days:
                    dtpFrom.SelectedDate = DateTime.Today.AddDays(-30);
                    break;
                case Period.LastMonth:
                    // In March, the start is 1 February of this year. d is the number of days in
                    // month 2 of this year, 28 or 29, and the end is dtpFrom's DisplayDate plus d
                    // days. In January, the previous month is 12, and December of this year also
                    // has 31 days.
                    var year = DateTime.Today.Year;
                    dtpFrom.SelectedDate = new DateTime(year, DateTime.Today.Month, 01).AddMonths(-1);
                    int d = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Now.AddMonths(-1).Month);
                    dtpTo.SelectedDate = dtpFrom.DisplayDate.AddDays(d);
                    break;
                default:
                    dtpFrom.SelectedDate = DateTime.Now.AddHours(-24);
                    break;
            }

        }

        /// <summary>
        /// Serves Argument and DB argument rows, and does nothing without a scope. The button's Tag
        /// is the macro: it gives both the text box's name and the options that choose between the
        /// object picker and the scope picker.
        /// </summary>
        private void btBrowseArg_Click(object sender, RoutedEventArgs e)
        {
            if (Scope != null)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                String strTagHelp = ((Button)sender).Tag.ToString();
                string inputMacro = InputMacro.ControlIDPrefix + strTagHelp.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.InputMacroBraceClose, "");
                TextBox tbArgValues = TreeHelper.FindChild<TextBox>(pnlInput, inputMacro); ;
                List<string> macroOptions = macroResolver(strTagHelp);
                // Goes on when there are at least three options, or when the type is Argument,
                // which may name only caption and type.
                if (macroOptions.Count >= 3 || macroOptions[1].Equals(InputMacro.InputMacroTypArgument, StringComparison.OrdinalIgnoreCase))
                {
                    TargetDetail targetDetail = null;
                    string keyLabelName = string.Empty;

                    // Argument-type macros browse the User target, with option 2 as the key column
                    // or else the target's identity column. DB argument macros open the scope
                    // picker, whose saved database fills the box. Other types name the target in option 2
                    // and the key column in option 3.
                    if (macroOptions[1].Equals(InputMacro.InputMacroTypArgument, StringComparison.OrdinalIgnoreCase))
                    {
                        targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(Target.User.ToString())).FirstOrDefault();
                        keyLabelName = macroOptions.Count > 2 ? macroOptions[2] : targetDetail.IdentityColumn;
                    }
                    else if (macroOptions[1].Equals(InputMacro.InputMacroTypeDBArgument, StringComparison.OrdinalIgnoreCase))
                    {
                        SPScopePicker scopePicker = new SPScopePicker(Scope);
                        if (scopePicker.ShowDialog() == true)
                        {
                            // The Tag, sent as JSON, carries the picked database.
                            tbArgValues.Text = scopePicker.SavedScope.SharePointDBConfig.DatabaseName;
                            tbArgValues.Tag = scopePicker.SavedScope.SharePointDBConfig;
                        }
                    }
                    else
                    {
                        targetDetail = DBSettings.Load().TargetDetails.Where(a => a.TargetName.Equals(macroOptions[2])).FirstOrDefault();
                        keyLabelName = macroOptions.Count > 3 ? macroOptions[3] : targetDetail.IdentityColumn;
                    }

                    // The DB argument branch leaves targetDetail null, so the object picker step
                    // is skipped for it.
                    if (targetDetail != null)
                    {
                        // The scope's organization is set on the loaded target detail before it is
                        // used for browsing.
                        targetDetail.OrganisationName = Scope.OrganizationName;
                        List<string> conditions = new List<string>();
                        // Conditions come from an option after index 0. The text after its first
                        // separator is split on ParameterSeperator.
                        int indx = macroOptions.FindIndex(c => c.StartsWith(CommandMacroProcessor.ConditionKeyMacro, StringComparison.OrdinalIgnoreCase));
                        if (indx > 0)
                        {
                            conditions = (macroOptions[indx].Substring(macroOptions[indx].IndexOf(Delimiters.ParameterSeperator) + 1).Split(new string[] { Delimiters.ParameterSeperator }, StringSplitOptions.RemoveEmptyEntries)).ToList();
                        }
                        bool hasMultiValues = false;
                        // The picker allows several selections when the last option parses as a
                        // bool.
                        bool isMultiSelect = bool.TryParse(macroOptions.Last(), out hasMultiValues);
                        List<String> argForMacro = ObjectPickerUtil.BrowseObjects(Scope, targetDetail.TargetName, keyLabelName, conditions, isMultiSelect) ;
                        if ( argForMacro.Count > 0)
                        {
                            // Duplicates are removed before joining: a, b, a gives "a" + separator
                            // + "b". An empty pick leaves the box unchanged.
                            tbArgValues.Text = string.Join(Delimiters.ParameterSeperator, argForMacro.Distinct().ToArray());
                        }
                    }
                }
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        private void btADBrowseArg_Click(object sender, EventArgs e)
        {
            if (Scope != null)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                System.Windows.Controls.Button pressedBtn = sender as System.Windows.Controls.Button;
                TextBox refTextBox = TreeHelper.FindChild<TextBox>(pnlInput, InputMacro.ControlIDPrefix + pressedBtn.Tag.ToString().Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.ListValueIndicator, "").Replace(InputMacro.InputMacroBraceClose, "")); ;
                List<string> macroOptions = macroResolver(pressedBtn.Tag.ToString());
                if (macroOptions.Count >= 3 || macroOptions[1].Equals(InputMacro.InputMacroTypArgumentRefresh, StringComparison.OrdinalIgnoreCase))
                {
                    DsObjectPicker dsp = null;
                    string resultKeyValue = string.Empty;
                  string oupath = string.Format(@"LDAP://rootDSE/{0}", Scope.DCName);
                    if (macroOptions[1].Equals(InputMacro.InputMacroTypArgumentRefresh, StringComparison.OrdinalIgnoreCase))
                    {
                       dsp = new DsObjectPicker(oupath, false, false, Scope.UserName, Scope.Password);
                    }
                    else
                    {
                        ObjectPicker.ScopeFilter filterWrapper = Requester.GetScopeFilter(macroOptions[2]);
                        bool hasMultiValues = false;

                        bool isMultiSelect = bool.TryParse(macroOptions.Last(), out hasMultiValues);
                        dsp = new DsObjectPicker(oupath, filterWrapper, isMultiSelect, Scope.UserName, Scope.Password);
                    }
                    List<String> selectValueList = new List<string>();
                    List<String> selectNameList = new List<string>();
                    if (dsp != null)
                    {
                        // A non-empty pick replaces Text. Cancelling or picking nothing leaves
                        // both Text and Tag unchanged.
                        dsp.ShowDialog();
                        if(dsp.SelectedObjects != null && dsp.SelectedObjects.Count>0)
                        {
                            refTextBox.Text = string.Empty;
                            foreach (ObjectPicker.DSObject selItem in dsp.SelectedObjects)
                            {
                                // Option 3 picks the stored value: dn uses the distinguished name
                                // taken from ADsPath, objectGuid uses the GUID, and name uses the
                                // name. Any other attribute is read through DirectoryEntry, taking
                                // its first value for both lists. Objects without that attribute
                                // add nothing.
                                if (macroOptions.Count > 3)
                                {
                                   
                                    if (macroOptions[3].Equals(LdapInfo.dn, StringComparison.OrdinalIgnoreCase))
                                    {
                                        selectValueList.Add(StringResolver.GetDNFromADsPath(selItem.ADsPath));
                                        selectNameList.Add(selItem.Name);
                                    }
                                    else if (macroOptions[3].Equals(LdapInfo.objectGuid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        selectValueList.Add(selItem.ObjectGuid);
                                        selectNameList.Add(selItem.Name);
                                    }
                                    else if (macroOptions[3].Equals(LdapInfo.name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        selectNameList.Add(selItem.Name);
                                        selectValueList.Add(selItem.Name);
                                    }
                                    else
                                    {
                                        DirectoryEntry diEntry = GingerEx.Settings.ScopeDetailADBinder.GetDirectoryEntryFromADsPath(selItem.ADsPath, Scope.UserName, Scope.Password);
                                        if (diEntry.Properties.Contains(macroOptions[3]))
                                        {
                                            string prop = diEntry.Properties[macroOptions[3]][0].ToString();
                                            selectValueList.Add(prop);
                                            selectNameList.Add(prop);
                                        }
                                    }
                                }
                                else
                                {
                                    // With no option 3, ArgumentRefresh rows store distinguished
                                    // names and other rows store names. The displayed text is the
                                    // name in both cases.
                                    if (macroOptions[1].Equals(InputMacro.InputMacroTypArgumentRefresh, StringComparison.OrdinalIgnoreCase))
                                    {
                                        selectValueList.Add(StringResolver.GetDNFromADsPath(selItem.ADsPath));
                                    }
                                    else
                                    {
                                        selectValueList.Add(selItem.Name);
                                    }
                                    selectNameList.Add(selItem.Name);
                                }
                            }
                            // Text shows the names and Tag keeps the values, both joined with
                            // ListSeperator. GetReportInput sends the Tag.
                            refTextBox.Text = string.Join(Delimiters.ListSeperator, selectNameList.ToArray());
                            refTextBox.Tag = string.Join(Delimiters.ListSeperator, selectValueList.ToArray());
                        }
                    }
                }
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Serves StringRefresh and DBDropdown rows. If the type equals InputMacroType, ignoring
        /// case, a file dialog opens. Otherwise a folder browser opens. Option 0 is the dialog's
        /// title, and the result is written into the row's text box.
        /// </summary>
        private void btBrowseDialog_Click(object sender, EventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            System.Windows.Controls.Button pressedBtn = sender as System.Windows.Controls.Button;
            TextBox refTextBox = TreeHelper.FindChild<TextBox>(pnlInput, InputMacro.ControlIDPrefix + pressedBtn.Tag.ToString().Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.ListValueIndicator, "").Replace(InputMacro.InputMacroBraceClose, "")); ;
            List<string> macroOptions = macroResolver(pressedBtn.Tag.ToString());
            if (macroOptions[1].ToLower().Equals(InputMacro.InputMacroType.ToLower()))
            {
                OpenFileDialog ofdOpenArf = new OpenFileDialog();
                ofdOpenArf.Title = macroOptions[0];
                List<string> fileTypes = new List<string>();
                // File types come from the first option starting with ListValueIndicator or
                // TagPrefix, with those markers removed and the rest split on ParameterSeperator.
                // With no such option, GetFileFilter receives an empty list.
                string argRefreshValues = macroOptions.FirstOrDefault(a => a.StartsWith(InputMacro.ListValueIndicator, StringComparison.OrdinalIgnoreCase) || a.StartsWith(Delimiters.TagPrefix, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(argRefreshValues))
                {
                    fileTypes = argRefreshValues.Replace(InputMacro.ListValueIndicator, "").Replace(Delimiters.TagPrefix, "").Split(new string[] { Delimiters.ParameterSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                ofdOpenArf.Filter = Common.GetFileFilter(fileTypes);
                bool isMultiSelect = false;
                // Multi-select when the last option parses as a bool. Chosen files are joined with
                // ListSeperator.
                ofdOpenArf.Multiselect = bool.TryParse(macroOptions.Last(), out isMultiSelect);

                bool? rs = ofdOpenArf.ShowDialog();
                if (rs == true)
                {
                    refTextBox.Text = string.Join(Delimiters.ListSeperator, ofdOpenArf.FileNames);
                }
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog fld = new System.Windows.Forms.FolderBrowserDialog();
                fld.ShowNewFolderButton = true;
                fld.Description = macroOptions[0];
                if (fld.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    refTextBox.Text = fld.SelectedPath;

                }
            }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Reloads the target's data and then refills the combo. These options are split on
        /// TagDelimiter, as UpdateComboBox does, not on underscores, so option 2 is the target name
        /// in that scheme.
        /// </summary>
        private void btRefresh_Click(object sender, EventArgs e)
        {
            if (Scope != null)
            {
                System.Windows.Controls.Button pressedBtn = sender as System.Windows.Controls.Button;
                string cleanInputMacro = InputMacro.ControlIDPrefix + pressedBtn.Tag.ToString().Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.InputMacroBraceClose, "");
                string[] macroOptions = pressedBtn.Tag.ToString().Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.InputMacroBraceClose, "").Split(new string[] { InputMacro.TagDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                UpdateTagetSource(macroOptions[2]);
                ComboBox comboRefresh = TreeHelper.FindChild<ComboBox>(pnlInput, cleanInputMacro);
                UpdateComboBox(comboRefresh, pressedBtn.Tag.ToString());
            }
        }

        /// <summary>
        /// Same steps as btRefresh_Click, for the multi-select combo.
        /// </summary>
        private void btMSRefresh_Click(object sender, EventArgs e)
        {
            if (Scope != null)
            {
                System.Windows.Controls.Button pressedBtn = sender as System.Windows.Controls.Button;
                string cleanInputMacro = InputMacro.ControlIDPrefix + pressedBtn.Tag.ToString().Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.TriggerDelimiter, "").Replace(Delimiters.ParameterSeperator, "").Replace(InputMacro.InputMacroBraceClose, "");
                string[] macroOptions = pressedBtn.Tag.ToString().Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.InputMacroBraceClose, "").Split(new string[] { InputMacro.TagDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                UpdateTagetSource(macroOptions[2]);
                MultiSelectComboBox mcombo = TreeHelper.FindChild<MultiSelectComboBox>(pnlInput, cleanInputMacro);
                UpdateMultiSelectComboBox(mcombo, pressedBtn.Tag.ToString());
            }
        }

        /// <summary>
        /// Looks up the target for the scope's organization and runs UpdateExchangeData inside a
        /// Loader window opened with ShowDialog. The call returns only after that window closes.
        /// </summary>
        private void UpdateTagetSource(string target)
        {
            TargetDetail targetDetail = TargetDetail.GetTargetDetail(target, Scope.OrganizationName);

            Loader m = new Loader( () => GingerEx.Reports.ExchangeData.UpdateExchangeData(Scope, targetDetail, null), null);
            m.ShowDialog();
        }

        /// <summary>
        /// Removes the braces and splits on underscores, dropping empty parts. "a_b__c" gives a, b
        /// and c. An underscore inside an option's own text also splits it.
        /// </summary>
        private List<string> macroResolver(string macro)
        {
            macro = macro.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.InputMacroBraceClose, "");
            return macro.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Moves the first macro whose lower-cased text contains the start marker to index 0, then
        /// the first containing the end marker to index 1. Only the macro text is lower-cased, so
        /// the markers match only as lower-case constants. [A, End, Start] becomes [Start, A, End],
        /// then [Start, End, A]. With no start macro, [A, End] stays [A, End].
        /// </summary>
        private void ArrageMacroifNeed(ref List<string> Macros)
        {
            if (Macros.Any(m => m.ToLower().Contains(InputMacro.MacroStartDateTimeEx)))
            {
                string m = Macros.FirstOrDefault(m1 => m1.ToLower().Contains(InputMacro.MacroStartDateTimeEx));
                Macros.Remove(m);
                Macros.Insert(0, m);
            }
            if (Macros.Any(m => m.ToLower().Contains(InputMacro.MacroEndDateTimeEx)))
            {
                string m = Macros.FirstOrDefault(m1 => m1.ToLower().Contains(InputMacro.MacroEndDateTimeEx));
                Macros.Remove(m);
                Macros.Insert(1, m);
            }
        }

        /// <summary>
        /// update combobox source based on macro values
        /// </summary>
        /// <param name="combo">combobox control</param>
        /// <param name="macro"> macro with source data details</param>
        private void UpdateComboBox(ComboBox combo, string macro)
        {
            // Options are split on TagDelimiter. Option 2 is the target, option 3 the text column,
            // and option 4, when given, the value column, which otherwise defaults to the text
            // column.
            string[] macroOptions = macro.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.InputMacroBraceClose, "").Split(new string[] { InputMacro.TagDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            if (macroOptions.Count() > 2)
            {


                try
                {
                    TargetDetail targetDetail = TargetDetail.GetTargetDetail(macroOptions[2], Scope.OrganizationName);
                    // Cleared before the table check, so a missing table leaves the combo empty.
                    combo.Items.Clear();
                    string textProp = macroOptions[3];
                    string valueProp = macroOptions.Count() > 4 ? macroOptions[4] : textProp;


                    if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                    {
                        // With text column Name and value column Id, the query is
                        // InputMacro.SqlQuery + "Name" + ListSeperator + "Id FROM " + the target's
                        // view. Each row becomes an item whose Tag is the value and whose Text is
                        // the text. The first item is selected, or none when there are no rows.
                        string SqlQuery = InputMacro.SqlQuery + textProp + Delimiters.ListSeperator + valueProp +
                                            " FROM " + targetDetail.ViewName;

                        var items = DBManager.GetDataAsDic(targetDetail.DatabaseName, SqlQuery);
                        foreach (Dictionary<string, object> item in items)
                        {
                            ListBoxItemObject lItem = new ListBoxItemObject() { Tag = item[valueProp].ToString(), Text = item[textProp].ToString() };
                            combo.Items.Add(lItem);
                        }
                        combo.SelectedIndex = items.Count > 0 ? 0 : -1;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the selection is cleared. Nothing is rethrown, so
                    // the dialog still opens.
                    ElreVan.Utilities.Tracer.LogException(ex);
                    combo.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        ///  update multiselectCombobox  source based on macro values
        /// </summary>
        /// <param name="mscombo">Multiselectdropdown Control</param>
        /// <param name="macro">macro with source data details</param>
        private void UpdateMultiSelectComboBox(MultiSelectComboBox mscombo, string macro)
        {
            // Needs a scope and more than two TagDelimiter options, with the same option layout as
            // UpdateComboBox. Saved values are preselected.
            string[] macroOptions = macro.Replace(InputMacro.InputMacroBraceOpen, "").Replace(InputMacro.InputMacroBraceClose, "").Split(new string[] { InputMacro.TagDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            if (Scope != null && macroOptions.Count() > 2)
            {
                try
                {

                    GExArgument selectedValues = InputData.FirstOrDefault(a => a.Macro.Equals(macro));
                    // Saved values come from the InputData entry for this exact macro. Single
                    // quotes are removed and the rest is split on ListSeperator, so "'x'" +
                    // ListSeperator + "'y'" gives x and y.
                    List<string> selectedList = selectedValues != null ? selectedValues.Value.Replace("'", "").Split(new string[] { Delimiters.ListSeperator }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();




                    TargetDetail targetDetail = TargetDetail.GetTargetDetail(macroOptions[2], Scope.OrganizationName);
                    // Plan targets take their items from the organization's selected plans (plan
                    // name to plan id) and preselect by id, then return without querying the
                    // database. When there are no selected plans, the database path below runs
                    // instead.
                    if(targetDetail.TargetName.Equals(Target.Plan.ToString()))
                    {
                        List<PlanInfo> plans = PM_Settings.GetSelectedPlans(targetDetail.OrganisationName);
                        if (plans.Count > 0)
                        {
                            Dictionary<string, object> items = new Dictionary<string, object>();
                            Dictionary<string, object> selectedItems = new Dictionary<string, object>();
                            foreach (PlanInfo plan in plans)
                            {
                                items[plan.PlanName] = plan.PlanId;
                                if(selectedList.Contains(plan.PlanId))
                                {
                                    selectedItems[plan.PlanName] = plan.PlanId;
                                }                              
                            }
                            mscombo.SetSource(items, targetDetail.TargetName, true);
                            if(selectedItems.Count>0)
                            {
                                mscombo.SelectedItems = selectedItems;
                            }
                            return;
                        }
                    }
                    
                    string textProp = macroOptions[3];
                    string valueProp = macroOptions.Count() > 4 ? macroOptions[4] : textProp;                   

                    // If the target's table is missing, its data is loaded first under a Loader.
                    // If the table is still missing afterwards, the combo is left unfilled.
                    if (!DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                    {
                        Loader m = new Loader(() => GingerEx.Reports.ExchangeData.UpdateExchangeData(Scope, targetDetail, null), null);
                        m.ShowDialog();

                    }
                    if (DBManager.IsThisTableExists(targetDetail.TableName, targetDetail.DatabaseName))
                    {
                        // Same query form as UpdateComboBox, ordered by the text column.
                        string SqlQuery = InputMacro.SqlQuery + textProp + Delimiters.ListSeperator + valueProp +
                                           " FROM " + targetDetail.ViewName+ " ORDER BY " + textProp;

                        var items = DBManager.GetDataAsDic(targetDetail.DatabaseName, SqlQuery);
                        Dictionary<string, object> obitems = new Dictionary<string, object>();
                        Dictionary<string, object> selectedItems = new Dictionary<string, object>();
                        foreach (Dictionary<string, object> item in items)
                        {
                            string key = item[textProp].ToString();
                            string value = item[valueProp].ToString();
                            // Keyed by display text, so rows with the same text keep only the last
                            // value read.
                            obitems[key]=value;
                            if (selectedList.Contains(value))
                            {
                                selectedItems[key] = value;
                            }
                        }
                        mscombo.SetSource(obitems, targetDetail.TargetName, true);
                        if (selectedItems.Count > 0)
                        {
                            mscombo.SelectedItems = selectedItems;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged. The control keeps whatever source it had before.
                    ElreVan.Utilities.Tracer.LogException(ex);
                }
            }
        }
    }
}
