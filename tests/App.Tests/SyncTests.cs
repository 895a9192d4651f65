/*
 * Tests the waveform and pulse synchronizers against synthetic signals whose true delay and phase
 * are known. The Signal helper draws the same seeded random spectrum for a reference and for a
 * delayed, phase-rotated copy, so the two differ only by that shift. Each sync test sets the
 * inputs, calls Run, then reads the synced outputs. It checks their lengths and their error vector
 * magnitude against the captured signal. Other tests cover the real-valued Synchronize overloads,
 * coarse failure on unrelated signals, and pulse detection from marker bytes.
 */
using System;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// A band-limited random signal (|f| &lt; 0.35), circularly delayed by delay samples and
        /// rotated by phase radians; shifting in the frequency domain makes fractional delays exact.
        /// </summary>
        private static Complex[] Signal(int n, int seed, double delay, double phase)
        {
            var random = new Random(seed);
            var spectrum = new Complex[n];
            for (int k = 0; k < n; k++)
            {
                // Maps bin k to a signed frequency in cycles per sample. For n = 300, n - n / 2 is
                // 150, so bins 0..149 are positive and bin 150 becomes -0.5.
                double f = (k < n - n / 2 ? k : k - n) / (double)n;
                // Both values are drawn for every bin, even out-of-band ones, so one seed gives
                // identical coefficients whatever the delay and phase.
                double re = random.NextDouble() - 0.5, im = random.NextDouble() - 0.5;
                // A delay of d samples multiplies each bin by exp(-j2πfd), and the phase adds a
                // constant rotation.
                double angle = -2 * Math.PI * f * delay + phase;
                if (Math.Abs(f) < 0.35)
                {
                    // Complex product of (re + j·im) and (cos + j·sin); bins with |f| ≥ 0.35 stay
                    // zero.
                    spectrum[k] = new Complex(re * Math.Cos(angle) - im * Math.Sin(angle), re * Math.Sin(angle) + im * Math.Cos(angle));
                }
            }

            var x = new Complex[n];
            new Dft().InverseDFT(spectrum, x, n);
            return x;
        }

        [Theory]
        [InlineData(1000, 7.3, 0.6, false)]
        [InlineData(300, -4.6, 3.0, false)]
        [InlineData(2000, 12.5, -1.2, true)]
        public void WaveformSyncAlignsTheReferenceToADelayedRotatedCopy(int n, double delay, double phase, bool allWaveform)
        {
            var sync = new WaveformSync(null, allWaveform)
            {
                Reference = Signal(n, 5, 0, 0),
                Captured = Signal(n, 5, delay, phase)
            };
            sync.Run();

            Assert.Equal(n, sync.SyncedReference.Length);
            // A tiny delta EVM means the synced reference matches the captured copy in delay,
            // phase and amplitude.
            Assert.True(StaticMethods.CalculateDeltaEvm(sync.Captured, sync.SyncedReference, 0) < 1e-6);
            // Delay leaves out the coarse whole-sample lag, so only the fraction is compared.
            Assert.Equal(0, Math.IEEERemainder(sync.Delay - delay, 1), 6);
        }

        [Fact]
        public void RealSynchronizeTakesAShorterReference()
        {
            // The signal is the reference delayed by 2.5 samples; the reference is cut to 240.
            var signal = Signal(300, 9, 2.5, 0).Select(x => x.Real).ToArray();
            var reference = Signal(300, 9, 0, 0).Select(x => x.Real).Take(240).ToArray();

            // The trailing 240 sets the output length; the call at the end, which omits it,
            // returns the signal's 300 samples.
            var synced = WaveformSync.Synchronize(signal, reference, 240);

            Assert.Equal(240, synced.Length);
            // Away from the edges of the 240-sample window the synced reference follows the signal.
            double error = Enumerable.Range(40, 160).Sum(i => Math.Pow(synced[i] - signal[i], 2));
            Assert.True(error < 0.01 * Enumerable.Range(40, 160).Sum(i => signal[i] * signal[i]));
            Assert.Equal(300, WaveformSync.Synchronize(signal, reference).Length);
        }

        [Fact]
        public void WaveformSyncOfUnrelatedSignalsFailsTheCoarseStep()
        {
            // Different seeds give uncorrelated spectra, so the coarse step should throw.
            var sync = new WaveformSync(null, false) { Reference = Signal(1000, 6, 0, 0), Captured = Signal(1000, 7, 0, 0) };
            Assert.Throws<CoarseSyncFailException>(() => sync.Run());
        }

        [Theory]
        [InlineData(MarkerRouting.Marker2, 600, 150)]
        [InlineData(MarkerRouting.Unconnected, 0, 1000)]
        public void PulseSyncCutsBothToTheShortestMarkedPulse(MarkerRouting routing, int start, int length)
        {
            // Marker 2 is high on 100..399 and 600..749.
            var markers = Enumerable.Range(0, 1000).Select(i => (byte)((i >= 100 && i < 400) || (i >= 600 && i < 750) ? 2 : 0)).ToArray();
            // With Marker2 routing, the pulses are 100..399 (300 samples) and 600..749 (150), so
            // the shortest starts at 600. When unconnected, the whole 1000 samples are used.
            var captured = Signal(1000, 8, 3.4, -0.8);
            var sync = new PulseSync(null, false)
            {
                InputWaveform = new SmallWaveform64(Signal(1000, 8, 0, 0), markers) { MarkerRoutingPulse = routing },
                InputCaptured = captured
            };
            sync.Run();

            Assert.Equal(captured.Skip(start).Take(length), sync.SyncedCaptured);
            Assert.True(StaticMethods.CalculateDeltaEvm(sync.SyncedCaptured, sync.SyncedReference, 0) < 1e-6);
        }

        [Fact]
        public void FindPulsesKeepsTwoPulsesOneLowSampleApart()
        {
            // Marker 1 is high on 10..19 and 21..29.
            var markers = Enumerable.Range(0, 40).Select(i => (byte)(i >= 10 && i < 30 && i != 20 ? 1 : 0)).ToArray();

            var pulses = PulseSync.FindPulses(markers, 0, 0, 40);

            // Tuples are start and length: 10..19 is 10 samples, and 21..29 is 9. The single low
            // sample at 20 still splits them.
            Assert.Equal(new[] { Tuple.Create(10, 10), Tuple.Create(21, 9) }, pulses);
        }
    }
}
