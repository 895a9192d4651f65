/*
 * Reads and writes complex samples as raw binary, four bytes per sample: a 16-bit real value, then
 * a 16-bit imaginary one, each as a high byte and then a low byte. Reads yield the raw integer
 * values without undoing any scaling, and they stop at an incomplete four-byte group or at
 * MaxNumberOfSamples. Writing first settles Scaling, deriving it from the data's peak when it is
 * not positive, then either hands an array to a helper or writes each sample itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SignalStudio.Engine
{
    public class IQUserFile : IQFile
    {
        public string FileName { get; private set; }

        public double Scaling { get; set; }

        public IQUserFile(string fileName)
        {
            FileName = fileName;
            // Minus one requests auto scaling on the first write.
            Scaling = -1;
        }

        public override IEnumerable<ComplexF> ReadComplex32()
        {
            var sample = ComplexF.Zero;
            var dac = new Int16Sample();
            var data = new byte[4];
            var count = 0;
            using (var stream = File.OpenRead(FileName))
            {
                // A read returning fewer than four bytes ends the loop, so a trailing partial
                // group is ignored.
                while (stream.Read(data, 0, 4) == 4)
                {
                    // The first byte of each pair is assigned as HighByte and the second as
                    // LowByte, the same order in which WriteComplex64 writes them.
                    dac.HighByte = data[0];
                    dac.LowByte = data[1];
                    sample.Real = dac.Value;
                    dac.HighByte = data[2];
                    dac.LowByte = data[3];
                    sample.Imaginary = dac.Value;
                    yield return sample;
                    count++;
                    if(MaxNumberOfSamples > 0 && count >= MaxNumberOfSamples)
                    {
                        Log.Warning("The waveform is trimmed to {0} samples.", MaxNumberOfSamples);
                        break;
                    }
                }
            }
        }

        public override IEnumerable<Complex> ReadComplex64()
        {
            var sample = Complex.Zero;
            var dac = new Int16Sample();
            var data = new byte[4];
            var count = 0;
            using (var stream = File.OpenRead(FileName))
            {
                while (stream.Read(data, 0, 4) == 4)
                {
                    dac.HighByte = data[0];
                    dac.LowByte = data[1];
                    sample.Real = dac.Value;
                    dac.HighByte = data[2];
                    dac.LowByte = data[3];
                    sample.Imaginary = dac.Value;
                    yield return sample;
                    count++;
                    if (MaxNumberOfSamples > 0 && count >= MaxNumberOfSamples)
                    {
                        Log.Warning("The waveform is trimmed to {0} samples.", MaxNumberOfSamples);
                        break;
                    }
                }
            }
        }

        public override void WriteComplex32(IEnumerable<ComplexF> data)
        {
            // The projected sequence is not a Complex[], so 32-bit data always takes the streaming
            // path of WriteComplex64.
            WriteComplex64(data.Select(x => new Complex(x.Real, x.Imaginary)));
        }

        public override void WriteComplex64(IEnumerable<Complex> data)
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                throw new InvalidOperationException("The file name is empty.");
            }

            string fullpath = Path.GetFullPath(FileName);
            if (data is Complex[])
            {
                var waveform = data as Complex[];
                // The derived value is stored in Scaling, so later writes on this instance reuse
                // it; a peak below 1e-12 falls back to 1 to avoid dividing by almost zero.
                if (Scaling <= 0) //auto scaling
                {
                    var peak = waveform.MaxAbs();
                    Scaling = peak < 1e-12 ? 1 : 1 / peak;
                }

                var dac = new byte[waveform.Length * 4];
                Function.ConvertToWaveform(waveform, dac, 0, Scaling);
                fullpath.WriteBytes(dac);
            }
            else
            {
                if (Scaling <= 0) //auto scaling
                {
                    double max = 0;
                    // With auto scaling, data is enumerated here and again below, so the sequence
                    // must produce the same values on both passes.
                    foreach (var sample in data)
                    {
                        max = Math.Max(max, Math.Max(Math.Abs(sample.Real), Math.Abs(sample.Imaginary)));
                    }
                    Scaling = max < 1e-12 ? 1 : 1 / max;
                }

                var dacReal = new Int16Sample();
                var dacImag = new Int16Sample();
                Path.GetDirectoryName(fullpath).CreateDirectory();
                using (var fs = new FileStream(fullpath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // Example: a peak of 0.5 gives Scaling 2 and a scale of 65534, so a real part
                    // of 0.5 becomes 32767 and -0.25 becomes -16383, because the cast truncates
                    // toward zero.
                    var scale = 32767.0 * Scaling;
                    foreach (var sample in data)
                    {
                        dacReal.Value = (short)(sample.Real * scale);
                        dacImag.Value = (short)(sample.Imaginary * scale);
                        fs.WriteByte(dacReal.HighByte); //Real - high byte
                        fs.WriteByte(dacReal.LowByte); //Real - low byte
                        fs.WriteByte(dacImag.HighByte); //Imag - high byte
                        fs.WriteByte(dacImag.LowByte); //Imag - low byte
                    }
                }
            }
        }
    }
}
