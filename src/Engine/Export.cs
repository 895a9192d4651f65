using System;
using System.IO;

namespace SignalStudio
{
    /// <summary>
    /// Writes waveforms to waveform files (.wfm) for download, in the user's temporary folder.
    /// </summary>
    public class ExportServiceBase
    {
        /// <summary>
        /// Writes the waveform, IQ with its markers, to "name.wfm" (a storage prefix such as
        /// "SWFM1:" left out) and returns the file's path; an older file of that name is replaced.
        /// </summary>
        public string Export(SmallWaveform64 waveform, string name)
        {
            var path = Path.Combine(Path.GetTempPath(), name.Substring(name.LastIndexOf(':') + 1) + WaveformFile.Extension);
            WaveformFile.Write(path, waveform.IQArray(), waveform.MarkerArray(), waveform.SampleRate);
            return path;
        }
    }

    /// <summary>
    /// Downloads a waveform to a playback model's instrument.
    /// </summary>
    public abstract class IQDownloader
    {
        public abstract void Download(Connection connection, SmallWaveform64 waveform, string instrumentFileName);
    }

    /// <summary>
    /// Downloads to the playback model's signal generator on the connection (its channel's in
    /// multi-channel mode): the waveform goes through a waveform file into SWFM1 and is selected.
    /// </summary>
    public class SGDownloader : IQDownloader
    {
        private readonly ExportServiceBase exportService;
        private readonly bool mirrorSpectrum;
        private readonly Func<Connection, SignalGenerator> getSG;

        /// <summary>
        /// With mirrorSpectrum the conjugate IQ is sent, which mirrors the spectrum about the
        /// carrier.
        /// </summary>
        public SGDownloader(ExportServiceBase exportService, bool mirrorSpectrum, Func<Connection, SignalGenerator> getSG)
        {
            this.exportService = exportService;
            this.mirrorSpectrum = mirrorSpectrum;
            this.getSG = getSG;
        }

        public override void Download(Connection connection, SmallWaveform64 waveform, string instrumentFileName)
        {
            if (mirrorSpectrum)
            {
                var iq = waveform.IQArray();
                var mirrored = new Complex[iq.Length];
                for (int i = 0; i < iq.Length; i++)
                {
                    mirrored[i] = new Complex(iq[i].Real, -iq[i].Imaginary);
                }

                var source = waveform;
                waveform = new SmallWaveform64(mirrored, waveform.MarkerArray());
                waveform.CopyHeaderFrom(source);
            }

            waveform.UpdateExportService(exportService);
            var pcFileName = waveform.ExportToTempFile(instrumentFileName);
            var item = new DownloadItem(StorageUnit.SWFM1, pcFileName)
            {
                InstrumentFileName = instrumentFileName,
                SelectedAfterDownload = true
            };
            new FileDownloader().Download(getSG(connection), item);
        }
    }
}
