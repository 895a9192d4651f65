/*
 * Side selection where Both sits at 1, between Neg and Pos.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum OffsetSide
    {
        Neg,
        Both,
        Pos
    }
}
