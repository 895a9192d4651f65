using System;
using System.Collections.Generic;

namespace SignalStudio
{
    public static class ValueExtensions
    {
        /// <summary>
        /// The value brought into [min, max], then rounded to the nearest multiple of resolution
        /// (halves away from zero). A value too large for the resolution to change is kept as it is.
        /// </summary>
        public static double Clip(this double value, double min, double max, double resolution)
        {
            var clamped = Math.Max(min, Math.Min(max, value));
            var steps = clamped / resolution;
            if (resolution <= 0 || Math.Abs(steps) > 1e15)
            {
                return clamped;
            }

            return Math.Round(steps, MidpointRounding.AwayFromZero) * resolution;
        }

        /// <summary>
        /// The text cut to at most maxLength characters; null stays null.
        /// </summary>
        public static string Clip(this string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// The texts joined with the separator between them.
        /// </summary>
        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }
    }
}
