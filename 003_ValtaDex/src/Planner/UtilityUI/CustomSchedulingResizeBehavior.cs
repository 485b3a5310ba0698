/*
 * Keeps summary tasks in the Gantt view from being resized by the user.
 */
using System.Windows;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Scheduling;

namespace ValtaDex.Planner.UtilityUI
{
    public class CustomSchedulingResizeBehavior : SchedulingResizeBehavior
    {
        protected override bool CanResize(SchedulingResizeState state)
        {
            // A summary task is never resizable; every other task is judged by the base rule.
            if ((state.ResizedItem as GanttTask).IsSummary) return false;

            return base.CanResize(state);
        }
    }
}
