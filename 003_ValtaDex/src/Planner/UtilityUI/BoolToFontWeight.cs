/*
 * A WPF value converter that picks a bold font weight for Gantt summary tasks and normal weight
 * for every other task, for one-way bindings only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls.GanttView;
using System.Globalization;

namespace ValtaDex.Planner.UtilityUI
{
    public class BoolToFontWeight : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a GanttTask: any other type makes the cast throw, and null throws
            // on the IsSummary read.
            if (((GanttTask)value).IsSummary)
            {
                return FontWeights.Bold;
            }
            else
            {
                return FontWeights.Normal;
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
