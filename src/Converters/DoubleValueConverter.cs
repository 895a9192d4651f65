using System;
using System.Globalization;
using System.Windows.Data;

namespace SignalStudio.Converters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleValueConverter
        : ConverterMarkupExtension<DoubleValueConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                // Invariant culture makes the decimal separator always '.', whatever the UI
                // culture. Values that are not double give null.
                return ((double)value).Clip(double.MinValue, double.MaxValue, 0.000001).ToString(CultureInfo.InvariantCulture);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double v;
            // Read in the invariant culture Convert writes in. Text that does not parse, or a value
            // that is not a string, gives 0.0 rather than a binding error.
            return double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : (object)0.0;
        }
    }
}
