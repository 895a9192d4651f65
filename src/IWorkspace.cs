/*
 * Named workspace contract with default flag, integer Sequence, content screen, owning application
 * and Reset.
 */
using Caliburn.Micro;

namespace SignalStudio
{
    public interface IWorkspace : IHaveDisplayName
    {
        bool IsDefault { get; }
        int Sequence { get; }
        IScreen Content { get; }
        ApplicationBase Application { get; }
        void Reset();
    }
}
