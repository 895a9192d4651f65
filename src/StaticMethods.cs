using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SignalStudio
{
    public static class StaticMethods
    {
        /// <summary>
        /// PAPR in dB (peak power over mean power) and the mean power of the samples whose
        /// rf-blanking flag is set; a null flag array counts every sample. No counted sample gives
        /// 0 for both.
        /// </summary>
        public static void CalculatePAPR(Complex[] iq, byte[] rfBlanking, out double papr, out double average)
        {
            double sum = 0, peak = 0;
            long count = 0;
            for (long i = 0; i < iq.LongLength; i++)
            {
                if (rfBlanking != null && rfBlanking[i] == 0)
                {
                    continue;
                }

                double power = iq[i].MagnitudeSquared;
                sum += power;
                peak = Math.Max(peak, power);
                count++;
            }

            average = count > 0 ? sum / count : 0;
            papr = average > 0 ? 10 * Math.Log10(peak / average) : 0;
        }

        /// <summary>
        /// RMS error of signal[i + offset] against reference[i], in percent of the reference RMS,
        /// over the samples both arrays hold.
        /// </summary>
        public static double CalculateDeltaEvm(Complex[] reference, Complex[] signal, int offset)
        {
            double error = 0, power = 0;
            for (int i = 0; i < reference.Length; i++)
            {
                int j = i + offset;
                if (j < 0 || j >= signal.Length)
                {
                    continue;
                }

                error += (signal[j] - reference[i]).MagnitudeSquared;
                power += reference[i].MagnitudeSquared;
            }

            return power > 0 ? 100 * Math.Sqrt(error / power) : 0;
        }

        /// <summary>
        /// Compares firmware revisions such as "A.14.05" and "A.14" part by part (split at '.'):
        /// numbers as numbers, other parts as text. Where one runs out first, the longer is the
        /// greater. Gives -1, 0 or 1; a null revision counts as empty.
        /// </summary>
        public static int CompareVersion(string version, string minimum, bool ignoreCase)
        {
            var a = (version ?? string.Empty).Split('.');
            var b = (minimum ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int x, y;
                int result = int.TryParse(a[i], out x) && int.TryParse(b[i], out y)
                    ? x.CompareTo(y)
                    : string.Compare(a[i], b[i], ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                if (result != 0)
                {
                    return Math.Sign(result);
                }
            }

            return a.Length.CompareTo(b.Length);
        }

        /// <summary>
        /// Deletes a temporary file; a file that is missing or in use is left alone.
        /// </summary>
        public static void DeleteTemp(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// The folder that holds the assembly's file.
        /// </summary>
        public static string GetAssemblyDirectory(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// Gives the current thread the culture the program starts with (en-US), so numbers and
        /// dates on a worker thread are formatted as on the UI thread.
        /// </summary>
        public static void UpdateCulture()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }
    }
}
