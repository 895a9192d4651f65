/*
 * On is zero and Off is one, so default values mean On.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum ParameterOnOff
    {
        On = 0,
        Off = 1
    }
}
