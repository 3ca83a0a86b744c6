/*
 * Represents the quotient of two sub-expressions. It is evaluated with plain double division and
 * differentiated by the quotient rule, (rhs·lhs′ − lhs·rhs′) / rhs². For x / y at x = 2 and y = 4,
 * the derivative with respect to x is (4·1 − 2·0) / 16 = 0.25.
 */
using System;
using System.Collections.Generic;

namespace UserLib
{
    public class DivideEquation : BinaryEquation
    {
        public DivideEquation(IEquation lhs, IEquation rhs) : base(lhs, rhs)
        {
        }

        public override void CollectFactors(HashSet<string> factors)
        {
            factors.Add(ToString());
        }

        public override double Evaluate(double[] parameters)
        {
            return Lhs.Evaluate(parameters) / Rhs.Evaluate(parameters);
        }

        public override double EvaluateDerivative(double[] parameters, string symbol)
        {
            double rhsValue = Rhs.Evaluate(parameters);
            double numerator = rhsValue * Lhs.EvaluateDerivative(parameters, symbol) -
                Lhs.Evaluate(parameters) * Rhs.EvaluateDerivative(parameters, symbol);
            double denominator = Math.Pow(rhsValue, 2.0);
            return numerator / denominator;
        }

        public override string ToString()
        {
            return "(" + Lhs.ToString() + ") / (" + Rhs.ToString() + ")";
        }
    }
}
