using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace SignalStudio.Framework.MainMenu.Models
{
    /// <summary>
    /// A menu entry that runs an action when clicked.
    /// </summary>
    public class MenuItem : StandardMenuItem
    {
        private Func<IEnumerable<IResult>> execute;

        public MenuItem(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Sets the action the click runs, replacing any earlier one; returns this for chaining.
        /// </summary>
        public MenuItem WithSync(Action action)
        {
            execute = () => action.ToSyncResults();
            return this;
        }

        /// <summary>
        /// Sets the icon (see <see cref="StandardMenuItem.IconSource"/>); returns this for chaining.
        /// </summary>
        public MenuItem WithIcon(string icon)
        {
            IconSource = icon;
            return this;
        }

        /// <summary>
        /// Run by the view on a click. The click toggles a checkable item's mark by itself; the mark
        /// is first put back to IsChecked, so only the program decides it. With no action, returns
        /// an empty result list.
        /// </summary>
        public IEnumerable<IResult> Execute()
        {
            NotifyOfPropertyChange(nameof(IsChecked));
            if (execute == null)
            {
                return new IResult[0];
            }

            return execute();
        }
    }
}
