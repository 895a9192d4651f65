/*
 * Checks the analyzer and generator wrappers against the instruments that the shared
 * InstrumentFixture provides. Most tests make the generator play a fixture waveform, then capture
 * it or read it back and compare it with what was played. The xunit collection runs these tests
 * one after another, because each one changes what the shared instruments are doing. Capture is
 * the common helper: it builds a WaveformCapture and runs it over a Connection that wraps the
 * fixture's analyzer. The last two tests check model-family and revision helpers and need no
 * instrument.
 */
using System;
using System.IO;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    [Collection("Instruments")]
    public class InstrumentTests
    {
        /// <summary>
        /// Shared by every test in the collection, so whatever one test leaves playing on the
        /// generator is still playing at the start of the next.
        /// </summary>
        private readonly InstrumentFixture f;

        public InstrumentTests(InstrumentFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Captures 2000 samples from the first marker-1 edge on (EXT1), range 10 dBm.
        /// </summary>
        public static Complex[] Capture(InstrumentFixture f, double frequency, bool fastCapture)
        {
            // Output is read after the using block has disposed the connection, so Run must leave
            // the captured samples in the capture object itself.
            var capture = new WaveformCapture(null, frequency, SATriggerSource.EXT1, 0, InstrumentFixture.SampleRate, AutoManual.Manual, 10, 2000, false, fastCapture, 1.0);
            using (var connection = new Connection { SA = new SignalAnalyzer(f.SA) })
            {
                capture.Run(connection);
            }

            return capture.Output;
        }

        [Fact]
        public void InstrumentFileReaderParsesAStoredWaveformAndDeletesItsTempFile()
        {
            var iq = InstrumentFixture.Tones(false);
            f.Play(iq);
            var reader = new InstrumentFileReader(f.SG, "test,ignored", new UserDefinedFileReader(new IQUserFile("unset"), 1e6));
            reader.Run();
            // The expected values are the played samples scaled so the largest magnitude becomes
            // 32767, then cut to short. For example, with MaxAbs of 1, an imaginary part of 0.5
            // gives 16383.5, which casts to 16383. They must equal the reader's output exactly.
            var scale = 32767 / iq.MaxAbs();
            Assert.Equal(iq.Select(x => (double)(short)(x.Imaginary * scale)), reader.Output.IQArray().Select(x => x.Imaginary));
            // After Run, no temp file is left that is named after the first comma-separated field
            // of the waveform name.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "test")));

            var missing = new InstrumentFileReader(f.SG, "missing", new UserDefinedFileReader(new IQUserFile("unset"), 1e6));
            // A waveform the generator does not hold makes Run throw, and the instrument's error
            // code appears in the message.
            Assert.Contains("-256,", Assert.Throws<InvalidInstrumentException>(() => missing.Run()).Message);
        }

        [Theory]
        [InlineData(false, false, 0)]
        [InlineData(true, true, 0)]
        [InlineData(false, false, 1e6)]
        public void WaveformCaptureReturnsWhatTheGeneratorPlays(bool viaFile, bool fastCapture, double detune)
        {
            var x = InstrumentFixture.Tones(false);
            f.Play(x, viaFile);
            var y = Capture(f, InstrumentFixture.Frequency + detune, fastCapture);
            // Turns the mean squared magnitude into dBm. For example, a mean of 0.1 gives
            // 10·log10(0.001) + 30 = 0.
            double power = 10 * Math.Log10(y.Average(v => v.MagnitudeSquared) / 100) + 30;
            if (detune != 0)
            {
                // With a 1 MHz detune the captured power falls far below the played level, so only
                // an upper bound is checked.
                Assert.InRange(power, -200, -50);
                return;
            }

            // The captured power must land within 0.05 dB of the fixture's level.
            Assert.InRange(power, InstrumentFixture.Level - 0.05, InstrumentFixture.Level + 0.05);
            // re and im accumulate the sum of y·conj(x) over the played samples.
            double re = 0, im = 0;
            for (int i = 0; i < x.Length; i++)
            {
                re += y[i].Real * x[i].Real + y[i].Imaginary * x[i].Imaginary;
                im += y[i].Imaginary * x[i].Real - y[i].Real * x[i].Imaginary;
            }

            // This normalised correlation is at most 1 by Cauchy–Schwarz. Reaching 0.999 means the
            // capture matches the played waveform up to one complex gain, whatever the phase
            // offset.
            Assert.InRange((re * re + im * im) / (y.Sum(v => v.MagnitudeSquared) * x.Sum(v => v.MagnitudeSquared)), 0.999, 1.0);
        }

        [Fact]
        public void ACaptureWithoutItsTriggerWaitsUntilTheTriggerIsImmediate()
        {
            f.Play(InstrumentFixture.Tones(false));
            // The short timeout makes the read fail quickly instead of hanging while it waits for
            // a trigger that never arrives.
            using (var sa = new SignalAnalyzer(f.SA) { TimeoutInMS = 300 })
            {
                sa.ConfigIQWaveform();
                sa.TriggerSource = SATriggerSource.EXT2;
                // With no edge on this trigger input the read fails, yet the analyzer stays armed.
                Assert.Throws<InvalidInstrumentException>(() => sa.ReadIQ(InstrumentFixture.SampleRate, 100, false));
                Assert.True(sa.IsWaitingForTrigger());
                // Switching to an immediate trigger releases the pending wait.
                sa.TriggerSource = SATriggerSource.Immediate;
                Assert.False(sa.IsWaitingForTrigger());
            }
        }

        [Fact]
        public void ArbStaysOffWithoutAWaveformAndTheErrorQueueTellsWhy()
        {
            using (var sg = new SignalGenerator(f.SG))
            {
                // Reset and clear first, so the error queue holds only the errors this test
                // causes.
                sg.Send("*RST");
                sg.Send("*CLS");
                // Enabling ARB with no waveform selected leaves ARB off, as the assert below
                // shows.
                sg.ArbEnabled = true;
                sg.Send(":NO:SUCH:COMMand");
                Assert.False(sg.ArbEnabled);
                // Entries come back newline-separated, in the order asserted below. A second read
                // returns an empty string, so reading drains the queue.
                var errors = sg.CheckErrorQueue().Split('\n');
                Assert.StartsWith("-221,", errors[0]);
                Assert.StartsWith("-113,", errors[1]);
                Assert.Equal(string.Empty, sg.CheckErrorQueue());
            }
        }

        [Theory]
        [InlineData("656,657", true)]
        [InlineData("601,602", false)]
        public void HardwareResourceChecksTheInstrumentsOptions(string options, bool present)
        {
            using (var sg = new SignalGenerator(f.SG))
            {
                // The fixture's generator belongs to neither of these two families.
                Assert.False(ModelNumberInfo.IsMxgA(sg.GetModel()) || ModelNumberInfo.IsEsgPsg(sg.GetModel()));
                // With false, CheckAny reports the result as a bool. With true, it throws when
                // none of the options is present.
                Assert.Equal(present, sg.HardwareResource.CheckAny(options, false));
                Assert.Equal(present, Record.Exception(() => sg.HardwareResource.CheckAny(options, true)) == null);
            }

            using (var nowhere = new SignalGenerator("GPIB0::1::INSTR"))
            {
                // After UpdateConnection, a resource string that reaches no instrument leaves
                // Connected false.
                nowhere.HardwareResource.UpdateConnection(nowhere);
                Assert.False(nowhere.HardwareResource.Connected);
            }
        }

        [Theory]
        [InlineData("N5182A", true, false, false)]
        [InlineData("N5172B", false, true, false)]
        [InlineData("E4438C", false, false, true)]
        [InlineData("N9030A", false, false, false)]
        public void ModelNumberInfoTellsTheGeneratorFamily(string model, bool mxgA, bool mxgB, bool esgPsg)
        {
            // Each model string is checked against all three families; the fourth belongs to none
            // of them.
            Assert.Equal(new[] { mxgA, mxgB, esgPsg }, new[] { ModelNumberInfo.IsMxgA(model), ModelNumberInfo.IsMxgB(model), ModelNumberInfo.IsEsgPsg(model) });
        }

        [Theory]
        [InlineData("A.14.05", "A.14", 1)]
        [InlineData("A.9.99", "A.14", -1)]
        [InlineData("a.14", "A.14", 0)]
        [InlineData(null, "A.14", -1)]
        public void CompareVersionComparesRevisionsPartByPart(string version, string minimum, int expected)
        {
            // Parts are compared as numbers: 9 < 14 even though "9" sorts after "14" as text. A
            // longer version with an equal prefix ranks higher, letter case makes no difference
            // here, and null ranks lowest.
            Assert.Equal(expected, StaticMethods.CompareVersion(version, minimum, true));
        }
    }
}
