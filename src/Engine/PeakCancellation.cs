/*
 * Lowers the peak-to-average power ratio of a complex signal by repeatedly subtracting scaled
 * copies of its largest peaks. Each pass finds how far samples exceed a power threshold set
 * threshold_dB above the average. It keeps only the strongest excess sample in each peak and in
 * each block of blockSize samples, optionally shapes those corrections with FrequencyFiltering,
 * and subtracts weight times them. The input array is copied first, and the copy is what gets
 * changed and returned.
 */
using System;
using System.Collections.Generic;

namespace SignalStudio.Engine
{
    public class PeakCancellation
    {
        private Log m_Log;

        public PeakCancellation(Log log)
        {
            m_Log = log;
        }

        public Complex[] Run(int max_iter, double threshold_dB, Complex[] inputV, byte[] rfblanking,
            bool filterOn, List<FrequencyFilterPoint> filter, double fs, double weight, int blockSize)
        {
            if (inputV == null || inputV.Length == 0)
                throw new ArgumentNullException();

            double papr = 0;
            double average_power = 0;
            double threshold_power = 0;
            double threshold_level = 0;

            var iterV = new Complex[inputV.Length];
            Array.Copy(inputV, iterV, inputV.Length);

            StaticMethods.CalculatePAPR(inputV, rfblanking, out papr, out average_power);

            // When the requested threshold already lies above the measured ratio, the unchanged
            // copy is returned.
            if (threshold_dB > papr)
                return iterV;

            FrequencyFiltering filtering = new FrequencyFiltering(filter, fs);

            var cV3 = new Complex[inputV.Length];
            var cV = new Complex[inputV.Length];
            var cV1 = new Complex[cV.Length];
            var cV2 = new Complex[cV.Length];

            // Number of whole blocks. For example, 1000 samples with blockSize 256 give 3 blocks
            // covering 768 samples, and samples 768 to 999 are scanned as one extra block
            // afterward.
            int loopCount = (int)Math.Floor((double)inputV.Length / blockSize);

            bool peakOn = false;
            int peakStart = 0;
            int peakEnd = 0;
            double max = 0;
            int maxIndex = 0;

            // The loop stops early once average_power is 0. The three correction buffers are
            // cleared each pass because only the kept peaks get written into them.
            for (int iter = 0; iter < max_iter && average_power != 0; iter++)
            {
                Array.Clear(cV, 0, cV.Length);
                Array.Clear(cV1, 0, cV1.Length);
                Array.Clear(cV2, 0, cV2.Length);

                // Example: threshold_dB 6 gives 3.98 × average_power.
                threshold_power = Math.Pow(10, threshold_dB / 10) * average_power;

                for (int i = 0; i < iterV.Length; i++)
                {
                    var power = iterV[i].Real * iterV[i].Real + iterV[i].Imaginary * iterV[i].Imaginary;
                    if (power > threshold_power)
                    {
                        // cV holds the part of the sample above the threshold magnitude. For
                        // example, power 16 over a threshold of 4 gives level 0.5, so subtracting
                        // cV would bring magnitude 4 down to 2, the threshold magnitude.
                        threshold_level = Math.Sqrt(threshold_power / power);
                        cV[i] = iterV[i] - iterV[i] * threshold_level;
                    }
                }

                //block each peak
                peakOn = false;
                peakStart = 0;
                peakEnd = 0;
                max = 0;
                maxIndex = 0;

                for (int i = 0; i < cV.Length; i++)
                {
                    // A run of nonzero cV values is one peak; when the run ends, only its largest
                    // sample is copied into cV1.
                    if (cV[i].Magnitude > 0 && !peakOn)
                    {
                        peakOn = true;
                        peakStart = i;
                    }
                    else if (cV[i].Magnitude == 0)
                    {
                        if (peakOn)
                        {
                            peakOn = false;
                            peakEnd = i;
                            max = 0;
                            maxIndex = 0;
                            for (int j = peakStart; j < peakEnd; j++)
                            {
                                if (cV[j].Magnitude > max)
                                {
                                    max = cV[j].Magnitude;
                                    maxIndex = j;
                                }
                            }
                            cV1[maxIndex] = cV[maxIndex];
                        }
                    }
                }

                // block peak each block size
                for (int i = 0; i < loopCount; i++)
                {
                    max = 0;
                    maxIndex = 0;
                    // Within each block, only the strongest peak kept in cV1 goes to cV2, which
                    // thins closely spaced peaks further.
                    for (int j = 0; j < blockSize; j++)
                    {
                        if (max < cV1[i * blockSize + j].Magnitude)
                        {
                            maxIndex = i * blockSize + j;
                            max = cV1[i * blockSize + j].Magnitude;
                        }
                    }

                    if (max != 0)
                        cV2[maxIndex] = cV1[maxIndex];
                }

                max = 0;
                maxIndex = 0;
                for (int j = loopCount * blockSize ; j < cV1.Length; j++)
                {
                    if (max < cV1[j].Magnitude)
                    {
                        maxIndex = j;
                        max = cV1[j].Magnitude;
                    }
                }

                if (max != 0)
                    cV2[maxIndex] = cV1[maxIndex];

                // When filterOn is set, the corrections pass through FrequencyFiltering built from
                // the filter mask and fs; otherwise cV3 is the same array as cV2.
                if(filterOn)
                    cV3 = filtering.Run(cV2);
                else
                    cV3 = cV2;

                for (int i = 0; i < iterV.Length; i++)
                {
                    // weight sets how much of each correction is removed per pass. PAPR and
                    // average power are then measured again on the updated signal, which moves the
                    // threshold for the next pass.
                    iterV[i].Real = iterV[i].Real - weight * cV3[i].Real;
                    iterV[i].Imaginary = iterV[i].Imaginary - weight * cV3[i].Imaginary;
                }

                StaticMethods.CalculatePAPR(iterV, rfblanking, out papr, out average_power);
                // Ends once papr is within 0.05 dB of the threshold or below it. Otherwise the
                // loop runs max_iter times, or stops when average_power reaches 0.
                if (papr - threshold_dB < 0.05)
                {
                    break;
                }
            }

            return iterV;
        }
    }
}
