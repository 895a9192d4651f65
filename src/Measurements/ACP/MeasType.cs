/*
 * Two reference choices; TotalPowerRef is zero, the default value.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum MeasType
    {
        TotalPowerRef,
        PSDRef
    }
}
