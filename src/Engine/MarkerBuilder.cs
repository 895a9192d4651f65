/*
 * Rewrites up to four marker channels of a waveform, following one MarkerMappingEnum per channel.
 * Run builds Output from the input IQ samples and a Duplicate of its markers, copies the header,
 * then works out which output markers carry the ALC hold and pulse functions. Each mapped channel
 * is then filled with one of: a fixed pattern, the input marker routed for that function, an
 * activity mask from ActiveSamplesIndication, or a pattern from UserDefinedBits. Channels beyond
 * the length of MarkerMappings keep the bits copied from the input.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SignalStudio.Engine
{
    public class MarkerBuilder : EngineBase
    {
        public WaveformType WaveformType
        {
            get;
            private set;
        }

        public MarkerMappingEnum[] MarkerMappings
        {
            get;                
            private set;
        }

        /// <summary>
        /// If user defined bits in markerMappings arrary, usedDefinedMarker[i] contains the user defined marker
        /// Example: userDefinedBits = [4000],[00000111],[500,600,1000,2800,3000,4000]
        /// </summary>
        public string[] UserDefinedBits
        {
            get;
            private set;
        }

        /// <summary>
        /// Input signal
        /// </summary>
        public SmallWaveform64 Input
        {
            get;
            set;
        }

        /// <summary>
        /// Output signal
        /// </summary>
        public SmallWaveform64 Output
        {
            get;
            private set;
        }

        public MarkerBuilder(WaveformType waveformType, MarkerMappingEnum[] markerMappings, string[] userDefinedBits)
        {
            // Each mapping entry drives one marker channel, so there can be at most four.
            // UserDefinedBits is indexed in step with MarkerMappings and must match its length,
            // even where an entry is not UserDefined.
            if (markerMappings.Length > 4)
                throw new ArgumentOutOfRangeException("markerMappings");
            if (userDefinedBits.Length != markerMappings.Length)
                throw new ArgumentOutOfRangeException("userDefinedBits");

            this.WaveformType = waveformType;
            this.MarkerMappings = markerMappings;
            this.UserDefinedBits = userDefinedBits;
        }

        public override void Run(Connection connection = null)
        {
            this.Output = new SmallWaveform64(this.Input.IQArray(), this.Input.MarkerArray().Duplicate());
            var outputI = this.Output.IQArray();
            var outputM = this.Output.MarkerArray();
            this.Output.CopyHeaderFrom(this.Input);

            #region Analyzing input waveform information
            
            // A MarkerRouting value k names marker index k - 1, and Unconnected means not routed.
            // InputMapping[k] records what input marker k carries; for example, pulse routing 2
            // marks index 1.
            MarkerMappingEnum[] InputMapping = new MarkerMappingEnum[4];
            if (this.Input.MarkerRoutingAlcHold != MarkerRouting.Unconnected)
                InputMapping[(int)this.Input.MarkerRoutingAlcHold - 1] = MarkerMappingEnum.Alc;
            if (this.Input.MarkerRoutingPulse != MarkerRouting.Unconnected)
                InputMapping[(int)this.Input.MarkerRoutingPulse - 1] = MarkerMappingEnum.Pulse;
            
            // None keeps the input routing when input marker i carried ALC or pulse. Alc or Pulse
            // routes that function to marker i + 1. When two entries claim the same function, the
            // later index wins.
            for (int i = 0; i < this.MarkerMappings.Length; i++)
            {
                if (this.MarkerMappings[i] == MarkerMappingEnum.None)
                {
                    if (InputMapping[i] == MarkerMappingEnum.Alc)
                        this.Output.MarkerRoutingAlcHold = this.Input.MarkerRoutingAlcHold;
                    else if (InputMapping[i] == MarkerMappingEnum.Pulse)
                        this.Output.MarkerRoutingPulse = this.Input.MarkerRoutingPulse;
                }
                else if (this.MarkerMappings[i] == MarkerMappingEnum.Alc)
                    this.Output.MarkerRoutingAlcHold = (MarkerRouting)(i + 1);
                else if (this.MarkerMappings[i] == MarkerMappingEnum.Pulse)
                    this.Output.MarkerRoutingPulse = (MarkerRouting)(i + 1);
            }
            #endregion

            for (int i = 0; i < this.MarkerMappings.Length; i++)
            {
                // AllZero clears the channel and then sets its first 50 samples to 1.
                if (this.MarkerMappings[i] == MarkerMappingEnum.AllZero)
                {
                    outputM.SetBits(i, 0, outputM.Length, 0);
                    outputM.SetBits(i, 0, 50, 1);
                }
                else if (this.MarkerMappings[i] == MarkerMappingEnum.AllOne)
                    outputM.SetBits(i, 0, outputM.Length, 1);

                else if (this.MarkerMappings[i] == MarkerMappingEnum.Alc || this.MarkerMappings[i] == MarkerMappingEnum.Pulse)
                {
                    // For Signal and MC waveforms, Alc and Pulse channels get an activity mask
                    // from the IQ samples, with quiet gaps shorter than 10 samples bridged.
                    if (this.WaveformType == WaveformType.Signal 
                        || this.WaveformType == WaveformType.MC)
                    {
                        var indication = ActiveSamplesIndication(outputI, 0, outputI.Length, 10);
                        for (int j = 0; j < outputI.Length; j++)
                        {
                            outputM.SetBit(i, j, indication[j]);
                        }
                    }
                    else if (this.MarkerMappings[i] == MarkerMappingEnum.Alc)
                    {
                        // Copies the input marker that carried ALC hold. When that is marker i
                        // itself, the channel is left as copied from the input. With no ALC
                        // routing on the input, the activity mask is used instead.
                        int inputAlc = (int)this.Input.MarkerRoutingAlcHold - 1;
                        if (inputAlc >= 0)
                        {
                            if (inputAlc != i)
                                for (int j = 0; j < outputI.Length; j++)
                                    outputM.SetBit(i, j, this.Input.MarkerBits[inputAlc][j]);
                        }
                        else
                        {
                            var indication = ActiveSamplesIndication(outputI, 0, outputI.Length, 10);
                            for (int j = 0; j < outputI.Length; j++)
                            {
                                outputM.SetBit(i, j, indication[j]);
                            }
                        }
                    }
                    else if (this.MarkerMappings[i] == MarkerMappingEnum.Pulse)
                    {
                        // Same rule as for ALC, using the input pulse routing.
                        int inputPulse = (int)this.Input.MarkerRoutingPulse - 1;
                        if (inputPulse >= 0)
                        {
                            if (inputPulse != i)
                                for (int j = 0; j < outputI.Length; j++)
                                    outputM.SetBit(i, j, this.Input.MarkerBits[inputPulse][j]);
                        }
                        else
                        {
                            var indication = ActiveSamplesIndication(outputI, 0, outputI.Length, 10);
                            for (int j = 0; j < outputI.Length; j++)
                            {
                                outputM.SetBit(i, j, indication[j]);
                            }
                        }
                    }
                }
                else if (this.MarkerMappings[i] == MarkerMappingEnum.UserDefined)
                {
                    string definedBits = this.UserDefinedBits[i] ?? string.Empty;

                    // A comma after the first character selects the range form. Numbers are split
                    // on commas or semicolons and read as pairs of 1-based inclusive start and end
                    // indexes; for example, 500,600 sets samples 499 to 599. Any value below zero,
                    // or an odd count, throws.
                    if (definedBits.IndexOf(',') > 0)
                    {
                        outputM.SetBits(i, 0, outputM.Length, 0);
                        var entries = definedBits.Split(new char[] { ',', ';' });
                        var indexes = (from x in entries select x.ToInt32(-1)).ToArray();

                        if (indexes.Any(x => x < 0) || indexes.Length % 2 != 0)
                        {
                            throw new InvalidOperationException();
                        }

                        for (int j = 0; j < indexes.Length; j += 2)
                        {
                            outputM.SetBits(i, indexes[j] - 1, indexes[j + 1] - indexes[j] + 1, 1);
                        }
                    }
                    else
                    {
                        // Digit form: each character minus '0' is the value for the sample at its
                        // position, and the last character's value fills the rest. For example,
                        // 00000111 gives 0 for samples 0 to 4 and 1 from sample 5 onward. An empty
                        // string gives all 0.
                        int len = Math.Min(definedBits.Length, outputM.Length);
                        for (int j = 0; j < len; j++)
                        {
                            outputM.SetBit(i, j, definedBits[j] - '0');
                        }

                        var endBit = definedBits.Length > 0 ? definedBits[definedBits.Length - 1] - '0' : 0;
                        for (int j = len; j < outputM.Length; j++)
                        {
                            outputM.SetBit(i, j, endBit);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns one byte per sample of the window starting at offset: 1 where the sample counts
        /// as active, 0 elsewhere. A sample's level is the larger of |Real| and |Imaginary|. The
        /// threshold is the peak level over the whole signal, not just the window, divided by
        /// short.MaxValue (32767).
        /// </summary>
        public static byte[] ActiveSamplesIndication(Complex[] signal, int offset, int numberOfSamples, int thresholdOfNumberOfZeros = 10)
        {
            if (signal == null)
                throw new NullReferenceException();
            int len = signal.Length;
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");
            if (numberOfSamples <= 0 || offset + numberOfSamples > len)
                throw new ArgumentOutOfRangeException("numberOfSamples");

            byte[] ret = new byte[numberOfSamples];
            Array.Clear(ret, 0, numberOfSamples);

            double max = 0;
            for (long i = 0; i < signal.Length; i++)
            {
                var x = signal[i];
                double v = Math.Abs(x.Real) >= Math.Abs(x.Imaginary) ?
                    Math.Abs(x.Real) : Math.Abs(x.Imaginary);
                max = max < v ? v : max;
            }

            // An all-zero signal has no peak, so every sample stays 0.
            if (max <= 0)
                return ret;

            var threshold = max / short.MaxValue;

            // With a limit of 2 or less, each sample is judged alone. Above that, runs of quiet
            // samples shorter than the limit are also marked 1, whether at the start, between
            // active samples or at the end. For example, with a limit of 10, three quiet samples
            // between two active ones are all marked, while a run of twelve stays 0.
            if (thresholdOfNumberOfZeros <= 2)
            {
                for (long i = 0; i < numberOfSamples; i++)
                {
                    var v = signal[i + offset];
                    double value = Math.Abs(v.Real) > Math.Abs(v.Imaginary) ?
                        Math.Abs(v.Real) : Math.Abs(v.Imaginary);
                    if (value > threshold)
                        ret[i] = 1;
                }
            }
            else
            {
                int zeroCount = 0;

                for (long i = 0; i < numberOfSamples; i++)
                {
                    var v = signal[i + offset];
                    double value = Math.Abs(v.Real) > Math.Abs(v.Imaginary) ?
                        Math.Abs(v.Real) : Math.Abs(v.Imaginary);
                    if (value <= threshold)
                        zeroCount++;
                    else
                    {
                        if (zeroCount < thresholdOfNumberOfZeros)
                            for (int j = 0; j < zeroCount; j++)
                                ret[i - j - 1] = 1;
                        ret[i] = 1;
                        zeroCount = 0;
                    }
                }

                // Handles a trailing run of quiet samples that no later active sample closed.
                if (zeroCount < thresholdOfNumberOfZeros)
                    for (int j = 0; j < zeroCount; j++)
                        ret[numberOfSamples - j - 1] = 1;
            }

            return ret;
        }
    }
}
