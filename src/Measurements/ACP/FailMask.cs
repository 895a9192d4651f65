/*
 * Four fail mask choices in declared order, numbered 0 to 3.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum FailMask
    {
        Absolute,
        Relative,
        Abs_AND_Rel,
        Abs_OR_Rel
    }
}
