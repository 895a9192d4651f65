using System;

namespace SignalStudio.Engine
{
    public class PeakWindowingAlgNew
    {
        double m_TargetPAPR;
        double m_Beta;
        int m_WindowLength;
        int m_IterationNumber;
        int m_FrameLength;

        double[] m_DataInI;
        double[] m_DataInQ;
        byte[] m_RfBlanking;

        double[] m_DataOutI;
        double[] m_DataOutQ;

        Complex[] m_OutputV;

        public PeakWindowingAlgNew()
        {
            m_FrameLength = -1;
            m_TargetPAPR = 0.0;
            m_Beta = 0.0;
            m_WindowLength = 0;
            m_IterationNumber = 0;
        }

        public PeakWindowingAlgNew(double thresholdDb, double beta, int windowLength, int iterateionNum)
        {
 
            m_TargetPAPR = thresholdDb;
            m_Beta = beta;
            m_WindowLength = windowLength;
            m_IterationNumber = iterateionNum;
            m_FrameLength = -1;
        }

        public void Initialize(double thresholdDb, double beta, int windowLength, int iterateionNum, int frameLength)
        {
            m_TargetPAPR = thresholdDb;
            m_Beta = beta;
            m_WindowLength = windowLength;
            m_IterationNumber = iterateionNum;
            m_FrameLength = frameLength;
        }

        public Complex[] Run(Complex[] inputV, byte[] rfblanking)
        {
            if (inputV == null || inputV.Length < 1)
            {
                throw new ArgumentNullException();
            }

            int length = inputV.Length;
            // A signal shorter than the frame shrinks the frame to its length, and the smaller
            // value stays for later calls; frame 4096 with 1000 samples gives one frame of 1000.
            if (length < m_FrameLength)
            {
                m_FrameLength = length;
            }

            if (m_DataInI == null || m_DataInI.Length != m_FrameLength)
            {
                m_DataInI = new double[m_FrameLength];
            }
            if (m_DataInQ == null || m_DataInQ.Length != m_FrameLength)
            {
                m_DataInQ = new double[m_FrameLength];
            }
            // The mask buffer is only kept when a mask is given.
            if (rfblanking != null && (m_RfBlanking == null || m_RfBlanking.Length != m_FrameLength))
            {
                m_RfBlanking = new byte[m_FrameLength];
            }

            if (m_DataOutI == null || m_DataOutI.Length != m_FrameLength)
            {
                m_DataOutI = new double[m_FrameLength];
            }
            if (m_DataOutQ == null || m_DataOutQ.Length != m_FrameLength)
            {
                m_DataOutQ = new double[m_FrameLength];
            }

            if (m_OutputV == null || m_OutputV.Length != length)
            {
                m_OutputV = new Complex[length];
            }

            string errMsg;
            // Example: 10000 samples with frame 4096 give ceiling(2.44) = 3 frames.
            int frameNum = (int)Math.Ceiling((double)length / m_FrameLength);
            int ptr = 0;
            for (int i = 0; i < frameNum; i++)
            {
                ptr = i * m_FrameLength;

                for (int j = 0; j < m_FrameLength; j++)
                {
                    // The modulo wraps the last frame to the start of the input, so the third
                    // frame's positions 10000 to 12287 are read from indices 0 to 2287.
                    m_DataInI[j] = inputV[(ptr + j) % length].Real;
                    m_DataInQ[j] = inputV[(ptr + j) % length].Imaginary;
                    if (rfblanking != null)
                    {
                        m_RfBlanking[j] = rfblanking[(ptr + j) % length];
                    }
                }

                // Each frame is processed on its own; CFR_SAS reports a bad parameter, including a
                // frame under 100 samples, through errMsg instead of throwing.
                PeakWindowingCore.CFR_SAS(out errMsg,
                    m_DataOutI, m_DataOutQ,
                    m_DataInI, m_DataInQ,
                    rfblanking == null ? null : m_RfBlanking,
                    m_FrameLength,
                    m_TargetPAPR,
                    m_Beta,
                    m_WindowLength,
                    m_IterationNumber);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    // Frames already processed stay written in m_OutputV when this throws.
                    throw new ArgumentException(errMsg.TrimEnd('\n'));
                }
       
                for (int j = 0; j < m_FrameLength; j++)
                {
                    // Wrapped samples are dropped, so only the first 1808 outputs of that third
                    // frame are kept.
                    if (ptr + j >= length)
                    {
                        break;
                    }

                    m_OutputV[ptr + j].Real = m_DataOutI[j];
                    m_OutputV[ptr + j].Imaginary = m_DataOutQ[j];
                }

            }

            return m_OutputV;

        }
    }
}
