/*
 * Contract exposing a single read-only ApplicationManager instance.
 */
namespace SignalStudio
{
    public interface IApplicationProvider
    {
        ApplicationManager ApplicationManager { get; }
    }
}
