/*
 * Two filter bandwidth settings; DB3 is explicitly zero and DB6 is one.
 */
namespace SignalStudio.Measurements.ACP
{
    public enum FilterBWSetting
    {
        DB3 = 0,
        DB6
    }
}
