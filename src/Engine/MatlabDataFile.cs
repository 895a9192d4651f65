/*
 * Reads and writes a single vector in a MATLAB data file through Math.NET Numerics' MATLAB reader
 * and writer. Reads accept a one-row or one-column matrix and yield its values in order, while any
 * other shape yields nothing. Writing stores the data as one column matrix named MatrixName, or
 * "Y" when none is set, in a freshly written file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

namespace SignalStudio.Engine
{
    public class MatlabDataFile : DataFile
    {
        public string FileName { get; private set; }
        public string MatrixName { get; private set; }

        public MatlabDataFile(string fileName, string matrixName = null)
        {
            this.FileName = fileName;
            this.MatrixName = matrixName;
        }

        /// <summary>
        /// As an iterator, it opens and parses the file only when enumeration starts, so a missing
        /// file or invalid matrix throws then, not at the call; each value is narrowed from double
        /// to float.
        /// </summary>
        public override IEnumerable<float> ReadSingle()
        {
            var matrix = MathNet.Numerics.Data.Matlab.MatlabReader.Read<double>(
                this.FileName, this.MatrixName);
            if (matrix == null)
            {
                throw new InvalidFileException("The file is not a valid MATLAB file.");
            }
            // A 1×1 matrix takes this branch and yields its one value.
            if (matrix.RowCount == 1)
            {
                for (int i = 0; i < matrix.ColumnCount; i++)
                {
                    yield return (float)matrix[0, i];
                }
            }
            else if (matrix.ColumnCount == 1)
            {
                for (int i = 0; i < matrix.RowCount; i++)
                {
                    yield return (float)matrix[i, 0];
                }
            }
        }

        public override IEnumerable<double> ReadDouble()
        {
            var matrix = MathNet.Numerics.Data.Matlab.MatlabReader.Read<double>(
                this.FileName, this.MatrixName);
            if (matrix == null)
            {
                throw new InvalidFileException("The file is not a valid MATLAB file.");
            }
            if (matrix.RowCount == 1)
            {
                for (int i = 0; i < matrix.ColumnCount; i++)
                {
                    yield return matrix[0, i];
                }
            }
            else if (matrix.ColumnCount == 1)
            {
                for (int i = 0; i < matrix.RowCount; i++)
                {
                    yield return matrix[i, 0];
                }
            }
        }

        public override void WriteDouble(IEnumerable<double> data)
        {
            var name = string.IsNullOrEmpty(this.MatrixName) ? "Y" : this.MatrixName;
            // A double[] is used as is; any other sequence is copied into an array once.
            var array = data is double[] ? data as double[] : data.ToArray();
            var matrix = new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(array.Length, 1);
            for (int i = 0; i < array.Length; i++)
            {
                matrix[i, 0] = array[i];
            }
            // File.Delete does not throw for a missing file, so the write always starts a new file
            // holding only this matrix.
            File.Delete(this.FileName);
            MathNet.Numerics.Data.Matlab.MatlabWriter.Write<double>(
                this.FileName, matrix, name);
        }

        public static IEnumerable<string> GetMatrixNames(string fileName)
        {
            var matrices = MathNet.Numerics.Data.Matlab.MatlabReader.List(fileName);
            return matrices.Select(x => x.Name);
        }

        /// <summary>
        /// Unlike ReadDouble, returns every element of any shape: a single row comes out left to
        /// right, and any other matrix is flattened row by row, so [1 2 3; 4 5 6] gives 1, 2, 3, 4,
        /// 5, 6.
        /// </summary>
        public static double[] ReadDoubleArray(string fileName, string matrixName = null)
        {
            var matrix = MathNet.Numerics.Data.Matlab.MatlabReader.Read<double>(
                fileName, matrixName);
            if (matrix.RowCount == 1)
            {
                return matrix.ToColumnMajorArray();
            }
            else
            {
                return matrix.ToRowMajorArray();
            }
        }
    }
}
