using System.Windows;

namespace SignalStudio.Framework.MainMenu.Models
{
    /// <summary>
    /// A menu entry that shows its name, an optional icon and, when checkable, a check mark.
    /// An item that is not active is collapsed; one that is not enabled is greyed out.
    /// </summary>
    public class StandardMenuItem : MenuItemBase
    {
        private string iconSource;
        private bool isCheckable;
        private bool isEnabled = true;
        private bool isActive = true;

        public StandardMenuItem(string text)
        {
            Name = text;
        }

        /// <summary>
        /// Path of the icon image within the program, e.g. "/Resources/Images/New16.png"; null for none.
        /// </summary>
        public string IconSource
        {
            get { return iconSource; }
            set { Set(ref iconSource, value); }
        }

        public bool IsCheckable
        {
            get { return isCheckable; }
            set { Set(ref isCheckable, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value); }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (Set(ref isActive, value))
                {
                    NotifyOfPropertyChange(nameof(Visibility));
                }
            }
        }

        /// <summary>
        /// Follows IsActive. Computed on each read, so the item loads where WPF is absent.
        /// </summary>
        public Visibility Visibility
        {
            get { return IsActive ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
