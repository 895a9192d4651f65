using System;
using System.ComponentModel.Composition;

namespace SignalStudio
{
    public enum ApplicationState
    {
        Stopped
    }

    /// <summary>
    /// The application: its hardware managers, MATLAB, and the services its models look up.
    /// </summary>
    [Export]
    public class ApplicationBase : ModelBase
    {
        public ApplicationState ApplicationState { get; private set; }

        public Log Log => Get<Log>();

        public MatlabModel MatlabModel { get; private set; }
    }

    /// <summary>
    /// Holds the application's hardware of one kind; one item is Selected.
    /// </summary>
    public class HardwareManager : ModelBase
    {
        public System.Collections.Generic.IEnumerable<HardwareModel> GetItems()
        {
            throw new NotImplementedException();
        }

        public void Select(string displayName)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The instruments the composition found.
    /// </summary>
    public abstract class InstrumentService
    {
        public abstract System.Collections.Generic.IEnumerable<Instrument> Instruments { get; }
    }
}
