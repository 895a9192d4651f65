using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace SignalStudio.Controls
{
    /// <summary>
    /// The visible settings of a list, each shown with its name and an editor for its value.
    /// </summary>
    public class PropertyGridViewModel : Screen
    {
        public PropertyGridViewModel(IEnumerable<Setting> settings)
        {
            Settings = settings.Where(x => x.Visible).ToList();
        }

        public IList<Setting> Settings { get; private set; }
    }
}
