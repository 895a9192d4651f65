/*
 * Four center and edge pairings, numbered 0 to 3 in declared order.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum OffsetFreqDefine
    {
        CenterToCenter,
        CenterToEdge,
        EdgeToCenter,
        EdgeToEdge
    }
}
