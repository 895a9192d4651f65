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

        public bool OutputEnabled
        {
            set { Send(":OUTPut:STATe " + OnOff(value)); }
        }

        /// <summary>
        /// Makes a waveform in the generator's memory the arbitrary waveform.
        /// </summary>
        public void SelectWaveform(string name)
        {
            Send(":SOURce:FUNCtion:ARBitrary \"" + name + "\"");
        }

        /// <summary>
        /// Switches the output function to the selected arbitrary waveform.
        /// </summary>
        public void PlayArbitrary()
        {
            Send(":SOURce:FUNCtion ARB");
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
