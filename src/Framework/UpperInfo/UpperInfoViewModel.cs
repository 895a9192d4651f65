using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace SignalStudio.Framework.UpperInfo
{
    /// <summary>
    /// The upper information area of the shell, shared by everyone who imports it; it shows
    /// the screen in Item through that screen's view.
    /// </summary>
    [Export(typeof(IUpperInfo))]
    public class UpperInfoViewModel : PropertyChangedBase, IUpperInfo
    {
        private IScreen item;

        public IScreen Item
        {
            get { return item; }
            set { Set(ref item, value); }
        }
    }
}
