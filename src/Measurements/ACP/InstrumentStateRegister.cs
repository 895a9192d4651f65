/*
 * Selects none or one of sixteen numbered registers. Each member's integer equals its register
 * number, with None at zero.
 */
using System.Windows;
using System.ComponentModel;

namespace SignalStudio.Measurements.ACP
{
    /// <summary>
    /// Each Description attribute is readable by reflection through System.ComponentModel's
    /// DescriptionAttribute. Casting an int from 1 to 16 gives the matching register.
    /// </summary>
    public enum InstrumentStateRegister
    {
        [Description("None")]
        None = 0,
        [Description("Register 1")]
        Register1 = 1,
        [Description("Register 2")]
        Register2 = 2,
        [Description("Register 3")]
        Register3 = 3,
        [Description("Register 4")]
        Register4 = 4,
        [Description("Register 5")]
        Register5 = 5,
        [Description("Register 6")]
        Register6 = 6,
        [Description("Register 7")]
        Register7 = 7,
        [Description("Register 8")]
        Register8 = 8,
        [Description("Register 9")]
        Register9 = 9,
        [Description("Register 10")]
        Register10 = 10,
        [Description("Register 11")]
        Register11 = 11,
        [Description("Register 12")]
        Register12 = 12,
        [Description("Register 13")]
        Register13 = 13,
        [Description("Register 14")]
        Register14 = 14,
        [Description("Register 15")]
        Register15 = 15,
        [Description("Register 16")]
        Register16 = 16
    }
}
