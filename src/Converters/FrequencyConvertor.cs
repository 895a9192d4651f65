/*
 * Formats a frequency in hertz as two-decimal text in Hz, KHz, MHz or GHz, choosing the largest
 * unit the value reaches; negative values and the double.MinValue marker show "--", and conversion
 * back returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SignalStudio.Converters
{
    public class FrequencyConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (double)value;
            if(val == double.MinValue)
            {
                return "--";
            }

            if (val < 0)
            {
                return "--";
            }
            else if (val >= 1000000000)
            {
                return (val / 1000000000).ToString("0.00") + " GHz";
            }
            else if (val >= 1000000)
            {
                return (val / 1000000).ToString("0.00") + " MHz";
            }
            else if (val >= 1000)
            {
                return (val / 1000).ToString("0.00") + " KHz";
            }

            // Rounding comes after the unit is chosen, so 999.999 shows as 1000.00 Hz.
            return val.ToString("0.00") + " Hz";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
