using System;

namespace SignalStudio.Framework.ToolBars.Models
{
    /// <summary>
    /// A toolbar button with a name, an icon and a tool tip. It is enabled while IsEnabled is set
    /// and the canExecute given to the constructor, if any, answers true.
    /// </summary>
    public class StandardToolBarItem : ToolBarItemBase
    {
        private readonly Func<bool> canExecute;
        private string iconSource;
        private string toolTip;
        private bool isEnabled = true;

        public StandardToolBarItem(string text)
        {
            Name = text;
        }

        public StandardToolBarItem(string text, Func<bool> canExecute)
            : this(text)
        {
            this.canExecute = canExecute;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Path of the icon image within the program, e.g. "/Resources/Images/New16.png"; null for none.
        /// </summary>
        public string IconSource
        {
            get { return iconSource; }
            set { Set(ref iconSource, value); }
        }

        public string ToolTip
        {
            get { return toolTip; }
            set { Set(ref toolTip, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled && (canExecute == null || canExecute()); }
            set { Set(ref isEnabled, value); }
        }

        /// <summary>
        /// Sets the icon; returns this for chaining.
        /// </summary>
        public StandardToolBarItem WithIcon(string icon)
        {
            IconSource = icon;
            return this;
        }

        /// <summary>
        /// Sets the tool tip; returns this for chaining.
        /// </summary>
        public StandardToolBarItem WithToolTip(string toolTip)
        {
            ToolTip = toolTip;
            return this;
        }
    }
}
