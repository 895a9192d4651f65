/*
 * Single-method contract taking a count, an array, an offset and an increment, and returning a
 * double.
 */
namespace DotNumerics.LinearAlgebra.CSLapack
{
    public interface IDNRM2
    {
        double Run(int N, double[] X, int offset_x, int INCX);
    }
}
