/*
 * A toolbar separator item that adds no members to ToolBarItemBase.
 */
namespace SignalStudio.Framework.ToolBars.Models
{
	public class ToolBarItemSeparator : ToolBarItemBase
	{
	}
}
