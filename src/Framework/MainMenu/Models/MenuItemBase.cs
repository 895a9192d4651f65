using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Caliburn.Micro;

namespace SignalStudio.Framework.MainMenu.Models
{
    /// <summary>
    /// An entry of the menu tree: its name, its sub-items and its check state. SubItemChanged is
    /// raised when sub-items are added or removed and when a property of a sub-item changes.
    /// </summary>
    public abstract class MenuItemBase : PropertyChangedBase
    {
        private readonly List<MenuItemBase> watched = new List<MenuItemBase>();
        private bool isChecked;

        protected MenuItemBase()
        {
            Children = new BindableCollection<MenuItemBase>();
            Children.CollectionChanged += OnChildrenChanged;
        }

        public event EventHandler SubItemChanged;

        /// <summary>
        /// The text the item shows, by which the program also finds it.
        /// </summary>
        public string Name { get; protected set; }

        public BindableCollection<MenuItemBase> Children { get; private set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set { Set(ref isChecked, value); }
        }

        /// <summary>
        /// Appends the items as sub-items, in order.
        /// </summary>
        public void Add(params MenuItemBase[] items)
        {
            items.Apply(Children.Add);
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            watched.ForEach(x => x.PropertyChanged -= OnChildPropertyChanged);
            watched.Clear();
            watched.AddRange(Children);
            watched.ForEach(x => x.PropertyChanged += OnChildPropertyChanged);
            OnSubItemChanged();
        }

        private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnSubItemChanged();
        }

        private void OnSubItemChanged()
        {
            var handler = SubItemChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
