namespace SignalStudio.Framework.MainMenu.Models
{
    /// <summary>
    /// A line between groups of menu entries.
    /// </summary>
    public class MenuItemSeparator : MenuItemBase
    {
    }
}
