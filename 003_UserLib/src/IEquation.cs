/*
 * Declares what an equation offers: evaluation on a parameter array, derivatives by parameter
 * name, symbol-use checks, and gathering factor strings into a set.
 */
using System.Collections.Generic;

namespace UserLib
{
    public interface IEquation
    {
        double Evaluate(double[] parameters);
        double EvaluateDerivative(double[] parameters, string parameterName);
        bool Uses(string symbolName);
        bool UsesParameters();
        bool DerivativeAvailable();
        void CollectFactors(HashSet<string> factors);
    }
}
