/*
 * Formats a duration in seconds as two-decimal text in ks, s, ms, us or ns, picking the largest
 * unit whose threshold the value reaches. Negative values and the double.MinValue marker show
 * "--", and conversion back returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SignalStudio.Converters
{
    public class TimeConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (double)value;
            if (val == double.MinValue)
            {
                return "--";
            }

            if (val < 0)
            {
                return "--";
            }
            else if (val >= 1000)
            {
                return (val / 1000).ToString("0.00") + " ks";
            }
            else if (val >= 1)
            {
                return val.ToString("0.00") + " s";
            }
            else if (val >= 0.001)
            {
                // For example, 0.0025 is below 1 but at least 0.001, so it shows as 2.50 ms.
                return (val / 0.001).ToString("0.00") + " ms";
            }
            else if (val >= 0.000001)
            {
                return (val / 0.000001).ToString("0.00") + " us";
            }
            else if (val >= 0.000000001)
            {
                return (val / (0.000000001)).ToString("0.00") + " ns";
            }

            // Anything under one nanosecond, zero included, also shows "--".
            return "--";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
