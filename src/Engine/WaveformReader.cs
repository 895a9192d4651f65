using System.Linq;

namespace SignalStudio.Engine
{
    /// <summary>
    /// An engine whose Run reads a waveform into Output.
    /// </summary>
    public abstract class WaveformReader : EngineBase
    {
        public SmallWaveform64 Output { get; set; }

        /// <summary>
        /// Runs the reader and returns it.
        /// </summary>
        public WaveformReader Go()
        {
            Run();
            return this;
        }
    }

    /// <summary>
    /// Reads an IQ file into a waveform at the given sample rate, with all markers low.
    /// </summary>
    public class UserDefinedFileReader : WaveformReader
    {
        public UserDefinedFileReader(IQFile file, double sampleRate)
        {
            File = file;
            SampleRate = sampleRate;
        }

        public IQFile File { get; private set; }

        public double SampleRate { get; private set; }

        /// <summary>
        /// The name of the file read, handed on to the IQ file.
        /// </summary>
        public string FileName
        {
            get { return File.GetType().GetProperty("FileName")?.GetValue(File) as string; }
            set { Function.SetProperty(File, "FileName", value); }
        }

        public override void Run(Connection connection = null)
        {
            File.Log = Log;
            var iq = File.ReadComplex64().ToArray();
            Output = new SmallWaveform64(iq, new byte[iq.Length]) { SampleRate = SampleRate };
        }
    }
}
