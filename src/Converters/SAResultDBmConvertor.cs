/*
 * Formats a power level as two-decimal text in dBm; the double.MinValue marker and values below
 * -900 or above 900 show "--", and conversion back returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SignalStudio.Converters
{
    public class SAResultDBmConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (double)value;
            if(val == double.MinValue || val < -900 || val > 900)
            {
                return "--";
            }

            // For example, -47.126 shows as -47.13 dBm.
            return val.ToString("0.00") + " dBm";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
