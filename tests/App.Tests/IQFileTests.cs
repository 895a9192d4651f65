/*
 * Round-trips IQ samples through the file kinds the playback view reads: MATLAB MAT files, single
 * and paired text files, and the 16-bit user binary file. MatlabDataFile is also tested for plain
 * numeric variables. Each test instance works in its own temporary folder, created in the
 * constructor and deleted with its contents in Dispose, and Samples gives a seeded, repeatable
 * sequence. For layouts no writer produces, WriteMat, Matrix, Element, Tag and Encode assemble MAT
 * version 5 bytes by hand: a 128-byte header followed by tagged data elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using MathNet.Numerics.Data.Matlab;
using SignalStudio;
using SignalStudio.Engine;
using Xunit;

namespace App.Tests
{
    public class IQFileTests : IDisposable
    {
        /// <summary>
        /// The GUID gives every test instance a folder of its own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "iqfiles-" + Guid.NewGuid().ToString("N"));

        public IQFileTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        private string PathOf(string name) => Path.Combine(folder, name);

        private static Complex[] Samples(int count)
        {
            // Seed 7 makes every call return the same values, each part in [−0.5, 0.5).
            var random = new Random(7);
            return Enumerable.Range(0, count).Select(i => new Complex(random.NextDouble() - 0.5, random.NextDouble() - 0.5)).ToArray();
        }

        /// <summary>
        /// The file kind the playback view picks by extension; a comma joins an I and a Q file.
        /// </summary>
        private IQFile Open(string names)
        {
            var paths = names.Split(',').Select(PathOf).ToArray();
            switch (Path.GetExtension(paths[0]))
            {
                case ".mat": return new IQMatlabFile(paths[0], "");
                case ".bin": return new IQUserFile(paths[0]);
                default: return paths.Length == 2 ? new IQTwoTextFiles(string.Join(",", paths)) : (IQFile)new IQTextFile(paths[0]);
            }
        }

        [Theory]
        [InlineData("iq.mat")]
        [InlineData("iq.csv")]
        [InlineData("i.txt,q.txt")]
        [InlineData("iq.bin")]
        public void WrittenIQReadsBackAndTrimsToMaxNumberOfSamples(string names)
        {
            var iq = Samples(40);
            Open(names).WriteComplex64(iq);

            // UserDefinedFileReader takes the sample rate from its second argument, and the output
            // must keep all 40 samples.
            var output = new UserDefinedFileReader(Open(names), 2e6).Go().Output;

            Assert.Equal(2e6, output.SampleRate);
            Assert.Equal(40, output.Length);
            // The user file stores 16-bit integers, auto-scaled so that the largest part is full scale.
            var scale = names.EndsWith(".bin") ? 32767 / iq.MaxAbs() : 1;
            // The 1.001 tolerance allows about one integer step of rounding in the 16-bit file;
            // the other formats must match to within 1e-12.
            var tolerance = names.EndsWith(".bin") ? 1.001 : 1e-12;
            for (int i = 0; i < iq.Length; i++)
            {
                Assert.Equal(iq[i].Real * scale, output.IQArray()[i].Real, tolerance);
                Assert.Equal(iq[i].Imaginary * scale, output.IQArray()[i].Imaginary, tolerance);
            }

            // A fresh file limited to 4 samples must return the reader's first four outputs
            // converted to single precision, which for .bin are the same integer-scale values.
            var trimmed = Open(names);
            trimmed.MaxNumberOfSamples = 4;
            Assert.Equal(output.IQArray().Take(4).Select(x => x.ToComplexF()), trimmed.ReadComplex32());
        }

        [Fact]
        public void UserFileAutoScalesArraysAndSequencesAlike()
        {
            var iq = Samples(30);
            Open("array.bin").WriteComplex64(iq);
            // The lazy Select makes the writer handle a sequence that is not an array, and both
            // writes must produce identical bytes.
            Open("lazy.bin").WriteComplex64(iq.Select(x => x));

            var bytes = File.ReadAllBytes(PathOf("array.bin"));
            Assert.Equal(bytes, File.ReadAllBytes(PathOf("lazy.bin")));
            // Read back, the largest part lies between 32766 and 32767.
            Assert.InRange(Open("array.bin").ReadComplex64().Max(x => Math.Max(Math.Abs(x.Real), Math.Abs(x.Imaginary))), 32766, 32767);
        }

        [Theory]
        [InlineData("I\n1\n2\n3\n4\n", null)]
        [InlineData("Samples I,Q\n1,2\n3,4\n", null)]
        [InlineData("I samples\n1\n3\n", "Q samples\n2\n4\n")]
        public void TextHeaderLinesAreSkipped(string text, string qText)
        {
            File.WriteAllText(PathOf("a.txt"), text);
            File.WriteAllText(PathOf("b.txt"), qText ?? "");

            var iq = Open(qText == null ? "a.txt" : "a.txt,b.txt").ReadComplex64();

            Assert.Equal(new[] { new Complex(1, 2), new Complex(3, 4) }, iq);
        }

        [Fact]
        public void TextFileReadsBackUnderACommaDecimalCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // German formatting uses a comma as the decimal separator. The written file must
                // still round-trip, and the hand-written one.txt, which uses points, must still
                // read as 0.25 and -1.5.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var iq = new[] { new Complex(0.25, -1.5), new Complex(3, 0.125) };
                Open("iq.csv").WriteComplex64(iq);
                File.WriteAllText(PathOf("one.txt"), "0.25\n-1.5\n");

                Assert.Equal(iq, Open("iq.csv").ReadComplex64());
                Assert.Equal(iq.Take(1), Open("one.txt").ReadComplex64());
            }
            finally
            {
                // The culture belongs to the test thread, so it is restored even when an assertion
                // fails.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MatFileKeepsXDeltaBesideY()
        {
            var iq = Samples(10);
            var file = Open("x.mat");
            // Setting XDelta before writing adds a second variable, stored after Y.
            file.Data["XDelta"] = 1e-6;
            file.WriteComplex64(iq);

            // The Y of a file with XDelta is read whatever the variable name says.
            var read = new IQMatlabFile(PathOf("x.mat"), "other");
            Assert.Equal(iq, read.ReadComplex64());
            Assert.Equal(1e-6, read.Data["XDelta"]);
            Assert.Equal(new[] { "Y", "XDelta" }, MatlabDataFile.GetMatrixNames(PathOf("x.mat")));
        }

        [Fact]
        public void MatFileReadsANamedVariableAndARealRowVector()
        {
            var iq = Samples(10);
            new IQMatlabFile(PathOf("named.mat"), "sig").WriteComplex64(iq);
            // A 1×3 real row named "row", written by MathNet's MatlabWriter, reads through the
            // default opener as three complex samples with zero imaginary parts.
            MatlabWriter.Write(PathOf("row.mat"), MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfRowArrays(new[] { 1.0, 2, 3 }), "row");

            Assert.Equal(new[] { "sig" }, MatlabDataFile.GetMatrixNames(PathOf("named.mat")));
            Assert.Equal(iq, new IQMatlabFile(PathOf("named.mat"), "sig").ReadComplex64());
            Assert.Equal(new[] { new Complex(1, 0), new Complex(2, 0), new Complex(3, 0) }, Open("row.mat").ReadComplex64());
        }

        [Fact]
        public void UnreadableMatFileReadsAsEmpty()
        {
            File.WriteAllText(PathOf("bad.mat"), "not a MAT file");
            // Unreadable content yields an empty sequence rather than an exception.
            Assert.Empty(Open("bad.mat").ReadComplex64());
        }

        [Fact]
        public void MatlabDataFileWritesAndReadsValues()
        {
            var path = PathOf("d.mat");
            new MatlabDataFile(path, "gain").WriteDouble(new[] { 0.5, 1.5, -2 });

            Assert.Equal(new[] { 0.5, 1.5, -2 }, new MatlabDataFile(path, "gain").ReadDouble());
            // Without a name, the file's single variable is read, here as floats.
            Assert.Equal(new[] { 0.5f, 1.5f, -2f }, new MatlabDataFile(path).ReadSingle());
            Assert.Equal(new[] { "gain" }, MatlabDataFile.GetMatrixNames(path));
            // ToList forces enumeration, so the exception is raised inside the lambda even if
            // ReadDouble defers its reading.
            Assert.Throws<InvalidFileException>(() => new MatlabDataFile(path, "none").ReadDouble().ToList());

            MatlabWriter.Write(path, MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfRowArrays(new[] { 1.0, 2 }, new[] { 3.0, 4 }), "m");
            // DenseOfRowArrays builds the rows [1, 2] and [3, 4]. The MAT format stores columns
            // first as 1, 3, 2, 4, yet the expected result runs row by row.
            Assert.Equal(new[] { 1.0, 2, 3, 4 }, MatlabDataFile.ReadDoubleArray(path, "m"));
        }

        [Fact]
        public void CompressedMatFileIsRead()
        {
            // MATLAB -v7 wraps each variable in a zlib stream: 2 header bytes, deflate data, Adler-32.
            // The next element follows it without padding.
            var matrix = Matrix("Y", 6, 0x0800, 2, Element(9, Encode(9, 1, 3)), Element(9, Encode(9, 2, 4)));
            byte[] deflated;
            using (var stream = new MemoryStream())
            {
                using (var deflate = new DeflateStream(stream, CompressionMode.Compress))
                {
                    deflate.Write(matrix, 0, matrix.Length);
                }

                deflated = stream.ToArray();
            }

            // Adler-32 over the uncompressed bytes: a starts at 1 and adds every byte, b adds each
            // new a, both mod 65521. The zlib trailer stores (b << 16) | a big-endian, hence the
            // reversed little-endian bytes.
            uint a = 1, b = 0;
            foreach (var x in matrix)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }

            var zlib = new byte[] { 0x78, 0x9C }.Concat(deflated).Concat(BitConverter.GetBytes((b << 16) | a).Reverse()).ToArray();
            // The compressed element has type 15 and the zlib byte count as its length; the XDelta
            // matrix after it stays uncompressed.
            WriteMat("c.mat", Tag(15, zlib.Length).Concat(zlib).Concat(Matrix("XDelta", 6, 0, 1, Element(9, Encode(9, 1e-6)))).ToArray());

            var file = Open("c.mat");
            Assert.Equal(new[] { new Complex(1, 2), new Complex(3, 4) }, file.ReadComplex64());
            Assert.Equal(1e-6, file.Data["XDelta"]);
        }

        [Theory]
        [InlineData(8, 1)]   // int8
        [InlineData(11, 4)]  // uint16
        [InlineData(12, 5)]  // int32
        [InlineData(15, 13)] // uint64
        [InlineData(7, 7)]   // single
        [InlineData(6, 2)]   // double stored as uint8, as MATLAB saves small whole numbers
        public void NumericClassesReadAsDouble(int arrayClass, int dataType)
        {
            // Each case stores 3, 7 and 100 under the given array class, with the data in the
            // given data type; all must read back as doubles.
            WriteMat("n.mat", Matrix("n", arrayClass, 0, 3, Element(dataType, Encode(dataType, 3, 7, 100))));

            Assert.Equal(new[] { 3.0, 7, 100 }, new MatlabDataFile(PathOf("n.mat")).ReadDouble());
        }

        private void WriteMat(string name, byte[] elements)
        {
            // 124 text bytes padded with spaces, then version bytes 0, 1 and "IM", which mark a
            // little-endian file to match BitConverter on a little-endian machine.
            var header = Encoding.ASCII.GetBytes("MATLAB 5.0 MAT-file".PadRight(124)).Concat(new byte[] { 0, 1, (byte)'I', (byte)'M' });
            File.WriteAllBytes(PathOf(name), header.Concat(elements).ToArray());
        }

        /// <summary>
        /// A column array: flags, dimensions, the name (short, so a small element) and its parts.
        /// </summary>
        private static byte[] Matrix(string name, int arrayClass, int flags, int count, params byte[][] parts)
        {
            var body = new List<byte>();
            // The array-flags element holds two 32-bit words, the class ORed with the flags and
            // then a zero word; the dimensions are count rows by 1 column.
            body.AddRange(Element(6, BitConverter.GetBytes(arrayClass | flags).Concat(new byte[4]).ToArray()));
            body.AddRange(Element(5, BitConverter.GetBytes(count).Concat(BitConverter.GetBytes(1)).ToArray()));
            body.AddRange(Element(1, Encoding.ASCII.GetBytes(name)));
            body.AddRange(parts.SelectMany(x => x));
            // The matrix tag's length counts only the body, not the tag's own 8 bytes.
            return Tag(14, body.Count).Concat(body).ToArray();
        }

        private static byte[] Element(int type, byte[] data)
        {
            // Up to 4 bytes use the small format: one 32-bit word with the type in the low 16 bits
            // and the byte count in the high 16, then the data padded to 4 bytes, 8 in all. "Y"
            // becomes 8 bytes.
            if (data.Length <= 4)
            {
                return BitConverter.GetBytes(type | (data.Length << 16)).Concat(data).Concat(new byte[4 - data.Length]).ToArray();
            }

            // Longer data gets an 8-byte tag and is padded to a multiple of 8: "XDelta" (6 bytes)
            // takes 16 bytes, and two doubles take 24.
            return Tag(type, data.Length).Concat(data).Concat(new byte[(8 - data.Length % 8) % 8]).ToArray();
        }

        /// <summary>
        /// Two little-endian 32-bit words: the type, then the byte length.
        /// </summary>
        private static byte[] Tag(int type, int length) => BitConverter.GetBytes(type).Concat(BitConverter.GetBytes(length)).ToArray();

        /// <summary>
        /// Codes 1 and 2 store one byte per value, 4 a 16-bit unsigned, 5 a 32-bit signed, 7 a
        /// float and 13 a 64-bit unsigned. Anything else, such as 9, stores an 8-byte double.
        /// Values are cast, so the integer types drop fractions.
        /// </summary>
        private static byte[] Encode(int type, params double[] values) => values.SelectMany(v =>
            type <= 2 ? new[] { (byte)v }
            : type == 4 ? BitConverter.GetBytes((ushort)v)
            : type == 5 ? BitConverter.GetBytes((int)v)
            : type == 7 ? BitConverter.GetBytes((float)v)
            : type == 13 ? BitConverter.GetBytes((ulong)v)
            : BitConverter.GetBytes(v)).ToArray();
    }
}
