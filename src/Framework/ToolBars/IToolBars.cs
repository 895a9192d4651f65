using Caliburn.Micro;
using SignalStudio.Framework.ToolBars.Models;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SignalStudio.Framework.ToolBars 
{

	/// <summary>
	/// A collection of <see cref="IToolBar"/>s.
	/// </summary>
	public interface IToolBars
	{
		/// <summary>
		/// Toolbars currently shown in the tray, observable so the view updates on change.
		/// </summary>
		IObservableCollection<IToolBar> Items { get; }
        /// <summary>
        /// Every toolbar item across all toolbars, not grouped per toolbar.
        /// </summary>
        IEnumerable<ToolBarItemBase> All { get; }
    }

    /// <summary>
    /// A view for the <see cref="IToolBars"/> screen.
    /// </summary>
    public interface IToolBarsView
    {
        /// <summary>
        /// Lets the screen reach the tray control of its view directly.
        /// </summary>
        ToolBarTray ToolBarTray { get; }
    }
}
