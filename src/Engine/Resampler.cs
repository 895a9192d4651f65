/*
 * Changes a waveform's sample rate by a factor, resampling both its IQ data and its marker data
 * into a new waveform. Run sizes the output with GetOutputLength, which turns fractional ratios
 * into small fractions through GetFraction. It then resamples both arrays to that length and
 * copies the header before setting the scaled rate. GetDecimator and AdjustOutputLength are
 * private helpers working on factor lists and length fractions.
 */
using System;
namespace SignalStudio.Engine
{
	public class Resampler : EngineBase
	{
        protected double normalizedBandwidthBeforeOversampling;

        /// <summary>
        /// Ratio of output rate to input rate; the constructor rejects values below 0.1.
        /// </summary>
        protected double ratio;

		public SmallWaveform64 Input { get; set; }

		public SmallWaveform64 Output { get; set; }
		
        public Resampler(double ratio, double normalizedBandwidthBeforeOversampling)
        {
            if (ratio < 0.1)
            {
                throw new ArgumentOutOfRangeException("osr");
            }

            this.ratio = ratio;
            this.normalizedBandwidthBeforeOversampling = normalizedBandwidthBeforeOversampling;
        }

		public override void Run(Connection connection = null)
		{
            if (ratio == 1)
            {
                // Output is the Input object itself, so changes made through one show in the
                // other.
                Output = Input;

                return;
            }

            Complex[] srcIQ = Input.IQArray();
            byte[] srcMarkers = Input.MarkerArray();

            Complex[] dstIQ = new Complex[GetOutputLength(ratio, srcIQ.Length)];

            DspMethods.Resample(srcIQ, dstIQ, normalizedBandwidthBeforeOversampling);

            // The markers get their own array with the IQ output's length, so both stay aligned
            // sample for sample.
            byte[] dstMarkers = new byte[dstIQ.Length];

            DspMethods.ResampleMarkers(srcMarkers, dstMarkers);

            Output = new SmallWaveform64(dstIQ, dstMarkers);
            Output.CopyHeaderFrom(Input);
            // This is set after CopyHeaderFrom so that the scaled rate is the one kept, for
            // example 1 MHz times 1.25 giving 1.25 MHz.
            Output.SampleRate = Input.SampleRate * ratio;
            Output.Feature = Input.Feature;
        }

        /// <summary>
        /// Integer ratios multiply exactly, so 1000 samples at ratio 4 give 4000. For a fraction of
        /// 5/4, 1000 samples divide by 4 and give 250 * 5 = 1250, while 1001 samples fall through
        /// to the floor of 1251.25, which is 1251.
        /// </summary>
        public static int GetOutputLength(double ratio, int inputLength)
        {
            // osr like 2, 4, 8, 16... 
            if ((int)ratio == ratio)
            {
                return inputLength * (int)ratio;
            }

            // osr like 1.25, 1.5, 1.75...
            Tuple<int, int> fraction = GetFraction(ratio);

            if (inputLength % fraction.Item2 == 0)
            {
                return (inputLength / fraction.Item2) * fraction.Item1;
            }

            return (int)Math.Floor(inputLength * ratio);
        }

        /// <summary>
        /// Ratios below 0.01 throw. Integer ratios come back over 1, and all others are
        /// approximated at a tolerance of 1e-6 that is widened tenfold while the denominator
        /// exceeds 64.
        /// </summary>
        public static Tuple<int, int> GetFraction(double ratio)
        {
            if (ratio < 0.01)
            {
                throw new ArgumentOutOfRangeException("ratio");    
            }

            // integer
            if ((int)ratio == ratio)
            {
                return new Tuple<int, int>((int)ratio, 1);
            }

            double tolerance = 0.000001;

            var fraction = Function.RationalApproximate(ratio, tolerance);

            while (fraction.Item2 > 64)
            {
                tolerance *= 10;

                // Widening stops near 0.1, and the last fraction is returned even if its
                // denominator is still above 64.
                if (tolerance >= 0.1)
                {
                    break;
                }

                fraction = Function.RationalApproximate(ratio, tolerance);
            }

            return fraction;
        }

        /// <summary>
        /// Returns the largest leading product of factors that does not exceed limit. Factors {2,
        /// 2, 3} with limit 10 give 4, because 12 is too large. A first factor above limit gives 1.
        /// </summary>
        private static int GetDecimator(int[] factors, int limit)
        {
            int decimator = 1;
            int temp = 1;

            for (int i = 0; i < factors.Length; i++)
            {
                temp *= factors[i];

                if (temp > limit)
                {
                    break;
                }

                decimator = temp;
            }

            return decimator;
        }

        /// <summary>
        /// Tries output lengths from the truncated estimate upward and returns the first whose
        /// length-over-input fraction from Simplify has a denominator of 20 or less, otherwise
        /// current. With 1000 inputs and ratio 1.2504, the estimate 1250 is tried first.
        /// </summary>
        private static Tuple<int, int> AdjustOutputLength(double ratio, int inputLength, Tuple<int, int> current)
        {
            int estimatedLength = (int)(inputLength * ratio);

            // The number of candidates is 0.1 percent of the estimate, clamped to between 10 and
            // 100, so an estimate of 50000 tries 50 lengths.
            int count = Math.Min(100, Math.Max(10, (int)(estimatedLength * 0.001)));

            for (int i = 0; i < count; i++)
            {
                int newOutputLength = estimatedLength + i;

                var newFraction = Function.Simplify(new Tuple<int, int>(newOutputLength, inputLength));

                if (newFraction.Item2 <= 20)
                {
                    return newFraction;
                }

                var fraction = Function.Simplify(new Tuple<int, int>(newOutputLength, inputLength));

                if (fraction.Item2 <= 20)
                {
                    return fraction;
                }
            }

            return current;
        }
    }
}
