using System;
using System.Collections.Generic;
using System.IO;
using MathNet.Numerics.LinearAlgebra;

namespace MathNet.Numerics.Data.Matlab
{
    public class MatlabMatrix
    {
        public string Name { get; }
    }

    public static class MatlabReader
    {
        public static List<MatlabMatrix> List(string filePath) => throw new NotImplementedException();

        public static Matrix<T> Unpack<T>(MatlabMatrix matrix) where T : struct, IEquatable<T>, IFormattable => throw new NotImplementedException();

        public static Matrix<T> Read<T>(string filePath, string matrixName = null) where T : struct, IEquatable<T>, IFormattable => throw new NotImplementedException();
    }

    public static class MatlabWriter
    {
        public static MatlabMatrix Pack<T>(Matrix<T> matrix, string matrixName) where T : struct, IEquatable<T>, IFormattable => throw new NotImplementedException();

        public static void Store(Stream stream, IEnumerable<MatlabMatrix> matrices) => throw new NotImplementedException();

        public static void Write<T>(string filePath, Matrix<T> matrix, string matrixName) where T : struct, IEquatable<T>, IFormattable => throw new NotImplementedException();
    }
}
