// Stand-in for Telerik UI for WPF's RadGridView (assembly Telerik.Windows.Controls.GridView): a WPF
// DataGrid whose filter, sort and group descriptors work on its items view, with the members and
// events ValtaDex calls. Own code written from those callers. Sorting is by column header click;
// filtering by the header's filter button; grouping only through GroupDescriptors (no group panel).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows.Controls
{
    public class DataControl : DataGrid
    {
    }

    public class RadGridView : GridViewDataControl
    {
    }

    public class GridViewAutoGeneratingColumnEventArgs : CancelEventArgs
    {
        public GridViewAutoGeneratingColumnEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }
    }

    /// <summary>
    /// The args carry no data in this stub, whereas Telerik's SelectionChangeEventArgs lists the
    /// added and removed items, so handlers here have to read SelectedItems instead.
    /// </summary>
    public class SelectionChangeEventArgs : EventArgs
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewFilteredEventArgs : EventArgs
    {
    }

    public class GroupRowEventArgs : EventArgs
    {
        public GroupRowEventArgs(GridViewGroupRow row)
        {
            Row = row;
        }

        public GridViewGroupRow Row { get; }
    }

    public class GridViewDataControl : DataControl
    {
        readonly HashSet<object> expandedGroupKeys = new HashSet<object>();
        internal readonly List<GridViewGroupRow> GroupRows = new List<GridViewGroupRow>();
        bool syncing, filtering, showColumnHeaders = true;
        Visibility rowIndicatorVisibility = Visibility.Visible;

        static GridViewDataControl()
        {
            CoerceValueCallback dataGridCoerce = ItemsSourceProperty.GetMetadata(typeof(DataGrid)).CoerceValueCallback;
            ItemsSourceProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(null, null,
                (d, value) => dataGridCoerce == null ? OwnView(d, value) : dataGridCoerce(d, OwnView(d, value))));
        }

        public GridViewDataControl()
        {
            CanUserAddRows = false;
            Columns.CollectionChanged += (s, e) => Sync(() =>
            {
                base.Columns.Clear();
                foreach (GridViewColumn column in Columns)
                {
                    Prepare(column);
                    base.Columns.Add(column);
                }
            });
            base.Columns.CollectionChanged += (s, e) => Sync(() =>
            {
                Columns.Clear();
                foreach (GridViewColumn column in base.Columns.OfType<GridViewColumn>())
                {
                    Prepare(column);
                    Columns.Add(column);
                }
            });
            SelectedItems.CollectionChanged += (s, e) => Sync(() =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    UnselectAll();
                }
                if (SelectionMode == DataGridSelectionMode.Single)
                {
                    SelectedItem = SelectedItems.LastOrDefault();
                    return;
                }
                foreach (object item in e.OldItems ?? new object[0])
                {
                    base.SelectedItems.Remove(item);
                }
                foreach (object item in e.NewItems ?? new object[0])
                {
                    base.SelectedItems.Add(item);
                }
            });
            FilterDescriptors.CollectionChanged += (s, e) => ApplyFilter();
            SortDescriptors.CollectionChanged += (s, e) => ApplySortAndGroups();
            GroupDescriptors.CollectionChanged += (s, e) => ApplySortAndGroups();
            GroupStyle.Add(new GroupStyle { ContainerStyle = GroupRowStyle() });
        }

        public new GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
        /// <summary>Kept in step with the rows selected in the grid.</summary>
        public new ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public FilterDescriptorCollection FilterDescriptors { get; } = new FilterDescriptorCollection();
        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();
        public ObservableCollection<IGroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<IGroupDescriptor>();

        /// <summary>Columns get a filter button in their header while this is true.</summary>
        public bool IsFilteringAllowed { get; set; } = true;
        public bool CanUserInsertRows { get => CanUserAddRows; set => CanUserAddRows = value; }

        // Kept only: the stand-in has no group panel, search panel, freezing bar or localization.
        public bool ShowGroupPanel { get; set; }
        public bool ShowSearchPanel { get; set; }
        public bool CanUserFreezeColumns { get; set; }
        public bool IsLocalizationLanguageRespected { get; set; }

        public bool ShowColumnHeaders
        {
            get => showColumnHeaders;
            set { showColumnHeaders = value; UpdateHeaders(); }
        }

        public Visibility RowIndicatorVisibility
        {
            get => rowIndicatorVisibility;
            set { rowIndicatorVisibility = value; UpdateHeaders(); }
        }

        public new event EventHandler<GridViewAutoGeneratingColumnEventArgs> AutoGeneratingColumn;
        public new event EventHandler<SelectionChangeEventArgs> SelectionChanged;
        public event EventHandler<GridViewFilteredEventArgs> Filtered;
        public event EventHandler<GroupRowEventArgs> GroupRowIsExpandedChanged;

        public void ExpandGroup(IGroup group) => SetGroupExpanded(group.GroupKey, true);

        public void CollapseGroup(IGroup group) => SetGroupExpanded(group.GroupKey, false);

        internal bool IsGroupExpanded(GridViewGroupRow row) => expandedGroupKeys.Contains(row.Group.GroupKey);

        internal void OnGroupRowExpandedChanged(GridViewGroupRow row)
        {
            if (row.IsExpanded) expandedGroupKeys.Add(row.Group.GroupKey);
            else expandedGroupKeys.Remove(row.Group.GroupKey);
            GroupRowIsExpandedChanged?.Invoke(this, new GroupRowEventArgs(row));
        }

        /// <summary>Filters the items with every descriptor in FilterDescriptors. A column's own
        /// filter joins that list while it filters anything and leaves it when cleared.</summary>
        internal void ApplyFilter()
        {
            if (filtering)
            {
                return;
            }
            filtering = true;
            try
            {
                foreach (GridViewColumn column in Columns)
                {
                    bool listed = FilterDescriptors.Contains(column.Filter);
                    if (column.Filter.IsActive && !listed) FilterDescriptors.Add(column.Filter);
                    else if (!column.Filter.IsActive && listed) FilterDescriptors.Remove(column.Filter);
                }
                List<IFilterDescriptor> filters = FilterDescriptors.ToList();
                if (Items.CanFilter)
                {
                    Items.Filter = filters.Count == 0 ? null : (Predicate<object>)(item => filters.All(f => f.Matches(item)));
                }
            }
            finally
            {
                filtering = false;
            }
            Filtered?.Invoke(this, new GridViewFilteredEventArgs());
        }

        protected override DependencyObject GetContainerForItemOverride() => new GridViewRow();

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ApplySortAndGroups();
            ApplyFilter();
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            var column = new GridViewDataColumn
            {
                UniqueName = e.PropertyName,
                Header = e.Column.Header,
                DataMemberBinding = (e.Column as DataGridBoundColumn)?.Binding as Binding ?? new Binding(e.PropertyName),
            };
            var args = new GridViewAutoGeneratingColumnEventArgs(column);
            AutoGeneratingColumn?.Invoke(this, args);
            e.Cancel = args.Cancel;
            e.Column = column;
        }

        /// <summary>A header click sorts by that column alone, ascending first, then toggling.</summary>
        protected override void OnSorting(DataGridSortingEventArgs e)
        {
            // Each click here replaces every sort with this one column and only flips its
            // direction, never clearing it, while in RadGridView a Shift click adds the column to
            // the sorts already in place.
            e.Handled = true;
            var column = (GridViewColumn)e.Column;
            var direction = column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            SortDescriptors.Clear();
            SortDescriptors.Add(new ColumnSortDescriptor { Column = column, SortDirection = direction });
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            Sync(() =>
            {
                foreach (object item in e.RemovedItems)
                {
                    SelectedItems.Remove(item);
                }
                foreach (object item in e.AddedItems)
                {
                    SelectedItems.Add(item);
                }
            });
            SelectionChanged?.Invoke(this, new SelectionChangeEventArgs());
        }

        /// <summary>Gives the grid a view of its own over a list source, so its filter does not
        /// reach other controls bound to the same list, and a DataView can be filtered too.</summary>
        static object OwnView(DependencyObject grid, object value)
        {
            if (!(value is IList list) || value is ICollectionView)
            {
                return value;
            }
            return grid.GetValue(ItemsSourceProperty) is GridItemsView current && current.SourceCollection == value ? current : new GridItemsView(list);
        }

        void Sync(Action action)
        {
            if (syncing)
            {
                return;
            }
            syncing = true;
            try
            {
                action();
            }
            finally
            {
                syncing = false;
            }
        }

        void Prepare(GridViewColumn column)
        {
            if (string.IsNullOrEmpty(column.SortMemberPath))
            {
                column.SortMemberPath = column.UniqueName;
            }
            if (IsFilteringAllowed && column.HeaderTemplate == null)
            {
                column.HeaderTemplate = GridViewColumn.FilterHeaderTemplate;
            }
        }

        void UpdateHeaders()
        {
            HeadersVisibility = (showColumnHeaders ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.None)
                | (rowIndicatorVisibility == Visibility.Visible ? DataGridHeadersVisibility.Row : DataGridHeadersVisibility.None);
        }

        /// <summary>Groups come first in the sort, each by its own direction, then the sorts.</summary>
        void ApplySortAndGroups()
        {
            using (Items.DeferRefresh())
            {
                Items.SortDescriptions.Clear();
                Items.GroupDescriptions.Clear();
                foreach (IGroupDescriptor group in GroupDescriptors)
                {
                    Items.GroupDescriptions.Add(new PropertyGroupDescription(group.Member));
                    Items.SortDescriptions.Add(new SortDescription(group.Member, group.SortDirection));
                }
                foreach (SortDescriptor sort in SortDescriptors)
                {
                    Items.SortDescriptions.Add(new SortDescription(sort.Member, sort.SortDirection));
                }
            }
            foreach (GridViewColumn column in Columns)
            {
                column.SortDirection = SortDescriptors.FirstOrDefault(s => s.Member == column.UniqueName)?.SortDirection;
            }
        }

        void SetGroupExpanded(object groupKey, bool expanded)
        {
            if (expanded) expandedGroupKeys.Add(groupKey);
            else expandedGroupKeys.Remove(groupKey);
            foreach (GridViewGroupRow row in GroupRows.Where(r => Equals(r.Group.GroupKey, groupKey)).ToList())
            {
                row.IsExpanded = expanded;
            }
        }

        static Style GroupRowStyle()
        {
            var row = new FrameworkElementFactory(typeof(GridViewGroupRow));
            row.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Name"));
            row.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var style = new Style(typeof(GroupItem));
            style.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(GroupItem)) { VisualTree = row }));
            return style;
        }
    }

    /// <summary>A list view that also follows a DataView's changes, e.g. a new RowFilter.</summary>
    sealed class GridItemsView : ListCollectionView
    {
        public GridItemsView(IList list) : base(list)
        {
            if (list is IBindingList bindingList && !(list is INotifyCollectionChanged))
            {
                bindingList.ListChanged += (s, e) =>
                {
                    if (e.ListChangedType != ListChangedType.ItemChanged && !IsAddingNew && !IsEditingItem)
                    {
                        Refresh();
                    }
                };
            }
        }
    }
}
