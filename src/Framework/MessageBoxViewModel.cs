using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace SignalStudio.Framework
{
    /// <summary>
    /// A message with the buttons Options names; each import gets a new one. Ok and Yes close the
    /// dialog with true, Cancel and No with false; WasSelected then tells which was chosen.
    /// </summary>
    [Export(typeof(IMessageBox))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageBoxViewModel : Screen, IMessageBox
    {
        private string message;
        private MessageBoxOptions options = MessageBoxOptions.Ok;
        private MessageBoxOptions selection;

        public string Message
        {
            get { return message; }
            set { Set(ref message, value); }
        }

        public MessageBoxOptions Options
        {
            get { return options; }
            set
            {
                options = value;
                // Every property, so the Has... ones too.
                Refresh();
            }
        }

        /// <summary>
        /// Whether the Ok button shows; likewise HasCancel, HasYes and HasNo.
        /// </summary>
        public bool HasOk
        {
            get { return Has(MessageBoxOptions.Ok); }
        }

        public bool HasCancel
        {
            get { return Has(MessageBoxOptions.Cancel); }
        }

        public bool HasYes
        {
            get { return Has(MessageBoxOptions.Yes); }
        }

        public bool HasNo
        {
            get { return Has(MessageBoxOptions.No); }
        }

        public void Ok()
        {
            Select(MessageBoxOptions.Ok, true);
        }

        public void Cancel()
        {
            Select(MessageBoxOptions.Cancel, false);
        }

        public void Yes()
        {
            Select(MessageBoxOptions.Yes, true);
        }

        public void No()
        {
            Select(MessageBoxOptions.No, false);
        }

        public bool WasSelected(MessageBoxOptions option)
        {
            return selection == option;
        }

        private bool Has(MessageBoxOptions option)
        {
            return (Options & option) == option;
        }

        private void Select(MessageBoxOptions option, bool dialogResult)
        {
            selection = option;
            TryCloseAsync(dialogResult);
        }
    }
}
