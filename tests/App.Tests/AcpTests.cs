/*
 * Exercises the ACP measurement against the shared instrument fixture, along with the pure parts
 * around it. The instrument tests first play a signal and set any analyzer options. They then
 * build settings with Settings, run an SAAcpMeasurement through a Connection in Measure, and check
 * the result with AssertPowers. The last five tests need no played signal and check result
 * parsing, Copy, the AM/AM-PM measurement and AcpSettings.Configure on their own objects.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using SignalStudio;
using SignalStudio.Measurements;
using SignalStudio.Measurements.ACP;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so the signal and options one test
    /// sets are not changed under it by another test in the "Instruments" collection.
    /// </summary>
    [Collection("Instruments")]
    public class AcpTests
    {
        private readonly InstrumentFixture f;

        public AcpTests(InstrumentFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// A 4 MHz carrier in a 5 MHz slot and one 4 MHz offset, burst gate for the tones' 100 µs
        /// on-time in each 200 µs, trigger from marker 1.
        /// </summary>
        private static AcpMeasurmentSetting Settings(bool burst, bool autoRange, double offset = 5e6)
        {
            var settings = new AcpMeasurmentSetting { DoAutoRange = autoRange, IntegBW = 4e6, MeasureNoiseBandwidth = 4e6, FreqOffset = offset };
            settings.SignalAnalyzer.Frequency = InstrumentFixture.Frequency;
            settings.SignalAnalyzer.TriggerSource = SATriggerSource.EXT1;
            settings.WaveformSettings = new WaveformSettings(burst, 100e-6, 0.5);
            settings.AcpSettings.Configure(1, 4e6, 5e6, 1, offset, 4e6);
            return settings;
        }

        /// <summary>
        /// Each call wraps the fixture's analyzer in a new SignalAnalyzer. Result is read as soon
        /// as Run returns.
        /// </summary>
        private AcpMeasurmentResult Measure(AcpMeasurmentSetting settings)
        {
            var acp = new SAAcpMeasurement { AcpSettings = settings };
            acp.Run(new Connection { SA = new SignalAnalyzer(f.SA) });
            return acp.Result;
        }

        /// <summary>
        /// The carrier must land within ±0.5 dB of the expected level. With one carrier, channel 0
        /// must equal the total. Each relative offset power must be its absolute power minus the
        /// carrier to within 0.002 dB. For example, a carrier of -10 dBm and a lower offset of -55
        /// dBm give -45. The worse side must then lie between -200 and offsetBelow.
        /// </summary>
        private static void AssertPowers(AcpMeasurmentResult result, double carrier, double offsetBelow)
        {
            Assert.InRange(result.TotalCarrierPower, carrier - 0.5, carrier + 0.5);
            Assert.Equal(result.TotalCarrierPower, result.ChannelResult[0].ChannelAbsolutePower);
            var offset = result.Offset[0];
            Assert.Equal(offset.LowerOffsetAbsolutePower - result.TotalCarrierPower, offset.LowerOffsetRelativePower, 0.002);
            Assert.Equal(offset.UpperOffsetAbsolutePower - result.TotalCarrierPower, offset.UpperOffsetRelativePower, 0.002);
            Assert.InRange(Math.Max(offset.LowerOffsetRelativePower, offset.UpperOffsetRelativePower), -200, offsetBelow);
            Assert.True(result.IsResultsValid);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void SweepFromPresetMeasuresThePlayedSignal(bool burst, bool autoRange)
        {
            f.Play(InstrumentFixture.Tones(true));
            var result = Measure(Settings(burst, autoRange));

            // The gate sees the burst's on-time only: twice the mean power.
            AssertPowers(result, InstrumentFixture.Level + (burst ? 3.01 : 0), burst ? -50 : -15);
            // The spectrum trace is expected to hold 1000 points.
            Assert.Equal(1000, result.SpectrumTrace.TraceData.Count());
            if (autoRange)
            {
                // An auto-ranged reference lies between the measured carrier power and 9. Without
                // auto-range it stays at 10.
                Assert.InRange(result.Ref, result.TotalCarrierPower, 9);
            }
            else
            {
                Assert.Equal(10, result.Ref);
            }
        }

        [Fact]
        public void SweepFromARecalledRegisterTakesItsSetupAndRefusesOtherMeasurements()
        {
            f.Play(InstrumentFixture.Tones(false));
            using (var sa = new SignalAnalyzer(f.SA))
            {
                // Register 3 stores an ACP setup with a single 7 MHz offset of 3 MHz bandwidth.
                // Register 4 stores the state after *RST, which is not an ACP setup.
                sa.Send("CONF:ACP");
                sa.Send("ACP:OFFS:LIST 7e6");
                sa.Send("ACP:OFFS:LIST:BAND 3e6");
                sa.Send("*SAV 3");
                sa.Send("*RST");
                sa.Send("*SAV 4");
            }

            var settings = Settings(false, false);
            settings.SignalAnalyzerState = InstrumentStateRegister.Register3;
            AssertPowers(Measure(settings), InstrumentFixture.Level, -40);
            // Recalling register 3 replaces the 5 MHz offset and 4 MHz bandwidth that Settings put
            // into settings with the register's values.
            Assert.Equal(new[] { 7e6 }, settings.AcpSettings.GetOffsetsFreqs());
            Assert.Equal(new[] { 3e6 }, settings.AcpSettings.GetOffsetsBWs());

            settings.SignalAnalyzerState = InstrumentStateRegister.Register4;
            // Register 4 holds no ACP setup, so the measurement throws.
            Assert.Contains("not ACP Measurement Mode", Assert.Throws<Exception>(() => Measure(settings)).Message);
        }

        [Theory]
        [InlineData("B40,FP2", 5e6, true)]
        [InlineData("B40", 5e6, false)]
        [InlineData("B40,FP2", 20e6, false)]
        public void FastPowerRunsWhenTheAnalyzerHasItAndTheSpanFits(string options, double offset, bool fast)
        {
            f.Play(InstrumentFixture.Tones(false));
            f.Analyzer.Options = options;
            var settings = Settings(false, true, offset);
            settings.FastPowerState = true;
            var result = Measure(settings);
            // RBW is double.MinValue exactly when fast power ran. That requires "FP2" among the
            // options, and a 20 MHz offset turns fast power off even with it.
            Assert.Equal(fast, result.RBW == double.MinValue);
            AssertPowers(result, InstrumentFixture.Level, -40);
        }

        [Fact]
        public void UnderACommaDecimalCultureTheMeasurementsSendAndReadNumbersAsTheInstrumentDoes()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 1,5 for 1.5, so any number formatted or parsed with the current culture
            // would reach or come back from the instrument wrong. The finally block restores the
            // culture for the other tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                f.Play(InstrumentFixture.Tones(true));
                var result = Measure(Settings(false, true));
                AssertPowers(result, InstrumentFixture.Level, -15);
                Assert.InRange(result.SpectrumTrace.TraceData.Max(x => x.Value), -100, InstrumentFixture.Level);

                // Fast power 125 µs after the burst starts: the burst fills a quarter of the 100 µs.
                f.Analyzer.Options = "B40,FP2";
                var settings = Settings(false, true);
                settings.FastPowerState = true;
                settings.SignalAnalyzer.TriggerDelay = 125e-6;
                AssertPowers(Measure(settings), InstrumentFixture.Level - 3.01, -15);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CopyTakesTheOverrangeFlag()
        {
            var result = new AcpMeasurmentResult();
            result.Copy(new AcpMeasurmentResult { AdcOverRange = true });
            Assert.True(result.AdcOverRange);
        }

        [Fact]
        public void ResultParsersRejectEmptyRepliesAndShortBuffers()
        {
            var result = new AcpMeasurmentResult();
            // An empty reply string is rejected with ArgumentNullException rather than parsed as
            // zero.
            Assert.Throws<ArgumentNullException>(() => result.ParseResult(string.Empty, "0", "0", string.Empty, string.Empty, 0, 0, 0, 0, 0, 0));
            Assert.Throws<ArgumentNullException>(() => result.ParseFcpResult((byte[])null, false, 0));
            Assert.Throws<ArgumentNullException>(() => result.ParseFcpResult(new byte[3], false, 0));
            // A 4-byte buffer with the flag set is too short, and any ArgumentException subtype is
            // accepted.
            Assert.ThrowsAny<ArgumentException>(() => result.ParseFcpResult(BitConverter.GetBytes(1), true, 0));
            // The null second buffer is reported by name, and the message must contain "Carrier".
            var missing = Assert.Throws<ArgumentNullException>(() => result.ParseFcpResult(new[] { new byte[4], null, new byte[4] }, false, new double[3], 0));
            Assert.Contains("Carrier", missing.Message);
            // After the failed parses the result is still marked invalid.
            Assert.False(result.IsResultsValid);

            var trace = new AcpTraceResult();
            // A trace reply of empty fields leaves the trace invalid with no data, instead of an
            // array of zeros.
            trace.ParseResult(",,", 0, 1e6);
            Assert.False(trace.ValidTrace);
            Assert.Null(trace.TraceData);
        }

        [Fact]
        public void AmampmMeasurementComparesACaptureWithItsReference()
        {
            var x = InstrumentFixture.Tones(false);
            f.Play(x);
            var measurement = new AmampmMeasurement { XRef = x, YSig = InstrumentTests.Capture(f, InstrumentFixture.Frequency, false) };
            measurement.Run();

            // The generator scales the tones' mean power to the level: 100 mW·V² per watt.
            double gain = 10 * Math.Log10(100 * Math.Pow(10, (InstrumentFixture.Level - 30) / 10) / x.Average(v => v.MagnitudeSquared));
            // Sorting and taking the middle element gives the median. A few outlying samples
            // therefore cannot fail the ±0.05 dB and 0.5 phase checks.
            var middle = measurement.PowerSigOverPowerRef.OrderBy(v => v).ElementAt(x.Length / 2);
            Assert.InRange(middle, gain - 0.05, gain + 0.05);
            Assert.InRange(measurement.Phase.Select(Math.Abs).OrderBy(v => v).ElementAt(x.Length / 2), 0, 0.5);
            Assert.InRange(measurement.DeltaEvm, 0, 1);
        }

        [Fact]
        public void AmampmGivesASilentOutputSampleTheGainFloor()
        {
            var x = InstrumentFixture.Tones(false);
            var measurement = new AmampmMeasurement { XRef = x, YSig = x.Select((v, i) => i == 5 ? Complex.Zero : v).ToArray() };
            measurement.Run();
            // A zero output sample would give the logarithm of zero; the measurement reports the
            // floor of -100 instead.
            Assert.Equal(-100, measurement.PowerSigOverPowerRef[5]);
        }

        [Fact]
        public void AcpSettingsConfigureSpacesTheOffsetsAndListsTheOnesThatAreOn()
        {
            var settings = new AcpSettings();
            settings.Configure(2, 4e6, 5e6, 2, 5e6, 3e6);
            Assert.Equal("1, 1, 0, 0, 0, 0", settings.GetOffsetStates());
            // Two offsets spaced 5 MHz apart sit at 5 MHz and 10 MHz, and the four unused slots
            // read 0.
            Assert.Equal("5000000, 10000000, 0, 0, 0, 0", settings.GetOffsetFreq());
            Assert.Equal("3000000, 3000000, 0, 0, 0, 0", settings.GetOffsetBWs());
            Assert.Equal(new[] { "A", "B" }, settings.GetOnOffsets().Select(x => x.OffsetName));
            Assert.Equal(2, settings.CarrierSetup.Carriers.Length);

            var states = new[] { false, false, true, false, false, false };
            var sides = Enumerable.Repeat(OffsetSide.Pos, 6).ToArray();
            settings.Configure(1, 4e6, 5e6, states, new[] { 1e6, 2e6, 3e6, 4e6, 5e6, 6e6 }, new double[6], OffsetFreqDefine.EdgeToEdge, sides);
            // Only the third offset is on, so only its 3 MHz frequency is listed. Offsets[0] is
            // off.
            Assert.Equal(new[] { 3e6 }, settings.GetOffsetsFreqs());
            Assert.Equal(ParameterOnOff.Off, settings.Offsets[0].OffsetFreqState);

            settings.Configure(1, 4e6, 5e6, 0, 5e6, 3e6);
            // With no offsets on, the list is null rather than empty.
            Assert.Null(settings.GetOffsetsFreqs());
        }
    }
}
