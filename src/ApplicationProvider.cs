/*
 * Supplies the shared ApplicationManager through MEF as one shared IApplicationProvider instance,
 * registers an optional InstrumentService with the manager, and resets the manager at
 * construction.
 */
using System.ComponentModel.Composition;
using MathNet.Numerics.Data.Matlab;
using SignalStudio.Engine;
using Caliburn.Micro;

namespace SignalStudio
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IApplicationProvider))]
    public class ApplicationProvider: IApplicationProvider
    {
        public ApplicationManager ApplicationManager
        {
            get;
            private set;
        }

        public ApplicationProvider()
        { }

        [ImportingConstructor]
        public ApplicationProvider(ApplicationManager applicatonManager, InstrumentService instrumentService = null)
        {
            ApplicationManager = applicatonManager;

            if (instrumentService != null)
            {
                applicatonManager.AddService(typeof(InstrumentService), instrumentService);
            }

            // Reset is called after the optional AddService call, so it runs with the instrument
            // service already registered when one was passed.
            applicatonManager.Reset();
        }
    }
}
