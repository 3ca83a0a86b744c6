/*
 * Power node, Lhs raised to Rhs, whose derivative rule depends on which side uses parameters.
 */
using System;
using System.Collections.Generic;

namespace UserLib
{
    public class PowerEquation : BinaryEquation
    {
        public PowerEquation(IEquation lhs, IEquation rhs) : base (lhs, rhs)
        {
            
        }

        public override double Evaluate(double[] parameters)
        {
            return Math.Pow(Lhs.Evaluate(parameters), Rhs.Evaluate(parameters));
        }

        /// <summary>
        /// With a parameter base the rule is r times l^(r - 1) times l', so p squared at p = 0.3
        /// gives 0.6. With a parameter exponent it is l^r times ln l times r'. Neither side gives
        /// 0, and both sides throw.
        /// </summary>
        public override double EvaluateDerivative(double[] parameters, string parameterName)
        {
            if(Lhs.UsesParameters() && Rhs.UsesParameters())
            {
                throw new Exception("Not valid");
            }

            if(Lhs.UsesParameters())
            {
                return Rhs.Evaluate(parameters) * Math.Pow(Lhs.Evaluate(parameters), Rhs.Evaluate(parameters) - 1) * Lhs.EvaluateDerivative(parameters, parameterName);
            } 
            else if (Rhs.UsesParameters())
            {
                return this.Evaluate(parameters) * Math.Log(Lhs.Evaluate(parameters)) * Rhs.EvaluateDerivative(parameters, parameterName);
            }

            return 0;
        }

        public override bool DerivativeAvailable()
        {
            // EvaluateDerivative rejects a power whose base and exponent both use parameters.
            return base.DerivativeAvailable() && !(Lhs.UsesParameters() && Rhs.UsesParameters());
        }

        /// <summary>
        /// The whole power counts as one factor, keyed by its text.
        /// </summary>
        public override void CollectFactors(HashSet<string> factors)
        {
            factors.Add(ToString());
        }

        public override string ToString()
        {
            return "(" + Lhs.ToString() + ") ^ (" + Rhs.ToString() + ")";
        }

    }
}
