/*
 * Holds a single settable Caliburn screen as the displayed item.
 */
using Caliburn.Micro;

namespace SignalStudio.Framework.UpperInfo
{
    public interface IUpperInfo
    {
        IScreen Item { get; set; }
    }
}
