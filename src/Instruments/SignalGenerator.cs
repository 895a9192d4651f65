using System.Globalization;
using System.IO;
using SignalStudio.Engine;

namespace SignalStudio
{
    /// <summary>
    /// The vector signal generator's driver: waveform files in its storage, the ARB player, RF
    /// output and level.
    /// </summary>
    public class SignalGenerator : Instrument
    {
        public SignalGenerator()
        {
        }

        public SignalGenerator(string address)
            : base(address)
        {
        }

        public bool ArbEnabled
        {
            get { return QueryNumber(":RADio:ARB:STATe?") != 0; }
            set { Send(":RADio:ARB:STATe " + OnOff(value)); }
        }

        public bool RFOutputEnabled
        {
            set { Send(":OUTPut:STATe " + OnOff(value)); }
        }

        /// <summary>
        /// A real-time baseband application; it and the ARB exclude each other.
        /// </summary>
        public bool RealtimeApplicationEnabled
        {
            set { Send(":RADio:CUSTom:STATe " + OnOff(value)); }
        }

        /// <summary>
        /// RF level in dBm.
        /// </summary>
        public double Amplitude
        {
            set { SendNumber(":POWer", value); }
        }

        public MarkerRouting MarkerRoutingAlcHold
        {
            set { Send(":RADio:ARB:MDEStination:ALCHold " + MarkerName(value)); }
        }

        public MarkerRouting MarkerRoutingPulse
        {
            set { Send(":RADio:ARB:MDEStination:PULSe " + MarkerName(value)); }
        }

        public PowerSearchReference PowerSearchReference
        {
            set { Send(":POWer:ALC:SEARch:REFerence " + value); }
        }

        /// <summary>
        /// Sends the model's frequency, level, ARB sample clock and ALC state.
        /// </summary>
        public void UpdateModelToInstrument(SignalGeneratorModel model)
        {
            SendNumber(":FREQuency", model.Frequency);
            Amplitude = model.Amplitude;
            SendNumber(":RADio:ARB:SCLock:RATE", model.SampleClock);
            Send(":POWer:ALC " + OnOff(model.AlcEnabled));
        }

        /// <summary>
        /// The model number, asking the instrument when it has not been asked yet.
        /// </summary>
        public string GetModel()
        {
            return Identified().ModelNumber;
        }

        /// <summary>
        /// Number of IQ samples in a stored waveform; a bare name is looked up in SWFM1.
        /// </summary>
        public long QueryWaveformPoints(string fileName)
        {
            return (long)QueryNumber(":MEMory:POINts? \"" + StorageName(fileName, StorageUnit.SWFM1) + "\"");
        }

        /// <summary>
        /// Stores a file's bytes under an instrument file name such as "SWFM1:tone".
        /// </summary>
        public void WriteFile(string instrumentFileName, byte[] data)
        {
            SendBlock(":MMEMory:DATA \"" + instrumentFileName + "\",", data);
        }

        /// <summary>
        /// Stores the samples as big-endian int16 I/Q scaled to full scale, in WFM1 unless the
        /// name has a storage unit, and selects the waveform when asked.
        /// </summary>
        public void Download(Complex[] iq, string fileName, bool select)
        {
            var peak = iq.MaxAbs();
            var data = new byte[iq.Length * 4];
            Function.ConvertToWaveform(iq, data, 0, peak > 0 ? 1 / peak : 1);
            var name = StorageName(fileName, StorageUnit.WFM1);
            WriteFile(name, data);
            if (select)
            {
                SelectWaveform(name);
            }
        }

        public void SelectWaveform(string name)
        {
            Send(":RADio:ARB:WAVeform \"" + name + "\"");
        }

        /// <summary>
        /// Sets a marker (1 to 4) on count samples from start (1-based) of a stored waveform.
        /// </summary>
        public void SetMarker(string fileName, int marker, int start, int count)
        {
            Send(string.Format(CultureInfo.InvariantCulture, ":RADio:ARB:MARKer:SET \"{0}\",{1},{2},{3},0", fileName, marker, start, start + count - 1));
        }

        public void DoPowerSearchOnce()
        {
            Send(":POWer:ALC:SEARch ONCE");
            Query("*OPC?");
        }

        public void ExecuteDCCalibration()
        {
            Send(":CALibration:IQ:DC");
            Query("*OPC?");
        }

        /// <summary>
        /// The name with the unit in front unless it names a unit already.
        /// </summary>
        internal static string StorageName(string fileName, StorageUnit unit)
        {
            return fileName.IndexOf(':') >= 0 ? fileName : unit + ":" + fileName;
        }

        private static string MarkerName(MarkerRouting routing)
        {
            return routing == MarkerRouting.Unconnected ? "NONE" : "M" + (int)routing;
        }
    }

    /// <summary>
    /// What the generator's power search takes as its reference (SCPI tokens).
    /// </summary>
    public enum PowerSearchReference
    {
        Fixed,
        Modulated
    }

    /// <summary>
    /// Waveform storage of the generator: SWFM1 keeps files, WFM1 is the playback memory.
    /// </summary>
    public enum StorageUnit
    {
        SWFM1,
        WFM1
    }

    /// <summary>
    /// A PC file to copy to the generator.
    /// </summary>
    public class DownloadItem
    {
        public DownloadItem(StorageUnit unit, string pcFileName)
        {
            Unit = unit;
            PcFileName = pcFileName;
        }

        public StorageUnit Unit { get; private set; }

        public string PcFileName { get; private set; }

        /// <summary>
        /// The name on the instrument; by default the PC file's name in Unit.
        /// </summary>
        public string InstrumentFileName { get; set; }

        public bool SelectedAfterDownload { get; set; }
    }

    /// <summary>
    /// Copies PC files to the generator's storage.
    /// </summary>
    public class FileDownloader
    {
        public void Download(SignalGenerator sg, DownloadItem item)
        {
            var name = SignalGenerator.StorageName(item.InstrumentFileName ?? Path.GetFileName(item.PcFileName), item.Unit);
            sg.WriteFile(name, File.ReadAllBytes(item.PcFileName));
            if (item.SelectedAfterDownload)
            {
                sg.SelectWaveform(name);
            }
        }
    }
}
