/*
 * Formats a boxed double with two decimals, showing "--" for double.MinValue or anything outside
 * -900 to 900; e.g. 3.14159 gives "3.14" and -950 gives "--".
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SignalStudio.Converters
{
    public class SAResultNoUnitConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is not a boxed double.
            double result = (double)value;
            if(result == double.MinValue || (result < -900) || result > 900 )
                return "--";

            return result.ToString("0.00");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
