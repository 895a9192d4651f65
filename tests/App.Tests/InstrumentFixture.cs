extern alias StandIn;

using System;
using System.IO;
using System.Linq;
using SignalStudio;
using StandIn::Instruments;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Test classes marked with the "Instruments" collection share this one fixture instance, and
    /// so share one server and one pair of devices.
    /// </summary>
    [CollectionDefinition("Instruments")]
    public class InstrumentCollection : ICollectionFixture<InstrumentFixture>
    {
    }

    /// <summary>
    /// The device stand-in, started in-process on free ports: a generator joined to an analyzer.
    /// </summary>
    public sealed class InstrumentFixture : IDisposable
    {
        public const double Frequency = 1e9, Level = -10, SampleRate = 10e6;

        private readonly InstrumentServer server = new InstrumentServer();
        private readonly string options;

        public InstrumentFixture()
        {
            Generator = new SignalGeneratorDevice();
            Analyzer = new SignalAnalyzerDevice(Generator);
            // Keeps the analyzer's options as first built, so that Play can restore them after a
            // test has changed them.
            options = Analyzer.Options;
            SG = server.Add(Generator, 0);
            SA = server.Add(Analyzer, 0);
        }

        public SignalGeneratorDevice Generator { get; private set; }

        public SignalAnalyzerDevice Analyzer { get; private set; }

        public string SG { get; private set; }

        public string SA { get; private set; }

        /// <summary>
        /// Eight tones within ±1.5 MHz at SampleRate, 2000 samples (200 µs); a burst is on for the
        /// first half only.
        /// </summary>
        public static Complex[] Tones(bool burst)
        {
            // The fixed seed gives the same phases, and so the same signal, on every run.
            var random = new Random(7);
            var phases = Enumerable.Range(0, 8).Select(i => 2 * Math.PI * random.NextDouble()).ToArray();
            // Tone i makes (-270 + 80i) cycles in 2000 samples, which is 5 kHz per cycle at 10
            // MHz: from -1.35 MHz for i = 0 to +1.45 MHz for i = 7. With burst set, samples from
            // 1000 onward are zero.
            return Enumerable.Range(0, 2000).Select(n => burst && n >= 1000 ? Complex.Zero : Enumerable.Range(0, 8)
                .Select(i => Math.PI * 2 * (-270 + 80 * i) * n / 2000.0 + phases[i])
                .Aggregate(Complex.Zero, (sum, p) => new Complex(sum.Real + Math.Cos(p), sum.Imaginary + Math.Sin(p)))).ToArray();
        }

        /// <summary>
        /// Presets both instruments and plays iq as "test" at Frequency and Level, with marker 1
        /// on its first 20 samples: sent as samples, or as a .wfm file through FileDownloader.
        /// </summary>
        public void Play(Complex[] iq, bool viaFile = false)
        {
            Analyzer.Options = options;
            using (var sa = new SignalAnalyzer(SA))
            {
                sa.Send("*RST");
                sa.Send("*CLS");
            }

            using (var sg = new SignalGenerator(SG))
            {
                sg.Send("*RST");
                sg.Send("*CLS");
                if (viaFile)
                {
                    var path = Path.Combine(Path.GetTempPath(), "test" + WaveformFile.Extension);
                    // The marker bytes set marker 1 on samples 0 to 19, matching SetMarker("test",
                    // 1, 1, 20) in the sample path.
                    WaveformFile.Write(path, iq, iq.Select((x, i) => (byte)(i < 20 ? 1 : 0)).ToArray(), SampleRate);
                    new FileDownloader().Download(sg, new DownloadItem(StorageUnit.SWFM1, path) { InstrumentFileName = "test", SelectedAfterDownload = true });
                    File.Delete(path);
                }
                else
                {
                    sg.Download(iq, "test", true);
                    sg.SetMarker("test", 1, 1, 20);
                    sg.SendNumber(":RADio:ARB:SCLock:RATE", SampleRate);
                }

                sg.SendNumber(":FREQuency", Frequency);
                sg.Amplitude = Level;
                sg.ArbEnabled = true;
                sg.RFOutputEnabled = true;
                // Any text left in the generator's error queue fails the test.
                Assert.Equal(string.Empty, sg.CheckErrorQueue());
            }
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }
}
