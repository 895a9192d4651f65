using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MatlabStandIn;
using SignalStudio;
using SignalStudio.Controls;
using SignalStudio.Engine;
using SignalStudio.Framework;
using SignalStudio.Hardware.Calibration;
using SignalStudio.Hardware.Capture;
using SignalStudio.Hardware.Playback;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Stands for the window manager and the user before it: a progress dialog runs until its work
    /// is done; any other dialog is answered by Answer. The message boxes are made here too.
    /// </summary>
    internal sealed class Dialogs : IWindowManager
    {
        /// <summary>
        /// Every root model passed to ShowDialogAsync, in call order; tests count these to tell
        /// which dialogs a code path opened.
        /// </summary>
        public readonly List<object> Shown = new List<object>();

        /// <summary>
        /// Called for each dialog that is not a progress dialog, and the default accepts. A test
        /// can replace it to fill in the dialog's view model before returning the result.
        /// </summary>
        public Func<object, bool?> Answer = x => true;

        public static Dialogs Install()
        {
            var dialogs = new Dialogs();
            // Only the window manager and the message-box factory resolve; every other type comes
            // back null. Install replaces the static IoC.GetInstance, so the last Install applies
            // to everything that resolves afterwards.
            IoC.GetInstance = (type, key) => type == typeof(IWindowManager) ? dialogs
                : type == typeof(Func<IMessageBox>) ? (Func<IMessageBox>)(() => new MessageBoxViewModel())
                : (object)null;
            return dialogs;
        }

        public Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Shown.Add(rootModel);
            var progress = rootModel as ProgressViewModel;
            if (progress == null)
            {
                // A non-progress dialog does no work of its own here; its result is whatever
                // Answer returns for that view model.
                return Task.FromResult(Answer(rootModel));
            }

            ((IActivate)progress).ActivateAsync(CancellationToken.None).Wait();
            // Activation is waited on synchronously so the progress work has started. The test
            // then spins up to 20 seconds for Completed and fails if the work never finishes;
            // after that the dialog reports true.
            Assert.True(SpinWait.SpinUntil(() => progress.Completed, 20000));
            return Task.FromResult<bool?>(true);
        }

        /// <summary>
        /// Any code that opens a modeless window fails the test with NotSupportedException.
        /// </summary>
        public Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null) => throw new NotSupportedException();
    }

    /// <summary>
    /// xUnit runs the tests of the "Instruments" collection one at a time and hands them the same
    /// InstrumentFixture, so they share one generator and one analyser.
    /// </summary>
    [Collection("Instruments")]
    public class DialogTests
    {
        private readonly InstrumentFixture f;
        /// <summary>
        /// Created if missing and reused across tests; each test overwrites or deletes the files it
        /// checks.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dialog tests");

        public DialogTests(InstrumentFixture fixture)
        {
            f = fixture;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The application as the program composes it, its models at the stand-in's instruments,
        /// the generator preset, MATLAB started when asked.
        /// </summary>
        private ApplicationBase Application(bool matlab = false)
        {
            // The *RST that follows resets the generator, so waveform selection and ARB state from
            // an earlier test do not carry over.
            var application = ApplicationTests.Compose().SelectedApplication;
            ((SGPlaybackModel)application.PlaybackManager.SelectedItem).SignalGeneratorModel.Address = f.SG;
            ((CaptureModel)application.CaptureManager.SelectedItem).Address = f.SA;
            using (var sg = new SignalGenerator(f.SG))
            {
                sg.Send("*RST");
            }

            if (matlab)
            {
                Assert.NotNull(typeof(AutomationServer).Assembly);
                application.MatlabModel.Start();
            }

            return application;
        }

        private static SGPlaybackModel Playback(ApplicationBase application) => (SGPlaybackModel)application.PlaybackManager.SelectedItem;

        private string Query(string command)
        {
            // A new session per query, disposed at once, so no connection stays open between a
            // download and the checks.
            using (var sg = new SignalGenerator(f.SG))
            {
                return sg.Query(command);
            }
        }

        private Complex[] Stored(string name, out byte[] markers)
        {
            using (var sg = new SignalGenerator(f.SG))
            {
                // Reads the stored waveform file back from the generator's SWFM1 catalog as a
                // binary block, parses it, hands out its marker bytes and returns its IQ samples.
                var file = WaveformFile.Read(sg.QueryBlock(":MMEMory:DATA? \"SWFM1:" + name + "\""));
                markers = file.Markers;
                return file.IQ;
            }
        }

        [Theory]
        [InlineData("a.wfm")]
        [InlineData("a.mat")]
        [InlineData("a.txt")]
        [InlineData("a.csv")]
        [InlineData("a.bin")]
        [InlineData("I.txt", "Q.txt")]
        [InlineData("a.mat", "Q.txt")]
        [InlineData("a.xyz")]
        public void DownloadOfFilesLandsOnTheGeneratorUnderTheClippedName(params string[] names)
        {
            // The fixture's tone waveform; the stored-length check below expects 2000 samples from
            // it.
            var iq = InstrumentFixture.Tones(false);
            // Every case shares the prefix "my long tone file name " and expects the generator
            // name "my_long_tone_file_name", so neither the per-case suffix nor the extension
            // survives and the spaces become underscores.
            var paths = names.Select(x => Path.Combine(folder, "my long tone file name " + x)).ToArray();
            var ext = Path.GetExtension(paths[0]);
            // Only an I/Q pair of text files goes through IQTwoTextFiles. The ("a.mat", "Q.txt")
            // pair falls to the MATLAB branch, writes only a.mat, and must still play.
            if (paths.Length == 2 && ext == ".txt")
            {
                new IQTwoTextFiles(string.Join(",", paths)).WriteComplex64(iq);
            }
            else if (ext == ".wfm")
            {
                WaveformFile.Write(paths[0], iq, new byte[iq.Length], InstrumentFixture.SampleRate);
            }
            else
            {
                // Anything not .mat or .bin, .xyz included, is written as a single text file. The
                // .xyz case therefore has readable content, and its expected failure to play comes
                // from the extension alone.
                IQFile file = ext == ".mat" ? new IQMatlabFile(paths[0]) : ext == ".bin" ? new IQUserFile(paths[0]) : (IQFile)new IQTextFile(paths[0]);
                file.WriteComplex64(iq);
            }

            new PlaybackViewModel(Playback(Application())).DoDownloadIQFile(paths);

            var played = ext != ".xyz";
            // With nothing downloaded, the generator reports an empty waveform name and ARB off.
            Assert.Equal(played ? "\"SWFM1:my_long_tone_file_name\"" : "\"\"", Query(":RADio:ARB:WAVeform?"));
            Assert.Equal(played ? "1" : "0", Query(":RADio:ARB?"));
            Assert.True(!played || Stored("my_long_tone_file_name", out _).Length == 2000);
        }

        [Theory]
        [InlineData(2000, null, "\"WFM1:sig\"")]
        [InlineData(2000, typeof(double), "\"SWFM1:sig\"")]
        [InlineData(2000, typeof(byte), "\"SWFM1:sig\"")]
        [InlineData(59, null, "\"\"")]
        public void DownloadOfAMatlabVariableTakesItsMarkersWhenItHasThem(int length, Type markerType, string selected)
        {
            var application = Application(true);
            var matlab = application.MatlabModel;
            // Marker value 2 on every fourth sample (0, 4, 8, …) and 0 elsewhere.
            var markers = Enumerable.Range(0, length).Select(i => (byte)(i % 4 == 0 ? 2 : 0)).ToArray();
            matlab.PutComplexArray("sig", InstrumentFixture.Tones(false).Take(length).ToArray());
            if (markerType != null)
            {
                // sig_marker sits beside sig in the base workspace, either as bytes or as doubles
                // offset by 0.5; both cases must store the same integer pattern.
                matlab.Service().PutWorkspaceData("sig_marker", "base", markerType == typeof(byte) ? (object)markers : markers.Select(x => x + 0.5).ToArray());
            }

            new PlaybackViewModel(Playback(application)).DoDownloadMatlabWaveform("sig");

            // Without a marker variable the selected name is under WFM1, and with one it is under
            // SWFM1. The 59-sample case selects nothing.
            Assert.Equal(selected, Query(":RADio:ARB:WAVeform?"));
            if (markerType != null)
            {
                // Marker 1 is set on the first samples after the download; marker 2 is the file's.
                Stored("sig", out var stored);
                // Masking with 2 drops bit 1, so only the variable's markers are compared.
                Assert.Equal(markers, stored.Select(x => (byte)(x & 2)));
            }
        }

        [Fact]
        public void TheVariableBrowserStartsMatlabAndListsOnlyComplexVectorsOfAtLeast60Samples()
        {
            // Installed before the first view model exists, so the progress dialog that starts
            // MATLAB runs through Dialogs.
            var dialogs = Dialogs.Install();
            var matlab = ApplicationTests.Compose().SelectedApplication.MatlabModel;
            // MATLAB is not running yet, so the first browser shows one progress dialog to start
            // it and, with an empty workspace, lists nothing.
            Assert.Empty(new VariableBrowserViewModel(matlab).Variables);
            Assert.Equal("Start MATLAB", ((ProgressViewModel)Assert.Single(dialogs.Shown)).DisplayName);
            // Each tuple is name, rows, columns and whether the variable gets an imaginary part.
            // Only the 1×60 row and the 1000×1 column are complex vectors of at least 60 samples;
            // the 2×100 matrix, the 59-sample row and the real row must be left out.
            foreach (var x in new[] { Tuple.Create("row", 1, 60, true), Tuple.Create("column", 1000, 1, true), Tuple.Create("matrix", 2, 100, true), Tuple.Create("short", 1, 59, true), Tuple.Create("real", 1, 100, false) })
            {
                var imaginary = new double[x.Item2, x.Item3];
                // One nonzero imaginary value makes the variable complex; the real case passes an
                // empty imaginary array instead.
                imaginary[0, 0] = 1;
                matlab.Service().PutFullMatrix(x.Item1, "base", new double[x.Item2, x.Item3], x.Item4 ? imaginary : new double[0]);
            }

            var vm = new VariableBrowserViewModel(matlab);
            vm.VariableName = "row";
            // A blank name is not taken, so VariableName stays "row".
            vm.VariableName = " ";

            Assert.Equal(new[] { "column", "row" }, vm.Variables);
            Assert.Equal("row", vm.VariableName);
            // MATLAB is already running, so the second browser adds no dialog.
            Assert.Single(dialogs.Shown);
        }

        [Theory]
        [InlineData(120e6, 75e6)]
        [InlineData(100e6, 75e6)]
        [InlineData(99e6, 99e6)]
        public void TheCalibrationDialogTakesTheSampleClockAndCutsATooWideBandwidth(double bandwidth, double expected)
        {
            // The 100e6 clock becomes the calibration sample rate. Bandwidths of 120e6 and 100e6
            // are cut to 75e6 while 99e6 stays, so the cut applies somewhere above 99e6.
            var playback = new SGPlaybackModel { SampleClock = 100e6 };
            var calibration = playback.CalibrationModel;
            calibration.Bandwidth = bandwidth;

            var vm = new CalibrationViewModel(playback, new SACaptureModel());

            Assert.Equal(new[] { 100e6, expected }, new[] { calibration.SampleRate, calibration.Bandwidth });
            // The grid shows exactly these four settings, in this order.
            Assert.Equal(new Setting[] { calibration.SampleRateSetting, calibration.BandwidthSetting, calibration.AverageCountSetting, calibration.FileNameSetting },
                vm.PropertyGridViewModel.Rows.Select(x => x.Setting));
        }

        [Fact]
        public void DownloadPlaysTheCalibrationWaveformAndMeasureSignalWritesTheCalibrationFile()
        {
            var application = Application();
            var playback = Playback(application);
            playback.SampleClock = InstrumentFixture.SampleRate;
            playback.Amplitude = -12;
            var calibration = playback.CalibrationModel;
            calibration.Bandwidth = 2e6;
            calibration.AverageCount = 2;
            calibration.FileName = Path.Combine(folder, "calibration.csv");
            // Deleting the old file means the lines read back can only come from MeasureSignal.
            File.Delete(calibration.FileName);
            var vm = new CalibrationViewModel(playback, (CaptureModel)application.CaptureManager.SelectedItem);
            // The generator starts out playing the tones, so Download must replace that waveform
            // with the calibration one.
            f.Play(InstrumentFixture.Tones(false));

            vm.Download();
            // Download applies the playback amplitude and selects a waveform whose name ends in
            // "Calibration".
            Assert.Equal(-12, f.Generator.Playing().Power);
            Assert.EndsWith("Calibration\"", Query(":RADio:ARB:WAVeform?"));
            vm.MeasureSignal();

            // A header line plus 818 data lines. The second comma-separated column of every data
            // line must lie within ±0.1, parsed with the invariant culture.
            var lines = File.ReadAllLines(calibration.FileName);
            Assert.Equal(819, lines.Length);
            Assert.All(lines.Skip(1), x => Assert.InRange(double.Parse(x.Split(',')[1], System.Globalization.CultureInfo.InvariantCulture), -0.1, 0.1));
        }

        [Theory]
        [InlineData("captured", true)]
        [InlineData(null, true)]
        [InlineData("captured", false)]
        public void CaptureToMatlabPutsTheCaptureUnderTheChosenName(string name, bool ok)
        {
            var dialogs = Dialogs.Install();
            var application = Application(true);
            f.Play(InstrumentFixture.Tones(false));
            var capture = (SACaptureModel)application.CaptureManager.SelectedItem;
            capture.SampleRate = InstrumentFixture.SampleRate;
            capture.CaptureLength = 2000;
            // Connect must succeed before capturing; the fixture is playing tones, so the analyser
            // has a signal.
            Assert.True(capture.Connect());
            // The browser's answer sets the name first, then accepts or cancels. A null name with
            // acceptance is the case where no variable may appear.
            dialogs.Answer = x =>
            {
                ((VariableBrowserViewModel)x).VariableName = name;
                return ok;
            };

            new SACaptureViewModel(capture, application.MatlabModel).CaptureToMatlab();

            // An accepted browser leads to one more dialog, two in all; a cancelled one stops at
            // one.
            Assert.Equal(ok ? 2 : 1, dialogs.Shown.Count);
            // "captured" exists only when a name was given and accepted, and then it holds all
            // 2000 captured samples.
            Assert.Equal(name != null && ok, application.MatlabModel.GetVariableNames().Contains("captured"));
            Assert.True(name == null || !ok || application.MatlabModel.GetComplexArray("captured").Length == 2000);
        }
    }
}
