/*
 * Exposes the Win32 OutputDebugString call, which sends text to an attached debugger.
 */
using System;
using System.Runtime.InteropServices;

namespace SignalStudio
{
    public class WinDebug
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(String message);
    }
}
