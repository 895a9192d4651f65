/*
 * Places a burst of input samples between zero-valued padding. t1, t2 and t3 are multiplied by
 * Input.SampleRate to give a leading gap, the burst length and a trailing gap in samples. The IQ
 * and marker arrays are rebuilt at that total length, and the header, sample rate and feature are
 * carried over from Input.
 */
using System;

namespace SignalStudio.Engine
{
    public class BurstShapeMasking : EngineBase
    {
        protected double t1;
        protected double t2;
        protected double t3;
        protected double t4;

        /// <summary>
        /// Input signal
        /// </summary>
        public SmallWaveform64 Input
        {
            get;
            set;
        }

        /// <summary>
        /// Output signal
        /// </summary>
        public SmallWaveform64 Output
        {
            get;
            set;
        }

        public BurstShapeMasking(double _t1, double _t2, double _t3, double _t4)
        {
            this.t1 = _t1;
            this.t2 = _t2;
            this.t3 = _t3;
            this.t4 = _t4;
        }

        public override void Run(SignalStudio.Connection connection = null)
        {
            // With t1, t3 and t4 all zero, Output is the same object as Input and nothing is
            // rebuilt.
            if (t1 == 0 && t3 == 0 && t4 == 0)
            {
                Output = Input;
                return;
            }

            var inputV = Input.IQArray();
            var inputM = Input.MarkerArray();

            // Each count is the floor of time × SampleRate; for example, 0.0125 at 1000 gives 12.
            int burstStart = (int)Math.Floor(t1 * Input.SampleRate);
            int burstLen = (int)Math.Floor(t2 * Input.SampleRate);
            int NSig = (int)Math.Floor(t3 * Input.SampleRate);
            int NZero = (int)Math.Floor(t4 * Input.SampleRate);

            // Length is burstStart + burstLen + NSig. The burst copies input samples 0 to burstLen
            // - 1, so Input must hold at least burstLen samples.
            var outputV = new Complex[burstLen + burstStart + NSig];

            for (int i = 0; i < burstStart; i++)
            {
                outputV[i].Real = 0;
                outputV[i].Imaginary = 0;
            }
            for (int i = burstStart; i < burstStart + burstLen; i++)
            {
                outputV[i].Real = inputV[i - burstStart].Real;
                outputV[i].Imaginary = inputV[i - burstStart].Imaginary;
            }
            for (int i = burstStart + burstLen; i < burstStart + burstLen + NSig; i++)
            {
                outputV[i].Real = 0;
                outputV[i].Imaginary = 0;
            }

            var outputM = new Byte[burstLen + burstStart + NSig];
            int j = 0;
            // In both padding regions, SetBits is called with 1 for marker index 1 and with 0 for
            // indexes 0, 2 and 3.
            outputM.SetBits(j, 0, burstStart, 0);
            outputM.SetBits(j, burstStart + burstLen, NSig, 0);
            j = 1;
            outputM.SetBits(j, 0, burstStart, 1);
            outputM.SetBits(j, burstStart + burstLen, NSig, 1);
            j = 2;
            outputM.SetBits(j, 0, burstStart, 0);
            outputM.SetBits(j, burstStart + burstLen, NSig, 0);
            j = 3;
            outputM.SetBits(j, 0, burstStart, 0);
            outputM.SetBits(j, burstStart + burstLen, NSig, 0);

            for (int i = burstStart; i < burstStart + burstLen; i++)
            {
                // Inside the burst, each marker byte is copied whole from the input.
                outputM[i] = inputM[i - burstStart];
            }

            this.Output = new SmallWaveform64(outputV, outputM);
            this.Output.CopyHeaderFrom(Input);
            this.Output.SampleRate = Input.SampleRate;
            this.Output.Feature = Input.Feature;
        }
    }
}
