/*
 * Two carrier offset choices; IntegBW holds zero, the default value.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum CarrierOffsetMethod
    {
        IntegBW,
        RrcWeighted
    }
}
