// Replaces Caliburn.Micro's WPF platform package (not served here; only Caliburn.Micro.Core is):
// the platform provider that Core's Screen, ViewAware and Execute call for threading and views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// WPF answers to Core's platform questions: the UI thread is the dispatcher's thread the
    /// bootstrapper was initialized on; views are loaded once on their Loaded event; a screen
    /// closes its view by closing the window that shows it.
    /// </summary>
    internal class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public bool InDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        public bool PropertyChangeNotificationsOnUIThread
        {
            get { return true; }
        }

        public void BeginOnUIThread(Action action)
        {
            dispatcher.BeginInvoke(action);
        }

        public Task OnUIThreadAsync(Func<Task> action)
        {
            return dispatcher.CheckAccess() ? action() : dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public void OnUIThread(Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// A window that the window manager made around a view stands for that view.
        /// </summary>
        public object GetFirstNonGeneratedView(object view)
        {
            return View.FirstNonGenerated(view);
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null || element.IsLoaded)
            {
                handler(view);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(view);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null)
            {
                handler(view);
                return;
            }

            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(view);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Closes the window among <paramref name="views"/>; a dialog result, when given, becomes the
        /// window's DialogResult (which closes a dialog).
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            var window = views.OfType<Window>().FirstOrDefault();
            return ct =>
            {
                if (window != null)
                {
                    if (dialogResult.HasValue)
                    {
                        window.DialogResult = dialogResult;
                    }
                    else
                    {
                        window.Close();
                    }
                }
                return Task.CompletedTask;
            };
        }
    }
}
