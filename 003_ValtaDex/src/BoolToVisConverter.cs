/*
 * Maps a bound boolean to Visibility for WPF bindings: true shows the element, and false collapses
 * it rather than hiding it, so it takes no layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class BoolToVisConverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible is the starting value, and only a false input replaces it.
            Visibility visibility = Visibility.Visible;
            if (!(bool)value)
            {
                visibility = Visibility.Collapsed;
            }
            return visibility;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
