/*
 * Product node of the equation tree, built on BinaryEquation's Lhs and Rhs.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class MultiplyEquation : BinaryEquation
    {
        public MultiplyEquation(IEquation lhs, IEquation rhs) : base (lhs, rhs)
        {

        }

        /// <summary>
        /// A product contributes its operands' factors rather than itself, so (a) * (log(b)) yields
        /// a and log(b). Literal multipliers add nothing.
        /// </summary>
        public override void CollectFactors(HashSet<string> factors)
        {
            Lhs.CollectFactors(factors);
            Rhs.CollectFactors(factors);
        }

        public override double Evaluate(double[] parameters)
        {
            return Lhs.Evaluate(parameters) * Rhs.Evaluate(parameters);
        }

        public override double EvaluateDerivative(double[] parameters, string symbol)
        {
            // Product rule: Lhs' times Rhs plus Lhs times Rhs'.
            return Lhs.EvaluateDerivative(parameters, symbol) * Rhs.Evaluate(parameters) + Lhs.Evaluate(parameters) * Rhs.EvaluateDerivative(parameters, symbol);
        }

        public override string ToString()
        {
            return "(" + Lhs.ToString() + ") * (" + Rhs.ToString() + ")";
        }


    }
}
