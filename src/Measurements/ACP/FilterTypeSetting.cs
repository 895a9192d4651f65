/*
 * Two filter types; Gaussian is zero and therefore the default.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum FilterTypeSetting
    {
        Gaussian,
        Flattop
    }
}
