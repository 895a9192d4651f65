/*
 * Tests SACaptureModel against the shared instrument fixture. Model builds each model with a
 * hosted ModelLog, the fixture's address and sample rate and a 2000-sample capture length. The
 * tests then drive connect, capture, ranging, build and disconnect through it. Separate
 * SignalAnalyzer sessions set up or read back instrument state around the model's own calls.
 */
using System;
using System.Linq;
using SignalStudio;
using SignalStudio.Hardware.Capture;
using Xunit;

namespace App.Tests
{
    [Collection("Instruments")]
    public class CaptureModelTests
    {
        private readonly InstrumentFixture f;

        public CaptureModelTests(InstrumentFixture fixture)
        {
            f = fixture;
        }

        private SACaptureModel Model(out ModelLog log)
        {
            var model = new SACaptureModel();
            // Host attaches the log to the model and hands it back, so a test can read the lines
            // Connect writes.
            log = ModelLog.Host(model);
            model.Address = f.SA;
            model.SampleRate = InstrumentFixture.SampleRate;
            model.CaptureLength = 2000;
            return model;
        }

        [Fact]
        public void ConnectSwitchesAnAnalyzerWaitingForATriggerToImmediate()
        {
            f.Play(InstrumentFixture.Tones(false));
            using (var sa = new SignalAnalyzer(f.SA))
            {
                // This session arms a waveform acquisition on an external trigger and closes
                // before the model connects.
                sa.ConfigIQWaveform();
                sa.TriggerSource = SATriggerSource.EXT2;
                sa.Send(":INITiate:WAVeform");
                Assert.True(sa.IsWaitingForTrigger());
            }

            var model = Model(out var log);
            // Connect must notice the waiting acquisition, log exactly one line about it and
            // switch the trigger to immediate, as the next session reads back.
            Assert.True(model.Connect());
            Assert.Contains("is waiting for trigger", log.Lines.Single());
            using (var sa = new SignalAnalyzer(f.SA))
            {
                Assert.False(sa.IsWaitingForTrigger());
                Assert.Equal("IMM", sa.Query(":TRIGger:WAVeform:SOURce?"));
            }
        }

        [Fact]
        public void CaptureReturnsWhatTheGeneratorPlays()
        {
            var x = InstrumentFixture.Tones(false);
            f.Play(x);
            var model = Model(out _);
            model.TriggerSource = SATriggerSource.EXT1;

            var y = model.Capture();

            Assert.Equal(2000, y.Length);
            // Mean power in dB with an offset of 30: an average |y|² of 0.01 gives
            // 10·log10(0.0001) + 30 = -10. It must be within 0.05 of the fixture level.
            Assert.InRange(10 * Math.Log10(y.Average(v => v.MagnitudeSquared) / 100) + 30, InstrumentFixture.Level - 0.05, InstrumentFixture.Level + 0.05);
            // re and im form the sum of y·conj(x), and dividing its squared magnitude by both
            // energies gives 1 only when y is a scaled, phase-rotated copy of x.
            double re = x.Select((v, i) => y[i].Real * v.Real + y[i].Imaginary * v.Imaginary).Sum();
            double im = x.Select((v, i) => y[i].Imaginary * v.Real - y[i].Real * v.Imaginary).Sum();
            Assert.InRange((re * re + im * im) / (y.Sum(v => v.MagnitudeSquared) * x.Sum(v => v.MagnitudeSquared)), 0.999, 1.0);
        }

        /// <summary>
        /// A 1,000,000-sample capture length is ranged over only 200000 samples, so the sweep time
        /// read back is 200000 / SampleRate.
        /// </summary>
        [Theory]
        [InlineData(2000, 2000)]
        [InlineData(1000000, 200000)]
        public void SARangerSendsTheModelAndRangesOverAtMost200000Samples(long captureLength, int measured)
        {
            f.Play(InstrumentFixture.Tones(false));
            var model = Model(out _);
            model.CaptureLength = captureLength;
            using (var connection = model.Build(null))
            {
                // Moving the center away first shows that Run sends the model's frequency instead
                // of keeping the instrument's.
                connection.SA.SendNumber(":FREQuency:CENTer", 2e9);
                new SARanger(model).Run(connection);

                Assert.Equal(InstrumentFixture.Frequency, connection.SA.QueryNumber(":FREQuency:CENTer?"));
                Assert.Equal(measured / InstrumentFixture.SampleRate, connection.SA.QueryNumber(":WAVeform:SWEep:TIME?"));
                // The range must lie between the fixture level and 15 above it.
                Assert.InRange(connection.SA.QueryNumber(":POWer:RF:RANGe?"), InstrumentFixture.Level, InstrumentFixture.Level + 15);
            }
        }

        [Fact]
        public void BuildGivesANewAnalyzerWithTheApplicationsLogAndDisconnectClearsTheFlag()
        {
            var model = Model(out var log);
            var connection = model.Build(null);
            var first = connection.SA;

            // Passing an existing connection returns that same object but replaces its SA value,
            // as NotSame shows.
            Assert.Same(connection, model.Build(connection));
            Assert.NotSame(first, connection.SA);
            Assert.Equal(f.SA, connection.SA.Address);
            Assert.Same(log, connection.SA.Log);
            // Both Connect overloads, with and without a given connection, must leave IsConnected
            // false after the matching Disconnect.
            Assert.True(model.Connect(connection));
            model.Disconnect(connection);
            Assert.False(model.IsConnected);

            Assert.True(model.Connect());
            model.Disconnect();
            Assert.False(model.IsConnected);
        }

        [Fact]
        public void UpdateToModelSharesTheAnalyzerSettingsAndDriver()
        {
            var model = new SACaptureModel();
            var dest = new SignalAnalyzerModel();

            model.UpdateToModel(dest);
            // Frequency is set only after UpdateToModel, so dest reading 3e9 shows the settings
            // are shared rather than copied.
            model.Frequency = 3e9;

            Assert.Same(model.SignalAnalyzerModel.SettingList, dest.SettingList);
            Assert.Equal(3e9, dest.Frequency);
            Assert.Same(model.SignalAnalyzerModel.Driver, dest.Driver);
        }
    }
}
