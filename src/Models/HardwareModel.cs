using System;
using System.Collections.Generic;

namespace SignalStudio
{
    /// <summary>
    /// One piece of hardware the application drives: its settings, the instrument models inside
    /// it, and how it connects. It couples the settings of the models inside it.
    /// </summary>
    public abstract class HardwareModel : ModelBase
    {
        private readonly Dictionary<Type, EngineBase> engines = new Dictionary<Type, EngineBase>();
        private bool enginesInitialized;

        public abstract bool IsConnected { get; }

        public abstract bool IsScpi { get; }

        protected override bool CouplesSubModels => true;

        public virtual IEnumerable<InstrumentModel> SubModels()
        {
            yield break;
        }

        public abstract bool Connect(Connection connection = null);

        public abstract void Disconnect(Connection connection = null);

        public abstract Connection Build(Connection connection = null);

        public virtual void UpdateModelToInstrument(Connection connection)
        {
        }

        /// <summary>
        /// Hands this model's instrument settings and driver to another instrument model.
        /// </summary>
        public abstract void UpdateToModel(InstrumentModel dest);

        public abstract object CreateViewModel();

        /// <summary>
        /// Called once connected: the local settings remember the addresses of this model's
        /// instruments, and the program starts with them next time.
        /// </summary>
        public void UpdateLocalSettings()
        {
            var localSettings = Get<LocalSettings>();
            if (localSettings != null)
            {
                localSettings.StoreAddresses(this);
                localSettings.Save();
            }
        }

        protected virtual void InitializeEngines()
        {
        }

        protected void AddEngine(Type type, EngineBase engine)
        {
            engines[type] = engine;
        }

        /// <summary>
        /// The engine registered under type, or null.
        /// </summary>
        protected EngineBase GetEngine(Type type)
        {
            if (!enginesInitialized)
            {
                enginesInitialized = true;
                InitializeEngines();
            }

            EngineBase engine;
            return engines.TryGetValue(type, out engine) ? engine : null;
        }
    }

    public abstract class CaptureModel : HardwareModel
    {
        public abstract double Frequency { get; set; }

        public abstract long CaptureLength { get; set; }

        public abstract int RefPower { get; set; }

        public abstract AutoManual RefPowerMode { get; set; }

        public abstract double SampleRate { get; set; }

        public abstract SATriggerSource TriggerSource { get; set; }

        public abstract double TriggerDelay { get; set; }

        public abstract string Address { get; set; }

        public abstract bool MirrorSpectrumEnabled { get; set; }

        public abstract WaveformCapture CreateIQCapture();

        public virtual void RunAcp(Acp acp)
        {
        }

        /// <summary>
        /// Connects, ranges, and captures CaptureLength samples, on a connection of its own.
        /// </summary>
        public Complex[] Capture()
        {
            using (var connection = Build())
            {
                Connect(connection);
                GetEngine(typeof(Ranger))?.Run(connection);
                var capture = CreateIQCapture();
                capture.Run(connection);
                return capture.Output;
            }
        }
    }

    public abstract class PlaybackModel : HardwareModel
    {
        public Setting<bool> MirrorSpectrumEnabledSetting = NewSetting("MirrorSpectrumEnabled", false);
        public Setting<bool> MultiChannelEnabledSetting = NewHiddenSetting("MultiChannelEnabled", false);
        public Setting<int> NumberOfChannelsSetting = NewHiddenSetting("NumberOfChannels", 1);
        public Setting<int> ChannelIndexSetting = NewHiddenSetting("ChannelIndex", 0);
        public Setting<CalibrationModel> CalibrationModelSetting = NewHiddenSetting("CalibrationModel", new CalibrationModel());

        public bool MirrorSpectrumEnabled => MirrorSpectrumEnabledSetting.Value;

        /// <summary>
        /// Whether this generator is one channel of several, each in its own slot of
        /// Connection.SGArray.
        /// </summary>
        public bool MultiChannelEnabled => MultiChannelEnabledSetting.Value;

        public int NumberOfChannels => NumberOfChannelsSetting.Value;

        public int ChannelIndex => ChannelIndexSetting.Value;

        public CalibrationModel CalibrationModel => CalibrationModelSetting.Value;

        public abstract double Frequency { get; set; }

        public abstract DoubleSetting GetFrequencySetting();

        public abstract double Amplitude { get; set; }

        public abstract double SampleClock { get; set; }

        public abstract bool RFOutputEnabled { get; set; }

        public abstract bool AlcEnabled { get; set; }

        public abstract bool DCCalibrationEnabled { get; set; }

        public abstract string Address { get; }

        public abstract bool CanSupportEnvelopeTracking();

        public abstract bool CanSupportRealtime();

        public abstract bool CanSupportBurstShapeMasking();

        public abstract void SelectWaveform(Connection connection, string waveformName);

        public abstract IQDownloader CreateDownloader();

        public abstract void Prepare(Connection connection);

        public abstract bool Download(Complex[] iqWaveform, string instrumentFileName);

        public abstract bool Download(string pcFileName, string instrumentFileName);

        public abstract bool Play(Connection connection, double rms);

        public abstract void SendAmplitude(Connection connection);

        public abstract string GetExtOptions();
    }

    public abstract class EnvelopePlaybackModel : HardwareModel
    {
        public Setting<EnvelopeSignalGeneratorModel> EnvelopeSignalGeneratorModelSetting = NewSetting("EnvelopeSignalGeneratorModel", new EnvelopeSignalGeneratorModel());
        public Setting<bool> RealtimeEnabledSetting = NewSetting("RealtimeEnabled", false);

        public EnvelopeSignalGeneratorModel EnvelopeSignalGeneratorModel => EnvelopeSignalGeneratorModelSetting.Value;

        public bool RealtimeEnabled => RealtimeEnabledSetting.Value;

        public override IEnumerable<InstrumentModel> SubModels()
        {
            yield return EnvelopeSignalGeneratorModel;
        }

        public virtual bool CanSupportRealtime() => false;

        /// <summary>
        /// The connection's envelope generator plays its selected waveform; its output is switched
        /// as the model's OutputEnabled says.
        /// </summary>
        public virtual void Play(Connection connection)
        {
            connection.Awg.PlayArbitrary();
            connection.Awg.OutputEnabled = EnvelopeSignalGeneratorModel.OutputEnabledSetting.Value;
        }

        public virtual void SelectWaveform(Connection connection, string waveformName)
        {
            connection.Awg.SelectWaveform(waveformName);
        }
    }

    /// <summary>
    /// Sets the reference level of a capture model's instrument for what it is about to capture.
    /// </summary>
    public abstract class Ranger : EngineBase
    {
        protected Ranger(CaptureModel model)
            : base(model)
        {
            CaptureModel = model;
        }

        public CaptureModel CaptureModel { get; private set; }
    }
}
