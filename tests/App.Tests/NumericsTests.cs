/*
 * Checks the numeric routines: PeakWindowingCfr crest-factor reduction, AmplitudeCompensation's
 * complex gain, and polynomial fitting with PolyDataFit, Polyfit and Polyval. Noise supplies
 * reproducible, roughly Gaussian input. The CFR tests compare the reported PAPR before and after
 * with the first constructor argument, which acts as the target. The fitting tests use exact
 * polynomial data, so the coefficients can be checked after rounding.
 */
using System;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class NumericsTests
    {
        /// <summary>
        /// A noise-like complex waveform (sums of uniforms), PAPR around 8 dB.
        /// </summary>
        internal static Complex[] Noise(int n, int seed)
        {
            var random = new Random(seed);
            // The sum of four uniforms minus 2 has mean 0 and variance 4/12. The same seed always
            // yields the same waveform.
            Func<double> gauss = () => random.NextDouble() + random.NextDouble() + random.NextDouble() + random.NextDouble() - 2;
            return Enumerable.Range(0, n).Select(i => new Complex(gauss(), gauss())).ToArray();
        }

        [Fact]
        public void PeakWindowingCfrLowersThePaprToTheThreshold()
        {
            var cfr = new PeakWindowingCfr(6, 5, 21, 10) { Input = new SmallWaveform64(Noise(4000, 1), new byte[4000]) };
            cfr.Run();

            // The noise starts above 8 dB, so a target of 6 forces reduction.
            Assert.True(cfr.PaprBeforeCFR > 8);
            Assert.InRange(cfr.PaprAfterCFR, 5.95, 6.05);
            // The reduction must change the signal, which shows as a non-zero EVM change.
            Assert.InRange(cfr.DeltaEvm, 0.1, 10);
            Assert.Equal(cfr.Output.Length, cfr.Input.Length);
        }

        [Fact]
        public void PeakWindowingCfrLeavesAWaveformUnderTheThreshold()
        {
            var iq = Noise(1000, 2);
            // A target of 12 lies above this waveform's PAPR, so the samples pass unchanged and
            // DeltaEvm is exactly 0.
            var cfr = new PeakWindowingCfr(12, 5, 21, 10) { Input = new SmallWaveform64(iq, new byte[1000]) };
            cfr.Run();

            Assert.Equal(iq, cfr.Output.IQArray());
            Assert.Equal(cfr.PaprBeforeCFR, cfr.PaprAfterCFR, 9);
            Assert.Equal(0, cfr.DeltaEvm);
        }

        [Fact]
        public void PeakWindowingCfrCountsOnlyTheRfBlankingMarkedSamples()
        {
            // Marker 1 routed as pulse marks the second half; a spike in the first half is neither
            // counted nor reduced.
            var iq = Noise(2000, 3);
            // A spike of 50 is placed in the unmarked first half.
            iq[100] = new Complex(50, 0);
            var markers = Enumerable.Range(0, 2000).Select(i => (byte)(i >= 1000 ? 1 : 0)).ToArray();
            var cfr = new PeakWindowingCfr(6, 5, 21, 10)
            {
                Input = new SmallWaveform64(iq, markers) { MarkerRoutingPulse = MarkerRouting.Marker1 }
            };
            cfr.Run();

            // PAPR is measured over the marked samples only, and the unmarked spike stays at 50.
            Assert.InRange(cfr.PaprBeforeCFR, 8, 12);
            Assert.InRange(cfr.PaprAfterCFR, 5.95, 6.05);
            Assert.Equal(50, cfr.Output.IQArray()[100].Real);
        }

        [Fact]
        public void PeakWindowingCfrInFramesReadsEachFramesOwnMarkers()
        {
            // The marked burst lies in the second half: frames of 2048 must reach the target as
            // one frame does.
            var iq = Noise(8192, 5);
            var markers = new byte[8192];
            // The first half is silent and unmarked; only the second half is marked.
            for (int i = 0; i < 4096; i++)
            {
                iq[i] = new Complex(0, 0);
                markers[i + 4096] = 1;
            }

            // 8192 samples in frames of 2048 gives four frames, and the first two contain no
            // marked samples.
            var cfr = new PeakWindowingCfr(7.0, 5, 21, 10, frameLength: 2048)
            {
                Input = new SmallWaveform64(iq, markers) { MarkerRoutingPulse = MarkerRouting.Marker1 }
            };
            cfr.Run();

            Assert.InRange(cfr.PaprAfterCFR, 6.5, 7.5);
        }

        [Fact]
        public void AmplitudeCompensationAppliesTheComplexGainToTheReference()
        {
            // sig = ref·(1.5 - 2j): the compensated reference becomes sig.
            var reference = Noise(200, 4);
            var gain = new Complex(1.5, -2);
            // Each element is the complex product ref·gain, written out term by term.
            var sig = reference.Select(x => new Complex(x.Real * gain.Real - x.Imaginary * gain.Imaginary, x.Real * gain.Imaginary + x.Imaginary * gain.Real)).ToArray();

            // A copy is made because Run replaces the reference it receives by ref.
            var refV = (Complex[])reference.Clone();
            AmplitudeCompensation.Run(ref refV, sig);
            // A delta EVM near zero shows the compensated reference now equals sig.
            Assert.True(StaticMethods.CalculateDeltaEvm(sig, refV, 0) < 1e-9);

            double[] refI = reference.Select(x => x.Real).ToArray(), refQ = reference.Select(x => x.Imaginary).ToArray();
            AmplitudeCompensation.Run(ref refI, ref refQ, sig.Select(x => x.Real).ToArray(), sig.Select(x => x.Imaginary).ToArray());
            for (int i = 0; i < sig.Length; i++)
            {
                Assert.Equal(sig[i].Real, refI[i], 9);
                Assert.Equal(sig[i].Imaginary, refQ[i], 9);
            }

            double[] zero = new double[200], zero2 = new double[200];
            // An all-zero reference has nothing to scale, and Run throws DivideByZeroException.
            Assert.Throws<DivideByZeroException>(() => AmplitudeCompensation.Run(ref zero, ref zero2, refI, refQ));
        }

        [Fact]
        public void PolyDataFitSolvesByLeastSquaresForDoubleAndFloat()
        {
            // y = 1 - 2x + 0.5x² on a few points, plus one point off the curve that least squares
            // has to weigh in.
            double[] x = { -2, -1, 0, 1, 2, 3, 4 };
            double[] y = x.Select(v => 1 - 2 * v + 0.5 * v * v).ToArray();

            Assert.True(Numerics.PolyDataFit(out var c, 2, x, y, x.Length));
            // Coefficients come in ascending power order: constant, x, then x².
            Assert.Equal(new[] { 1, -2, 0.5 }, c.Select(v => Math.Round(v, 9)));

            Assert.True(Numerics.PolyDataFit(out var cf, 2, x.Select(v => (float)v).ToArray(), y.Select(v => (float)v).ToArray(), x.Length));
            Assert.Equal(new[] { 1, -2, 0.5 }, cf.Select(v => Math.Round(v, 5)));

            // Moving one point off the curve gives a fit that must match Polyfit to 9 decimals.
            y[6] += 1;
            Numerics.PolyDataFit(out var noisy, 2, x, y, x.Length);
            var expected = Numerics.Polyfit(x, y, 2);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(expected[i], noisy[i], 9);
            }
        }

        [Fact]
        public void PolyDataFitFitsALineThroughTwoPoints()
        {
            Assert.True(Numerics.PolyDataFit(out var c, 1, new double[] { 1, 3 }, new double[] { 5, 9 }, 2));
            // The line through (1,5) and (3,9) has slope 2 and intercept 3, stored as {3, 2}.
            Assert.Equal(new[] { 3.0, 2 }, c.Select(v => Math.Round(v, 9)));

            Assert.True(Numerics.PolyDataFit(out var cf, 1, new float[] { 1, 3 }, new float[] { 5, 9 }, 2));
            Assert.Equal(new[] { 3.0, 2 }, cf.Select(v => Math.Round(v, 5)));
        }

        [Fact]
        public void PolyDataFitFailsOnRankDeficientData()
        {
            // With every x equal, the constant and x columns are proportional, so the fit reports
            // failure.
            double[] x = { 2, 2, 2, 2 };
            Assert.False(Numerics.PolyDataFit(out _, 1, x, new double[] { 1, 2, 3, 4 }, 4));
        }

        [Fact]
        public void PolyfitAndPolyvalRoundTrip()
        {
            double[] x = { 0, 0.5, 1, 1.5, 2, 2.5 };
            double[] y = x.Select(v => 3 + v * v * v - v).ToArray();

            var a = Numerics.Polyfit(x, y, 3);
            Assert.Equal(new[] { 3.0, -1, 0, 1 }, a.Select(v => Math.Round(v, 9)));
            // The coefficients {3, −1, 0, 1} evaluated at 3 give 3 − 3 + 0 + 27 = 27.
            Assert.Equal(3 + 27 - 3, Numerics.Polyval(a, 3), 9);
            // Six points allow degree 5 at most, so degree 6 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => Numerics.Polyfit(x, y, 6));
        }
    }
}
