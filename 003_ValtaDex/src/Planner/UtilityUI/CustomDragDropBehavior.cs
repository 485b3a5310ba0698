/*
 * Stops rows from being reordered by drag in the scheduling view, while other drags keep the base
 * behavior.
 */
using System.Windows;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Scheduling;

namespace ValtaDex.Planner.UtilityUI
{
    public class CustomDragDropBehavior : SchedulingDragDropBehavior
    {
        protected override bool CanStartDrag(SchedulingDragDropState state)
        {
            // Only reorder drags are blocked; every other case goes to the base rule.
            if (state.IsReorderOperation)
            {
                return false;
            }
            return base.CanStartDrag(state);
        }
    }
}
