/*
 * Supplies InstrumentService with every Instrument export MEF finds; the exports are injected once
 * through the importing constructor and returned unchanged by Instruments.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SignalStudio.Framework.Shell
{
    [Export(typeof(InstrumentService))]
    public class MefInstrumentService : InstrumentService
    {
        IEnumerable<Instrument> instruments;

        [ImportingConstructor]
        public MefInstrumentService([ImportMany] IEnumerable<Instrument> instruments)
        {
            this.instruments = instruments;
        }

        public override IEnumerable<Instrument> Instruments
        {
            get
            {
                return instruments;
            }
        }
    }
}
