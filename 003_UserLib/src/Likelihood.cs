/*
 * Scores one multinomial likelihood section of a workspace, comparing observed category counts
 * with category probabilities given as equations of the parameter vector. The constructor parses
 * the section into labels, probability equations and, optionally, an unobserved-probability
 * equation with an abundance parameter. Counts start at zero and Model fills them in later through
 * CategoryCounts. EvaluateNegLogLikelihood and EvaluateDerivative both use those counts, the
 * unobserved remainder from EvaluateUnobservedCounts and the coefficient from LogCombinatorials.
 * Symbols met while parsing are gathered in SymbolsUsed so that Model can bind them to parameters
 * or convenience functions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Accord.Math;
using System;


namespace UserLib
{
    public class Likelihood
    {
        /// <summary>
        /// Cached log multinomial coefficient. With no abundance parameter it is computed on the
        /// first call and reused; with one it is recomputed on every call.
        /// </summary>
        private double logCombinatorials;
        private bool logCombinatorialsCalculated;

        public string Name { get; set; }
        public List<string> CategoryLabels { get; set; }
        public List<IEquation> CategoryProbabilities { get; set; }
        public List<Symbol> SymbolsUsed { get; set; }
        public List<int> CategoryCounts { get; set; }
        /// <summary>
        /// When set, the total count N is this parameter rather than the sum of the counts, and the
        /// difference is scored against UnobservedProbability.
        /// </summary>
        public Parameter AbundanceParameter { get; set; }
        public IEquation UnobservedProbability { get; set; }


        /// <summary>
        /// The log-likelihood is log(N! / product of count!) plus count times log p for each
        /// category, and it is negated on return. With counts {3, 1}, probabilities {0.75, 0.25}
        /// and no abundance parameter: log 4 + 3 log 0.75 + log 0.25 is about -0.863, so 0.863 is
        /// returned.
        /// </summary>
        public double EvaluateNegLogLikelihood(double[] parameters)
        {
            double result = LogCombinatorials(parameters);
            foreach (var tuple in CategoryCounts.Zip(CategoryProbabilities, (count, prob) => new { count, prob }))
            {
                // Skipping zero counts keeps a zero probability from turning 0 times log 0 into
                // NaN.
                if (tuple.count > 0)
                {
                    result += tuple.count * System.Math.Log(tuple.prob.Evaluate(parameters));
                }
            }

            if(AbundanceParameter != null)
            {
                result += EvaluateUnobservedCounts(parameters) * System.Math.Log(UnobservedProbability.Evaluate(parameters));
            }

            // A NaN or infinite sum, such as one from the log of a zero or negative probability,
            // becomes double.MaxValue, so callers get a very large finite value instead.
            return double.IsNaN(result) || double.IsInfinity(result) ? double.MaxValue : -result;
        }


        /// <summary>
        /// Derivative of the negative log-likelihood with respect to the named parameter: minus
        /// count times p' / p, summed over categories with nonzero counts. Without an abundance
        /// parameter the coefficient does not depend on the parameters and adds no term. No NaN
        /// guard is applied here.
        /// </summary>
        public double EvaluateDerivative(double[] parameters, string parameterName)
        {
            var pairs = CategoryCounts.Zip(CategoryProbabilities, (count, prob) => new { count, prob });
            double result = 0;
            foreach (var tuple in pairs)
            {
                if (tuple.count > 0)
                {
                    result -= tuple.count * (1 / tuple.prob.Evaluate(parameters)) * tuple.prob.EvaluateDerivative(parameters, parameterName);
                }
            }

            if (AbundanceParameter != null)
            {
                // Product rule on (N - sum of counts) * log q: the unobserved count times q' / q,
                // plus log q times dN. The coefficient log(N! / (N - sum of counts)!) adds
                // ψ(N + 1) - ψ(N - sum of counts + 1) times dN, ψ being the derivative of log Γ.
                result -= EvaluateUnobservedCounts(parameters) * (1/UnobservedProbability.Evaluate(parameters)) * UnobservedProbability.EvaluateDerivative(parameters, parameterName) + (System.Math.Log(UnobservedProbability.Evaluate(parameters)) + Gamma.Digamma(AbundanceParameter.Evaluate(parameters) + 1) - Gamma.Digamma(EvaluateUnobservedCounts(parameters) + 1)) * AbundanceParameter.EvaluateDerivative(parameters, parameterName);
            }

            return result;
        }

        /// <summary>
        /// Returns N minus the sum of the observed counts, and zero when there is no abundance
        /// parameter. For N = 10 and counts {3, 1} it is 6. N is a real parameter value, so the
        /// result need not be an integer.
        /// </summary>
        private double EvaluateUnobservedCounts(double[] parameters)
        {
            if (AbundanceParameter == null)
            {
                return 0;
            }

            double result = AbundanceParameter.Evaluate(parameters);

            foreach(int count in CategoryCounts)
            {
                result -= count;
            }

            return result;
        }

        /// <summary>
        /// True when the category probabilities, plus the unobserved probability if present, add up
        /// to 1 within 1e-8.
        /// </summary>
        public bool DoesSumToOne(double[] parameterVector)
        {
            double sum = 0;
            foreach (IEquation probability in CategoryProbabilities)
            {
                sum += probability.Evaluate(parameterVector);
            }

            if (AbundanceParameter != null)
            {
                sum += UnobservedProbability.Evaluate(parameterVector);
            }

            return Math.Abs(sum - 1.0) < 0.00000001;
        }

        /// <summary>
        /// Log Gamma of n + 1 gives log n! and also accepts the real-valued N of an abundance
        /// parameter. With N = 10 and counts {3, 1} the result is log(10! / (3! 1! 6!)) = log 840.
        /// </summary>
        private double LogCombinatorials(double[] parameters)
        {
            if(AbundanceParameter == null)
            {
                if (!logCombinatorialsCalculated)
                {
                    logCombinatorials = 0;

                    int N = 0;
                    foreach (int count in CategoryCounts)
                    {
                        logCombinatorials -= Gamma.Log(count + 1);
                        N += count;
                    }

                    logCombinatorials += Gamma.Log(N + 1);
                    logCombinatorialsCalculated = true;
                }
            } 
            else
            {
                logCombinatorials = Gamma.Log(AbundanceParameter.Evaluate(parameters) + 1);

                foreach (int count in CategoryCounts)
                {
                    logCombinatorials -= Gamma.Log(count + 1);
                }

                logCombinatorials -= Gamma.Log(EvaluateUnobservedCounts(parameters) + 1);
            }
            return logCombinatorials;
        }

        /// <summary>
        /// Reads components as a small state machine: a label component, then its probability
        /// equation, repeated. A label component whose first line is empty switches to the
        /// unobserved probability, then the abundance parameter name, then back to labels.
        /// </summary>
        public Likelihood(WorkspaceSection likelihoodSection, List<Parameter> parameters)
        {
            CategoryLabels = new List<string>();
            CategoryProbabilities = new List<IEquation>();
            SymbolsUsed = new List<Symbol>();
            CategoryCounts = new List<int>();
            AbundanceParameter = null;

            // Name is the heading from its first double quote onward, trimmed, with every double
            // quote removed; a heading of likelihood "A" gives A.
            Regex regex = new Regex("\"");
            int nameFirstQuote = regex.Match(likelihoodSection.Heading).Index;
            string substr = likelihoodSection.Heading.Substring(nameFirstQuote);
            Name = regex.Replace(substr.Trim(), string.Empty);

            bool doingLabels = true;
            bool doingUnobservedProb = false;
            bool doingParameter = false;

            foreach (SectionComponent sectionComponent in likelihoodSection.SectionComponents)
            {
                if (doingLabels)
                {
                    if (string.IsNullOrEmpty(sectionComponent.ComponentLines.First().Content))
                    {
                        doingUnobservedProb = true;
                        doingLabels = false;
                        continue;
                    }

                    CategoryLabels.Add(sectionComponent.ComponentLines.First().Content);
                    // Adds one zero count per label, which keeps CategoryCounts aligned with
                    // CategoryLabels.
                    CategoryCounts.Add(0);
                    doingLabels = false;
                    continue;
                }

                if (doingUnobservedProb)
                {
                    UnobservedProbability = this.ParseEquation(sectionComponent);
                    doingParameter = true;
                    doingUnobservedProb = false;
                    continue;
                }

                if(doingParameter)
                {
                    string parameterName = sectionComponent.ComponentLines.First().Content;
                    // The abundance parameter must already be in the list passed in, which is why
                    // Model creates parameters before likelihoods.
                    AbundanceParameter = parameters.Find(x => x.Name == parameterName);
                    if (AbundanceParameter == null)
                    {
                        throw new WorkspaceFileException(sectionComponent.ComponentLines.First().LineNumber, "Unrecognized parameter name \"" + parameterName + ".\"");
                    }
                    doingParameter = false;
                    doingLabels = true;
                    continue;
                }

                CategoryProbabilities.Add(this.ParseEquation(sectionComponent));
                doingLabels = true;



            }
        }

        /// <summary>
        /// Joins the component's line contents into one equation and passes the first line's number
        /// to the parser. Each returned symbol object is appended to SymbolsUsed, because Model
        /// binds every object separately. When the name was seen before, the new lines are also
        /// added to the earlier symbol's Lines.
        /// </summary>
        private IEquation ParseEquation(SectionComponent component)
        {
            List<string> lines = new List<string>();
            foreach (ComponentLine line in component.ComponentLines)
            {
                lines.Add(line.Content);
            }

            var parseTree = EquationParser.ParseEquation(lines, component.ComponentLines.First().LineNumber, 0);
            (IEquation equation, List<Symbol> equationSymbols) = EquationCreator.CreateEquation(parseTree);

            foreach (Symbol symbol in equationSymbols)
            {
                Symbol earlierSymbol = this.SymbolsUsed.Find(x => x.Name == symbol.Name);

                if (earlierSymbol != null)
                {
                    foreach (int line in symbol.Lines)
                    {
                        earlierSymbol.Lines.Add(line);
                    }
                }
                this.SymbolsUsed.Add(symbol);
            }

            return equation;
        }
    }
}
