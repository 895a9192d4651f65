/*
 * Tests the engine's signal-processing blocks on synthetic tones and impulses. Tone builds a
 * complex exponential with a whole number of cycles over its length, so it repeats seamlessly, and
 * Gain evaluates a filter's frequency response at a normalised frequency. The tests cover the FIR
 * Filter's centring and wrap-around, mask-based FrequencyFiltering, the Parks-McClellan designer's
 * ripple limits and errors, and the Resampler's band, rate, markers and fractions. Each block
 * takes an Input waveform, is run, and its Output is compared sample by sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Sample i is exp(j·2π·cyclesPerPeriod·i/length), so a whole cyclesPerPeriod lands on one
        /// DFT bin; for length 8 and 1 cycle, sample 2 is (0, 1).
        /// </summary>
        private static Complex[] Tone(int length, double cyclesPerPeriod)
        {
            return Enumerable.Range(0, length)
                .Select(i => new Complex(Math.Cos(2 * Math.PI * cyclesPerPeriod * i / length), Math.Sin(2 * Math.PI * cyclesPerPeriod * i / length)))
                .ToArray();
        }

        /// <summary>
        /// Magnitude of the discrete-time Fourier transform of the taps at f cycles per sample;
        /// taps that are all 1 give h.Length at f = 0.
        /// </summary>
        private static double Gain(double[] h, double f)
        {
            double re = 0, im = 0;
            for (int n = 0; n < h.Length; n++)
            {
                re += h[n] * Math.Cos(2 * Math.PI * f * n);
                im -= h[n] * Math.Sin(2 * Math.PI * f * n);
            }

            return Math.Sqrt(re * re + im * im);
        }

        // An impulse of (1, -1) at sample 0 through taps 1..n shows the delay taken out and what
        // happens at the ends: the smooth filter wraps the early taps round to the end.
        [Theory]
        [InlineData(true, 5, new double[] { 3, 4, 5, 0, 0, 0, 1, 2 })]
        [InlineData(false, 5, new double[] { 3, 4, 5, 0, 0, 0, 0, 0 })]
        [InlineData(true, 4, new double[] { 2, 3, 4, 0, 0, 0, 0, 1 })]
        [InlineData(false, 4, new double[] { 2, 3, 4, 0, 0, 0, 0, 0 })]
        public void FilterCentresTheTapsAndWrapsOnlyWhenSmooth(bool smooth, int taps, double[] expected)
        {
            var iq = new Complex[8];
            iq[0] = new Complex(1, -1);
            var markers = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var input = new SmallWaveform64(iq, markers) { SampleRate = 1e6, MarkerRoutingPulse = MarkerRouting.Marker2 };
            // Taps are 1, 2, …, taps. The expected rows match a shift of (taps − 1) / 2 rounded
            // down: with 5 taps, tap 1 would land at index −2 and the smooth filter wraps it to 6,
            // and tap 2 to 7.
            var filter = new Filter(Enumerable.Range(1, taps).Select(i => (double)i).ToArray(), true, smooth) { Input = input };
            filter.Run();

            var output = filter.Output.IQArray();
            for (int i = 0; i < 8; i++)
            {
                Assert.Equal(expected[i], output[i].Real, 9);
                // The input is 1 − j, so each imaginary output is the negative of the real one.
                Assert.Equal(-expected[i], output[i].Imaginary, 9);
            }

            // The marker array is handed on as the same object, and the sample rate and marker
            // routing are copied.
            Assert.Same(markers, filter.Output.MarkerArray());
            Assert.Equal(1e6, filter.Output.SampleRate);
            Assert.Equal(MarkerRouting.Marker2, filter.Output.MarkerRoutingPulse);

            // With the second argument false, the filter passes its input through as the same
            // object.
            var disabled = new Filter(new double[] { 1, 2, 3 }, false, smooth) { Input = input };
            disabled.Run();
            Assert.Same(input, disabled.Output);
        }

        [Theory]
        [InlineData(64)]
        [InlineData(65)]
        public void FrequencyFilteringKeepsTheMaskedBandAtMeanGainOne(int n)
        {
            var inBand = Tone(n, 2);
            var outOfBand = Tone(n, 20);
            // Sum of a bin-2 tone and a bin-20 tone. Bin 20 lies outside the passed bins, so only
            // bin 2 survives, multiplied by n / 13: about 4.92 for n = 64.
            var input = inBand.Select((s, i) => new Complex(s.Real + outOfBand[i].Real, s.Imaginary + outOfBand[i].Imaginary)).ToArray();
            // Bins -7..+5 (n 64) or -6..+6 (n 65) around the centre pass; 13 of n bins are scaled
            // to a mean gain of 1.
            var mask = new List<FrequencyFilterPoint>
            {
                new FrequencyFilterPoint(-0.1, 0), new FrequencyFilterPoint(-0.1, 1),
                new FrequencyFilterPoint(0.1, 1), new FrequencyFilterPoint(0.1, 0), new FrequencyFilterPoint(0.5, 0)
            };

            var output = new FrequencyFiltering(mask, 1e6).Run(input);

            for (int i = 0; i < n; i++)
            {
                Assert.Equal(inBand[i].Real * n / 13, output[i].Real, 9);
                Assert.Equal(inBand[i].Imaginary * n / 13, output[i].Imaginary, 9);
            }
        }

        [Theory]
        [InlineData(1e6, 1.5e6, 1, 50, 5e6, 300)]
        [InlineData(0.1, 0.13, 0.1, 80, 1, 600)]
        [InlineData(2e6, 3e6, 0.5, 60, 10e6, 300)]
        public void ParksMcClellanMeetsItsRippleLimits(double pass, double stop, double passRipple, double stopRipple, double fs, int maximumOrder)
        {
            var designer = new ParksMcClellanLowPassFilterDesigner();
            // Initializer plus Design must give the same taps as the static Generate; on success
            // Design returns true and leaves ErrorMessage empty.
            designer.Initializer(pass, stop, passRipple, stopRipple, fs, maximumOrder);
            Assert.True(designer.Design());
            Assert.Equal(string.Empty, designer.ErrorMessage);

            var h = ParksMcClellanLowPassFilterDesigner.Generate(pass, stop, passRipple, stopRipple, fs, maximumOrder);
            Assert.Equal(designer.FirCoefficiencies, h);
            // A design of order at most maximumOrder has at most maximumOrder + 1 taps.
            Assert.True(h.Length <= maximumOrder + 1);
            // Sweeps 0 to 0.5 cycles per sample in steps of 0.001. The passband up to pass / fs
            // must stay within ±passRipple dB, and the stopband from stop / fs must lie below
            // −stopRipple dB. The transition band in between is not checked; in the first case the
            // edges are 0.2 and 0.3.
            for (double f = 0; f <= 0.5; f += 0.001)
            {
                double gain = Gain(h, f);
                if (f <= pass / fs)
                {
                    Assert.InRange(20 * Math.Log10(gain), -passRipple, passRipple);
                }
                else if (f >= stop / fs)
                {
                    Assert.True(20 * Math.Log10(gain) < -stopRipple, f + ": " + gain);
                }
            }

            // A filter from CreateFilter passes an in-band tone and stops one beyond the stop edge.
            var filter = ParksMcClellanLowPassFilterDesigner.CreateFilter(pass, stop, passRipple, stopRipple, fs, maximumOrder, true);
            var output = new Complex[1000];
            // In the first case the passband tone has floor(1000 · 1e6 / 5e6 / 2) = 100 cycles and
            // the stopband tone has ceil(1000 · 1.5e6 / 5e6) + 5 = 305 cycles over 1000 samples.
            filter.Do(Tone(1000, Math.Floor(1000 * pass / fs / 2)), output);
            // The mean magnitude must stay within the passband ripple converted to a linear ratio.
            Assert.InRange(output.Average(s => s.Magnitude), Math.Pow(10, -passRipple / 20), Math.Pow(10, passRipple / 20));
            filter.Do(Tone(1000, Math.Ceiling(1000 * stop / fs) + 5), output);
            Assert.True(output.Max(s => s.Magnitude) < Math.Pow(10, -stopRipple / 20));
        }

        [Theory]
        [InlineData(1.5e6, 1e6, false)]
        [InlineData(1e6, 3e6, false)]
        [InlineData(1.5e6, 1e6, true)]
        public void ParksMcClellanRejectsAnImpossibleSpecification(double pass, double stop, bool create)
        {
            // The first and third cases put the pass edge above the stop edge; the second puts the
            // stop edge at 3e6, above half the 5e6 rate. Generate must throw exactly Exception,
            // while CreateFilter may throw any exception type.
            if (create)
            {
                Assert.ThrowsAny<Exception>(() => ParksMcClellanLowPassFilterDesigner.CreateFilter(pass, stop, 1, 50, 5e6, 300, false));
            }
            else
            {
                Assert.Throws<Exception>(() => ParksMcClellanLowPassFilterDesigner.Generate(pass, stop, 1, 50, 5e6, 300));
            }
        }

        // A tone inside the kept band comes out as the same tone at the new rate; one outside it
        // is removed. Markers hold their value over the time of their source sample.
        [Theory]
        [InlineData(2.0, 0.8, 7, 1)]
        [InlineData(1.25, 0.8, -30, 1)]
        [InlineData(0.8, 0.8, 12, 1)]
        [InlineData(3.0, 0.5, 150, 0)]
        public void ResamplerKeepsTheBandAndScalesTheRate(double ratio, double bandwidth, int bin, double gain)
        {
            const int n = 400;
            var markers = Enumerable.Range(0, n).Select(i => (byte)(i % 7 == 0 ? 1 : 0)).ToArray();
            // Markers are 1 on every seventh sample, and the Feature string must carry through to
            // the output.
            var resampler = new Resampler(ratio, bandwidth) { Input = new SmallWaveform64(Tone(n, bin), markers) { SampleRate = 1e6, Feature = "f" } };
            resampler.Run();

            var output = resampler.Output;
            // The length is n · ratio rounded, e.g. 500 for ratio 1.25. The expected tone keeps
            // the same cycle count over that length, so its frequency relative to the new rate
            // scales by 1 / ratio. The last case expects gain 0, so that tone must be removed
            // entirely.
            int m = (int)Math.Round(n * ratio);
            Assert.Equal(m, output.Length);
            Assert.Equal(1e6 * ratio, output.SampleRate);
            Assert.Equal("f", output.Feature);
            var expected = Tone(m, bin);
            for (int i = 0; i < m; i++)
            {
                Assert.Equal(gain * expected[i].Real, output.IQArray()[i].Real, 9);
                Assert.Equal(gain * expected[i].Imaginary, output.IQArray()[i].Imaginary, 9);
                // Output i takes the marker of input floor(i / ratio); for ratio 1.25, outputs 5
                // and 6 both take input 4's marker. The 1e-9 stops a quotient that should be whole
                // from flooring to the integer below.
                Assert.Equal(markers[(int)(i / ratio + 1e-9)], output.MarkerArray()[i]);
            }
        }

        [Fact]
        public void ResamplerLengthAndFractionFollowTheRatio()
        {
            var same = new Resampler(1, 0.8) { Input = new SmallWaveform64(new Complex[4], new byte[4]) };
            same.Run();
            // A ratio of 1 passes the input through as the same object, and the constructor
            // rejects a ratio of 0.05.
            Assert.Same(same.Input, same.Output);
            Assert.Throws<ArgumentOutOfRangeException>(() => new Resampler(0.05, 0.8));

            // The output length is ratio times input length, so 1.25 × 1001 = 1251.25 gives 1251.
            // GetFraction returns (numerator, denominator), so 0.8 becomes 4 / 5.
            Assert.Equal(4000, Resampler.GetOutputLength(4, 1000));
            Assert.Equal(1250, Resampler.GetOutputLength(1.25, 1000));
            Assert.Equal(1251, Resampler.GetOutputLength(1.25, 1001));
            Assert.Equal(Tuple.Create(3, 1), Resampler.GetFraction(3));
            Assert.Equal(Tuple.Create(4, 5), Resampler.GetFraction(0.8));
            // 355/113 is within 1e-6 of pi but its denominator is over 64, so the tolerance
            // grows until 22/7.
            Assert.Equal(Tuple.Create(22, 7), Resampler.GetFraction(Math.PI));
        }
    }
}
