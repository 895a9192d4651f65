/*
 * Produces a waveform from a named variable in a running MATLAB session. Run fetches the complex
 * samples through the service, pairs them with an all-zero byte array of the same length, and sets
 * the configured sample rate on the output.
 */
namespace SignalStudio.Engine
{
    public class MatlabVariableReader : WaveformReader
    {
        public MatlabServiceBase Matlab { get; private set; }
        public string VariableName { get; private set; }
        public double SampleRate { get; private set; }

        public MatlabVariableReader(MatlabServiceBase matlab, string variableName, double sampleRate)
        {
            this.Matlab = matlab;
            this.VariableName = variableName;
            this.SampleRate = sampleRate;
        }

        /// <summary>
        /// read from matlab workspace.
        /// </summary>
        public override void Run(Connection connection=null)
        {
            var y = this.Matlab.GetComplexArray(this.VariableName);
            this.Output = new SmallWaveform64(y, new byte[y.Length]);
            this.Output.SampleRate = this.SampleRate;
        }
    }
}
