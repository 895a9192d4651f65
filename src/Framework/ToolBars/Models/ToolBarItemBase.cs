using Caliburn.Micro;

namespace SignalStudio.Framework.ToolBars.Models
{
    /// <summary>
    /// An entry of a toolbar; the view picks how to show it by its type.
    /// </summary>
    public abstract class ToolBarItemBase : PropertyChangedBase
    {
    }
}
