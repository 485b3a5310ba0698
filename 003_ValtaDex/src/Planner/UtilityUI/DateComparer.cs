/*
 * Orders Gantt tasks by start time, earliest first, and leaves end time and title out of the
 * comparison.
 */
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls.GanttView;

namespace ValtaDex.Planner.UtilityUI
{
    public class DateComparer : IComparer<GanttTask>
    {
        public int Compare(GanttTask x, GanttTask y)
        {
            return DateTime.Compare(x.Start, y.Start);
        }
    }
}
