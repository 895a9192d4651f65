// Replaces MatlabWriter of the MathNet.Numerics.Data.Matlab package (not served here): writes
// real and complex double matrices of MathNet.Numerics as an uncompressed MAT level-5 file.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MathNet.Numerics.LinearAlgebra;

namespace MathNet.Numerics.Data.Matlab
{
    public static class MatlabWriter
    {
        /// <summary>
        /// A matrix of double or System.Numerics.Complex as a named array, ready for Store.
        /// </summary>
        public static MatlabMatrix Pack<T>(Matrix<T> matrix, string matrixName) where T : struct, IEquatable<T>, IFormattable
        {
            var values = matrix.ToColumnMajorArray();
            if (values is double[] real)
            {
                return new MatlabMatrix(matrixName, matrix.RowCount, matrix.ColumnCount, real, null);
            }

            if (values is System.Numerics.Complex[] complex)
            {
                return new MatlabMatrix(matrixName, matrix.RowCount, matrix.ColumnCount,
                    complex.Select(x => x.Real).ToArray(), complex.Select(x => x.Imaginary).ToArray());
            }

            throw new NotSupportedException("Matrices of " + typeof(T).Name + " are not written.");
        }

        /// <summary>
        /// Writes a MAT file holding the arrays, as double arrays, in little-endian byte order.
        /// The stream is left open.
        /// </summary>
        public static void Store(Stream stream, IEnumerable<MatlabMatrix> matrices)
        {
            var writer = new BinaryWriter(stream);
            var text = "MATLAB 5.0 MAT-file, Created on: " + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
            writer.Write(Encoding.ASCII.GetBytes(text.PadRight(MatFormat.TextLength)));
            writer.Write(0L); // no subsystem data
            writer.Write(MatFormat.Version);
            writer.Write(Encoding.ASCII.GetBytes("IM"));
            foreach (var matrix in matrices)
            {
                WriteMatrix(writer, matrix);
            }

            writer.Flush();
        }

        public static void Write<T>(string filePath, Matrix<T> matrix, string matrixName) where T : struct, IEquatable<T>, IFormattable
        {
            using (var stream = File.Create(filePath))
            {
                Store(stream, new[] { Pack(matrix, matrixName) });
            }
        }

        private static void WriteMatrix(BinaryWriter writer, MatlabMatrix matrix)
        {
            var name = Encoding.ASCII.GetBytes(matrix.Name);
            var namePadding = (8 - name.Length % 8) % 8;
            var parts = matrix.Imaginary == null ? new[] { matrix.Real } : new[] { matrix.Real, matrix.Imaginary };
            // Array flags and dimensions take 16 bytes each, then the name and the parts, each
            // after its 8-byte tag.
            Tag(writer, MatFormat.MiMatrix, 32 + 8 + name.Length + namePadding + parts.Length * (8 + 8 * matrix.Real.Length));
            Tag(writer, MatFormat.MiUInt32, 8);
            writer.Write((uint)MatFormat.MxDouble | (matrix.Imaginary == null ? 0 : MatFormat.ComplexFlag));
            writer.Write(0u);
            Tag(writer, MatFormat.MiInt32, 8);
            writer.Write(matrix.Rows);
            writer.Write(matrix.Columns);
            Tag(writer, MatFormat.MiInt8, name.Length);
            writer.Write(name);
            writer.Write(new byte[namePadding]);
            foreach (var part in parts)
            {
                Tag(writer, MatFormat.MiDouble, 8 * part.Length);
                foreach (var value in part)
                {
                    writer.Write(value);
                }
            }
        }

        private static void Tag(BinaryWriter writer, int type, int length)
        {
            writer.Write(type);
            writer.Write(length);
        }
    }
}
