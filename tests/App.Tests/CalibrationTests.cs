/*
 * Checks the playback calibration path against the shared instrument fixture. A downloader puts
 * the calibration waveform on the generator, the capture model records it played back, and Measure
 * turns that capture into a response file. The Playback helper sets the calibration's sample rate,
 * 2e6 bandwidth, average count and output file on the selected generator model. The tests then
 * check the instrument state, the written file, and failures that must leave no file behind.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using SignalStudio;
using SignalStudio.Engine;
using SignalStudio.Hardware.Playback;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Every class in this collection shares one InstrumentFixture, and xUnit runs tests of one
    /// collection one at a time rather than in parallel.
    /// </summary>
    [Collection("Instruments")]
    public class CalibrationTests
    {
        private readonly InstrumentFixture f;

        public CalibrationTests(InstrumentFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// The application's generator playback, its calibration at the fixture's sample rate with
        /// tones within ±1 MHz.
        /// </summary>
        private static SGPlaybackModel Playback(ApplicationBase application, int averageCount, string fileName)
        {
            var playback = (SGPlaybackModel)application.PlaybackManager.SelectedItem;
            playback.CalibrationModel.SampleRate = InstrumentFixture.SampleRate;
            playback.CalibrationModel.Bandwidth = 2e6;
            playback.CalibrationModel.AverageCount = averageCount;
            playback.CalibrationModel.FileName = fileName;
            return playback;
        }

        [Fact]
        public void TheDownloaderStoresTheCalibrationWaveformOnTheGeneratorAndSelectsIt()
        {
            PlaybackModel playback = Playback(ApplicationTests.Compose().SelectedApplication, 10, string.Empty);
            ((SGPlaybackModel)playback).SignalGeneratorModel.Address = f.SG;
            // The downloader is created from the model first, and Build then opens the connection
            // it runs on.
            var downloader = CalibrationModel.CreateCalibrationDownloader(playback, "N7614B-H");
            f.Play(InstrumentFixture.Tones(false));

            using (var connection = playback.Build())
            {
                downloader.Run(connection);

                // Asked in the same session, so after what the download sent.
                var sg = connection.SG;
                // An empty error queue shows that every command the download sent was accepted.
                Assert.Equal(string.Empty, sg.CheckErrorQueue());
                Assert.EndsWith("Calibration\"", sg.Query(":RADio:ARB:WAVeform?").Trim());
                // The stored waveform must hold exactly BlockLength points under the calibration
                // file name.
                Assert.Equal(CalibrationModel.BlockLength, sg.QueryWaveformPoints(CalibrationModel.InstrumentFileName));
            }
        }

        [Fact]
        public void MeasureAlignsTheCaptureOfTheCalibrationWaveformAndWritesItsFlatResponse()
        {
            var file = Path.GetTempFileName();
            try
            {
                var application = ApplicationTests.Compose().SelectedApplication;
                var calibration = Playback(application, 4, file).CalibrationModel;
                f.Play(CalibrationModel.CreateCalibrationDownloader((PlaybackModel)application.PlaybackManager.SelectedItem, "N7614B-H").Waveform.IQArray());

                // As the calibration dialog measures.
                var capture = (CaptureModel)application.CaptureManager.SelectedItem;
                capture.Address = f.SA;
                capture.SampleRate = calibration.SampleRate;
                var iqCapture = capture.CreateIQCapture();
                // With AverageCount 4 this asks for 4096 * 7 = 28672 samples.
                iqCapture.NumberOfSamples = 4096 * (calibration.AverageCount + 3);
                using (var connection = capture.Build())
                {
                    iqCapture.Run(connection);
                }

                // Measure writes to the calibration's FileName, which is the temp file set through
                // Playback.
                calibration.Measure(iqCapture.Output);

                // Tones on the bins within ±1 MHz but 0 Hz: 409 a side at 10 MHz / 4096.
                var values = File.ReadLines(file).Skip(1).Select(x => x.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
                // 818 rows is 2 * 409, because the 0 Hz bin is left out; the first row is the
                // lowest negative bin.
                Assert.Equal(818, values.Length);
                Assert.Equal(-409 * InstrumentFixture.SampleRate / 4096, values[0][0]);
                Assert.Equal(409 * InstrumentFixture.SampleRate / 4096, values[817][0], 6);
                // For a flat response, the second column must stay within ±0.1 and the third
                // within ±1 on every row.
                Assert.All(values, x => Assert.InRange(x[1], -0.1, 0.1));
                Assert.All(values, x => Assert.InRange(x[2], -1, 1));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// One sample short of two 4096 blocks is rejected as an argument. Exactly two blocks pass
        /// the length check but fail to sync, because noise holds no calibration waveform.
        /// </summary>
        [Theory]
        [InlineData(4096 * 2 - 1, typeof(ArgumentException))]
        [InlineData(4096 * 2, typeof(CoarseSyncFailException))]
        public void MeasureOfTooFewSamplesOrOfNoCalibrationWaveformFailsAndWritesNothing(int length, Type exception)
        {
            // A name that does not exist yet, so File.Exists below tells whether Measure created
            // the file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            var calibration = Playback(ApplicationTests.Compose().SelectedApplication, 2, file).CalibrationModel;
            // The fixed seed makes the noise, and so the failure, the same on every run.
            var random = new Random(3);
            var noise = Enumerable.Range(0, length).Select(x => new Complex(random.NextDouble() - 0.5, random.NextDouble() - 0.5)).ToArray();

            Assert.Throws(exception, () => calibration.Measure(noise));
            Assert.False(File.Exists(file));
        }
    }
}
