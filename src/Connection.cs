using System;

namespace SignalStudio
{
    /// <summary>
    /// The instruments open for one operation. Disposing it closes each of them.
    /// </summary>
    public class Connection : IDisposable
    {
        public SignalAnalyzer SA { get; set; }

        public SignalGenerator SG { get; set; }

        /// <summary>
        /// One generator per channel in multi-channel playback; slots may be empty.
        /// </summary>
        public SignalGenerator[] SGArray { get; set; }

        public ArbitraryWaveformGenerator Awg { get; set; }

        public void Dispose()
        {
            SA?.Dispose();
            SG?.Dispose();
            foreach (var sg in SGArray ?? new SignalGenerator[0])
            {
                sg?.Dispose();
            }

            Awg?.Dispose();
        }
    }
}
