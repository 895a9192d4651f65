// Replaces MatlabReader of the MathNet.Numerics.Data.Matlab package (not served here): reads the
// numeric variables of MAT level-5 files (as MATLAB saves them, plain or zlib-compressed) into
// MathNet.Numerics matrices.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace MathNet.Numerics.Data.Matlab
{
    public static class MatlabReader
    {
        /// <summary>
        /// The numeric arrays of a MAT file, in file order. Integer and single arrays are read as
        /// double. Other variables (text, cells, structures, sparse arrays) are left out.
        /// </summary>
        public static List<MatlabMatrix> List(string filePath)
        {
            var bytes = File.ReadAllBytes(filePath);
            // The header ends with "IM" as written by a little-endian machine, "MI" by a big-endian one.
            bool bigEndian;
            if (bytes.Length >= MatFormat.HeaderLength && bytes[126] == 'I' && bytes[127] == 'M')
            {
                bigEndian = false;
            }
            else if (bytes.Length >= MatFormat.HeaderLength && bytes[126] == 'M' && bytes[127] == 'I')
            {
                bigEndian = true;
            }
            else
            {
                throw new InvalidDataException("The file is not a MAT level-5 file.");
            }

            var reader = new MatElementReader(bytes, bigEndian == BitConverter.IsLittleEndian);
            if (reader.UInt32(124, MatFormat.MiUInt16) != MatFormat.Version)
            {
                throw new NotSupportedException("MAT files of version 7.3 are not read; save with -v7.");
            }

            var matrices = new List<MatlabMatrix>();
            reader.ReadElements(MatFormat.HeaderLength, bytes.Length, matrices);
            return matrices;
        }

        /// <summary>
        /// The array as a matrix of double or System.Numerics.Complex; a real array read as complex
        /// has zero imaginary parts.
        /// </summary>
        public static Matrix<T> Unpack<T>(MatlabMatrix matrix) where T : struct, IEquatable<T>, IFormattable
        {
            object values;
            if (typeof(T) == typeof(double))
            {
                if (matrix.Imaginary != null)
                {
                    throw new NotSupportedException("The complex array " + matrix.Name + " cannot be read as real.");
                }

                values = matrix.Real.Clone();
            }
            else if (typeof(T) == typeof(System.Numerics.Complex))
            {
                values = matrix.Real.Select((x, i) => new System.Numerics.Complex(x, matrix.Imaginary?[i] ?? 0)).ToArray();
            }
            else
            {
                throw new NotSupportedException("Matrices of " + typeof(T).Name + " are not read.");
            }

            return Matrix<T>.Build.Dense(matrix.Rows, matrix.Columns, (T[])values);
        }

        /// <summary>
        /// The array of that name, or the file's first one when no name is given; null when the
        /// file holds no such array.
        /// </summary>
        public static Matrix<T> Read<T>(string filePath, string matrixName = null) where T : struct, IEquatable<T>, IFormattable
        {
            var matrices = List(filePath);
            var matrix = string.IsNullOrEmpty(matrixName) ? matrices.FirstOrDefault() : matrices.FirstOrDefault(x => x.Name == matrixName);
            return matrix == null ? null : Unpack<T>(matrix);
        }
    }
}
