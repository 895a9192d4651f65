using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace SignalStudio
{
    /// <summary>
    /// A model: public Setting fields hold its values, Parent places it in the application's tree,
    /// and services are looked up through that tree.
    /// </summary>
    public class ModelBase : INotifyPropertyChanged, IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly List<Setting> pendingChanges = new List<Setting>();
        private List<Setting> settingList;
        private ModelBase parent;
        private bool selected;
        private int editDepth;
        private bool coupling;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int Sequence { get; set; }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        public ModelBase Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                AttachSettings();
            }
        }

        /// <summary>
        /// The settings of this model, from its public Setting fields, unless UpdateSettingList
        /// handed it another model's list.
        /// </summary>
        public List<Setting> SettingList
        {
            get
            {
                AttachSettings();
                return settingList;
            }
        }

        public static Setting<TValue> CreateModelSetting<TModel, TValue>(Expression<Func<TModel, TValue>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            return new Setting<TValue> { Name = name, DisplayName = name };
        }

        protected static Setting<T> NewSetting<T>(string name, T value) => new Setting<T> { Name = name, DisplayName = name }.Init(value);

        protected static Setting<T> NewHiddenSetting<T>(string name, T value)
        {
            var setting = NewSetting(name, value);
            setting.Visible = false;
            return setting;
        }

        protected static DoubleSetting NewDoubleSetting(string name, double value)
        {
            var setting = new DoubleSetting { Name = name, DisplayName = name };
            setting.Init(value);
            return setting;
        }

        public void UpdateSettingList(List<Setting> settings)
        {
            settingList = settings;
        }

        /// <summary>
        /// The visible settings; a visible setting holding a model stands for that model's visible
        /// settings.
        /// </summary>
        public IEnumerable<Setting> DetailSettings()
        {
            foreach (var setting in SettingList.Where(x => x.Visible))
            {
                var model = setting.ObjectValue as ModelBase;
                if (model == null)
                {
                    yield return setting;
                    continue;
                }

                foreach (var inner in model.DetailSettings())
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// The settings ordered by category, in declaration order within one.
        /// </summary>
        public IEnumerable<Setting> SortedSettings() => SettingList.OrderBy(x => x.Category ?? string.Empty, StringComparer.Ordinal);

        /// <summary>
        /// Called when a setting changes, on the model that couples it: the outermost model that
        /// couples for its parts, else the setting's owner.
        /// </summary>
        public virtual void Couple(Setting currentSetting)
        {
        }

        /// <summary>
        /// A model that returns true here receives Couple for the settings of the models inside it.
        /// </summary>
        protected virtual bool CouplesSubModels => false;

        /// <summary>
        /// Groups setting changes: Couple runs for them when the last edit is disposed. While it
        /// is open, the application the model belongs to is Running.
        /// </summary>
        public IDisposable BeginEdit()
        {
            editDepth++;
            return new Edit(this, Ancestor<ApplicationBase>()?.BeginWork());
        }

        public void ResetSettings()
        {
            foreach (var setting in SettingList)
            {
                setting.Reset();
            }
        }

        public T Ancestor<T>() where T : class
        {
            for (var model = Parent; model != null; model = model.Parent)
            {
                if (model is T)
                {
                    return model as T;
                }
            }

            return null;
        }

        public T Get<T>() where T : class => GetService(typeof(T)) as T;

        public void AddService(Type type, object service)
        {
            services[type] = service;
        }

        /// <summary>
        /// A service registered on this model or, failing that, on its ancestors.
        /// </summary>
        public virtual object GetService(Type serviceType)
        {
            object service;
            if (services.TryGetValue(serviceType, out service))
            {
                return service;
            }

            return Parent?.GetService(serviceType);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void AdoptValue(object value)
        {
            var model = value as ModelBase;
            if (model != null && model != this)
            {
                model.Parent = this;
            }
        }

        internal void OnSettingChanged(Setting setting)
        {
            var target = this;
            for (var model = Parent; model != null; model = model.Parent)
            {
                if (model.CouplesSubModels)
                {
                    target = model;
                }
            }

            target.CoupleOrDefer(setting);
        }

        private void CoupleOrDefer(Setting setting)
        {
            if (editDepth > 0)
            {
                if (!pendingChanges.Contains(setting))
                {
                    pendingChanges.Add(setting);
                }

                return;
            }

            // A Couple that changes further settings does not start another.
            if (coupling)
            {
                return;
            }

            coupling = true;
            try
            {
                Couple(setting);
            }
            finally
            {
                coupling = false;
            }
        }

        private void AttachSettings()
        {
            if (settingList != null)
            {
                return;
            }

            settingList = new List<Setting>();
            foreach (var field in TypeCache.GetItem(GetType()).SettingFields)
            {
                var setting = field.GetValue(this) as Setting;
                if (setting == null)
                {
                    continue;
                }

                settingList.Add(setting);
                if (setting.Owner == null)
                {
                    setting.Owner = this;
                    AdoptValue(setting.ObjectValue);
                }
            }
        }

        private class Edit : IDisposable
        {
            private ModelBase model;
            private readonly IDisposable work;

            public Edit(ModelBase model, IDisposable work)
            {
                this.model = model;
                this.work = work;
            }

            public void Dispose()
            {
                if (model == null)
                {
                    return;
                }

                var m = model;
                model = null;
                work?.Dispose();
                if (--m.editDepth == 0)
                {
                    var changes = m.pendingChanges.ToArray();
                    m.pendingChanges.Clear();
                    foreach (var setting in changes)
                    {
                        m.CoupleOrDefer(setting);
                    }
                }
            }
        }
    }
}
