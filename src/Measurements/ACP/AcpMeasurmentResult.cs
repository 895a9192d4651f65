/*
 * Holds the results of an adjacent channel power measurement and fills them from instrument
 * replies. ParseResult reads comma-separated text. The two ParseFcpResult overloads read binary
 * fast channel power data, either as one buffer for all channels or as one buffer per channel,
 * with or without a power spectrum. The constructor creates one channel result and six offset
 * results up front, so the parsers and Copy write into existing objects instead of replacing them.
 * Scalar properties raise PropertyChanged on every set, so a bound view updates while a parse
 * runs; IsResultsValid and IsNew are plain auto-properties and raise nothing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SignalStudio.Measurements.ACP
{
    public class AcpMeasurmentResult : INotifyPropertyChanged
    {
        public AcpMeasurmentResult()
        {
            // ParseResult, ParseFcpResult and Copy index these slots directly, so every element is
            // created here; a null slot would throw in those loops.
            ChannelResult = new AcpChannelResult[MaxChannelCount];
            Offset = new AcpOffsetResult[MaxOffsetCount];

            for (int i = 0; i < MaxChannelCount; i++)
            {
                ChannelResult[i] = new AcpChannelResult();
            }

            for (int i = 0; i < MaxOffsetCount; i++)
            {
                Offset[i] = new AcpOffsetResult();
            }

            // A fresh result counts as new, as it does after each parse; Copy instead takes the
            // source's flag.
            IsNew = true;
        }

        /// <summary>
        /// Adc Overrange
        /// </summary>
        private bool adcOverrange;
        /// <summary>
        /// The binary spectrum paths set this from the reply's flag, and the spectrum-less fast
        /// paths clear it.
        /// </summary>
        public bool AdcOverRange
        {
            set
            {
                adcOverrange = value;
                this.OnPropertyChanged("AdcOverRange");
            }
            get
            {
                return adcOverrange;
            }
        }


        /// <summary>
        /// Span and Rvalue
        /// </summary>
        private double span = double.MinValue;
        /// <summary>
        /// double.MinValue means no span is known. The spectrum-less fast paths set it back to that
        /// value, the spectrum paths store the width of the frequency axis they built, and
        /// ParseResult stores the caller's span.
        /// </summary>
        public double Span
        {
            set
            {
                span = value;
                this.OnPropertyChanged("Span");
            }
            get
            {
                return span;
            }
        }

        private double refvalue;
        /// <summary>
        /// The fast paths set 0 when there is no spectrum, otherwise the highest spectrum sample
        /// plus 10; ParseResult stores the caller's value.
        /// </summary>
        public double Ref
        {
            set
            {
                refvalue = value;
                this.OnPropertyChanged("Ref");
            }
            get
            {
                return refvalue;
            }
        }

        /// <summary>
        /// CenterFrequency
        /// </summary>
        private double centerFreq = double.MinValue;
        public double CenterFreq
        {
            set
            {
                centerFreq = value;
                this.OnPropertyChanged("CenterFreq");
            }
            get
            {
                return centerFreq;
            }
        }

        /// <summary>
        /// RBW
        /// </summary>
        private double rbw = double.MinValue;
        /// <summary>
        /// RBW, VBW and SweepTime keep double.MinValue until ParseResult or Copy sets them; the
        /// fast parsers never touch them.
        /// </summary>
        public double RBW
        {
            set
            {
                rbw = value;
                this.OnPropertyChanged("RBW");
            }
            get
            {
                return rbw;
            }
        }

        /// <summary>
        /// VBW
        /// </summary>
        private double vbw = double.MinValue;
        public double VBW
        {
            set
            {
                vbw = value;
                this.OnPropertyChanged("VBW");
            }
            get
            {
                return vbw;
            }
        }

        /// <summary>
        /// SweepTime
        /// </summary>
        private double sweepTime = double.MinValue;
        public double SweepTime
        {
            set
            {
                sweepTime = value;
                this.OnPropertyChanged("SweepTime");
            }
            get
            {
                return sweepTime;
            }
        }

        /// <summary>
        /// TotalCarrierPower
        /// </summary>
        private double totalCarrierPower;
        /// <summary>
        /// Every relative offset power from the fast parsers is computed as an offset's absolute
        /// power minus this value, so it must be set before those differences are taken.
        /// </summary>
        public double TotalCarrierPower
        {
            set
            {
                totalCarrierPower = value;
                this.OnPropertyChanged("TotalCarrierPower");
            }
            get
            {
                return totalCarrierPower;
            }
        }

        /// <summary>
        /// ReferenceCarrierPower
        /// </summary>
        private double referenceCarrierPower;
        /// <summary>
        /// Only ParseResult and Copy set this; the fast parsers leave it unchanged.
        /// </summary>
        public double ReferenceCarrierPower
        {
            set
            {
                referenceCarrierPower = value;
                this.OnPropertyChanged("ReferenceCarrierPower");
            }
            get
            {
                return referenceCarrierPower;
            }
        }

        /// <summary>
        /// Channel
        /// </summary>
        public AcpChannelResult[] ChannelResult { set; get; }
        /// <summary>
        /// Only ChannelResult[0] exists; the fast parsers write the Tx channel power there.
        /// </summary>
        private const int MaxChannelCount = 1;

        /// <summary>
        /// Offset
        /// </summary>
        public AcpOffsetResult[] Offset { set; get; }
        /// <summary>
        /// Offset[k] holds the pair of channels k+1 steps below and above the carrier, so the
        /// binary layouts can describe at most six channels on each side.
        /// </summary>
        private const int MaxOffsetCount = 6;

        /// <summary>
        /// PowerSpectrumTrace
        /// </summary>
        private AcpTraceResult spectrumTrace = new AcpTraceResult();
        /// <summary>
        /// The setter swaps in another trace object. ParseResult without spectrum text and the
        /// spectrum-less fast paths install a new empty trace, while the spectrum paths parse into
        /// the existing one.
        /// </summary>
        public AcpTraceResult SpectrumTrace
        {
            get
            {
                return spectrumTrace;
            }
            set
            {
                spectrumTrace = value;
                this.OnPropertyChanged("SpectrumTrace");
            }
        }

        /// <summary>
        /// Is Result Valid
        /// </summary>
        public bool IsResultsValid { set; get; }

        /// <summary>
        /// IsNew
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// A null source is ignored. The loops run over the source's array lengths and use the same
        /// index into this instance's arrays, so these must be at least as long; instances built by
        /// the constructor both have one channel and six offsets. Values are written into the
        /// existing channel, offset and trace objects, so references held by a view stay the same.
        /// </summary>
        public void Copy(AcpMeasurmentResult src)
        {
            if (src == null)
            {
                return;
            }

            this.IsResultsValid = src.IsResultsValid;
            this.IsNew = src.IsNew;
            this.AdcOverRange = src.AdcOverRange;

            this.CenterFreq = src.CenterFreq;
            this.Span = src.Span;
            this.Ref = src.Ref;

            this.CenterFreq = src.CenterFreq;
            this.RBW = src.RBW;
            this.VBW = src.VBW;
            this.SweepTime = src.SweepTime;

            this.TotalCarrierPower = src.TotalCarrierPower;
            this.ReferenceCarrierPower = src.ReferenceCarrierPower;

            for (int i = 0; i < src.ChannelResult.Length; i++)
            {
                this.ChannelResult[i].ChannelAbsolutePower = src.ChannelResult[i].ChannelAbsolutePower;
                this.ChannelResult[i].ChannelRelativePower = src.ChannelResult[i].ChannelRelativePower;
            }

            for (int i = 0; i < src.Offset.Length; i++)
            {
                this.Offset[i].LowerOffsetAbsoluteLimitResult = src.Offset[i].LowerOffsetAbsoluteLimitResult;
                this.Offset[i].LowerOffsetAbsolutePower = src.Offset[i].LowerOffsetAbsolutePower;
                this.Offset[i].LowerOffsetRelativeLimitResult = src.Offset[i].LowerOffsetRelativeLimitResult;
                this.Offset[i].LowerOffsetRelativePower = src.Offset[i].LowerOffsetRelativePower;
                this.Offset[i].UpperOffsetAbsoluteLimitResult = src.Offset[i].UpperOffsetAbsoluteLimitResult;
                this.Offset[i].UpperOffsetAbsolutePower = src.Offset[i].UpperOffsetAbsolutePower;
                this.Offset[i].UpperOffsetRelativeLimitResult = src.Offset[i].UpperOffsetRelativeLimitResult;
                this.Offset[i].UpperOffsetRelativePower = src.Offset[i].UpperOffsetRelativePower;
            }

            // The valid flag is copied first. Trace data follows only when the flag is set and
            // data is present; otherwise the data is cleared, so an invalid trace carries no
            // samples.
            this.spectrumTrace.ValidTrace = src.SpectrumTrace.ValidTrace;
            if (this.spectrumTrace.ValidTrace && src.SpectrumTrace.TraceData != null)
            {
                // Take with the source's own count yields every element of the source trace data.
                this.spectrumTrace.TraceData = src.SpectrumTrace.TraceData.Take(src.SpectrumTrace.TraceData.Count());
            }
            else
            {
                this.spectrumTrace.TraceData = null;
            }

        }

        /// <summary>
        /// Parses the instrument's comma-separated replies. ACP_1 gives the carrier powers, ACP_2
        /// and ACP_3 feed the channel and offset results, and ACP_4 is the optional spectrum trace.
        /// The remaining arguments are the sweep settings, and they are stored only after
        /// everything else has been set. An empty ACP_1 or ACP_3 throws before anything is read.
        /// </summary>
        public void ParseResult(string ACP_1_result, string ACP_2_result, string ACP_3_result, string ACP_4_result, string ACP_7_result,
            double centerFreq, double span, double refValue, double rbw, double vbw, double st)
        {
            if (string.IsNullOrEmpty(ACP_1_result) || string.IsNullOrEmpty(ACP_3_result))
            {
                throw new System.ArgumentNullException("ACP result is not valid");
            }

            string[] r1 = ACP_1_result.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] r2 = ACP_2_result.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] r3 = ACP_3_result.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] r7 = ACP_7_result.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            if (r1 == null || r3 == null || r7 == null)
            {
                throw new System.ArgumentException("ACP result is not valid");
            }

            double[] rd1 = new double[r1.Length];
            double[] rd2 = new double[r2.Length];
            double[] rd3 = new double[r3.Length];
            double[] rd7 = new double[r7.Length];

            // All four replies are converted before any property is set. A FormatException from
            // double.Parse (invariant culture, as the instrument writes numbers) therefore leaves
            // this object unchanged.
            int i = 0;
            foreach (string s in r1)
            {
                rd1[i] = double.Parse(s, CultureInfo.InvariantCulture);
                i++;
            }

            i = 0;
            foreach (string s in r2)
            {
                rd2[i] = double.Parse(s, CultureInfo.InvariantCulture);
                i++;
            }

            i = 0;
            foreach (string s in r3)
            {
                rd3[i] = double.Parse(s, CultureInfo.InvariantCulture);
                i++;
            }

            i = 0;
            foreach (string s in r7)
            {
                rd7[i] = double.Parse(s, CultureInfo.InvariantCulture);
                i++;
            }

            // Three values mean the first one is both the total and the reference carrier power.
            // Otherwise index 1 is the total and index 3 the reference. For example,
            // "1,-10.2,0,-10.4" gives a total of -10.2 and a reference of -10.4. Any other count
            // below four throws IndexOutOfRangeException.
            if (rd1.Length == 3)
            {
                this.TotalCarrierPower = rd1[0];
                this.ReferenceCarrierPower = rd1[0];
            }
            else
            {
                this.TotalCarrierPower = rd1[1];
                this.ReferenceCarrierPower = rd1[3];
            }

            // Each result object picks its own values out of the shared arrays by its index;
            // offsets also receive the ACP_3 values.
            for (i = 0; i < MaxChannelCount; i++)
            {
                this.ChannelResult[i].ParseResult(rd2, i);
            }

            for (i = 0; i < MaxOffsetCount; i++)
            {
                this.Offset[i].ParseResult(rd2, i, rd3);
            }

            // Without spectrum text the old trace is replaced by an empty one, so a spectrum from
            // an earlier parse is not shown next to new powers.
            if (!string.IsNullOrEmpty(ACP_4_result))
            {
                this.SpectrumTrace.ParseResult(ACP_4_result, centerFreq, span);
            }
            else
            {
                this.SpectrumTrace = new AcpTraceResult();
            }

            // These are set last, so an exception earlier in the parse leaves the previous sweep
            // settings and validity flags in place.
            this.Span = span;
            this.Ref = refValue;
            this.CenterFreq = centerFreq;
            this.RBW = rbw;
            this.VBW = vbw;
            this.SweepTime = st;
            this.IsResultsValid = true;
            this.IsNew = true;
        }

        /// <summary>
        /// Reads one binary fast channel power buffer with BitConverter, which uses the machine's
        /// byte order. A null or empty buffer throws. When includePowerSpectrum is false, the
        /// buffer is only a run of 4-byte floats, one per channel. When it is true, the buffer
        /// holds a channel count, the powers, an overrange flag, a sample header and the spectrum
        /// samples. Both layouts order the channels from the farthest lower one, through the
        /// carrier, to the farthest upper one.
        /// </summary>
        public void ParseFcpResult(byte[] totalResult, bool includePowerSpectrum, double centerFreq)
        {
            if (totalResult == null || totalResult.Length < 1)
            {
                throw new System.ArgumentNullException("Fast channel power result is invalid.");
            }

            //---ignore power spectrum---//
            if (!includePowerSpectrum)
            {
                int tempPos = 0;

                // Leftover bytes beyond a multiple of four are ignored; a buffer of 1 to 3 bytes
                // gives zero channels and throws.
                int channelNum = totalResult.Length / 4;

                if (channelNum <= 0)
                {
                    throw new System.ArgumentNullException(string.Format("Fast channel power result parse error."));
                }

                float[] ipower = new float[channelNum];

                for (int i = 0; i < channelNum; i++)
                {
                    ipower[i] = System.BitConverter.ToSingle(totalResult, tempPos);
                    tempPos += sizeof(float);
                }

                // The middle entry is the Tx channel. With 5 powers the middle is index 2:
                // ipower[1] and ipower[0] become the lower powers of Offset[0] and Offset[1], and
                // ipower[3] and ipower[4] their upper powers. With an even count, such as 4, the
                // middle is index 1 and the last entry is not read. More than 13 channels would
                // index past the six offsets.
                int channelCountExceptTx = (ipower.Length - 1) / 2;
                
                this.TotalCarrierPower = ipower[channelCountExceptTx]; //Tx channel.
                this.ChannelResult[0].ChannelAbsolutePower = ipower[channelCountExceptTx];

                // Tx center freq is "ipower.Length-1)/2
                for (int i = -1 * channelCountExceptTx; i <= channelCountExceptTx; i++)
                {
                    if (i < 0) // Left Channels or Offsets
                    {
                        this.Offset[-1 * i - 1].LowerOffsetAbsolutePower = ipower[i + channelCountExceptTx];
                        this.Offset[-1 * i - 1].LowerOffsetRelativePower = ipower[i + channelCountExceptTx] - this.TotalCarrierPower;
                    }
                    else if (i == 0) // Tx Channel
                    {
                        continue;
                    }
                    else // Right Channels or Offsets
                    {
                        this.Offset[i - 1].UpperOffsetAbsolutePower = ipower[i + channelCountExceptTx];
                        this.Offset[i - 1].UpperOffsetRelativePower = ipower[i + channelCountExceptTx] - this.TotalCarrierPower;
                    }
                }

                // Without a spectrum there is no reference level or span: Ref 0, Span at its "no
                // span" value, and an empty trace. The reply has no overrange flag, so it is cleared.
                this.AdcOverRange = false;
                this.Ref = 0;
                this.CenterFreq = centerFreq;
                this.Span = double.MinValue;
                this.SpectrumTrace = new AcpTraceResult();

                this.IsResultsValid = true;
                
            }
            else
            {
                double[] powerspectrum = null;
                double[] frequencys = null;
                int spectrumCount = 0;
                double startFreq = 0;

                int pos = 0;
                //---Channel Powers---//
                int channelNum = BitConverter.ToInt32(totalResult, pos);
                pos += sizeof(int);

                if (channelNum <= 0)
                {
                    throw new System.ArgumentNullException(string.Format("Fast channel power result parse error."));
                }

                float[] ipower = new float[channelNum];

                for (int i = 0; i < channelNum; i++)
                {
                    ipower[i] = System.BitConverter.ToSingle(totalResult, pos);
                    pos += sizeof(float);
                }

                //---ADC Overrange---//
                short flag = BitConverter.ToInt16(totalResult, pos);
                pos += sizeof(short);
                // Any positive flag value marks an overrange; zero or a negative value clears it.
                this.AdcOverRange = flag > 0;


                //---PowerSpectrum Values---//
                int sampleNum = BitConverter.ToInt32(totalResult, pos);
                pos += sizeof(int);

                if (sampleNum <= 0)
                {
                    throw new System.ArgumentNullException(string.Format("Fast channel power result parse error."));
                }
                double centerfreq = BitConverter.ToDouble(totalResult, pos);   //No Use
                pos += sizeof(double);
                // The frequency axis is built from this spacing and starts at 0, not at the center
                // frequency. For example, 1001 samples 10 kHz apart give frequencies 0 to 10 MHz
                // and a Span of 10.01 MHz, because the span is the spacing times the sample count.
                double freqSpace = BitConverter.ToDouble(totalResult, pos);
                pos += sizeof(double);

                powerspectrum = new double[sampleNum];
                frequencys = new double[sampleNum];

                // Starts below any real sample, so the loop leaves the highest spectrum value here
                // for the reference level.
                double refvalue = double.MinValue;

                for (int i = 0; i < sampleNum; i++)
                {
                    powerspectrum[i] = System.BitConverter.ToSingle(totalResult, pos);
                    frequencys[i] = startFreq + freqSpace * i;
                    if (powerspectrum[i] > refvalue)
                    {
                        refvalue = powerspectrum[i];
                    }
                    pos += sizeof(float);
                }

                spectrumCount += sampleNum;
                startFreq += freqSpace * sampleNum;

                int channelCountExceptTx = (ipower.Length - 1) / 2;

                this.TotalCarrierPower = ipower[channelCountExceptTx]; //Tx channel.
                this.ChannelResult[0].ChannelAbsolutePower = ipower[channelCountExceptTx];

                // Tx center freq is "ipower.Length-1)/2
                for (int i = -1 * channelCountExceptTx; i <= channelCountExceptTx; i++)
                {
                    if (i < 0) // Left Channels or Offsets
                    {
                        this.Offset[-1 * i - 1].LowerOffsetAbsolutePower = ipower[i + channelCountExceptTx];
                        this.Offset[-1 * i - 1].LowerOffsetRelativePower = ipower[i + channelCountExceptTx] - this.TotalCarrierPower;
                    }
                    else if (i == 0) // Tx Channel
                    {
                        continue;
                    }
                    else // Right Channels or Offsets
                    {
                        this.Offset[i - 1].UpperOffsetAbsolutePower = ipower[i + channelCountExceptTx];
                        this.Offset[i - 1].UpperOffsetRelativePower = ipower[i + channelCountExceptTx] - this.TotalCarrierPower;
                    }
                }

                // The reference level is 10 above the spectrum's peak. It falls back to 0 only if
                // no sample rose above double.MinValue.
                this.Ref = (refvalue == double.MinValue) ? 0 : refvalue + 10;
                this.CenterFreq = centerFreq;
                this.Span = startFreq;
                this.SpectrumTrace.ParseResult(powerspectrum, frequencys);
                this.IsResultsValid = true;
            }
            this.IsNew = true;
        }

        /// <summary>
        /// Per-channel form of the binary parse: one buffer per channel, ordered from the farthest
        /// lower channel through the carrier at the middle index to the farthest upper channel.
        /// totalBands uses the same indexing and must have at least as many entries as there are
        /// buffers. Each buffer's channel power is the middle entry of its power list; for example,
        /// 3 floats give index 1 and 4 floats give index 2. A null buffer or one shorter than a
        /// float throws, naming the channel as Carrier, Left n or Right n.
        /// </summary>
        public void ParseFcpResult(byte[][] totalResult, bool includePowerSpectrum, double[] totalBands, double centerFreq)
        {
            if (totalResult == null || totalResult.Length < 1)
            {
                throw new System.ArgumentNullException("Fast channel power result is invalid.");
            }
            //---Ignore Power Spectrum---//
            if (!includePowerSpectrum)
            {
                int mChannelIndex = (totalResult.Length - 1) / 2;

                for (int i = -1 * mChannelIndex; i <= mChannelIndex; i++)
                {
                    if (totalResult[i + mChannelIndex] == null || totalResult[i + mChannelIndex].Length < sizeof(float))
                    {
                        string cName = i == 0 ? "Carrier" : (i < 0) ? "Left " + (-1 * i) : "Right " + i;
                        cName += "Channel";

                        throw new System.ArgumentNullException(string.Format("Fast channel power result is invalid in {0}.", cName));
                    }
                    int tempPos = 0;
                    int channelNum = totalResult[i + mChannelIndex].Length / 4;

                    if (channelNum <= 0)
                    {
                        throw new System.ArgumentNullException(string.Format("Fast channel power result parse error."));
                    }

                    float[] ipower = new float[channelNum];

                    for (int k = 0; k < channelNum; k++)
                    {
                        ipower[k] = System.BitConverter.ToSingle(totalResult[i + mChannelIndex], tempPos);
                        tempPos += sizeof(float);
                    }

                    if (i < 0)
                    {
                        this.Offset[-1 * i - 1].LowerOffsetAbsolutePower = ipower[channelNum / 2];
                    }
                    else if (i == 0)
                    {
                        this.TotalCarrierPower = ipower[channelNum / 2];

                        this.ChannelResult[i].ChannelAbsolutePower = ipower[channelNum / 2];
                    }
                    else
                    {
                        this.Offset[i - 1].UpperOffsetAbsolutePower = ipower[channelNum / 2];
                    }
                }

                // The relative powers are computed in a second pass because the carrier's power
                // comes from the middle buffer, which the first pass reaches only after all the
                // lower channels.
                for (int i = -1 * mChannelIndex; i <= mChannelIndex; i++)
                {
                    if (i < 0)
                    {
                        this.Offset[-1 * i - 1].LowerOffsetRelativePower = this.Offset[-1 * i - 1].LowerOffsetAbsolutePower - this.TotalCarrierPower;
                    }
                    else if (i != 0)
                    {
                        this.Offset[i - 1].UpperOffsetRelativePower = this.Offset[i - 1].UpperOffsetAbsolutePower - this.TotalCarrierPower;
                    }
                }

                this.AdcOverRange = false;
                this.Ref = 0;
                this.CenterFreq = centerFreq;
                this.Span = double.MinValue;
                this.SpectrumTrace = new AcpTraceResult();
                this.IsResultsValid = true;
            }
            else
            {
                bool adcOverrange = false;
                int mChannelIndex = (totalResult.Length - 1) / 2;
                double[][] powerspectrum = new double[totalResult.Length][];
                double[][] frequencys = new double[totalResult.Length][];
                int spectrumCount = 0;
                double totalSpan = 0;
                double totalRef = double.MinValue;

                // Each buffer has the same layout as the single-buffer spectrum case: a count, the
                // powers, an overrange flag, the sample count, two doubles and the samples.
                for (int i = -1 * mChannelIndex; i <= mChannelIndex; i++)
                {
                    if (totalResult[i + mChannelIndex] == null || totalResult[i + mChannelIndex].Length < sizeof(float))
                    {
                        string cName = i == 0 ? "Carrier" : (i < 0) ? "Left " + (-1 * i) : "Right " + i;
                        cName += "Channel";

                        throw new System.ArgumentNullException(string.Format("Fast channel power result is invalid in {0}.", cName));
                    }
                    int pos = 0;
                    //---Channel Power---//
                    int channelNum = BitConverter.ToInt32(totalResult[i + mChannelIndex], pos);
                    pos += sizeof(int);

                    if (channelNum <= 0)
                    {
                        throw new System.ArgumentNullException(string.Format("Fast channel power result parse error."));
                    }

                    float[] ipower = new float[channelNum];

                    for (int k = 0; k < channelNum; k++)
                    {
                        ipower[k] = System.BitConverter.ToSingle(totalResult[i + mChannelIndex], pos);
                        pos += sizeof(float);
                    }

                    //---ADC Overrange---//
                    short flag = BitConverter.ToInt16(totalResult[i + mChannelIndex], pos);
                    pos += sizeof(short);
                    // The flags are ORed, so an overrange in any channel's buffer marks the whole
                    // result.
                    adcOverrange |= (flag > 0);

                    //---Power Spectrum---//
                    int sampleNum = BitConverter.ToInt32(totalResult[i + mChannelIndex], pos);
                    pos += sizeof(int);

                    if (sampleNum <= 0)
                    {
                        throw new System.ArgumentNullException(string.Format("Fast channel power result parse error."));
                    }
                    double centerfreq = BitConverter.ToDouble(totalResult[i + mChannelIndex], pos);
                    pos += sizeof(double);
                    double freqSpace = BitConverter.ToDouble(totalResult[i + mChannelIndex], pos);
                    pos += sizeof(double);

                    double totalBand = totalBands[i + mChannelIndex];

                    double spectrumSpan = (sampleNum - 1) * freqSpace;

                    // Samples outside the channel's band are trimmed from both ends before the
                    // buffer is read. For example, 101 samples 50 kHz apart give a spectrumSpan of
                    // 5 MHz; a stored value of -2.5 MHz with a 2 MHz band gives floor(1.5/5*101) =
                    // 30 samples on each side, so 41 are kept. If the trims add up to more than
                    // sampleNum, the array sizes below turn negative and allocation throws.
                    int leftOffSet = (int)Math.Floor((Math.Abs(centerfreq) - totalBand / 2) / (spectrumSpan) * sampleNum);
                    int rightOffSet = (int)Math.Floor((Math.Abs(centerfreq + (sampleNum - 1) * freqSpace) - totalBand / 2) / (spectrumSpan) * sampleNum);

                    powerspectrum[i + mChannelIndex] = new double[sampleNum - leftOffSet - rightOffSet];
                    frequencys[i + mChannelIndex] = new double[sampleNum - leftOffSet - rightOffSet];

                    // The position skips the trimmed leading samples, and after the loop skips the
                    // trailing ones, so that pos always ends at the end of the sample block.
                    pos += leftOffSet * sizeof(float);
                    for (int k = 0; k < sampleNum - rightOffSet - leftOffSet; k++)
                    {
                        powerspectrum[i + mChannelIndex][k] = System.BitConverter.ToSingle(totalResult[i + mChannelIndex], pos);
                        // Frequencies continue from the sum of the earlier channels' bands, so the
                        // channels are laid side by side on one axis starting at 0, and each
                        // channel's kept samples begin where the previous channel's band ended.
                        frequencys[i + mChannelIndex][k] = totalSpan + freqSpace * k;
                        if (totalRef < powerspectrum[i + mChannelIndex][k])
                        {
                            totalRef = powerspectrum[i + mChannelIndex][k];
                        }
                        pos += sizeof(float);
                    }
                    pos += rightOffSet * sizeof(float);

                    spectrumCount += powerspectrum[i + mChannelIndex].Length;
                    totalSpan += totalBand;

                    if (i < 0)
                    {
                        this.Offset[-1 * i - 1].LowerOffsetAbsolutePower = ipower[channelNum / 2];
                    }
                    else if (i == 0)
                    {
                        this.TotalCarrierPower = ipower[channelNum / 2];

                        this.ChannelResult[i].ChannelAbsolutePower = ipower[channelNum / 2];
                    }
                    else
                    {
                        this.Offset[i - 1].UpperOffsetAbsolutePower = ipower[channelNum / 2];
                    }
                }

                for (int i = -1 * mChannelIndex; i <= mChannelIndex; i++)
                {
                    if (i < 0)
                    {
                        this.Offset[-1 * i - 1].LowerOffsetRelativePower = this.Offset[-1 * i - 1].LowerOffsetAbsolutePower - this.TotalCarrierPower;
                    }
                    else if (i != 0)
                    {
                        this.Offset[i - 1].UpperOffsetRelativePower = this.Offset[i - 1].UpperOffsetAbsolutePower - this.TotalCarrierPower;
                    }


                }

                // The kept samples of all channels are joined in buffer order, lowest channel
                // first, into one trace. Its Span is the sum of the bands, and its reference level
                // is the overall peak plus 10.
                double[] parsedPowerspectrum = new double[spectrumCount];
                double[] parsedFrequencys = new double[spectrumCount];

                int index = 0;
                for (int i = 0; i < powerspectrum.Length; i++)
                {
                    System.Array.Copy(powerspectrum[i], 0, parsedPowerspectrum, index, powerspectrum[i].Length);
                    System.Array.Copy(frequencys[i], 0, parsedFrequencys, index, frequencys[i].Length);
                    index += powerspectrum[i].Length;
                }

                this.AdcOverRange = adcOverrange;
                this.Ref = (totalRef == double.MinValue) ? 0 : totalRef + 10;
                this.CenterFreq = centerFreq;
                this.Span = totalSpan;
                this.SpectrumTrace.ParseResult(parsedPowerspectrum, parsedFrequencys);
            }
            this.IsResultsValid = true;
            this.IsNew = true;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>        
        /// OnPropertyChanged      
        /// </summary>        
        /// <param name="propertyName">propertyName</param>        
        public void OnPropertyChanged(string propertyName)
        {
            // The handler is called only when someone is subscribed; the method is public, so
            // other code can raise a notification for any property name.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
