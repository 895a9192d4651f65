/*
 * String helpers for the engine: comma-list splitting, invariant-culture number parsing, writing
 * bytes to a file after creating its folder, and typed dictionary lookup with a fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SignalStudio.Engine
{
    public static class StringExtensions
    {
        /// <summary>
        /// Entries are trimmed and empty ones dropped, so " a, ,b " gives "a" and "b".
        /// </summary>
        public static string[] SplitByComma(this string s) =>
            s.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();

        /// <summary>
        /// Unlike ToInt32, bad text throws here instead of yielding a default.
        /// </summary>
        public static double ToDouble(this string s) => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

        public static int ToInt32(this string s, int defaultValue)
        {
            int value;
            // Null, blank or unparsable text such as "12x" gives defaultValue.
            return int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public static void WriteBytes(this string fileName, byte[] data)
        {
            // Resolving the full path first gives a folder even for a bare file name.
            Path.GetDirectoryName(Path.GetFullPath(fileName)).CreateDirectory();
            File.WriteAllBytes(fileName, data);
        }

        public static void CreateDirectory(this string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// The value under key, converted to T, or defaultValue when there is none.
        /// </summary>
        public static T Item<T>(this IDictionary<string, object> data, string key, T defaultValue)
        {
            object value;
            // A stored null gives defaultValue; a value Convert cannot turn into T throws.
            return data.TryGetValue(key, out value) && value != null ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}
