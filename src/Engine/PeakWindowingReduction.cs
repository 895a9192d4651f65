using System;

namespace SignalStudio.Engine
{
    public partial class PeakWindowingCore
    {
        private static unsafe void Reduing_PAPR(double* dataI, double* dataQ, byte[] rfblank, int lengthFrame, int max_N, double Beta, double threshold_dB, int max_iter, double* dataAbs, double* winfucAns, double* c0, double* w, double* w1, double* lchange, double* tempdataIn_I2, int* Count1, int* T, int* Loc) => throw new NotImplementedException();
    }
}
