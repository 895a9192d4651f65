/*
 * Holds signal analyzer settings: frequency, reference level offset, trigger source and delay,
 * reference power and sample rate. The default constructor keeps the initializers: 1.0e9
 * frequency, 10 reference power, 20.0e6 sample rate, and zero offset and delay. The six-argument
 * constructor assigns each value through its property without checks.
 */
namespace SignalStudio.Measurements
{
    public class SignalAnalyzerSettings
    {
        #region Members
        private double m_Frequency = 1.0e9;
        private double m_RefLevelOffset = 0.0;
        /// <summary>
        /// Without an initializer, TriggerSource holds the enum's zero value and TriggerDelay holds
        /// 0.0.
        /// </summary>
        private SATriggerSource m_TriggerSource;
        private double m_TriggerDelay;
        private int m_RefPower = 10;
        private double m_SampleRate = 20.0e6;
        #endregion

        #region Public Properties
        public double Frequency { get { return m_Frequency; } set { m_Frequency = value; } }
        public double RefLevelOffset
        {
            get { return m_RefLevelOffset; }
            set { m_RefLevelOffset = value; }
        }
        
        public SATriggerSource TriggerSource
        {
            get { return m_TriggerSource; }
            set { m_TriggerSource = value; }
        }

        public double TriggerDelay
        {
            get { return m_TriggerDelay; }
            set { m_TriggerDelay = value; }
        }

        public int RefPower { get { return m_RefPower; } set { m_RefPower = value; } }
        /// <summary>
        /// SampleRate is protected, so outside code can set it only through the six-argument
        /// constructor or from a derived class.
        /// </summary>
        protected double SampleRate { get { return m_SampleRate; } set { m_SampleRate = value; } }
        #endregion

        #region Constructors

        public SignalAnalyzerSettings()
        {
        }

        public SignalAnalyzerSettings(double freq, int refPow, SATriggerSource triggerSrc, double triggerDelay, double sampleRate, double refLevel)
        {
            Frequency = freq;
            // The refLevel argument, last in the signature, is stored as RefLevelOffset.
            RefLevelOffset = refLevel;
            TriggerSource = triggerSrc;
            TriggerDelay = triggerDelay;
            RefPower = refPow;
            SampleRate = sampleRate;
        }
        #endregion
    }
}
