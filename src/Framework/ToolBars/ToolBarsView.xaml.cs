/*
 * Code-behind for the toolbar host view. It exposes its named ToolBarTray to the view model only
 * through IToolBarsView.
 */
using System.Windows.Controls;

namespace SignalStudio.Framework.ToolBars
{
	/// <summary>
	/// Interaction logic for ToolBarsView.xaml
	/// </summary>
	public partial class ToolBarsView : UserControl, IToolBarsView
	{
		ToolBarTray IToolBarsView.ToolBarTray
		{
			get { return ToolBarTray; }
		}

		public ToolBarsView()
		{
			InitializeComponent();
		}
	}
}
