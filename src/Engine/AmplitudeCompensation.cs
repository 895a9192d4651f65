using System;
using System.Linq;

namespace SignalStudio.Engine
{
    public class AmplitudeCompensation
    {
        /// <summary>
        /// Amplitude compensation between two signal
        /// </summary>
        /// <param name="refV">Signal to be compensated, compensation coefficient will be applied to this signal</param>
        /// <param name="sigV">Reference signal</param>
        public static void Run(ref Complex[] refV, Complex[] sigV)
        {
            // Empty arrays are rejected in the same way as null ones, with ArgumentNullException.
            if (refV == null || refV.Length == 0 || sigV == null || sigV.Length == 0)
                throw new ArgumentNullException();
            if (refV.Length != sigV.Length)
                throw new ArgumentException();
            // Identical arrays need no factor, so nothing is changed.
            if (object.ReferenceEquals(refV, sigV))
                return;

            var len = Math.Min(refV.Length, sigV.Length);
            double xR = 0, xI = 0, xD = 0;
            for (int i = 0; i < len; i++)
            {
                // xR + j·xI accumulates Σ conj(ref)·sig, and xD accumulates Σ|ref|². For example,
                // ref = [1] and sig = [2j] give xR = 0, xI = 2 and xD = 1.
                xR += refV[i].Real * sigV[i].Real + refV[i].Imaginary * sigV[i].Imaginary;
                xI += -refV[i].Imaginary * sigV[i].Real + refV[i].Real * sigV[i].Imaginary;
                xD += refV[i].Real * refV[i].Real + refV[i].Imaginary * refV[i].Imaginary;
            }

            double phase = Function.ToPhaseInRad(xR, xI);
            double cp = Math.Cos(phase);
            double sp = Math.Sin(phase);

            double amp = 0;
            // An all-zero ref leaves xD at 0, so this throws instead of dividing.
            if (xD != 0)
                amp = (cp * xR + sp * xI) / xD;
            else
                throw new DivideByZeroException();

            double w = 1.0, x = 0;
            // A zero amp keeps the factor at 1 + 0j, which leaves ref unchanged.
            if (amp != 0)
            {
                w = Math.Cos(phase) * amp;
                x = Math.Sin(phase) * amp;
            }

            double real, imag;
            for (int i = 0; i < len; i++)
            {
                // Complex multiply by w + j·x. Both parts go into locals first because imag still
                // needs the original Real.
                real = refV[i].Real * w - refV[i].Imaginary * x;
                imag = refV[i].Imaginary * w + refV[i].Real * x;
                refV[i].Real = real;
                refV[i].Imaginary = imag;
            }
        }

        /// <summary>
        /// Amplitude compensation between two signal
        /// </summary>
        /// <param name="refIV">Signal to be compensated, compensation coefficient will be applied to this signal</param>
        /// <param name="refQV">Signal to be compensated, compensation coefficient will be applied to this signal</param>
        /// <param name="sigIV">Reference signal</param>
        /// <param name="sigQV">Reference signal</param>
        public static void Run(ref double[] refIV, ref double[] refQV, double[] sigIV, double[] sigQV)
        {
            if (refIV == null || refIV.Length == 0 || refQV == null || refQV.Length == 0
                || sigIV == null || sigIV.Length == 0 || sigQV == null || sigQV.Length == 0)
                throw new ArgumentNullException();
            // Lengths are only checked within each pair, so when ref is longer than sig only its
            // first len samples are rescaled.
            if (refIV.Length != refQV.Length || sigIV.Length != sigQV.Length)
                throw new ArgumentException();
            // Returns if both component arrays are shared between ref and sig.
            if (object.ReferenceEquals(refIV, sigIV) && object.ReferenceEquals(refQV, sigQV))
                return;

            var len = Math.Min(refIV.Length, sigIV.Length);
            double xR = 0, xI = 0, xD = 0;
            for (int i = 0; i < len; i++)
            {
                xR += refIV[i] * sigIV[i] + refQV[i] * sigQV[i];
                xI += -refQV[i] * sigIV[i] + refIV[i] * sigQV[i];
                xD += refIV[i] * refIV[i] + refQV[i] * refQV[i];
            }

            double phase = Function.ToPhaseInRad(xR, xI);
            double cp = Math.Cos(phase);
            double sp = Math.Sin(phase);

            double amp = 0;
            if (xD != 0)
                amp = (cp * xR + sp * xI) / xD;
            else
                throw new DivideByZeroException();

            double w = 1.0, x = 0;
            if (amp != 0)
            {
                w = Math.Cos(phase) * amp;
                x = Math.Sin(phase) * amp;
            }

            double real, imag;
            for (int i = 0; i < len; i++)
            {
                real = refIV[i] * w - refQV[i] * x;
                imag = refQV[i] * w + refIV[i] * x;
                refIV[i] = real;
                refQV[i] = imag;
            }
        }
    }
}
