// Stand-in for the MATLAB automation server (a host program, not rebuilt here): one value of its
// workspace, converted to and from what the automation interface hands across.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace MatlabStandIn
{
    /// <summary>
    /// A workspace value: its MATLAB class and a rows x columns array of elements (double, float,
    /// byte, bool, char, or strings for a cell), with the imaginary parts of a complex matrix.
    /// </summary>
    internal sealed class Variable
    {
        private static readonly Dictionary<Type, string> Classes = new Dictionary<Type, string>
        {
            { typeof(double), "double" }, { typeof(float), "single" }, { typeof(byte), "uint8" },
            { typeof(bool), "logical" }, { typeof(char), "char" }, { typeof(string), "cell" }, { typeof(object), "cell" },
        };

        public Variable(Array real, double[,] imaginary = null)
        {
            if (!Classes.TryGetValue(real.GetType().GetElementType(), out var type))
            {
                throw AutomationServer.Failure("The stand-in holds no values of type " + real.GetType().GetElementType().Name + ".");
            }
            Class = type;
            Real = real;
            Imaginary = imaginary;
        }

        public string Class { get; }

        public Array Real { get; }

        /// <summary>
        /// Null for a real value.
        /// </summary>
        public double[,] Imaginary { get; }

        public int Rows => Real.GetLength(0);

        public int Columns => Real.GetLength(1);

        public bool IsNumeric => Class != "char" && Class != "cell";

        public static Variable Text(string text)
        {
            return new Variable(Matrix(text.ToCharArray()));
        }

        /// <summary>
        /// A value put across: a string is a char row, a scalar 1 x 1, a vector a row.
        /// </summary>
        public static Variable FromObject(object data)
        {
            if (data is string text)
            {
                return Text(text);
            }
            if (data == null)
            {
                throw AutomationServer.Failure("An empty value cannot be stored.");
            }
            var array = data as Array;
            if (array == null)
            {
                array = Array.CreateInstance(data.GetType(), 1);
                array.SetValue(data, 0);
            }
            return new Variable(Matrix(array));
        }

        /// <summary>
        /// A rows x columns copy of a one- or two-dimensional array; a vector becomes a row.
        /// </summary>
        public static Array Matrix(Array array)
        {
            if (array.Rank == 2)
            {
                return (Array)array.Clone();
            }
            var matrix = Array.CreateInstance(array.GetType().GetElementType(), 1, array.Length);
            for (int j = 0; j < array.Length; j++)
            {
                matrix.SetValue(array.GetValue(j), 0, j);
            }
            return matrix;
        }

        /// <summary>
        /// The value handed out: a string for char, the element for a 1 x 1 number, else a copy of
        /// the rows x columns array (only the real parts: the interface has no complex type).
        /// </summary>
        public object ToObject()
        {
            if (Class == "char")
            {
                return new string(Elements().Cast<char>().ToArray());
            }
            if (Class != "cell" && Rows == 1 && Columns == 1)
            {
                return Real.GetValue(0, 0);
            }
            return Real.Clone();
        }

        /// <summary>
        /// The elements in column-major order.
        /// </summary>
        public IEnumerable<object> Elements()
        {
            for (int j = 0; j < Columns; j++)
            {
                for (int i = 0; i < Rows; i++)
                {
                    yield return Real.GetValue(i, j);
                }
            }
        }

        /// <summary>
        /// The value as MATLAB displays it after "name =".
        /// </summary>
        public string Display()
        {
            if (Class == "char")
            {
                return "    '" + ToObject() + "'";
            }
            var lines = Enumerable.Range(0, Rows).Select(i => string.Concat(Enumerable.Range(0, Columns).Select(j => "    " + Format(i, j))));
            return string.Join("\n", lines);
        }

        private string Format(int i, int j)
        {
            var value = Real.GetValue(i, j);
            if (Class == "cell")
            {
                return "{'" + value + "'}";
            }
            var text = Convert.ToDouble(value).ToString("G5", CultureInfo.InvariantCulture);
            if (Imaginary == null)
            {
                return text;
            }
            var im = Imaginary[i, j];
            return text + (im < 0 ? " - " : " + ") + Math.Abs(im).ToString("G5", CultureInfo.InvariantCulture) + "i";
        }
    }
}
