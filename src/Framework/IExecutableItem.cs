/*
 * Internal contract letting callers ask an item to raise its can-execute notification.
 */
namespace SignalStudio.Framework
{
    internal interface IExecutableItem
    {
        void RaiseCanExecuteChanged();
    }
}
