/*
 * Estimates the delay and phase between a captured signal and a reference, and produces a
 * reference shifted to match. The coarse step, RawSync, cross-correlates the two through a DFT,
 * rejects weak matches and returns an integer lag. Run and the Complex Synchronize overload use
 * that lag to slice the reference into a window as long as the capture. DelayAdjust then fits a
 * weighted line to the cross-spectrum phase to get a fractional delay and a constant phase, and
 * rewrites the reference array in place with both applied. The double overloads promote samples to
 * complex values and reuse the complex paths.
 */
using SignalStudio;
using System;
using System.Linq;
using DotNumerics.LinearAlgebra.CSLapack;

namespace SignalStudio.Engine
{
    // reference - https://www.mathworks.com/help/signal/ref/xcorr.html
    public class WaveformSync : EngineBase
    {
        public Complex[] Reference { get; set; }

        public Complex[] Captured { get; set; }

        /// <summary>
        /// When true, RawSync correlates the full common length of both arrays instead of a window
        /// of at most 8192 samples.
        /// </summary>
        public bool RawSyncWithAllWaveform { get; private set; }

        /// <summary>
        /// The delay left between Captured and the coarsely sliced reference, as integer lag plus
        /// fraction; the RawSync offset is not part of it.
        /// </summary>
        public double Delay { get; private set; }

        public Complex[] SyncedReference { get; private set; }

        public WaveformSync(IServiceProvider serviceProvider, bool rawSyncWithAllWaveform)
            : base(serviceProvider)
        {
            RawSyncWithAllWaveform = rawSyncWithAllWaveform;
        }

        public override void Run(Connection connection = null)
        {
            // Reference and Captured must be set first. A weak correlation throws
            // CoarseSyncFailException here, before any property changes.
            int offset = RawSync(Captured, Reference, 0, RawSyncWithAllWaveform);

            // A positive offset means the capture lags the reference, so the slice starts before
            // index 0: offset 3 takes Reference indices -3 through Captured.Length - 4.
            Complex[] synced = Reference.Range(-offset, -offset + Captured.Length - 1, true);

            // DelayAdjust overwrites synced with the finely shifted reference, so the array stored
            // below already carries the sub-sample correction.
            Delay = DelayAdjust(Captured.Length, Captured, synced);

            SyncedReference = synced;
        }

        /// <summary>
        /// There is no coarse step here, only the fine adjustment, done on a copy so
        /// referenceSignal stays unchanged. The transform size and the result's length are
        /// numberOfSamples (signal.Length by default); a shorter array is padded with zeros.
        /// </summary>
        public static double[] Synchronize(double[] signal, double[] referenceSignal, int numberOfSamples = 0)
        {
            if (signal == null)
            {
                throw new ArgumentNullException("signal");
            }

            if (referenceSignal == null)
            {
                throw new ArgumentNullException("referenceSignal");
            }

            if (numberOfSamples <= 0)
            {
                numberOfSamples = signal.Length;
            }

            double[] synced = new double[numberOfSamples];

            Array.Copy(referenceSignal, synced, Math.Min(referenceSignal.Length, numberOfSamples));

            DelayAdjust(numberOfSamples, signal, synced);

            return synced;
        }

        /// <summary>
        /// Unlike the double overload, this runs RawSync on a window first, then slices
        /// numberOfSamples reference samples and fine-adjusts that slice in place.
        /// </summary>
        public static Complex[] Synchronize(Complex[] signal, Complex[] referenceSignal, int numberOfSamples = 0)
        {
            if (signal == null)
            {
                throw new ArgumentNullException("signal");
            }

            if (referenceSignal == null)
            {
                throw new ArgumentNullException("referenceSignal");
            }

            if (numberOfSamples <= 0)
            {
                numberOfSamples = signal.Length;
            }

            int offset = RawSync(signal, referenceSignal, 0, false);

            Complex[] synced = referenceSignal.Range(-offset, -offset + numberOfSamples - 1, true);

            DelayAdjust(synced.Length, signal, synced);

            return synced;
        }

        public static int RawSync(double[] signal, double[] referenceSignal, int offset, bool useAllWaveform)
        {
            Complex[] complexSignal = new Complex[signal.Length];

            for (int i = 0; i < complexSignal.Length; i++)
            {
                // Only Real is set, and Imaginary keeps its default of 0.
                complexSignal[i].Real = signal[i];
            }

            Complex[] complexReference = new Complex[referenceSignal.Length];

            for (int i = 0; i < complexReference.Length; i++)
            {
                complexReference[i].Real = referenceSignal[i];
            }

            return RawSync(complexSignal, complexReference, offset, useAllWaveform);
        }

        public static int RawSync(Complex[] signal, Complex[] referenceSignal, int offset, bool useAllWaveform)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            // Shorter data falls back to the first length, stepping down by 2 from availableLength
            // but not below 512, whose only prime factors are 2, 3 and 5. For example, 5000 = 2^3
            // * 5^4 is accepted at once.
            int syncLength = 8192;

            int availableLength = Math.Min(signal.Length, referenceSignal.Length) - offset;

            if (syncLength > availableLength)
            {
                int[] factors = new int[] { 2, 3, 5 };

                for (int i = availableLength; i >= 512; i -= 2)
                {
                    if (IsValidLength(i, factors))
                    {
                        syncLength = i;

                        break;
                    }
                }
            }

            Complex[] signalSync = signal.Range(offset, offset + syncLength - 1, false);
            Complex[] referenceSignalSync = referenceSignal.Range(offset, offset + syncLength - 1, false);

            // Here the window and offset are discarded, and both arrays are correlated from index
            // 0 over their common length, which also sets the DFT size.
            if (useAllWaveform)
            {
                syncLength = Math.Min(signal.Length, referenceSignal.Length);

                signalSync = signal.Range(0, syncLength - 1, true);
                referenceSignalSync = referenceSignal.Range(0, syncLength - 1, true);
            }

            int n = syncLength;

            Dft dft = new Dft(n);

            Complex[] signalSpectrum = new Complex[n];
            dft.ForwardDFT(signalSync, signalSpectrum, signalSpectrum.Length);

            Complex[] referenceSpectrum = new Complex[n];
            dft.ForwardDFT(referenceSignalSync, referenceSpectrum, referenceSpectrum.Length);

            // cross spectrum: signal * conj(reference)
            Complex[] crossSpectrum = new Complex[n];

            for (int i = 0; i < crossSpectrum.Length; i++)
            {
                crossSpectrum[i].Real = signalSpectrum[i].Real * referenceSpectrum[i].Real + signalSpectrum[i].Imaginary * referenceSpectrum[i].Imaginary;
                crossSpectrum[i].Imaginary = signalSpectrum[i].Imaginary * referenceSpectrum[i].Real - signalSpectrum[i].Real * referenceSpectrum[i].Imaginary;
            }

            Complex[] correlation = new Complex[n];
            dft.InverseDFT(crossSpectrum, correlation, correlation.Length);

            // The inverse DFT of signal times conj(reference) is their circular cross-correlation,
            // so the index of largest magnitude is the lag at which the signal best matches the
            // reference.
            int peakIndex = ArrayExtensions.MaxMagnitudeIndex(correlation);

            // rho divides the peak by the geometric mean of the two window powers and by the
            // window length, and values under 0.5 count as no match.
            double rho = correlation[peakIndex].Magnitude / Math.Sqrt(ArrayExtensions.Power(signalSync) * ArrayExtensions.Power(referenceSignalSync)) / syncLength;

            if (rho < 0.5)
            {
                throw new CoarseSyncFailException("Coarse synchronization failed! Please check hardware connection and settings. The Rho is " + rho + "; Peak index = " + peakIndex);
            }

            // Indices past half the window stand for negative lags, so with n 8192 index 8190
            // returns -2. Exactly n / 2 stays positive here.
            if (peakIndex > n / 2)
            {
                return peakIndex - n;
            }

            return peakIndex;
        }

        /// <summary>
        /// Divides out each factor in turn and succeeds once the remainder reaches 1. For 360,
        /// dividing out 2 leaves 45, then 3 leaves 5, then 5 leaves 1. For 7 nothing divides, so it
        /// fails.
        /// </summary>
        public static bool IsValidLength(int length, int[] factors)
        {
            int remaining = length;

            for (int i = 0; i < factors.Length; i++)
            {
                remaining = Decompose(remaining, factors[i]);

                if (remaining == 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Strips every factor b from a and returns what remains, or 1 when a is a power of b:
        /// Decompose(12, 2) gives 3 and Decompose(8, 2) gives 1.
        /// </summary>
        public static int Decompose(int a, int b)
        {
            if (b <= 1)
            {
                throw new ArgumentOutOfRangeException("b");
            }

            if (a == b)
            {
                return 1;
            }

            if (a % b == 0)
            {
                return Decompose(a / b, b);
            }

            return a;
        }

        /// <summary>
        /// Works on complex copies and writes back only their real parts, so any imaginary part the
        /// shift produces is dropped.
        /// </summary>
        public static double DelayAdjust(int numberOfSample, double[] signal, double[] referenceSignal)
        {
            Complex[] complexSignal = signal.Select(x => new Complex(x, 0)).ToArray();
            Complex[] complexReference = referenceSignal.Select(x => new Complex(x, 0)).ToArray();

            double delay = DelayAdjust(numberOfSample, complexSignal, complexReference);

            for (int i = 0; i < referenceSignal.Length; i++)
            {
                referenceSignal[i] = complexReference[i].Real;
            }

            return delay;
        }

        /// <summary>
        /// Returns integer lag plus fractional delay and rewrites referenceSignal in place through
        /// an inverse DFT of its shifted spectrum. Signal is only read, and both arrays feed DFTs
        /// of numberOfSample points.
        /// </summary>
        public static double DelayAdjust(int numberOfSample, Complex[] signal, Complex[] referenceSignal)
        {
            int n = numberOfSample;

            // normalized frequency axis
            double[] frequencies = new double[n];
            // Bins 0 to n - n/2 - 1 hold nonnegative frequencies and the rest negative ones: n 8
            // gives 0, 1/8, 2/8, 3/8, -4/8, -3/8, -2/8, -1/8 cycles per sample.
            int positiveCount = n - n / 2;
            double length = n;

            for (int i = 0; i < positiveCount; i++)
            {
                frequencies[i] = i / length;
            }

            for (int i = positiveCount; i < n; i++)
            {
                frequencies[i] = (i - n) / length;
            }

            Dft dft = new Dft(n);

            Complex[] signalSpectrum = new Complex[n];
            dft.ForwardDFT(signal, signalSpectrum, signalSpectrum.Length);

            Complex[] referenceSpectrum = new Complex[n];
            dft.ForwardDFT(referenceSignal, referenceSpectrum, referenceSpectrum.Length);

            // cross spectrum: signal * conj(reference)
            Complex[] crossSpectrum = new Complex[n];

            for (int i = 0; i < crossSpectrum.Length; i++)
            {
                crossSpectrum[i].Real = signalSpectrum[i].Real * referenceSpectrum[i].Real + signalSpectrum[i].Imaginary * referenceSpectrum[i].Imaginary;
                crossSpectrum[i].Imaginary = signalSpectrum[i].Imaginary * referenceSpectrum[i].Real - signalSpectrum[i].Real * referenceSpectrum[i].Imaginary;
            }

            // For even n the middle bin is both +0.5 and -0.5 cycles per sample. Zeroing it sets
            // its magnitude to 0, so it carries no weight in the fit.
            if (n % 2 == 0)
            {
                crossSpectrum[n / 2] = Complex.Zero;
            }

            Complex[] correlation = new Complex[n];
            dft.InverseDFT(crossSpectrum, correlation, correlation.Length);

            int peakIndex = ArrayExtensions.MaxMagnitudeIndex(correlation);

            bool inverted = false;

            // A peak with nonpositive real part has a phase near plus or minus pi, where atan2
            // wraps. Negating moves the phases near 0 for the fit, and phaseOffset is corrected by
            // pi afterwards.
            if (correlation[peakIndex].Real <= 0)
            {
                for (int i = 0; i < n; i++)
                {
                    signalSpectrum[i] = -signalSpectrum[i];
                    crossSpectrum[i] = -crossSpectrum[i];
                    correlation[i] = -correlation[i];
                    inverted = true;
                }
            }

            int lag = peakIndex;

            // Exactly n / 2 becomes negative here, so with n 8 index 4 gives -4 and index 6 gives
            // -2.
            if (lag >= n / 2)
            {
                lag -= n;
            }

            double[] magnitudes = new double[n];

            for (int i = 0; i < magnitudes.Length; i++)
            {
                magnitudes[i] = Math.Sqrt(crossSpectrum[i].Real * crossSpectrum[i].Real + crossSpectrum[i].Imaginary * crossSpectrum[i].Imaginary);
            }

            // weighted phase of the cross spectrum after removing the coarse lag
            double[] angularFrequencies = new double[n];
            double[] weightedPhases = new double[crossSpectrum.Length];

            for (int i = 0; i < n; i++)
            {
                angularFrequencies[i] = -2 * Math.PI * frequencies[i];

                // Rotating by 2 pi f lag cancels the integer lag's linear phase, leaving a
                // residual of roughly phaseOffset plus fractionalDelay times the angular
                // frequency.
                double angle = -lag * angularFrequencies[i];
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);

                double real = cos * crossSpectrum[i].Real - sin * crossSpectrum[i].Imaginary;
                double imaginary = cos * crossSpectrum[i].Imaginary + sin * crossSpectrum[i].Real;

                // Multiplying by the magnitude weights each row, so strong bins dominate and
                // zero-magnitude bins drop out.
                weightedPhases[i] = Math.Atan2(imaginary, real) * magnitudes[i];
            }

            for (int i = 0; i < angularFrequencies.Length; i++)
            {
                angularFrequencies[i] *= magnitudes[i];
            }

            // least squares fit: phase = phaseOffset * magnitude + fractionalDelay * weighted frequency
            string trans = "N";
            int rows = n;
            int columns = 2;
            int rightHandSides = 1;
            int leadingDimensionA = rows;
            int leadingDimensionB = rows;
            // A work length of -1 makes the first DGELS call only report the optimal workspace
            // size in work[0]; the second call then solves.
            int workLength = -1;

            double[] matrix = new double[leadingDimensionA * columns];
            // DGELS overwrites the right-hand side with the solution, so weightedPhases is
            // consumed and its first two entries become phaseOffset and fractionalDelay.
            double[] solution = weightedPhases;
            double[] work = new double[1];
            int info = 0;

            for (int i = 0; i < n; i++)
            {
                // The matrix is column-major: column 0 takes the first n entries, and column 1
                // starts at index rows.
                matrix[i] = magnitudes[i];
            }

            for (int i = 0; i < n; i++)
            {
                matrix[i + rows] = angularFrequencies[i];
            }

            DGELS dgels = new DGELS();

            dgels.Run(trans, rows, columns, rightHandSides, ref matrix, 0, leadingDimensionA, ref solution, 0, leadingDimensionB, ref work, 0, workLength, ref info);

            workLength = (int)work[0];
            work = new double[workLength];

            dgels.Run(trans, rows, columns, rightHandSides, ref matrix, 0, leadingDimensionA, ref solution, 0, leadingDimensionB, ref work, 0, workLength, ref info);

            // A positive info means the matrix lacks full rank, for example when every bin has
            // zero magnitude.
            if (info > 0)
            {
                throw new InvalidOperationException("The least squares solution could not be computed.\n");
            }

            double fractionalDelay = solution[1];
            double phaseOffset = solution[0];

            if (inverted)
            {
                phaseOffset -= Math.PI;
            }

            // For example, lag 3 with a fractionalDelay of -0.25 gives 2.75 samples.
            double delay = lag + fractionalDelay;

            // shift the reference by the estimated delay and phase
            for (int i = 0; i < referenceSpectrum.Length; i++)
            {
                // Multiplying by exp(j(-2 pi f delay + phaseOffset)) delays the reference by delay
                // samples and rotates it by phaseOffset to line it up with signal.
                double angle = -2 * Math.PI * delay * frequencies[i] + phaseOffset;
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);

                double real = referenceSpectrum[i].Real * cos - referenceSpectrum[i].Imaginary * sin;
                double imaginary = referenceSpectrum[i].Real * sin + referenceSpectrum[i].Imaginary * cos;

                referenceSpectrum[i].Real = real;
                referenceSpectrum[i].Imaginary = imaginary;
            }

            // The shifted result is written into referenceSignal, overwriting the caller's array.
            dft.InverseDFT(referenceSpectrum, referenceSignal, referenceSpectrum.Length, false);

            return delay;
        }
    }
}
