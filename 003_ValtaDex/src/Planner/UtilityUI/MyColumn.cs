/*
 * A plain settable record for one column option: a display label, a property name, selected and
 * enabled flags, and a category color, with no logic of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Scheduling;

namespace ValtaDex.Planner.UtilityUI
{
    public class MyColumn
    {
        public string DisplayName { get; set; }
        public string PropertyName { get; set; }
        public bool IsSelected { get; set; }
        public bool IsEnabled { get; set; }
        public Color CategoryColor { get; set; }
    }
}
