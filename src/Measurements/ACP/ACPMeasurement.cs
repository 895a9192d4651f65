/*
 * Runs an adjacent channel power measurement on a signal analyzer. SAAcpMeasurement uses the
 * settings and the analyzer's capabilities to decide whether the fast power path can cover the
 * whole span, then passes its settings to a strategy, runs it, and takes its Result.
 * FcpOnceACPMeasurementStrategy configures one fast power definition through a fixed sequence of
 * commands, triggers it, and parses the returned block into the result. The base strategy supplies
 * mappings from enum values to instrument text tokens.
 */
using System;
using System.Globalization;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace SignalStudio.Measurements.ACP
{
    public class ACPMeasurement : EngineBase
    {
        #region Measurement Data member

        protected AcpMeasurmentSetting m_AcpSettings = new AcpMeasurmentSetting();
        protected AcpMeasurmentResult m_Result;

        public AcpMeasurmentSetting AcpSettings { get => m_AcpSettings; set => m_AcpSettings = value; }
        public AcpMeasurmentResult Result { get => m_Result; set => m_Result = value; }
        #endregion

        public override void Run(Connection connection = null)
        { 
            var sa = connection.SA;
        }
    }

    public class SAAcpMeasurement : ACPMeasurement
    {
        public SAAcpMeasurement() : base()
        {

        }

        public override void Run(Connection connection = null)
        {
            // A null analyzer leaves Result unchanged; connection itself must not be null, since
            // it is dereferenced first.
            if (connection.SA == null)
            {
                return;
            }

            // The using block disposes the analyzer held by connection once the chosen strategy
            // returns, although the strategy reads it from connection as well.
            using (var sa = connection.SA)
            {
                bool isFastPowerAvailable = m_AcpSettings.FastPowerState && sa.SupportFastPower;
                double fastPowerBW = Double.MinValue;
                if(isFastPowerAvailable)
                {
                    fastPowerBW = sa.FastPowerBandwidth;
                }

                // Span from the outermost lower to the outermost upper adjacent channel plus one
                // integration bandwidth: an offset of 5 MHz, two adjacents and an IntegBW of 4 MHz
                // give 5*2*2+4 = 24 MHz.
                var maxSpan = (m_AcpSettings.FreqOffset * m_AcpSettings.AdjacentChannelCount * 2) + m_AcpSettings.IntegBW;

                if (m_AcpSettings.FastPowerState && !isFastPowerAvailable)
                {
                    this.Log.Warning("Fast Power is not aviliable on Signal Analyzer."); //warning
                }
                if (isFastPowerAvailable && fastPowerBW < maxSpan)
                {
                    this.Log.Warning("Fast Power can't be used. Span is wider than 40MHz"); //warning
                }

                // Fast power is used only when requested, supported and wide enough for maxSpan;
                // every other case falls back to the sweep strategy after any warning above.
                if (isFastPowerAvailable && fastPowerBW >= maxSpan)
                {
                    var acpStrategy = new FcpOnceACPMeasurementStrategy();
                    acpStrategy.AcpSettings = m_AcpSettings;
                    acpStrategy.Run(connection);
                    this.m_Result = acpStrategy.Result;
                }
                else
                {
                    var acpStrategy = new SweepACPMeasurementStrategy();
                    acpStrategy.AcpSettings = m_AcpSettings;
                    acpStrategy.Run(connection);
                    this.m_Result = acpStrategy.Result;
                }
            }
        }
    }

    public class AcpMeasurementStrategy : EngineBase
    {
        #region Measurement Data member

        protected AcpMeasurmentSetting m_AcpSettings = new AcpMeasurmentSetting();
        protected AcpMeasurmentResult m_Result;

        public AcpMeasurmentSetting AcpSettings { get => m_AcpSettings; set => m_AcpSettings = value; }
        public AcpMeasurmentResult Result { get => m_Result; set => m_Result = value; }

        #endregion

        /// <summary>
        /// Result starts as an empty object, so strategies can call ParseFcpResult on it directly.
        /// </summary>
        public AcpMeasurementStrategy()
        {
            m_Result = new AcpMeasurmentResult();
        }

        public override void Run(Connection connection = null)
        {

        }

        /// <summary>
        /// Maps a trigger source to the analyzer's token; Immediate becomes "Free" for fast power
        /// and "IMM" otherwise, and unmapped sources give an empty string.
        /// </summary>
        protected string TriggerSource2String(SATriggerSource trigger, bool fastPower)
        {
            switch (trigger)
            {
                case SATriggerSource.EXT1:
                    return "Ext1";
                case SATriggerSource.EXT2:
                    return "Ext2";
                case SATriggerSource.Immediate:
                    if (fastPower)
                        return "Free";
                    else
                        return "IMM";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unmapped preamplifier values give an empty string.
        /// </summary>
        protected string Preamplifier2String(Preamplifier preamplifier)
        {
            switch (preamplifier)
            {
                case Preamplifier.FULL:
                    return "Full";
                case Preamplifier.LOW:
                    return "Low";
                case Preamplifier.OFF:
                    return "Off";
                default:
                    return string.Empty;
            }
        }
    }

    public class FcpOnceACPMeasurementStrategy : AcpMeasurementStrategy
    {
        public FcpOnceACPMeasurementStrategy() : base()
        {
        }

        public override void Run(Connection connection = null)
        {
            if (connection.SA == null)
            {
                return;
            }
            SignalAnalyzer sa = connection.SA;

            // AdjustRange runs before attenuation and preamplifier state are read from the
            // analyzer below, so those reads see any change it makes.
            if (m_AcpSettings.DoAutoRange)
            {
                sa.AdjustRange(m_AcpSettings.SignalAnalyzer.RefPower);
            }

            // setup Acqusition settings:
            double AcquisitionTime = m_AcpSettings.WaveformSettings.TimeInterval;
            // Acquisition time and center frequency come from the settings; the other acquisition
            // and resolution bandwidth values are fixed here.
            double CenterFrequency = m_AcpSettings.SignalAnalyzer.Frequency;
            bool DCCoupled = false;
            string IFDetectorType = "RmsAverage";
            bool DoNoiseCorrection = false;
            bool DoSpurSuppression = false;
            string IFType = "B40M";
            bool IncludePowerSpectrum = true;

            // Set Resolution Bandwidth 
            string ResolutionBWmode = "BestSpeed";  //auto
            double ResolutionBW = 220000;

            // Bypass is the inverse of the enabled flag, and the preamplifier mode is sent as
            // "Off" whenever the preamplifier is disabled, whatever its selected mode.
            bool ElecAttBypass = !sa.ElectronicAttenuationEnabled;
            int ElecAttenuation = sa.ElectronicAttenuation;
            int IFGain = 0;  //no support at the moment, keep 0
            int MechAttenuation = sa.MechanicalAttenuation;
            string PreAmplifierMode = sa.PreamplifierEnabled ? this.Preamplifier2String(sa.Preamplifier) : "Off";

            //'SA' Trigger delay
            double TriggerDelay = m_AcpSettings.SignalAnalyzer.TriggerDelay;

            // The fast power form is requested, so Immediate becomes "Free".
            string TriggerSource = this.TriggerSource2String(m_AcpSettings.SignalAnalyzer.TriggerSource, true);

            // acp settings
            double ref_bw = m_AcpSettings.MeasureNoiseBandwidth;
            double primary_bw = m_AcpSettings.IntegBW;
            string primary_filter = "IBW";
            string primary_function = "BandPower";
            double offset = m_AcpSettings.FreqOffset;
            int numberOfAdjacents = m_AcpSettings.AdjacentChannelCount;


            // Build our settings strings to send to the SA, numbers with the instrument's dot decimals:
            string AcqSettingsStr = string.Format(CultureInfo.InvariantCulture, "\"AcquisitionTime={0},CenterFrequency={1},DCCoupled={2},DetectorType={3},DoNoiseCorrection={4},DoSpurSuppression={5},IFType={6},IncludePowerSpectrum={7}\"",
                                                  AcquisitionTime, CenterFrequency, DCCoupled, IFDetectorType, DoNoiseCorrection, DoSpurSuppression, IFType, IncludePowerSpectrum);

            string AnalogSetingsStr = string.Format("\"ElecAttBypass={0},ElecAttenuation={1},IFGain={2},MechAttenuation={3},PreAmpMode={4}\"", ElecAttBypass, ElecAttenuation, IFGain, MechAttenuation, PreAmplifierMode);

            string TraceSettingsStr = string.Format(CultureInfo.InvariantCulture, "\"ResolutionBW={0},ResolutionBWMode={1}\"", ResolutionBW, ResolutionBWmode);

            string TriggerSettingsStr = string.Format(CultureInfo.InvariantCulture, "\"TriggerDelay={0},TriggerSource={1}\"", TriggerDelay, TriggerSource);

            // The status is cleared and the channel reset before the four DEF commands, and
            // channel definitions are sent last; each DEF carries one quoted, comma-separated
            // key=value list.
            sa.Send("*CLS");

            // First reset and clear the channel settings:
            sa.Send("CALC:FPOW:POW1:RES");
            // Second, apply any Acquisition settings:
            sa.Send("CALC:FPOW:POW1:DEF " + AcqSettingsStr);
            // Third, apply any Analog settings:
            sa.Send("CALC:FPOW:POW1:DEF " + AnalogSetingsStr);
            // Fourth, apply any Trace settings:
            sa.Send("CALC:FPOW:POW1:DEF " + TraceSettingsStr);

            // Fifth, apply any Trigger settings:
            sa.Send("CALC:FPOW:POW1:DEF " + TriggerSettingsStr);

            // Last, apply our channel settings for Channel powers:

            string primary_bandwidth = "";
            string offsets = "";
            string primary_filters = "";
            string primary_functions = "";

            // Builds 2n+1 parallel lists, one entry per channel from the lowest adjacent through
            // the main channel to the highest, with ", " between entries but not after the last.
            // The main channel uses MeasureNoiseBandwidth at offset 0, and the adjacents use
            // IntegBW at multiples of FreqOffset. Example with one adjacent, a 5 MHz offset, a 4
            // MHz IntegBW and a 3.84 MHz noise bandwidth: Bandwidth=[4000000, 3840000, 4000000]
            // and OffsetFrequency=[-5000000, 0, 5000000]. With zero adjacents, only the main
            // channel is listed.
            for (int off = -numberOfAdjacents; off <= numberOfAdjacents; ++off)
            {
                if (off != 0)
                {
                    primary_bandwidth += primary_bw.ToString(CultureInfo.InvariantCulture);
                    if (off != numberOfAdjacents) primary_bandwidth += ", ";
                    offsets += (off * offset).ToString(CultureInfo.InvariantCulture);
                    if (off != numberOfAdjacents) offsets += ", ";
                }
                else
                {
                    primary_bandwidth += ref_bw.ToString(CultureInfo.InvariantCulture);
                    if (off != numberOfAdjacents) primary_bandwidth += ", ";
                    offsets += "0";
                    if (off != numberOfAdjacents) offsets += ", ";
                }
                primary_filters += primary_filter;
                if (off != numberOfAdjacents) primary_filters += ", ";
                primary_functions += primary_function;
                if (off != numberOfAdjacents) primary_functions += ", ";
            }

            // The parts are already formatted with invariant culture, so no culture is passed
            // here.
            string channelSettingsStr =
                string.Format(
                    "\"Bandwidth=[{0}],FilterType=[{1}],Function=[{2}],OffsetFrequency=[{3}]\"",
                    primary_bandwidth,
                    primary_filters,
                    primary_functions,
                    offsets);

            sa.Send("CALC:FPOW:POW1:DEF " + channelSettingsStr);
            // Continue with the rest of our measurement..
            byte[] dataBlock = null;
            bool ADC_overrangeTest = false;

            // Now perform the trigger
            sa.Send(":INIT:IMM");

            // Get the results from our fast channel power measurements
            if (IncludePowerSpectrum)
            {
                dataBlock = sa.QueryBlock("CALC:FPOW:POW1:READ2?", 0);
            }
            else
            {
                dataBlock = sa.QueryBlock("CALC:FPOW:POW1:READ?", 0);

                string overrange = sa.SendAndQuery("SYST:ERR?");
                if (overrange.StartsWith("-231"))
                {
                    ADC_overrangeTest = true;
                }
            }
            // Parsing may set AdcOverRange itself; the flag below can only raise it and never
            // clears a value set by parsing.
            this.Result.ParseFcpResult(dataBlock, IncludePowerSpectrum, CenterFrequency);

            if (ADC_overrangeTest)
            {
                this.Result.AdcOverRange = ADC_overrangeTest;
            }

            // The warning reports the configured reference power, not a measured value.
            if (Result.AdcOverRange)
            {
                this.Log.Warning("[FCP OVERRANGE] PeakPower  {0}", m_AcpSettings.SignalAnalyzer.RefPower);
            }
        }
    }
}
