/*
 * Builds a residual table for fitted estimates: one row per category of every likelihood, then one
 * row for the unobserved count of each likelihood that has an abundance parameter. Rows go into
 * four parallel lists and are appended on every Calculate call. The expected count is total count
 * times the category probability. The residual is the Anscombe form 1.5 (o^(2/3) - e^(2/3)) /
 * e^(1/6).
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace UserLib
{
    public class ResidualsCalculator
    {
        public List<string> Categories { get; set; }
        public List<double> Observed { get; set; }
        public List<double> Expected { get; set; }
        public List<double> AnscombeResiduals { get; set; }

        public ResidualsCalculator()
        {
            Categories = new List<string>();
            Observed = new List<double>();
            Expected = new List<double>();
            AnscombeResiduals = new List<double>();
        }

        public void Calculate(Model model, double[] parameterEstimates)
        {
            foreach (var likelihood in model.Likelihoods)
            {
                // The total is the summed counts, or the fitted abundance N when the likelihood
                // has one.
                double totalCounts = 0;
                if (likelihood.AbundanceParameter == null)
                {
                    likelihood.CategoryCounts.ForEach(x => totalCounts += x);
                } else
                {
                    totalCounts = likelihood.AbundanceParameter.Evaluate(parameterEstimates);
                }


                for (int i = 0; i < likelihood.CategoryLabels.Count(); i++)
                {
                    Categories.Add(likelihood.CategoryLabels[i]);
                    Observed.Add(likelihood.CategoryCounts[i]);
                    double oi = likelihood.CategoryCounts[i];
                   
                    double ei = totalCounts * likelihood.CategoryProbabilities[i].Evaluate(parameterEstimates);

                    Expected.Add(ei);
                    // For o = 4 and e = 8 this is 1.5 times (2.52 - 4) / 1.414, about -1.57.
                    double resi = 1.5 * (Math.Pow(oi, 2.0 / 3.0) - Math.Pow(ei, 2.0 / 3.0)) / Math.Pow(ei, (1.0 / 6.0));

                    AnscombeResiduals.Add(resi);

                }
            }

            // Unobserved rows come after all observed rows. Their observed value is N minus the
            // counts, so it can be fractional.
            foreach (Likelihood likelihood in model.Likelihoods)
            {
                if (likelihood.AbundanceParameter != null)
                {
                    Categories.Add("\"" + likelihood.Name + "\" unobserved");
                    double totalCounts = likelihood.AbundanceParameter.Evaluate(parameterEstimates);
                    double oi = totalCounts;
                    foreach (int count in likelihood.CategoryCounts)
                    {
                        oi -= count;
                    }
                    Observed.Add(oi);
                    double ei = totalCounts * likelihood.UnobservedProbability.Evaluate(parameterEstimates);

                    Expected.Add(ei);
                    double resi = 1.5 * (Math.Pow(oi, 2.0 / 3.0) - Math.Pow(ei, 2.0 / 3.0)) / Math.Pow(ei, (1.0 / 6.0));

                    AnscombeResiduals.Add(resi);
                }

            }
        }
    }
}
