/*
 * Estimates a covariance matrix for fitted parameters by differentiating a scalar function of them
 * twice numerically and inverting the resulting Hessian. The constructor only stores the function
 * and the estimates. Calculate must run before CovarianceMatrix or Variances are read, because
 * both stay null until then. CalculateHessian evaluates the function at the estimates and at
 * perturbed copies of them. Calculate then factors that matrix by Cholesky decomposition, takes
 * the inverse and copies its diagonal out as per-parameter variances.
 */
using System;
using Accord.Math;
using Accord.Math.Decompositions;



namespace Solver
{
    public class CovarianceCalculator
    {
        private Func<double[], double> logLikelihoodFunction;
        private double[] parameterEstimates;

        public double[,] CovarianceMatrix { get; set; }
        public double[] Variances { get; set; }

        public CovarianceCalculator(Func<double[], double> logLikelihoodFunction, double[] parameterEstimates)
        {
            this.logLikelihoodFunction = logLikelihoodFunction;
            this.parameterEstimates = parameterEstimates;
        }

        public void Calculate()
        {
            double[,] hessian = CalculateHessian();

            // Cholesky factorization assumes a symmetric positive-definite Hessian, which a
            // function has at a strict local minimum; the mirrored fill in CalculateHessian
            // supplies the symmetry.
            CholeskyDecomposition cholDecomp = new CholeskyDecomposition(hessian, false, false);
            CovarianceMatrix = cholDecomp.Inverse();

            Variances = new double[parameterEstimates.Length];

            for (int i = 0; i < parameterEstimates.Length; i++)
            {
                // Variances[i] lines up with parameterEstimates[i], since each variance is the
                // matching diagonal entry.
                Variances[i] = CovarianceMatrix[i, i];
            }


        }

        private double[,] CalculateHessian()
        {
            // The step is relative: with dh = 1e-5 and an estimate of 200 the perturbation is
            // 0.002. An estimate of exactly zero takes dh itself as its step.
            double dh = 0.00001;
            // The loops compute only the lower triangle and mirror each off-diagonal value, so the
            // function is called 1 + 2n + 2n(n−1) times, e.g. 19 for n = 3.
            double[,] h = new double[parameterEstimates.Length, parameterEstimates.Length];
            double dh1, dh2, L0, L1, L2, L3, L4;

            // Create a vector to hold the augmented values
            double[] tempVec = new double[parameterEstimates.Length];
            for (int i = 0; i < parameterEstimates.Length; i++)
            {
                tempVec[i] = parameterEstimates[i];
            }

            // Model at initial values
            L0 = logLikelihoodFunction(parameterEstimates);


            for (int i = 0; i < parameterEstimates.Length; i++)
            {
                // A negative estimate gives a negative step; the diagonal formula squares it, and
                // in the cross formula the points and the denominator flip together, so the
                // results keep their sign.
                dh1 = parameterEstimates[i] == 0 ? dh : dh * parameterEstimates[i];

                for (int j = 0; j <= i; j++)
                {

                    if (i == j)
                    {
                        tempVec[i] = parameterEstimates[i] + dh1;
                        L1 = logLikelihoodFunction(tempVec);
                        tempVec[i] = parameterEstimates[i] - dh1;
                        L2 = logLikelihoodFunction(tempVec);
                        h[i, j] = (L1 - 2 * L0 + L2) / (dh1 * dh1);
                    }
                    else
                    {
                        dh2 = parameterEstimates[j] == 0 ? dh : dh * parameterEstimates[j];
                        // The four evaluations visit (+i,+j), (+i,−j), (−i,−j) and (−i,+j) into
                        // L1, L2, L3 and L4, which gives the central cross-difference for the
                        // mixed second derivative.
                        tempVec[i] = parameterEstimates[i] + dh1;
                        tempVec[j] = parameterEstimates[j] + dh2;
                        L1 = logLikelihoodFunction(tempVec);
                        tempVec[j] = parameterEstimates[j] - dh2;
                        L2 = logLikelihoodFunction(tempVec);
                        tempVec[i] = parameterEstimates[i] - dh1;
                        L3 = logLikelihoodFunction(tempVec);
                        tempVec[j] = parameterEstimates[j] + dh2;
                        L4 = logLikelihoodFunction(tempVec);
                        h[i, j] = (L1 - L4 - L2 + L3) / (4 * dh1 * dh2);
                        h[j, i] = h[i, j];
                    }
                    // Restoring both coordinates returns tempVec to the estimates, so the next
                    // pair perturbs only its own two entries.
                    tempVec[i] = parameterEstimates[i];
                    tempVec[j] = parameterEstimates[j];
                }
            }
            return h;
        }

    }
}
