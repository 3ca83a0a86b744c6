/*
 * Checks the optimizer and the covariance calculator against a quadratic whose minimum and second
 * derivatives are known in closed form.
 */
using System;
using Solver;
using Xunit;

namespace Tests
{
    public class SolverTests
    {
        // A quadratic bowl with a cross term, lowest at (2, 5).
        private static double Bowl(double[] x)
        {
            // The second derivatives are 4 in a, 1 across a and b, and 2 in b, and the value at
            // (2, 5) is 0.
            double a = x[0] - 2, b = x[1] - 5;
            return 2 * a * a + a * b + b * b;
        }

        [Fact]
        public void OptimizerFindsMinimum()
        {
            Optimizer optimizer = new Optimizer(Bowl) { MaxIterations = 1000, Precision = 1E-8, StepSize = 1E-6 };
            optimizer.Solve(new[] { 1.0, 1.0 });
            Assert.Equal(2, optimizer.Solution[0], 4);
            Assert.Equal(5, optimizer.Solution[1], 4);
            Assert.Equal(0, optimizer.Value, 7);
        }

        [Fact]
        public void OptimizerStopsAtIterationLimit()
        {
            // A single iteration is not enough to reach the minimum from (1, 1), so Solve must
            // throw with this exact message.
            Optimizer optimizer = new Optimizer(Bowl) { MaxIterations = 1, Precision = 1E-8, StepSize = 1E-6 };
            Exception e = Assert.Throws<Exception>(() => optimizer.Solve(new[] { 1.0, 1.0 }));
            Assert.Equal("Maximum number of iterations exceeded in fletch", e.Message);
        }

        [Fact]
        public void CovarianceIsInverseOfSecondDerivatives()
        {
            // The second derivatives of Bowl are [[4, 1], [1, 2]], whose inverse is [[2, -1], [-1, 4]] / 7.
            CovarianceCalculator calculator = new CovarianceCalculator(Bowl, new[] { 2.0, 5.0 });
            calculator.Calculate();
            Assert.Equal(2 / 7.0, calculator.CovarianceMatrix[0, 0], 4);
            Assert.Equal(-1 / 7.0, calculator.CovarianceMatrix[0, 1], 4);
            Assert.Equal(-1 / 7.0, calculator.CovarianceMatrix[1, 0], 4);
            // Variances[1] is the diagonal entry [1, 1] of the inverse, 4/7.
            Assert.Equal(4 / 7.0, calculator.Variances[1], 4);
        }
    }
}
