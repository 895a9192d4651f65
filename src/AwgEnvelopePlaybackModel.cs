/*
 * Lets the envelope playback framework drive an arbitrary waveform generator through its
 * EnvelopeSignalGeneratorModel member, which holds the settings, the driver and the connected
 * flag. Build creates a generator for the model's address and stores it both in the Connection and
 * as the model's Driver. Connect and Disconnect then work on that same connection.Awg. Realtime
 * play and waveform selection are not supported here. Couple decides which settings the property
 * grid shows, and UpdateToModel copies the settings and driver into another generator model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SignalStudio.Hardware.EnvelopePlayback;

namespace SignalStudio
{
	[Export(typeof(EnvelopePlaybackModel))]
	public class AwgEnvelopePlaybackModel : EnvelopePlaybackModel
	{
		/// <summary>
		/// Connection state is not stored here. It is read from the generator model, which Connect
		/// sets and Disconnect clears.
		/// </summary>
		public override bool IsConnected { get { return EnvelopeSignalGeneratorModel.IsConnected; } }
		public override bool IsScpi { get { return true; } }
		
		public AwgEnvelopePlaybackModel()
		{
			// Sequence is set to 1 here, and the generator model gets an identity and a driver at
			// construction. So a driver exists before any Build, and Build later replaces it.
			Name = "ArbitraryWaveformGenerator";
			DisplayName = "Arbitrary Waveform Generator";
			Sequence = 1;
			
			EnvelopeSignalGeneratorModel.IdentitySetting.Init("Keysight, 33522B");
			EnvelopeSignalGeneratorModel.Driver = new EnvelopeSignalGenerator();
		}
		
		public override void UpdateToModel(InstrumentModel dest)
		{
			// Any destination that is not an EnvelopeSignalGeneratorModel is ignored.
			if (dest is EnvelopeSignalGeneratorModel)
			{
				var dModel = (EnvelopeSignalGeneratorModel)dest;
				// Settings are copied only when the lists differ. After UpdateSettingList, each
				// setting is also written into the destination's field of the same name, so a
				// setting named X ends up stored in dModel's field X.
				if (dModel.SettingList != EnvelopeSignalGeneratorModel.SettingList)
				{
					dModel.UpdateSettingList(EnvelopeSignalGeneratorModel.SettingList);
					var dTypeItem = TypeCache.GetItem(dModel.GetType());
					foreach (var setting in EnvelopeSignalGeneratorModel.SettingList)
					{
						var accessor = dTypeItem.GetFieldAccessor(setting.Name);
						accessor.SetValue( dModel, setting );
					}
				}
				// The driver is shared in every case, even when the setting lists already matched.
				dModel.Driver = EnvelopeSignalGeneratorModel.Driver;
			}
		}
		
		public override bool CanSupportRealtime()
		{
			// Play and SelectWaveform below throw NotSupportedException, which matches the false
			// returned here.
			return false;
		}

		public override void Play(Connection connection)
		{
			throw new NotSupportedException();
		}
		
		public override void SelectWaveform(Connection connection, string waveformName)
		{
			throw new NotSupportedException();
		}
		
		public override Connection Build(Connection connection)
		{
			// A null connection is allowed; a fresh one is created and returned.
			if (connection == null)
				connection = new Connection();
			
			// The driver placed in the connection is also kept on the model, so UpdateToModel
			// passes on this generator.
			connection.Awg = new ArbitraryWaveformGenerator(EnvelopeSignalGeneratorModel.Address);
			EnvelopeSignalGeneratorModel.Driver = connection.Awg;
			return connection;
		}
		
		public override bool Connect(Connection connection = null)
		{
			// A null connection makes the generator model connect with a null driver argument. The
			// return value is read afterward from the model's flag.
			EnvelopeSignalGeneratorModel.Connect(connection == null ? null : connection.Awg);
			return IsConnected;
		}

		public override void Disconnect(Connection connection = null)
		{
			// The instrument is closed only when both the connection and its Awg exist. The flag
			// below is cleared either way.
			if (connection != null
				&& connection.Awg != null)
				connection.Awg.Close();
			EnvelopeSignalGeneratorModel.IsConnected = false;
		}
		
		public override void Couple(Setting currentSetting)
		{
			// The base coupling runs first, and the visibility changes below are applied on top of
			// it.
			base.Couple(currentSetting);
			var iqMod = EnvelopeSignalGeneratorModel;
			
			// IQDelaySetting appears only in the visible list, so it is always shown. Filter,
			// trigger delay, slope and level, output load, track, voltage and the voltage limits
			// appear only here, so they end up hidden.
			var notVisible = new List<Setting>(new Setting[] { 
			                                   	iqMod.AddressSetting, 
			                                   	iqMod.IdentitySetting,
			                                   	iqMod.SampleRateSetting, 
			                                   	iqMod.FilterSetting, 
			                                   	iqMod.TriggerSourceSetting,
			                                   	iqMod.TriggerDelaySetting,
			                                   	iqMod.TriggerSlopeSetting,
			                                   	iqMod.TriggerLevelSetting,
			                                   	iqMod.OutputEnabledSetting, 
			                                   	iqMod.OutputLoadSetting, 
			                                   	iqMod.TrackSetting,
			                                   	iqMod.VoltageSetting,
			                                   	iqMod.VoltageOffsetSetting,
			                                   	iqMod.VoltageLimitStateSetting,
			                                   	iqMod.VoltageLimitHighSetting,
			                                   	iqMod.VoltageLimitLowSetting,
			                                   });
			
			var visible = new List<Setting>(new Setting[] { 
			                                	iqMod.AddressSetting, 
			                                	iqMod.IdentitySetting,
			                                	iqMod.SampleRateSetting, 
			                                	iqMod.TriggerSourceSetting,
			                                	iqMod.OutputEnabledSetting, 
			                                	iqMod.VoltageOffsetSetting,
			                                	iqMod.IQDelaySetting,
			                                });
			
			// Order matters: the visible pass runs last. So settings in both lists, such as
			// address, identity, sample rate, trigger source, output enabled and voltage offset,
			// end up visible.
			notVisible.ForEach(x => x.Visible = false);
			visible.ForEach(x => x.Visible = true);
		}
		
		public override object CreateViewModel()
		{
			return new AwgEnvelopePlaybackViewModel(this);
		}
	}

}
