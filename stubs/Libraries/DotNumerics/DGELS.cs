// Replaces DGELS of the DotNumerics library (its C# LAPACK port, namespace
// DotNumerics.LinearAlgebra.CSLapack): linear least squares through a QR factorisation, with
// LAPACK's argument conventions. The factorisation is handed on to MathNet.Numerics.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace DotNumerics.LinearAlgebra.CSLapack
{
    /// <summary>
    /// Solves min ||A·X - B|| for an M×N matrix A of full rank, or the minimum-norm solution of
    /// A·X = B when M &lt; N. A (LDA×N) and B (LDB×NRHS) are column-major from their offsets; X
    /// lands in the first N rows of B. Only TRANS "N" is served.
    /// </summary>
    public class DGELS
    {
        /// <summary>
        /// INFO is 0 on success, -i when argument i (in LAPACK's order TRANS, M, N, NRHS, A, LDA,
        /// B, LDB, WORK, LWORK) is illegal, and i &gt; 0 when the i-th diagonal entry of the
        /// triangular factor vanishes, that is when A has not full rank; B is then left as it
        /// was. LWORK = -1 only writes the workspace size to WORK[offset_work].
        /// </summary>
        public void Run(string TRANS, int M, int N, int NRHS, ref double[] A, int offset_a, int LDA, ref double[] B, int offset_b, int LDB, ref double[] WORK, int offset_work, int LWORK, ref int INFO)
        {
            int mn = Math.Min(M, N);
            int size = Math.Max(1, mn + Math.Max(mn, NRHS));
            INFO = !string.Equals(TRANS, "N", StringComparison.OrdinalIgnoreCase) ? -1
                : M < 0 ? -2
                : N < 0 ? -3
                : NRHS < 0 ? -4
                : LDA < Math.Max(1, M) ? -6
                : LDB < Math.Max(1, Math.Max(M, N)) ? -8
                : LWORK < size && LWORK != -1 ? -10
                : 0;
            if (INFO != 0)
            {
                return;
            }

            if (LWORK == -1)
            {
                WORK[offset_work] = size;
                return;
            }

            if (Math.Min(mn, NRHS) == 0)
            {
                for (int j = 0; j < NRHS; j++)
                {
                    Array.Clear(B, offset_b + j * LDB, Math.Max(M, N));
                }

                return;
            }

            var a = Matrix<double>.Build.Dense(M, N);
            for (int j = 0; j < N; j++)
            {
                for (int i = 0; i < M; i++)
                {
                    a[i, j] = A[offset_a + j * LDA + i];
                }
            }

            var b = Matrix<double>.Build.Dense(M, NRHS);
            for (int j = 0; j < NRHS; j++)
            {
                for (int i = 0; i < M; i++)
                {
                    b[i, j] = B[offset_b + j * LDB + i];
                }
            }

            // Overdetermined: A = QR and X = R⁻¹·Qᵀ·B. Underdetermined: Aᵀ = QR and X = Q·R⁻ᵀ·B.
            var factored = M >= N ? a : a.Transpose();
            QR<double> qr = factored.QR(QRMethod.Thin);
            INFO = RankDeficiency(factored, qr.R);
            if (INFO != 0)
            {
                return;
            }

            Matrix<double> x = M >= N ? qr.Solve(b) : qr.Q * qr.R.Transpose().Solve(b);
            for (int j = 0; j < NRHS; j++)
            {
                for (int i = 0; i < N; i++)
                {
                    B[offset_b + j * LDB + i] = x[i, j];
                }
            }
        }

        /// <summary>
        /// The 1-based index of the first diagonal entry of R that is zero against the norm of
        /// its column (within rounding), or 0 when there is none.
        /// </summary>
        private static int RankDeficiency(Matrix<double> factored, Matrix<double> r)
        {
            double tolerance = factored.RowCount * 1e-15;
            for (int i = 0; i < r.ColumnCount; i++)
            {
                if (Math.Abs(r[i, i]) <= tolerance * factored.Column(i).L2Norm())
                {
                    return i + 1;
                }
            }

            return 0;
        }
    }
}
