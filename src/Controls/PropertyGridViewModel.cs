using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace SignalStudio.Controls
{
    /// <summary>
    /// The visible settings of a list, each shown with its name and an editor for its value.
    /// After an edit through the grid the list is read again, so settings that the model's Couple
    /// showed or hid come and go with it.
    /// </summary>
    public class PropertyGridViewModel : Screen
    {
        private readonly IEnumerable<Setting> settings;

        public PropertyGridViewModel(IEnumerable<Setting> settings)
        {
            this.settings = settings;
            Rows = new BindableCollection<PropertyGridItem>();
            ReadSettings();
        }

        /// <summary>
        /// One row a visible setting, in the order of the list.
        /// </summary>
        public BindableCollection<PropertyGridItem> Rows { get; private set; }

        /// <summary>
        /// Reads the list again; a setting already shown keeps its row.
        /// </summary>
        public void ReadSettings()
        {
            var rows = settings.Where(x => x.Visible)
                .Select(x => Rows.FirstOrDefault(row => row.Setting == x) ?? new PropertyGridItem(x, ReadSettings))
                .ToList();
            if (!rows.SequenceEqual(Rows))
            {
                Rows.Clear();
                Rows.AddRange(rows);
            }
        }
    }
}
