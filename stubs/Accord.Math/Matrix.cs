// Stands in for the Accord.Math package, which is not served here: only the member the program
// calls, with the work handed on to MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;

namespace Accord.Math
{
    /// <summary>
    /// Matrix extension methods.
    /// </summary>
    public static class Matrix
    {
        /// <summary>
        /// The rank of a matrix, the number of its linearly independent rows.
        /// </summary>
        /// <param name="matrix">the matrix</param>
        /// <returns>the rank</returns>
        public static int Rank(this double[,] matrix)
        {
            return Matrix<double>.Build.DenseOfArray(matrix).Rank();
        }
    }
}
