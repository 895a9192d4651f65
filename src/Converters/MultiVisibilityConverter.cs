/*
 * Multi-binding converter that combines boolean bindings into Visible or Hidden. Evaluate reads
 * Expression as Dynamic LINQ text over bool parameters named a, b, c and so on in binding order.
 * It compiles that text once and caches the delegate by its text in a static dictionary, which
 * MultiVisibilityCollapsedConverter also uses. With no Expression, the bool values are ANDed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SignalStudio.Converters
{
    [MarkupExtensionReturnType(typeof(IMultiValueConverter))]
    public class MultiVisibilityConverter
        : MarkupExtension, IMultiValueConverter
    {
        public MultiVisibilityConverter() { }

        public MultiVisibilityConverter(string expression)
        {
            this.Expression = expression;
        }

        [ConstructorArgument("expression")]
        public string Expression { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = Evaluate(Expression, values);

            return result ? Visibility.Visible : Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static IDictionary<string, Delegate> s_dict = new Dictionary<string, Delegate>();

        public static bool Evaluate(string expression, object[] values)
        {
            if (values == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(expression))
            {
                // Non-bool entries are skipped here, so an empty array or one with no bools gives
                // true, while {true, null, false} gives false.
                var result = true;
                foreach (var o in values)
                {
                    if (o is bool)
                    {
                        result = result && (bool)o;
                    }
                }                
                return result;
            }

            Delegate del;
            if (!s_dict.TryGetValue(expression, out del))
            {
                // The parameter count is fixed by the values length of the first call for this
                // text, so every binding using the same text must pass the same number of values.
                var parameters = Enumerable
                    .Range(0, values.Length)
                    .Select(x => (char)('a' + x))
                    .Select(x => System.Linq.Expressions.Expression.Parameter(typeof(bool), x.ToString()))
                    .ToArray();

                var lambda = System.Linq.Dynamic.DynamicExpression.ParseLambda(
                    parameters,
                    typeof(bool),
                    expression,
                    values);

                // A parse failure throws before the delegate is cached, so that text is parsed
                // again on the next call.
                del = lambda.Compile();
                s_dict.Add(expression, del);
            }

            // A value that is not a bool (unset, null, or still resolving) gives false.
            if (values.Any(x => !(x is bool)))
            {
                return false;
            }

            // Each bool in values is passed as one argument; a result that is not a bool counts as
            // false.
            var value = del.DynamicInvoke(values);
            return (value is bool) ? (bool)value : false;
        }
    }
}
