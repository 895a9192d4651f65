/*
 * Applies ObjectToVisibilityConverter's rules but collapses the element on a false outcome instead
 * of hiding it.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SignalStudio.Converters
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class ObjectToVisibilityCollapsedConverter : ObjectToVisibilityConverter
    {
        public ObjectToVisibilityCollapsedConverter()
            : base()
        {

        }

        protected override Visibility ToVisiblity(bool value)
        {
            // The base class returns Default directly, without passing through here, so Default is
            // used exactly as set.
            return value
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
