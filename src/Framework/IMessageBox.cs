/*
 * Flags enum of dialog buttons, plus a Caliburn screen contract with one method per button and
 * WasSelected to test a choice. Combined members are sums of single-bit values, starting from 2.
 */
using Caliburn.Micro;
using System;

namespace SignalStudio.Framework
{
    [Flags]
    public enum MessageBoxOptions
    {
        Ok = 2,
        Cancel = 4,
        Yes = 8,
        No = 16,
        OkCancel = Ok + Cancel,
        YesNo = Yes + No,
        YesNoCancel = Yes + No + Cancel
    }

    public interface IMessageBox : IScreen
    {
        string Message { get; set; }
        MessageBoxOptions Options { get; set; }

        void Ok();
        void Cancel();
        void Yes();
        void No();
        bool WasSelected(MessageBoxOptions option);
    }
}
