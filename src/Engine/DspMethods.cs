using System;

namespace SignalStudio.Engine
{
    public static class DspMethods
    {
        public static void Resample(Complex[] src, Complex[] dst, double normalizedBandwidth) => throw new NotImplementedException();

        public static void ResampleMarkers(byte[] src, byte[] dst) => throw new NotImplementedException();
    }
}
