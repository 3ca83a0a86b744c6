/*
 * Builds Model objects in-process from workspace text made of the shared Workspaces section
 * snippets, then checks section validation, seeds and optimizer settings, symbol binding,
 * likelihood values and derivatives, residuals, delta-method variance and dimension. Expected
 * values are worked out by hand from multinomial formulas at fixed parameter values, so no
 * optimizer run is involved.
 */
using System;
using System.Linq;
using UserLib;
using Xunit;
using static Tests.Workspaces;

namespace Tests
{
    public class ModelTests
    {
        /// <summary>
        /// In likelihood "L", the empty label has probability 1 - p and count N, the abundance
        /// parameter; at p = 0.5, q = 0.6 and N = 80, categories a and b have probabilities 0.3 and
        /// 0.2, and the unobserved count is 80 - 30 - 20 = 30.
        /// </summary>
        private const string Abundance =
            "parameters\np,\nq,\nN;\n" + Variables +
            "likelihood \"L\"\n, 1 - p, N,\na, p * q,\nb, p * (1 - q);\n" +
            "likelihood \"M\"\nc, q,\nd, 1 - q;\n" +
            "parameterSeeds\np = 0.5,\nq = 0.6,\nN = 80;\n" + Optimizer +
            "categoryCounts\na, 30,\nb, 20,\nc, 5,\nd, 15;\n";

        /// <summary>
        /// Values in parameter order p, q, N.
        /// </summary>
        private static readonly double[] AbundanceEstimates = { 0.5, 0.6, 80 };

        /// <summary>
        /// log n! as a sum of logs; for n = 0 the range is empty and the sum is 0.
        /// </summary>
        private static double LogFactorial(int n)
        {
            return Enumerable.Range(1, n).Sum(k => Math.Log(k));
        }

        [Theory]
        [InlineData(All + Parameters, "Duplicate \"parameters\" found. at line 14.")]
        [InlineData(All + "foo;\n", "Unrecognized section header \"foo.\" at line 14.")]
        [InlineData(Variables + LikelihoodSection + Seeds + Optimizer, "\"parameters\" section missing.")]
        [InlineData(Parameters + Variables + Seeds + Optimizer, "No likelihood sections found.")]
        [InlineData(Parameters + Variables + LikelihoodSection + Optimizer, "\"parameterSeeds\" section missing.")]
        [InlineData(All + "likelihood \"M\"\na, q,\nc, 1 - q;\n", "Duplicate category label \"a\" in likelihood \"M\"")]
        [InlineData(Parameters + "variables\npq = p * z,\nzz = z;\n" + LikelihoodSection + Seeds + Optimizer, "Undefined symbol \"z\" at lines 5, 6.")]
        public void SectionChecksAndSymbolBindingRefuseBadWorkspace(string text, string message)
        {
            WorkspaceFileException e = Assert.Throws<WorkspaceFileException>(() => Model(text));
            Assert.Equal(message, e.Message);
        }

        [Theory]
        [InlineData("parameterSeeds\np = 0.3,\nz = 1;\n" + Optimizer, "Invalid parameter name \"z\" at line 11.")]
        [InlineData("parameterSeeds\np 0.3,\nq = 0.6;\n" + Optimizer, "Invalid parameter seed specification at line 10.")]
        [InlineData("parameterSeeds\np = 0.3;\n" + Optimizer, "No seed specified for parameter \"q\"")]
        [InlineData(Seeds + "optimizer\nnewton;\n", "Currently the only supported optimizer is \"fletch.\". at line 13.")]
        [InlineData(Seeds + "optimizer\nfletch,\nmaxIterations = many;\n", "Invalid value specified. at line 14.")]
        [InlineData(Seeds + "optimizer\nfletch,\nspeed = 1;\n", "Invalid key specified. at line 14.")]
        [InlineData(Seeds + "optimizer\nfletch,\nprecision = 1 = 2;\n", "Invalid format at line 14.")]
        public void SeedsAndOptimizerSettingsRefuseBadEntries(string sections, string message)
        {
            WorkspaceFileException e = Assert.Throws<WorkspaceFileException>(() => Model(Parameters + Variables + LikelihoodSection + sections));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void SeedsAndSettingsAreTakenFromSections()
        {
            // With no keys under "fletch", the defaults are 20000 iterations and a precision of
            // 1E-6.
            Model defaults = Model(All);
            Assert.Equal(20000, defaults.FletchMaxIterations);
            Assert.Equal(1E-6, defaults.FletchPrecision);

            Model model = Model(Parameters + Variables + LikelihoodSection + "parameterSeeds\nq = 0.6,\np = 0.3;\n" +
                "optimizer\nfletch,\nmaxIterations = 50,\nprecision = 1E-8,\nstepSize = 0.001,\nendingCriterion = 0.01,\ncalculateCovariance = true;\n");
            // Seeds come back in the order of the parameters section, p then q, even though the
            // seed section lists q first.
            Assert.Equal(new[] { 0.3, 0.6 }, model.ParameterSeeds);
            Assert.Equal(50, model.FletchMaxIterations);
            Assert.Equal(1E-8, model.FletchPrecision);
            Assert.Equal(0.001, model.FletchStepSize);
            Assert.Equal(0.01, model.OptimizerEndingCriterion);
        }

        [Fact]
        public void SymbolsBindToParametersAndVariables()
        {
            // The likelihood now refers to the variable pq, so at p = 0.3 and q = 0.6 the first
            // probability is 0.18 and the second is 1 - 0.18 = 0.82.
            Model model = Model(All.Replace("a, p,\nb, 1 - p;", "a, pq,\nb, 1 - pq;"));
            double[] parameters = { 0.3, 0.6 };
            Assert.Equal(0.18, model.ConvenienceFunctions.Single().Evaluate(parameters), 10);
            Assert.Equal(0.82, model.Likelihoods[0].CategoryProbabilities[1].Evaluate(parameters), 10);
        }

        [Fact]
        public void LikelihoodWithAndWithoutAbundanceParameter()
        {
            Model model = Model(Abundance);
            Likelihood withAbundance = model.Likelihoods[0];
            Assert.Equal("N", withAbundance.AbundanceParameter.Name);
            Assert.Equal(new[] { "a", "b" }, withAbundance.CategoryLabels);
            Assert.True(withAbundance.DoesSumToOne(AbundanceEstimates));
            // Multinomial log-likelihood: log(80! / (30! 20! 30!)) + 30 log 0.3 + 20 log 0.2 + 30
            // log 0.5, using the unobserved count of 30 and its probability 1 - p = 0.5.
            double expected = LogFactorial(80) - LogFactorial(30) - LogFactorial(20) - LogFactorial(30)
                + 30 * Math.Log(0.3) + 20 * Math.Log(0.2) + 30 * Math.Log(0.5);
            Assert.Equal(-expected, withAbundance.EvaluateNegLogLikelihood(AbundanceEstimates), 8);

            // "M" has no abundance parameter, so its total is the observed 5 + 15 = 20, with
            // probabilities q = 0.6 and 1 - q = 0.4.
            expected = LogFactorial(20) - LogFactorial(5) - LogFactorial(15) + 5 * Math.Log(0.6) + 15 * Math.Log(0.4);
            Assert.Equal(-expected, model.Likelihoods[1].EvaluateNegLogLikelihood(AbundanceEstimates), 8);

            // Each derivative matches a central difference of the negative log-likelihood.
            foreach (Likelihood likelihood in model.Likelihoods)
            {
                for (int i = 0; i < AbundanceEstimates.Length; i++)
                {
                    // Each parameter in turn, N included, is moved by 1E-5 in both directions, so
                    // the difference is divided by 2E-5 and must match to 4 places.
                    double[] up = (double[])AbundanceEstimates.Clone(), down = (double[])AbundanceEstimates.Clone();
                    up[i] += 1E-5;
                    down[i] -= 1E-5;
                    double difference = (likelihood.EvaluateNegLogLikelihood(up) - likelihood.EvaluateNegLogLikelihood(down)) / 2E-5;
                    Assert.Equal(difference, likelihood.EvaluateDerivative(AbundanceEstimates, model.Parameters[i].Name), 4);
                }
            }
        }

        [Fact]
        public void ResidualsIncludeUnobservedRow()
        {
            ResidualsCalculator residuals = new ResidualsCalculator();
            residuals.Calculate(Model(Abundance), AbundanceEstimates);
            Assert.Equal(new[] { "a", "b", "c", "d", "\"L\" unobserved" }, residuals.Categories);
            Assert.Equal(new double[] { 30, 20, 5, 15, 30 }, residuals.Observed);
            // Expected counts are N or the observed total times each probability: 80 * 0.3 = 24,
            // 80 * 0.2 = 16, 20 * 0.6 = 12, 20 * 0.4 = 8 and 80 * 0.5 = 40 for the unobserved row,
            // whose observed count is 30.
            Assert.Equal(new double[] { 24, 16, 12, 8, 40 }, residuals.Expected.Select(e => Math.Round(e, 10)));
            // Anscombe residual 1.5 * (y^(2/3) - mu^(2/3)) / mu^(1/6) for observed y and expected
            // mu.
            Assert.Equal(1.5 * (Math.Pow(30, 2 / 3.0) - Math.Pow(24, 2 / 3.0)) / Math.Pow(24, 1 / 6.0), residuals.AnscombeResiduals[0], 10);
            Assert.Equal(1.5 * (Math.Pow(30, 2 / 3.0) - Math.Pow(40, 2 / 3.0)) / Math.Pow(40, 1 / 6.0), residuals.AnscombeResiduals[4], 10);
        }

        /// <summary>
        /// For p * q the gradient is (q, p) = (0.6, 0.3): 0.36 * 0.01 + 2 * 0.18 * 0.002 + 0.09 *
        /// 0.04 = 0.00792. For q ^ 2 it is (0, 1.2): 1.44 * 0.04 = 0.0576. For p ^ q the test
        /// expects no value.
        /// </summary>
        [Theory]
        [InlineData("p * q", 0.00792)]
        [InlineData("q ^ 2", 0.0576)]
        [InlineData("p ^ q", null)]
        public void FunctionVarianceByDeltaMethod(string function, double? variance)
        {
            // Replaces the definition of the variable pq, the model's only convenience function.
            Model model = Model(All.Replace("p * q", function));
            double[,] covariance = { { 0.01, 0.002 }, { 0.002, 0.04 } };
            double? result = FunctionVariance.Calculate(model.ConvenienceFunctions[0], covariance, model.Parameters, new[] { 0.3, 0.6 });
            Assert.Equal(variance.HasValue, result.HasValue);
            Assert.Equal(variance ?? 0, result ?? 0, 10);
        }

        [Theory]
        [InlineData(LikelihoodSection, 1)]
        [InlineData("likelihood \"U\"\nu, 0.1 * exp(p),\nv, 1 - 0.1 * exp(p);\nlikelihood \"W\"\nw, 2 * log(p),\nz, 1 - 2 * log(p);\n", 2)]
        public void DimensionIsRankOfFactorsLessLikelihoods(string likelihoods, int dimension)
        {
            Assert.Equal(dimension, DimensionCalculator.CalculateDimension(Model(Parameters + Variables + likelihoods + Seeds + Optimizer)));
        }
    }
}
