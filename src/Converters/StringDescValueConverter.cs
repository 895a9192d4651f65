/*
 * A XAML markup extension and value converter that turns values to and from strings through a
 * StringDescConverter built for the type given in the constructor. A null value passes through as
 * null in both directions.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace SignalStudio.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class StringDescValueConverter 
        : MarkupExtension, IValueConverter
    {
        private StringDescConverter descConverter;
        private Type classType;

        public StringDescValueConverter(Type classType)
        {
            this.classType = classType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns a fresh instance rather than this, so each XAML use keeps its own lazily
            // created StringDescConverter.
            return new StringDescValueConverter( classType );
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

             // Created on first use, then reused for later conversions by this instance.
             if (descConverter == null)
                descConverter = new StringDescConverter( classType );

             return descConverter.ConvertTo(value, typeof(string));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            if (descConverter == null)
                descConverter = new StringDescConverter( classType );

            return descConverter.ConvertFrom(value);
        }
    }
}
