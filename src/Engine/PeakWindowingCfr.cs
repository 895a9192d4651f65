/*
 * Peak-windowing CFR step. After the base step, the algorithm is initialised with the target PAPR,
 * beta, window length, iteration limit and a frame length, then run on the input IQ with the
 * blanking marker. Its output becomes Output with the input's markers and header, and the after
 * figures are recorded.
 */
namespace SignalStudio.Engine
{
    public class PeakWindowingCfr : Cfr
    {
        private double targetPapr;
        private double beta;
        private int maxWindowLength;

        private int maxIteration;
        private int frameLength;

        public PeakWindowingCfr(double targetPapr, double beta, int maxWindowLength, int maxIteration, int frameLength = -1)
        {
            this.targetPapr = targetPapr;
            this.beta = beta;
            this.maxWindowLength = maxWindowLength;
            this.maxIteration = maxIteration;
            this.frameLength = frameLength;
        }

        public override void Run(Connection connection = null)
        {
            base.Run();

            PeakWindowingAlgNew cfrAlgorithm = new PeakWindowingAlgNew();
            // A frame length of zero or less, including the default -1, means one frame spanning
            // the whole input; e.g. an input of 4096 samples gives len 4096.
            int len = (frameLength <= 0) ? (int)Input.Length : frameLength;
            cfrAlgorithm.Initialize(targetPapr, beta, maxWindowLength, maxIteration, len);
            Complex[] outputArray = cfrAlgorithm.Run(Input.IQArray(), m_RfBlankingMarker);
            Output = new SmallWaveform64(outputArray, Input.MarkerArray());
            Output.CopyHeaderFrom(Input);

            StaticMethods.CalculatePAPR(outputArray, m_RfBlankingMarker, out m_PaprAfterCFR, out m_AverageAfterCFR);
            m_DeltaEvm = StaticMethods.CalculateDeltaEvm(Input.IQArray(), outputArray, 0);
        }
    }
}
