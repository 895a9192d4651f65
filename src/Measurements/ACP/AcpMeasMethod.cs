/*
 * Four measurement method choices; IntegrationBW is zero, the default value.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum AcpMeasMethod
    {
        IntegrationBW,
        FilterdIBW,
        RBW,
        Fast
    }
}
