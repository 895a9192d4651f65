/*
 * Auto is explicitly zero, so default-initialized values mean Auto.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum ParameterAutoManual
    {
        Auto = 0,
        Manual
    }
}
