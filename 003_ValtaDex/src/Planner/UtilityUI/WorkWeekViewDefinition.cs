/*
 * Work-week view for the Telerik ScheduleView that ignores the culture and the firstDayOfWeek
 * passed in. The visible range starts at the Monday that CalendarHelper returns for the current
 * date. It ends at a Saturday worked out from the current date's weekday.
 */
using System;
using System.Globalization;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;

namespace ValtaDex.Planner.UtilityUI
{
    public class WorkWeekViewDefinition : WeekViewDefinition
    {
        
        protected override DateTime GetVisibleRangeStart(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek)
        {
           // Monday is passed explicitly, so the start does not depend on the culture or on any
           // configured first day.
           return CalendarHelper.GetFirstDayOfWeek(currentDate, DayOfWeek.Monday);
        }

        /// <summary>
        /// AddDays keeps currentDate's time of day, so the end has the same time as the input. For
        /// a Tuesday, the end is four days later.
        /// </summary>
        protected override DateTime GetVisibleRangeEnd(DateTime currentDate, CultureInfo culture, DayOfWeek? firstDayOfWeek)
        {
            // Placeholder only, since every branch of the switch assigns a value.
            DateTime visibleRangeEnd = new DateTime();

            // Every weekday maps to the Saturday that follows it. For example, Wednesday + 3 days
            // is Saturday. Saturday maps to itself and Sunday maps to the Saturday before it.
            switch (currentDate.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    visibleRangeEnd = currentDate.AddDays(5);
                    break;
                case DayOfWeek.Tuesday:
                    visibleRangeEnd = currentDate.AddDays(4);
                    break;
                case DayOfWeek.Wednesday:
                    visibleRangeEnd = currentDate.AddDays(3);
                    break;
                case DayOfWeek.Thursday:
                    visibleRangeEnd = currentDate.AddDays(2);
                    break;
                case DayOfWeek.Friday:
                    visibleRangeEnd = currentDate.AddDays(1);
                    break;
                case DayOfWeek.Sunday:
                    visibleRangeEnd = currentDate.AddDays(-1);
                    break;
                // Only Saturday reaches this branch, so the range ends on the current date itself.
                default:
                    visibleRangeEnd = currentDate;
                    break;
            }
            return visibleRangeEnd;
        }
    }
}
