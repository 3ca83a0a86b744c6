using System.Collections.Generic;

namespace UserLib
{
    /// <summary>
    /// Base for two-operand nodes. Uses and UsesParameters are true if either side is true.
    /// </summary>
    public abstract class BinaryEquation : IEquation
    {
        public IEquation Lhs { get; set; }
        public IEquation Rhs { get; set; }

        public BinaryEquation(IEquation lhs, IEquation rhs)
        {
            Lhs = lhs;
            Rhs = rhs;
        }

        public abstract void CollectFactors(HashSet<string> factors);
        public bool Uses(string symbolName)
        {
            return Lhs.Uses(symbolName) || Rhs.Uses(symbolName);
        }

        public bool UsesParameters()
        {
            return Lhs.UsesParameters() || Rhs.UsesParameters();
        }

        public abstract double Evaluate(double[] parameters);

        public abstract double EvaluateDerivative(double[] parameters, string symbol);

        public virtual bool DerivativeAvailable()
        {
            return Lhs.DerivativeAvailable() && Rhs.DerivativeAvailable();
        }
    }
}
