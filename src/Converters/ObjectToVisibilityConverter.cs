/*
 * Maps a bound value to Visibility: null gives Default, a bool maps directly, and any other value
 * is matched by its ToString text. That text is checked against the comma-separated True list, or,
 * if True is unset, against the False list. Every bool outcome passes through the virtual
 * ToVisiblity, which subclasses override to choose how false is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SignalStudio.Converters
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class ObjectToVisibilityConverter
        : MarkupExtension, IValueConverter
    {
        public ObjectToVisibilityConverter() { }

        public ObjectToVisibilityConverter(string trueText)
        {
            this.True = trueText;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        [ConstructorArgument("true")]
        public string True { get; set; }

        [ConstructorArgument("false")]
        public string False { get; set; }

        /// <summary>
        /// Visibility.Visible is the enum's zero value, so Default is Visible unless set.
        /// </summary>
        [ConstructorArgument("default")]
        public Visibility Default { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return this.Default;
            }

            // bool -> Visibility.
            if (value is bool)
            {
                return this.ToVisiblity((bool)value);
            }

            // Matching is exact and case-sensitive, and Split does not trim, so in "On, Auto" the
            // second entry is " Auto" with its leading space.
            var text = value.ToString();

            // text -> Visibility.
            if (this.True != null)
            {
                // A match counts only for a whole entry of the list. With True = "On,Auto", "On"
                // and "Auto" are Visible, but "Aut" and "uto" are not.
                var index = Array.IndexOf(this.True.Split(','), text);
                if (index >= 0)
                {
                    return this.ToVisiblity(true);
                }
                // A True list that does not contain the text means false; the False list is not
                // consulted.
                return this.ToVisiblity(false);
            }
            if (this.False != null)
            {
                var index = Array.IndexOf(this.False.Split(','), text);
                if (index >= 0)
                {
                    return this.ToVisiblity(false);
                }
                // With False = "Off", only "Off" is hidden and any other text is visible.
                return this.ToVisiblity(true);
            }

            return this.Default;
        }

        protected virtual Visibility ToVisiblity(bool value)
        {
            return value
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(bool))
            {
                // Collapsed and Hidden both read back as false; other target types throw.
                return ((Visibility)value == Visibility.Visible) ? true : false;
            }

            throw new NotImplementedException();
        }
    }
}
