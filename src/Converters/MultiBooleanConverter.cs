/*
 * A XAML markup extension that hands itself to a multi-binding as its converter. It passes the
 * bound values with its Expression string to MultiVisibilityConverter.Evaluate and returns
 * whatever that gives. ConvertBack throws on every call, so bindings using it must be one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;
using System.Globalization;

namespace SignalStudio.Converters
{
    [MarkupExtensionReturnType(typeof(IMultiValueConverter))]
    public class MultiBooleanConverter : MarkupExtension, IMultiValueConverter
    {
        public MultiBooleanConverter()
        {
        }

        public MultiBooleanConverter(string expression)
        {
            this.Expression = expression;
        }

        /// <summary>
        /// Lets XAML supply the expression positionally, matched to the constructor's expression
        /// parameter.
        /// </summary>
        [ConstructorArgument("expression")]
        public string Expression { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return MultiVisibilityConverter.Evaluate(Expression, values);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
