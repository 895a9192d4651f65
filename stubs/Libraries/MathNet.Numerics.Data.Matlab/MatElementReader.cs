// Part of the MathNet.Numerics.Data.Matlab replacement: the data elements of a MAT level-5 file.

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MathNet.Numerics.Data.Matlab
{
    /// <summary>
    /// Walks the tagged data elements of a MAT file held in memory.
    /// </summary>
    internal class MatElementReader
    {
        private readonly byte[] bytes;
        private readonly bool swap;
        private readonly byte[] scratch = new byte[8];

        /// <param name="swap">Whether the file's byte order differs from this machine's.</param>
        public MatElementReader(byte[] bytes, bool swap)
        {
            this.bytes = bytes;
            this.swap = swap;
        }

        /// <summary>
        /// Adds the numeric arrays among the elements from start to end, inflating compressed ones.
        /// </summary>
        public void ReadElements(int start, int end, List<MatlabMatrix> matrices)
        {
            var position = start;
            while (end - position >= 8)
            {
                var element = Next(ref position, end);
                if (element.Type == MatFormat.MiCompressed)
                {
                    var inflated = Inflate(element);
                    new MatElementReader(inflated, swap).ReadElements(0, inflated.Length, matrices);
                }
                else if (element.Type == MatFormat.MiMatrix)
                {
                    var matrix = ReadMatrix(element);
                    if (matrix != null)
                    {
                        matrices.Add(matrix);
                    }
                }
            }
        }

        public uint UInt32(int offset, int type = MatFormat.MiUInt32) => (uint)Number(type, offset);

        /// <summary>
        /// The element whose tag is at position; position moves past its data and padding.
        /// </summary>
        private Element Next(ref int position, int end)
        {
            var word = UInt32(position);
            Element element;
            // A small element packs its length into the tag's upper half and its data into the
            // tag's second word.
            if (word >> 16 != 0)
            {
                element = new Element((int)(word & 0xFFFF), position + 4, (int)(word >> 16));
                position += 8;
            }
            else
            {
                element = new Element((int)word, position + 8, (int)UInt32(position + 4));
                position = element.Offset + element.Length;
                // Elements are padded to 8 bytes; a compressed one is followed straight by the next.
                if (element.Type != MatFormat.MiCompressed)
                {
                    position += (8 - element.Length % 8) % 8;
                }
            }

            if (element.Length < 0 || element.Offset + element.Length > end)
            {
                throw new InvalidDataException("A data element of the MAT file runs past its end.");
            }

            return element;
        }

        /// <summary>
        /// A zlib stream: two header bytes, deflate data, then a checksum that is not checked.
        /// </summary>
        private byte[] Inflate(Element element)
        {
            using (var deflate = new DeflateStream(new MemoryStream(bytes, element.Offset + 2, element.Length - 2), CompressionMode.Decompress))
            using (var inflated = new MemoryStream())
            {
                deflate.CopyTo(inflated);
                return inflated.ToArray();
            }
        }

        /// <summary>
        /// Array flags, dimensions, name, real part and, when complex, imaginary part; null for an
        /// array that is not numeric or has no name (subsystem data).
        /// </summary>
        private MatlabMatrix ReadMatrix(Element matrix)
        {
            var end = matrix.Offset + matrix.Length;
            var position = matrix.Offset;
            if (matrix.Length == 0)
            {
                return null;
            }

            var flags = UInt32(Next(ref position, end).Offset);
            var arrayClass = flags & 0xFF;
            if (arrayClass < MatFormat.MxDouble || arrayClass > MatFormat.MxUInt64)
            {
                return null;
            }

            var dimensions = Numbers(Next(ref position, end));
            var nameElement = Next(ref position, end);
            var name = Encoding.ASCII.GetString(bytes, nameElement.Offset, nameElement.Length);
            var real = Numbers(Next(ref position, end));
            var imaginary = (flags & MatFormat.ComplexFlag) != 0 ? Numbers(Next(ref position, end)) : null;
            // Arrays of more than two dimensions fold into columns, as reshape(x, size(x, 1), []).
            var rows = dimensions.Length > 0 ? (int)dimensions[0] : 0;
            var columns = 1;
            for (int i = 1; i < dimensions.Length; i++)
            {
                columns *= (int)dimensions[i];
            }

            if (real.Length != rows * columns || (imaginary != null && imaginary.Length != real.Length))
            {
                throw new InvalidDataException("The data of " + name + " does not fill its size.");
            }

            return name.Length == 0 ? null : new MatlabMatrix(name, rows, columns, real, imaginary);
        }

        /// <summary>
        /// The element's numbers as double, whatever type they are stored in.
        /// </summary>
        private double[] Numbers(Element element)
        {
            var size = Size(element.Type);
            var values = new double[element.Length / size];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Number(element.Type, element.Offset + i * size);
            }

            return values;
        }

        private double Number(int type, int offset)
        {
            var data = bytes;
            if (swap)
            {
                var size = Size(type);
                Array.Copy(bytes, offset, scratch, 0, size);
                Array.Reverse(scratch, 0, size);
                data = scratch;
                offset = 0;
            }

            switch (type)
            {
                case MatFormat.MiInt8: return (sbyte)data[offset];
                case MatFormat.MiUInt8: return data[offset];
                case MatFormat.MiInt16: return BitConverter.ToInt16(data, offset);
                case MatFormat.MiUInt16: return BitConverter.ToUInt16(data, offset);
                case MatFormat.MiInt32: return BitConverter.ToInt32(data, offset);
                case MatFormat.MiUInt32: return BitConverter.ToUInt32(data, offset);
                case MatFormat.MiSingle: return BitConverter.ToSingle(data, offset);
                case MatFormat.MiDouble: return BitConverter.ToDouble(data, offset);
                case MatFormat.MiInt64: return BitConverter.ToInt64(data, offset);
                // MiUInt64: Numbers has already refused types that are not numeric.
                default: return BitConverter.ToUInt64(data, offset);
            }
        }

        private static int Size(int type)
        {
            switch (type)
            {
                case MatFormat.MiInt8:
                case MatFormat.MiUInt8:
                    return 1;
                case MatFormat.MiInt16:
                case MatFormat.MiUInt16:
                    return 2;
                case MatFormat.MiInt32:
                case MatFormat.MiUInt32:
                case MatFormat.MiSingle:
                    return 4;
                case MatFormat.MiDouble:
                case MatFormat.MiInt64:
                case MatFormat.MiUInt64:
                    return 8;
                default:
                    throw new InvalidDataException("Data type " + type + " of the MAT file is not numeric.");
            }
        }

        private struct Element
        {
            public Element(int type, int offset, int length)
            {
                Type = type;
                Offset = offset;
                Length = length;
            }

            public int Type { get; }

            public int Offset { get; }

            public int Length { get; }
        }
    }
}
