using System;
using MathNet.Numerics.IntegralTransforms;

namespace SignalStudio.Engine
{
    /// <summary>
    /// Discrete Fourier transform of any length, handed on to MathNet.Numerics. The forward
    /// transform is unscaled and uses exp(-j2πkn/N); the inverse is scaled by 1/N, as in MATLAB.
    /// </summary>
    public class Dft
    {
        public Dft()
        {
        }

        /// <summary>
        /// The length is given to each call; this form only states it up front.
        /// </summary>
        public Dft(int n)
        {
        }

        public void ForwardDFT(Complex[] input, Complex[] output, int n)
        {
            var x = ToSystem(input, n);
            Fourier.Forward(x, FourierOptions.Matlab);
            FromSystem(x, output, 1);
        }

        public void InverseDFT(Complex[] input, Complex[] output, int n) => InverseDFT(input, output, n, false);

        /// <summary>
        /// Inverse transform scaled by 1/n, or by 1/sqrt(n) (the unitary form) when orthonormal.
        /// </summary>
        public void InverseDFT(Complex[] input, Complex[] output, int n, bool orthonormal)
        {
            var x = ToSystem(input, n);
            Fourier.Inverse(x, FourierOptions.NoScaling);
            FromSystem(x, output, orthonormal ? 1 / Math.Sqrt(n) : 1.0 / n);
        }

        /// <summary>
        /// Moves the zero-frequency bin to the centre, as MATLAB's fftshift: the last n/2 bins come
        /// first.
        /// </summary>
        public static Complex[] DftShift(Complex[] x)
        {
            int n = x.Length, half = n / 2;
            var result = new Complex[n];
            for (int i = 0; i < n; i++)
            {
                result[(i + half) % n] = x[i];
            }

            return result;
        }

        private static System.Numerics.Complex[] ToSystem(Complex[] input, int n)
        {
            var x = new System.Numerics.Complex[n];
            for (int i = 0; i < n && i < input.Length; i++)
            {
                x[i] = new System.Numerics.Complex(input[i].Real, input[i].Imaginary);
            }

            return x;
        }

        private static void FromSystem(System.Numerics.Complex[] x, Complex[] output, double scale)
        {
            for (int i = 0; i < x.Length; i++)
            {
                output[i].Real = x[i].Real * scale;
                output[i].Imaginary = x[i].Imaginary * scale;
            }
        }
    }
}
