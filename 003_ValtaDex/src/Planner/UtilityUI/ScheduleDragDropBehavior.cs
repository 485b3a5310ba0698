/*
 * A schedule view drag-drop behavior that refuses every drag, drop and resize, so users cannot
 * move or resize appointments with the mouse.
 */
using Telerik.Windows.Controls;

namespace ValtaDex.Planner.UtilityUI
{
    public class ScheduleDragDropBehavior : ScheduleViewDragDropBehavior
    {
        public override bool CanStartDrag(DragDropState state)
        {
            //Disable the DragDrop
            return false;
        }

        public override bool CanDrop(DragDropState state)
        {
            //Disable the DragDrop
            return false;
        }

        /// <summary>
        /// Resizing has its own pair of checks, and both refuse, so appointment edges stay fixed.
        /// </summary>
        public override bool CanStartResize(DragDropState state)
        {
            return false;
        }

        public override bool CanResize(DragDropState state)
        {
            return false;
        }
    }
}
