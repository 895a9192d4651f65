using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using SignalStudio.Framework.MainMenu.Models;

namespace SignalStudio.Framework.MainMenu
{
    /// <summary>
    /// The program's main menu, shared by everyone who imports it: the top items File, System,
    /// Tools and Help, which start empty for the shell and others to fill.
    /// </summary>
    [Export(typeof(IMenu))]
    public class MenuViewModel : BindableCollection<MenuItemBase>, IMenu
    {
        public MenuViewModel()
        {
            Add(new MenuItem("File"));
            Add(new MenuItem("System"));
            Add(new MenuItem("Tools"));
            Add(new MenuItem("Help"));
        }

        /// <summary>
        /// Every item of the menu, each followed by its sub-items, depth first.
        /// </summary>
        public IEnumerable<MenuItemBase> All
        {
            get { return this.SelectMany(WithDescendants); }
        }

        private static IEnumerable<MenuItemBase> WithDescendants(MenuItemBase item)
        {
            return new[] { item }.Concat(item.Children.SelectMany(WithDescendants));
        }
    }
}
