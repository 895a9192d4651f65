// Stand-in for the vector signal generator the program drives over SCPI. It stores waveform
// files and, with ARB and RF output on, plays the selected one at its frequency and level.
using System;
using System.Collections.Generic;
using System.Linq;
using Complex = System.Numerics.Complex;

namespace Instruments
{
    /// <summary>
    /// Files are stored whatever the storage unit in their name (SWFM1:, WFM1:, NVWFM:). A file
    /// plays when it is a waveform file (.wfm, whose sample rate it takes) or raw big-endian
    /// int16 I/Q pairs (played at the ARB sample clock). The level is the RMS power of the whole
    /// waveform; with the ARB off, RF output gives the bare carrier. The marker outputs follow
    /// the playing waveform's marker bits. With ALC off the level is right only while power search
    /// is on or after a search (ONCE) since the level, frequency or waveform last changed; else it
    /// runs UnlevelledError dB off. The ARB sample clock is licensed up to 100 MHz, up to 200 MHz
    /// with option 655 or 657; beyond that the ARB stops or does not start (error +703).
    /// </summary>
    public class SignalGeneratorDevice : ScpiDevice
    {
        private const double UnlevelledError = -2;

        private static readonly string[] Units = { "SWFM1", "WFM1", "NVWFM" };

        private readonly Dictionary<string, StoredWaveform> files = new Dictionary<string, StoredWaveform>(StringComparer.OrdinalIgnoreCase);
        private double frequency, power, sampleClock;
        private bool rfOn, arbOn, customOn, alcOn, searchOn, searched;
        private string selected, alcHold, pulse, searchReference;

        public SignalGeneratorDevice()
            : base("N5182B", "B.01.80", "656")
        {
            Reset();
            Number("[:SOURce]:FREQuency[:CW]", () => frequency, v => { frequency = v; searched = false; });
            Number("[:SOURce]:POWer[:LEVel][:IMMediate][:AMPLitude]", () => power, v => { power = v; searched = false; });
            Switch(":OUTPut[:STATe]", () => rfOn, v => rfOn = v);
            Switch("[:SOURce]:RADio:ARB[:STATe]", () => arbOn, v => Arb(v));
            Switch("[:SOURce]:RADio:CUSTom[:STATe]", () => customOn, v => { customOn = v; arbOn &= !v; });
            Number("[:SOURce]:RADio:ARB:SCLock:RATE", () => sampleClock, Clock);
            Text("[:SOURce]:RADio:ARB:WAVeform", () => "\"" + selected + "\"", v => Select(v));
            Text("[:SOURce]:RADio:ARB:MDEStination:ALCHold", () => alcHold, v => alcHold = Choose(v, "NONE", "M1", "M2", "M3", "M4"));
            Text("[:SOURce]:RADio:ARB:MDEStination:PULSe", () => pulse, v => pulse = Choose(v, "NONE", "M1", "M2", "M3", "M4"));
            On("[:SOURce]:RADio:ARB:MARKer:SET", SetMarker);
            Switch("[:SOURce]:POWer:ALC[:STATe]", () => alcOn, v => alcOn = v);
            On("[:SOURce]:POWer:ALC:SEARch", Search);
            Text("[:SOURce]:POWer:ALC:SEARch:REFerence", () => searchReference, v => searchReference = Choose(v, "FIXed", "MODulated"));
            On(":CALibration:IQ:DC", c => { });
            On(":MMEMory:DATA", Data);
            On(":MEMory:POINts", c => c.Reply(File(c.Text(0), true).Iq.Length.ToString()));
        }

        /// <summary>
        /// What goes out of the RF and marker connectors now; null when nothing does.
        /// </summary>
        public Output Playing()
        {
            StoredWaveform waveform = null;
            if (arbOn && files.TryGetValue(Name(selected), out waveform) && waveform.Iq == null)
            {
                waveform = null;
            }

            double level = alcOn || searchOn || searched ? power : power + UnlevelledError;
            return rfOn || waveform != null ? new Output(frequency, rfOn ? level : double.NaN, waveform, sampleClock) : null;
        }

        protected override void Reset()
        {
            frequency = 1e9;
            power = -20;
            sampleClock = 100e6;
            rfOn = arbOn = customOn = false;
            alcOn = true;
            searchOn = searched = false;
            selected = string.Empty;
            alcHold = pulse = "NONE";
            searchReference = "FIXED";
        }

        private static string Name(string fileName)
        {
            int colon = fileName.IndexOf(':');
            if (colon >= 0 && !Units.Contains(fileName.Substring(0, colon), StringComparer.OrdinalIgnoreCase))
            {
                throw new ScpiException(-257, "File name error;" + fileName);
            }

            return fileName.Substring(colon + 1);
        }

        private StoredWaveform File(string fileName, bool playable)
        {
            StoredWaveform file;
            if (!files.TryGetValue(Name(fileName), out file))
            {
                throw new ScpiException(-256, "File name not found;" + fileName);
            }

            if (playable && file.Iq == null)
            {
                throw new ScpiException(-257, "File name error;not a waveform:" + fileName);
            }

            return file;
        }

        private void Data(Call c)
        {
            if (c.IsQuery)
            {
                c.ReplyBlock(File(c.Text(0), false).Data);
            }
            else if (c.Block == null)
            {
                throw new ScpiException(-109, "Missing parameter;data block");
            }
            else
            {
                files[Name(c.Text(0))] = new StoredWaveform(c.Block);
            }
        }

        private void Select(string fileName)
        {
            var file = File(fileName, true);
            selected = fileName;
            searched = false;
            if (file.SampleRate > 0)
            {
                Clock(file.SampleRate);
            }
        }

        private void Arb(bool on)
        {
            if (on && selected.Length == 0)
            {
                throw new ScpiException(-221, "Settings conflict;no waveform selected");
            }

            if (on)
            {
                File(selected, true);
                arbOn = true;
                Clock(sampleClock);
            }

            arbOn = on;
            customOn &= !on;
        }

        /// <summary>
        /// Sets the ARB sample clock; a running ARB stops when the clock is beyond the licence.
        /// </summary>
        private void Clock(double rate)
        {
            sampleClock = rate;
            double licensed = Options.Split(',').Any(x => x == "655" || x == "657") ? 200e6 : 100e6;
            if (arbOn && rate > licensed)
            {
                arbOn = false;
                throw new ScpiException(703, "License required;sample clock above " + Format(licensed));
            }
        }

        /// <summary>
        /// ON|OFF|1|0 switches the power search; ONCE searches now.
        /// </summary>
        private void Search(Call c)
        {
            if (c.IsQuery)
            {
                c.Reply(searchOn ? "1" : "0");
                return;
            }

            var value = Choose(c.Text(0), "ON", "OFF", "ONCE", "1", "0");
            searched |= value == "ONCE";
            searchOn = value == "ONCE" ? searchOn : value == "ON" || value == "1";
        }

        /// <summary>
        /// "name",marker,first,last,skip with 1-based points: sets the marker bit on first..last.
        /// </summary>
        private void SetMarker(Call c)
        {
            var file = File(c.Text(0), true);
            int bit = 1 << ((int)c.Number(1) - 1);
            int first = (int)c.Number(2), last = (int)c.Number(3);
            if (bit < 1 || bit > 8 || first < 1 || last > file.Iq.Length || first > last)
            {
                throw new ScpiException(-222, "Data out of range");
            }

            for (int i = first - 1; i < last; i++)
            {
                file.Markers[i] |= (byte)bit;
            }
        }

        /// <summary>
        /// A stored file, and its samples (full scale 1) and markers when it is a waveform.
        /// </summary>
        public sealed class StoredWaveform
        {
            private readonly Dictionary<double, Complex[]> periods = new Dictionary<double, Complex[]>();

            public StoredWaveform(byte[] data)
            {
                Data = data;
                SampleRate = double.NaN;
                if (SignalStudio.WaveformFile.HasHeader(data))
                {
                    try
                    {
                        var file = SignalStudio.WaveformFile.Read(data);
                        Iq = file.IQ.Select(x => new Complex(x.Real, x.Imaginary)).ToArray();
                        Markers = file.Markers;
                        SampleRate = file.SampleRate;
                    }
                    catch (System.IO.InvalidDataException)
                    {
                    }
                }
                else if (data.Length % 4 == 0 && data.Length > 0)
                {
                    Iq = new Complex[data.Length / 4];
                    for (int i = 0; i < Iq.Length; i++)
                    {
                        Iq[i] = new Complex((short)(data[4 * i] << 8 | data[4 * i + 1]) / 32767.0, (short)(data[4 * i + 2] << 8 | data[4 * i + 3]) / 32767.0);
                    }

                    Markers = new byte[Iq.Length];
                }
            }

            public byte[] Data { get; private set; }

            public Complex[] Iq { get; private set; }

            public byte[] Markers { get; private set; }

            public double SampleRate { get; private set; }

            /// <summary>
            /// One period resampled to length samples, scaled to a mean power of 1.
            /// </summary>
            public Complex[] Period(int length)
            {
                Complex[] period;
                if (!periods.TryGetValue(length, out period))
                {
                    period = Signal.Resample(Iq, length);
                    double mean = period.Average(x => x.Magnitude * x.Magnitude);
                    double scale = mean > 0 ? 1 / Math.Sqrt(mean) : 0;
                    period = period.Select(x => x * scale).ToArray();
                    periods[length] = period;
                }

                return period;
            }
        }

        /// <summary>
        /// The generator's output at one moment, seen at an analyzer's sample rate.
        /// </summary>
        public sealed class Output
        {
            private readonly StoredWaveform waveform;
            private readonly double clock;

            public Output(double frequency, double power, StoredWaveform waveform, double clock)
            {
                Frequency = frequency;
                Power = power;
                this.waveform = waveform;
                this.clock = clock;
            }

            public double Frequency { get; private set; }

            /// <summary>
            /// RMS level in dBm, NaN with RF output off.
            /// </summary>
            public double Power { get; private set; }

            /// <summary>
            /// Length of one period at sample rate fs (1 for the bare carrier).
            /// </summary>
            public int PeriodLength(double fs) => waveform == null ? 1 : (int)Math.Max(1, Math.Round(waveform.Iq.Length * fs / clock));

            /// <summary>
            /// Sample n (counted at rate fs) of the RF output in volts; 0 with RF off.
            /// </summary>
            public Complex[] Samples(double fs, long start, int count)
            {
                var y = new Complex[count];
                if (double.IsNaN(Power))
                {
                    return y;
                }

                int length = PeriodLength(fs);
                var period = waveform == null ? new[] { Complex.One } : waveform.Period(length);
                double amplitude = Math.Sqrt(Signal.ToVolts2(Power));
                for (int i = 0; i < count; i++)
                {
                    y[i] = period[(int)((start + i) % length)] * amplitude;
                }

                return y;
            }

            /// <summary>
            /// The first rising edge of a marker output (1 to 4) at or after sample n (rate fs),
            /// or null when that marker never rises.
            /// </summary>
            public long? NextEdge(int marker, double fs, long n)
            {
                if (waveform == null)
                {
                    return null;
                }

                int bit = 1 << (marker - 1), count = waveform.Markers.Length, length = PeriodLength(fs);
                var edges = Enumerable.Range(0, count)
                    .Where(i => (waveform.Markers[i] & bit) != 0 && (waveform.Markers[(i + count - 1) % count] & bit) == 0)
                    .Select(i => (long)Math.Round(i * fs / clock) % length).ToArray();
                if (edges.Length == 0)
                {
                    return null;
                }

                long start = n / length * length;
                return edges.Select(e => start + e).Concat(edges.Select(e => start + length + e)).Where(x => x >= n).Min();
            }
        }
    }
}
