/*
 * Named reference inside an equation. It is created while parsing and later bound by
 * Model.DefineAllSymbols to a Parameter or to a convenience function's equation. Evaluation,
 * derivatives and factor collection all pass through to that bound Equation, so they need binding
 * first. Only Uses copes with an unbound symbol.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class Symbol : IEquation
    {
        /// <summary>
        /// The name of the variable, including indices.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The parsed equation defining the variable
        /// </summary>
        public IEquation Equation { get; set; }

        /// <summary>
        /// Lines of the workspace where the name appears, listed in undefined-symbol errors.
        /// </summary>
        public List<int> Lines { get; set; }

        public Symbol()
        {
            Lines = new List<int>();
        }

        public void CollectFactors(HashSet<string> factors)
        {
            this.Equation.CollectFactors(factors);
        }

        public bool DerivativeAvailable()
        {
            return Equation.DerivativeAvailable();                
        }

        public double Evaluate(double[] parameters)
        {
           return Equation.Evaluate(parameters);
        }

        public double EvaluateDerivative(double[] parameters, string parameterName)
        {
            return Equation.EvaluateDerivative(parameters, parameterName);
        }

        /// <summary>
        /// True for the symbol's own name even before binding; otherwise it searches the bound
        /// equation.
        /// </summary>
        public bool Uses(string symbolName)
        {
            if (Name == symbolName) 
            {
                return true;
            }

            if(Equation == null)
            {
                return false;
            }

            return Equation.Uses(symbolName);
        }

        public bool UsesParameters()
        {
            return Equation.UsesParameters();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
