/*
 * Exposes one RF signal generator as a playback instrument, exported through MEF as a
 * PlaybackModel. Frequency, amplitude, sample clock and the output flags forward to a
 * SignalGeneratorModel held in a setting created in the constructor. Build creates the connection
 * objects, and GetSG picks this channel's generator from a connection. The Connect, Download, Play
 * and SendAmplitude paths use that pair. Downloads build their own connection and verify the
 * transfer with CheckError, which logs problems as warnings rather than failing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Expressions;

namespace SignalStudio.Hardware.Playback
{
    [Export(typeof(PlaybackModel))]
    public class SGPlaybackModel : PlaybackModel
    {
        // Model
        public Setting<SignalGeneratorModel> SignalGeneratorModelSetting;

        public SignalGeneratorModel SignalGeneratorModel
        {
            get { return SignalGeneratorModelSetting.Value; }
            set { SignalGeneratorModelSetting.Value = value; }
        }

        public override bool IsConnected
        {
            get { return SignalGeneratorModel.IsConnected; }
        }

        public override bool IsScpi
        {
            get { return true; }
        }

        public override double Frequency
        {
            get { return SignalGeneratorModel.Frequency; }
            set { SignalGeneratorModel.Frequency = value; }
        }

        public override DoubleSetting GetFrequencySetting()
        {
            return SignalGeneratorModel.FrequencySetting;
        }

        public override double Amplitude
        {
            get { return SignalGeneratorModel.Amplitude; }
            set { SignalGeneratorModel.Amplitude = value; }
        }

        public override double SampleClock
        {
            get { return SignalGeneratorModel.SampleClock; }
            set { SignalGeneratorModel.SampleClock = value; }
        }

        public override bool RFOutputEnabled
        {
            get { return SignalGeneratorModel.RFOutputEnabled; }
            set { SignalGeneratorModel.RFOutputEnabled = value; }
        }

        public override bool AlcEnabled
        {
            get { return SignalGeneratorModel.AlcEnabled; }
            set { SignalGeneratorModel.AlcEnabled = value; }
        }

        public override bool DCCalibrationEnabled
        {
            get { return SignalGeneratorModel.DCCalibrationEnabled; }
            set { SignalGeneratorModel.DCCalibrationEnabled = value; }
        }

        public SGPlaybackModel()
        {
            // Builds the expression x => x.SignalGeneratorModel from the property's getter, hands
            // it to CreateModelSetting, then initialises the setting with a fresh
            // SignalGeneratorModel.
            var p = Expression.Parameter(typeof(SGPlaybackModel), "x");
            SignalGeneratorModelSetting = CreateModelSetting(Expression.Lambda<Func<SGPlaybackModel, SignalGeneratorModel>>(Expression.Property(p, typeof(SGPlaybackModel).GetMethod("get_SignalGeneratorModel")), p)).Init(new SignalGeneratorModel());

            Name = "RFSignalGenerator";
            DisplayName = "RF Signal Generator";

            Sequence = 0;
        }

        // Model base

        public override bool CanSupportEnvelopeTracking()
        {
            return true;
        }

        public override bool CanSupportRealtime()
        {
            return true;
        }

        public override bool CanSupportBurstShapeMasking()
        {
            return true;
        }

        public override IEnumerable<InstrumentModel> SubModels()
        {
            // Yields only the generator model; GetExtOptions relies on it being first.
            yield return SignalGeneratorModel;
        }

        public override void Couple(Setting currentSetting)
        {
            // Coupling is applied to the base model first, then to the generator model.
            base.Couple(currentSetting);

            SignalGeneratorModel.Couple(currentSetting);
        }

        // Instrument

        public override bool Connect(Connection connection = null)
        {
            // Connects with the generator that GetSG picks from the given connection, which is
            // null when no connection is passed.
            SignalGeneratorModel.Connect(GetSG(connection));

            if (IsConnected)
            {
                // After a successful connection, the option list handed to CheckAny depends on the
                // model number; models matching none of these tests are not checked.
                var hr = SignalGeneratorModel.Driver.HardwareResource;

                if (ModelNumberInfo.IsEsgPsg(hr.ModelNumber))
                {
                    hr.CheckAny("601,602", true);
                }

                if (ModelNumberInfo.IsMxgA(hr.ModelNumber))
                {
                    hr.CheckAny("652,654", true);
                }

                if ("N5172B" == hr.ModelNumber)
                {
                    hr.CheckAny("653,655", true);
                }

                if ("N5182B" == hr.ModelNumber)
                {
                    hr.CheckAny("656,657", true);
                }
            }

            return IsConnected;
        }

        public override void Disconnect(Connection connection = null)
        {
            // GetSG returns null for a null connection, so nothing is closed then; the sub-model
            // is marked disconnected either way.
            var sg = GetSG(connection);

            if (sg != null)
            {
                sg.Close();
            }

            SignalGeneratorModel.IsConnected = false;
        }

        public override void UpdateToModel(InstrumentModel dest)
        {
            // Only RFSignalGeneratorModel targets are updated; other destinations are ignored.
            var sgDest = dest as RFSignalGeneratorModel;

            if (sgDest != null)
            {
                // Settings are copied only when the target's list differs from this model's or its
                // configuration type is not RFSignalGenerator. Each setting is then assigned to
                // the target field of the same name, found through TypeCache.
                if (sgDest.SettingList != SignalGeneratorModel.SettingList || sgDest.ConfigurationType != "RFSignalGenerator")
                {
                    sgDest.ConfigurationType = "RFSignalGenerator";

                    sgDest.UpdateSettingList(SignalGeneratorModel.SettingList);

                    var typeItem = TypeCache.GetItem(sgDest.GetType());

                    foreach (var setting in SignalGeneratorModel.SettingList)
                    {
                        var accessor = typeItem.GetFieldAccessor(setting.Name);

                        accessor.SetValue(sgDest, setting);
                    }
                }

                // The driver is assigned on every call, even when the settings already match.
                sgDest.Driver = SignalGeneratorModel.Driver;
            }
        }

        public override object CreateViewModel()
        {
            return new PlaybackViewModel(this);
        }

        public override Connection Build(Connection connection = null)
        {
            if (connection == null)
            {
                connection = new Connection();
            }

            if (MultiChannelEnabled)
            {
                // In multi-channel mode the array is sized by NumberOfChannels only when absent,
                // so models sharing one connection each fill their own slot; e.g. with 2 channels,
                // channel 1 fills SGArray[1].
                if (connection.SGArray == null)
                {
                    connection.SGArray = new SignalGenerator[NumberOfChannels];
                }

                connection.SGArray[ChannelIndex] = new SignalGenerator(SignalGeneratorModel.Address);
            }
            else
            {
                connection.SG = new SignalGenerator(SignalGeneratorModel.Address);
            }

            return connection;
        }

        public override void SelectWaveform(Connection connection, string waveformName)
        {
            var sg = GetSG(connection);

            sg.SelectWaveform(waveformName);
        }

        public override IQDownloader CreateDownloader()
        {
            // Passes GetSG as a delegate, so the downloader resolves the same per-channel
            // generator.
            return new SGDownloader(this.Get<ExportServiceBase>(), MirrorSpectrumEnabled, GetSG);
        }

        public override void Prepare(Connection connection)
        {
        }

        public override void UpdateModelToInstrument(Connection connection)
        {
            GetSG(connection).UpdateModelToInstrument(SignalGeneratorModel);
        }

        /// <summary>
        /// Uses its own connection, disposed at the end. It clears status, sets marker routing,
        /// downloads, verifies the transfer, and pushes the model settings. It then enables the
        /// ARB, power search reference and RF output, and returns whether the ARB reads back as on.
        /// </summary>
        public override bool Download(Complex[] iqWaveform, string instrumentFileName)
        {
            var result = false;

            using (var connection = Build())
            {
                var sg = GetSG(connection);

                // *CLS clears the status and error queue, so CheckError reports only errors raised
                // by this transfer.
                sg.Send("*CLS");

                sg.MarkerRoutingAlcHold = SignalGeneratorModel.MarkerRoutingAlcHold;
                sg.MarkerRoutingPulse = SignalGeneratorModel.MarkerRoutingPulse;

                sg.Download(iqWaveform, instrumentFileName, true);

                CheckError(sg, instrumentFileName);

                UpdateModelToInstrument(connection);

                sg.ArbEnabled = true;
                sg.PowerSearchReference = SignalGeneratorModel.PowerSearchReference;
                sg.RFOutputEnabled = SignalGeneratorModel.RFOutputEnabled;

                result = sg.ArbEnabled;
            }

            return result;
        }

        /// <summary>
        /// Unlike the array overload, this pushes model settings before the file transfer and runs
        /// the work inside a BeginEdit scope.
        /// </summary>
        public override bool Download(string pcFileName, string instrumentFileName)
        {
            if (pcFileName == null)
            {
                throw new ArgumentNullException("pcFileName");
            }

            if (instrumentFileName == null)
            {
                throw new ArgumentNullException("instrumentFileName");
            }

            var result = false;

            using (var transation = BeginEdit())
            {
                using (var connection = Build())
                {
                    var sg = GetSG(connection);

                    sg.Send("*CLS");

                    UpdateModelToInstrument(connection);

                    var fileDownloader = new FileDownloader();

                    var downloadItem = new DownloadItem(StorageUnit.SWFM1, pcFileName);

                    downloadItem.SelectedAfterDownload = true;

                    // A name without a colon gets the SWFM1: storage prefix, so tone becomes
                    // SWFM1:tone; a name that already holds a colon is kept.
                    var fullInstrumentFileName = instrumentFileName.IndexOf(":") >= 0
                        ? instrumentFileName : string.Format("SWFM1:{0}", instrumentFileName);

                    downloadItem.InstrumentFileName = fullInstrumentFileName;

                    fileDownloader.Download(sg, downloadItem);

                    CheckError(sg, fullInstrumentFileName);

                    // Sets a marker on the downloaded file with fixed arguments before the ARB is
                    // switched on.
                    sg.SetMarker(fullInstrumentFileName, 1, 1, 20);

                    sg.ArbEnabled = true;
                    sg.RFOutputEnabled = SignalGeneratorModel.RFOutputEnabled;

                    // Returns whether the ARB reads back as on.
                    result = sg.ArbEnabled;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for a null connection. Otherwise it returns the array slot at ChannelIndex
        /// in multi-channel mode, else the single generator. Callers need Build to have filled the
        /// matching slot.
        /// </summary>
        private SignalGenerator GetSG(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return MultiChannelEnabled ? connection.SGArray[ChannelIndex] : connection.SG;
        }

        private void CheckError(SignalGenerator sg, string instrumentFileName)
        {
            // The owning application supplies the log for both warnings.
            var application = this.Ancestor<ApplicationBase>();

            // The instrument may report the name with or without a storage prefix, so the suffix
            // match runs both ways, ignoring case: "SWFM1:tone" matches "tone". An empty name
            // matches nothing. Problems are only logged as warnings.
            var checkFileName = sg.Query(":RADio:ARB:WAVeform?").Trim('\"');

            if (checkFileName.Length == 0
                || (!checkFileName.EndsWith(instrumentFileName, StringComparison.OrdinalIgnoreCase)
                && !instrumentFileName.EndsWith(checkFileName, StringComparison.OrdinalIgnoreCase)))
            {
                application.Log.Warning("Failed to transfer IQ waveform to the signal generator.");
            }

            // Whatever the name check found, any entries in the generator's error queue are logged
            // as one warning.
            var sgErrors = sg.CheckErrorQueue();

            if (sgErrors.Length > 0)
            {
                application.Log.Warning(sgErrors);
            }
        }

        public override bool Play(Connection connection, double rms)
        {
            // GetSG picks this channel's generator in multi-channel mode, as the other paths do.
            var sg = GetSG(connection);

            sg.Send("*CLS");

            // Realtime mode is turned off before the settings are pushed and the ARB is enabled.
            sg.RealtimeApplicationEnabled = false;

            UpdateModelToInstrument(connection);

            // With ALC off, the ALC search mode is set, and *OPC? blocks until the instrument has
            // finished before the ARB is enabled.
            if (!SignalGeneratorModel.AlcEnabled)
            {
                sg.Send(":SOURce:POWer:ALC:SEARch 1");
                sg.Query("*OPC?");
            }

            sg.ArbEnabled = true;

            // If the ARB does not turn on, the error queue is read. An entry starting with +703,
            // is replaced with a message about settings and licenses, and any other is thrown as
            // is.
            if (!sg.ArbEnabled)
            {
                var error = sg.CheckErrorQueue();

                var message = error.StartsWith("+703,", StringComparison.Ordinal) ? "Failed to play the waveform. Please check signal generator settings and licenses." : error;

                throw new InvalidInstrumentException(message);
            }

            sg.RFOutputEnabled = SignalGeneratorModel.RFOutputEnabled;

            // A single power search runs only after RF output is set and only with ALC off; DC
            // calibration follows when enabled.
            if (!SignalGeneratorModel.AlcEnabled)
            {
                sg.DoPowerSearchOnce();
            }

            if (SignalGeneratorModel.DCCalibrationEnabled)
            {
                sg.ExecuteDCCalibration();
            }

            return sg.ArbEnabled;
        }

        public override void SendAmplitude(Connection connection)
        {
            GetSG(connection).Amplitude = SignalGeneratorModel.Amplitude;
        }

        public override string Address
        {
            get { return SignalGeneratorModel.Address; }
        }

        public override string GetExtOptions()
        {
            // Uses the first sub-model's driver, refreshing its connection when it is not
            // connected, before reading ExtOptions.
            var instrument = SubModels().ToArray()[0].Driver;

            if (!instrument.HardwareResource.Connected)
            {
                instrument.HardwareResource.UpdateConnection(instrument);
            }

            return instrument.HardwareResource.ExtOptions;
        }
    }
}
