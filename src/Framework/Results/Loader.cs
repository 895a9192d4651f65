using System;
using Caliburn.Micro;

namespace SignalStudio.Framework.Results
{
    /// <summary>
    /// Shows view models as modal dialogs through the window manager; call on the UI thread.
    /// </summary>
    public static class Loader
    {
        /// <summary>
        /// Shows the view model in a dialog and returns once it closes, with its dialog result.
        /// </summary>
        public static bool? ShowDialog(object viewModel)
        {
            return IoC.Get<IWindowManager>().ShowDialogAsync(viewModel).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Shows the message in a new message box with the given caption and buttons.
        /// </summary>
        public static void ShowMessageBox(string message, string caption, MessageBoxOptions options)
        {
            var messageBox = IoC.Get<Func<IMessageBox>>()();
            messageBox.Message = message;
            messageBox.DisplayName = caption;
            messageBox.Options = options;
            ShowDialog(messageBox);
        }
    }
}
