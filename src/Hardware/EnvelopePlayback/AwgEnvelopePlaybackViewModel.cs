/*
 * The view model for the envelope playback panel. It only passes the model to HardwareViewModel.
 */
using SignalStudio.Controls;
using SignalStudio.Framework;
using SignalStudio.Framework.Results;
using System.Security.Cryptography.X509Certificates;

namespace SignalStudio.Hardware.EnvelopePlayback
{
	public class AwgEnvelopePlaybackViewModel : HardwareViewModel
	{
		public AwgEnvelopePlaybackViewModel(EnvelopePlaybackModel model)
			: base(model)
		{
		}
	}
}
