/*
 * Fits the model parameters by minimising the model's negative log-likelihood with
 * Solver.Optimizer, starting from the model's parameter seeds and using the model's iteration,
 * step and precision settings. It solves twice, then keeps restarting from the latest solution
 * until two consecutive final values differ by no more than OptimizerEndingCriterion. Each stage
 * is logged, and the last solution is stored in Solution.
 */
using System;
using Solver;

// ReSharper disable once CheckNamespace
namespace UserLib
{
    public class Estimator
    {
        public double[] Solution { get; set; }

        public void Estimate(IMessageLogger messageLogger, Model model)
        {
            var parameterSeeds = model.ParameterSeeds;

            var optimizer = new Solver.Optimizer(model.EvaluateNegLogLikelihood)
            {
                MaxIterations = model.FletchMaxIterations, 
                StepSize = model.FletchStepSize, 
                Precision = model.FletchPrecision,
            };

            messageLogger.LogMessage("Estimating parameters...");

            var currentValue = model.EvaluateNegLogLikelihood(parameterSeeds);
            messageLogger.LogMessage($"Starting function value: {currentValue}");

            optimizer.Solve(parameterSeeds);

            parameterSeeds = optimizer.Solution;
            var nextValue = optimizer.Value;
            messageLogger.LogMessage($"Ending function value: {nextValue}");
            messageLogger.LogMessage($"Number of interations: {optimizer.NumIterations}");

            messageLogger.LogMessage("Re-estimating...");
            optimizer.Solve(parameterSeeds);

            parameterSeeds = optimizer.Solution;
            var newValue = optimizer.Value;
            messageLogger.LogMessage($"Ending function value: {newValue}");
            messageLogger.LogMessage($"Number of interations: {optimizer.NumIterations}");

            // Example with a criterion of 0.05: final values of 10.5 and then 10.2 differ by 0.3,
            // so another solve runs. If that solve ends at 10.19, the gap to 10.2 is 0.01 and the
            // loop stops.
            while (Math.Abs(nextValue - newValue) > model.OptimizerEndingCriterion)
            {
                messageLogger.LogMessage("Re-estimating...");
                nextValue = newValue;
                parameterSeeds = optimizer.Solution;
                optimizer.Solve(parameterSeeds);
                newValue = optimizer.Value;
                messageLogger.LogMessage($"Ending function value: {newValue}");
                messageLogger.LogMessage($"Number of interations: {optimizer.NumIterations}");
            }

            Solution = optimizer.Solution;
            messageLogger.LogMessage("Estimation complete.");
        }
    }
}
