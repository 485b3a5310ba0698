/*
 * Shows an element only when the bound value, turned to text and parsed as an integer, is greater
 * than one.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class NumToVisConverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed is the starting value, and a failure such as "abc", a fractional "2.5" or
            // a null value is swallowed and keeps it; so 2 gives Visible, and 1 or 0 gives
            // Collapsed.
            Visibility visibility = Visibility.Collapsed;

            try
            {
                if (int.Parse(value.ToString()) > 1)
                {
                    visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            {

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
