/*
 * Adapts one signal analyzer model to the generic capture-model contract. Each capture property
 * reads and writes straight through to the wrapped SignalAnalyzerModel held in its setting. The
 * constructor attaches a driver to that model. Build puts a connection-level analyzer for the
 * configured address on a connection, and Connect probes the analyzer before the wrapped model
 * makes the real connection. UpdateToModel pushes settings and the driver into another instrument
 * model, and CreateIQCapture hands the current analyzer settings to a new WaveformCapture. The
 * class is exported through MEF under the CaptureModel contract.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
namespace SignalStudio.Hardware.Capture
{
    [Export(typeof(CaptureModel))]
    public class SACaptureModel : CaptureModel
    {
        /// <summary>
        /// Holds the wrapped analyzer model as a setting, starting with a new instance. Every
        /// forwarding property below works on whatever model this setting currently holds, so
        /// replacing the value redirects all of them at once.
        /// </summary>
        public Setting<SignalAnalyzerModel> SignalAnalyzerModelSetting = ModelBase.CreateModelSetting((SACaptureModel x) => x.SignalAnalyzerModel).Init(new SignalAnalyzerModel());

        public SignalAnalyzerModel SignalAnalyzerModel
        {
            get
            {
                return SignalAnalyzerModelSetting.Value;
            }
            set
            {
                SignalAnalyzerModelSetting.Value = value;
            }
        }

        /// <summary>
        /// Connection state lives on the wrapped model, and Connect and Disconnect update it there
        /// rather than on this object.
        /// </summary>
        public override bool IsConnected
        {
            get { return SignalAnalyzerModel.IsConnected; }
        }

        public override bool IsScpi
        {
            get
            {
                return true;
            }
        }

        public override double Frequency
        {
            get
            {
                return SignalAnalyzerModel.Frequency;
            }
            set
            {
                SignalAnalyzerModel.Frequency = value;
            }
        }

        public override long CaptureLength
        {
            get
            {
                return SignalAnalyzerModel.CaptureLength;
            }
            set
            {
                // The analyzer model stores an int, so the long is narrowed by an unchecked cast.
                // A length outside the int range does not read back unchanged.
                SignalAnalyzerModel.CaptureLength = (int)value;
            }
        }

        public override int RefPower
        {
            get
            {
                return SignalAnalyzerModel.RefPower;
            }
            set
            {
                SignalAnalyzerModel.RefPower = value;
            }
        }

        public override AutoManual RefPowerMode
        {
            get
            {
                return SignalAnalyzerModel.RefPowerMode;
            }
            set
            {
                SignalAnalyzerModel.RefPowerMode = value;
            }
        }

        public override double SampleRate
        {
            get
            {
                return SignalAnalyzerModel.SampleRate;
            }
            set
            {
                SignalAnalyzerModel.SampleRate = value;
            }
        }

        public override SATriggerSource TriggerSource
        {
            get
            {
                return SignalAnalyzerModel.TriggerSource;
            }
            set
            {
                SignalAnalyzerModel.TriggerSource = value;
            }
        }

        public override double TriggerDelay
        {
            get
            {
                return SignalAnalyzerModel.TriggerDelay;
            }
            set
            {
                SignalAnalyzerModel.TriggerDelay = value;
            }
        }

        public override string Address
        {
            get
            {
                return SignalAnalyzerModel.Address;
            }
            set
            {
                SignalAnalyzerModel.Address = value;
            }
        }

        public override bool MirrorSpectrumEnabled
        {
            get
            {
                return SignalAnalyzerModel.MirrorSpectrumEnabled;
            }
            set
            {
                SignalAnalyzerModel.MirrorSpectrumEnabled = value;
            }
        }

        public SACaptureModel()
        {
            // Sets the identity shown in the hardware list. It also gives the wrapped model a
            // driver before any connection exists, and UpdateToModel later shares that driver with
            // other models.
            DisplayName = "RF Signal Analyzer";
            Name = "RFSignalAnalyzer";
            Sequence = 0;

            SignalAnalyzerModel.Driver = new SignalAnalyzer();
        }

        public override IEnumerable<InstrumentModel> SubModels()
        {
            // The wrapped analyzer is the only sub-model.
            yield return SignalAnalyzerModel;
        }

        protected override void InitializeEngines()
        {
            // Registers an SARanger, bound to this capture model, under the Ranger engine type.
            AddEngine(typeof(Ranger), new SARanger(this));
        }

        public override void Couple(Setting currentSetting)
        {
            SignalAnalyzerModel.Couple(currentSetting);
        }

        public override bool Connect(Connection connection = null)
        {
            // Uses the analyzer on the supplied connection when there is one. Otherwise it opens a
            // temporary analyzer at the configured address, so the probe works whether or not
            // Build ran first.
            using (var sa = connection == null || connection.SA == null ? new SignalAnalyzer(SignalAnalyzerModel.Address) : connection.SA)
            {
                try
                {
                    // An analyzer left armed and waiting for a trigger gets a logged warning and
                    // is switched to immediate triggering, so it is no longer held waiting.
                    if (sa.IsWaitingForTrigger())
                    {
                        this.Get<Log>().Warning("Signal analyzer {0} is waiting for trigger.", sa.Address);
                        sa.TriggerSource = SATriggerSource.Immediate;
                    }
                }
                catch
                {
                    // If the waiting-for-trigger query or the trigger change throws, the
                    // instrument is reset with the standard SCPI *RST command instead.
                    sa.Send("*RST");
                }
            }


            // The wrapped model makes the actual connection, and it gets null when no connection
            // was passed. The result is whatever connection state the wrapped model reports
            // afterwards.
            SignalAnalyzerModel.Connect(connection == null ? null : connection.SA);
            return SignalAnalyzerModel.IsConnected;
        }

        public override void Disconnect(Connection connection = null)
        {
            if (connection != null)
            {
                if (connection.SA != null)
                {
                    connection.SA.Close();
                }
            }

            // The flag is cleared even when there was no connection or analyzer to close.
            SignalAnalyzerModel.IsConnected = false;
        }

        public override Connection Build(Connection connection)
        {
            if (connection == null)
            {
                connection = new Connection();
            }
           
            // A new analyzer is always created, replacing any SA already on a passed-in
            // connection. It is wired to the application's log.
            connection.SA = new SignalAnalyzer(SignalAnalyzerModel.Address);
            connection.SA.Log = SignalAnalyzerModel.Ancestor<ApplicationBase>().Log;                           

            return connection;
        }

        public override WaveformCapture CreateIQCapture()
        {
            // Passes the analyzer's frequency, trigger source and delay, sample rate,
            // reference-power mode and level, capture length, mirror and fast-capture flags, and
            // trigger level as they stand at call time.
            return new WaveformCapture(this.Ancestor<ApplicationBase>(), SignalAnalyzerModel.Frequency, SignalAnalyzerModel.TriggerSource, SignalAnalyzerModel.TriggerDelay, SignalAnalyzerModel.SampleRate, SignalAnalyzerModel.RefPowerMode, SignalAnalyzerModel.RefPower, SignalAnalyzerModel.CaptureLength, SignalAnalyzerModel.MirrorSpectrumEnabled,SignalAnalyzerModel.FastCaptureEnabled,SignalAnalyzerModel.TriggerLevel);
        }

        public override object CreateViewModel()
        {
            return new SACaptureViewModel(this, this.Ancestor<ApplicationBase>().MatlabModel);
        }

        public override void UpdateModelToInstrument(Connection connection)
        {            
            // Requires a connection whose SA has been set, for example by Build.
            connection.SA.UpdateModelToInstrument(SignalAnalyzerModel);
        }

        public override void UpdateToModel(InstrumentModel destModel)
        {
            DoUpdateToModel(SignalAnalyzerModel, destModel);
        }

        /// <summary>
        /// Copies the source model's settings into destModel and makes both share one driver. A
        /// null destination does nothing. When both already use the same setting list, the copy is
        /// skipped but the driver is still shared. Otherwise the destination's list is updated
        /// first. Then each setting is written into the destination field of the same name through
        /// the cached type accessors, and fields whose accessor has no setter are left unchanged.
        /// </summary>
        static void DoUpdateToModel(InstrumentModel currentModel, InstrumentModel destModel)
        {
            if (destModel != null)
            {
                if (destModel.SettingList != currentModel.SettingList)
                {
                    destModel.UpdateSettingList(currentModel.SettingList);

                    var destTypeItem = TypeCache.GetItem(destModel.GetType());

                    foreach (var x in currentModel.SettingList)
                    {
                        var accessor = destTypeItem.GetFieldAccessor(x.Name);
                        if (accessor.SetValue != null)
                        {
                            accessor.SetValue(destModel, x);
                        }                        
                    }
                }

                destModel.Driver = currentModel.Driver;
            }
        }

        public override void RunAcp(Acp acp)
        {
            SignalAnalyzerModel.Driver.Send("");
        }
    }
}
