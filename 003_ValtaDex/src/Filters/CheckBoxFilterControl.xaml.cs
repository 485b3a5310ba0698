/*
 * Provides a checkbox filter for a Telerik grid column: a fixed list of colours is shown, and the
 * column's bound property is filtered to rows whose value equals any checked colour. The grid
 * calls Prepare to hand over the column and fill the list once. The Filter button handler builds
 * an OR group of equality descriptors from the checked items and puts it in the grid's
 * FilterDescriptors. The Clear handler removes that group and unchecks everything. The last group
 * added is kept in a field so the next filter or clear can take it out again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace ValtaDex.Filters
{
    public partial class CheckBoxFilterControl : UserControl, IFilteringControl
    {
        /// <summary>
        /// Items the XAML lists as checkboxes; each item's Checked flag is what OnFilter reads and
        /// what SelectAll and OnClear write.
        /// </summary>
        public ObservableCollection<CheckBoxCustomFilterType> CustomItems { get; set; }
        /// <summary>
        /// Set by Prepare; OnFilter and OnClear both reach the grid through its DataControl, so
        /// Prepare must run before either handler.
        /// </summary>
        private GridViewBoundColumnBase _column;
        /// <summary>
        /// The descriptor group this control last added to the grid; null until the first filter is
        /// applied.
        /// </summary>
        private CompositeFilterDescriptor _compositeFilter;
        private bool isActive;

        public CheckBoxFilterControl()
        {
            InitializeComponent();
            CustomItems = new ObservableCollection<CheckBoxCustomFilterType>();
            // Makes the control its own binding source, so XAML bindings can name CustomItems
            // directly.
            DataContext = this;
        }

        private void OnFilter(object sender, RoutedEventArgs e)
        {
            // Removes the previous group first; otherwise a repeat click would leave the earlier
            // group in the grid next to the new one.
            if (_compositeFilter != null)
            {
                _column.DataControl.FilterDescriptors.Remove(_compositeFilter);
            }

            _compositeFilter = new CompositeFilterDescriptor();
            // OR makes a row pass when its value equals any checked colour, e.g. with Rose and
            // Blue checked, rows holding either value stay visible.
            _compositeFilter.LogicalOperator = FilterCompositionLogicalOperator.Or;
            // The filter targets the same member the column's binding displays, taken from the
            // binding path.
            string propertyName = _column.DataMemberBinding.Path.Path;

            foreach (CheckBoxCustomFilterType item in CustomItems)
            {
                // Unchecked items add nothing, so with nothing checked the group is added with no
                // child descriptors.
                if (item.Checked)
                {
                    // Matches on InternalSomeType rather than Text; in the list built by Prepare
                    // the two strings are the same.
                    FilterDescriptor filter = new FilterDescriptor(propertyName, FilterOperator.IsEqualTo, item.InternalSomeType);
                    _compositeFilter.FilterDescriptors.Add(filter);
                }
            }

            if (!_column.DataControl.FilterDescriptors.Contains(_compositeFilter))
            {
                _column.DataControl.FilterDescriptors.Add(_compositeFilter);
            }

            // Reports through IFilteringControl that a filter from this control is in effect on
            // the column.
            IsActive = true;

            // ParentOfType walks up the visual tree; the grid hosts this control in a popup, and
            // the check covers the case where no popup is found.
            Popup popup = this.ParentOfType<Popup>();
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            if (_compositeFilter != null)
            {
                _column.DataControl.FilterDescriptors.Remove(_compositeFilter);
            }
            // Resets every checkbox, so reopening the control shows no selection after the filter
            // has been removed.
            CustomItems.ForEach(x => x.Checked = false);

            Popup popup = this.ParentOfType<Popup>();
            if (popup != null)
            {
                popup.IsOpen = false;
            }

        }

        /// <summary>
        /// Called through IFilteringControl with the column being filtered; if the column is not a
        /// bound column the cast leaves _column null.
        /// </summary>
        public void Prepare(GridViewColumn column)
        {
            _column = column as GridViewBoundColumnBase;
            // Fills the list only on the first call, so later Prepare calls keep the user's
            // checked state and add no duplicates; 25 items are added, each unchecked, with a
            // background brush built from RGB bytes.
            if (CustomItems.Count == 0)
            {
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "BrightPink", Text = "BrightPink", BgColor = new SolidColorBrush(Color.FromRgb(251, 221, 240)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Rose", Text = "Rose", BgColor = new SolidColorBrush(Color.FromRgb(233, 199, 205)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Beige", Text = "Beige", BgColor = new SolidColorBrush(Color.FromRgb(245, 237, 206)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "OliveGreen", Text = "OliveGreen", BgColor = new SolidColorBrush(Color.FromRgb(189, 218, 155)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Blue", Text = "Blue", BgColor = new SolidColorBrush(Color.FromRgb(208, 231, 248)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Lavender", Text = "Lavender", BgColor = new SolidColorBrush(Color.FromRgb(216, 204, 231)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Orange", Text = "Orange", BgColor = new SolidColorBrush(Color.FromRgb(241, 217, 204)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "LightGreen", Text = "LightGreen", BgColor = new SolidColorBrush(Color.FromRgb(229, 242, 211)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "LightCyan", Text = "LightCyan", BgColor = new SolidColorBrush(Color.FromRgb(194, 231, 231)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Britcher", Text = "Britcher", BgColor = new SolidColorBrush(Color.FromRgb(229, 228, 227)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Asbestos", Text = "Asbestos", BgColor = new SolidColorBrush(Color.FromRgb(234, 238, 239)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Bombay", Text = "Bombay", BgColor = new SolidColorBrush(Color.FromRgb(226, 209, 203)), Checked = false });

                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Crimson", Text = "Crimson", BgColor = new SolidColorBrush(Color.FromRgb(197, 15, 31)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "ChilliPepper", Text = "ChilliPepper", BgColor = new SolidColorBrush(Color.FromRgb(218, 59, 1)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "DarkOrange", Text = "DarkOrange", BgColor = new SolidColorBrush(Color.FromRgb(255, 140, 0)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Mustard", Text = "Mustard", BgColor = new SolidColorBrush(Color.FromRgb(234, 163, 0)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "MediumGreen", Text = "MediumGreen", BgColor = new SolidColorBrush(Color.FromRgb(19, 161, 14)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "DarkGreen", Text = "DarkGreen", BgColor = new SolidColorBrush(Color.FromRgb(11, 106, 11)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Fountain", Text = "Fountain", BgColor = new SolidColorBrush(Color.FromRgb(0, 183, 195)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "RoyalBlue", Text = "RoyalBlue", BgColor = new SolidColorBrush(Color.FromRgb(52, 136, 200)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "NavyBlue", Text = "NavyBlue", BgColor = new SolidColorBrush(Color.FromRgb(0, 57, 102)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Purpurple", Text = "Purpurple", BgColor = new SolidColorBrush(Color.FromRgb(113, 96, 235)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Magenta", Text = "Magenta", BgColor = new SolidColorBrush(Color.FromRgb(119, 0, 77)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "Chimney", Text = "Chimney", BgColor = new SolidColorBrush(Color.FromRgb(122, 117, 116)), Checked = false });
                CustomItems.Add(new CheckBoxCustomFilterType() { InternalSomeType = "CharcoalGray", Text = "CharcoalGray", BgColor = new SolidColorBrush(Color.FromRgb(57, 65, 70)), Checked = false });
            }
        }

        /// <summary>
        /// Part of IFilteringControl; set to true by OnFilter, and no handler here sets it back to
        /// false.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        private void SelectAll(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // A three-state checkbox in its indeterminate state has a null IsChecked; that case is
            // ignored so the items keep their current flags.
            if(cb == null || !(cb.IsChecked.HasValue))
            {
                return;
            }
            foreach (CheckBoxCustomFilterType checkBoxItem in CustomItems)
            {
                // Copies the header checkbox's state to every item, checking or unchecking them
                // all at once.
                checkBoxItem.Checked = (bool)cb.IsChecked;
            }
        }

        /// <summary>
        /// Closes the popup without touching the grid's filters; any checkbox changes stay in
        /// CustomItems until Filter or Clear is pressed.
        /// </summary>
        private void btCloseFilter_Click(object sender, RoutedEventArgs e)
        {
            Popup popup = this.ParentOfType<Popup>();
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }
    }
}
