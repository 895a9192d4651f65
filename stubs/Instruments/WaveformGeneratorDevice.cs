// Stand-in for the arbitrary waveform generator and the envelope generator the program drives
// over SCPI: they identify themselves, keep the common state (error queue), and play an
// arbitrary waveform by name at their output.
namespace Instruments
{
    /// <summary>
    /// The output plays the selected arbitrary waveform once the function is ARB; the function
    /// cannot be ARB before a waveform is selected.
    /// </summary>
    public class WaveformGeneratorDevice : ScpiDevice
    {
        private string function, arbitrary;
        private bool outputOn;

        public WaveformGeneratorDevice(string model)
            : base(model, "1.00", string.Empty)
        {
            Reset();
            Text("[:SOURce]:FUNCtion[:SHAPe]", () => function, v => Function(v));
            Text("[:SOURce]:FUNCtion[:SHAPe]:ARBitrary", () => "\"" + arbitrary + "\"", v => arbitrary = v);
            Switch(":OUTPut[:STATe]", () => outputOn, v => outputOn = v);
        }

        protected override void Reset()
        {
            function = "SIN";
            arbitrary = string.Empty;
            outputOn = false;
        }

        private void Function(string value)
        {
            var choice = Choose(value, "SINusoid", "SQUare", "DC", "ARBitrary");
            if (choice == "ARBITRARY" && arbitrary.Length == 0)
            {
                throw new ScpiException(-221, "Settings conflict;no arbitrary waveform selected");
            }

            function = choice.Substring(0, 3);
        }
    }
}
