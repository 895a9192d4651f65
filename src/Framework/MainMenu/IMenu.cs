/*
 * Observable collection of menu items that also exposes an All sequence of items.
 */
using Caliburn.Micro;
using SignalStudio.Framework.MainMenu.Models;
using System.Collections.Generic;

namespace SignalStudio.Framework.MainMenu
{
    public interface IMenu : IObservableCollection<MenuItemBase>
    {
        IEnumerable<MenuItemBase> All { get; }
    }
}
