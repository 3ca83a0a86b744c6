/*
 * Estimates a model's dimension from a 0/1 matrix with one row per category probability across all
 * likelihoods and one column per distinct factor string those equations report. The result is the
 * matrix rank, computed with Accord.Math, minus the number of likelihoods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Math.Decompositions;
using Accord.Math;

namespace UserLib
{
    public static class DimensionCalculator
    {
        public static int CalculateDimension(Model model)
        {
            List<string> categoryLabels = new List<string>();
            List<IEquation> categoryProbabilities = new List<IEquation>();
            foreach (Likelihood l in model.Likelihoods)
            {
                for (int i = 0; i < l.CategoryLabels.Count(); i++)
                {
                    categoryLabels.Add(l.CategoryLabels[i]);
                    categoryProbabilities.Add(l.CategoryProbabilities[i]);
                }
            }
            // generate matrix of factors used by each equation
            HashSet<string> factors = new HashSet<string>();
            foreach (IEquation eq in categoryProbabilities)
            {
                eq.CollectFactors(factors);
            }
            // generate eqData, every element of which is either 0 or 1 according to whether the factor for that column is used in the equation for that row
            List<string> factorColumns = new List<string>();
            // HashSet order is unspecified, but the order of the columns does not change the rank.
            foreach (string s in factors)
            {
                factorColumns.Add(s);
            }
            // Example: two likelihoods whose four rows use the factors {a}, {b}, {a} and {c} give
            // a rank of 3, so the result is 3 - 2 = 1.
            double[,] eqData = new double[categoryLabels.Count(), factorColumns.Count()];
            for (int i = 0; i < categoryLabels.Count(); ++i)
            {
                IEquation eq = categoryProbabilities[i];
                HashSet<string> thisEqFactors = new HashSet<string>();
                eq.CollectFactors(thisEqFactors);
                for (int j = 0; j < factorColumns.Count(); ++j)
                {
                    eqData[i, j] = thisEqFactors.Contains(factorColumns[j]) ? 1 : 0;
                }
            }
            return eqData.Rank() - model.Likelihoods.Count();
        }
    }
}
