/*
 * Drives a calibration run from a screen. The constructor aligns the calibration settings with the
 * playback model and shows those whose category starts with "1." in a property grid. Calibrate
 * runs Download and then MeasureSignal inside a progress dialog. Download builds and connects both
 * models on one connection, sends the calibration waveform and plays it at that waveform's RMS
 * level. MeasureSignal captures at the calibration sample rate on a separate connection and passes
 * the samples to CalibrationModel.Measure.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using SignalStudio.Controls;
using SignalStudio.Framework.Results;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using SignalStudio.Hardware.Playback;
using SignalStudio.Hardware.Capture;
using System.IO;

namespace SignalStudio.Hardware.Calibration
{
    public class CalibrationViewModel : Screen
    {
        PlaybackModel playbackModel;
        CaptureModel captureModel;

        public PropertyGridViewModel PropertyGridViewModel { get; private set; }
        public bool DebugEnabled { get; set; }

        public CalibrationViewModel(PlaybackModel playbackModel, CaptureModel captureModel)
        {
            this.DisplayName = "Calibration";

            this.playbackModel = playbackModel;
            this.captureModel = captureModel;
            // The sample rate follows the playback sample clock, and a bandwidth at or above it is
            // cut to 75% of it: a rate of 100 with a bandwidth of 120 gives a bandwidth of 75.
            playbackModel.CalibrationModel.SampleRate = playbackModel.SampleClock;
            if (playbackModel.CalibrationModel
                .Bandwidth >= playbackModel.CalibrationModel.SampleRate)
            {
                playbackModel.CalibrationModel.Bandwidth = playbackModel.CalibrationModel.SampleRate * 0.75;
            }

            this.PropertyGridViewModel = new PropertyGridViewModel(
                this.playbackModel.CalibrationModel.SortedSettings()
                .Where(x => x.Category.Return("").StartsWith("1.")));

            this.DebugEnabled = Debugger.IsAttached;
        }

        public void Download()
        {
            var downloader = CalibrationModel.CreateCalibrationDownloader(
                this.playbackModel, "N7614B-H");

            // Both models are built and connected on this one connection before playback is
            // prepared, and the connection is disposed when the block ends.
            using (var connection = new Connection())
            {
                playbackModel.Build(connection);
                playbackModel.Connect(connection);
                captureModel.Build(connection);
                captureModel.Connect(connection);

                this.playbackModel.Prepare(connection);
                downloader.Run(connection);
                this.playbackModel.Play(connection, downloader.Waveform.Rms);
            }
        }

        public void MeasureSignal()
        {
            this.captureModel.SampleRate = this.playbackModel.CalibrationModel.SampleRate;
            var capture = this.captureModel.CreateIQCapture();
            // Captures AverageCount + 3 blocks: an AverageCount of 10 gives 13 × BlockLength
            // samples.
            capture.NumberOfSamples = CalibrationModel.BlockLength * (this.playbackModel.CalibrationModel.AverageCount + 3);

            using (var connection = this.captureModel.Build())
            {
                capture.Run(connection);
            }
            this.playbackModel.CalibrationModel.Measure(capture.Output);
        }

        public void Calibrate()
        {
            // Holding left Ctrl turns debugging on for this screen and notifies the view; nothing
            // here turns it back off.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                this.DebugEnabled = true;
                NotifyOfPropertyChange(() => DebugEnabled);
            }

            var log = this.playbackModel.Get<Log>();
            // A blank file name stops the run with a warning before any hardware is touched.
            if (string.IsNullOrWhiteSpace(this.playbackModel.CalibrationModel.FileName))
            {
                log.Warning("File name is not specified.");
                return;
            }

            var success = false;
            var vw = new ProgressViewModel()
            {
                DisplayName = "Calibration",
                Action = x =>
                {
                    log.Info("Transfer calibration waveform.");
                    this.Download();
                    log.Info("Measure the results.");
                    this.MeasureSignal();
                    // This is set only once both steps return, so an exception handled by
                    // ExceptionAction leaves it false and the completion message is skipped.
                    success = true;
                },
                CancelAction = x => { },
                CancelVisible = false,
                ExceptionAction = (sender, ex) => log.Error(ex)
            };
            vw.Do(i => Loader.ShowDialog(i));
            if (success)
            {
                log.Info("Calibration completed. The calibration file is {0}.", 
                    this.playbackModel.CalibrationModel.FileName);
            }
        }

        public void OK()
        {
            this.TryCloseAsync();
        }
    }
}
