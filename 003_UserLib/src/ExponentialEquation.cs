/*
 * Represents e raised to a sub-expression. Evaluation applies Math.Exp, and the derivative follows
 * the chain rule, exp(u)·u′, evaluating the node again for the first factor. Structural queries
 * pass straight to the operand.
 */
using System;
using System.Collections.Generic;

namespace UserLib
{
    public class ExponentialEquation : IEquation
    {
        IEquation operand;

        public ExponentialEquation(IEquation operand)
        {
            this.operand = operand;
        }

        /// <summary>
        /// The whole exp(...) text counts as one factor, so the factors inside the operand are not
        /// collected separately.
        /// </summary>
        public void CollectFactors(HashSet<string> factors)
        {
            factors.Add(ToString());
        }

        public bool DerivativeAvailable()
        {
            return operand.DerivativeAvailable();
        }

        public double Evaluate(double[] parameters)
        {
            return Math.Exp(operand.Evaluate(parameters));
        }

        public double EvaluateDerivative(double[] parameters, string parameterName)
        {
            return Evaluate(parameters) * operand.EvaluateDerivative(parameters, parameterName);
        }

        public bool Uses(string symbolName)
        {
            return operand.Uses(symbolName);
        }

        public bool UsesParameters()
        {
            return operand.UsesParameters();
        }

        public override string ToString()
        {
            return "exp(" + operand.ToString() + ")";
        }
    }
}
