/*
 * Holds complex samples in double and single precision and converts between them. Only the double
 * form has magnitudes and arithmetic, and each operator returns a new value. ToComplexF narrows
 * each part to float, and ToComplex widens it back.
 */
using System;

namespace SignalStudio
{
    /// <summary>
    /// A mutable double-precision complex sample. Arrays of it are written element-wise, so it is a
    /// value type with settable parts.
    /// </summary>
    public struct Complex
    {
        public double Real;
        public double Imaginary;

        public static readonly Complex Zero = new Complex(0, 0);

        public Complex(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        /// <summary>
        /// Squared magnitude without a square root, which is enough for comparing sizes.
        /// </summary>
        public double MagnitudeSquared => Real * Real + Imaginary * Imaginary;

        public double Magnitude => Math.Sqrt(MagnitudeSquared);

        public ComplexF ToComplexF() => new ComplexF((float)Real, (float)Imaginary);

        public static Complex operator -(Complex a, Complex b) => new Complex(a.Real - b.Real, a.Imaginary - b.Imaginary);

        public static Complex operator -(Complex a) => new Complex(-a.Real, -a.Imaginary);

        public static Complex operator *(Complex a, double b) => new Complex(a.Real * b, a.Imaginary * b);

        /// <summary>
        /// Adds b to the real part only, so (1, 2) + 3 is (4, 2).
        /// </summary>
        public static Complex operator +(Complex a, double b) => new Complex(a.Real + b, a.Imaginary);

        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.MagnitudeSquared;
            // Multiplies a by b's conjugate and divides by |b|², so (1, 2) / (0, 1) gives (2, -1);
            // a zero b makes d zero and the parts follow double division by zero.
            return new Complex((a.Real * b.Real + a.Imaginary * b.Imaginary) / d, (a.Imaginary * b.Real - a.Real * b.Imaginary) / d);
        }

        public override string ToString() => "(" + Real + ", " + Imaginary + ")";
    }

    /// <summary>
    /// The single-precision counterpart of <see cref="Complex"/>.
    /// </summary>
    public struct ComplexF
    {
        public float Real;
        public float Imaginary;

        public static readonly ComplexF Zero = new ComplexF(0, 0);

        public ComplexF(float real, float imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public Complex ToComplex() => new Complex(Real, Imaginary);
    }
}
