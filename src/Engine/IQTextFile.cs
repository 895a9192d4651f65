/*
 * Reads and writes complex I/Q samples as delimited text. ReadComplex64 lazily streams samples
 * after skipping a header, whose length is detected by scanning for the first line made only of
 * number characters unless a caller has set it; ReadComplex32 narrows those same samples. A line
 * holds either one value, with consecutive lines pairing into real then imaginary, or several
 * columns, of which the first and last form the sample. Both writers overwrite the file with one
 * "real,imag" line per sample.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SignalStudio.Engine
{
    public class IQTextFile : IQFile
    {
        private int numberOfSkipLines;

        public string FileName { get; private set; }

        public char Splitter { get; set; }

        /// <summary>
        /// Setting this, even to its current value, marks the count as chosen, so ReadComplex64
        /// stops auto-detecting it.
        /// </summary>
        public int NumberOfSkipLines
        {
            get
            {
                return numberOfSkipLines;
            }

            set
            {
                numberOfSkipLines = value;
                IsNumberOfSkipLinesChanged = true;
            }
        }

        public bool IsNumberOfSkipLinesChanged { get; protected set; }

        public int MaxNumberOfSkipLines { get; set; }

        public IQTextFile(string fileName)
        {
            FileName = fileName;
            Splitter = ',';
            MaxNumberOfSkipLines = 20;
        }

        public override IEnumerable<ComplexF> ReadComplex32() => ReadComplex64().Select(x => x.ToComplexF());

        public override IEnumerable<Complex> ReadComplex64()
        {
            if (File.Exists(FileName) == false)
            {
                throw new InvalidOperationException("Empty file name or file not found.");
            }

            // The detected count is stored through the setter, which raises the flag, so detection
            // runs only on the first read of this instance and later reads reuse that count.
            if (IsNumberOfSkipLinesChanged == false)
            {
                NumberOfSkipLines = FindNonNumericLine();
            }

            var sample = Complex.Zero;
            using (var sr = new StreamReader(FileName))
            {
                for (int i = 0; i < NumberOfSkipLines; i++)
                {
                    if (sr.EndOfStream)
                    {
                        yield break;
                    }
                    sr.ReadLine();
                }
                int numberOfSamples = 0;
                if (sr.EndOfStream)
                {
                    yield break;
                }
                var line = sr.ReadLine();
                while (line != null)
                {
                    // Leading and trailing spaces and splitters are trimmed, so "1,2," gives two
                    // columns; an empty line becomes one empty segment, on which double.Parse
                    // throws FormatException.
                    var segments = line.Trim(' ', Splitter).Split(Splitter);

                    // 1 column
                    if (segments.Length == 1)
                    {
                        var value = double.Parse(segments[0], CultureInfo.InvariantCulture);
                        if (numberOfSamples % 2 == 0)
                            sample.Real = value;
                        else
                        {
                            sample.Imaginary = value;
                            yield return sample;
                        }
                        numberOfSamples++;
                    }
                    // at least 2 columns
                    else if (segments.Length >= 2)
                    {
                        // Middle columns are ignored, so "1,5,2" yields (1,2); the line counts as
                        // two values to match the single-column count.
                        sample.Real = double.Parse(segments[0], CultureInfo.InvariantCulture);
                        numberOfSamples++;
                        sample.Imaginary = double.Parse(segments[segments.Length - 1], CultureInfo.InvariantCulture);
                        numberOfSamples++;
                        yield return sample;
                    }
                    else
                    {
                        throw new FormatException(string.Format(
                            CultureInfo.InvariantCulture,
                            "The data format should be: i{0}q",
                            Splitter));
                    }

                    // numberOfSamples counts values, not complex samples, hence the doubling: with
                    // MaxNumberOfSamples 3, reading stops after six values, which is three
                    // samples.
                    if (MaxNumberOfSamples > 0 && numberOfSamples >= MaxNumberOfSamples * 2)
                    {
                        Log.Warning("The waveform is trimmed to {0} samples.", MaxNumberOfSamples);
                        break;
                    }

                    if (sr.EndOfStream)
                    {
                        yield break;
                    }

                    line = sr.ReadLine();
                }
            }
        }

        public override void WriteComplex32(IEnumerable<ComplexF> data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The separator is always a comma whatever Splitter holds, and invariant culture keeps
            // a decimal point for parsing back.
            using (var sw = new StreamWriter(FileName))
            {
                foreach (var sample in data)
                {
                    sw.Write(sample.Real.ToString(CultureInfo.InvariantCulture));
                    sw.Write(',');
                    sw.WriteLine(sample.Imaginary.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public override void WriteComplex64(IEnumerable<Complex> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            using (var sw = new StreamWriter(FileName))
            {
                foreach (var sample in data)
                {
                    sw.Write(sample.Real.ToString(CultureInfo.InvariantCulture));
                    sw.Write(',');
                    sw.WriteLine(sample.Imaginary.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Returns the index of the first line made only of digits, spaces, the splitter, '.', '+',
        /// '-', 'e' or 'E'; an empty line also qualifies. If no line qualifies, it returns the line
        /// count. Scanning stops once the index exceeds MaxNumberOfSkipLines, so with the default
        /// of 20 the result is at most 21.
        /// </summary>
        private int FindNonNumericLine()
        {
            var linenumber = 0;
            using (var sr = new StreamReader(FileName))
            {
                try
                {
                    var line = sr.ReadLine();
                    while (line != null)
                    {
                        var nonNumeric = false;
                        for (int i = 0; i < line.Length; i++)
                        {
                            var c = line[i];
                            if (c < '0' || c > '9')
                            {
                                if (c != ' ' && c != Splitter && c != '.' && c != '+' && c != '-' && c != 'e' && c != 'E')
                                {
                                    nonNumeric = true;
                                    break;
                                }
                            }
                        }

                        if (nonNumeric == false || linenumber > MaxNumberOfSkipLines)
                        {
                            break;
                        }

                        linenumber++;
                        line = sr.ReadLine();
                    }
                }
                catch (EndOfStreamException)
                {
                }
            }

            return linenumber;
        }
    }
}
