using System;

namespace SignalStudio.Engine
{
    public static class Remez
    {
        public static void remez(double[] h, int numtaps, int numband, double[] bands, double[] des, double[] weight, int type) => throw new NotImplementedException();
    }
}
