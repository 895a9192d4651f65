namespace SignalStudio.Framework.Shell
{
    /// <summary>
    /// The program's main window, the root view model the bootstrapper shows.
    /// </summary>
    public interface IShell
    {
    }
}
