// Replaces MatlabMatrix of the MathNet.Numerics.Data.Matlab package (not served here): one named
// numeric variable of a MAT level-5 file, as MatlabReader lists it and MatlabWriter packs it.

namespace MathNet.Numerics.Data.Matlab
{
    /// <summary>
    /// A named numeric array: its size and its real and imaginary parts in column-major order.
    /// </summary>
    public class MatlabMatrix
    {
        internal MatlabMatrix(string name, int rows, int columns, double[] real, double[] imaginary)
        {
            Name = name;
            Rows = rows;
            Columns = columns;
            Real = real;
            Imaginary = imaginary;
        }

        public string Name { get; }

        internal int Rows { get; }

        internal int Columns { get; }

        internal double[] Real { get; }

        /// <summary>
        /// Null for a real array.
        /// </summary>
        internal double[] Imaginary { get; }
    }

    /// <summary>
    /// Numbers of the MAT level-5 format.
    /// </summary>
    internal static class MatFormat
    {
        public const int HeaderLength = 128;
        public const int TextLength = 116;
        public const ushort Version = 0x0100;

        // Data types of element tags.
        public const int MiInt8 = 1;
        public const int MiUInt8 = 2;
        public const int MiInt16 = 3;
        public const int MiUInt16 = 4;
        public const int MiInt32 = 5;
        public const int MiUInt32 = 6;
        public const int MiSingle = 7;
        public const int MiDouble = 9;
        public const int MiInt64 = 12;
        public const int MiUInt64 = 13;
        public const int MiMatrix = 14;
        public const int MiCompressed = 15;

        // Array classes: mxDOUBLE to mxUINT64 are the numeric ones.
        public const int MxDouble = 6;
        public const int MxUInt64 = 15;

        /// <summary>
        /// The complex bit of the array flags word.
        /// </summary>
        public const uint ComplexFlag = 0x0800;
    }
}
