using System;

namespace SignalStudio
{
    /// <summary>
    /// Writes waveforms to waveform files (.wfm) for download.
    /// </summary>
    public class ExportServiceBase
    {
    }

    /// <summary>
    /// Downloads a waveform to a playback model's instrument.
    /// </summary>
    public abstract class IQDownloader
    {
        public abstract void Download(Connection connection, SmallWaveform64 waveform, string instrumentFileName);
    }

    public class SGDownloader : IQDownloader
    {
        public SGDownloader(ExportServiceBase exportService, bool mirrorSpectrum)
        {
        }

        public override void Download(Connection connection, SmallWaveform64 waveform, string instrumentFileName) => throw new NotImplementedException();
    }
}
