/*
 * Tests SGPlaybackModel against the generator that the shared instruments fixture serves at f.SG.
 * Model hosts each model under an application that carries a ModelLog and an export service, then
 * points it at that address. The tests drive connect, download, play, amplitude and waveform
 * selection through the model. They read the result back over a separate SignalGenerator
 * connection or from the fixture's Generator state. One fixture serves the whole collection, so
 * any test that changes the fixture's model number or options puts them back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SignalStudio;
using SignalStudio.Hardware.Playback;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// A log that keeps what it is told.
    /// </summary>
    internal sealed class ModelLog : Log
    {
        /// <summary>
        /// Each write lands here in order as "level: message", so tests can count the lines and
        /// match their prefixes.
        /// </summary>
        public readonly List<string> Lines = new List<string>();

        protected override void Write(string level, string message)
        {
            Lines.Add(level + ": " + message);
        }

        /// <summary>
        /// Puts the model under an application that offers this log and the export service.
        /// </summary>
        public static ModelLog Host(ModelBase model)
        {
            var log = new ModelLog();
            var application = new ApplicationBase();
            application.AddService(typeof(Log), log);
            application.AddService(typeof(ExportServiceBase), new ExportServiceBase());
            // Parent is set after both services are added, so the model's Get<ExportServiceBase>()
            // and its log writes resolve through this application.
            model.Parent = application;
            return log;
        }
    }

    [Collection("Instruments")]
    public class PlaybackModelTests
    {
        /// <summary>
        /// Every class in the "Instruments" collection gets this same fixture instance, and xUnit
        /// does not run those classes in parallel.
        /// </summary>
        private readonly InstrumentFixture f;

        public PlaybackModelTests(InstrumentFixture fixture)
        {
            f = fixture;
        }

        private SGPlaybackModel Model(out ModelLog log)
        {
            var model = new SGPlaybackModel();
            log = ModelLog.Host(model);
            model.SignalGeneratorModel.Address = f.SG;
            return model;
        }

        /// <summary>
        /// Each query opens its own connection and disposes it, so the answer shows the generator's
        /// state apart from any connection the model holds.
        /// </summary>
        private string Query(string command)
        {
            using (var sg = new SignalGenerator(f.SG))
            {
                return sg.Query(command);
            }
        }

        /// <summary>
        /// *RST drops whatever waveform and ARB state earlier tests left on the shared generator.
        /// </summary>
        private void Reset()
        {
            using (var sg = new SignalGenerator(f.SG))
            {
                sg.Send("*RST");
            }
        }

        [Theory]
        [InlineData("N5182B", "656", true)]
        [InlineData("N5182B", "653", false)]
        [InlineData("N5172B", "655", true)]
        [InlineData("N5172B", "656", false)]
        [InlineData("N5182A", "654", true)]
        [InlineData("N5182A", "657", false)]
        [InlineData("E4438C", "601", true)]
        [InlineData("E4438C", "656", false)]
        public void ConnectChecksTheOptionsTheModelNumberNeeds(string modelNumber, string options, bool accepted)
        {
            // Each model number is paired with one option string it accepts and one it rejects.
            f.Generator.Model = modelNumber;
            f.Generator.Options = options;
            try
            {
                var model = Model(out _);
                using (var connection = model.Build())
                {
                    // A rejected Connect throws, but the test still expects IsConnected to be true
                    // afterwards; only Disconnect clears it.
                    Assert.Equal(accepted, Record.Exception(() => model.Connect(connection)) == null);
                    Assert.True(model.IsConnected);
                    model.Disconnect(connection);
                    Assert.False(model.IsConnected);
                }

                // The parameterless Connect builds its own connection, and GetExtOptions then
                // returns the option string exactly as the generator reported it.
                Assert.Equal(accepted, Record.Exception(() => model.Connect()) == null);
                Assert.Equal(options, model.GetExtOptions());
            }
            finally
            {
                f.Generator.Model = "N5182B";
                f.Generator.Options = "656";
            }
        }

        [Theory]
        [InlineData("tone", true, "\"WFM1:tone\"")]
        [InlineData("BAD:tone", false, "\"\"")]
        public void DownloadOfSamplesSelectsThemStartsTheArbAndLogsQueuedErrors(string name, bool played, string selected)
        {
            Reset();
            var model = Model(out var log);

            // The samples overload stores the waveform under WFM1. For a name the generator
            // refuses, nothing is selected (an empty quoted name) and the ARB stays off.
            Assert.Equal(played, model.Download(InstrumentFixture.Tones(true), name));
            Assert.Equal(selected, Query(":RADio:ARB:WAVeform?"));
            Assert.Equal(played ? "1" : "0", Query(":RADio:ARB?"));
            Assert.Equal(played ? 0 : 2, log.Lines.Count);
            // Because || short-circuits, the log lines are only indexed when the download failed.
            // In that case exactly two exist: the transfer failure, then the queued error.
            Assert.True(played || log.Lines[0].Contains("Failed to transfer") && log.Lines[1].Contains("-257,"));
        }

        [Fact]
        public void DownloadOfAnExportedWaveformFileStoresItSetsItsMarkerAndStartsTheArb()
        {
            f.Play(InstrumentFixture.Tones(false));
            var model = Model(out var log);
            var waveform = new SmallWaveform64(InstrumentFixture.Tones(false), new byte[2000]) { SampleRate = InstrumentFixture.SampleRate };
            waveform.UpdateExportService(model.Get<ExportServiceBase>());
            // ExportToTempFile goes through the export service, which is why UpdateExportService
            // must be called first.
            var path = waveform.ExportToTempFile("tone");

            // The file overload stores into SWFM1, not into WFM1 as the samples overload does, and
            // the stored bytes match the file byte for byte.
            Assert.True(model.Download(path, "tone"));
            using (var sg = new SignalGenerator(f.SG))
            {
                Assert.Equal(File.ReadAllBytes(path), sg.QueryBlock(":MMEMory:DATA? \"SWFM1:tone\""));
                Assert.Equal("\"SWFM1:tone\"", sg.Query(":RADio:ARB:WAVeform?"));
                Assert.True(sg.ArbEnabled);
            }

            // The marker the download set is read from the fixture's playing state: for marker 1,
            // NextEdge from position 0 returns 0.
            Assert.Equal(0L, f.Generator.Playing().NextEdge(1, InstrumentFixture.SampleRate, 0));
            Assert.Empty(log.Lines);
            File.Delete(path);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheDownloaderSendsTheWaveformFileMirroredWhenAsked(bool mirror)
        {
            var model = Model(out _);
            model.MirrorSpectrumEnabledSetting.Value = mirror;
            var iq = InstrumentFixture.Tones(false);
            // Markers cycle 0, 1, 2 by sample index, so a dropped or shifted marker byte changes
            // the comparison.
            var markers = iq.Select((x, i) => (byte)(i % 3)).ToArray();
            using (var connection = model.Build())
            {
                model.CreateDownloader().Download(connection, new SmallWaveform64(iq, markers) { SampleRate = 1e6 }, "cal");
                Assert.Equal("\"SWFM1:cal\"", connection.SG.Query(":RADio:ARB:WAVeform?"));
                var file = WaveformFile.Read(connection.SG.QueryBlock(":MMEMory:DATA? \"SWFM1:cal\""));
                Assert.Equal(markers, file.Markers);
                // The file holds IQ scaled so that its largest component magnitude is 1. For
                // example, a peak of 0.5 gives scale 2.
                var scale = 1 / iq.Max(x => Math.Max(Math.Abs(x.Real), Math.Abs(x.Imaginary)));
                // Mirroring negates only the imaginary part. The 1e-4 tolerance allows for the
                // file's sample resolution.
                Assert.InRange(Enumerable.Range(0, iq.Length).Max(i => Math.Abs((mirror ? -1 : 1) * iq[i].Imaginary * scale - file.IQ[i].Imaginary)), 0, 1e-4);
            }
        }

        [Theory]
        [InlineData(true, 100e6, null)]
        [InlineData(true, 150e6, "Failed to play the waveform. Please check signal generator settings and licenses.")]
        [InlineData(false, 100e6, "-221,")]
        public void PlayLevelsWithoutAlcAndRaisesWhyTheArbStaysOff(bool selected, double sampleClock, string message)
        {
            f.Play(InstrumentFixture.Tones(false));
            // Without a selected waveform, the ARB cannot start and the generator queues an error
            // whose text begins with the expected code.
            if (!selected)
            {
                Reset();
            }

            var model = Model(out _);
            // With a waveform selected, 150e6 is a sample clock at which the ARB stays off, and
            // the model raises its generic message.
            model.SampleClock = sampleClock;
            model.Amplitude = -7;
            using (var connection = model.Build())
            {
                // The assertion on Play's result sits inside the recorded lambda, so a false
                // return also shows up as an exception.
                var error = Record.Exception(() => Assert.True(model.Play(connection, 1)));
                if (message == null)
                {
                    Assert.Null(error);
                    Assert.Equal(-7, f.Generator.Playing().Power);
                    return;
                }

                Assert.IsType<InvalidInstrumentException>(error);
                Assert.StartsWith(message, error.Message);
            }
        }

        [Fact]
        public void SelectWaveformAndSendAmplitudeReachTheGenerator()
        {
            f.Play(InstrumentFixture.Tones(false));
            var model = Model(out _);
            using (var connection = model.Build())
            {
                // A second waveform is loaded straight through the connection, so SelectWaveform
                // has something other than the playing one to pick.
                connection.SG.Download(InstrumentFixture.Tones(true), "other", false);
                model.SelectWaveform(connection, "WFM1:other");
                model.Amplitude = -3;
                model.SendAmplitude(connection);
            }

            Assert.Equal("\"WFM1:other\"", Query(":RADio:ARB:WAVeform?"));
            Assert.Equal(-3, f.Generator.Playing().Power);
        }

        [Fact]
        public void InMultiChannelModePlaySendAmplitudeAndDownloadsDriveTheChannelsGenerator()
        {
            f.Play(InstrumentFixture.Tones(false));
            var model = Model(out var log);
            // In multi-channel mode the connection has no SG of its own, yet Play, SendAmplitude,
            // both downloads and the downloader still reach the fixture's generator.
            model.MultiChannelEnabledSetting.Value = true;
            using (var connection = model.Build())
            {
                Assert.Null(connection.SG);
                Assert.True(model.Play(connection, 1));
                model.Amplitude = -3;
                model.SendAmplitude(connection);
            }

            Assert.Equal(-3, f.Generator.Playing().Power);
            var waveform = new SmallWaveform64(InstrumentFixture.Tones(true), new byte[2000]) { SampleRate = InstrumentFixture.SampleRate };
            waveform.UpdateExportService(model.Get<ExportServiceBase>());
            var path = waveform.ExportToTempFile("burst");
            Assert.True(model.Download(path, "burst"));
            Assert.Equal("\"SWFM1:burst\"", Query(":RADio:ARB:WAVeform?"));
            using (var connection = model.Build())
            {
                model.CreateDownloader().Download(connection, waveform, "cal");
            }

            Assert.Equal("\"SWFM1:cal\"", Query(":RADio:ARB:WAVeform?"));
            Assert.Empty(log.Lines);
            File.Delete(path);
        }

        [Fact]
        public void UpdateToModelHandsTheSettingsAndDriverToAnRFSignalGeneratorModel()
        {
            var model = Model(out _);
            var dest = new RFSignalGeneratorModel();
            var other = new SignalGeneratorModel();
            // The plain model's driver is captured first, to show that UpdateToModel leaves it in
            // place.
            var driver = other.Driver;

            model.UpdateToModel(dest);
            model.UpdateToModel(other);
            // The frequency is set after the update and still shows on dest, because dest now
            // shares the model's setting list.
            model.Frequency = 2.5e9;

            Assert.Equal("RFSignalGenerator", dest.ConfigurationType);
            Assert.Same(model.SignalGeneratorModel.SettingList, dest.SettingList);
            Assert.Equal(2.5e9, dest.Frequency);
            Assert.Same(model.SignalGeneratorModel.Driver, dest.Driver);
            Assert.Same(driver, other.Driver);
        }
    }
}
