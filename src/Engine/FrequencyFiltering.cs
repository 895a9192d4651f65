/*
 * Filters a complex signal in the frequency domain. Run takes a forward DFT, shifts it, multiplies
 * each bin by a real mask, undoes the shift and takes the inverse DFT. The mask comes from
 * BuildFilter, which draws straight lines between the FrequencyFilterPoint entries. It is cached
 * until a signal of a different length arrives.
 */
using System;
using System.Collections.Generic;

namespace SignalStudio.Engine
{
    public class FrequencyFiltering
    {
        private double m_Fs;
        private List<FrequencyFilterPoint> m_FilterMask;
        private double[] m_Filter;

        public FrequencyFiltering(List<FrequencyFilterPoint> filterMask, double fs)
        {
            m_Fs = fs;
            m_FilterMask = filterMask;
        }

        public Complex[] Run(Complex[] input)
        {
            int N = input.Length;
            Complex[] output = new Complex[N];
            Dft dft = new Dft();

            Complex[] x = new Complex[N];
            dft.ForwardDFT(input, x, N);
            Complex[] xShift = Dft.DftShift(x);

            if (m_Filter == null || m_Filter.Length != N)
            {
                m_Filter = BuildFilter(N);
            }

            for (int i = 0; i < N; i++)
                xShift[i] *= m_Filter[i];

            // Undoes the shift, as MATLAB's ifftshift: bin i comes back from N / 2 bins on.
            Complex[] xIShift = xShift.Range(N / 2, N / 2 + N - 1, true);
            dft.InverseDFT(xIShift, output, N);

            return output;
        }

        private double[] BuildFilter(int length)
        {
            int filterFrom = 0;
            double amlitudeFrom = 0.0;
            int filterTo = 0;
            double amplitudeTo = 0.0;
            double delta = 0.0;
            double[] filter = new double[length];
            double sum = 0;

            for (int i = 0; i < m_FilterMask.Count; i++)
            {
                // Frequency + 0.5 scaled by length gives the end bin, so -0.5 maps to bin 0 and
                // 0.5 to the end. Points must rise in Frequency, because a point not past the
                // previous bin adds no bins. Ramps start from amplitude 0 at bin 0, and bins past
                // the last point stay 0.
                filterTo = (int)Math.Floor((m_FilterMask[i].Frequency + (0.5)) * length);
                amplitudeTo = m_FilterMask[i].Amplitude;

                delta = (amplitudeTo - amlitudeFrom) / (filterTo - filterFrom);

                for (int j = filterFrom; j < filterTo; j++)
                {
                    filter[j] = (j - filterFrom) * delta + amlitudeFrom;

                    sum += filter[j];
                }

                amlitudeFrom = amplitudeTo;
                filterFrom = filterTo;
            }

            // Divides by the mean so the mask averages 1. For example, length 8 with points
            // (-0.25, 1) and (0.25, 1) gives 0, 0.5, 1, 1, 1, 1, 0, 0, whose mean is 0.5625.
            sum /= length;
            if (sum != 0)
            {
                for (int i = 0; i < length; i++)
                {
                    filter[i] /= sum;
                }
            }

            return filter;
        }
    }

    public class FrequencyFilterPoint
    { 
        public double Frequency
        {
            get;
            set;
        }

        public double Amplitude
        {
            get;
            set;
        }

        public FrequencyFilterPoint()
        {
            Frequency = 0.0;
            Amplitude = 0.0;
        }

        public FrequencyFilterPoint(double freq, double amplitude)
        {
            Frequency = freq;
            Amplitude = amplitude;
        }
    }
}
