/*
 * Natural-log node of the equation tree. It wraps one operand and passes symbol, parameter and
 * derivative-availability queries through to it.
 */
using System;
using System.Collections.Generic;

namespace UserLib
{
    public class LogEquation : IEquation
    {
        private IEquation operand;

        public LogEquation(IEquation operand)
        {
            this.operand = operand;
        }

        /// <summary>
        /// The whole logarithm counts as one factor, keyed by its text, such as log(b).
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
            return Math.Log(operand.Evaluate(parameters));
        }

        /// <summary>
        /// Chain rule: the operand's derivative divided by the operand's value.
        /// </summary>
        public double EvaluateDerivative(double[] parameters, string parameterName)
        {
            return 1.0 / operand.Evaluate(parameters) * operand.EvaluateDerivative(parameters, parameterName);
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
            return "log(" + operand.ToString() + ")";
        }
    }
}
