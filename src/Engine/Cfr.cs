/*
 * Base step for crest factor reduction engines. Run builds a per-sample 0/1 blanking marker from
 * one bit of the input's marker bytes, measures PAPR and average of the input with it, resets the
 * after-CFR figures and EVM delta to -100, and passes Input through as Output. Subclasses call
 * base.Run first, then reuse m_RfBlankingMarker and overwrite Output and the after figures.
 */
using System;

namespace SignalStudio.Engine
{
    public class Cfr : EngineBase
    {
        public SmallWaveform64 Input { get; set; }
        public SmallWaveform64 Output { get; protected set; }
        /// <summary>
        /// One entry per marker byte, set to 1 where the selected marker bit is set; it is passed
        /// to the PAPR measurement and to the subclass algorithms.
        /// </summary>
        protected byte[] m_RfBlankingMarker;

        /// <summary>
        /// -100 means not measured; Run resets it and subclasses overwrite it.
        /// </summary>
        protected double m_DeltaEvm = -100;

        public double DeltaEvm
        {
            get { return m_DeltaEvm; }
            set { m_DeltaEvm = value; }
        }

        protected double m_AverageBeforeCFR = -100;

        public double AverageBeforeCFR
        {
            get { return m_AverageBeforeCFR; }
            set { m_AverageBeforeCFR = value; }
        }

        protected double m_PaprBeforeCFR = -100;

        public double PaprBeforeCFR
        {
            get { return m_PaprBeforeCFR; }
            set { m_PaprBeforeCFR = value; }
        }

        protected double m_AverageAfterCFR = -100;

        public double AverageAfterCFR
        {
            get { return m_AverageAfterCFR; }
            set { m_AverageAfterCFR = value; }
        }

        protected double m_PaprAfterCFR = -100;

        public double PaprAfterCFR
        {
            get { return m_PaprAfterCFR; }
            set { m_PaprAfterCFR = value; }
        }

        public override void Run(Connection connection = null)
        {
            m_RfBlankingMarker = new byte[Input.MarkerArray().Length];
            Array.Clear(m_RfBlankingMarker, 0, m_RfBlankingMarker.Length);

            // MarkerRoutingPulse is 1-based: a value of 2 gives index 1, so a marker byte of 0b10
            // marks its sample. A value below 1 gives a negative index, and then every sample is
            // marked.
            int markerIndex = (int)Input.MarkerRoutingPulse - 1;
            byte[] markerArray = Input.MarkerArray();
            if (markerIndex >= 0)
            {
                for (int i = 0; i < markerArray.Length; i++)
                {
                    if (((markerArray[i] >> markerIndex) & 0x1) > 0)
                    {
                        m_RfBlankingMarker[i] = 1;
                    }
                }
            }
            else
            {
                for (int i = 0; i < markerArray.Length; i++)
                {
                    m_RfBlankingMarker[i] = 1;
                }
            }
            StaticMethods.CalculatePAPR(Input.IQArray(), m_RfBlankingMarker, out m_PaprBeforeCFR, out m_AverageBeforeCFR);

            m_DeltaEvm = -100;
            m_AverageAfterCFR = -100;
            m_PaprAfterCFR = -100;
            
            Output = Input;
        }
    }
}
