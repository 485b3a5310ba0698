/*
 * Turns off dependency links made by dragging in the Gantt view.
 */
using System.Windows;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Scheduling;

namespace ValtaDex.Planner.UtilityUI
{
    public class CustomDragDependenciesBehavior : GanttDragDependenciesBehavior
    {
        protected override bool CanStartLink(SchedulingLinkState state)
        {
            // Refusing here stops a link drag from ever starting.
            return false;
        }

        protected override bool CanLink(SchedulingLinkState state)
        {
            // Refusing here as well rejects any link target.
            return false;
        }
    }
}
