using System;
using System.Reflection;

namespace SignalStudio.Engine
{
    public static class Function
    {
        public static double ToPhaseInRad(double re, double im) => Math.Atan2(im, re);

        /// <summary>
        /// Writes each sample as big-endian 16-bit I then Q, full scale 32767 times scaling,
        /// starting at byte offset of dac.
        /// </summary>
        public static void ConvertToWaveform(Complex[] iq, byte[] dac, int offset, double scaling)
        {
            var sample = new Int16Sample();
            double scale = 32767.0 * scaling;
            for (int i = 0; i < iq.Length; i++)
            {
                int p = offset + 4 * i;
                sample.Value = (short)(iq[i].Real * scale);
                dac[p] = sample.HighByte;
                dac[p + 1] = sample.LowByte;
                sample.Value = (short)(iq[i].Imaginary * scale);
                dac[p + 2] = sample.HighByte;
                dac[p + 3] = sample.LowByte;
            }
        }

        /// <summary>
        /// Sets a property by name, through a non-public setter too.
        /// </summary>
        public static void SetProperty(object target, string name, object value)
        {
            var property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property == null)
            {
                throw new MissingMemberException(target.GetType().Name, name);
            }

            property.GetSetMethod(true).Invoke(target, new[] { value });
        }

        /// <summary>
        /// The first continued-fraction convergent (numerator, denominator) within tolerance of
        /// value.
        /// </summary>
        public static Tuple<int, int> RationalApproximate(double value, double tolerance)
        {
            long h0 = 1, h1 = 0, k0 = 0, k1 = 1;
            double x = value;
            for (int i = 0; i < 64; i++)
            {
                long a = (long)Math.Floor(x);
                long h = a * h0 + h1, k = a * k0 + k1;
                h1 = h0; h0 = h; k1 = k0; k0 = k;
                double fraction = x - a;
                if (Math.Abs(value - (double)h / k) <= tolerance || fraction < 1e-15 || k > int.MaxValue / 2)
                {
                    break;
                }

                x = 1 / fraction;
            }

            return Simplify(new Tuple<int, int>((int)h0, (int)k0));
        }

        /// <summary>
        /// Reduces a fraction by the greatest common divisor.
        /// </summary>
        public static Tuple<int, int> Simplify(Tuple<int, int> fraction)
        {
            int a = Math.Abs(fraction.Item1), b = Math.Abs(fraction.Item2);
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }

            return a == 0 ? fraction : new Tuple<int, int>(fraction.Item1 / a, fraction.Item2 / a);
        }
    }
}
