using System.Collections.ObjectModel;
using System.Windows.Media;

namespace SignalStudio.Converters
{
    /// <summary>
    /// A case of an <see cref="EnumBrushConverter"/>: a value equal to When is painted with Then.
    /// </summary>
    public class EnumBrush : ConverterCase<Brush>
    {
    }

    /// <summary>
    /// The cases of an <see cref="EnumBrushConverter"/>, tried in order.
    /// </summary>
    public class EnumBrushCollection : Collection<EnumBrush>
    {
    }
}
