using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace SignalStudio.Engine
{
    public class IQTwoTextFiles : IQFile
    {
        int numberOfSkipLines;

        public string IFileName { get; private set; }
        public string QFileName { get; private set; }

        /// <summary>
        /// Any assignment, including the one made by automatic detection in ReadComplex64, sets
        /// IsNumberOfSkipLinesChanged, so detection runs only on the first read and later reads
        /// reuse that count.
        /// </summary>
        public int NumberOfSkipLines
        {
            get { return this.numberOfSkipLines; }
            set
            {
                this.numberOfSkipLines = value;
                this.IsNumberOfSkipLinesChanged = true;
            }
        }

        public bool IsNumberOfSkipLinesChanged { get; protected set; }

        public int MaxNumberOfSkipLines { get; set; }

        public IQTwoTextFiles(string fileNames)
        {
            var files = fileNames.SplitByComma();
            if (files.Length < 2)
            {
                throw new ArgumentOutOfRangeException("fileNames");
            }
            this.IFileName = files[0];
            this.QFileName = files[1];
            this.MaxNumberOfSkipLines = 20;
        }

        /// <summary>
        /// Converts lazily from the double-precision reader, so the same header skip and sample
        /// limit apply.
        /// </summary>
        public override IEnumerable<ComplexF> ReadComplex32()
        {
            return this.ReadComplex64().Select(x => x.ToComplexF());
        }

        public override IEnumerable<Complex> ReadComplex64()
        {
            if (!this.IsNumberOfSkipLinesChanged)
            {
                this.NumberOfSkipLines = FindNonNumericLine();
            }
            var curr = Complex.Zero;
            using (var reader_i = new StreamReader(this.IFileName))
            using (var reader_q = new StreamReader(this.QFileName))
            {
                // Header lines are dropped in pairs, one from each file; if either file ends
                // during the skip, the sequence is empty.
                for (int l = 0; l < this.NumberOfSkipLines; l++)
                {
                    if (reader_i.EndOfStream || reader_q.EndOfStream)
                    {
                        yield break;
                    }
                    reader_i.ReadLine();
                    reader_q.ReadLine();
                }
                // Counts numbers, two per sample, so the limit below compares with
                // MaxNumberOfSamples * 2; with MaxNumberOfSamples 1000, reading stops right after
                // the 1000th sample has been yielded and logs a warning.
                int count = 0; // # of numbers
                if (reader_i.EndOfStream || reader_q.EndOfStream)
                {
                    yield break;
                }
                var line_i = reader_i.ReadLine();
                var line_q = reader_q.ReadLine();
                while (line_i != null && line_q != null)
                {
                    curr.Real = line_i.ToDouble();
                    count++;
                    curr.Imaginary = line_q.ToDouble();
                    count++;
                    yield return curr;

                    if (this.MaxNumberOfSamples > 0 && count >= this.MaxNumberOfSamples * 2)
                    {
                        this.Log.Warning("The waveform is trimmed to {0} samples.", this.MaxNumberOfSamples);
                        break;
                    }

                    // Either file ending stops the read, so the sample count is the shorter file's
                    // line count less the skipped lines.
                    if (reader_i.EndOfStream || reader_q.EndOfStream)
                    {
                        yield break;
                    }
                    line_i = reader_i.ReadLine();
                    line_q = reader_q.ReadLine();
                }
            }
        }

        public override void WriteComplex32(IEnumerable<ComplexF> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            using (var writer_i = new StreamWriter(this.IFileName))
            {
                foreach (var v in data)
                {
                    writer_i.WriteLine(v.Real.ToString(CultureInfo.InvariantCulture));
                }
            }
            using (var writer_q = new StreamWriter(this.QFileName))
            {
                foreach (var v in data)
                {
                    writer_q.WriteLine(v.Imaginary.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public override void WriteComplex64(IEnumerable<Complex> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            using (var writer_i = new StreamWriter(IFileName))
            {
                foreach (var v in data)
                {
                    writer_i.WriteLine(v.Real.ToString(CultureInfo.InvariantCulture));
                }
            }
            using (var writer_q = new StreamWriter(QFileName))
            {
                foreach (var v in data)
                {
                    writer_q.WriteLine(v.Imaginary.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        int FindNonNumericLine()
        {
            int result = 0;
            using (var reader_i = new StreamReader(this.IFileName))
            {
                try
                {
                    // If the first line is not numeric...
                    var line = reader_i.ReadLine();
                    while (line != null)
                    {
                        bool nonNumeric = false;
                        for (int i = 0; i < line.Length; i++)
                        {
                            char curr = line[i];
                            if (curr >= '0' && curr <= '9')
                            {
                                continue;
                            }

                            switch (curr)
                            {
                                case ' ':
                                case '.':
                                case '+':
                                case '-':
                                case 'e':
                                case 'E':
                                    continue;
                                default:
                                    nonNumeric = true;
                                    break;
                            }
                        }
                        // The count stops growing once it passes MaxNumberOfSkipLines, so with the
                        // default of 20 it returns at most 21.
                        if (!nonNumeric || result > this.MaxNumberOfSkipLines)
                        {
                            break;
                        }
                        result++;
                        line = reader_i.ReadLine();
                    }
                }
                catch (EndOfStreamException) { }
            }

            return result;
        }
    }
}
