/*
 * Carries waveform options for the ACP measurement: a burst flag, the ungated FFT interval and a
 * duty ratio. The default constructor keeps the field initializers (no burst, a 10.0e-3 interval,
 * a ratio of 1.0). The three-argument constructor overwrites all three at once without range
 * checks.
 */
namespace SignalStudio.Measurements.ACP
{
    public class WaveformSettings
    {
        /// <summary>
        /// The fields are protected so derived classes can read or change them without going
        /// through the properties.
        /// </summary>
        protected bool m_BurstShapeMask = false; // default set as no burst
        protected double m_TimeInterval = 10.0e-3; // ungated fft interval when burst is selected
        protected double m_DutyRatio = 1.0;

        #region Public Properties
        public bool BurstShapeMask
        {
            get
            {
                return m_BurstShapeMask;
            }

            set
            {
                m_BurstShapeMask = value;
            }
        }

        public double TimeInterval
        {
            get
            {
                return m_TimeInterval;
            }

            set
            {
                m_TimeInterval = value;
            }
        }

        public double DutyRatio
        {
            get
            {
                return m_DutyRatio;
            }

            set
            {
                m_DutyRatio = value;
            }
        }
        #endregion // Public Properties

        #region Constructor
        public WaveformSettings() { }

        public WaveformSettings(bool bBurst, double timeInterval, double dutyRatio)
        {
            m_BurstShapeMask = bBurst;
            m_TimeInterval = timeInterval;
            m_DutyRatio = dutyRatio;
        }
        #endregion
    }
}
