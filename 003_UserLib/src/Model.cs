/*
 * Assembles a fitting problem from the sections of a parsed workspace and evaluates it. The
 * constructor sorts sections by heading, rejects duplicates and missing required sections, then
 * builds everything in a fixed order. Parameters come first, because convenience functions,
 * likelihood symbols and abundance parameters are looked up among them. Convenience functions come
 * next so likelihood symbols can bind to them, followed by likelihoods, seeds, optimizer settings
 * and, if present, category counts. Afterwards EvaluateNegLogLikelihood and EvaluateDerivative add
 * up per-likelihood results over one parameter vector, whose slots are the parameters' Index
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace UserLib
{

    public class Model
    {
        /// <summary>
        /// The parameters that are to be evaluated against. 
        /// </summary>
        public List<Parameter> Parameters { get; set; }

        public List<Symbol> ConvenienceFunctions { get; set; }
        public List<Likelihood> Likelihoods { get; set; }

        /// <summary>
        /// Maps each category label to the index in Likelihoods of the likelihood that owns it;
        /// labels are unique across all likelihoods.
        /// </summary>
        public Dictionary<string, int> CategoryCountsMap { get; set; }

        /// <summary>
        /// Seed values ordered by parameter index, the same layout as the parameter vectors passed
        /// to the evaluate methods.
        /// </summary>
        public double[] ParameterSeeds { get; set; }

        public int FletchMaxIterations { get; set; }
        public double FletchPrecision { get; set; }
        public double FletchStepSize { get; set; }
        public double OptimizerEndingCriterion { get; set; }

        /// <summary>
        /// Spreads values from 0.05 upward in steps of 0.9 divided by the parameter count, so each
        /// value stays below 0.95; three parameters give 0.05, 0.35 and 0.65. A value landing
        /// exactly on 0.5 is moved up by half a step, and the values after it shift with it.
        /// </summary>
        public double[] CreateTestParameterVector()
        {
            double increment = (0.95 - 0.05) / Parameters.Count();
            double current = 0.05;

            double[] result = new double[Parameters.Count()];
            for (int i = 0; i < Parameters.Count(); i++)
            {
                result[i] = current;
                current += increment;
                if (current == 0.5)
                {
                    current += increment / 2.0;
                }
            }

            return result;
        }

        /// <summary>
        /// Evaluates the negative log likelihood of the supplied data.
        /// </summary>
        public double EvaluateNegLogLikelihood(double[] parameters)
        {
            double result = 0;
            foreach (Likelihood likelihood in Likelihoods)
            {
                result += likelihood.EvaluateNegLogLikelihood(parameters);
            }

            // Each likelihood already maps a bad value to double.MaxValue. Adding two of those
            // overflows to infinity, which this check turns back into double.MaxValue.
            return double.IsNaN(result) || double.IsInfinity(result) ? double.MaxValue : result;
        }

        /// <summary>
        /// Evaluates the derivative of the likelihood equation with respect to the subject parameter.
        /// </summary>
        public double EvaluateDerivative(double[] parameters, int parameterIndex)
        {
            double result = 0;
            foreach (Likelihood likelihood in Likelihoods)
            {
                result += likelihood.EvaluateDerivative(parameters, Parameters[parameterIndex].Name);
            }

            return result;
        }

        public Model(IWorkspaceParser workspaceParser)
        {
            Likelihoods = new List<Likelihood>();
            CategoryCountsMap = new Dictionary<string, int>();

            WorkspaceSection parametersSection = null;
            WorkspaceSection variablesSection = null;
            List<WorkspaceSection> likelihoodSections = new List<WorkspaceSection>();
            WorkspaceSection optimizerSettingsSection = null;
            WorkspaceSection parameterSeedsSection = null;
            WorkspaceSection categoryCountsSection = null;

            // The heading likelihood, and any heading that starts with likelihood, is collected as
            // a likelihood section. profileLikelihoodRequests is accepted and ignored, and any
            // other unknown heading throws.
            foreach (WorkspaceSection section in workspaceParser.WorkspaceSections)
            {
                switch (section.Heading)
                {
                    case "parameters":
                        if (parametersSection != null)
                        {
                            throw new WorkspaceFileException(section.StartingLineNumber, "Duplicate \"parameters\" found.");
                        }

                        parametersSection = section;
                        break;
                    case "variables":
                        if (variablesSection != null)
                        {
                            throw new WorkspaceFileException(section.StartingLineNumber, "Duplicate \"variables\" found.");
                        }
                        variablesSection = section;
                        break;
                    case "likelihood":
                        likelihoodSections.Add(section);
                        break;
                    case "optimizer":
                        if (optimizerSettingsSection != null)
                        {
                            throw new WorkspaceFileException(section.StartingLineNumber, "Duplicate \"optimizer\" found.");
                        }
                        optimizerSettingsSection = section;
                        break;
                    case "parameterSeeds":
                        if (parameterSeedsSection != null)
                        {
                            throw new WorkspaceFileException(section.StartingLineNumber, "Duplicate \"parameterSeeds\" found.");
                        }
                        parameterSeedsSection = section;
                        break;
                    case "profileLikelihoodRequests":
                        break;
                    case "categoryCounts":
                        if (categoryCountsSection != null)
                        {
                            throw new WorkspaceFileException(section.StartingLineNumber, "Duplicate \"categoryCounts\" found.");
                        }
                        categoryCountsSection = section;
                        break;
                    default:
                        if (section.Heading.StartsWith("likelihood"))
                        {
                            likelihoodSections.Add(section);
                        }
                        else
                        {
                            throw new WorkspaceFileException(section.StartingLineNumber, "Unrecognized section header \"" + section.Heading + ".\"");
                        }

                        break;
                }
            }

            // The parameters section, at least one likelihood section and the parameterSeeds
            // section are required.
            if (parametersSection == null)
            {
                throw new WorkspaceFileException("\"parameters\" section missing.");
            }

            if (likelihoodSections.Count() == 0)
            {
                throw new WorkspaceFileException("No likelihood sections found.");
            }

            if (parameterSeedsSection == null)
            {
                throw new WorkspaceFileException("\"parameterSeeds\" section missing.");
            }

            Parameters = new List<Parameter>();
            int parameterIndex = 0;
            // Each component's first line names one parameter. Its position in the section becomes
            // Index, the slot it reads from a parameter vector.
            foreach (SectionComponent component in parametersSection.SectionComponents)
            {
                string parameterName = component.ComponentLines[0].Content;
                Parameters.Add(new Parameter(parameterName, parameterIndex++));
            }

            ConvenienceFunctions = new List<Symbol>();
            ConvenienceFunctionsCreator convenienceFunctionsCreator = new ConvenienceFunctionsCreator(variablesSection);
            foreach (Symbol convenienceFunction in convenienceFunctionsCreator.Definitions)
            {
                ConvenienceFunctions.Add(convenienceFunction);
            }

            // Symbols inside variable definitions are bound here, once Parameters and
            // ConvenienceFunctions both exist.
            DefineAllSymbols(convenienceFunctionsCreator.UsedSymbols);


            foreach (WorkspaceSection likelihoodSection in likelihoodSections)
            {
                Likelihood likelihood = new Likelihood(likelihoodSection, Parameters);


                foreach(string label in likelihood.CategoryLabels)
                {
                    if(CategoryCountsMap.ContainsKey(label))
                    {
                        throw new WorkspaceFileException("Duplicate category label \"" + label + "\" in likelihood \"" + likelihood.Name + "\"");
                    }

                    // Likelihoods.Count() before the Add below equals the index this likelihood
                    // will occupy.
                    CategoryCountsMap.Add(label, Likelihoods.Count());
                }
                

                Likelihoods.Add(likelihood);

                DefineAllSymbols(likelihood.SymbolsUsed);
            }

            ParameterSeedsCreator parameterSeedsCreator = new ParameterSeedsCreator(parameterSeedsSection);
            // Every seed name must be a parameter; if a name is listed twice, its later seed wins.
            for(int i = 0; i < parameterSeedsCreator.ParameterNames.Count(); i ++)
            {
                string name = parameterSeedsCreator.ParameterNames[i];
                double seed = parameterSeedsCreator.Seeds[i];
                int lineNumber = parameterSeedsCreator.LineNumbers[i];

                Parameter parameter = Parameters.Find(x => x.Name == name);

                if(parameter == null)
                {
                    throw new WorkspaceFileException(lineNumber, "Invalid parameter name \"" + name + "\"");
                }

                parameter.Seed = seed;
            }

            // Every parameter must also have a seed.
            foreach (Parameter parameter in Parameters)
            {
                if (parameterSeedsCreator.ParameterNames.IndexOf(parameter.Name) < 0)
                {
                    throw new WorkspaceFileException("No seed specified for parameter \"" + parameter.Name + "\"");
                }
            }

            ParameterSeeds = new double[Parameters.Count()];
            for (int i = 0; i < Parameters.Count(); i ++)
            {
                ParameterSeeds[i] = Parameters[i].Seed;
            }

            // Optimizer values missing from the section keep the creator's defaults.
            OptimizerSettingsCreator optimizerSettingsCreator = new OptimizerSettingsCreator(optimizerSettingsSection);
            FletchMaxIterations = optimizerSettingsCreator.MaxIterations;
            FletchPrecision = optimizerSettingsCreator.Precision;
            FletchStepSize = optimizerSettingsCreator.StepSize;
            OptimizerEndingCriterion = optimizerSettingsCreator.EndingCriterion;

            // Counts are optional here; SetCategoryCounts is public and can fill them in later.
            if (categoryCountsSection != null)
            {
                CategoryCountsCreator categoryCountsCreator = new CategoryCountsCreator(categoryCountsSection);
                SetCategoryCounts(categoryCountsCreator);
            }
        }

        /// <summary>
        /// Writes each listed count into the likelihood that owns its label, found through
        /// CategoryCountsMap and then by IndexOf within that likelihood's labels. Labels not listed
        /// keep their current counts. An unknown label throws with its line.
        /// </summary>
        public void SetCategoryCounts(CategoryCountsCreator categoryCountsCreator)
        {
            for(int i = 0; i < categoryCountsCreator.CategoryLabels.Count(); i++)
            {
                string label = categoryCountsCreator.CategoryLabels[i];
                int count = categoryCountsCreator.CategoryCounts[i];
                int lineNumber = categoryCountsCreator.LineNumbers[i];

                int likelihoodIndex;
                if (CategoryCountsMap.TryGetValue(label, out likelihoodIndex))
                {
                    Likelihood likelihood = Likelihoods[likelihoodIndex];
                    int categoryIndex = likelihood.CategoryLabels.IndexOf(label);
                    likelihood.CategoryCounts[categoryIndex] = count;
                }
                else
                {
                    throw new WorkspaceFileException(lineNumber, "Undefined category \"" + label + "\"");
                }
            }
        }
        
        /// <summary>
        /// A name that matches a parameter binds to that Parameter, ahead of any convenience
        /// function with the same name. Otherwise the symbol shares the convenience function's
        /// equation object, and a name matching neither throws.
        /// </summary>
        private void DefineAllSymbols(List<Symbol> symbols)
        {
            foreach (Symbol symbol in symbols)
            {
                Parameter parameter = Parameters.FirstOrDefault(x => x.Name == symbol.Name);
               
                if(parameter != null)
                {
                    symbol.Equation = parameter;
                }
                else
                {
                    Symbol convenienceFunction = ConvenienceFunctions.FirstOrDefault(x => x.Name == symbol.Name);
                    
                    if(convenienceFunction == null)
                    {
                        throw new WorkspaceFileException(CreateUndefinedSymbolErrorMessage(symbol));
                    }

                    symbol.Equation = convenienceFunction.Equation;
                }
            }
        }

        private string CreateUndefinedSymbolErrorMessage(Symbol symbol)
        {
            string result = "Undefined symbol \"" + symbol.Name + "\" at ";

            if(symbol.Lines.Count == 1)
            {
                result += string.Format("line {0}.", symbol.Lines[0]);
            }
            else
            {
                result += "lines ";
                for(int i = 0; i < symbol.Lines.Count() - 1; i ++)
                {
                    result += string.Format("{0}, ", symbol.Lines[i]);
                }
                result += string.Format("{0}.", symbol.Lines[symbol.Lines.Count() - 1]);
            }

            return result;
        }
    }
}
