/*
 * Peak-cancellation CFR step. The base step supplies the blanking marker and before figures. The
 * peak-cancellation algorithm then runs on the input IQ with the stored frequency filter points,
 * sample rate, weight and block size, and its result replaces Output, keeping the input's markers
 * and header.
 */
using System.Collections.Generic;

namespace SignalStudio.Engine
{
    public class PeakCancellationCfr : Cfr
    {
        private int maxIteration;
        private double thresholdIndB;
        private List<FrequencyFilterPoint> filter;
        private double fs;
        private double weight;
        private int blockSize;

        public PeakCancellationCfr(int maxIteration, double thresholdIndB, List<FrequencyFilterPoint> filter, double fs, double weight, int blockSize)
        {
            this.maxIteration = maxIteration;
            this.thresholdIndB = thresholdIndB;
            this.filter = filter;
            this.fs = fs;
            this.weight = weight;
            this.blockSize = blockSize;
        }

        public override void Run(Connection connection = null)
        {
            base.Run();

            PeakCancellation cfrAlgorithm = new PeakCancellation(Log);
            Complex[] result = cfrAlgorithm.Run(maxIteration, thresholdIndB, Input.IQArray(), m_RfBlankingMarker, true, filter, fs, weight, blockSize);

            Output = new SmallWaveform64(result, Input.MarkerArray());
            Output.CopyHeaderFrom(Input);

            StaticMethods.CalculatePAPR(result, m_RfBlankingMarker, out m_PaprAfterCFR, out m_AverageAfterCFR);
            // EVM delta compares the original input IQ with the processed samples, so Input must
            // still hold the unprocessed waveform here.
            m_DeltaEvm = StaticMethods.CalculateDeltaEvm(Input.IQArray(), result, 0);
        }
    }
}
