/*
 * Gives each kind of instrument its own set of settings. Every Setting field is a named value
 * whose second argument is its default, and Reset puts that default back. The property beside each
 * field reads and writes that setting's Value, so a change made through the property is coupled
 * just like a change made to the setting itself. The model's SettingList comes from these public
 * fields, taken in declaration order. TypeCacheItem.GetFieldAccessor finds a setting by name, so
 * "Frequency" resolves to FrequencySetting; this only works while each field name is its
 * property's name plus "Setting".
 */
namespace SignalStudio
{
    /// <summary>
    /// Holds the settings a capture needs: frequency, length, reference level, sample rate,
    /// trigger, spectrum mirroring and fast capture.
    /// </summary>
    public class SignalAnalyzerModel : InstrumentModel
    {
        public DoubleSetting FrequencySetting = NewDoubleSetting("Frequency", 1e9);
        public Setting<int> CaptureLengthSetting = NewSetting("CaptureLength", 100000);
        public Setting<int> RefPowerSetting = NewSetting("RefPower", 0);
        public Setting<AutoManual> RefPowerModeSetting = NewSetting("RefPowerMode", AutoManual.Auto);
        public DoubleSetting SampleRateSetting = NewDoubleSetting("SampleRate", 100e6);
        public Setting<SATriggerSource> TriggerSourceSetting = NewSetting("TriggerSource", SATriggerSource.Immediate);
        public DoubleSetting TriggerDelaySetting = NewDoubleSetting("TriggerDelay", 0);
        public DoubleSetting TriggerLevelSetting = NewDoubleSetting("TriggerLevel", 1.2);
        public Setting<bool> MirrorSpectrumEnabledSetting = NewSetting("MirrorSpectrumEnabled", false);
        public Setting<bool> FastCaptureEnabledSetting = NewSetting("FastCaptureEnabled", false);

        /// <summary>
        /// Setting a value equal to the current one does nothing. A different value raises
        /// PropertyChanged and then reaches Couple, either on the outermost ancestor that couples
        /// for its parts or on this model. While a BeginEdit is open, that Couple call is held back
        /// until the edit ends.
        /// </summary>
        public double Frequency { get { return FrequencySetting.Value; } set { FrequencySetting.Value = value; } }
        public int CaptureLength { get { return CaptureLengthSetting.Value; } set { CaptureLengthSetting.Value = value; } }
        public int RefPower { get { return RefPowerSetting.Value; } set { RefPowerSetting.Value = value; } }
        public AutoManual RefPowerMode { get { return RefPowerModeSetting.Value; } set { RefPowerModeSetting.Value = value; } }
        public double SampleRate { get { return SampleRateSetting.Value; } set { SampleRateSetting.Value = value; } }
        public SATriggerSource TriggerSource { get { return TriggerSourceSetting.Value; } set { TriggerSourceSetting.Value = value; } }
        public double TriggerDelay { get { return TriggerDelaySetting.Value; } set { TriggerDelaySetting.Value = value; } }
        public double TriggerLevel { get { return TriggerLevelSetting.Value; } set { TriggerLevelSetting.Value = value; } }
        public bool MirrorSpectrumEnabled { get { return MirrorSpectrumEnabledSetting.Value; } set { MirrorSpectrumEnabledSetting.Value = value; } }
        public bool FastCaptureEnabled { get { return FastCaptureEnabledSetting.Value; } set { FastCaptureEnabledSetting.Value = value; } }
    }

    /// <summary>
    /// Holds the settings of a generator that plays IQ waveforms: carrier, level, sample clock,
    /// output and ALC switches, marker routing and power search.
    /// </summary>
    public class SignalGeneratorModel : InstrumentModel
    {
        public DoubleSetting FrequencySetting = NewDoubleSetting("Frequency", 1e9);
        public DoubleSetting AmplitudeSetting = NewDoubleSetting("Amplitude", -10);
        public DoubleSetting SampleClockSetting = NewDoubleSetting("SampleClock", 100e6);
        public Setting<bool> RFOutputEnabledSetting = NewSetting("RFOutputEnabled", true);
        public Setting<bool> AlcEnabledSetting = NewSetting("AlcEnabled", false);
        public Setting<bool> DCCalibrationEnabledSetting = NewSetting("DCCalibrationEnabled", false);
        public Setting<MarkerRouting> MarkerRoutingAlcHoldSetting = NewSetting("MarkerRoutingAlcHold", MarkerRouting.Marker2);
        public Setting<MarkerRouting> MarkerRoutingPulseSetting = NewSetting("MarkerRoutingPulse", MarkerRouting.Unconnected);
        public Setting<PowerSearchReference> PowerSearchReferenceSetting = NewSetting("PowerSearchReference", PowerSearchReference.Modulated);

        /// <summary>
        /// The driver starts without an address; Connect gives it Address.
        /// </summary>
        public SignalGeneratorModel()
        {
            // When Connect receives no driver, it uses this one and first copies AddressSetting
            // into its Address.
            Driver = new SignalGenerator();
        }

        public double Frequency { get { return FrequencySetting.Value; } set { FrequencySetting.Value = value; } }
        public double Amplitude { get { return AmplitudeSetting.Value; } set { AmplitudeSetting.Value = value; } }
        public double SampleClock { get { return SampleClockSetting.Value; } set { SampleClockSetting.Value = value; } }
        public bool RFOutputEnabled { get { return RFOutputEnabledSetting.Value; } set { RFOutputEnabledSetting.Value = value; } }
        public bool AlcEnabled { get { return AlcEnabledSetting.Value; } set { AlcEnabledSetting.Value = value; } }
        public bool DCCalibrationEnabled { get { return DCCalibrationEnabledSetting.Value; } set { DCCalibrationEnabledSetting.Value = value; } }
        public MarkerRouting MarkerRoutingAlcHold { get { return MarkerRoutingAlcHoldSetting.Value; } set { MarkerRoutingAlcHoldSetting.Value = value; } }
        public MarkerRouting MarkerRoutingPulse { get { return MarkerRoutingPulseSetting.Value; } set { MarkerRoutingPulseSetting.Value = value; } }
        public PowerSearchReference PowerSearchReference { get { return PowerSearchReferenceSetting.Value; } set { PowerSearchReferenceSetting.Value = value; } }
    }

    /// <summary>
    /// A signal generator model that another model's settings are handed to; ConfigurationType
    /// names the configuration they came from.
    /// </summary>
    public class RFSignalGeneratorModel : SignalGeneratorModel
    {
        /// <summary>
        /// This is a plain property rather than a Setting, so it is left out of SettingList, the
        /// settings grid, ResetSettings and coupling.
        /// </summary>
        public string ConfigurationType { get; set; }
    }

    /// <summary>
    /// Holds the settings of the envelope generator; the text-valued settings keep the words in the
    /// same form they are given here.
    /// </summary>
    public class EnvelopeSignalGeneratorModel : InstrumentModel
    {
        /// <summary>
        /// The identity text that ModelNumber splits. While it is empty, ModelNumber is empty too.
        /// </summary>
        public Setting<string> IdentitySetting = NewSetting("Identity", string.Empty);
        public DoubleSetting SampleRateSetting = NewDoubleSetting("SampleRate", 100e6);
        public Setting<string> FilterSetting = NewSetting("Filter", "NORMal");
        public Setting<string> TriggerSourceSetting = NewSetting("TriggerSource", "EXTernal");
        public DoubleSetting TriggerDelaySetting = NewDoubleSetting("TriggerDelay", 0);
        public Setting<string> TriggerSlopeSetting = NewSetting("TriggerSlope", "POSitive");
        public DoubleSetting TriggerLevelSetting = NewDoubleSetting("TriggerLevel", 1);
        /// <summary>
        /// EnvelopePlaybackModel.Play switches the generator's output to this value right after it
        /// starts the waveform.
        /// </summary>
        public Setting<bool> OutputEnabledSetting = NewSetting("OutputEnabled", false);
        public DoubleSetting OutputLoadSetting = NewDoubleSetting("OutputLoad", 50);
        public Setting<bool> TrackSetting = NewSetting("Track", false);
        public DoubleSetting VoltageSetting = NewDoubleSetting("Voltage", 1);
        public DoubleSetting VoltageOffsetSetting = NewDoubleSetting("VoltageOffset", 0);
        public Setting<bool> VoltageLimitStateSetting = NewSetting("VoltageLimitState", false);
        public DoubleSetting VoltageLimitHighSetting = NewDoubleSetting("VoltageLimitHigh", 5);
        public DoubleSetting VoltageLimitLowSetting = NewDoubleSetting("VoltageLimitLow", -5);
        public DoubleSetting IQDelaySetting = NewDoubleSetting("IQDelay", 0);
        public DoubleSetting PeakVoltageSetting = NewDoubleSetting("PeakVoltage", 1);

        /// <summary>
        /// The model part of the identity "maker, model".
        /// </summary>
        public string ModelNumber
        {
            get
            {
                // Example: "Maker, M123, 42, 1.0" splits into four parts, and parts[1] is " M123",
                // which Trim turns into "M123". Text with no comma, including the empty default,
                // gives a single part, so the result is an empty string.
                var parts = IdentitySetting.Value.Split(',');
                return parts.Length > 1 ? parts[1].Trim() : string.Empty;
            }
        }
    }
}
