using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SignalStudio
{
    /// <summary>
    /// One named value of a model. A change of Value raises PropertyChanged and lets the owning
    /// model couple its other settings to it.
    /// </summary>
    public abstract class Setting : INotifyPropertyChanged
    {
        private bool visible = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Groups settings; its text orders them in SortedSettings.
        /// </summary>
        public string Category { get; set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// The model whose field holds this setting.
        /// </summary>
        public ModelBase Owner { get; internal set; }

        public abstract Type ValueType { get; }

        public abstract object ObjectValue { get; set; }

        /// <summary>
        /// Puts back the value given to Init.
        /// </summary>
        public abstract void Reset();

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class Setting<T> : Setting
    {
        private T value;
        private T defaultValue;

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }

                this.value = value;
                Owner?.AdoptValue(this.value);
                OnPropertyChanged("Value");
                Owner?.OnSettingChanged(this);
            }
        }

        public override Type ValueType => typeof(T);

        public override object ObjectValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        /// <summary>
        /// Sets the value and remembers it as the default, without coupling.
        /// </summary>
        public Setting<T> Init(T value)
        {
            this.value = value;
            defaultValue = value;
            Owner?.AdoptValue(value);
            return this;
        }

        public override void Reset()
        {
            var model = value as ModelBase;
            if (model != null && ReferenceEquals(value, defaultValue))
            {
                model.ResetSettings();
                return;
            }

            Value = defaultValue;
        }
    }

    public class DoubleSetting : Setting<double>
    {
    }
}
