// Replaces Caliburn.Micro's WPF platform package (not served here; only Caliburn.Micro.Core is):
// IWindowManager and WindowManager, written from the program's bootstrapper and dialogs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows.
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// Shows <paramref name="rootModel"/> in a modal window; the result is the window's DialogResult.
        /// </summary>
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>
        /// Shows <paramref name="rootModel"/> in a window and returns once it is shown.
        /// </summary>
        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// Shows a view model through its view: a view that is not a window is put in one sized to
    /// its content and centred on the active window, which also owns a dialog. The view model is
    /// activated before the window shows, asked through IGuardClose whether the window may close,
    /// deactivated and closed when the window closes, and the window closes when the view model is
    /// closed (TryCloseAsync). A view model with a display name gives the window its title unless
    /// the view sets one.
    /// ShowDialogAsync runs the dialog on the calling (UI) thread and returns a completed task, so
    /// a synchronous caller may take its Result.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        public Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            return Task.FromResult(window.ShowDialog());
        }

        public Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
            return Task.CompletedTask;
        }

        private static Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, context);
            if (view == null)
            {
                throw new InvalidOperationException(string.Format("No view found for {0}.", rootModel.GetType().FullName));
            }

            var window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                window.SetValue(View.IsGeneratedProperty, true);
                var owner = InferOwnerOf(window);
                window.WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
                window.Owner = owner;
            }
            else if (isDialog && window.Owner == null)
            {
                window.Owner = InferOwnerOf(window);
            }

            ViewModelBinder.Bind(rootModel, window, context);

            if (rootModel is IHaveDisplayName
                && !BindingOperations.IsDataBound(window, Window.TitleProperty)
                && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
            {
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.OneWay });
            }

            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    window.GetType().GetProperty(setting.Key).SetValue(window, setting.Value, null);
                }
            }

            new WindowConductor(rootModel, window);

            var activate = rootModel as IActivate;
            if (activate != null)
            {
                WaitIfDone(activate.ActivateAsync(CancellationToken.None));
            }
            return window;
        }

        /// <summary>
        /// The active window of the application, or its visible main window; never the window itself.
        /// </summary>
        private static Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            if (application == null)
            {
                return null;
            }
            var owner = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
                        ?? (application.MainWindow != null && application.MainWindow.IsVisible ? application.MainWindow : null);
            return owner == window ? null : owner;
        }

        /// <summary>
        /// Raises the error of a task that has already finished; one still running goes on by itself.
        /// </summary>
        private static void WaitIfDone(Task task)
        {
            if (task.IsCompleted)
            {
                task.GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Keeps a window and its view model closing together.
        /// </summary>
        private class WindowConductor
        {
            private readonly object model;
            private readonly Window window;
            private bool closedByModel;
            private bool closedByWindow;
            private bool closeAllowed;

            public WindowConductor(object model, Window window)
            {
                this.model = model;
                this.window = window;

                window.Closed += Closed;
                if (model is IGuardClose)
                {
                    window.Closing += Closing;
                }
                var deactivate = model as IDeactivate;
                if (deactivate != null)
                {
                    deactivate.Deactivated += Deactivated;
                }
            }

            private void Closing(object sender, CancelEventArgs e)
            {
                if (e.Cancel || closeAllowed)
                {
                    return;
                }

                var canClose = ((IGuardClose)model).CanCloseAsync(CancellationToken.None);
                if (canClose.IsCompleted)
                {
                    e.Cancel = !canClose.GetAwaiter().GetResult();
                    return;
                }

                // The guard answers later: hold the window open and close it again once it agrees,
                // with the dialog result it was closing with.
                e.Cancel = true;
                var dialogResult = window.DialogResult;
                canClose.ContinueWith(t =>
                {
                    if (!t.Result)
                    {
                        return;
                    }
                    closeAllowed = true;
                    if (dialogResult.HasValue)
                    {
                        window.DialogResult = dialogResult;
                    }
                    else
                    {
                        window.Close();
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            private void Closed(object sender, EventArgs e)
            {
                window.Closed -= Closed;
                window.Closing -= Closing;
                var deactivate = model as IDeactivate;
                if (closedByModel || deactivate == null)
                {
                    return;
                }

                closedByWindow = true;
                WaitIfDone(deactivate.DeactivateAsync(true, CancellationToken.None));
            }

            private Task Deactivated(object sender, DeactivationEventArgs e)
            {
                if (!e.WasClosed)
                {
                    return Task.CompletedTask;
                }

                ((IDeactivate)model).Deactivated -= Deactivated;
                if (!closedByWindow)
                {
                    closedByModel = true;
                    closeAllowed = true;
                    window.Close();
                }
                return Task.CompletedTask;
            }
        }
    }
}
