// Stand-in for the arbitrary waveform generator and the envelope generator the program drives
// over SCPI: they identify themselves and keep the common state (error queue); the drivers send
// them nothing else yet.
namespace Instruments
{
    public class WaveformGeneratorDevice : ScpiDevice
    {
        public WaveformGeneratorDevice(string model)
            : base(model, "1.00", string.Empty)
        {
        }

        protected override void Reset()
        {
        }
    }
}
