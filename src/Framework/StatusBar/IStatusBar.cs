/*
 * Status bar contract exposing an observable item list and AddItem, which takes message text and a
 * GridLength width.
 */
using Caliburn.Micro;
using System.Windows;

namespace SignalStudio.Framework.StatusBar
{
    /// <summary>
    /// A status bar.
    /// </summary>
    public interface IStatusBar 
	{
        IObservableCollection<StatusBarItemViewModel> Items { get; }
        void AddItem(string message, GridLength width);
    }
}
