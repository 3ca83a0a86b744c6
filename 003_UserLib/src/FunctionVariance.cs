/*
 * Approximates a function's variance at the parameter estimates by first-order propagation. With g
 * holding the function's partial derivatives, the result is the sum over i of g_i²·C[i,i] plus
 * twice the sum over i<j of g_i·g_j·C[i,j]. The rows and columns of the covariance matrix must
 * follow the order of the parameters list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UserLib
{
    public static class FunctionVariance
    {
        public static double? Calculate(IEquation function, double[,] covarianceMatrix, 
                                        List<Parameter> parameters, double[] parameterEstimates)
        {
            double? totalVariance = 0;

            // variance from shifting single parameters
            for (int i = 0; i < parameters.Count(); i++)
            {
                // The result is null when the function offers no derivative, and 0 when there are
                // no parameters.
                if (function.DerivativeAvailable())
                {
                    double firstDeriv = function.EvaluateDerivative(parameterEstimates, parameters[i].Name);
                    totalVariance += firstDeriv * firstDeriv * covarianceMatrix[i, i];
                }
                else
                {
                    return null;
                }
            }

            // variance from shifting two parameters
            for (int i = 0; i < parameters.Count(); i++)
            {
                for (int j = i + 1; j < parameters.Count(); j++)
                {
                    double firstDerivLeft = function.EvaluateDerivative(parameterEstimates, parameters[i].Name);
                    double firstDerivRight = function.EvaluateDerivative(parameterEstimates, parameters[j].Name);
                    // Example: g = (2, 1), C[0,0] = 0.1, C[1,1] = 0.3 and C[0,1] = 0.02 give 0.4 +
                    // 0.3 + 2·2·1·0.02 = 0.78.
                    totalVariance += 2 * firstDerivLeft * firstDerivRight * covarianceMatrix[i, j];
                }
            }
            return totalVariance;
        }
    }
}
