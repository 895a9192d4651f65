using System.Windows;
using Caliburn.Micro;

namespace SignalStudio.Framework.StatusBar
{
    /// <summary>
    /// One field of the status bar: its message, in a column of the given width.
    /// </summary>
    public class StatusBarItemViewModel : PropertyChangedBase
    {
        private string message;

        public StatusBarItemViewModel(string message, GridLength width)
        {
            this.message = message;
            Width = width;
        }

        public string Message
        {
            get { return message; }
            set { Set(ref message, value); }
        }

        public GridLength Width { get; private set; }
    }
}
