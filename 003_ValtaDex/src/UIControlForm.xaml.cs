/*
 * Builds a small input form from the MacrosData dictionary and writes the user's edits back into
 * that dictionary when Save is clicked. The constructor fills Macros and MacrosData with defaults
 * and then calls AddInputControls. That method adds one control per matching entry into a
 * WrapPanel inside stkPanel, followed by a Save button. Each control's Tag holds its full
 * dictionary key, which getUIControlValues uses to store the value back under the same entry.
 * TextBoxButtonCmd shows a message box with a value, and macroResolver splits a macro token into
 * its underscore-separated parts.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for UIControlForm.xaml
    /// </summary>
    public partial class IOForm : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private List<string> _Macras;
        /// <summary>
        /// Plain property with no change notification. ArrageMacroifNeed reorders this list in
        /// place.
        /// </summary>
        public List<string> Macros
        {
            get
            {
                return _Macras;
            }
            set
            {
                _Macras = value;
            }
        }
        private Dictionary<string, object> _MacrosData;

        /// <summary>
        /// Only assigning a different dictionary instance raises PropertyChanged. Writes through
        /// the indexer, as in getUIControlValues, raise nothing.
        /// </summary>
        public Dictionary<string, object> MacrosData
        {
            get
            {
                return _MacrosData;
            }
            set
            {
                if (value == _MacrosData)
                {
                    return;
                }
                _MacrosData = value;
                OnPropertyChanged();
            }
        }

        ICommand textBoxButtonCmd;


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter calls this with no argument, so propertyName is null, which WPF bindings
        /// treat as a change to every property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Moves the first entry containing "validfrom" (case-insensitive) to index 0, then the
        /// first containing "validto" to index 1. Example: [A, x.ValidTo, y.ValidFrom] becomes
        /// [y.ValidFrom, A, x.ValidTo], then [y.ValidFrom, x.ValidTo, A]. Control order in
        /// AddInputControls follows MacrosData, not this list.
        /// </summary>
        private void ArrageMacroifNeed()
        {
            if (Macros.Any(a => a.ToLower().Contains("validfrom")))
            {
                var item = Macros.FirstOrDefault(a => a.ToLower().Contains("validfrom"));
                Macros.Remove(item);
                Macros.Insert(0, item);
            }
            if (Macros.Any(a => a.ToLower().Contains("validto")))
            {
                var item = Macros.FirstOrDefault(a => a.ToLower().Contains("validto"));
                Macros.Remove(item);
                // After the Remove, Count may be 0 when the list held only this item. Math.Min
                // then inserts at 0 instead of the out-of-range index 1.
                Macros.Insert(Math.Min(1, Macros.Count), item);
            }
        }
        public ICommand TextBoxButtonCmd
        {
            get
            {
                // Created on first access and cached, so every later read returns the same command
                // instance.
                return textBoxButtonCmd ??
                  (textBoxButtonCmd = new SimpleCommand
                  {
                      CanExecuteDelegate = x => true,
                      ExecuteDelegate = x =>
                      {
                          // Parameters of any other type fall through all three branches and show
                          // nothing.
                          if (x is string)
                          {
                              MessageBox.Show((string)x);
                          }
                          else if (x is System.Windows.Controls.TextBox)
                          {
                              MessageBox.Show(((System.Windows.Controls.TextBox)x).Text);
                          }
                          else if (x is PasswordBox)
                          {
                              MessageBox.Show(((PasswordBox)x).Password);
                          }
                      }
                  });
            }
        }
        public IOForm()
        {
            // Must run before AddInputControls, because that method adds children to stkPanel,
            // which InitializeComponent creates.
            InitializeComponent();
            Macros = new List<string>
            {
             "VBSBrowser.Default.Execute",
             "VBSApplication.ExecuteCommand"
            };
            MacrosData = new Dictionary<string, object>
            {
                { "VBSBrowser.Default.Execute", "msedge Microsoft Teams" },
                { "VBSApplication.ExecuteCommand", "Test" },
                { "Reservation.ValidFrom", default(DateTime)},
                  { "Reservation.ValidTo", new CustomDropdownData(){Title="Please Select"}},
                  { "Sheet1.Status", new CustomDropdownData(){Title="Please Select"}}
            };

            AddInputControls();
        }

        public void AddInputControls()
        {
            ArrageMacroifNeed();

            WrapPanel wrapPanel = new WrapPanel();
            wrapPanel.Height = 40;

            foreach (KeyValuePair<string, object> Macro in MacrosData)
            {
                // Drops the first 7 characters of the key and compares the rest to a control type
                // name. For example, "Sheet1.TextBox" becomes "TextBox". Keys shorter than 7
                // characters make Remove throw. A remainder matching no case adds no control.
                switch (Macro.Key.Remove(0, 7))
                {
                    case nameof(TextBox):
                        TextBox textBox = new TextBox();
                        // In this branch the remainder is always "TextBox", so that is the
                        // watermark text.
                        TextBoxHelper.SetWatermark(textBox, Macro.Key.Remove(0, 7).ToString());
                        TextBoxHelper.SetUseFloatingWatermark(textBox, true);
                        TextBoxHelper.SetClearTextButton(textBox, true);
                        // A null value here would throw NullReferenceException.
                        textBox.Text = Macro.Value.ToString();
                        // The full key is kept so getUIControlValues can write back to the same
                        // dictionary entry.
                        textBox.Tag = Macro.Key.ToString();
                        textBox.MinWidth = 100;
                        wrapPanel.Children.Add(textBox);
                        break;
                    case nameof(MahApps.Metro.Controls.SplitButton):
                        SplitButton SplitButton = new SplitButton();
                        SplitButton.DisplayMemberPath = "Title";
                        SplitButton.MinWidth = 100;
                        SplitButton.Tag = Macro.Key.ToString();
                        var dropdownitems = new List<CustomDropdownData>();
                        dropdownitems.Add(new CustomDropdownData() { Title = "1" });
                        dropdownitems.Add(new CustomDropdownData() { Title = "2" });
                        dropdownitems.Add(new CustomDropdownData() { Title = "Working" });
                        dropdownitems.Add(new CustomDropdownData() { Title = "Please Select" });
                        SplitButton.ItemsSource = dropdownitems;
                        SplitButton.SelectedItem = Macro.Value;
                        wrapPanel.Children.Add(SplitButton);
                        break;
                    case nameof(DateTimePicker):
                        DateTimePicker dateTimePicker = new DateTimePicker();
                        dateTimePicker.MinWidth = 100;
                        dateTimePicker.Tag = Macro.Key.ToString();
                        wrapPanel.Children.Add(dateTimePicker);
                        // The stored value for this key is not used. The picker always starts at
                        // the current time.
                        dateTimePicker.SelectedDate = DateTime.Now;
                        break;
                }
            }

            // getUIControlValues reads stkPanel.Children[0] as this WrapPanel, so it must be the
            // first child added. A second call appends another panel and button, which are never
            // read.
            stkPanel.Children.Add(wrapPanel);

            Button saveBtn = new Button() { Content = "Save", Width = 100, Height = 25 };
            saveBtn.Click += SaveBtnClick;
            stkPanel.Children.Add(saveBtn);
        }

        private void SaveBtnClick(object sender, RoutedEventArgs e)
        {
            getUIControlValues();
        }

        private void getUIControlValues()
        {
            // Every child added by AddInputControls is a Control, so this foreach cast succeeds
            // for them.
            foreach (Control item in (stkPanel.Children[0] as WrapPanel).Children)
            {
                // Matches on the exact runtime type name, so a subclass of these controls would be
                // skipped.
                switch (item.GetType().Name)
                {
                    case nameof(TextBox):
                        MacrosData[item.Tag.ToString()] = (item as System.Windows.Controls.TextBox).Text;
                        break;
                    case nameof(MahApps.Metro.Controls.SplitButton):
                        MacrosData[item.Tag.ToString()] = (item as SplitButton).SelectedItem;
                        break;
                    case nameof(DateTimePicker):
                        // SelectedDate is nullable, so a cleared picker stores null.
                        MacrosData[item.Tag.ToString()] = (item as DateTimePicker).SelectedDate;
                        break;
                }
            }
        }

        /// <summary>
        /// Removes every '%' and '{' and then splits on '_', dropping empty pieces. For example,
        /// "%{A__B%" gives [A, B], while "{A_B}" gives [A, B}] because '}' is not removed.
        /// </summary>
        List<string> macroResolver(string macro)
        {
            macro = macro.Replace("%", "").Replace("{", "");
            return macro.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }



    }
}
