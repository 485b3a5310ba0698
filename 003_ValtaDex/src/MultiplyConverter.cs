/*
 * Multiplies together every double among a multi-binding's source values; converting back always
 * throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public class MultiplyConverter : IMultiValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starting at 1.0 makes an empty or all-non-double input give 1.0; values of other
            // types, boxed ints included, are skipped, so [2.0, 3.5, "x"] gives 7.0.
            double result = 1.0;
            for (int i = 0; i < values.Length; i++)
                if (values[i] is double)
                    result *= (double)values[i];
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new Exception("Error in back convertor of multiplier");
        }
    }
}
