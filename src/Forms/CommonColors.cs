/*
 * Shares a near-white background color, 251 on each channel, as a static field.
 */
using System.Drawing;


namespace SignalStudio.Forms
{
    public class CommonColors
    {
        public static Color Background = Color.FromArgb(251, 251, 251);
    }
}
