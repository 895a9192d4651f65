/*
 * Reads and writes complex I/Q waveforms in MAT files using the MathNet MATLAB reader and writer.
 * Both read methods go through GetComplexArray. It picks one matrix, flattens it to a vector and
 * copies any stored XDelta into Data. The read methods then cap the count at MaxNumberOfSamples
 * and copy the samples in the requested precision. Writing stores an N-by-1 complex column, plus a
 * 1-by-1 XDelta matrix when Data holds a positive spacing, so a file written here reads back as
 * its Y variable along with that spacing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.Data.Matlab;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Complex;

namespace SignalStudio.Engine
{
    public class IQMatlabFile : IQFile
    {
        #region Constructors
        /// <summary>
        /// An empty variableName makes reading fall back to the first matrix in the file and makes
        /// writing use the name Y.
        /// </summary>
        public IQMatlabFile(string fileName, string variableName = "")
        {
            FileName = fileName;
            VariableName = variableName;
        }
        #endregion

        public string FileName { get; private set; }
        public string VariableName { get; private set; }

        public override IEnumerable<ComplexF> ReadComplex32()
        {
            var data = GetComplexArray(FileName);
            // A null result means GetComplexArray failed and has already logged the error, so
            // callers get an empty sequence instead of an exception.
            if (data == null)
            {
                return new ComplexF[0];
            }

            var numberOfSamplesInFile = data.LongLength;
            // A MaxNumberOfSamples of zero or less means no limit; otherwise only the leading
            // samples are kept, e.g. a file of 1,000,000 samples with a limit of 250,000 yields
            // the first 250,000.
            if (MaxNumberOfSamples > 0 && numberOfSamplesInFile > MaxNumberOfSamples)
            {
                Log.Warning("The waveform is trimmed to {0} samples.", MaxNumberOfSamples);
                numberOfSamplesInFile = MaxNumberOfSamples;
            }

            var complexArray = new ComplexF[numberOfSamplesInFile];
            for (var i = 0; i < numberOfSamplesInFile; ++i)
            {
                complexArray[i].Real = (float)data[i].Real;
                complexArray[i].Imaginary = (float)data[i].Imaginary;
            }

            return complexArray;
        }

        public override IEnumerable<Complex> ReadComplex64()
        {
            var data = GetComplexArray(FileName);
            if (data == null)
            {
                return new Complex[0];
            }

            var numberOfSamplesInFile = data.LongLength;
            if (MaxNumberOfSamples > 0 && numberOfSamplesInFile > MaxNumberOfSamples)
            {
                Log.Warning("The waveform is trimmed to {0} samples.", MaxNumberOfSamples);
                numberOfSamplesInFile = MaxNumberOfSamples;
            }

            var complexArray = new Complex[numberOfSamplesInFile];
            for (var i = 0; i < numberOfSamplesInFile; ++i)
            {
                complexArray[i].Real = data[i].Real;
                complexArray[i].Imaginary = data[i].Imaginary;
            }

            return complexArray;
        }

        public override void WriteComplex32(IEnumerable<ComplexF> data)
        {
            // Widens each sample and reuses the double path, so both writers produce the same file
            // layout.
            WriteComplex64(data.Select(x => x.ToComplex()));
        }

        public override void WriteComplex64(IEnumerable<Complex> data)
        {
            var variableName = string.IsNullOrEmpty(this.VariableName) ? "Y" : this.VariableName;
            var segment = data as Complex[] ?? data.ToArray();
            DenseMatrix complexMatrix = new DenseMatrix(segment.Length, 1);
            for (var i = 0; i < segment.Length; i++)
            {
                complexMatrix[i, 0] = new System.Numerics.Complex(segment[i].Real, segment[i].Imaginary);
            }

            // The old file is removed first because File.OpenWrite does not truncate, and a longer
            // previous file would otherwise leave stale bytes after the new data.
            System.IO.File.Delete(FileName);
            using (var s = File.OpenWrite(FileName))
            {
                var matrix = MatlabWriter.Pack(complexMatrix, variableName);
                var variables = new List<MatlabMatrix>();
                variables.Add(matrix);

                // The spacing is written only when positive, so a waveform whose Data has no
                // spacing produces a file with the sample matrix alone.
                var xDetla = Data.Item("XDelta", 0.0);
                if (xDetla > 0)
                {
                    var timespacing = new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(1, 1);
                    timespacing[0, 0] = xDetla;
                    variables.Add(MatlabWriter.Pack(timespacing, "XDelta"));
                }

                MatlabWriter.Store(s, variables);
            }
        }

        public System.Numerics.Complex[] GetComplexArray(string matFileName)
        {
            var variableName = this.VariableName;
            var complexArray = new System.Numerics.Complex[0];
            try
            {
                var list = MatlabReader.List(matFileName);
                var xDeltaMatlabMatrix = list.FirstOrDefault(x => string.Equals(x.Name, "XDelta"));
                var yMatlabMatrix = list.FirstOrDefault(x => string.Equals(x.Name, "Y"));
                // A file holding both XDelta and Y is treated as the layout WriteComplex64
                // produces: Y is read regardless of VariableName, and the spacing is copied into
                // Data for later writes.
                if (xDeltaMatlabMatrix != null && yMatlabMatrix != null)
                {
                    variableName = "Y";
                    var xDelta = MatlabReader.Unpack<double>(xDeltaMatlabMatrix)[0, 0];
                    this.Data["XDelta"] = xDelta;
                }

                MatlabMatrix matlabMatrix = null;
                if (!string.IsNullOrEmpty(variableName))
                {
                    matlabMatrix = list.FirstOrDefault(x => string.Equals(x.Name, variableName));
                }

                // A name that is empty or not found in the file falls back to the first matrix
                // listed.
                if(matlabMatrix == null)
                {
                    matlabMatrix = list.FirstOrDefault();
                }

                if (matlabMatrix == null)
                {
                    throw new InvalidOperationException("No matrix is found.");
                }

                complexArray = ToComplexArray(matlabMatrix);
            }
            catch (Exception ex)
            {
                // Any failure, including an unreadable file or one with no matrices, is logged and
                // becomes a null return, which the read methods map to an empty result.
                Log.Error(ex);
                complexArray = null;
            }
            return complexArray;
        }

        private static System.Numerics.Complex[] ToComplexArray(MatlabMatrix matlabMatrix)
        {
            var data = MatlabReader.Unpack<System.Numerics.Complex>(matlabMatrix);
            // A wide matrix yields its first row and a tall or square one its first column; a
            // 1x1000 matrix gives 1000 samples, while a 3x5 matrix gives only the 5 values of row
            // 0.
            return data.ColumnCount > data.RowCount ? data.Row(0).ToArray() : data.Column(0).ToArray();
        }
    }
}
