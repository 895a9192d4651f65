/*
 * Filters a waveform's IQ samples with a fixed set of coefficients when enabled, producing a new
 * waveform that keeps the input's markers and header; when disabled, Input is passed through
 * unchanged as Output.
 */
namespace SignalStudio.Engine
{
    public class Filter : EngineBase
    {
        bool enabled, smooth;
        double[] coefficients;

        public SmallWaveform64 Input { get; set; }
        public SmallWaveform64 Output { get; set; }

        public Filter(double[] coefficients, bool enabled, bool smooth)
        {
            this.coefficients = coefficients;
            this.enabled = enabled;
            this.smooth = smooth;
        }

        public override void Run(Connection connection = null)
        {
            if (this.enabled)
            {
                var iqArray = Input.IQArray();
                var markerArray = Input.MarkerArray();
                Complex[] output = new Complex[iqArray.Length];
                ComplexFilter filter;
                // The smooth flag picks WrappedFilter, otherwise UnDelayedFilter; either one
                // writes into an output array the same length as the input.
                if (this.smooth)
                {
                    filter = new WrappedFilter(this.coefficients);
                }
                else
                {
                    filter = new UnDelayedFilter(this.coefficients);
                }
                filter.Do(iqArray, output);
                this.Output = new SmallWaveform64(output, markerArray);
                this.Output.CopyHeaderFrom(this.Input);
            }
            else
            {
                // No filtering and no new waveform here: Output refers to the Input value itself.
                this.Output = Input;
            }
        }
    }
}
