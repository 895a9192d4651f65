// Stand-in for the instruments the program drives over SCPI: the signal arithmetic the
// generator and analyzer stand-ins share.
using System;
using System.Collections.Generic;
using MathNet.Numerics.IntegralTransforms;
using Complex = System.Numerics.Complex;

namespace Instruments
{
    /// <summary>
    /// Samples are volts as peak phasors into 50 ohms: |v|² / 100 is the power in watts.
    /// </summary>
    public static class Signal
    {
        public static double ToVolts2(double dbm) => 100 * Math.Pow(10, (dbm - 30) / 10);

        public static double ToDbm(double volts2) => 10 * Math.Log10(Math.Max(volts2, 1e-30) / 100) + 30;

        /// <summary>
        /// One period of a periodic signal at another length: its spectrum cut or padded with
        /// zeros, as a reconstruction filter and an anti-alias filter would.
        /// </summary>
        public static Complex[] Resample(Complex[] x, int length)
        {
            if (length == x.Length)
            {
                return (Complex[])x.Clone();
            }

            var spectrum = (Complex[])x.Clone();
            Fourier.Forward(spectrum, FourierOptions.Matlab);
            var y = new Complex[length];
            int kept = Math.Min(x.Length, length);
            int positive = (kept + 1) / 2;
            double scale = (double)length / x.Length;
            for (int k = 0; k < positive; k++)
            {
                y[k] = spectrum[k] * scale;
            }

            for (int k = 1; k <= kept - positive; k++)
            {
                y[length - k] = spectrum[x.Length - k] * scale;
            }

            Fourier.Inverse(y, FourierOptions.Matlab);
            return y;
        }

        /// <summary>
        /// Power per frequency bin (volts²), bins from -fs/2 upwards in steps of fs / bins: the
        /// mean of the Hann-windowed periodograms of the segments, each zero-padded to the bin
        /// count. The bins add up to the mean power.
        /// </summary>
        public static double[] PowerSpectrum(IEnumerable<Complex[]> segments, int bins)
        {
            var sum = new double[bins];
            int count = 0;
            foreach (var segment in segments)
            {
                int n = Math.Min(segment.Length, bins);
                if (n < 2)
                {
                    continue;
                }

                var buffer = new Complex[bins];
                double w2 = 0;
                for (int i = 0; i < n; i++)
                {
                    double w = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / n);
                    buffer[i] = segment[i] * w;
                    w2 += w * w;
                }

                Fourier.Forward(buffer, FourierOptions.Matlab);
                for (int k = 0; k < bins; k++)
                {
                    double m = buffer[k].Magnitude;
                    sum[(k + bins / 2) % bins] += m * m / (bins * w2);
                }

                count++;
            }

            for (int j = 0; j < bins; j++)
            {
                sum[j] /= Math.Max(count, 1);
            }

            return sum;
        }

        /// <summary>
        /// Frequency of bin j of a spectrum from PowerSpectrum.
        /// </summary>
        public static double BinFrequency(int j, int bins, double fs) => (j - bins / 2) * fs / bins;

        /// <summary>
        /// Power of the bins whose frequency lies within bandwidth / 2 of the offset.
        /// </summary>
        public static double BandPower(double[] spectrum, double fs, double offset, double bandwidth)
        {
            double sum = 0;
            double tolerance = 1e-6 * fs / spectrum.Length;
            for (int j = 0; j < spectrum.Length; j++)
            {
                if (Math.Abs(BinFrequency(j, spectrum.Length, fs) - offset) <= bandwidth / 2 + tolerance)
                {
                    sum += spectrum[j];
                }
            }

            return sum;
        }

        /// <summary>
        /// Adds complex white Gaussian noise of the given mean power (volts²).
        /// </summary>
        public static void AddNoise(Complex[] x, double power, Random random)
        {
            double sigma = Math.Sqrt(power / 2);
            for (int i = 0; i < x.Length; i++)
            {
                double r = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble()));
                double phase = 2 * Math.PI * random.NextDouble();
                x[i] += new Complex(sigma * r * Math.Cos(phase), sigma * r * Math.Sin(phase));
            }
        }
    }
}
