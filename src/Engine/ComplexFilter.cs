using System;

namespace SignalStudio.Engine
{
    public abstract class ComplexFilter
    {
        public abstract void Do(Complex[] input, Complex[] output);
    }

    /// <summary>
    /// Real FIR taps applied to complex samples with the (taps - 1) / 2 group delay taken out, so
    /// output[n] lines up with input[n]. The convolution is done through the DFT over a period of
    /// the given length: the input length itself wraps the ends around, a longer period pads them
    /// with zeros.
    /// </summary>
    public abstract class CenteredFilter : ComplexFilter
    {
        private readonly double[] c;

        protected CenteredFilter(double[] c)
        {
            this.c = c;
        }

        protected void Convolve(Complex[] input, Complex[] output, int period)
        {
            if (input.Length == 0)
            {
                return;
            }

            int delay = (c.Length - 1) / 2;
            var kernel = new Complex[period];
            for (int k = 0; k < c.Length; k++)
            {
                // Tap k acts at lag k - delay; taps beyond one period fold onto it.
                int lag = ((k - delay) % period + period) % period;
                kernel[lag].Real += c[k];
            }

            var dft = new Dft(period);
            var x = new Complex[period];
            var h = new Complex[period];
            dft.ForwardDFT(input, x, period);
            dft.ForwardDFT(kernel, h, period);
            for (int i = 0; i < period; i++)
            {
                x[i] = new Complex(
                    x[i].Real * h[i].Real - x[i].Imaginary * h[i].Imaginary,
                    x[i].Real * h[i].Imaginary + x[i].Imaginary * h[i].Real);
            }

            var y = new Complex[period];
            dft.InverseDFT(x, y, period);
            Array.Copy(y, output, input.Length);
        }
    }

    /// <summary>
    /// Circular ("smooth") filter: the waveform is taken as periodic, so the ends wrap around.
    /// </summary>
    public class WrappedFilter : CenteredFilter
    {
        public WrappedFilter(double[] c) : base(c)
        {
        }

        public override void Do(Complex[] input, Complex[] output) => Convolve(input, output, input.Length);
    }

    /// <summary>
    /// Linear filter: samples before the start and after the end count as zero.
    /// </summary>
    public class UnDelayedFilter : CenteredFilter
    {
        private readonly int taps;

        public UnDelayedFilter(double[] c) : base(c)
        {
            taps = c.Length;
        }

        public override void Do(Complex[] input, Complex[] output) => Convolve(input, output, input.Length + taps - 1);
    }
}
