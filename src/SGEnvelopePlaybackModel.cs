/*
 * Wraps an envelope signal generator model as an exported envelope playback device. Connection
 * state is forwarded to the generator model, which is given a default identity and a driver at
 * construction. Build puts a new generator for the configured address on the connection, and
 * Connect and Disconnect act on that generator. UpdateToModel pushes settings and the driver into
 * another generator model. Couple rearranges which generator settings are visible, and
 * CanSupportRealtime depends on the model number.
 */
using SignalStudio.Hardware.EnvelopePlayback;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SignalStudio
{
    [Export(typeof(EnvelopePlaybackModel))]
    public class SGEnvelopePlaybackModel : EnvelopePlaybackModel
    {
        public override bool IsConnected
        {
            get { return this.EnvelopeSignalGeneratorModel.IsConnected; }
        }

        public override bool IsScpi
        {
            get
            {
                return true;
            }
        }

        public SGEnvelopePlaybackModel()
        {
            Name = "SignalGenerator";
            DisplayName = "Signal Generator";
            Sequence = 1;

            // Gives the identity setting its initial value before any instrument has been queried.
            EnvelopeSignalGeneratorModel.IdentitySetting.Init("Keysight, N5182B");

            EnvelopeSignalGeneratorModel.Driver = new EnvelopeSignalGenerator();
        }

        public override void UpdateToModel(InstrumentModel dest)
        {
            // Only an EnvelopeSignalGeneratorModel destination is updated; a destination of any
            // other type, or null, is ignored. Settings are copied by name into the destination's
            // fields only when the two setting lists differ, but the driver is shared in every
            // case.
            var destModel = dest as EnvelopeSignalGeneratorModel;
            if (destModel != null)
            {                    
                if (destModel.SettingList != EnvelopeSignalGeneratorModel.SettingList)
                {
                    destModel.UpdateSettingList(EnvelopeSignalGeneratorModel.SettingList);

                    var destTypeItem = TypeCache.GetItem(destModel.GetType());

                    foreach (var x in EnvelopeSignalGeneratorModel.SettingList)
                    {
                        var accessor = destTypeItem.GetFieldAccessor(x.Name);
                        accessor.SetValue(destModel, x);
                    }
                }

                destModel.Driver = EnvelopeSignalGeneratorModel.Driver;
            }
        }

        public override bool CanSupportRealtime()
        {
            // Realtime support depends only on ModelNumberInfo.IsMxgB for the current model
            // number.
            return ModelNumberInfo.IsMxgB(EnvelopeSignalGeneratorModel.ModelNumber);
        }

        public override Connection Build(Connection connection)
        {
            if (connection == null)
            {
                connection = new Connection();
            }

            // Replaces any existing Awg on the connection with a new generator at the configured
            // address.
            connection.Awg = new EnvelopeSignalGenerator(EnvelopeSignalGeneratorModel.Address);

            return connection;
        }

        public override bool Connect(Connection connection = null)
        {
            // With no connection, the wrapped model is given null. The result is its connection
            // state afterwards.
            EnvelopeSignalGeneratorModel.Connect(connection == null ? null : connection.Awg);
            return EnvelopeSignalGeneratorModel.IsConnected;
        }

        public override void Disconnect(Connection connection = null)
        {
            if (connection != null)
            {
                if (connection.Awg != null)
                {
                    connection.Awg.Close();
                }
            }

            EnvelopeSignalGeneratorModel.IsConnected = false;
        }

        public override void Couple(Setting currentSetting)
        {
            // Base coupling runs first, and the visibility assignments below come after it.
            base.Couple(currentSetting);

            var eg = EnvelopeSignalGeneratorModel;

            var nonRealtimeList = new List<Setting>()
            {
                eg.AddressSetting,
				eg.IdentitySetting,
                eg.SampleRateSetting,
                eg.FilterSetting,
                eg.TriggerSourceSetting,
                eg.TriggerDelaySetting,
                eg.TriggerSlopeSetting,
                eg.TriggerLevelSetting,
                eg.OutputEnabledSetting,
                eg.OutputLoadSetting,
                eg.TrackSetting,
                eg.VoltageSetting,
                eg.VoltageOffsetSetting,
                eg.VoltageLimitStateSetting,
                eg.VoltageLimitHighSetting,
                eg.VoltageLimitLowSetting
            };

            var realtimeList = new List<Setting>()
            {
                eg.AddressSetting,
				eg.IdentitySetting,
                eg.SampleRateSetting,
                eg.TriggerSourceSetting,
                eg.OutputEnabledSetting,
                eg.VoltageOffsetSetting,
                eg.IQDelaySetting
            };

            // The order matters. Hiding the full list first and then showing the realtime list
            // leaves the shared settings visible: address, identity, sample rate, trigger source,
            // output enabled and voltage offset. IQ delay is also visible. Filter, trigger delay,
            // slope and level, output load, track, voltage and the voltage limits stay hidden.
            // Swapping these two lines would hide the shared settings.
            nonRealtimeList.ForEach(x => x.Visible = false);
            realtimeList.ForEach(x => x.Visible = true);
            // Peak voltage is visible only while realtime is off; for example, RealtimeEnabled
            // true hides it.
            eg.PeakVoltageSetting.Visible = !RealtimeEnabled;
        }

        public override object CreateViewModel()
        {
            return new SGEnvelopePlaybackViewModel(this);
        }
    }
}
