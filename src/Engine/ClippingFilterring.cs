/*
 * Lowers a complex signal's peak-to-average power ratio by clipping, on a copy of the input, every
 * sample whose power exceeds a level threshold_dB above the average, optionally filtering after
 * each pass. PAPR and average are measured with StaticMethods.CalculatePAPR using the rfblanking
 * mask. Passes repeat up to max_iter times until the PAPR lands within 0.1 dB of threshold_dB.
 */
using System;

namespace SignalStudio.Engine
{
    public class ClippingFilterring
    {

        Log m_Log;
        public ClippingFilterring(Log log)
        {
            m_Log = log;
        }

        public Complex[] Run(int max_iter, double threshold_dB, Complex[] inputV, byte[] rfblanking, bool filterOn, ComplexFilter filter)
        {
            if (inputV == null || inputV.Length == 0)
            {
                throw new ArgumentNullException();
            }

            double papr = 0;
            double average = 0;

            double powerThreshold;
            double dataPower;
            double gain;

            Complex[] outputV = new Complex[inputV.Length];
            Complex[] outputVFiltered = new Complex[inputV.Length];

            Array.Copy(inputV, outputV, inputV.Length);

            StaticMethods.CalculatePAPR(inputV, rfblanking, out papr, out average);
            m_Log.Info("Input signal: " + "Average: " + average + " " + "PAPR: " + papr);

            // A target above the measured PAPR returns the unmodified copy; an equal target still
            // runs the passes.
            if (threshold_dB > papr)
            {
                return outputV;
            }

            for (int i = 0; i < max_iter; i++)
            {
                // Recomputed each pass from the latest average; threshold_dB 8 with an average of
                // 1.0 gives about 6.31.
                powerThreshold = (Math.Pow(10, threshold_dB / 10)) * average;//求出基于门限的信号功率
                for (int j = 0; j < outputV.Length; j++)
                {
                    dataPower = outputV[j].Real * outputV[j].Real + outputV[j].Imaginary * outputV[j].Imaginary;
                    if (dataPower > powerThreshold)
                    {
                        // Scaling the amplitude by the square root of the power ratio keeps the
                        // phase and brings the power exactly to the threshold; power 25 against
                        // 6.31 gives a gain of about 0.50.
                        gain = Math.Sqrt(powerThreshold / dataPower);//计算比例因子
                        outputV[j].Real = outputV[j].Real * gain;//根据比例因子处理大于门限的信号
                        outputV[j].Imaginary = outputV[j].Imaginary * gain;
                    }
                }

                //filtering the clipped   sig

                if (filterOn)
                {
                    // filter must be non-null whenever filterOn is true; outputVFiltered is reused
                    // across passes.
                    filter.Do(outputV, outputVFiltered);

                    Array.Copy(outputVFiltered, outputV, outputV.Length);
                }

                StaticMethods.CalculatePAPR(outputV, rfblanking, out papr, out average);

                if (Math.Abs(papr - threshold_dB) < 0.1)
                {
                    break;
                }
            }

            return outputV;

        }
    }
}
