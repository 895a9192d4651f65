/*
 * Collects toolbars in a bindable list. When the view loads, each one is wrapped in a ToolBarEx
 * and placed in the view's tray. Toolbars must be added before that load, because OnViewLoaded
 * only places those present at that moment. All returns a new flat list of every item across all
 * toolbars on each read.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using SignalStudio.Framework.ToolBars.Controls;
using SignalStudio.Framework.ToolBars.Models;
using System.Windows.Controls;

namespace SignalStudio.Framework.ToolBars
{
	[Export(typeof(IToolBars))]
	public class ToolBarsViewModel : ViewAware, IToolBars
	{
		private readonly BindableCollection<IToolBar> _items;

		public IObservableCollection<IToolBar> Items
		{
			get { return _items; }
		}

		public IEnumerable<ToolBarItemBase> All
		{
			get { return Items.SelectMany(x => x).ToList(); }
		}

		public ToolBarsViewModel()
		{
			_items = new BindableCollection<IToolBar>();
		}

		public void Add(params IToolBar[] items)
		{
			items.Apply(Items.Add);
		}
		
		protected override void OnViewLoaded(object view)
		{
			// The view must implement IToolBarsView. Each toolbar is bound as the ItemsSource of
			// its own ToolBarEx, so later changes to its items show up.
			foreach (var item in Items)
			{
				((IToolBarsView)view).ToolBarTray.ToolBars.Add(new ToolBarEx { ItemsSource = item });
			}
			base.OnViewLoaded(view);
		}
	}
}
