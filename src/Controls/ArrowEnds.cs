/*
 * Bit flags for arrow ends; Both equals 3, setting Start and End.
 */
using System;

namespace SignalStudio.Controls 
{
    [Flags]
    public enum ArrowEnds 
    {
        None = 0,
        Start = 1,
        End = 2,
        Both = Start + End
    }
}
