using System;

namespace DotNumerics.LinearAlgebra.CSLapack
{
    public class DGELS
    {
        public void Run(string TRANS, int M, int N, int NRHS, ref double[] A, int offset_a, int LDA, ref double[] B, int offset_b, int LDB, ref double[] WORK, int offset_work, int LWORK, ref int INFO) => throw new NotImplementedException();
    }
}
