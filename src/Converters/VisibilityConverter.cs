/*
 * Four converters turn a boolean into a Visibility, each deriving from ConverterMarkupExtension
 * with its own type. They differ in whether true or false shows the element, and whether the other
 * state is Hidden, which keeps layout space, or Collapsed, which frees it. Converting back treats
 * only Visible as the shown state, so Hidden and Collapsed give the same boolean.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SignalStudio.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class VisibilityConverter : ConverterMarkupExtension<VisibilityConverter>, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws for null or non-bool input; no fallback value is applied.
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any state other than Visible, Collapsed included, reads back as false.
            return (Visibility)value == Visibility.Visible;
        }

        #endregion
    }

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseVisibilityConverter : ConverterMarkupExtension<InverseVisibilityConverter>, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True hides the element but keeps its layout space.
            return (bool)value ? Visibility.Hidden : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both read back as true.
            return (Visibility)value != Visibility.Visible;
        }

        #endregion
    }

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class VisibilityCollapsedConverter : ConverterMarkupExtension<VisibilityCollapsedConverter>, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False removes the element from layout.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (Visibility)value == Visibility.Visible;
        }

        #endregion
    }

    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseVisibilityCollapsedConverter : ConverterMarkupExtension<InverseVisibilityCollapsedConverter>, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True removes the element from layout; false shows it.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both read back as true.
            return (Visibility)value != Visibility.Visible;
        }

        #endregion
    }
}
