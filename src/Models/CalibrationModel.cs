using System;
using System.Globalization;
using System.IO;
using System.Linq;
using SignalStudio.Engine;

namespace SignalStudio
{
    /// <summary>
    /// Calibration of a playback model: a multitone within Bandwidth at SampleRate is played, its
    /// capture measured, and the frequency response written to FileName.
    /// </summary>
    public class CalibrationModel : ModelBase
    {
        /// <summary>
        /// Samples in one period of the calibration waveform, and in each block Measure averages:
        /// its tones lie on the bins of a transform of this length.
        /// </summary>
        public const int BlockLength = 4096;

        /// <summary>
        /// Name of the calibration waveform on the instrument.
        /// </summary>
        public const string InstrumentFileName = "Calibration";

        public DoubleSetting SampleRateSetting = Shown(NewDoubleSetting("SampleRate", 100e6), "Sample Rate (Hz)");
        public DoubleSetting BandwidthSetting = Shown(NewDoubleSetting("Bandwidth", 80e6), "Bandwidth (Hz)");
        public Setting<int> AverageCountSetting = Shown(NewSetting("AverageCount", 10), "Average Count");
        public Setting<string> FileNameSetting = Shown(NewSetting("FileName", string.Empty), "File Name");

        public double SampleRate
        {
            get { return SampleRateSetting.Value; }
            set { SampleRateSetting.Value = value; }
        }

        public double Bandwidth
        {
            get { return BandwidthSetting.Value; }
            set { BandwidthSetting.Value = value; }
        }

        /// <summary>
        /// Blocks of BlockLength captured samples that Measure averages.
        /// </summary>
        public int AverageCount
        {
            get { return AverageCountSetting.Value; }
            set { AverageCountSetting.Value = value; }
        }

        public string FileName
        {
            get { return FileNameSetting.Value; }
            set { FileNameSetting.Value = value; }
        }

        public static CalibrationDownloader CreateCalibrationDownloader(PlaybackModel playbackModel, string modelNumber)
        {
            // The model number names the licensed feature the waveform is made for.
            var waveform = playbackModel.CalibrationModel.CreateWaveform();
            waveform.Feature = modelNumber;
            return new CalibrationDownloader(playbackModel, waveform);
        }

        /// <summary>
        /// Aligns the capture of the playing calibration waveform with it (WaveformSync), averages
        /// the spectra of its first AverageCount blocks, and writes to FileName, a line a tone in
        /// order of frequency, the response relative to its mean magnitude: "frequency (Hz),
        /// magnitude (dB),phase (degrees)" after a header line.
        /// </summary>
        public void Measure(Complex[] captured)
        {
            int blocks = AverageCount;
            if (blocks < 1 || captured.Length < BlockLength * blocks)
            {
                throw new ArgumentException(string.Format("The calibration needs {0} captured samples.", BlockLength * Math.Max(blocks, 1)), "captured");
            }

            var sync = new WaveformSync(this, false)
            {
                Reference = CreateWaveform().IQArray().Range(0, captured.Length - 1, true),
                Captured = captured
            };
            sync.Run();

            var measured = SpectrumSum(captured, blocks);
            var expected = SpectrumSum(sync.SyncedReference, blocks);
            var bins = ToneBins();
            var response = bins.Select(k => Index(k)).Select(i => measured[i] / expected[i]).ToArray();
            var scale = response.Average(x => x.Magnitude);

            var lines = bins.Select((k, i) => string.Format(CultureInfo.InvariantCulture, "{0:R},{1:F6},{2:F6}",
                k * SampleRate / BlockLength,
                20 * Math.Log10(response[i].Magnitude / scale),
                Math.Atan2(response[i].Imaginary, response[i].Real) * 180 / Math.PI));
            File.WriteAllLines(FileName, new[] { "Frequency (Hz),Magnitude (dB),Phase (deg)" }.Concat(lines));
        }

        /// <summary>
        /// One period of the calibration waveform at SampleRate: a tone on every bin within
        /// Bandwidth but 0 Hz, equal in power, with Newman's phases for a low crest factor; its
        /// peak magnitude is 1.
        /// </summary>
        internal SmallWaveform64 CreateWaveform()
        {
            var bins = ToneBins();
            var spectrum = new Complex[BlockLength];
            for (int m = 0; m < bins.Length; m++)
            {
                double phase = Math.PI * m * m / bins.Length;
                spectrum[Index(bins[m])] = new Complex(Math.Cos(phase), Math.Sin(phase));
            }

            var iq = new Complex[BlockLength];
            new Dft(BlockLength).InverseDFT(spectrum, iq, BlockLength);
            double peak = iq.MaxAbs();
            for (int n = 0; n < iq.Length; n++)
            {
                iq[n] = iq[n] * (1 / peak);
            }

            return new SmallWaveform64(iq, new byte[BlockLength]) { SampleRate = SampleRate };
        }

        private static T Shown<T>(T setting, string displayName) where T : Setting
        {
            setting.Category = "1. Calibration";
            setting.DisplayName = displayName;
            return setting;
        }

        /// <summary>
        /// The tones' bins, negative frequencies negative, in order of frequency.
        /// </summary>
        private int[] ToneBins()
        {
            int last = Math.Min((int)Math.Floor(Bandwidth / 2 / (SampleRate / BlockLength)), BlockLength / 2 - 1);
            if (last < 1)
            {
                throw new InvalidOperationException("The calibration bandwidth holds no tone at this sample rate.");
            }

            return Enumerable.Range(-last, 2 * last + 1).Where(k => k != 0).ToArray();
        }

        private static int Index(int bin) => (bin + BlockLength) % BlockLength;

        /// <summary>
        /// The sum of the spectra of the first blocks of x.
        /// </summary>
        private static Complex[] SpectrumSum(Complex[] x, int blocks)
        {
            var dft = new Dft(BlockLength);
            var sum = new Complex[BlockLength];
            var spectrum = new Complex[BlockLength];
            for (int b = 0; b < blocks; b++)
            {
                dft.ForwardDFT(x.Range(b * BlockLength, (b + 1) * BlockLength - 1, false), spectrum, BlockLength);
                for (int k = 0; k < BlockLength; k++)
                {
                    sum[k].Real += spectrum[k].Real;
                    sum[k].Imaginary += spectrum[k].Imaginary;
                }
            }

            return sum;
        }
    }

    /// <summary>
    /// Downloads the calibration waveform to a playback model's generator.
    /// </summary>
    public class CalibrationDownloader
    {
        private readonly PlaybackModel playbackModel;

        public CalibrationDownloader(PlaybackModel playbackModel, SmallWaveform64 waveform)
        {
            this.playbackModel = playbackModel;
            Waveform = waveform;
        }

        public SmallWaveform64 Waveform { get; private set; }

        /// <summary>
        /// Downloads the waveform through the playback model's downloader, which selects it.
        /// </summary>
        public void Run(Connection connection)
        {
            playbackModel.CreateDownloader().Download(connection, Waveform, CalibrationModel.InstrumentFileName);
        }
    }
}
