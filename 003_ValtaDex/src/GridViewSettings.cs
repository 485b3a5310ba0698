using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Telerik.Windows.Data;

namespace ValtaDex
{
    /// <summary>A column of a saved grid view: its name and width.</summary>
    public class ColumnInfo
    {
        public string Name { get; set; }
        public double Width { get; set; }

        [JsonIgnore]
        public string ColumnName => Name;
    }

    /// <summary>The sort of a saved grid view.</summary>
    public class SortSetting
    {
        public string ColumnUniqueName { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>A grouping of a saved grid view.</summary>
    public class GroupSetting
    {
        public string ColumnUniqueName { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>
    /// A column filter of a saved grid view: the distinct values and up to two field filters, or
    /// (CustomFilter not null) the check box filter's values.
    /// </summary>
    public class FilterSetting
    {
        public string ColumnUniqueName { get; set; }
        public List<object> SelectedDistinctValues { get; set; } = new List<object>();
        public FilterDescriptorProxy Filter1 { get; set; }
        public FilterCompositionLogicalOperator FieldFilterLogicalOperator { get; set; }
        public FilterDescriptorProxy Filter2 { get; set; }
        public List<FilterDescriptorProxy> CustomFilter { get; set; }
    }

    /// <summary>A filter condition as a saved grid view keeps it.</summary>
    public class FilterDescriptorProxy
    {
        public string Member { get; set; }
        public FilterOperator Operator { get; set; }
        public object Value { get; set; }
        public bool IsCaseSensitive { get; set; }
    }
}
