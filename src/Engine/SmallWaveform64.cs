using SignalStudio.Engine;

namespace SignalStudio
{
    /// <summary>
    /// Marker that a waveform routes a function to: Unconnected (0) or markers 1 to 4.
    /// </summary>
    public enum MarkerRouting
    {
        Unconnected = 0,
        Marker1 = 1,
        Marker2 = 2,
        Marker3 = 3,
        Marker4 = 4
    }

    /// <summary>
    /// An IQ waveform in memory with one marker byte per sample: bit k of a byte is marker k + 1.
    /// The arrays handed to the constructor are kept, not copied.
    /// </summary>
    public class SmallWaveform64
    {
        private readonly Complex[] iq;
        private readonly byte[] markers;
        private ExportServiceBase exportService;

        public SmallWaveform64(Complex[] iq, byte[] markers)
        {
            this.iq = iq;
            this.markers = markers;
        }

        public double SampleRate { get; set; }

        public string Feature { get; set; }

        public MarkerRouting MarkerRoutingPulse { get; set; }

        public MarkerRouting MarkerRoutingAlcHold { get; set; }

        public long Length => iq.LongLength;

        /// <summary>
        /// The four marker channels: MarkerBits[k][i] is marker k + 1 of sample i, as 0 or 1.
        /// </summary>
        public MarkerChannel[] MarkerBits => new[]
        {
            new MarkerChannel(markers, 0), new MarkerChannel(markers, 1),
            new MarkerChannel(markers, 2), new MarkerChannel(markers, 3)
        };

        /// <summary>
        /// The root mean square magnitude of the samples.
        /// </summary>
        public double Rms => System.Math.Sqrt(ArrayExtensions.Power(iq));

        public Complex[] IQArray() => iq;

        /// <summary>
        /// The service ExportToTempFile writes through.
        /// </summary>
        public void UpdateExportService(ExportServiceBase service)
        {
            exportService = service;
        }

        /// <summary>
        /// Writes the waveform to a waveform file in the temporary folder and returns its name;
        /// without an export service, through a plain one.
        /// </summary>
        public string ExportToTempFile(string name) => (exportService ?? new ExportServiceBase()).Export(this, name);

        public byte[] MarkerArray() => markers;

        public void CopyHeaderFrom(SmallWaveform64 source)
        {
            SampleRate = source.SampleRate;
            Feature = source.Feature;
            MarkerRoutingPulse = source.MarkerRoutingPulse;
            MarkerRoutingAlcHold = source.MarkerRoutingAlcHold;
        }

        public struct MarkerChannel
        {
            private readonly byte[] markers;
            private readonly int bit;

            public MarkerChannel(byte[] markers, int bit)
            {
                this.markers = markers;
                this.bit = bit;
            }

            public int this[int sample] => markers.GetBit(bit, sample);
        }
    }
}
