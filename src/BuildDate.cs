/*
 * Reads a timestamp from the first 2048 bytes of a file and exposes it both as a DateTime and as
 * an en-US month-and-year string. The constructor accepts a plain path or a file: URI, turns it
 * into a local path and calls the static reader once.
 */
using System;
using System.IO;

namespace SignalStudio
{
    public class BuildDate
    {
        public DateTime Value { get; private set; }
        public string MonthAndYear { get; private set; }

        public BuildDate(string assemblyFileName)
        {
            string fileName = assemblyFileName;

            // Assembly CodeBase strings arrive as file: URIs, which FileStream cannot open, so
            // Uri.LocalPath converts them to a path first.
            if (assemblyFileName.StartsWith("file:", StringComparison.Ordinal))
                fileName = new Uri(assemblyFileName).LocalPath;

            this.Value = RetrieveLinkerTimestamp(fileName);
            System.Globalization.CultureInfo culture =
                new System.Globalization.CultureInfo("en-US", false);
            // A fixed en-US culture keeps the "y" pattern (month name plus year) independent of
            // the thread's culture.
            this.MonthAndYear = this.Value.ToString("y", culture.DateTimeFormat);
        }

        private static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            byte[] b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // The 32-bit value at 0x3c is used as an offset into the buffer, and the value 8 bytes
            // past it is added as seconds to the 1970 epoch start. The result has
            // DateTimeKind.Unspecified. That offset plus 12 must fit within the 2048 bytes, or
            // BitConverter throws.
            int i = BitConverter.ToInt32(b, 0x3c);
            int secondsSince1970 = BitConverter.ToInt32(b, i + 8);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            return dt;
        }
    }
}
