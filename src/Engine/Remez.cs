using System;
using System.Collections.Generic;
using System.Linq;

namespace SignalStudio.Engine
{
    /// <summary>
    /// Parks-McClellan design of a linear-phase FIR filter: the Remez exchange on a dense frequency
    /// grid, each trial response found by barycentric Lagrange interpolation, then the equiripple
    /// response sampled back to symmetric taps.
    /// </summary>
    public static class Remez
    {
        private const int GridDensity = 16;
        private const int MaxIterations = 100;
        private const double Tolerance = 1e-4;

        /// <summary>
        /// Fills h with numtaps symmetric taps. bands holds numband pairs of edges in cycles per
        /// sample, rising from 0 to 0.5; des and weight hold one value per band. Only type 1 (band
        /// pass, low pass) is designed. Throws InvalidOperationException when the exchange does
        /// not converge.
        /// </summary>
        public static void remez(double[] h, int numtaps, int numband, double[] bands, double[] des, double[] weight, int type)
        {
            if (type != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(type));
            }

            for (int i = 0; i < 2 * numband; i++)
            {
                if (bands[i] < 0 || bands[i] > 0.5 || (i > 0 && bands[i] < bands[i - 1]))
                {
                    throw new ArgumentException("Band edges must rise from 0 to 0.5.", nameof(bands));
                }
            }

            // An even length has a zero at 0.5: its response is cos(pi f) times a cosine series, so
            // the series is fitted to des / cos(pi f) with weight * cos(pi f).
            bool odd = numtaps % 2 == 1;
            int terms = (numtaps + 1) / 2;
            int r = terms + 1;

            var f = new List<double>();
            var d = new List<double>();
            var w = new List<double>();
            // GridDensity points per term over the bands together, so narrow bands still hold
            // enough of them.
            double width = 0;
            for (int b = 0; b < numband; b++)
            {
                width += bands[2 * b + 1] - bands[2 * b];
            }

            double step = width / (GridDensity * terms);
            for (int b = 0; b < numband; b++)
            {
                double lo = bands[2 * b], hi = odd ? bands[2 * b + 1] : Math.Min(bands[2 * b + 1], 0.5 - step);
                int n = (int)Math.Ceiling((hi - lo) / step);
                for (int j = 0; j <= n; j++)
                {
                    double fj = n == 0 ? lo : lo + (hi - lo) * j / n;
                    if (f.Count > 0 && fj <= f[f.Count - 1])
                    {
                        continue;
                    }

                    double q = odd ? 1 : Math.Cos(Math.PI * fj);
                    f.Add(fj);
                    d.Add(des[b] / q);
                    w.Add(weight[b] * q);
                }
            }

            int g = f.Count;
            if (g < r)
            {
                throw new InvalidOperationException("The bands hold too few frequencies for " + numtaps + " taps.");
            }

            var x = new double[g];
            for (int i = 0; i < g; i++)
            {
                x[i] = Math.Cos(2 * Math.PI * f[i]);
            }

            var ext = new int[r];
            for (int k = 0; k < r; k++)
            {
                ext[k] = (int)((long)k * (g - 1) / (r - 1));
            }

            var e = new double[g];
            var xe = new double[r];
            var c = new double[r];
            double[] bw = null;
            bool converged = false;
            for (int iteration = 0; iteration < MaxIterations && !converged; iteration++)
            {
                for (int k = 0; k < r; k++)
                {
                    xe[k] = x[ext[k]];
                }

                // The levelled error delta makes the weighted error alternate at the r points.
                double[] aw = BarycentricWeights(xe);
                double num = 0, den = 0;
                for (int k = 0; k < r; k++)
                {
                    num += aw[k] * d[ext[k]];
                    den += aw[k] * (k % 2 == 0 ? 1 : -1) / w[ext[k]];
                }

                double delta = num / den;
                for (int k = 0; k < r; k++)
                {
                    c[k] = d[ext[k]] - (k % 2 == 0 ? 1 : -1) * delta / w[ext[k]];
                }

                // The polynomial has r - 1 coefficients, so the first r - 1 points fix it; leaving
                // out the last point multiplies each weight by x_k - x_last.
                bw = new double[r - 1];
                for (int k = 0; k < r - 1; k++)
                {
                    bw[k] = aw[k] * (xe[k] - xe[r - 1]);
                }

                for (int i = 0; i < g; i++)
                {
                    e[i] = w[i] * (d[i] - Interpolate(x[i], xe, bw, c, r - 1));
                }

                ext = FindExtremals(e, r);
                double max = 0, min = double.MaxValue;
                foreach (int i in ext)
                {
                    max = Math.Max(max, Math.Abs(e[i]));
                    min = Math.Min(min, Math.Abs(e[i]));
                }

                converged = max - min <= Tolerance * max;
            }

            if (!converged)
            {
                throw new InvalidOperationException("The Remez exchange did not converge in " + MaxIterations + " iterations.");
            }

            // Frequency sampling: A at m / numtaps, then the inverse DFT of the real, symmetric
            // spectrum centred on the middle tap.
            int half = (numtaps - 1) / 2;
            var a = new double[half + 1];
            for (int m = 0; m <= half; m++)
            {
                double fm = (double)m / numtaps;
                double q = odd ? 1 : Math.Cos(Math.PI * fm);
                a[m] = q * Interpolate(Math.Cos(2 * Math.PI * fm), xe, bw, c, r - 1);
            }

            for (int n = 0; n < numtaps; n++)
            {
                double sum = a[0], t = n - (numtaps - 1) / 2.0;
                for (int m = 1; m <= half; m++)
                {
                    sum += 2 * a[m] * Math.Cos(2 * Math.PI * m * t / numtaps);
                }

                h[n] = sum / numtaps;
            }
        }

        /// <summary>
        /// Barycentric weights 1 / prod(x_k - x_j) of the points, scaled to a largest
        /// magnitude of 1 (their common scale cancels); kept in logarithms so long products
        /// neither overflow nor underflow.
        /// </summary>
        private static double[] BarycentricWeights(double[] xs)
        {
            int n = xs.Length;
            var logs = new double[n];
            var signs = new int[n];
            for (int k = 0; k < n; k++)
            {
                signs[k] = 1;
            }

            for (int k = 0; k < n; k++)
            {
                for (int j = k + 1; j < n; j++)
                {
                    double diff = xs[k] - xs[j];
                    double log = Math.Log(Math.Abs(diff));
                    logs[k] -= log;
                    logs[j] -= log;
                    signs[diff < 0 ? k : j] *= -1;
                }
            }

            double top = logs.Max();
            var weights = new double[n];
            for (int k = 0; k < n; k++)
            {
                weights[k] = signs[k] * Math.Exp(logs[k] - top);
            }

            return weights;
        }

        private static double Interpolate(double xv, double[] xs, double[] weights, double[] values, int n)
        {
            double num = 0, den = 0;
            for (int k = 0; k < n; k++)
            {
                double diff = xv - xs[k];
                if (diff == 0)
                {
                    return values[k];
                }

                double t = weights[k] / diff;
                num += t * values[k];
                den += t;
            }

            return num / den;
        }

        /// <summary>
        /// The r grid indices of the new reference: local extremes of the error, one per run of
        /// equal sign (the largest), then the smallest dropped until r remain.
        /// </summary>
        private static int[] FindExtremals(double[] e, int r)
        {
            int g = e.Length;
            var found = new List<int>();
            for (int i = 0; i < g; i++)
            {
                double v = e[i];
                bool left = i == 0 || (v > 0 ? v >= e[i - 1] : v <= e[i - 1]);
                bool right = i == g - 1 || (v > 0 ? v > e[i + 1] : v < e[i + 1]);
                if (v != 0 && left && right)
                {
                    found.Add(i);
                }
            }

            while (true)
            {
                var alternating = new List<int>();
                foreach (int i in found)
                {
                    int last = alternating.Count - 1;
                    if (last >= 0 && Math.Sign(e[alternating[last]]) == Math.Sign(e[i]))
                    {
                        if (Math.Abs(e[i]) > Math.Abs(e[alternating[last]]))
                        {
                            alternating[last] = i;
                        }
                    }
                    else
                    {
                        alternating.Add(i);
                    }
                }

                found = alternating;
                if (found.Count <= r)
                {
                    break;
                }

                // One too many: drop the smaller end, which keeps the alternation. Otherwise drop
                // the smallest, and the next pass merges its two neighbours of equal sign.
                int drop = 0;
                if (found.Count == r + 1)
                {
                    drop = Math.Abs(e[found[0]]) < Math.Abs(e[found[r]]) ? 0 : r;
                }
                else
                {
                    for (int j = 1; j < found.Count; j++)
                    {
                        drop = Math.Abs(e[found[j]]) < Math.Abs(e[found[drop]]) ? j : drop;
                    }
                }

                found.RemoveAt(drop);
            }

            if (found.Count < r)
            {
                throw new InvalidOperationException("The Remez exchange lost its alternation.");
            }

            return found.ToArray();
        }
    }
}
