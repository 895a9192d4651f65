/*
 * Fits polynomials to sample points by least squares and evaluates them. PolyDataFit builds a
 * power matrix in column-major order and solves it with one shared DotNumerics DGELS instance, the
 * LAPACK least-squares solver based on QR, for double or float samples. Polyfit solves the same
 * problem through a Math.NET QR factorization. Polyval evaluates coefficients stored lowest power
 * first, and PolyfitVal chains the two.
 */
using System;
using System.Linq;

namespace SignalStudio.Engine
{
    public class Numerics
    {
        
        /// <summary>
        /// Computes polynomial fit.
        /// </summary>
        /// <param name="polyCoef">[out]computed polynomial coefficients. array size of "order + 1".</param>
        /// <param name="nOrder">[in]polynomial order</param>
        /// <param name="xData">[in] x data</param>
        /// <param name="yData">[in] y data</param>
        /// <param name="nArrSize">[in]xData and yData array size</param>
        /// <returns>true on success</returns>
        public static bool PolyDataFit(out double[] polyCoef, int nOrder, double[] xData, double[] yData, int nArrSize)
        {
            // Order 0 is rejected, so the fit is at least linear. A null array and arrays of
            // unequal length both throw ArgumentNullException. Only the first nArrSize points are
            // used.
            if (nOrder < 1 || nArrSize < 1)
                throw new ArgumentOutOfRangeException();
            if (xData == null || yData == null || xData.Length != yData.Length)
                throw new ArgumentNullException();


            // m is the work length passed to DGELS: nArrSize 10 with nOrder 2 gives m 13 and n 3
            // coefficients.
            int m = nArrSize + nOrder + 1;
            int n = nOrder + 1;
            polyCoef = new double[n];


            // gMatrix holds n columns of nArrSize rows each, column after column as LAPACK
            // expects. gVector holds y on input and the coefficients in its first n entries on
            // output.
            double[] gMatrix = new double[n * nArrSize];
            double[] gVector = new double[nArrSize];
            double[] gWork = new double[m];
            if (gMatrix == null || gVector == null || gWork == null)
                throw new OutOfMemoryException();
            double[] pMat = gMatrix;
            double[] pCol, pData;

            // Column i holds x to the power i, built by multiplying the previous column by x: at
            // order 3, x = 2 gives the row 1, 2, 4, 8.
            for (int i = 0; i < (n); i++)
            {
                pData = xData;

                for (int j = 0; j < nArrSize; j++)
                {
                    if (i == 0)
                        pMat[j] = 1.0;
                    else
                        pMat[i * nArrSize + j] = gMatrix[(i - 1) * nArrSize + j] * pData[j];
                }
            }

            pCol = gVector;
            pData = yData;
            for (int i = 0; i < nArrSize; ++i)
            {
                pCol[i] = pData[i];
            }

            int NRHS = 1;
            int info = 0;

            // Created on first use and kept in a static field shared by both overloads, so every
            // call uses one instance.
            if (m_QRDecomposer == null)
                m_QRDecomposer = new DotNumerics.LinearAlgebra.CSLapack.DGELS();

            // Passes no transpose, nArrSize rows, n columns and one right-hand side, with offset 0
            // and leading dimension nArrSize for each array and work length m. A nonzero info
            // signals an illegal argument or a rank-deficient matrix.
            m_QRDecomposer.Run("N",
                nArrSize,
                n,
                NRHS,
                ref gMatrix,
                0,
                nArrSize,
                ref gVector,
                0,
                nArrSize,
                ref gWork,
                0,
                m,
                ref info
                );

            // Success needs info 0 and no NaN among the n coefficients; the coefficients are
            // copied out even on failure.
            bool isSucceeded = info == 0;
            for (int i = 0; i < n; i++)
            {
                if (double.IsNaN(gVector[i]))
                    isSucceeded = false;
                polyCoef[i] = gVector[i];
            }
            return isSucceeded;
        }

        /// <summary>
        /// Returns degree + 1 coefficients, lowest power first. With A = QR and R cut to its square
        /// top block, Q1 = A·R⁻¹ gives the thin Q, and p = R⁻¹·Q1ᵀ·b solves the least-squares
        /// problem.
        /// </summary>
        public static double[] Polyfit(double[] x, double[] y, int degree)
        {
            // At least degree + 1 points are needed: 3 points allow degree 0 to 2.
            if (degree >= x.Length) throw new ArgumentOutOfRangeException("degree");

            // Let the best polynomial be: y=A(0)+A(1)x+A(2)x^2+...+A(n)x^n

            // Create Matrix Normal Equations for least squares fit (Curve fitting).
            // [ N        Sum(x)    Sum(x^2)   ...  Sum(x^n) ]   [ A[0] ]   [ Sum(y)    ]
            // [ Sum(x)   Sum(x^2)  Sum(x^3)   ...  Sum(x^(n+1)) ] * [ A[1] ] = [ Sum(x*y)  ]
            // [ Sum(x^2) Sum(x^3)  Sum(x^4)      Sum(x^(n+2)) ]   [ A[2] ]   [ Sum(x*x*y)]
            // [ .        .         .     .         .        ]   [ .    ]   [ .        ]
            // [ Sum(x^n) Sum(x^(n+1) Sum(x^(n+2) ... Sum(x^(2n)) ]   [ A[n] ]   [ Sum((x^n)*y) ]

            var A = new MathNet.Numerics.LinearAlgebra.Double.DenseMatrix(x.Length, degree + 1);  //create the left matrix 

            int i, j;
            for (i = 0; i < A.RowCount; i++)
                for (j=0;j<=degree;j++)
                    A[i, j] = Math.Pow(x[i], j);

            var b = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(y).ToColumnMatrix();
            var qr = A.QR();
            // Keeps the square (degree + 1) top block of R, the triangular factor whatever size QR
            // returns.
            var r = qr.R.SubMatrix(0, degree + 1, 0, degree + 1);

            var Q1 = A.Multiply(r.Inverse());
            var p = r.Inverse().Multiply(Q1.TransposeThisAndMultiply(b));

            return p.Column(0).ToArray();
        }

        /// <summary>
        /// a[i] multiplies x to the power i: a = {1, 2, 3} at x = 2 gives 1 + 4 + 12 = 17, and an
        /// empty array gives 0.
        /// </summary>
        public static double Polyval(double[] a, double x)
        {
            return Enumerable.Range(0, a.Length)
                .Select(i => a[i] * Math.Pow(x, i))
                .Sum();
        }

        /// <summary>
        /// Refits on every call, so evaluating many inputs repeats the whole fit.
        /// </summary>
        public static double PolyfitVal(double[] x, double[] y, int degree, double input)
        {
            var val = Polyfit(x, y, degree);
            return Polyval(val, input);
        }

        static DotNumerics.LinearAlgebra.CSLapack.DGELS m_QRDecomposer;

        /// <summary>
        /// Computes polynomial fit.
        /// </summary>
        /// <param name="polyCoef">[out]computed polynomial coefficients. array size of "order + 1".</param>
        /// <param name="nOrder">[in]polynomial order</param>
        /// <param name="xData">[in] x data</param>
        /// <param name="yData">[in] y data</param>
        /// <param name="nArrSize">[in]xData and yData array size</param>
        /// <returns>true on success</returns>
        public static bool PolyDataFit(out double[] polyCoef, int nOrder, float[] xData, float[] yData, int nArrSize)
        {
            // Runs the same steps as the double version. Float samples are widened to double when
            // stored in gMatrix and gVector, so the solve runs in double precision.
            if (nOrder < 1 || nArrSize < 1)
                throw new ArgumentOutOfRangeException();
            if (xData == null || yData == null || xData.Length != yData.Length)
                throw new ArgumentNullException();


            int m = nArrSize + nOrder + 1;
            int n = nOrder + 1;
            polyCoef = new double[n];


            double[] gMatrix = new double[n * nArrSize];
            double[] gVector = new double[nArrSize];
            double[] gWork = new double[m];
            if (gMatrix == null || gVector == null || gWork == null)
                throw new OutOfMemoryException();
            double[] pMat = gMatrix;
            double[] pCol;
            float[] pData;

            for (int i = 0; i < (n); i++)
            {
                pData = xData;

                for (int j = 0; j < nArrSize; j++)
                {
                    if (i == 0)
                        pMat[j] = 1.0;
                    else
                        pMat[i * nArrSize + j] = gMatrix[(i - 1) * nArrSize + j] * pData[j];
                }
            }

            pCol = gVector;
            pData = yData;
            for (int i = 0; i < nArrSize; ++i)
            {
                pCol[i] = pData[i];
            }

            int NRHS = 1;
            int info = 0;

            if (m_QRDecomposer == null)
                m_QRDecomposer = new DotNumerics.LinearAlgebra.CSLapack.DGELS();

            m_QRDecomposer.Run("N",
                nArrSize,
                n,
                NRHS,
                ref gMatrix,
                0,
                nArrSize,
                ref gVector,
                0,
                nArrSize,
                ref gWork,
                0,
                m,
                ref info
                );

            bool isSucceeded = info == 0;
            for (int i = 0; i < n; i++)
            {
                if (double.IsNaN(gVector[i]))
                    isSucceeded = false;
                polyCoef[i] = gVector[i];
            }
            return isSucceeded;
        }

    }
}
