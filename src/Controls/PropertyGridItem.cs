using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SignalStudio.Controls
{
    /// <summary>
    /// How a row of the property grid edits its value.
    /// </summary>
    public enum PropertyEditor
    {
        Text,
        CheckBox,
        Choice
    }

    /// <summary>
    /// One row of the property grid: a setting's name and its value in the form its editor takes.
    /// Setting a value sets the setting, so its model couples, then lets the grid read its list
    /// again. The row listens to its setting only while someone listens to the row, so a row left
    /// behind by a closed view is not kept alive by the setting.
    /// </summary>
    public class PropertyGridItem : INotifyPropertyChanged
    {
        private readonly Action edited;
        private PropertyChangedEventHandler propertyChanged;

        public PropertyGridItem(Setting setting, Action edited)
        {
            Setting = setting;
            this.edited = edited;
            Editor = setting.ValueType == typeof(bool) ? PropertyEditor.CheckBox
                : setting.ValueType.IsEnum ? PropertyEditor.Choice
                : PropertyEditor.Text;
            Choices = setting.ValueType.IsEnum ? Enum.GetValues(setting.ValueType).Cast<object>().ToList() : new List<object>();
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                if (propertyChanged == null)
                {
                    Setting.PropertyChanged += OnSettingChanged;
                }

                propertyChanged += value;
            }
            remove
            {
                propertyChanged -= value;
                if (propertyChanged == null)
                {
                    Setting.PropertyChanged -= OnSettingChanged;
                }
            }
        }

        public Setting Setting { get; private set; }

        public string DisplayName => Setting.DisplayName ?? Setting.Name;

        public PropertyEditor Editor { get; private set; }

        public bool Visible => Setting.Visible;

        /// <summary>
        /// The value as text, in the current culture. Text that does not convert to the value's
        /// type throws and leaves the setting as it was.
        /// </summary>
        public string Text
        {
            get { return Converter.ConvertToString(null, CultureInfo.CurrentCulture, Setting.ObjectValue); }
            set { Edit(Converter.ConvertFromString(null, CultureInfo.CurrentCulture, value)); }
        }

        /// <summary>
        /// The value of a check box row.
        /// </summary>
        public bool IsChecked
        {
            get { return Setting.ObjectValue as bool? ?? false; }
            set { Edit(value); }
        }

        /// <summary>
        /// The values an enum setting can take.
        /// </summary>
        public IList<object> Choices { get; private set; }

        /// <summary>
        /// The value of a choice row.
        /// </summary>
        public object SelectedChoice
        {
            get { return Setting.ObjectValue; }
            set { Edit(value); }
        }

        private TypeConverter Converter => TypeDescriptor.GetConverter(Setting.ValueType);

        private void Edit(object value)
        {
            Setting.ObjectValue = value;
            edited();
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visible")
            {
                Notify("Visible");
                return;
            }

            Notify("Text");
            Notify("IsChecked");
            Notify("SelectedChoice");
        }

        private void Notify(string propertyName)
        {
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
