/*
 * Two averaging choices, Exp and Repeat; Exp is the default zero.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum AverageMode
    {
        Exp,
        Repeat
    }
}
