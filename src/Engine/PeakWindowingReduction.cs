using System;

namespace SignalStudio.Engine
{
    public partial class PeakWindowingCore
    {
        /// <summary>
        /// Peak windowing in place on dataI/dataQ. Each pass takes the threshold amplitude from
        /// threshold_dB over the mean power of the counted samples (see papr), finds the largest
        /// sample of every run above it, and multiplies the signal by 1 - (1 - A/|x|)·w around it,
        /// w being a Kaiser window of Beta at most max_N samples long; where windows overlap the
        /// smaller factor wins. Passes stop once the PAPR is at the threshold, or after max_iter.
        /// The scratch buffers: dataAbs |x|, c0 clipping factor A/|x|, lchange the reduction at
        /// each run's peak, Count1 the indices above the threshold, T and Loc the peaks from
        /// find_peak, w the window and winfucAns the factor applied. w1 and tempdataIn_I2 are not
        /// needed here.
        /// </summary>
        private static unsafe void Reduing_PAPR(double* dataI, double* dataQ, byte[] rfblank, int lengthFrame, int max_N, double Beta, double threshold_dB, int max_iter, double* dataAbs, double* winfucAns, double* c0, double* w, double* w1, double* lchange, double* tempdataIn_I2, int* Count1, int* T, int* Loc)
        {
            // Kaiser window of odd length 2·half + 1 <= max_N, 1 at its centre.
            int half = (max_N - 1) / 2;
            double i0Beta = Bessel(Beta);
            for (int j = 0; j <= 2 * half; j++)
            {
                double r = (double)(j - half) / half;
                w[j] = Bessel(Beta * Math.Sqrt(1 - r * r)) / i0Beta;
            }

            double average;
            double paprNow = papr(dataI, dataQ, rfblank, lengthFrame, &average);
            for (int iter = 0; iter < max_iter && paprNow > threshold_dB; iter++)
            {
                double limit = Math.Sqrt(average * Math.Pow(10, threshold_dB / 10));

                // Samples above the limit; only counted samples may be peaks.
                int over = 0;
                for (int i = 0; i < lengthFrame; i++)
                {
                    dataAbs[i] = Math.Sqrt(dataI[i] * dataI[i] + dataQ[i] * dataQ[i]);
                    c0[i] = dataAbs[i] > limit ? limit / dataAbs[i] : 1;
                    lchange[i] = 0;
                    T[i] = 0;
                    winfucAns[i] = 1;
                    if (c0[i] < 1 && (rfblank == null || rfblank[i] != 0))
                    {
                        Count1[over++] = i;
                    }
                }

                // One peak per run of consecutive indices: its largest sample. find scans
                // p[left + 1 .. right] and gives 1 for the first of them, i - left + 1 for a later
                // one.
                for (int k = 0; k < over;)
                {
                    int end = k;
                    while (end + 1 < over && Count1[end + 1] == Count1[end] + 1)
                    {
                        end++;
                    }

                    int left = Count1[k] - 1;
                    int peak = left + Math.Max(find(dataAbs, left, Count1[end]) - 1, 1);
                    lchange[peak] = 1 - c0[peak];
                    k = end + 1;
                }

                int peaks;
                find_peak(lchange, T, lengthFrame, Loc, &peaks);

                for (int k = 0; k < peaks; k++)
                {
                    int centre = Loc[k];
                    int from = Math.Max(0, centre - half);
                    int to = Math.Min(lengthFrame - 1, centre + half);
                    for (int i = from; i <= to; i++)
                    {
                        double factor = 1 - lchange[centre] * w[i - centre + half];
                        if (factor < winfucAns[i])
                        {
                            winfucAns[i] = factor;
                        }
                    }
                }

                for (int i = 0; i < lengthFrame; i++)
                {
                    dataI[i] *= winfucAns[i];
                    dataQ[i] *= winfucAns[i];
                }

                paprNow = papr(dataI, dataQ, rfblank, lengthFrame, &average);
            }
        }
    }
}
