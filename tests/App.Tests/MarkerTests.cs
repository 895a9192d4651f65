/*
 * Checks MarkerBuilder, which rewrites a SmallWaveform64's four marker channels with one mapping
 * per marker, and BurstShapeMasking, which frames a burst with silent lead and tail. Bits renders
 * one marker channel as a 0/1 string per sample, so the expected results read as patterns. Build
 * runs a builder and returns it so a test can read Output. Tests also re-read the input
 * afterwards, to show the builder produces a new waveform and leaves its input unchanged.
 */
using System;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class MarkerTests
    {
        private static string Bits(SmallWaveform64 waveform, int marker) =>
            string.Concat(Enumerable.Range(0, (int)waveform.Length).Select(i => waveform.MarkerBits[marker][i]));

        private static MarkerBuilder Build(WaveformType type, SmallWaveform64 input, MarkerMappingEnum[] mappings, params string[] userBits)
        {
            // With no user bits given, each mapping gets a null entry, so the arrays stay the same
            // length.
            var builder = new MarkerBuilder(type, mappings, userBits.Length == 0 ? new string[mappings.Length] : userBits) { Input = input };
            builder.Run();
            return builder;
        }

        [Fact]
        public void MarkerBuilderFillsFixedAndUserDefinedMarkers()
        {
            // Every input marker is set, so anything not rewritten would show as 1.
            var input = new SmallWaveform64(new Complex[60], Enumerable.Repeat((byte)0xFF, 60).ToArray());
            var output = Build(WaveformType.None, input,
                new[] { MarkerMappingEnum.AllZero, MarkerMappingEnum.AllOne, MarkerMappingEnum.UserDefined, MarkerMappingEnum.UserDefined },
                null, null, "3,5;58,60", "0110").Output;

            Assert.Equal(new string('1', 50) + new string('0', 10), Bits(output, 0));
            Assert.Equal(new string('1', 60), Bits(output, 1));
            // Ranges are 1-based and inclusive, with pairs separated by semicolons: "3,5" sets
            // indices 2 to 4, and "58,60" sets 57 to 59.
            Assert.Equal("00111" + new string('0', 52) + "111", Bits(output, 2));
            // A literal bit string sets the first samples and leaves the rest 0.
            Assert.Equal("011" + new string('0', 57), Bits(output, 3));
            // The input's own markers are not touched.
            Assert.Equal(new string('1', 60), Bits(input, 0));
        }

        [Theory]
        [InlineData("1,5,9")]
        [InlineData("1,x")]
        public void MarkerBuilderRejectsBadUserDefinedRanges(string bits)
        {
            var input = new SmallWaveform64(new Complex[20], new byte[20]);
            // Both a range that is not a pair and a non-numeric bound make Run throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Build(WaveformType.None, input, new[] { MarkerMappingEnum.UserDefined }, bits));
        }

        [Fact]
        public void MarkerBuilderMovesRoutedMarkersOfAFileWaveform()
        {
            // Input: ALC hold on marker 1 (samples 0..9), pulse on marker 2 (samples 5..14).
            var markers = Enumerable.Range(0, 20).Select(i => (byte)((i < 10 ? 1 : 0) | (i >= 5 && i < 15 ? 2 : 0))).ToArray();
            var input = new SmallWaveform64(new Complex[20], markers)
            {
                MarkerRoutingAlcHold = MarkerRouting.Marker1,
                MarkerRoutingPulse = MarkerRouting.Marker2
            };
            var output = Build(WaveformType.None, input,
                new[] { MarkerMappingEnum.None, MarkerMappingEnum.Alc, MarkerMappingEnum.Pulse, MarkerMappingEnum.None }).Output;

            // The ALC mapping sits at index 1 and the Pulse mapping at index 2, so the routings
            // move to Marker2 and Marker3 and carry their bits with them.
            Assert.Equal(MarkerRouting.Marker2, output.MarkerRoutingAlcHold);
            Assert.Equal(MarkerRouting.Marker3, output.MarkerRoutingPulse);
            Assert.Equal(Bits(input, 0), Bits(output, 1));
            Assert.Equal(Bits(input, 1), Bits(output, 2));
            // Marker 0 is mapped to None, and its input bits remain.
            Assert.Equal(Bits(input, 0), Bits(output, 0));
        }

        [Theory]
        [InlineData(WaveformType.Signal, MarkerRouting.Marker1)]
        [InlineData(WaveformType.None, MarkerRouting.Unconnected)]
        public void MarkerBuilderMarksActiveSamplesForGeneratedOrUnroutedWaveforms(WaveformType type, MarkerRouting inputPulse)
        {
            // Active on 0..19 and 40..59; the 20-sample gap is too long to bridge, a 5-sample one
            // at 50..54 is bridged.
            var iq = Enumerable.Range(0, 60).Select(i => new Complex((i < 20 || i >= 40) && (i < 50 || i >= 55) ? 1 : 0, 0)).ToArray();
            var input = new SmallWaveform64(iq, new byte[60]) { MarkerRoutingPulse = inputPulse };
            var output = Build(type, input, new[] { MarkerMappingEnum.Pulse }).Output;

            Assert.Equal(new string('1', 20) + new string('0', 20) + new string('1', 20), Bits(output, 0));
            // Because Pulse is mapped at index 0, the output pulse routing becomes Marker1 in both
            // cases.
            Assert.Equal(MarkerRouting.Marker1, output.MarkerRoutingPulse);
        }

        [Fact]
        public void BurstShapeMaskingFramesTheBurstWithSilence()
        {
            var iq = Enumerable.Range(0, 150).Select(i => new Complex(1, -1)).ToArray();
            var input = new SmallWaveform64(iq, Enumerable.Repeat((byte)0x05, 150).ToArray()) { SampleRate = 1e6, Feature = "f" };
            // At 1 MHz, a 10 µs lead, 100 µs burst and 20 µs tail give 10 + 100 + 20 = 130
            // samples, so the 150 input samples are cut to 100.
            var masking = new BurstShapeMasking(10e-6, 100e-6, 20e-6, 1e-6) { Input = input };
            masking.Run();

            var output = masking.Output;
            Assert.Equal(130, output.Length);
            Assert.All(output.IQArray().Take(10).Concat(output.IQArray().Skip(110)), x => Assert.Equal(0, x.Magnitude));
            Assert.All(output.IQArray().Skip(10).Take(100), x => Assert.Equal(new Complex(1, -1), x));
            // Silence carries marker 2 only; the burst keeps its input marker bytes.
            Assert.Equal(new string('0', 10) + new string('1', 100) + new string('0', 20), Bits(output, 0));
            // Input byte 0x05 sets markers 1 and 3 only, so marker 2 is 0 in the burst and 1 in
            // the silent parts.
            Assert.Equal(new string('1', 10) + new string('0', 100) + new string('1', 20), Bits(output, 1));
            Assert.Equal(1e6, output.SampleRate);
            Assert.Equal("f", output.Feature);

            // With zero lead and tail, Run returns the input instance itself.
            var unchanged = new BurstShapeMasking(0, 100e-6, 0, 0) { Input = input };
            unchanged.Run();
            Assert.Same(input, unchanged.Output);
        }
    }
}
