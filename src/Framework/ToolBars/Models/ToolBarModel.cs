/*
 * One toolbar: a bindable list of its items that also serves as IToolBar.
 */
using Caliburn.Micro;

namespace SignalStudio.Framework.ToolBars.Models
{
	public class ToolBarModel : BindableCollection<ToolBarItemBase>, IToolBar
	{
	}
}
