using System;

namespace SignalStudio.Engine
{
    public static class ArrayExtensions
    {
        public static int MaxMagnitudeIndex(Complex[] x)
        {
            int index = 0;
            double max = -1;
            for (int i = 0; i < x.Length; i++)
            {
                double m = x[i].MagnitudeSquared;
                if (m > max)
                {
                    max = m;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Mean power of the samples.
        /// </summary>
        public static double Power(Complex[] x)
        {
            double sum = 0;
            foreach (var v in x)
            {
                sum += v.MagnitudeSquared;
            }

            return x.Length > 0 ? sum / x.Length : 0;
        }

        /// <summary>
        /// Elements start to end, both included. When circular, indices outside the array wrap
        /// around it, negative ones too; otherwise they read as zero (default).
        /// </summary>
        public static T[] Range<T>(this T[] array, int start, int end, bool circular)
        {
            var result = new T[end - start + 1];
            for (int i = 0; i < result.Length; i++)
            {
                int j = start + i;
                if (circular)
                {
                    j = ((j % array.Length) + array.Length) % array.Length;
                }

                result[i] = j >= 0 && j < array.Length ? array[j] : default(T);
            }

            return result;
        }

        public static T[] Duplicate<T>(this T[] array) => (T[])array.Clone();

        /// <summary>
        /// The largest absolute value of any I or Q part.
        /// </summary>
        public static double MaxAbs(this Complex[] array)
        {
            double max = 0;
            foreach (var v in array)
            {
                max = Math.Max(max, Math.Max(Math.Abs(v.Real), Math.Abs(v.Imaginary)));
            }

            return max;
        }

        /// <summary>
        /// Sets bit (marker bit + 1) of count bytes from start to value (0 or 1); the range is cut
        /// to the array.
        /// </summary>
        public static void SetBits(this byte[] data, int bit, int start, int count, int value)
        {
            int end = Math.Min(data.Length, start + count);
            for (int i = Math.Max(0, start); i < end; i++)
            {
                data.SetBit(bit, i, value);
            }
        }

        public static void SetBit(this byte[] data, int bit, int index, int value)
        {
            if (value != 0)
            {
                data[index] |= (byte)(1 << bit);
            }
            else
            {
                data[index] &= (byte)~(1 << bit);
            }
        }

        public static int GetBit(this byte[] data, int bit, int index) => (data[index] >> bit) & 1;
    }
}
