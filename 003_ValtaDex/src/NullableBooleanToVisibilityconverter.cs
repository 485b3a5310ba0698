/*
 * Maps a nullable boolean to Visibility, with the converter parameter choosing which boolean value
 * shows the element.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class NullableBooleanToVisibilityconverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With parameter "Visible", true shows the element; with "Collapsed", false shows it.
            // Every other case, including a null value or any other parameter, collapses it, so
            // false with "Visible" gives Collapsed.
            if ((bool?)value == true && string.Equals((string)parameter, "Visible"))
            {
                return Visibility.Visible;
            }
            if ((bool?)value == false && string.Equals((string)parameter, "Collapsed"))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
