/*
 * Leaf node for one model parameter. It reads its value from the parameter vector at Index and
 * holds the seed that Model assigns from the workspace.
 */
using System;
using System.Collections.Generic;

namespace UserLib
{
    public class Parameter : IEquation
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public double Seed { get; set; }

        public Parameter(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public double Evaluate(double[] parameters)
        {
            return parameters[Index];
        }

        /// <summary>
        /// Derivatives compare by name, not by Index: 1 for a matching name, otherwise 0.
        /// </summary>
        public double EvaluateDerivative(double[] parameters, string parameterName)
        {
            if (parameterName == Name)
            {
                return 1;
            }

            return 0;
        }

        public bool Uses(string symbolName)
        {
            return symbolName == Name;
        }

        /// <summary>
        /// Always true; PowerEquation checks this to pick its derivative rule.
        /// </summary>
        public bool UsesParameters()
        {
            return true;
        }

        public bool DerivativeAvailable()
        {
            return true;
        }

        public override string ToString()
        {
            return Name;
        }

        public void CollectFactors(HashSet<string> factors)
        {
            factors.Add(ToString());
        }
    }
}
