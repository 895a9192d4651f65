using Caliburn.Micro;
using SignalStudio.Framework.ToolBars.Models;

namespace SignalStudio.Framework.ToolBars
{
    /// <summary>
    /// One toolbar: an observable list of its items, shown in the tray as a <see cref="Controls.ToolBarEx"/>.
    /// </summary>
    public interface IToolBar : IObservableCollection<ToolBarItemBase>
    {
    }
}
