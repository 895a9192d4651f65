/*
 * Converts any bound value to its ToString text for display, with null shown as an empty string;
 * conversion runs only from source to target.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SignalStudio.Framework.Shell
{
    public class StatusConverter : IValueConverter
    {
        #region IValueConverter 成員

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return value.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding that writes back through this converter gets NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }
}
