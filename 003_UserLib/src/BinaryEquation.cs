/*
 * Holds the two operands shared by binary expression nodes and answers the structural queries from
 * both sides. A derivative is available only when both operands provide one, and a symbol or
 * parameter counts as used when either side uses it. Subclasses supply the arithmetic, the factor
 * collection and the derivative.
 */
using System.Collections.Generic;

namespace UserLib
{
    public abstract class BinaryEquation : IEquation
    {
        protected IEquation Lhs;
        protected IEquation Rhs;

        public BinaryEquation(IEquation lhs, IEquation rhs)
        {
            Lhs = lhs;
            Rhs = rhs;
        }

        public virtual bool DerivativeAvailable()
        {
            return Lhs.DerivativeAvailable() && Rhs.DerivativeAvailable();
        }

        public abstract double Evaluate(double[] parameters);

        public abstract void CollectFactors(HashSet<string> factors);

        public abstract double EvaluateDerivative(double[] parameters, string parameterName);

        public bool Uses(string symbolName)
        {
            return Lhs.Uses(symbolName) || Rhs.Uses(symbolName);
        }

        public bool UsesParameters()
        {
            return Lhs.UsesParameters() || Rhs.UsesParameters();
        }
    }
}
