// Stand-in for the signal analyzer the program drives over SCPI: IQ capture (waveform and fast
// capture), ranging, attenuation and preamplifier state, adjacent channel power (ACP) and fast
// power. Joined to the generator stand-in like a cable: its RF input sees the generator's RF
// output, and its trigger inputs 1 and 2 see the generator's marker outputs 1 and 2.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Complex = System.Numerics.Complex;

namespace Instruments
{
    /// <summary>
    /// The input sees the generator's signal when both are tuned to the same frequency, plus a
    /// noise floor that rises with the attenuation; otherwise the noise floor alone. A measurement
    /// whose trigger never comes waits (status bit 5) and gives no reply. Levels and results are
    /// computed from the signal: channel powers from its spectrum.
    /// </summary>
    public class SignalAnalyzerDevice : ScpiDevice
    {
        private const double NoValue = -999.9;
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        private readonly SignalGeneratorDevice generator;
        private readonly Random random = new Random(1);
        private readonly Dictionary<int, State> registers = new Dictionary<int, State>();
        private State s;
        private string waiting;
        private Complex[] iq;
        private Dictionary<int, double[]> acp;
        private double acpSweepTime;

        /// <summary>
        /// generator may be null: then the input sees only noise.
        /// </summary>
        public SignalAnalyzerDevice(SignalGeneratorDevice generator)
            : base("N9030A", "A.14.05", "B40,EA3,FP2,P07")
        {
            this.generator = generator;
            Reset();
            On("*SAV", c => registers[(int)c.Number(0)] = s.Clone());
            On("*RCL", Recall);
            Text("INSTrument[:SELect]", () => s.Instrument, v => s.Instrument = Choose(v, "SA", "BASIC"));
            On("CONFigure:ACPower|WAVeform|SANalyzer", c => s.Measurement = c.Choices[1].Substring(0, 3));
            On("CONFigure", c => c.Reply(s.Measurement));
            Number("[:SENSe]:FREQuency:CENTer", () => s.Center, v => s.Center = v);
            Number("[:SENSe]:POWer[:RF]:RANGe", () => s.Range, v => s.Range = v);
            On("[:SENSe]:POWer[:RF]:RANGe:OPTimize", c => Optimize());
            Number("[:SENSe]:POWer[:RF]:ATTenuation", () => Attenuation(), null);
            Switch("[:SENSe]:POWer[:RF]:EATTenuation:STATe", () => s.EattOn, v => s.EattOn = v);
            Number("[:SENSe]:POWer[:RF]:EATTenuation", () => s.Eatt, v => s.Eatt = Math.Max(0, Math.Min(24, Math.Round(v))));
            Switch("[:SENSe]:POWer[:RF]:GAIN[:STATe]", () => s.GainOn, v => s.GainOn = v);
            Text("[:SENSe]:POWer[:RF]:GAIN:BAND", () => s.GainBand, v => s.GainBand = Choose(v, "LOW", "FULL"));
            Number("DISPlay:WINDow:TRACe:Y[:SCALe]:RLEVel:OFFSet", () => s.RefLevelOffset, v => s.RefLevelOffset = v);
            Number("DISPlay[:ACPower][:VIEW]:WINDow:TRACe:Y[:SCALe]:RLEVel", () => s.Range + s.RefLevelOffset, v => s.Range = v - s.RefLevelOffset);
            On("FORMat[:TRACe][:DATA]", DataFormat);
            Switch("INITiate:CONTinuous", () => s.Continuous, v => s.Continuous = v);
            On("INITiate[:IMMediate]", c => Initiate(s.Measurement));
            On("INITiate:ACPower|WAVeform|FCAPture", c => Initiate(c.Choices[1].Substring(0, 3)));
            On("ABORt", c => waiting = null);
            On("READ:WAVeform", c => { if (Capture("WAV")) ReplyNumbers(c, Interleaved(iq)); else c.Withhold(); });
            On("FETCh:WAVeform", c => ReplyNumbers(c, Interleaved(Results(iq))));
            On("FETCh:FCAPture", c => ReplyNumbers(c, Interleaved(Results(iq).Skip((int)c.Number(0)).Take((int)c.Number(1)).ToArray())));
            Number("[:SENSe]:FCAPture:LENGth", () => s.FcapLength, v => s.FcapLength = (int)v);
            Number("[:SENSe]:WAVeform:SRATe", () => s.WavRate, v => s.WavRate = v);
            Number("[:SENSe]:WAVeform:SWEep:TIME", () => s.WavTime, v => s.WavTime = v);
            On("TRIGger[:SEQuence]:ACPower|WAVeform:SOURce", TriggerSource);
            On("TRIGger[:SEQuence]:IMMediate|EXTernal:DELay|LEVel", TriggerSetting);
            On("STATus:OPERation:CONDition", c => c.Reply(Waiting() ? "32" : "0"));
            Number("[:SENSe]:ACPower:CARRier:COUNt", () => s.CarrierCount, v => s.CarrierCount = (int)v);
            Number("[:SENSe]:ACPower:CARRier:LIST:WIDTh", () => s.CarrierWidth, v => s.CarrierWidth = v);
            Number("[:SENSe]:ACPower:CARRier:LIST:BANDwidth[:INTegration]", () => s.CarrierBandwidth, v => s.CarrierBandwidth = v);
            On("[:SENSe]:ACPower:OFFSet:LIST:STATe", c => List(c, s.OffsetOn, x => x ? "1" : "0", i => c.Number(i) != 0));
            On("[:SENSe]:ACPower:OFFSet:LIST[:FREQuency]", c => List(c, s.OffsetFreq, Format, c.Number));
            On("[:SENSe]:ACPower:OFFSet:LIST:BANDwidth[:INTegration]", c => List(c, s.OffsetBw, Format, c.Number));
            On("[:SENSe]:ACPower:OFFSet:LIST:SIDE", c => List(c, s.OffsetSide, x => x, i => Side(c.Text(i))));
            Text("[:SENSe]:ACPower:OFFSet:TYPE", () => s.OffsetType, v => s.OffsetType = Choose(v, "CTOC", "CTOE", "ETOC", "ETOE"));
            Number("[:SENSe]:ACPower:AVERage:COUNt", () => s.AvgCount, v => s.AvgCount = Math.Max(1, (int)v));
            Switch("[:SENSe]:ACPower:AVERage[:STATe]", () => s.AvgOn, v => s.AvgOn = v);
            Switch("[:SENSe]:ACPower:BANDwidth[:RESolution]:AUTO", () => s.RbwAuto, v => s.RbwAuto = v);
            Number("[:SENSe]:ACPower:BANDwidth[:RESolution]", () => AcpSpan() / AcpBins(), v => { s.Rbw = v; s.RbwAuto = false; });
            Number("[:SENSe]:ACPower:BANDwidth:VIDeo", () => double.IsNaN(s.Vbw) ? 10 * AcpSpan() / AcpBins() : s.Vbw, v => s.Vbw = v);
            Text("[:SENSe]:ACPower:BANDwidth:SHAPe", () => s.Shape, v => s.Shape = Choose(v, "GAUSsian", "FLATtop"));
            Number("[:SENSe]:ACPower:FREQuency:SPAN", AcpSpan, v => { s.Span = v; s.SpanAuto = false; });
            Number("[:SENSe]:ACPower:SWEep:TIME", () => acpSweepTime, null);
            On("FETCh:ACPower", FetchAcp);
            Switch("[:SENSe]:SWEep:EGATe[:STATe]", () => s.GateOn, v => s.GateOn = v);
            Text("[:SENSe]:SWEep:EGATe:SOURce", () => s.GateSource, v => s.GateSource = TriggerKey(v));
            Number("[:SENSe]:SWEep:EGATe:DELay", () => s.GateDelay, v => s.GateDelay = v);
            Number("[:SENSe]:SWEep:EGATe:LENGth", () => s.GateLength, v => s.GateLength = v);
            Number("[:SENSe]:SWEep:EGATe:VIEW:STARt", () => s.GateViewStart, v => s.GateViewStart = v);
            On("CALCulate:FPOWer:POWer:RESet", c => FastPower(c).Clear());
            On("CALCulate:FPOWer:POWer:DEFine", Define);
            On("CALCulate:FPOWer:POWer:READ", ReadFastPower);
        }

        protected override void Reset()
        {
            s = new State();
            waiting = null;
            iq = null;
            acp = null;
        }

        private static T Results<T>(T results) where T : class
        {
            return results ?? throw new ScpiException(-230, "Data corrupt or stale");
        }

        private static double[] Interleaved(Complex[] x) => x.SelectMany(v => new[] { v.Real, v.Imaginary }).ToArray();

        /// <summary>
        /// "IMM" (IMMediate, FREE), "EXT1" or "EXT2" (EXTernal[1|2]).
        /// </summary>
        private static string TriggerKey(string value)
        {
            var name = value.TrimEnd("0123456789".ToCharArray());
            int n = name.Length < value.Length ? int.Parse(value.Substring(name.Length), CultureInfo.InvariantCulture) : 1;
            var kind = Choose(name, "IMMediate", "FREE", "EXTernal");
            if (kind != "EXTERNAL")
            {
                return "IMM";
            }

            if (n != 1 && n != 2)
            {
                throw new ScpiException(-224, "Illegal parameter value;" + value);
            }

            return "EXT" + n;
        }

        /// <summary>
        /// "BOTH", "NEG" or "POS".
        /// </summary>
        private static string Side(string value)
        {
            var side = Choose(value, "BOTH", "NEGative", "POSitive");
            return side == "BOTH" ? side : side.Substring(0, 3);
        }

        private void Recall(Call c)
        {
            State saved;
            if (!registers.TryGetValue((int)c.Number(0), out saved))
            {
                throw new ScpiException(-256, "File name not found;register " + c.Text(0) + " is empty");
            }

            s = saved.Clone();
            waiting = null;
        }

        private void DataFormat(Call c)
        {
            if (c.IsQuery)
            {
                c.Reply(s.Format);
                return;
            }

            var kind = Choose(c.Text(0), "ASCii", "REAL");
            int bits = c.Count > 1 ? (int)c.Number(1) : kind == "ASCII" ? 8 : 32;
            if (kind == "REAL" && bits != 32 && bits != 64)
            {
                throw new ScpiException(-224, "Illegal parameter value");
            }

            s.Format = (kind == "ASCII" ? "ASC," : "REAL,") + bits;
        }

        /// <summary>
        /// Numbers as the format says: ASCII with that many digits, or a block of big-endian
        /// floats.
        /// </summary>
        private void ReplyNumbers(Call c, double[] values)
        {
            var format = s.Format.Split(',');
            int size = int.Parse(format[1], CultureInfo.InvariantCulture);
            if (format[0] == "ASC")
            {
                c.Reply(string.Join(",", values.Select(x => x.ToString("G" + size, CultureInfo.InvariantCulture))));
                return;
            }

            var data = new List<byte>();
            foreach (var x in values)
            {
                var bytes = size == 32 ? BitConverter.GetBytes((float)x) : BitConverter.GetBytes(x);
                data.AddRange(BitConverter.IsLittleEndian ? bytes.Reverse() : bytes);
            }

            c.ReplyBlock(data.ToArray());
        }

        private void List<T>(Call c, T[] values, Func<T, string> format, Func<int, T> parse)
        {
            if (c.IsQuery)
            {
                c.Reply(string.Join(",", values.Select(format)));
                return;
            }

            if (c.Count > values.Length)
            {
                throw new ScpiException(-223, "Too much data");
            }

            for (int i = 0; i < c.Count; i++)
            {
                values[i] = parse(i);
            }
        }

        private void TriggerSource(Call c)
        {
            var measurement = c.Choices[2].Substring(0, 3);
            if (c.IsQuery)
            {
                c.Reply(s.Trigger[measurement]);
                return;
            }

            s.Trigger[measurement] = TriggerKey(c.Text(0));
            Waiting();
        }

        private void TriggerSetting(Call c)
        {
            var key = c.Choices[2] == "IMMEDIATE" ? "IMM" : "EXT" + c.Suffix(2, 1);
            var settings = c.Choices[3] == "DELAY" ? s.TriggerDelay : s.TriggerLevel;
            double value;
            if (c.IsQuery)
            {
                c.Reply(Format(settings.TryGetValue(key, out value) ? value : 0));
            }
            else
            {
                settings[key] = c.Number(0);
            }
        }

        private int Attenuation() => (int)Math.Max(0, Math.Min(70, 2 * Math.Ceiling((s.Range + 10) / 2)));

        private SignalGeneratorDevice.Output Playing()
        {
            if (generator == null)
            {
                return null;
            }

            lock (generator)
            {
                return generator.Playing();
            }
        }

        /// <summary>
        /// count samples at rate fs from sample start of the running clock: the generator's
        /// signal when tuned alike, plus the noise floor (-160 dBm/Hz raised by the attenuation,
        /// lowered 15 dB by the preamplifier).
        /// </summary>
        private Complex[] Receive(SignalGeneratorDevice.Output output, double center, double fs, long start, int count)
        {
            var y = output != null && Math.Abs(output.Frequency - center) < 1 ? output.Samples(fs, start, count) : new Complex[count];
            double density = -160 + Attenuation() + (s.EattOn ? s.Eatt : 0) - (s.GainOn ? 15 : 0);
            Signal.AddNoise(y, Signal.ToVolts2(density) * fs, random);
            return y;
        }

        /// <summary>
        /// Where a trigger from the source comes first at or after sample n; null when it never
        /// comes (an external trigger needs a rising marker on the playing waveform).
        /// </summary>
        private static long? Trigger(string source, SignalGeneratorDevice.Output output, double fs, long n)
        {
            return source == "IMM" ? n : output?.NextEdge(source == "EXT1" ? 1 : 2, fs, n);
        }

        private static long Now(double fs) => (long)(Clock.Elapsed.TotalSeconds * fs);

        /// <summary>
        /// Samples after the source's trigger and delay; false (and waiting) when the trigger
        /// does not come.
        /// </summary>
        private bool Acquire(string measurement, string source, double center, double fs, int count, out Complex[] data)
        {
            var output = Playing();
            var trigger = Trigger(source, output, fs, Now(fs));
            double delay;
            s.TriggerDelay.TryGetValue(source, out delay);
            data = trigger == null ? null : Receive(output, center, fs, trigger.Value + (long)Math.Round(delay * fs), count);
            waiting = trigger == null ? measurement : null;
            return trigger != null;
        }

        private void Initiate(string measurement)
        {
            if (measurement == "ACP")
            {
                s.Measurement = "ACP";
                MeasureAcp();
            }
            else if (measurement != "SAN")
            {
                Capture(measurement);
            }
        }

        /// <summary>
        /// Tries the waiting measurement again; true while it still waits.
        /// </summary>
        private bool Waiting()
        {
            if (waiting == "ACP")
            {
                MeasureAcp();
            }
            else if (waiting != null)
            {
                Capture(waiting);
            }

            return waiting != null;
        }

        /// <summary>
        /// An IQ capture: "WAV" for the sweep time, "FCA" for the fast capture length, both at the
        /// waveform sample rate and trigger.
        /// </summary>
        private bool Capture(string measurement)
        {
            double count = measurement == "WAV" ? Math.Round(s.WavTime * s.WavRate) : s.FcapLength;
            if (count < 1 || count > 50e6)
            {
                throw new ScpiException(-222, "Data out of range;capture length");
            }

            Complex[] data;
            if (!Acquire(measurement, s.Trigger["WAV"], s.Center, s.WavRate, (int)count, out data))
            {
                return false;
            }

            iq = data;
            return true;
        }

        /// <summary>
        /// Sets the range 2 dB above the peak power seen in the current measurement's setup.
        /// </summary>
        private void Optimize()
        {
            double fs = s.Measurement == "ACP" ? AcpSpan() : s.WavRate;
            int count = s.Measurement == "ACP" ? 4 * AcpBins() : (int)Math.Max(1, Math.Min(Math.Round(s.WavTime * fs), 1 << 20));
            var x = Receive(Playing(), s.Center, fs, Now(fs), count);
            s.Range = Math.Ceiling(Signal.ToDbm(x.Max(v => v.Magnitude * v.Magnitude))) + 2;
        }

        /// <summary>
        /// Auto span: 2.5 times the farthest edge of the carrier or of an offset that is on.
        /// </summary>
        private double AcpSpan()
        {
            var edge = Enumerable.Range(0, 6).Where(i => s.OffsetOn[i]).Select(i => s.OffsetFreq[i] + s.OffsetBw[i] / 2)
                .Concat(new[] { s.CarrierWidth / 2 }).Max();
            return s.SpanAuto ? 2.5 * edge : s.Span;
        }

        /// <summary>
        /// Spectrum bins across the span: span / RBW, the auto RBW being span / 1000.
        /// </summary>
        private int AcpBins()
        {
            double span = AcpSpan();
            return (int)Math.Max(16, Math.Min(65536, Math.Round(span / (s.RbwAuto ? span / 1000 : s.Rbw))));
        }

        /// <summary>
        /// One ACP measurement at a sample rate equal to the span: 4 segments of one RBW bin count
        /// per average, taken in the gate after each gate trigger when gating is on. Fills the
        /// FETCh:ACP results 1 (carriers measured, total carrier power, reference carrier, its
        /// power), 2 (relative and absolute power of 12 carriers, then lower relative, lower
        /// absolute, upper relative, upper absolute of 6 offsets), 3 (limit flags, 0 with no limit
        /// test), 4 (trace, dBm per bin) and 7 (trace, dBm/Hz).
        /// </summary>
        private void MeasureAcp()
        {
            double fs = AcpSpan();
            int bins = AcpBins(), sweeps = 4 * (s.AvgOn ? s.AvgCount : 1);
            var output = Playing();
            var segments = new List<Complex[]>();
            if (s.GateOn)
            {
                int length = (int)Math.Max(2, Math.Min(bins, Math.Round(s.GateLength * fs)));
                for (long t = Now(fs); segments.Count < sweeps; t += length)
                {
                    var trigger = Trigger(s.GateSource, output, fs, t);
                    if (trigger == null)
                    {
                        waiting = "ACP";
                        return;
                    }

                    t = trigger.Value;
                    segments.Add(Receive(output, s.Center, fs, t + (long)Math.Round(s.GateDelay * fs), length));
                }

                waiting = null;
            }
            else
            {
                Complex[] x;
                if (!Acquire("ACP", s.Trigger["ACP"], s.Center, fs, bins * sweeps, out x))
                {
                    return;
                }

                segments.AddRange(Enumerable.Range(0, sweeps).Select(k => x.Skip(k * bins).Take(bins).ToArray()));
            }

            var spectrum = Signal.PowerSpectrum(segments, bins);
            Func<double, double, double> band = (f, bw) => Signal.ToDbm(Signal.BandPower(spectrum, fs, f, bw)) + s.RefLevelOffset;
            double carrier = band(0, s.CarrierBandwidth);
            var channels = Enumerable.Range(0, 12).SelectMany(i => i == 0 ? new[] { 0, carrier } : new[] { NoValue, NoValue });
            var offsets = Enumerable.Range(0, 6).SelectMany(i =>
            {
                double lower = s.OffsetOn[i] && s.OffsetSide[i] != "POS" ? band(-s.OffsetFreq[i], s.OffsetBw[i]) : NoValue;
                double upper = s.OffsetOn[i] && s.OffsetSide[i] != "NEG" ? band(s.OffsetFreq[i], s.OffsetBw[i]) : NoValue;
                return new[] { lower == NoValue ? NoValue : lower - carrier, lower, upper == NoValue ? NoValue : upper - carrier, upper };
            });
            var trace = spectrum.Select(p => Signal.ToDbm(p) + s.RefLevelOffset).ToArray();
            acp = new Dictionary<int, double[]>
            {
                [1] = new[] { 1, carrier, 1, carrier },
                [2] = channels.Concat(offsets).ToArray(),
                [3] = new double[24],
                [4] = trace,
                [7] = trace.Select(p => p - 10 * Math.Log10(fs / bins)).ToArray(),
            };
            acpSweepTime = segments.Sum(x => x.Length) / fs;
        }

        private void FetchAcp(Call c)
        {
            double[] values;
            if (!Results(acp).TryGetValue(c.Suffix(1, 1), out values))
            {
                throw new ScpiException(-114, "Header suffix out of range");
            }

            ReplyNumbers(c, values);
        }

        private Dictionary<string, string> FastPower(Call c)
        {
            if (!Options.Split(',').Contains("FP2"))
            {
                throw new ScpiException(-113, "Undefined header;fast power needs option FP2");
            }

            int set = c.Suffix(2, 1);
            if (!s.Fpow.ContainsKey(set))
            {
                s.Fpow[set] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            return s.Fpow[set];
        }

        /// <summary>
        /// "Key=value,Key=[a, b],..." settings of a fast power definition.
        /// </summary>
        private void Define(Call c)
        {
            var definition = FastPower(c);
            foreach (Match m in Regex.Matches(c.Text(0), @"(\w+)=(\[[^\]]*\]|[^,]*)"))
            {
                definition[m.Groups[1].Value] = m.Groups[2].Value.Trim();
            }
        }

        /// <summary>
        /// READ1 (or READ): a block of the channel powers (dBm) as floats; READ2 adds an int32
        /// count before them, then an int16 overrange flag, the spectrum's int32 bin count, double
        /// first bin frequency (from the center), double bin spacing and the bins (dBm) as floats.
        /// All in little-endian order, which the program's parser reads. The IF bandwidth comes
        /// from IFType (B40M: 40 MHz) and the bin count from ResolutionBW; an overrange without a
        /// spectrum is reported as error -231.
        /// </summary>
        private void ReadFastPower(Call c)
        {
            var d = FastPower(c);
            Func<string, string, string> get = (key, fallback) => d.ContainsKey(key) ? d[key] : fallback;
            Func<string, double[]> list = key => get(key, "[]").Trim('[', ']').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.Parse(x, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            Func<string, double, double> number = (key, fallback) => double.Parse(get(key, Format(fallback)), NumberStyles.Float, CultureInfo.InvariantCulture);
            double fs = 1.25e6 * double.Parse(Regex.Match(get("IFType", "B40M"), @"\d+").Value, CultureInfo.InvariantCulture);
            int bins = (int)Math.Max(16, Math.Min(65536, Math.Round(fs / number("ResolutionBW", 220e3))));
            int count = (int)Math.Max(bins, Math.Min(1 << 18, Math.Round(number("AcquisitionTime", 1e-3) * fs)));
            var source = TriggerKey(get("TriggerSource", "Free"));
            s.TriggerDelay[source] = number("TriggerDelay", 0);
            Complex[] x;
            if (!Acquire("FPO", source, number("CenterFrequency", s.Center), fs, count, out x))
            {
                waiting = null;
                c.Withhold();
                return;
            }

            var spectrum = Signal.PowerSpectrum(Enumerable.Range(0, count / bins).Select(k => x.Skip(k * bins).Take(bins).ToArray()), bins);
            var widths = list("Bandwidth");
            var powers = list("OffsetFrequency").Select((f, i) => (float)Signal.ToDbm(Signal.BandPower(spectrum, fs, f, widths[i]))).ToArray();
            bool overrange = Signal.ToDbm(x.Max(v => v.Magnitude * v.Magnitude)) > s.Range;
            using (var data = new MemoryStream())
            using (var writer = new BinaryWriter(data))
            {
                if (c.Suffix(3, 1) == 2)
                {
                    writer.Write(powers.Length);
                    Array.ForEach(powers, writer.Write);
                    writer.Write((short)(overrange ? 1 : 0));
                    writer.Write(bins);
                    writer.Write(Signal.BinFrequency(0, bins, fs));
                    writer.Write(fs / bins);
                    Array.ForEach(spectrum, p => writer.Write((float)Signal.ToDbm(p)));
                }
                else
                {
                    Array.ForEach(powers, writer.Write);
                    if (overrange)
                    {
                        AddError(-231, "Data questionable;ADC overrange");
                    }
                }

                writer.Flush();
                c.ReplyBlock(data.ToArray());
            }
        }

        /// <summary>
        /// The settings *SAV keeps and *RCL brings back.
        /// </summary>
        private sealed class State
        {
            public string Instrument = "SA", Measurement = "SAN", Format = "ASC,8", GainBand = "LOW", Shape = "GAUSSIAN", OffsetType = "CTOC", GateSource = "EXT1";
            public double Center = 1e9, Range = 10, RefLevelOffset, Eatt, WavRate = 10e6, WavTime = 1e-3;
            public double CarrierWidth = 5e6, CarrierBandwidth = 5e6, Rbw = 10e3, Span = 20e6, Vbw = double.NaN, GateDelay, GateLength = 1e-3, GateViewStart;
            public bool EattOn, GainOn, Continuous = true, AvgOn = true, RbwAuto = true, SpanAuto = true, GateOn;
            public int FcapLength = 100000, CarrierCount = 1, AvgCount = 10;
            public bool[] OffsetOn = { true, false, false, false, false, false };
            public double[] OffsetFreq = { 5e6, 10e6, 15e6, 20e6, 25e6, 30e6 };
            public double[] OffsetBw = { 5e6, 5e6, 5e6, 5e6, 5e6, 5e6 };
            public string[] OffsetSide = { "BOTH", "BOTH", "BOTH", "BOTH", "BOTH", "BOTH" };
            public Dictionary<string, string> Trigger = new Dictionary<string, string> { ["ACP"] = "IMM", ["WAV"] = "IMM" };
            public Dictionary<string, double> TriggerDelay = new Dictionary<string, double>(), TriggerLevel = new Dictionary<string, double>();
            public Dictionary<int, Dictionary<string, string>> Fpow = new Dictionary<int, Dictionary<string, string>>();

            public State Clone()
            {
                var copy = (State)MemberwiseClone();
                copy.OffsetOn = (bool[])OffsetOn.Clone();
                copy.OffsetFreq = (double[])OffsetFreq.Clone();
                copy.OffsetBw = (double[])OffsetBw.Clone();
                copy.OffsetSide = (string[])OffsetSide.Clone();
                copy.Trigger = new Dictionary<string, string>(Trigger);
                copy.TriggerDelay = new Dictionary<string, double>(TriggerDelay);
                copy.TriggerLevel = new Dictionary<string, double>(TriggerLevel);
                copy.Fpow = Fpow.ToDictionary(x => x.Key, x => new Dictionary<string, string>(x.Value, StringComparer.OrdinalIgnoreCase));
                return copy;
            }
        }
    }
}
