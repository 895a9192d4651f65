/*
 * Picks a brush for a bound value from cases declared in XAML. A set Design brush wins in the
 * designer, and a null value looks up the first case whose When is null. Any other value is tested
 * in order against each non-null When, after that When is brought to the value's type. The first
 * match gives its Then; otherwise Else is returned. Converting back is not supported.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using SignalStudio.Controls;

namespace SignalStudio.Converters
{
    [ContentProperty("Cases")]
    public class EnumBrushConverter : IValueConverter
    {
        public EnumBrushConverter()
            : this(new EnumBrushCollection())
        {

        }

        internal EnumBrushConverter(EnumBrushCollection cases)
        {
            Cases = cases;
            // Text comparison ignores case unless set otherwise.
            StringComparison = StringComparison.OrdinalIgnoreCase;
        }

        public EnumBrushCollection Cases { get; private set; }

        public StringComparison StringComparison { get; set; }

        public Brush Else { get; set; }

        public Brush Design { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Design is checked first, so the case lookup is skipped entirely in the designer when
            // a Design brush is set.
            if (Design != null && DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return Design;
            }

            if (value == null)
            {
                return Cases.FirstOrDefault(x => x.When == null).Return(x => x.Then, Else);
            }

            foreach (var brush in Cases.Where(x => x.When != null))
            {
                // When both sides are text, only the configured string comparison decides, so
                // "red" matches "Red" by default; mixed types go through TryConvert instead.
                if (value is string && brush.When is string)
                {
                    if (string.Equals((string)value, (string)brush.When, StringComparison))
                    {
                        return brush.Then;
                    }

                    continue;
                }

                var targetValue = brush.When;

                // A case whose When cannot be brought to the value's type is skipped rather than
                // throwing.
                if (!TryConvert(culture, value, ref targetValue))
                {
                    continue;
                }

                // An enum value with When set to the text of its name ignoring case is parsed to
                // the same member and matches.
                if (value.Equals(targetValue))
                {
                    return brush.Then;
                }
            }

            return Else;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// value2 is replaced only on success and keeps its old value on failure. Same-type pairs
        /// return true untouched, leaving equality to Equals. Only format, cast and overflow errors
        /// turn into false.
        /// </summary>
        private static bool TryConvert(CultureInfo culture, object value1, ref object value2)
        {
            Type type1 = value1.GetType();
            Type type2 = value2.GetType();

            if (type1 == type2)
            {
                return true;
            }

            if (type1.IsEnum)
            {
                try
                {
                    value2 = Enum.Parse(type1, value2.ToString(), true);
                }
                catch (ArgumentException)
                {
                    return false;
                }

                return true;
            }

            IConvertible convertible1 = value1 as IConvertible;
            IConvertible convertible2 = value2 as IConvertible;

            if (!(convertible1 != null && convertible2 != null))
            {
                return false;
            }

            try
            {
                value2 = System.Convert.ChangeType(value2, type1, culture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return false;
            }
            return true;
        }
    }
}
