using System;

namespace SignalStudio.Engine
{
    public partial class PeakWindowingCore
    {
        public static unsafe bool CFR_SAS(out string errMsg, double[] dataOut_I, double[] dataOut_Q, double[] dataIn_I, double[] dataIn_Q, byte[] rfblank, int lengthFrame, double threshold_dB, double Beta, int max_N, int max_iter)
        {
            errMsg = string.Empty;
            // Only the first failing check is reported, in the order below.
            if (threshold_dB < 3)
            {
                errMsg = "threshold_dB should be in the range [3.0, infinity]!\n";
                return false;
            }
            if (Beta < 2.0 || Beta > 20.0)
            {
                errMsg = "Beta should be in the range [2,20]!\n";
                return false;
            }
            if (max_iter < 1 || max_iter > 20)
            {
                errMsg = "max_iter should be in the range [1,20]!\n";
                return false;
            }
            if (max_N < 10 || max_N > 1000)
            {
                errMsg = "max_N should be in the range [10,1000]!\n";
                return false;
            }

            if (lengthFrame < 100)
            {
                errMsg = "lengthFrame should be in the range [100, infinity]!\n";
                return false;
            }

            // fixed pins each new array so its pointer stays valid while Reduing_PAPR runs; w and
            // w1 hold max_N + 1 values and the rest hold one value per sample of the frame.
            fixed (double* tempdataIn_I = new double[lengthFrame])
            fixed (double* tempdataIn_Q = new double[lengthFrame])
            fixed (int* Count1 = new int[lengthFrame])
            fixed (double* dataAbs = new double[lengthFrame])
            fixed (double* winfucAns = new double[lengthFrame])
            fixed (double* c0 = new double[lengthFrame])
            fixed (int* T = new int[lengthFrame])
            fixed (double* w = new double[max_N + 1])
            fixed (double* w1 = new double[max_N + 1])
            fixed (double* lchange = new double[lengthFrame])
            fixed (int* Loc = new int[lengthFrame])
            fixed (double* tempdataIn_I2 = new double[lengthFrame])
            {
                // Working on copies leaves dataIn_I and dataIn_Q untouched; both must hold at
                // least lengthFrame values.
                for (int i = 0; i < lengthFrame; i++)
                {
                    tempdataIn_I[i] = dataIn_I[i];
                    tempdataIn_Q[i] = dataIn_Q[i];
                }

                Reduing_PAPR(tempdataIn_I, tempdataIn_Q, rfblank,
                        lengthFrame, max_N, Beta, threshold_dB,
                        max_iter, dataAbs, winfucAns, c0, w, w1, lchange, tempdataIn_I2, Count1, T, Loc);

                for (int i = 0; i < lengthFrame; i++)
                {
                    dataOut_I[i] = tempdataIn_I[i];
                    dataOut_Q[i] = tempdataIn_Q[i];

                }
            }
            return true;

        }

        //功能函数  计算阶乘 n!
        private static double fac(double n)
        {
            if (n < 0)
            {
                return 0;
            }
            if (n == 0 || n == 1)
            {
                return 1;
            }
            else
            {
                // Callers here pass whole numbers; a fraction recurses below zero and yields 0, so
                // fac(2.5) is 0.
                return (fac(n - 1) * n);
            }
        }

        //计算Bessel_I0[Beta]
        private static double Bessel(double Beta)
        {
            // Sums ((Beta/2)^k / k!)^2 for k up to 20, with y starting at 1 for k = 0; Beta = 2
            // gives 1 + 1 + 0.25 + 0.028 + 0.0017 and so on, about 2.2796.
            int I = 20;//求主要计算20项
            double y = 1, m;
            for (int i = 1; i <= I; i++)
            {
                m = 1 / fac(i) * Math.Pow(Beta / 2, i);
                y += Math.Pow(m, 2);
            }
            return (y);
        }

        //计算papr值
        private unsafe static double papr(double* w1, double* w2, byte[] rfblanking, int N_data, double* average)
        {
            int count = N_data;
            int i;

            int count1 = 0;
            double* s = stackalloc double[1];
            double max = 0;
            double m = 0;
            double papr1;

            // Without a mask, samples of zero magnitude are left out of the count, sum and peak;
            // with a mask, samples whose mask byte is nonzero are counted.
            if (rfblanking == null)
            {
                for (i = 0; i < count; i++)
                {
                    *s = Math.Sqrt(w1[i] * w1[i] + w2[i] * w2[i]);
                    if (*s != 0)
                    {
                        count1++;//求可用点的个数，即除去rfblanking的个数
                        m += *s * *s;

                        if (*s > max)
                        {
                            max = *s;
                        }
                    }
                }
            }
            else
            {
                for (i = 0; i < count; i++)
                {
                    *s = Math.Sqrt(w1[i] * w1[i] + w2[i] * w2[i]);
                    if (rfblanking[i] != 0)
                    {
                        count1++;//求可用点的个数，即除去rfblanking的个数
                        m += *s * *s;

                        if (*s > max)
                        {
                            max = *s;
                        }
                    }
                }
            }

            max = max * max;
            if (count1 != 0)
            {
                *average = m / count1;
                papr1 = max / *average;
                // Log10 is taken as a ratio of natural logs; magnitudes 1, 0 and 2 with no mask
                // give average 2.5, peak power 4 and 10·log10(1.6), about 2.04 dB.
                papr1 = 10 * (Math.Log(papr1) / Math.Log(10));
            }
            else
            {
                *average = 0.0;
                // With no counted samples, the average and PAPR are both set to 0, avoiding a
                // division by zero.
                papr1 = 0.0;
            }

            return papr1;
        }

        //找局部最大值位置索引 p表示局部最大值组成的序列
        //leftlabel表示给定序列的起始点，rightlabel表示给定序列的结束点                
        private unsafe static int find(double* p, int leftlabel, int rightlabel)
        {
            // Returns i - leftlabel + 1 for the first strictly largest value found after
            // p[leftlabel+1], or 1 if none beats it; with leftlabel 10 and p[11..13] = 3, 5, 4 it
            // returns 3.
            int i = leftlabel + 1;
            int id = 1;

            double base_value = p[i];
            for (; i <= rightlabel; i++)
            {
                if (p[i] > base_value)
                {

                    base_value = p[i];
                    id = i - leftlabel + 1;

                }
            }

            return id;
        }

        private unsafe static void find_peak(double* loca, int* t, int N, int* location_peak, int* num_loc_peak)
        {
            int i = 0;
            int count = 0;

            // Sets t[i] only for positive entries and never clears the rest, and location_peak
            // needs room for N indices; loca {0, 2.1, 0, 0.5} gives indices 1 and 3 and a count of
            // 2.
            for (i = 0; i < N; i++)
            {
                if (loca[i] > 0)
                {
                    t[i] = 1;
                    location_peak[count++] = i;
                }
            }

            *num_loc_peak = count;
        }
    }

}
