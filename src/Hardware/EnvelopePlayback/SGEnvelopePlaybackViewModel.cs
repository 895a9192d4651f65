/*
 * View model for the envelope playback panel; all its behavior comes from HardwareViewModel, given
 * the playback model.
 */
using System.ComponentModel.Composition;
using SignalStudio.Converters;

namespace SignalStudio.Hardware.EnvelopePlayback
{
    public class SGEnvelopePlaybackViewModel : HardwareViewModel
    {        
        public SGEnvelopePlaybackViewModel(EnvelopePlaybackModel model)
            : base(model)
        {
        }
    }
}
