/*
 * Fetches a waveform file from a signal generator's memory into the temp folder, points another
 * WaveformReader at that local copy by setting its FileName property, runs it and takes its Output
 * as this reader's own. The temp copy is deleted in a finally block, so it is removed whether the
 * inner read succeeds or throws.
 */
using System;
using System.Linq;
using System.IO;

namespace SignalStudio.Engine
{
    public class InstrumentFileReader : WaveformReader
    {
        string instrumentAddress, instrumentFileName;
        WaveformReader reader;

        public InstrumentFileReader(string instrumentAddress, string instrumentFileName,
            WaveformReader reader)
        {
            this.instrumentAddress = instrumentAddress;
            this.instrumentFileName = instrumentFileName;
            this.reader = reader;
        }

        public override void Run(Connection connection = null)
        {
            string temp = ReadFromInstrument(this.instrumentAddress, this.instrumentFileName);
            try
            {
                Function.SetProperty(this.reader, "FileName", temp);
                this.Output = reader.Go().Output;
            }
            finally
            {
                StaticMethods.DeleteTemp(temp);
            }
        }

        /// <summary>
        /// Only the first non-empty comma-separated entry of instrumentFileName is used, both as
        /// the name queried on the instrument and as the temp file name, and that temp path is
        /// returned.
        /// </summary>
        public static string ReadFromInstrument(string sgAddress, string instrumentFileName)
        {
            var filename = instrumentFileName.Split(
                new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)[0];
            var tempPath = Path.GetTempPath();
            var tempFileName = Path.Combine(tempPath, filename);
            using (var sg = new SignalGenerator(sgAddress))
            {
                var waveformPoints = sg.QueryWaveformPoints(filename);
                // This transfer rate is used only to size the timeout below.
                long speed = 2 * 1024 * 1024L; // B/s
                var model = sg.GetModel();
                if (ModelNumberInfo.IsMxgA(model) || ModelNumberInfo.IsEsgPsg(model))
                {
                    speed = 1024 * 100L; // B/s
                }
                // Assumes 2 bytes per point, with slower transfer on MXG-A and ESG/PSG. For
                // 10,000,000 points there: 20,000,000 / 102,400 s = 195,312 ms, plus 5000 is
                // 200,312 ms; the 12000 floor applies to small files.
                sg.TimeoutInMS = Math.Max(12000, (int)(waveformPoints * 2 * 1000 / speed) + 5000);
                var bytes = sg.QueryBlock(":MMEMory:DATA? \"SWFM1:" + filename + "\"");
                // A leftover temp file with the same name is removed before the fetched bytes are
                // written.
                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }
                Tools.DumpBin(tempFileName, bytes);
            }
            return tempFileName;
        }
    }
}
