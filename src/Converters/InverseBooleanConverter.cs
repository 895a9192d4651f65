/*
 * Inverts a bool for bindings in both directions; Convert throws InvalidOperationException unless
 * the target type is exactly bool, while ConvertBack returns null for a non-bool value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SignalStudio.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : ConverterMarkupExtension<InverseBooleanConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            // The unboxing cast throws when value is null or not a bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }

            return null;
        }
    }
}
