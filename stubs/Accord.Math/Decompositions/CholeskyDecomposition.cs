// Stands in for the Accord.Math package, which is not served here: only the members the program
// calls, with the work handed on to MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace Accord.Math.Decompositions
{
    /// <summary>
    /// Cholesky decomposition of a symmetric positive definite matrix.
    /// </summary>
    public class CholeskyDecomposition
    {
        private Cholesky<double> cholesky;

        /// <summary>
        /// Decomposes the matrix; it throws when the matrix is not positive definite.
        /// </summary>
        /// <param name="value">the symmetric matrix</param>
        /// <param name="robust">the program asks for the plain decomposition only</param>
        /// <param name="inPlace">the matrix is copied, so it is never overwritten</param>
        public CholeskyDecomposition(double[,] value, bool robust, bool inPlace)
        {
            cholesky = Matrix<double>.Build.DenseOfArray(value).Cholesky();
        }

        /// <summary>
        /// The inverse of the decomposed matrix.
        /// </summary>
        /// <returns>the inverse</returns>
        public double[,] Inverse()
        {
            return cholesky.Solve(Matrix<double>.Build.DenseIdentity(cholesky.Factor.RowCount)).ToArray();
        }
    }
}
