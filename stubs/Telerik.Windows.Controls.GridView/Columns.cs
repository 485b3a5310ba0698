// Stand-in for Telerik UI for WPF's grid columns, rows and cells (GridViewColumn,
// GridViewDataColumn, GridViewSelectColumn, GridViewRow, GridViewCell, GridViewGroupRow ...): DataGrid columns and rows
// with the members ValtaDex calls. Own code written from those callers.
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class GridViewColumn : DataGridColumn
    {
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register(nameof(TextWrapping), typeof(TextWrapping), typeof(GridViewColumn));
        static DataTemplate filterHeaderTemplate;
        internal readonly ColumnFilterDescriptor Filter;
        IFilteringControl defaultFilteringControl;
        Popup filterPopup;

        public GridViewColumn()
        {
            Filter = new ColumnFilterDescriptor(this);
        }

        public virtual string UniqueName { get; set; }
        public new GridViewLength Width { get => new GridViewLength(base.Width); set => base.Width = value.Length; }
        public bool IsVisible { get => Visibility == Visibility.Visible; set => Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        /// <summary>Kept only: there is no group panel to drag the column to.</summary>
        public bool IsGroupable { get; set; } = true;
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate CellEditTemplate { get; set; }
        public GridViewDataControl DataControl => DataGridOwner as GridViewDataControl;
        /// <summary>Shown by the header's filter button; a list of the column's values when null.</summary>
        public IFilteringControl FilteringControl { get; set; }
        public IColumnFilterDescriptor ColumnFilterDescriptor => Filter;

        internal static DataTemplate FilterHeaderTemplate => filterHeaderTemplate ?? (filterHeaderTemplate = CreateFilterHeaderTemplate());

        public void ClearFilters()
        {
            Filter.Clear();
            DataControl?.FilterDescriptors.Remove(Filter);
        }

        internal virtual FrameworkElement CreateCellElement(bool editing) => null;

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem) => CreateCell(CellTemplate, false);

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => CreateCell(CellEditTemplate ?? CellTemplate, true);

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var box = (editingElement as GridViewCell)?.Content as TextBox;
            box?.Focus();
            box?.SelectAll();
            return null;
        }

        GridViewCell CreateCell(DataTemplate template, bool editing)
        {
            var cell = new GridViewCell { ContentTemplate = template };
            if (template == null) cell.Content = CreateCellElement(editing);
            else cell.SetBinding(ContentControl.ContentProperty, new Binding());
            return cell;
        }

        static DataTemplate CreateFilterHeaderTemplate()
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            button.SetValue(ContentControl.ContentProperty, "\u25BE");
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 0, 0, 0));
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
                ((((Button)s).ParentOfType<DataGridColumnHeader>())?.Column as GridViewColumn)?.ShowFilteringControl((Button)s)));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(button);
            panel.AppendChild(header);
            var template = new DataTemplate { VisualTree = panel };
            template.Seal();
            return template;
        }

        void ShowFilteringControl(UIElement anchor)
        {
            IFilteringControl control = FilteringControl ?? (defaultFilteringControl = defaultFilteringControl ?? new DistinctValuesFilteringControl());
            control.Prepare(this);
            if (filterPopup?.Child != control)
            {
                if (filterPopup != null) filterPopup.Child = null;
                filterPopup = new Popup { StaysOpen = false, Child = (UIElement)control };
            }
            filterPopup.PlacementTarget = anchor;
            filterPopup.IsOpen = true;
        }
    }

    public class GridViewBoundColumnBase : GridViewColumn
    {
        public Binding DataMemberBinding { get; set; }
        public string DataFormatString { get; set; }

        /// <summary>Defaults to the bound property's name.</summary>
        public override string UniqueName { get => base.UniqueName ?? DataMemberBinding?.Path?.Path; set => base.UniqueName = value; }

        internal override FrameworkElement CreateCellElement(bool editing)
        {
            if (DataMemberBinding == null)
            {
                return null;
            }
            var binding = new Binding
            {
                Path = DataMemberBinding.Path,
                Converter = DataMemberBinding.Converter,
                Mode = editing ? BindingMode.TwoWay : BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            if (editing)
            {
                var box = new TextBox();
                box.SetBinding(TextBox.TextProperty, binding);
                return box;
            }
            binding.StringFormat = DataFormatString;
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, binding);
            text.SetBinding(TextBlock.TextWrappingProperty, new Binding(nameof(TextWrapping)) { Source = this });
            return text;
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    /// <summary>A column of check boxes that show and set whether each row is selected.</summary>
    public class GridViewSelectColumn : GridViewColumn
    {
        public GridViewSelectColumn()
        {
            CanUserSort = false;
            HeaderTemplate = new DataTemplate();
        }

        internal override FrameworkElement CreateCellElement(bool editing)
        {
            var box = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(DataGridRow.IsSelected))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1),
                Mode = BindingMode.TwoWay,
            });
            return box;
        }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with this unique name, or null.</summary>
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(c => c.UniqueName == uniqueName);
    }

    [TypeConverter(typeof(GridViewLengthConverter))]
    public struct GridViewLength
    {
        public GridViewLength(double value) : this(new DataGridLength(value))
        {
        }

        internal GridViewLength(DataGridLength length)
        {
            Length = length;
        }

        internal DataGridLength Length { get; }
        public double Value => Length.Value;

        public static implicit operator GridViewLength(double value) => new GridViewLength(value);
    }

    /// <summary>Reads "Auto", "*", "2*" or a number of pixels, as a DataGrid column width.</summary>
    public class GridViewLengthConverter : TypeConverter
    {
        static readonly DataGridLengthConverter Lengths = new DataGridLengthConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => Lengths.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            new GridViewLength((DataGridLength)Lengths.ConvertFrom(context, culture, value));
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : DataGridRow
    {
    }

    /// <summary>Holds what a grid cell shows, inside the DataGrid's own cell.</summary>
    public class GridViewCell : ContentControl
    {
        public GridViewCell()
        {
            Focusable = false;
        }

        public bool IsInEditMode => this.ParentOfType<DataGridCell>()?.IsEditing == true;

        public bool CommitEdit() => this.ParentOfType<DataGrid>()?.CommitEdit(DataGridEditingUnit.Cell, true) == true;
    }

    /// <summary>The header of a group of rows; groups start collapsed, as the grid remembers them.</summary>
    public class GridViewGroupRow : Expander
    {
        GridViewDataControl grid;

        public GridViewGroupRow()
        {
            Loaded += (s, e) =>
            {
                grid = this.ParentOfType<GridViewDataControl>();
                grid?.GroupRows.Add(this);
                IsExpanded = grid != null && grid.IsGroupExpanded(this);
            };
            Unloaded += (s, e) => grid?.GroupRows.Remove(this);
        }

        public IGroup Group => new ViewGroup((DataContext as CollectionViewGroup)?.Name, this.ParentOfType<GridViewGroupRow>()?.Group);

        protected override void OnExpanded()
        {
            base.OnExpanded();
            grid?.OnGroupRowExpandedChanged(this);
        }

        protected override void OnCollapsed()
        {
            base.OnCollapsed();
            grid?.OnGroupRowExpandedChanged(this);
        }
    }

    sealed class ViewGroup : IGroup
    {
        public ViewGroup(object key, IGroup parentGroup)
        {
            Key = key;
            ParentGroup = parentGroup;
        }

        public object Key { get; }
        public IGroup ParentGroup { get; }
        /// <summary>Equal for the same keys from the top down, so a group is found again after
        /// the items are regrouped.</summary>
        public object GroupKey => Tuple.Create(ParentGroup?.GroupKey, Key);
    }

    public class ColumnSortDescriptor : SortDescriptor
    {
        GridViewColumn column;

        public GridViewColumn Column
        {
            get => column;
            set { column = value; Member = value?.UniqueName; }
        }
    }

    public class ColumnGroupDescriptor : GroupDescriptor
    {
        GridViewColumn column;

        public GridViewColumn Column
        {
            get => column;
            set { column = value; Member = value?.UniqueName; }
        }
    }
}
