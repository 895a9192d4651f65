/*
 * Maps a bound value to any object from cases declared in XAML, and maps results back to their
 * keys. Convert and ConvertBack scan Cases in order. When both sides are strings, they compare
 * them with StringComparison. Otherwise they bring the case side to the incoming value's type with
 * TryConvert and compare with Equals. The first match wins. Else serves only Convert, and Design
 * applies only to Convert.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using SignalStudio.Controls;

namespace SignalStudio.Converters
{
    [ContentProperty("Cases")]
    public class SwitchConverter : IValueConverter
    {
        public SwitchConverter()
            : this(new SwitchCaseCollection())
        {

        }

        internal SwitchConverter(SwitchCaseCollection cases)
        {
            Cases = cases;
            StringComparison = StringComparison.OrdinalIgnoreCase;
        }

        public SwitchCaseCollection Cases { get; private set; }

        public StringComparison StringComparison { get; set; }

        public object Else { get; set; }

        public object Design { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Design != null && DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return Design;
            }

            if (value == null)
            {
                var nullCase = Cases.FirstOrDefault(x => x.When == null);
                // A null value uses the first case whose When is null, or Else when none exists.
                return nullCase != null ? nullCase.Then : Else;
            }

            // Cases with a null When serve only null values, so they are left out here.
            foreach (var @case in Cases.Where(x => x.When != null))
            {
                if (value is string && @case.When is string)
                {
                    if (string.Equals((string)value, (string)@case.When, StringComparison))
                    {
                        return @case.Then;
                    }

                    continue;
                }

                var targetValue = @case.When;

                if (!TryConvert(culture, value, ref targetValue))
                {
                    continue;
                }

                // For int 3 and a When of "3", TryConvert changes "3" to int 3 using the culture,
                // and Equals then matches.
                if (value.Equals(targetValue))
                {
                    return @case.Then;
                }
            }

            return Else;
        }

        /// <summary>
        /// Reverse lookup: returns the When of the first case whose Then equals value, so with
        /// duplicate Then values the earliest case wins.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            foreach (var @case in Cases.Where(x => x.Then != null))
            {
                if (value is string && @case.Then is string)
                {
                    if (string.Equals((string)value, (string)@case.Then, StringComparison))
                    {
                        return @case.When;
                    }

                    continue;
                }

                var targetValue = @case.Then;

                // Then is brought to the incoming value's type, not to targetType, so the returned
                // When keeps the type it was declared with.
                if (!TryConvert(culture, value, ref targetValue))
                {
                    continue;
                }

                if (value.Equals(targetValue))
                {
                    return @case.When;
                }
            }

            // No match returns null, the same as a null value.
            return null;
        }

        /// <summary>
        /// Brings value2 to value1's type. The same type is kept as it is. An enum target parses
        /// value2's text ignoring case, and an unknown name returns false. Otherwise both values
        /// must be IConvertible and are changed using the given culture; text that does not
        /// convert returns false.
        /// </summary>
        private static bool TryConvert(CultureInfo culture, object value1, ref object value2)
        {
            Type type1 = value1.GetType();
            // value2 is never null here, because both callers leave out null values and null case
            // sides first.
            Type type2 = value2.GetType();

            if (type1 == type2)
            {
                return true;
            }

            if (type1.IsEnum)
            {
                try
                {
                    // Parsing ignores case and also accepts the numeric text of a member.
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
                // With a culture that uses a decimal comma, "1,5" becomes 1.5 when value1 is a
                // double.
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
