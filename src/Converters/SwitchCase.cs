using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace SignalStudio.Converters
{
    /// <summary>
    /// One case of a converter: a value equal to When converts to Then. A null When is the case
    /// for a null value.
    /// </summary>
    [ContentProperty("Then")]
    public class ConverterCase<TThen>
    {
        public object When { get; set; }

        public TThen Then { get; set; }
    }

    /// <summary>
    /// A case of a <see cref="SwitchConverter"/>.
    /// </summary>
    public class SwitchCase : ConverterCase<object>
    {
    }

    /// <summary>
    /// The cases of a <see cref="SwitchConverter"/>, tried in order.
    /// </summary>
    public class SwitchCaseCollection : Collection<SwitchCase>
    {
    }
}
