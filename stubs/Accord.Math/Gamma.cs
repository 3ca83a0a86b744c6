// Stands in for the Accord.Math package, which is not served here: only the members the program
// calls, with the work handed on to MathNet.Numerics.
using MathNet.Numerics;

namespace Accord.Math
{
    /// <summary>
    /// Gamma function helpers.
    /// </summary>
    public static class Gamma
    {
        /// <summary>
        /// Natural logarithm of the gamma function.
        /// </summary>
        /// <param name="x">the argument</param>
        /// <returns>log Γ(x)</returns>
        public static double Log(double x)
        {
            return SpecialFunctions.GammaLn(x);
        }

        /// <summary>
        /// The digamma function, the derivative of log Γ(x).
        /// </summary>
        /// <param name="x">the argument</param>
        /// <returns>ψ(x)</returns>
        public static double Digamma(double x)
        {
            return SpecialFunctions.DiGamma(x);
        }
    }
}
