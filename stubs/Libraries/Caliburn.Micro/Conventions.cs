// Replaces Caliburn.Micro's WPF platform package (not served here; only Caliburn.Micro.Core is):
// ViewLocator, ViewModelBinder and the View.Model attached property, the name conventions the
// program's views rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds the view of a view model: <c>X.FooViewModel</c> is shown by <c>X.FooView</c>
    /// (a <c>ViewModels</c> namespace part becomes <c>Views</c>), looked up in the view model's
    /// assembly, then in <see cref="AssemblySource.Instance"/>.
    /// </summary>
    public static class ViewLocator
    {
        public static Type LocateTypeForModelType(Type modelType)
        {
            var name = modelType.FullName;
            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }
            if (!name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                return null;
            }

            var viewName = name.Substring(0, name.Length - "Model".Length).Replace(".ViewModels.", ".Views.");
            return new[] { modelType.Assembly }.Concat(AssemblySource.Instance)
                .Select(x => x.GetType(viewName, false))
                .FirstOrDefault(x => x != null && typeof(UIElement).IsAssignableFrom(x));
        }

        /// <summary>
        /// A new instance of the view of <paramref name="model"/>'s type, or null when it has none.
        /// </summary>
        public static UIElement LocateForModel(object model, object context)
        {
            var viewType = LocateTypeForModelType(model.GetType());
            return viewType == null ? null : (UIElement)Activator.CreateInstance(viewType);
        }
    }

    /// <summary>
    /// Joins a view to its view model: the view's DataContext becomes the view model, each named
    /// element is bound to the view model's member of the same name, and an <see cref="IViewAware"/>
    /// view model is given the view.
    /// </summary>
    public static class ViewModelBinder
    {
        private static readonly string[] SelectionPrefixes = { "Selected", "Active", "Current" };

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
                var root = View.FirstNonGenerated(element) as DependencyObject ?? element;
                foreach (var named in NamedElements(root, root))
                {
                    BindByName(viewModel.GetType(), named);
                }
            }

            var viewAware = viewModel as IViewAware;
            if (viewAware != null)
            {
                viewAware.AttachView(view, context);
            }
        }

        /// <summary>
        /// The named elements of <paramref name="root"/>'s logical tree, leaving out nested user controls,
        /// which are views of their own.
        /// </summary>
        private static IEnumerable<FrameworkElement> NamedElements(DependencyObject root, DependencyObject current)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
            {
                if (child is UserControl && child != root)
                {
                    continue;
                }
                var element = child as FrameworkElement;
                if (element != null && !string.IsNullOrEmpty(element.Name))
                {
                    yield return element;
                }
                foreach (var inner in NamedElements(root, child))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// A method of the element's name is run by a button's or menu item's Click (a Can property
        /// of that name enables it); otherwise a property of that name feeds the element's main property.
        /// </summary>
        private static void BindByName(Type modelType, FrameworkElement element)
        {
            var name = element.Name;
            var method = modelType.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (method != null && (element is ButtonBase || element is MenuItem))
            {
                var message = new ActionMessage(name, new string[0]);
                if (element is MenuItem)
                {
                    ((MenuItem)element).Click += (s, e) => message.Invoke(element, e);
                }
                else
                {
                    ((ButtonBase)element).Click += (s, e) => message.Invoke(element, e);
                }
                if (FindProperty(modelType, "Can" + name) != null)
                {
                    SetBinding(element, UIElement.IsEnabledProperty, "Can" + name, BindingMode.OneWay);
                }
                return;
            }

            var property = FindProperty(modelType, name);
            if (property == null)
            {
                return;
            }
            var mode = property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay;

            if (element is TextBox)
            {
                SetBinding(element, TextBox.TextProperty, name, mode);
            }
            else if (element is TextBlock)
            {
                SetBinding(element, TextBlock.TextProperty, name, BindingMode.OneWay);
            }
            else if (element is ProgressBar)
            {
                SetBinding(element, RangeBase.ValueProperty, name, BindingMode.OneWay);
            }
            else if (element is ToggleButton)
            {
                SetBinding(element, ToggleButton.IsCheckedProperty, name, mode);
            }
            else if (element is ItemsControl)
            {
                BindItems(modelType, (ItemsControl)element, property);
            }
            else if (element is ContentControl && !(element is UserControl)
                     && !BindingOperations.IsDataBound(element, ContentControl.ContentProperty))
            {
                SetBinding(element, View.ModelProperty, name, BindingMode.OneWay);
            }
        }

        /// <summary>
        /// Items come from the property; items that are not plain values are shown through their
        /// views; a selector's selection follows Selected/Active/Current plus the singular name.
        /// </summary>
        private static void BindItems(Type modelType, ItemsControl element, PropertyInfo property)
        {
            SetBinding(element, ItemsControl.ItemsSourceProperty, property.Name, BindingMode.OneWay);

            var itemType = property.PropertyType.GetInterfaces().Concat(new[] { property.PropertyType })
                .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(x => x.GetGenericArguments()[0])
                .FirstOrDefault();
            if (itemType != null && !itemType.IsValueType && itemType != typeof(string)
                && element.ItemTemplate == null && element.ItemTemplateSelector == null
                && string.IsNullOrEmpty(element.DisplayMemberPath))
            {
                element.ItemTemplate = View.DefaultItemTemplate;
            }

            if (element is Selector)
            {
                var singular = Singularize(property.Name);
                var selection = SelectionPrefixes.Select(x => FindProperty(modelType, x + singular)).FirstOrDefault(x => x != null);
                if (selection != null)
                {
                    SetBinding(element, Selector.SelectedItemProperty, selection.Name, BindingMode.TwoWay);
                }
            }
        }

        /// <summary>
        /// The public instance property of that name, the most derived one where a property is hidden.
        /// </summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == name);
        }

        private static string Singularize(string name)
        {
            if (name.EndsWith("ies", StringComparison.Ordinal))
            {
                return name.Substring(0, name.Length - 3) + "y";
            }
            return name.EndsWith("s", StringComparison.Ordinal) ? name.Substring(0, name.Length - 1) : name;
        }

        /// <summary>
        /// Binds unless the view already binds that property itself.
        /// </summary>
        private static void SetBinding(FrameworkElement element, DependencyProperty target, string path, BindingMode mode)
        {
            if (BindingOperations.IsDataBound(element, target))
            {
                return;
            }
            var binding = new Binding(path) { Mode = mode };
            if (element is TextBox)
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            element.SetBinding(target, binding);
        }
    }

    /// <summary>
    /// <c>View.Model</c> on a content control shows the given view model through its view (located
    /// and bound); a value without a view is shown as it is.
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        /// <summary>
        /// Marks a window that the window manager made around a view.
        /// </summary>
        internal static readonly DependencyProperty IsGeneratedProperty = DependencyProperty.RegisterAttached(
            "IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        private static DataTemplate defaultItemTemplate;

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        /// <summary>
        /// The view itself, or for a window made around a view, that view.
        /// </summary>
        internal static object FirstNonGenerated(object view)
        {
            var window = view as Window;
            return window != null && (bool)window.GetValue(IsGeneratedProperty) ? window.Content : view;
        }

        /// <summary>
        /// An item template that shows each item through <c>View.Model</c>.
        /// </summary>
        internal static DataTemplate DefaultItemTemplate
        {
            get
            {
                if (defaultItemTemplate == null)
                {
                    var factory = new FrameworkElementFactory(typeof(ContentControl));
                    factory.SetBinding(ModelProperty, new Binding());
                    factory.SetValue(Control.IsTabStopProperty, false);
                    defaultItemTemplate = new DataTemplate { VisualTree = factory };
                    defaultItemTemplate.Seal();
                }
                return defaultItemTemplate;
            }
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as ContentControl;
            if (host == null)
            {
                return;
            }

            var model = e.NewValue;
            var view = model == null ? null : ViewLocator.LocateForModel(model, null);
            if (view != null)
            {
                ViewModelBinder.Bind(model, view, null);
                host.Content = view;
            }
            else
            {
                host.Content = model;
            }
        }
    }
}
