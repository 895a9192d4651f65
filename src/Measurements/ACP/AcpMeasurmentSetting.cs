/*
 * Groups the settings an ACP measurement run carries: signal analyzer and waveform settings, an
 * instrument state register, fast-power and auto-range flags, carrier spacing, bandwidths,
 * frequency offset, adjacent channel count, AcpSettings and an averaging count. Each value sits
 * behind a plain get/set property with no validation, so callers can store any value, including
 * null objects.
 */
namespace SignalStudio.Measurements.ACP
{
    public class AcpMeasurmentSetting
    {
        #region memebers
        private SignalAnalyzerSettings m_SignalAnalyzer = new SignalAnalyzerSettings();
        private WaveformSettings m_WaveformSettings = new WaveformSettings();
        /// <summary>
        /// Unlike the other object members, this one has no initializer, so SignalAnalyzerState is
        /// null until a caller assigns it.
        /// </summary>
        private InstrumentStateRegister m_SignalAnalyzerState;
        private bool m_FastPowerState = false;
        private bool m_DoAutoRange = true;

        /// <summary>
        /// Spacing, noise bandwidth, integration bandwidth and frequency offset all default to the
        /// same 5.0e6.
        /// </summary>
        private double m_CarrierSpacing = 5.0e6;
        private double m_MeasureNoiseBandwidth = 5.0e6;
        private double m_IntegBW = 5.0e6;
        private double m_FreqOffset = 5.0e6;
        private int m_AdjacentChannelCount = 1;
        #endregion

        #region interface
        public SignalAnalyzerSettings SignalAnalyzer { get { return m_SignalAnalyzer; } set { m_SignalAnalyzer = value; } }
        public WaveformSettings WaveformSettings { get { return m_WaveformSettings; } set { m_WaveformSettings = value; } }
        public InstrumentStateRegister SignalAnalyzerState { get { return m_SignalAnalyzerState; } set { m_SignalAnalyzerState = value; } }
        public bool FastPowerState { get { return m_FastPowerState; } set { m_FastPowerState = value; } }
        public bool DoAutoRange { get { return m_DoAutoRange; } set { m_DoAutoRange = value; } }

        public double CarrierSpacing { get { return m_CarrierSpacing; } set { m_CarrierSpacing = value; } }
        public double MeasureNoiseBandwidth { get { return m_MeasureNoiseBandwidth; } set { m_MeasureNoiseBandwidth = value; } }
        public double IntegBW { get { return m_IntegBW; } set { m_IntegBW = value; } }
        public double FreqOffset { get { return m_FreqOffset; } set { m_FreqOffset = value; } }
        public int AdjacentChannelCount { get { return m_AdjacentChannelCount; } set { m_AdjacentChannelCount = value; } }
        public AcpSettings AcpSettings { get { return m_AcpSettings; } set { m_AcpSettings = value; } }
        #endregion
        public int AvgCount { get { return avgCount; } set{  avgCount=value ;} }
        /// <summary>
        /// The averaging count defaults to 10.
        /// </summary>
        private int avgCount = 10;
        /// <summary>
        /// Declared after the property that exposes it, which C# allows; a new AcpSettings exists
        /// from construction.
        /// </summary>
        private AcpSettings m_AcpSettings = new AcpSettings();

        public AcpMeasurmentSetting() { }
    }
}
