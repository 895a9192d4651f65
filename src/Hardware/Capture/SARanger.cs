/*
 * Auto-ranges the instrument for an IQ capture. It configures IQ waveform mode, pushes the model's
 * settings, then auto-ranges over a measurement length capped at 200e3. The connection must be
 * non-null and carry an SA.
 */
using System;
using System.Linq;

namespace SignalStudio.Hardware.Capture
{
	public class SARanger : Ranger
	{

		public SARanger(SACaptureModel model) : base(model)
		{
		}

		public override void Run(Connection connection = null)
		{
			connection.SA.ConfigIQWaveform();
			CaptureModel.UpdateModelToInstrument(connection);

			// CaptureLength 1e6 gives 200000, and 5000 stays 5000. The int cast drops any
			// fraction.
			var measureTime = (int)Math.Min(CaptureModel.CaptureLength, 200e3);
			connection.SA.AutoRange(CaptureModel.SampleRate, measureTime);
		}
	}
}
