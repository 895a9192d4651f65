using System;

namespace SignalStudio
{
    /// <summary>
    /// Captures an IQ waveform with the connection's analyzer: sets it up from the constructor's
    /// values, ranges it, and reads NumberOfSamples samples (captureLength unless changed) into
    /// Output, in volts.
    /// </summary>
    public class WaveformCapture : EngineBase
    {
        private readonly double frequency;
        private readonly SATriggerSource triggerSource;
        private readonly double triggerDelay;
        private readonly double sampleRate;
        private readonly AutoManual refPowerMode;
        private readonly int refPower;
        private readonly bool mirrorSpectrumEnabled;
        private readonly bool fastCaptureEnabled;
        private readonly double triggerLevel;

        /// <summary>
        /// triggerDelay in seconds, triggerLevel in volts (external triggers only), refPower the
        /// range in dBm when refPowerMode is Manual.
        /// </summary>
        public WaveformCapture(IServiceProvider app, double frequency, SATriggerSource triggerSource, double triggerDelay,
            double sampleRate, AutoManual refPowerMode, int refPower, int captureLength, bool mirrorSpectrumEnabled,
            bool fastCaptureEnabled, double triggerLevel)
            : base(app)
        {
            this.frequency = frequency;
            this.triggerSource = triggerSource;
            this.triggerDelay = triggerDelay;
            this.sampleRate = sampleRate;
            this.refPowerMode = refPowerMode;
            this.refPower = refPower;
            this.mirrorSpectrumEnabled = mirrorSpectrumEnabled;
            this.fastCaptureEnabled = fastCaptureEnabled;
            this.triggerLevel = triggerLevel;
            NumberOfSamples = captureLength;
        }

        public int NumberOfSamples { get; set; }

        public Complex[] Output { get; private set; }

        /// <summary>
        /// Auto ranging measures at most 200000 samples. A mirrored spectrum is undone by
        /// conjugating the samples.
        /// </summary>
        public override void Run(Connection connection = null)
        {
            var sa = connection.SA;
            sa.ConfigIQWaveform();
            sa.ConfigureCapture(frequency, triggerSource, triggerDelay, triggerLevel);

            if (refPowerMode == AutoManual.Auto)
            {
                sa.AutoRange(sampleRate, Math.Min(NumberOfSamples, 200000));
            }
            else
            {
                sa.AdjustRange(refPower);
            }

            var iq = sa.ReadIQ(sampleRate, NumberOfSamples, fastCaptureEnabled);
            if (mirrorSpectrumEnabled)
            {
                for (int i = 0; i < iq.Length; i++)
                {
                    iq[i].Imaginary = -iq[i].Imaginary;
                }
            }

            Output = iq;
        }
    }
}
