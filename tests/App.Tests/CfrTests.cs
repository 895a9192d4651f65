/*
 * Runs two Cfr variants, clipping with filtering and peak cancellation, on seeded band-limited
 * noise at 10 MHz. The tests check that PAPR falls close to the threshold and that a waveform
 * already under it passes through unchanged. A third test checks that only the samples chosen by
 * the pulse-routed marker enter the statistics. Noise fills bins in the frequency domain and
 * inverse-transforms them, so every run sees the same waveform.
 */
using System;
using System.Collections.Generic;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class CfrTests
    {
        private const double Fs = 10e6;

        /// <summary>
        /// Noise-like waveform: random bins within +-1 MHz of a 10 MHz rate, seeded.
        /// </summary>
        private static SmallWaveform64 Noise(int length)
        {
            var random = new Random(7);
            var spectrum = new Complex[length];
            // For 4096 samples k runs from -409 to 409, which is 819 bins. The modulo moves
            // negative k to the top of the array, in DFT bin order.
            for (int k = -length / 10; k <= length / 10; k++)
            {
                spectrum[(k + length) % length] = new Complex(random.NextDouble() - 0.5, random.NextDouble() - 0.5);
            }

            var iq = new Complex[length];
            new Dft().InverseDFT(spectrum, iq, length);
            // All marker bytes are zero.
            return new SmallWaveform64(iq, new byte[length]) { SampleRate = Fs };
        }

        private static Cfr Create(string kind, double threshold)
        {
            if (kind == "clipping")
            {
                return new ClippingFilterringCfr(10, threshold, 1.2e6, 2e6, 0.1, 50, Fs, 300, true);
            }

            var mask = new List<FrequencyFilterPoint>
            {
                new FrequencyFilterPoint(-0.1, 0), new FrequencyFilterPoint(-0.1, 1),
                new FrequencyFilterPoint(0.1, 1), new FrequencyFilterPoint(0.1, 0), new FrequencyFilterPoint(0.5, 0)
            };
            return new PeakCancellationCfr(20, threshold, mask, Fs, 0.5, 64);
        }

        [Theory]
        [InlineData("clipping")]
        [InlineData("cancellation")]
        public void CfrLowersThePaprTowardTheThreshold(string kind)
        {
            var cfr = Create(kind, 7);
            cfr.Input = Noise(4096);
            cfr.Run();

            // This noise starts above 9 dB and must end between 6.5 and 7.6, near the threshold of
            // 7.
            Assert.True(cfr.PaprBeforeCFR > 9, "before " + cfr.PaprBeforeCFR);
            Assert.InRange(cfr.PaprAfterCFR, 6.5, 7.6);
            Assert.InRange(cfr.DeltaEvm, 0.1, 20);
            Assert.Equal(4096, cfr.Output.Length);
            Assert.Equal(Fs, cfr.Output.SampleRate);
        }

        [Theory]
        [InlineData("clipping")]
        [InlineData("cancellation")]
        public void CfrLeavesAWaveformUnderTheThreshold(string kind)
        {
            var cfr = Create(kind, 20);
            cfr.Input = Noise(1024);
            cfr.Run();

            // A threshold of 20 is above the input PAPR, so the output equals the input and
            // DeltaEvm is exactly 0.
            Assert.Equal(cfr.PaprBeforeCFR, cfr.PaprAfterCFR, 12);
            Assert.Equal(cfr.Input.IQArray(), cfr.Output.IQArray());
            Assert.Equal(0, cfr.DeltaEvm);
        }

        // Only samples with the pulse-routed marker bit count: with marker 2 the unmarked peak
        // at sample 2 is left out of the average and the PAPR.
        [Theory]
        [InlineData(MarkerRouting.Marker2, 1, 0)]
        [InlineData(MarkerRouting.Unconnected, 25.75, 5.89)]
        public void CfrCountsOnlyTheRfBlankingMarkedSamples(MarkerRouting routing, double average, double papr)
        {
            // With marker 2, samples 0, 1 and 3 carry bit 2 and have power 1, giving an average of
            // 1 and 0 dB. Unconnected counts all four: (1+1+100+1)/4 = 25.75 and
            // 10·log10(100/25.75) ≈ 5.89.
            var iq = new[] { new Complex(1, 0), new Complex(0, 1), new Complex(10, 0), new Complex(0, -1) };
            var markers = new byte[] { 2, 3, 1, 2 };
            var cfr = new Cfr { Input = new SmallWaveform64(iq, markers) { MarkerRoutingPulse = routing } };
            cfr.Run();

            Assert.Equal(average, cfr.AverageBeforeCFR, 6);
            Assert.Equal(papr, cfr.PaprBeforeCFR, 2);
        }
    }
}
