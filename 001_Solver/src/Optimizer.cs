/*
 * Runs a Fletcher minimization of the supplied function with this object's settings and collects
 * the result. Solve passes the caller's array, which Fletcher updates in place, so Solution refers
 * to that same array afterwards. MaxIterations must be set to a positive value first: at its
 * default of 0, Fletch stops at its first check and Fletcher.Optimize throws.
 */
using System;

namespace Solver
{
    public class Optimizer
    {
        public int MaxIterations { get; set; }
        public double Precision { get; set; }
        public double StepSize { get; set; }
        public double[] Solution { get; set; }
        public double Value { get; set; }
        public int NumIterations { get; set; }
        private Func<double[], double> negLogLikelihoodFunction;

        public Optimizer(Func<double[], double> negLogLikelihoodFunction)
        {
            this.negLogLikelihoodFunction = negLogLikelihoodFunction;
        }

        public void Solve(double[] parameters)
        {
            // Using Fletcher method
            var fletcher = new Fletcher();
            fletcher.MaxIterations = MaxIterations;
            fletcher.Precision = Precision;
            fletcher.StepSize = StepSize;

            // Optimize the parameters
            // The result will be stored back in "parameters".
            fletcher.Optimize(negLogLikelihoodFunction, parameters);

            // Return the results
            Solution = parameters;
            Value = fletcher.FunctionValue;
            NumIterations = fletcher.NumIterations;
        }
    }
}
