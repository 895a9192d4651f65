/*
 * Three application types; LTE_FDD is zero, the default value.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum SAppType 
    {
        LTE_FDD,
        LTE_TDD,
        WLAN
    }
}
