using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SignalStudio
{
    /// <summary>
    /// The waveform file (.wfm): IQ samples with one marker byte each, as the program exports them
    /// and the signal generator plays them. Layout: one ASCII header line
    /// "WAVEFORM &lt;samples&gt; &lt;sample rate in Hz&gt;\n" (invariant culture), then per sample I and Q
    /// as big-endian int16, then one marker byte per sample (bit k is marker k + 1).
    /// </summary>
    public class WaveformFile
    {
        public const string Extension = ".wfm";

        private const string Tag = "WAVEFORM";

        public WaveformFile(Complex[] iq, byte[] markers, double sampleRate)
        {
            if (markers != null && markers.Length != iq.Length)
            {
                throw new ArgumentException("One marker byte per sample is needed.", "markers");
            }

            IQ = iq;
            Markers = markers ?? new byte[iq.Length];
            SampleRate = sampleRate;
        }

        /// <summary>
        /// Samples scaled so that int16 full scale (32767) reads as 1.
        /// </summary>
        public Complex[] IQ { get; private set; }

        public byte[] Markers { get; private set; }

        public double SampleRate { get; private set; }

        /// <summary>
        /// True when the data starts with the header tag, which a raw big-endian IQ file does only
        /// by chance of its first eight bytes.
        /// </summary>
        public static bool HasHeader(byte[] data)
        {
            var tag = Encoding.ASCII.GetBytes(Tag + " ");
            if (data == null || data.Length < tag.Length)
            {
                return false;
            }

            for (int i = 0; i < tag.Length; i++)
            {
                if (data[i] != tag[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the file, scaling the largest I or Q magnitude to int16 full scale (an all-zero
        /// waveform is written as zeros).
        /// </summary>
        public static void Write(Stream stream, Complex[] iq, byte[] markers, double sampleRate)
        {
            var file = new WaveformFile(iq, markers, sampleRate);
            double peak = 0;
            foreach (var x in iq)
            {
                peak = Math.Max(peak, Math.Max(Math.Abs(x.Real), Math.Abs(x.Imaginary)));
            }

            double scale = peak > 0 ? 32767 / peak : 0;
            var header = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}\n", Tag, iq.Length, sampleRate.ToString("R", CultureInfo.InvariantCulture));
            var bytes = Encoding.ASCII.GetBytes(header);
            stream.Write(bytes, 0, bytes.Length);
            var data = new byte[iq.Length * 4];
            for (int i = 0; i < iq.Length; i++)
            {
                PutInt16(data, 4 * i, iq[i].Real * scale);
                PutInt16(data, 4 * i + 2, iq[i].Imaginary * scale);
            }

            stream.Write(data, 0, data.Length);
            stream.Write(file.Markers, 0, file.Markers.Length);
        }

        public static void Write(string fileName, Complex[] iq, byte[] markers, double sampleRate)
        {
            using (var stream = File.Create(fileName))
            {
                Write(stream, iq, markers, sampleRate);
            }
        }

        /// <summary>
        /// Reads a file written by Write; a missing header or short data throws
        /// InvalidDataException.
        /// </summary>
        public static WaveformFile Read(byte[] data)
        {
            int end = Array.IndexOf(data, (byte)'\n');
            var fields = end > 0 && HasHeader(data) ? Encoding.ASCII.GetString(data, 0, end).Split(' ') : new string[0];
            long count;
            double sampleRate;
            if (fields.Length != 3
                || !long.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out count)
                || !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out sampleRate)
                || count < 0 || data.LongLength - end - 1 < 5 * count)
            {
                throw new InvalidDataException("Not a waveform file, or a short one.");
            }

            var iq = new Complex[count];
            var markers = new byte[count];
            int p = end + 1;
            for (int i = 0; i < count; i++, p += 4)
            {
                iq[i] = new Complex(GetInt16(data, p) / 32767.0, GetInt16(data, p + 2) / 32767.0);
            }

            Array.Copy(data, p, markers, 0, count);
            return new WaveformFile(iq, markers, sampleRate);
        }

        public static WaveformFile Read(string fileName) => Read(File.ReadAllBytes(fileName));

        private static void PutInt16(byte[] data, int offset, double value)
        {
            var v = (short)Math.Round(Math.Max(-32768, Math.Min(32767, value)));
            data[offset] = (byte)(v >> 8);
            data[offset + 1] = (byte)v;
        }

        private static short GetInt16(byte[] data, int offset) => (short)((data[offset] << 8) | data[offset + 1]);
    }
}
