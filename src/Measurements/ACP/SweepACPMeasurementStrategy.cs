/*
 * Drives a signal analyzer through one adjacent channel power measurement and holds the parsed
 * results for display. Run either builds the analyzer setup from the ACP settings, or recalls a
 * saved state and reads that setup back into the settings. It then forces 8-digit ASCII data,
 * starts a single measurement, fetches the result blocks and trace parameters, hands them to
 * Result.ParseResult and puts the analyzer back into continuous sweep. The three result classes
 * raise PropertyChanged from their property setters, so bound views follow each parse.
 */
using System.Linq;
using System.Threading;
using SignalStudio.Measurements;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;

namespace SignalStudio.Measurements.ACP
{
    /// <summary>
    /// Sends setup commands, reads raw measurement text from the analyzer and leaves its
    /// interpretation to Result.ParseResult.
    /// </summary>
    public class SweepACPMeasurementStrategy : AcpMeasurementStrategy
    {
        public SweepACPMeasurementStrategy()
        {
        }

        /// <summary>
        /// Returns without doing anything when there is no connection or no analyzer on it. The two
        /// early returns in the recall branch also skip the fetch and the final INIT:CONT ON, so
        /// the analyzer can be left in whatever sweep state the recalled setup had.
        /// </summary>
        public override void Run(Connection connection = null)
        {
            if (connection == null || connection.SA == null)
                return;

            var sa = connection.SA;

            // None means the whole setup is sent from the settings object; any other value is a
            // register number to recall.
            if (m_AcpSettings.SignalAnalyzerState == InstrumentStateRegister.None)
            {
                sa.Send("INST:SEL SA");
                sa.Send("CONF:ACP");
                sa.Send("ACP:BAND:AUTO 1");

                sa.RefLevelOffset = m_AcpSettings.SignalAnalyzer.RefLevelOffset;
                sa.SendNumber("FREQ:CENT", m_AcpSettings.SignalAnalyzer.Frequency);

                sa.Send(":ACPower:BANDwidth:SHAPe FLATtop");
                // Only the first carrier's spacing and measure bandwidth are sent, so a
                // multi-carrier setup is reduced to Carriers[0] here.
                sa.SendNumber("[:SENSe]:ACPower:CARRier:LIST:WIDTh", this.AcpSettings.AcpSettings.CarrierSetup.Carriers[0].CarrierSpacing);
                sa.SendNumber("[:SENSe]:ACPower:CARRier:LIST:BANDwidth", this.AcpSettings.AcpSettings.CarrierSetup.Carriers[0].MeasureBandwidth);
                // The offset state, frequency and bandwidth lists come preformatted from the
                // settings object and are appended as they are.
                sa.Send("[:SENSe]:ACPower:OFFSet:LIST:STATe " + this.AcpSettings.AcpSettings.GetOffsetStates());
                sa.Send("[:SENSe]:ACPower:OFFSet:LIST[:FREQuency] " + this.AcpSettings.AcpSettings.GetOffsetFreq());
                sa.Send("[:SENSe]:ACPower:OFFSet:LIST:BANDwidth " + this.AcpSettings.AcpSettings.GetOffsetBWs());
                sa.Send("ACP:AVER:COUN " + this.AcpSettings.AvgCount.ToString());
                // Single-sweep mode lets the later INIT:ACP take exactly one measurement before
                // the fetches; continuous mode is turned back on at the end of Run.
                sa.Send(":INIT:CONT OFF");

                if (m_AcpSettings.WaveformSettings.BurstShapeMask)
                {
                    // Gate delay is the trigger delay plus TimeInterval divided by DutyRatio plus
                    // 5 ns, clamped at zero. Example: delay 0, TimeInterval 1e-3, DutyRatio 0.5
                    // gives 0.002000005 s; a delay of -0.01 would give a negative sum that is
                    // clamped to 0.
                    double waveformTriggerTime = m_AcpSettings.SignalAnalyzer.TriggerDelay + (m_AcpSettings.WaveformSettings.TimeInterval / m_AcpSettings.WaveformSettings.DutyRatio) + 5.0e-9;
                    if (waveformTriggerTime < 0.0)
                    {
                        waveformTriggerTime = 0.0;
                    }
                    // Gate length is 98 % of TimeInterval with a 100 ns floor. Example: 1e-3 gives
                    // 9.8e-4; 5e-8 gives 4.9e-8, which is raised to 1e-7.
                    double waveformTriggerWidth = (m_AcpSettings.WaveformSettings.TimeInterval * 0.98);
                    if (waveformTriggerWidth <= 1.0e-7)
                    {
                        waveformTriggerWidth = 1.0e-7;
                    }

                    // Averaging is switched off only on this gated path. The non-gated path keeps
                    // the average count sent above.
                    sa.Send("[:SENSe]:ACPower:AVERage[:STATe] OFF"); 

                    sa.Send(":TRIGger:ACP:SOURce " + m_AcpSettings.SignalAnalyzer.TriggerSource);
                    // The delay header is assembled from the trigger source name. For a source
                    // string S it becomes ":TRIGger[:SEQuence]:S:DELay".
                    sa.SendNumber(":TRIGger[:SEQuence]:" + m_AcpSettings.SignalAnalyzer.TriggerSource + ":DELay", m_AcpSettings.SignalAnalyzer.TriggerDelay);
                    sa.Send("SWE:EGAT ON");
                    sa.Send("SWEep:EGATe:SOURce " + m_AcpSettings.SignalAnalyzer.TriggerSource);
                    sa.SendNumber("SWE:EGAT:DELay", waveformTriggerTime);
                    sa.SendNumber("SWE:EGAT:LENG ", waveformTriggerWidth);  
                    // The 20 s timeout is set before the remaining commands and is not changed
                    // again in Run, so the later fetch queries also use it.
                    sa.TimeoutInMS = 20000;
                    sa.SendNumber("SWE:EGAT:VIEW:STAR ", 0); 

                    if (m_AcpSettings.DoAutoRange)
                    {
                        // *OPC? blocks until the analyzer finishes the commands already sent, so
                        // the immediate range optimization runs on the complete setup.
                        sa.Query("*OPC?");   
                        sa.Send(":POW:RF:RANG:OPT IMM");    
                    }
                    else
                    {
                        // Without auto-range, the range is set from the configured reference power
                        // instead.
                        sa.AdjustRange(m_AcpSettings.SignalAnalyzer.RefPower);
                    }
                }
                else
                {
                    // Without the burst mask, gating is turned off and ranging follows the same
                    // two choices as the gated path.
                    sa.Send("SWE:EGAT OFF");
                    if (m_AcpSettings.DoAutoRange)
                    {
                        sa.Query("*OPC?");
                        sa.Send(":POW:RF:RANG:OPT IMM");    
                    }
                    else
                    {
                        sa.AdjustRange(m_AcpSettings.SignalAnalyzer.RefPower);
                    }
                }
            }
            else
            {
                // The enum's numeric value is used as the recall register, so every non-None
                // member must match a saved state number.
                sa.Send("*RCL " + Convert.ToInt16(m_AcpSettings.SignalAnalyzerState));

                // The center frequency from the settings is sent after the recall, so it overrides
                // the frequency stored in the register.
                sa.SendNumber("FREQ:CENT", m_AcpSettings.SignalAnalyzer.Frequency);

                if (m_AcpSettings.WaveformSettings.BurstShapeMask)
                {
                    sa.Send(":TRIGger:ACP:SOURce " + m_AcpSettings.SignalAnalyzer.TriggerSource);
                    sa.SendNumber(":TRIGger[:SEQuence]:" + m_AcpSettings.SignalAnalyzer.TriggerSource + ":DELay", m_AcpSettings.SignalAnalyzer.TriggerDelay);

                    // Same gate delay and length rules as the configure branch, with the same
                    // clamping and floor.
                    double waveformTriggerTime = m_AcpSettings.SignalAnalyzer.TriggerDelay + (m_AcpSettings.WaveformSettings.TimeInterval / m_AcpSettings.WaveformSettings.DutyRatio) + 5.0e-9;
                    if (waveformTriggerTime < 0.0)
                    {
                        waveformTriggerTime = 0.0;
                    }
                    double waveformTriggerWidth = (m_AcpSettings.WaveformSettings.TimeInterval * 0.98);
                    if (waveformTriggerWidth <= 1.0e-7)
                    {
                        waveformTriggerWidth = 1.0e-7;
                    }

                    sa.Send("SWE:EGAT ON");
                    sa.Send("SWEep:EGATe:SOURce " + m_AcpSettings.SignalAnalyzer.TriggerSource);
                    sa.SendNumber("SWE:EGAT:DELay", waveformTriggerTime);
                    sa.SendNumber("SWE:EGAT:LENG ", waveformTriggerWidth);  
                    sa.TimeoutInMS = 20000;
                    sa.SendNumber("SWE:EGAT:VIEW:STAR ", 0); 
                }
                else 
                {
                    // Without the burst mask, the recalled setup is forced to a free-running
                    // trigger with gating off.
                    sa.Send(":TRIGger:ACP:SOURce IMM");
                    sa.Send("SWE:EGAT OFF");
                }

                // Short pause after the recall and retuning before the analyzer is queried.
                Thread.Sleep(200);

                // The recalled state must report a configuration containing ACP; otherwise Run
                // stops with an exception that asks for ACP to be selected on the front panel.
                if (!sa.Query("CONFigure?").ToUpper().Contains("ACP"))
                    throw new Exception("Recalled ACP setting is not ACP Measurement Mode,\n please press button Meas->ACP on front panel");

                // Any mode other than SA ends Run with a warning. Settings are not read back, no
                // measurement is fetched and continuous sweep is not restored.
                string instrumentSelect = sa.Query("INSTrument:SELect?");
                if (instrumentSelect.ToUpper() != "SA")
                {
                    Log.Warning("Recalled ACP setting is not Signal analyzer mode , here 7614B will not synchronize the disply with Signal Analyzer");
                    return;
                }
                string carrierNums = sa.Query("ACP:CARR:COUN?");
                // A carrier count above one ends Run in the same way. A reply that is not an
                // integer makes Convert.ToInt16 throw.
                if (Convert.ToInt16(carrierNums) > 1)
                {
                    Log.Warning("Recalled ACP setting has more than 1 carriers, here 7614B will not synchronize the disply with Signal Analyzer");
                    return;
                }

                // These starting values are overwritten before Configure is reached, because any
                // failure in the try block is rethrown.
                double cf1 = 5.0e6;
                double cw1 = 5.0e6;

                // All four arrays have MaxOffsetCount slots. An instrument list longer than that
                // overflows an index in the loop, and the catch below turns that into the wrapped
                // exception.
                bool[] aoStates = new bool[SignalStudio.Measurements.ACP.AcpSettings.MaxOffsetCount];
                double[] offsetFreqs = new double[SignalStudio.Measurements.ACP.AcpSettings.MaxOffsetCount];
                double[] offsetBWs = new double[SignalStudio.Measurements.ACP.AcpSettings.MaxOffsetCount];
                OffsetSide[] sides = new OffsetSide[SignalStudio.Measurements.ACP.AcpSettings.MaxOffsetCount];
                List<double> offsetFreqList = new List<double>();
                List<double> offsetBwList = new List<double>();
                offsetFreqList.Clear();
                offsetBwList.Clear();
                // An offset type reply outside the four handled codes keeps CenterToCenter.
                OffsetFreqDefine offsetFreqDefine = OffsetFreqDefine.CenterToCenter;

                // Ends up one past the last enabled offset. Example: states 1,1,0,1,0,0 give 4,
                // even though offset 3 is disabled.
                int activeOffsetIndex = 0;
                try
                {
                    // Replies are parsed with InvariantCulture, so a period is always the decimal
                    // separator whatever the machine locale is. cf1 holds the reported carrier
                    // bandwidth and cw1 the carrier width.
                    cf1 = Convert.ToDouble(sa.Query("ACP:CARR1:LIST:BAND?"), CultureInfo.InvariantCulture);
                    cw1 = Convert.ToDouble(sa.Query("ACP:CARR1:LIST:WIDT?"), CultureInfo.InvariantCulture);
                    string[] offsetStates = sa.Query("ACP:OFFS1:LIST:STATE?").Split(',');
                    string[] refOffsetFreq = sa.Query("ACP:OFFS1:LIST?").Split(',');
                    string[] offsetBws = sa.Query("ACP:OFFS1:LIST:BAND?").Split(',');
                    // The reference level and span are written straight into Result here, ahead of
                    // the measurement.
                    Result.Ref = Convert.ToDouble(sa.Query("DISP:ACP:VIEW:WIND:TRAC:Y:RLEV?"), CultureInfo.InvariantCulture);
                    Result.Span = Convert.ToDouble(sa.Query("ACP:FREQ:SPAN?"), CultureInfo.InvariantCulture);
                    // The side list is queried without an offset set index, unlike the other
                    // offset queries.
                    string[] sidesString = sa.Query("ACP:OFFS:LIST:SIDE?").Split(',');

                    string ovType = sa.Query("ACP:OFFS1:TYPE?");
                    switch (ovType.ToUpper())
                    {
                        case "CTOC":
                            offsetFreqDefine = OffsetFreqDefine.CenterToCenter;
                            break;
                        case "CTOE":
                            offsetFreqDefine = OffsetFreqDefine.CenterToEdge;
                            break;
                        case "ETOC":
                            offsetFreqDefine = OffsetFreqDefine.EdgeToCenter;
                            break;
                        case "ETOE":
                            offsetFreqDefine = OffsetFreqDefine.EdgeToEdge;
                            break;
                    }

                    int iOffset = 0;
                    foreach (string offsetState in offsetStates)    //get--->offset values
                    {
                        // Only an exact "1" counts as enabled; any other text is stored as
                        // disabled.
                        aoStates[iOffset] = offsetState == "1" ? true : false;
                        if (aoStates[iOffset])
                            activeOffsetIndex = iOffset + 1;
                        // The frequency, bandwidth and side lists must each have at least as many
                        // entries as the state list, or the indexing throws and is wrapped below.
                        offsetFreqs[iOffset] = Convert.ToDouble(refOffsetFreq[iOffset], CultureInfo.InvariantCulture);
                        offsetBWs[iOffset] = Convert.ToDouble(offsetBws[iOffset], CultureInfo.InvariantCulture);
                        // A side string other than BOTH, POS or NEG leaves that slot at the enum's
                        // default value.
                        if (sidesString[iOffset].ToUpper() == "BOTH")
                            sides[iOffset] = OffsetSide.Both;
                        else if (sidesString[iOffset].ToUpper() == "POS")
                            sides[iOffset] = OffsetSide.Pos;
                        else if (sidesString[iOffset].ToUpper() == "NEG")
                            sides[iOffset] = OffsetSide.Neg;

                        iOffset += 1;
                    }

                    offsetFreqList.AddRange(offsetFreqs);
                    offsetBwList.AddRange(offsetBWs);
                    // Drops every entry after activeOffsetIndex. With 6 slots and an index of 4,
                    // entries 4 and 5 are removed; an index of 0 empties both lists.
                    offsetFreqList.RemoveRange(activeOffsetIndex, offsetFreqList.Count - activeOffsetIndex);
                    offsetBwList.RemoveRange(activeOffsetIndex, offsetBwList.Count - activeOffsetIndex);
                }
                catch (Exception ex)
                {
                    // Only the message of the caught exception is carried into the new one; it is
                    // not attached as an inner exception.
                    throw new Exception("failed to get the user defined ACP setting from SA:" + ex.Message);
                }
                // Configure receives one carrier and the full fixed-size arrays, so disabled
                // offsets are passed too, with their state set to false.
                AcpSettings.AcpSettings.Configure(1, cf1, cw1, aoStates,
                            offsetFreqs, offsetBWs, offsetFreqDefine, sides);
            }

            // Compared as an exact string; any other reply, including different spacing or case,
            // causes the format command to be sent again.
            var formatData = sa.Query(":FORMat:DATA?");
            if (formatData != "ASC,8")
            {
                sa.Send(":FORMat:DATA ASC,8");
            }

            //Start and get trace data
            Thread.Sleep(500);
            // One ACP measurement is started and four result blocks are fetched as raw text for
            // Result.ParseResult.
            sa.Send(":INITiate:ACP");
            var offsetResult1 = sa.Query("FETCh:ACP1?");
            var offsetResult2 = sa.Query("FETCh:ACP2?");
            var offsetPassFail = sa.Query("FETCh:ACP3?");
            var carrierTraceResult = sa.Query("FETCh:ACP4?");

            // The connection information is refreshed before the firmware revision is read on the
            // next line.
            sa.HardwareResource.UpdateConnection(sa);

            // A CompareVersion result of zero or more means the firmware is at or above A.14. Only
            // then is the ACP7 block fetched; older firmware passes an empty string instead.
            bool isMinimumFirmware = StaticMethods.CompareVersion(sa.HardwareResource.FirmwareRevision, "A.14", true) >= 0x00;
            var carrierTraceP1P2Result = isMinimumFirmware ? sa.Query("FETCh:ACP7?") : string.Empty;

            // Span, bandwidths, reference level, center frequency and sweep time are read after
            // the measurement, so they reflect the state used for it.
            var traceFreqSpan = sa.QueryNumber("[:SENSe]:ACPower:FREQuency:SPAN?");
            var rBandwidthRes = sa.QueryNumber("[:SENSe]:ACPower:BANDwidth[:RESolution]?");

            var traceOffsetPower = sa.QueryNumber("DISPlay:ACPower:VIEW:WINDow:TRACe:Y:RLEV?");
            var traceFreqCenter = sa.QueryNumber("FREQ:CENT?");
            var rBandwidthVideo = sa.QueryNumber("[:SENSe]:ACPower:BANDwidth:VIDeo?");
            var traceACPSweepTime = sa.QueryNumber("[:SENSe]:ACPower:SWEep:TIME?");

            //get trace data and parsed offset and channel power value

                Result.ParseResult(offsetResult1, offsetResult2, offsetPassFail, carrierTraceResult, carrierTraceP1P2Result, traceFreqCenter, traceFreqSpan,
                    traceOffsetPower, rBandwidthRes, rBandwidthVideo, traceACPSweepTime);

            //restore
            sa.Send(":INIT:CONT ON");
            
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are compiled away in builds
        /// without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private void DisplayLogDebug(SignalAnalyzer sa)
        {
            Log.Info("[ACP Status] ElectronicAttenuationEnabled {0}",(sa).ElectronicAttenuationEnabled);
            Log.Info("[ACP Status] ElectronicAttenuation        {0}",(sa).ElectronicAttenuation);
            Log.Info("[ACP Status] MechanicalAttenuation        {0}",(sa).MechanicalAttenuation);
            Log.Info("[ACP Status] PreamplifierEnabled          {0}",(sa).PreamplifierEnabled);
            Log.Info("[ACP Status] Preamplifier                 {0}",(sa).Preamplifier);
        }

    }
    
    /// <summary>
    /// Holds one trace as a sequence of points; ValidTrace tells whether the last parse converted
    /// every value.
    /// </summary>
    public class AcpTraceResult : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// A plain field, so changing it raises no PropertyChanged.
        /// </summary>
        public bool ValidTrace;
        private IEnumerable<SpectrumPoint> traceData;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public AcpTraceResult()
        {
            ValidTrace = false;
        }

        /// <summary>
        /// Splits the reply on commas, dropping empty entries, and spaces the points evenly from 0
        /// in steps of span divided by the point count. Example: 5 points over 10 MHz give
        /// positions 0, 2, 4, 6 and 8 MHz.
        /// </summary>
        public void ParseResult(string saResult, double centerFreq, double span)
        {
            string[] refTraceParse = saResult.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
            if (refTraceParse != null && refTraceParse.Length > 0)
            {
                double[] traceData = new double[refTraceParse.Length];
                double[] freqData = new double[refTraceParse.Length];
                double StartFreq = 0;
                double freqStep = span / refTraceParse.Length;
                int iTrace = 0;
                foreach (string tracePointString in refTraceParse)
                {
                    // The first value that fails to parse stops the loop. That slot and all later
                    // ones keep a value of 0 and a position of 0, but they are still included in
                    // TraceData.
                    if (!double.TryParse(tracePointString, NumberStyles.Float, CultureInfo.InvariantCulture, out  traceData[iTrace]))
                    {
                        break;
                    }
                    freqData[iTrace] = StartFreq + freqStep * iTrace;
                    iTrace = iTrace + 1;
                }
                // ValidTrace is true only when every entry was converted.
                if (iTrace == refTraceParse.Length) 
                    this.ValidTrace = true;
                else 
                    this.ValidTrace = false;

                // Select is lazy and captures both arrays, so each enumeration of TraceData
                // creates new SpectrumPoint objects.
                TraceData=  Enumerable.Range(0, traceData.Length).Select(j => new SpectrumPoint { Value = traceData[j], Index = freqData[j]});  
            }
            else
            {
               // An empty or all-comma reply clears TraceData and marks the trace invalid.
               this.ValidTrace =false;
               TraceData = null;
            }
        }

        /// <summary>
        /// Needs a non-null traceData and a freqData at least as long. An empty traceData leaves
        /// ValidTrace as it was.
        /// </summary>
        public void ParseResult(double[] traceData, double[] freqData)
        {
            if (traceData != null && traceData.Length > 0)
            {
                this.ValidTrace = true;
            }

            TraceData = Enumerable.Range(0, traceData.Length).Select(j => new SpectrumPoint { Value = traceData[j], Index = freqData[j] });        
        }

        /// <summary>
        /// The setter notifies TraceData listeners whenever a new sequence is assigned, including
        /// null.
        /// </summary>
        public IEnumerable<SpectrumPoint> TraceData
        {
            get
            {
                return traceData;
            }
            set
            {
               traceData = value;
               OnPropertyChanged("TraceData");
            }
        }

    }

    /// <summary>
    /// Holds the lower and upper relative and absolute power and limit results for one offset.
    /// Every value starts at 999 until ParseResult assigns it.
    /// </summary>
    public class AcpOffsetResult
        : System.ComponentModel.INotifyPropertyChanged
    {
        private double lowerOffsetRelativePower;
        private double lowerOffsetAbsolutePower;
        private double upperOffsetRelativePower;
        private double upperOffsetAbsolutePower;
        private double lowerOffsetAbsoluteLimitResult;
        private double lowerOffsetRelativeLimitResult;
        public double upperOffsetRelativeLimitResult;
        private double upperOffsetAbsoluteLimitResult;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public AcpOffsetResult()
        {
            LowerOffsetRelativePower = 999;
            LowerOffsetAbsolutePower = 999;
            UpperOffsetRelativePower = 999;
            UpperOffsetAbsolutePower = 999;
            LowerOffsetRelativeLimitResult = 999;
            LowerOffsetAbsoluteLimitResult = 999;
            UpperOffsetRelativeLimitResult = 999;
            UpperOffsetAbsoluteLimitResult = 999;
        }

        public void ParseResult(double[] ACP_2_result, int offsetIndex, double[] ACP_3_result)
        {
            // Each offset uses four consecutive values starting at 24. Example: offsetIndex 1
            // reads ACP_2_result[28] through [31].
            LowerOffsetRelativePower = ACP_2_result[24 + offsetIndex * 4];
            LowerOffsetAbsolutePower = ACP_2_result[25 + offsetIndex * 4];
            UpperOffsetRelativePower = ACP_2_result[26 + offsetIndex * 4];
            UpperOffsetAbsolutePower = ACP_2_result[27 + offsetIndex * 4];

            // The limit results use four consecutive values starting at offsetIndex times 4, so
            // offsetIndex 1 reads [4] through [7]. Each value is truncated to an integer and
            // stored back as a double, so 1.9 becomes 1.
            LowerOffsetRelativeLimitResult = (int)ACP_3_result[offsetIndex * 4];
            LowerOffsetAbsoluteLimitResult = (int)ACP_3_result[offsetIndex * 4 + 1];
            UpperOffsetRelativeLimitResult = (int)ACP_3_result[offsetIndex * 4 + 2];
            UpperOffsetAbsoluteLimitResult = (int)ACP_3_result[offsetIndex * 4 + 3];
        }

        /// <summary>
        /// This and the following properties store the value and then raise PropertyChanged with
        /// their own name.
        /// </summary>
        public double LowerOffsetRelativePower
        {
            get
            {
                return lowerOffsetRelativePower;
            }
            set
            {
                lowerOffsetRelativePower = value;
                this.OnPropertyChanged("LowerOffsetRelativePower");
            }
        }

        public double LowerOffsetAbsolutePower
        {
            get
            {
                return lowerOffsetAbsolutePower;
            }
            set
            {
                lowerOffsetAbsolutePower = value;
                this.OnPropertyChanged("LowerOffsetAbsolutePower");
            }
        }

        public double UpperOffsetRelativePower
        {
            get
            {
                return upperOffsetRelativePower;
            }
            set
            {
                upperOffsetRelativePower = value;
                this.OnPropertyChanged("UpperOffsetRelativePower");
            }
        }

        public double UpperOffsetAbsolutePower
        {
            get
            {
                return upperOffsetAbsolutePower;
            }
            set
            {
                upperOffsetAbsolutePower = value;
                this.OnPropertyChanged("UpperOffsetAbsolutePower");
            }
        }

        public double LowerOffsetRelativeLimitResult
        {
            get
            {
                return lowerOffsetRelativeLimitResult;
            }
            set
            {
                lowerOffsetRelativeLimitResult = value;
                OnPropertyChanged("LowerOffsetRelativeLimitResult");
            }
        }

        public double LowerOffsetAbsoluteLimitResult
        {
            get
            {
                return lowerOffsetAbsoluteLimitResult;
            }
            set
            {
                lowerOffsetAbsoluteLimitResult = value;
                this.OnPropertyChanged("LowerOffsetAbsoluteLimitResult");
            }
        }

        public double UpperOffsetRelativeLimitResult
        {
            get
            {
                return upperOffsetRelativeLimitResult;
            }
            set
            {
                upperOffsetRelativeLimitResult = value;
                this.OnPropertyChanged("UpperOffsetRelativeLimitResult");
            }
        }

        public double UpperOffsetAbsoluteLimitResult
        {
            get
            {
                return upperOffsetAbsoluteLimitResult;
            }
            set
            {
                upperOffsetAbsoluteLimitResult = value;
                this.OnPropertyChanged("UpperOffsetAbsoluteLimitResult");
            }
        }
    }

    /// <summary>
    /// Holds the relative and absolute power of one channel. Both values start at 999 until
    /// ParseResult assigns them.
    /// </summary>
    public class AcpChannelResult
        : System.ComponentModel.INotifyPropertyChanged
    {
        public double channelRelativePower;
        public double channelAbsolutePower;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public AcpChannelResult()
        {
            ChannelRelativePower = 999;
            ChannelAbsolutePower = 999; 
        }
        public void ParseResult(double[] ACP_2_result, int channelIndex)
        {
            // Each channel uses a pair of values. Example: channelIndex 2 reads [4] and [5];
            // channel indexes 0 to 11 stay below 24, where AcpOffsetResult starts reading.
            ChannelRelativePower = ACP_2_result[channelIndex * 2];
            ChannelAbsolutePower = ACP_2_result[channelIndex * 2 + 1];
        }

        /// <summary>
        /// Both setters raise PropertyChanged after storing the value.
        /// </summary>
        public double ChannelRelativePower
        {
            get
            {
                return channelRelativePower;
            }
            set
            {
                channelRelativePower = value;
                this.OnPropertyChanged("ChannelRelativePower");
            }
        }

        public double ChannelAbsolutePower
        {
            get
            {
                return channelAbsolutePower;
            }
            set
            {
                channelAbsolutePower = value;
                this.OnPropertyChanged("ChannelAbsolutePower");
            }
        }
    }

}
