using System;

namespace SignalStudio
{
    /// <summary>
    /// Calibration of a playback model: a waveform within Bandwidth at SampleRate is played, its
    /// capture measured, and the frequency response written to FileName.
    /// </summary>
    public class CalibrationModel : ModelBase
    {
        public double SampleRate { get; set; }

        public double Bandwidth { get; set; }

        public int AverageCount { get; set; }

        public string FileName { get; set; }

        public void Measure(Complex[] captured) => throw new NotImplementedException();

        public static CalibrationDownloader CreateCalibrationDownloader(PlaybackModel playbackModel, string modelNumber) => throw new NotImplementedException();
    }

    /// <summary>
    /// Builds the calibration waveform and downloads it to a playback model's generator.
    /// </summary>
    public class CalibrationDownloader
    {
        public SmallWaveform64 Waveform { get; private set; }

        public void Run(Connection connection) => throw new NotImplementedException();
    }
}
