// Stand-in for Telerik UI for WPF's data layer (assembly Telerik.Windows.Data): the filter, sort
// and group descriptors that the ValtaDex grids build and save. Own code written from those
// callers; RadGridView (Telerik.Windows.Controls.GridView) applies them to its items view.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Data")]
[assembly: InternalsVisibleTo("Telerik.Windows.Controls.GridView")]

namespace Telerik.Windows.Data
{
    public enum FilterOperator { IsEqualTo, IsNull, IsNotNull, IsEmpty, IsNotEmpty }

    public enum FilterCompositionLogicalOperator { And, Or }

    public interface IFilterDescriptor
    {
        /// <summary>True when the data item passes this filter.</summary>
        bool Matches(object item);
    }

    public class FilterDescriptor : IFilterDescriptor
    {
        static readonly object Unset = new object();

        public FilterDescriptor()
        {
            Value = Unset;
        }

        public FilterDescriptor(string member, FilterOperator filterOperator, object value)
        {
            Member = member;
            Operator = filterOperator;
            Value = value;
        }

        /// <summary>The item property, plain ("Status") or bracketed ("[Status]").</summary>
        public string Member { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
        public bool IsCaseSensitive { get; set; }

        /// <summary>A descriptor filters once it has a value, or an operator that takes none.</summary>
        public bool IsActive => Operator != FilterOperator.IsEqualTo || Value != Unset;

        public bool Matches(object item) => MatchesValue(GetMemberValue(item, Member));

        internal bool MatchesValue(object value)
        {
            switch (Operator)
            {
                case FilterOperator.IsNull: return IsNull(value);
                case FilterOperator.IsNotNull: return !IsNull(value);
                case FilterOperator.IsEmpty: return value as string == string.Empty;
                case FilterOperator.IsNotEmpty: return value as string != string.Empty;
                default: return ValuesEqual(value, Value, IsCaseSensitive);
            }
        }

        internal static object GetMemberValue(object item, string member)
        {
            string name = member?.Trim('[', ']');
            return string.IsNullOrEmpty(name) ? item : TypeDescriptor.GetProperties(item).Find(name, true)?.GetValue(item);
        }

        /// <summary>Compares a cell value with a filter value, converting the filter value to the
        /// cell's type first, e.g. a saved "5" matches an int column holding 5.</summary>
        internal static bool ValuesEqual(object cell, object value, bool caseSensitive)
        {
            if (IsNull(cell) || IsNull(value))
            {
                return IsNull(cell) && IsNull(value);
            }
            if (cell is string || value is string)
            {
                return string.Equals(Convert.ToString(cell, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture),
                    caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            }
            try
            {
                return cell.Equals(Convert.ChangeType(value, cell.GetType(), CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        static bool IsNull(object value) => value == null || value is DBNull;
    }

    public class CompositeFilterDescriptor : IFilterDescriptor
    {
        public FilterDescriptorCollection FilterDescriptors { get; } = new FilterDescriptorCollection();
        public FilterCompositionLogicalOperator LogicalOperator { get; set; }

        /// <summary>An empty composite lets every item through.</summary>
        public bool Matches(object item) => FilterDescriptors.Count == 0
            || (LogicalOperator == FilterCompositionLogicalOperator.Or
                ? FilterDescriptors.Any(f => f.Matches(item))
                : FilterDescriptors.All(f => f.Matches(item)));
    }

    public class FilterDescriptorCollection : ObservableCollection<IFilterDescriptor>
    {
        int suspended;

        public void SuspendNotifications() => suspended++;

        /// <summary>The last resume reports everything changed meanwhile as one reset.</summary>
        public void ResumeNotifications()
        {
            if (suspended > 0 && --suspended == 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suspended == 0)
            {
                base.OnCollectionChanged(e);
            }
        }
    }

    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public interface IGroupDescriptor
    {
        string Member { get; }
        ListSortDirection SortDirection { get; }
    }

    public class GroupDescriptor : IGroupDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public interface IGroup
    {
        object Key { get; }
        /// <summary>Identifies the group with the keys of the groups above it.</summary>
        object GroupKey { get; }
        IGroup ParentGroup { get; }
    }
}
