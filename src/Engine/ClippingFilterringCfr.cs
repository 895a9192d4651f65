/*
 * Clipping-and-filtering CFR step. After the base step sets the blanking marker and the before
 * figures, it designs a Parks-McClellan low-pass filter from the stored band edges, ripples,
 * sample rate and order limit. It then runs the clipping algorithm with that filter over the input
 * IQ, wraps the result with the input's markers and header, and records the after PAPR, average
 * and EVM delta.
 */
namespace SignalStudio.Engine
{
    public class ClippingFilterringCfr : Cfr
    {
        private int maxIteration;
        private double thresholdIndB;
        private double passFrequency;
        private double stopFrequency;
        private double passRipple;
        private double stopRipple;
        private double fs;
        private int maximumOrder;
        private bool bSmooth;

        public ClippingFilterringCfr(int maxIteration, double thresholdIndB, double passFrequency, double stopFrequency, double passRipple, double stopRipple, double fs,
            int maximumOrder, bool bSmooth)
        {
            this.maxIteration = maxIteration;
            this.thresholdIndB = thresholdIndB;
            this.passFrequency = passFrequency;
            this.stopFrequency = stopFrequency;
            this.passRipple = passRipple;
            this.stopRipple = stopRipple;
            this.fs = fs;
            this.maximumOrder = maximumOrder;
            this.bSmooth = bSmooth;
        }

        public override void Run(Connection connection = null)
        {
            base.Run();

            // The filter is designed again on every Run from the constructor values.
            ComplexFilter filter = ParksMcClellanLowPassFilterDesigner.CreateFilter(passFrequency, stopFrequency, passRipple, stopRipple, fs, maximumOrder, bSmooth);

            ClippingFilterring cfrAlgorithm = new ClippingFilterring(Log);
            Complex[] result = cfrAlgorithm.Run(maxIteration, thresholdIndB, Input.IQArray(), m_RfBlankingMarker, true, filter);

            // The new waveform takes the input's marker bytes and header, so only the IQ samples
            // differ from Input.
            Output = new SmallWaveform64(result, Input.MarkerArray());
            Output.CopyHeaderFrom(Input);

            StaticMethods.CalculatePAPR(result, m_RfBlankingMarker, out m_PaprAfterCFR, out m_AverageAfterCFR);
            m_DeltaEvm = StaticMethods.CalculateDeltaEvm(Input.IQArray(), result, 0);

        }
    }
}
