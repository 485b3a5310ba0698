/*
 * Builds a modal input dialog from a list of InputDetail entries and writes the user's answers
 * back into those same entries. The constructor adds one labelled row per entry and picks an
 * IntegerUpDown, DatePicker or TextBox by the entry's Type. Each control is named with a
 * type-specific prefix plus the entry's Id. On OK, UpdateInputDetails finds each control by that
 * same name and copies its value into Value before the dialog result is set; Cancel only sets the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MahApps.Metro.Controls;
using Xceed.Wpf.Toolkit;



namespace PlannerLib.UI
{
    /// <summary>
    /// Interaction logic for InputUI.xaml
    /// </summary>
    public partial class InputUI : MetroWindow
    {
        /// <summary>
        /// Holds the caller's own list object, so values written on OK are visible through the
        /// caller's reference.
        /// </summary>
        public List<InputDetail> InputDetails;
        public InputUI(List<InputDetail> inputInfo)
        {
            InputDetails = new List<InputDetail>();
            this.InitializeComponent();
            this.InputDetails = inputInfo;
            this.AddInputControls(this.InputDetails);
        }

        private void AddInputControls(List<InputDetail> inputDetails)
        {
            string id = string.Empty;
            foreach(var inputDetail in inputDetails)
            {
                Label lbname = new Label() { VerticalContentAlignment = VerticalAlignment.Center };
                Label lb = new Label() { Width = 200, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

                WrapPanel wp = new WrapPanel() { Margin = new Thickness(0, 10, 0, 0) };

                // Drops the "Enter " prompt prefix, so "Enter Budget" is shown as "Budget".
                lb.Content = inputDetail.Name.Replace("Enter ", "");
                wp.Children.Add(lb);

                switch(inputDetail.Type)
                {
                    case IudConstants.WHOLE_NUMBER:
                        IntegerUpDown nd = new IntegerUpDown();
                        nd.Width = 200;
                        // This name must match the lookup in UpdateInputDetails, so each Id must
                        // be unique within its type prefix and valid in an element name.
                        nd.Name = StringsConstants.inputName + inputDetail.Id;
                        nd.Minimum = 0;
                        var val = 10;
                        // A null Value defaults to 10; otherwise it is converted, so 5 or "5" both
                        // give 5.
                        if (inputDetail.Value != null) val = Convert.ToInt32(inputDetail.Value);
                        nd.Value = val;
                        wp.Children.Add(nd);
                        break;
                    case IudConstants.DATE:
                    case IudConstants.DATE_TIME:
                        DatePicker dp = new DatePicker();
                        dp.Width = 200;
                        dp.Name = StringsConstants.inputDateName + inputDetail.Id;
                        dp.SelectedDate = DateTime.Now;
                        dp.Background = Brushes.LightGray;
                        // A non-null Value must be a boxed DateTime because this cast unboxes it;
                        // a null Value leaves the current date selected.
                        if (inputDetail.Value != null) dp.SelectedDate = (DateTime)inputDetail.Value;
                        wp.Children.Add(dp);
                        break;
                    default:
                        TextBox tb = new TextBox();
                        tb.Tag = inputDetail.ToString();
                        tb.Name = StringsConstants.inputTextName + inputDetail.Id;
                        tb.Width = 200;
                        tb.Text = inputDetail.Value?.ToString();
                        wp.Children.Add(tb);
                        break;
                }
                if (wp.Children.Count > 0)
                {
                    this.pnlInput.Children.Add(wp);
                }
                // Each row is given 38 pixels, and below 600 an extra 100 is added for the rest of
                // the window. For example, 3 rows give 114 + 100 = 214, while 20 rows give 760
                // with nothing added. The last pass sets the final height.
                var inputControllerHeight = this.pnlInput.Children.Count * (38);
                this.Height = (inputControllerHeight < 600) ? inputControllerHeight + 100 : inputControllerHeight;
            }

        }

        /// <summary>
        /// Uses the same Type switch and name prefixes as AddInputControls. A date entry receives a
        /// nullable DateTime, a whole number a nullable int, and anything else the box's text.
        /// </summary>
        private void UpdateInputDetails()
        {
            string inputName = string.Empty;
            foreach( var inputDetail in this.InputDetails)
            {
                switch(inputDetail.Type)
                {
                    case IudConstants.WHOLE_NUMBER:
                        IntegerUpDown ind = MahApps.Metro.Controls.TreeHelper.FindChild<IntegerUpDown>(this.pnlInput, StringsConstants.inputName + inputDetail.Id);
                        inputDetail.Value = ind.Value;
                        break;
                    case IudConstants.DATE:
                    case IudConstants.DATE_TIME:
                        DatePicker dp = MahApps.Metro.Controls.TreeHelper.FindChild<DatePicker>(this.pnlInput, StringsConstants.inputDateName + inputDetail.Id);
                        inputDetail.Value = dp.SelectedDate;
                        break;
                    default:
                        TextBox tb = MahApps.Metro.Controls.TreeHelper.FindChild<TextBox>(this.pnlInput, StringsConstants.inputTextName + inputDetail.Id);
                        inputDetail.Value = tb.Text;
                        break;
                }
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateInputDetails();
            this.DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
