using System;
using System.Globalization;
using System.Windows.Data;

namespace ValtaDex.Planner
{
    /// <summary>
    /// The report viewer's (ReportViewer.xaml) converter of a date cell: a date as its text in the
    /// user's culture, an empty cell (null or DBNull) as no text.
    /// </summary>
    public class CustomDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.ToString(parameter as string ?? "g", culture) : value is DBNull ? null : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.TryParse(value as string, culture, DateTimeStyles.None, out DateTime date) ? (object)date : null;
        }
    }
}
