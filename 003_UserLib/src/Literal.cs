/*
 * Constant node of the equation tree. It returns its stored value for any parameters, has
 * derivative zero and uses no symbol. It adds nothing to a factor set, so constant multipliers
 * drop out of CollectFactors.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class Literal : IEquation
    {
        private double value;

        public Literal(double value)
        {
            this.value = value;
        }

        public double Evaluate(double[] parameters)
        {
            return value;
        }

        public void CollectFactors(HashSet<string> factors)
        {

        }

        public bool DerivativeAvailable()
        {
            return true;
        }

        public double EvaluateDerivative(double[] parameters, string symbol)
        {
            return 0;
        }

        public bool Uses(string symbol)
        {
            return false;
        }

        public bool UsesParameters()
        {
            return false;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
