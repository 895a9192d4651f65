/*
 * Picks content for a boolean value from TrueCase and FalseCase entries declared in XAML. Each
 * entry fixes the boolean it answers to and holds its content in a dependency property. Convert
 * returns the Content of the first entry whose Value equals the input, else Else. Non-bool input
 * is handled separately, and converting back is not supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SignalStudio.Converters
{
    /// <summary>
    /// Markup placed inside a TrueCase or FalseCase element sets its Content.
    /// </summary>
    [ContentProperty("Content")]
    public abstract class TrueFalseCase : DependencyObject
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content",
                                                                                                typeof(object),
                                                                                                typeof(TrueFalseCase),
                                                                                                new PropertyMetadata
                                                                                                    (null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public abstract bool Value { get; }
    }

    [ContentProperty("Content")]
    public class TrueCase : TrueFalseCase
    {
        public override bool Value
        {
            get { return true; }
        }
    }

    [ContentProperty("Content")]
    public class FalseCase : TrueFalseCase
    {
        public override bool Value
        {
            get { return false; }
        }
    }

    [ContentProperty("Cases")]
    public class TrueFalseConverter : IValueConverter
    {
        public TrueFalseConverter()
        {
            Cases = new Collection<TrueFalseCase>();
        }

        public Collection<TrueFalseCase> Cases { get; private set; }
        public object Else { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For null or non-bool input, the result is null when any case has null Content, since
            // that null Content is what gets returned, and Else otherwise.
            if (value == null || !(value is bool))
            {
                var nullCase = Cases.FirstOrDefault(x => x.Content == null);
                return nullCase != null ? nullCase.Content : Else;
            }

            // With several cases for the same boolean, the first one wins.
            TrueFalseCase trueFalseCase = Cases.FirstOrDefault(x => x.Value == (bool)value);

            if (trueFalseCase != null)
            {
                return trueFalseCase.Content;
            }
                
            return Else;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
