/*
 * Inverts a bound Visibility for WPF bindings: Visible becomes Collapsed, and every other value
 * becomes Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class VisibilityInverser : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            // Comparing string forms means Hidden and Collapsed both map to Visible, and a plain
            // string "Visible" is treated like the enum value.
            if (value.ToString() == Visibility.Visible.ToString())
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
