/*
 * Two density units; dBmPerHz is zero, so it is the default.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum PSDRefUnit
    {
        dBmPerHz,
        dBmPerMHz
    }
}
