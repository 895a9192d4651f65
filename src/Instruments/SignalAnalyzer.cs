using System;
using System.Globalization;

namespace SignalStudio
{
    /// <summary>
    /// The signal analyzer's driver: IQ capture, ranging, attenuation and preamplifier state, and
    /// the fast power option. IQ data are volts, so |v|² / 100 is the power in watts.
    /// </summary>
    public class SignalAnalyzer : Instrument
    {
        public SignalAnalyzer()
        {
        }

        public SignalAnalyzer(string address)
            : base(address)
        {
        }

        /// <summary>
        /// Trigger of the IQ capture.
        /// </summary>
        public SATriggerSource TriggerSource
        {
            set { Send(":TRIGger:WAVeform:SOURce " + value); }
        }

        /// <summary>
        /// Display offset added to measured levels, in dB.
        /// </summary>
        public double RefLevelOffset
        {
            set { SendNumber(":DISPlay:WINDow:TRACe:Y:RLEVel:OFFSet", value); }
        }

        /// <summary>
        /// Whether the fast power option (FP2) is installed.
        /// </summary>
        public bool SupportFastPower => Identified().CheckAny("FP2", false);

        /// <summary>
        /// Widest span the fast power measurement covers: the IF bandwidth of the options (B40,
        /// B25), 10 MHz without them.
        /// </summary>
        public double FastPowerBandwidth => Identified().CheckAny("B40", false) ? 40e6 : Identified().CheckAny("B25", false) ? 25e6 : 10e6;

        public bool ElectronicAttenuationEnabled => QueryNumber(":POWer:EATTenuation:STATe?") != 0;

        public int ElectronicAttenuation => (int)QueryNumber(":POWer:EATTenuation?");

        public int MechanicalAttenuation => (int)QueryNumber(":POWer:ATTenuation?");

        public bool PreamplifierEnabled => QueryNumber(":POWer:GAIN:STATe?") != 0;

        /// <summary>
        /// The preamplifier band, OFF when it is switched off.
        /// </summary>
        public Preamplifier Preamplifier => PreamplifierEnabled ? (Preamplifier)Enum.Parse(typeof(Preamplifier), Query(":POWer:GAIN:BAND?").Trim(), true) : Preamplifier.OFF;

        /// <summary>
        /// Whether status bit 5 of the operation condition (waiting for trigger) is set.
        /// </summary>
        public bool IsWaitingForTrigger()
        {
            return ((int)QueryNumber(":STATus:OPERation:CONDition?") & 32) != 0;
        }

        /// <summary>
        /// Switches to the IQ analyzer's waveform measurement with binary float data.
        /// </summary>
        public void ConfigIQWaveform()
        {
            Send(":INSTrument:SELect BASIC");
            Send(":CONFigure:WAVeform");
            Send(":FORMat:DATA REAL,32");
        }

        /// <summary>
        /// Tunes the IQ capture and sets its trigger: delay in seconds, level in volts (external
        /// triggers only).
        /// </summary>
        public void ConfigureCapture(double frequency, SATriggerSource triggerSource, double triggerDelay, double triggerLevel)
        {
            SendNumber(":FREQuency:CENTer", frequency);
            TriggerSource = triggerSource;
            SendNumber(":TRIGger:" + triggerSource + ":DELay", triggerDelay);
            if (triggerSource != SATriggerSource.Immediate)
            {
                SendNumber(":TRIGger:" + triggerSource + ":LEVel", triggerLevel);
            }
        }

        /// <summary>
        /// Sends the model's frequency, trigger and sample rate, and its range when that is set by
        /// hand.
        /// </summary>
        public void UpdateModelToInstrument(SignalAnalyzerModel model)
        {
            ConfigureCapture(model.Frequency, model.TriggerSource, model.TriggerDelay, model.TriggerLevel);
            SendNumber(":WAVeform:SRATe", model.SampleRate);
            if (model.RefPowerMode == AutoManual.Manual)
            {
                AdjustRange(model.RefPower);
            }
        }

        /// <summary>
        /// Lets the analyzer set its range from the peak of measureTime samples at sampleRate.
        /// </summary>
        public void AutoRange(double sampleRate, int measureTime)
        {
            SendNumber(":WAVeform:SRATe", sampleRate);
            SendNumber(":WAVeform:SWEep:TIME", measureTime / sampleRate);
            Send(":POWer:RF:RANGe:OPTimize IMMediate");
            Query("*OPC?");
        }

        /// <summary>
        /// Sets the range (top of the input) to refPower dBm.
        /// </summary>
        public void AdjustRange(int refPower)
        {
            SendNumber(":POWer:RF:RANGe", refPower);
        }

        public string SendAndQuery(string command)
        {
            return Query(command);
        }

        /// <summary>
        /// Captures count samples at sampleRate after ConfigIQWaveform, through the fast capture
        /// memory when asked.
        /// </summary>
        public Complex[] ReadIQ(double sampleRate, int count, bool fastCapture)
        {
            SendNumber(":WAVeform:SRATe", sampleRate);
            var timeout = TimeoutInMS + (int)(1000 * count / sampleRate);
            byte[] data;
            if (fastCapture)
            {
                SendNumber(":FCAPture:LENGth", count);
                Send(":INITiate:FCAPture");
                data = QueryBlock(string.Format(CultureInfo.InvariantCulture, ":FETCh:FCAPture? 0,{0}", count), timeout);
            }
            else
            {
                SendNumber(":WAVeform:SWEep:TIME", count / sampleRate);
                data = QueryBlock(":READ:WAVeform0?", timeout);
            }

            if (data.Length != 8L * count)
            {
                throw new InvalidInstrumentException(string.Format("{0} gave {1} bytes for {2} IQ samples.", Address, data.Length, count));
            }

            var iq = new Complex[count];
            for (int i = 0; i < count; i++)
            {
                iq[i] = new Complex(GetSingle(data, 8 * i), GetSingle(data, 8 * i + 4));
            }

            return iq;
        }

        /// <summary>
        /// A big-endian float, the analyzer's normal byte order.
        /// </summary>
        private static float GetSingle(byte[] data, int offset)
        {
            var bytes = new byte[4];
            Array.Copy(data, offset, bytes, 0, 4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToSingle(bytes, 0);
        }
    }

    /// <summary>
    /// Analyzer trigger sources; the names are SCPI tokens, spliced into commands as they are.
    /// </summary>
    public enum SATriggerSource
    {
        Immediate,
        EXT1,
        EXT2
    }

    public enum AutoManual
    {
        Auto,
        Manual
    }

    /// <summary>
    /// Analyzer preamplifier band; the names match its SCPI replies.
    /// </summary>
    public enum Preamplifier
    {
        OFF,
        LOW,
        FULL
    }

    /// <summary>
    /// An adjacent channel power request handed to a capture model.
    /// </summary>
    public class Acp
    {
    }
}
