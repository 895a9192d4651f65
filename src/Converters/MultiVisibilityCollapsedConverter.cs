/*
 * Multi-binding converter that evaluates Expression over the bound values through
 * MultiVisibilityConverter.Evaluate, giving Visible for true and Collapsed otherwise, so a hidden
 * element gives up its layout space.
 */
using System;
using System.Globalization;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SignalStudio.Converters
{
    [MarkupExtensionReturnType(typeof(IMultiValueConverter))]
    public class MultiVisibilityCollapsedConverter
        : MarkupExtension, IMultiValueConverter
    {
        public MultiVisibilityCollapsedConverter() { }

        public MultiVisibilityCollapsedConverter(string expression)
        {
            this.Expression = expression;
        }

        [ConstructorArgument("expression")]
        public string Expression { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself means each XAML use keeps its own Expression.
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null values array, or any value that is not a bool, yields Collapsed.
            var result = MultiVisibilityConverter.Evaluate(Expression, values);

            return result ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
