/*
 * Difference node of the equation tree, Lhs minus Rhs, whose derivative is the difference of the
 * two operand derivatives.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class SubtractEquation : BinaryEquation
    {
        public SubtractEquation(IEquation lhs, IEquation rhs) : base (lhs, rhs)
        {
            
        }

        /// <summary>
        /// The whole difference counts as one factor rather than being split like a product.
        /// </summary>
        public override void CollectFactors(HashSet<string> factors)
        {
            factors.Add(ToString());
        }

        public override double Evaluate(double[] parameters)
        {
            return Lhs.Evaluate(parameters) - Rhs.Evaluate(parameters);
        }

        public override double EvaluateDerivative(double[] parameters, string parameterName)
        {
            return Lhs.EvaluateDerivative(parameters, parameterName) - Rhs.EvaluateDerivative(parameters, parameterName);
        }

        public override string ToString()
        {
            return "(" + Lhs.ToString() + ") - (" + Rhs.ToString() + ")";
        }
    }
}
