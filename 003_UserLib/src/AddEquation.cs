/*
 * Represents the sum of two sub-expressions. Evaluation and the derivative both use the sum rule
 * by passing the call to each operand and adding the results, and the text form wraps each operand
 * in parentheses.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class AddEquation : BinaryEquation
    {
        public AddEquation(IEquation lhs, IEquation rhs) : base(lhs, rhs)
        {
        }

        /// <summary>
        /// The whole sum counts as a single factor, so the factors inside its operands are not
        /// collected separately.
        /// </summary>
        public override void CollectFactors(HashSet<string> factors)
        {
            factors.Add(ToString());
        }

        public override double Evaluate(double[] parameters)
        {
            return Lhs.Evaluate(parameters) + Rhs.Evaluate(parameters);
        }

        public override double EvaluateDerivative(double[] parameters, string parameterName)
        {
            return Lhs.EvaluateDerivative(parameters, parameterName) + Rhs.EvaluateDerivative(parameters, parameterName);
        }

        public override string  ToString()
        {
            return "(" + Lhs.ToString() + ") + (" + Rhs.ToString() + ")";
        }
    }
}
