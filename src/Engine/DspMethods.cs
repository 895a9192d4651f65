using System;

namespace SignalStudio.Engine
{
    public static class DspMethods
    {
        /// <summary>
        /// Band-limited resampling of one period of a periodic waveform to dst.Length samples over
        /// the same time, in the frequency domain: the DFT bins within normalizedBandwidth / 2 of
        /// the source rate, and below both Nyquist frequencies, are kept and the rest are zero.
        /// </summary>
        public static void Resample(Complex[] src, Complex[] dst, double normalizedBandwidth)
        {
            int n = src.Length, m = dst.Length;
            var dft = new Dft();
            var x = new Complex[n];
            dft.ForwardDFT(src, x, n);

            // Bin k is k cycles per period at both rates.
            int kmax = Math.Min((int)Math.Floor(normalizedBandwidth * n / 2), (Math.Min(n, m) - 1) / 2);
            var y = new Complex[m];
            double scale = (double)m / n;
            for (int k = -kmax; k <= kmax; k++)
            {
                y[(k + m) % m] = x[(k + n) % n] * scale;
            }

            dft.InverseDFT(y, dst, m);
        }

        /// <summary>
        /// Each destination sample takes the marker byte of the source sample that holds at its
        /// time: dst[i] = src[floor(i * src.Length / dst.Length)].
        /// </summary>
        public static void ResampleMarkers(byte[] src, byte[] dst)
        {
            for (int i = 0; i < dst.Length; i++)
            {
                dst[i] = src[(long)i * src.Length / dst.Length];
            }
        }
    }
}
