namespace SignalStudio
{
    /// <summary>
    /// The arbitrary waveform generator's driver.
    /// </summary>
    public class ArbitraryWaveformGenerator : Instrument
    {
        public ArbitraryWaveformGenerator(string address)
            : base(address)
        {
        }

        protected ArbitraryWaveformGenerator()
        {
        }
    }

    /// <summary>
    /// The envelope generator's driver: an arbitrary waveform generator that plays the envelope
    /// of the generator's IQ waveform.
    /// </summary>
    public class EnvelopeSignalGenerator : ArbitraryWaveformGenerator
    {
        public EnvelopeSignalGenerator()
        {
        }

        public EnvelopeSignalGenerator(string address)
            : base(address)
        {
        }
    }
}
