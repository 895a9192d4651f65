/*
 * Lets a converter class be written directly in XAML as a markup extension that returns one lazily
 * created instance of T, cached in a static field and shared by every use of that converter type.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SignalStudio.Converters
{
    [MarkupExtensionReturnType(typeof(IValueConverter))]
    public abstract class ConverterMarkupExtension<T>
        : MarkupExtension
        where T : class, IValueConverter, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }
    }
}
