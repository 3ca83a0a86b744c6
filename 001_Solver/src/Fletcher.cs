/*
 * Minimizes a scalar function of a parameter vector by a quasi-Newton method that uses only
 * function values. Gradients come from finite differences, and a Hessian approximation is kept as
 * packed factors that Sub1 updates after each line search. Optimize builds per-parameter
 * difference scales, allocates the gradient, packed-matrix and workspace arrays, and hands them to
 * Fletch. Fletch overwrites the caller's parameter vector with each accepted point. It runs a
 * forward-difference pass and then a central-difference pass, and returns Success only when the
 * second pass stops making progress. StepSize, Precision and MaxIterations must be set before
 * Optimize is called.
 */
using System;

namespace Solver
{
    // An implementation of the optimizing routine written in statlib
    public class Fletcher
    {
        public enum Status { Success, MaxIterations, Canceled, Two }
        /// <summary>
        /// Fraction of each parameter's magnitude scale used as its finite-difference step.
        /// </summary>
        public double StepSize { get; set; }
        /// <summary>
        /// Divided by the largest scaled direction component, this gives the shortest step length
        /// the line search will still try; a smaller value allows more halvings before a pass ends.
        /// </summary>
        public double Precision { get; set; }
        /// <summary>
        /// Limits line-search iterations, not function evaluations; Fletch keeps a separate
        /// evaluation count with its own fixed limits of 100000 and 1000000.
        /// </summary>
        public int MaxIterations { get; set; }

        // Used if the need arises to check the function value for canceled status 
        public double FunctionValue { get; set; }

        // Number of iterations
        public int NumIterations { get; set; }

        // Keeps track of the negative of the objective function so that we can determine
        // if it increased from the previous step.
        private double funcVal;

        // Runs the optimization routine
        public void Optimize(Func<double[], double> likelihoodFunc, double[] parameterVector)
        {
            // Size of the parameter vectors
            var numParameters = parameterVector.Length;


            // Magnitude of the parameter 
            double[] parameterMagnitudeVector = new double[numParameters];
            // Values under 1 in absolute size get a scale of 0.5, larger ones the largest power of
            // ten not above them: 250 gives 100, 1 gives 1 and 0.3 gives 0.5.
            for (int k = 0; k < parameterMagnitudeVector.Length; k++)
            {
                double numAbs = Math.Abs(parameterVector[k]);
                parameterMagnitudeVector[k] = (numAbs < 1.0) 
                    ? 0.5
                    : Math.Pow(10, Math.Floor(Math.Log10(numAbs)));
            }

            // Initialize all variables (including dummy variables) used by fletch 
            double[] grad = new double[numParameters];
            // hess holds the packed upper triangle of an n×n matrix, n(n+1)/2 entries (6 for n =
            // 3). wsp has four n-long blocks: trial point, search direction, and two scratch
            // blocks used by Sub1 and for the saved gradient.
            double[] hess = new double[numParameters * (numParameters + 1) / 2];
            double[] wsp = new double[numParameters * 4];

            // Get the initial function value and see if successful
            funcVal = likelihoodFunc(parameterVector);

            // Perform the loop and return status
            var status = Fletch(likelihoodFunc, parameterVector, grad, hess, wsp, parameterMagnitudeVector);
            // Only MaxIterations becomes an exception; on success parameterVector already holds
            // the best point found.
            if (status == Status.MaxIterations)
                throw new Exception("Maximum number of iterations exceeded in fletch");

            FunctionValue = funcVal;
        }

        private Status Fletch(Func<double[], double> likelihoodFunc, double[] parameterVector, double[] grad, 
            double[] hess, double[] wsp, double[] magnitudeVector)
        {
            // Needed for dummy variables
            int l, ii, jj, numParameters, kk;
            double t, dm1, dm2, alpha, tmp1, c, sig;
            double t1, t2, dtol, diff, alphn, d;
            bool test2;

            double dmin = 1.0;
            double alphao = 0.0;
            double relDif = 0.0;

            numParameters = parameterVector.Length;
            int hessN = numParameters * (numParameters + 1) / 2;

            // Initialize the hessian matrix
            ii = hessN;
            // Fills hess backwards so that it ends as the packed identity, with diagonal entries
            // at 0, n, 2n−1, …; for n = 3 this gives [1,0,0,1,0,1].
            for (jj = 0; jj < numParameters; jj++)
            {
                for (kk = 0; kk <= jj; kk++)
                {
                    hess[--ii] = 0.0;
                }
                hess[ii] = 1.0;
            }

            // Start the routine
            dm2 = funcVal;
            NumIterations = 0;

            // For a function that returns the same value twice at one point, d comes out zero and
            // is raised to 1, so the first trial step is −2/diff capped at 1.
            funcVal = likelihoodFunc(parameterVector);

            // Initial evaluation
            l = 1;
            d = funcVal - dm2;

            if (d <= 0) d = 1;

            // The first pass computes the gradient by forward differences,
            // the second pass by central differences.
            for (int evaluationPhase = 1; evaluationPhase <= 2; evaluationPhase++)
            {

                // Both passes restart from the current point. When the forward pass converges, the
                // search continues with central differences instead of ending.
                for (jj = 0; jj < numParameters; jj++)
                {
                    wsp[jj] = parameterVector[jj];
                }

                // First parameter evaluation phase (determine gradient)
                if (evaluationPhase == 1)
                {
                    // Calculate the gradient of the objective function
                    for (jj = 0; jj < numParameters; jj++)
                    {
                        dm2 = StepSize * magnitudeVector[jj];
                        wsp[jj] = wsp[jj] + dm2;
                        dm1 = likelihoodFunc(wsp);
                        grad[jj] = (dm1 - funcVal) / dm2;
                        wsp[jj] = wsp[jj] - dm2;
                    }
                    l = l + numParameters;
                }
                else if (evaluationPhase == 2) // Second evaluation phase
                {
                    for (jj = 0; jj < numParameters; jj++)
                    {
                        dm2 = StepSize * magnitudeVector[jj];
                        wsp[jj] = wsp[jj] + dm2;
                        dm1 = likelihoodFunc(wsp);
                        wsp[jj] = wsp[jj] - dm2 - dm2;
                        t1 = likelihoodFunc(wsp);
                        // Central differences cost two evaluations per parameter but cancel the
                        // first-order error term that the forward formula carries.
                        grad[jj] = (dm1 - t1) / (2 * dm2);
                        wsp[jj] = wsp[jj] + dm2;
                    }
                    l = l + 2 * numParameters;
                }

                if (NumIterations >= MaxIterations)
                {
                    return Status.MaxIterations;
                }

                // Loop Beginning
                while (true)
                {
                    NumIterations += 1; // Increment the number of iterations

                    // Compute inverse of hess time grad, answer is stored in the wsp variable 
                    wsp[0] = -grad[0];
                    // Forward substitution solves L·y = −grad. L is unit lower triangular, with
                    // its columns stored along the packed rows: kk starts at row 0's entry jj, and
                    // each kk += n − ii − 1 steps to the next row's entry in that column.
                    for (jj = 1; jj < numParameters; jj++)
                    {
                        kk = jj;
                        dm2 = -grad[jj];
                        for (ii = 0; ii <= jj - 1; ii++)
                        {
                            dm2 = dm2 - hess[kk] * wsp[ii];
                            kk = kk + numParameters - ii - 1;
                        }
                        wsp[jj] = dm2;
                    }

                    // Back substitution divides by the diagonal factors and subtracts the
                    // transposed part, which leaves the search direction in wsp[n..2n−1]; the last
                    // component needs no subtraction.
                    wsp[numParameters + numParameters - 1] = wsp[numParameters - 1] / hess[hessN - 1];
                    kk = hessN - 1;
                    for (ii = 0; ii < numParameters - 1; ii++)
                    {
                        kk = kk - 1;
                        dm2 = 0;
                        for (jj = 0; jj <= ii; jj++)
                        {
                            dm2 = dm2 + hess[kk--] * wsp[numParameters + numParameters + 1 - jj - 2];
                        }
                        wsp[numParameters + numParameters - ii - 2] = wsp[numParameters - ii - 2] / hess[kk] - dm2;
                    }

                    dtol = diff = 0.0;
                    // dtol becomes the largest direction component divided by its magnitude scale,
                    // and diff becomes grad·direction, the slope along the search direction.
                    for (ii = 0; ii < numParameters; ii++)
                    {
                        if (dtol * magnitudeVector[ii] < Math.Abs(wsp[numParameters + ii]))
                        {
                            dtol = Math.Abs(wsp[numParameters + ii]) / magnitudeVector[ii];
                        }
                        diff = diff + grad[ii] * wsp[numParameters + ii];
                    }

                    // If diff is not negative exit while loop
                    if (!(diff < 0))
                    {
                        // With no predicted descent the pass ends: the forward pass moves on to
                        // central differences, and the central pass returns Success.
                        break;
                    }

                    // Below alphn the scaled move is smaller than Precision. alpha starts at
                    // −2d/diff capped at 1, so d = 1 and diff = −4 give 0.5.
                    alphn = Precision / dtol;
                    alpha = -2.0 * d / diff;
                    if (alpha > 1) alpha = 1;

                    // relDif keeps the value before this line search and tmp1 sums every accepted
                    // step length. t records how the search went: 0 before anything, 1 once
                    // halving has been used, 2 when expansion stops.
                    relDif = funcVal;
                    tmp1 = 0;
                    t = 0;

                    test2 = false;
                    while (test2 == false)
                    {
                        if (NumIterations >= MaxIterations)
                        {
                            // Exceeded the maximum number of iterations
                            return Status.MaxIterations;
                        }

                        for (ii = 0; ii < numParameters; ii++)
                        {
                            // The trial point is x + alpha·direction; wsp[0..n−1] is overwritten
                            // on each try, while the direction block stays intact.
                            wsp[ii] = parameterVector[ii] + alpha * wsp[numParameters + ii];
                        }
                        dm2 = likelihoodFunc(wsp);
                        l = l + 1;

                        // A decrease is accepted. If no halving has happened, further moves of
                        // alpha along the direction are tried from each accepted point, with alpha
                        // doubling after every success.
                        if (dm2 < funcVal)
                        {
                            t1 = funcVal; // Temporary variable
                            tmp1 = tmp1 + alpha;
                            for (ii = 0; ii < numParameters; ii++)
                            {
                                parameterVector[ii] = wsp[ii];
                            }
                            funcVal = dm2;

                            // While statement
                            while (t == 0)
                            {
                                if (NumIterations > MaxIterations)
                                {
                                    return Status.MaxIterations;
                                }

                                if (l > 100000)
                                {
                                    return Status.MaxIterations;
                                }
                                for (ii = 0; ii < numParameters; ii++)
                                {
                                    wsp[ii] = parameterVector[ii] + alpha * wsp[numParameters + ii];
                                }
                                dm2 = likelihoodFunc(wsp);
                                l = l + 1;
                                if (dm2 >= funcVal)
                                {
                                    t = 2;
                                }
                                else
                                {
                                    // Expansion also stops, after accepting this point, once the
                                    // newest decrease funcVal − dm2 falls under 5/7 of the
                                    // decrease t1 − funcVal already made. With t1 = 10, funcVal =
                                    // 6 and dm2 = 4, 7·4 + 5·10 = 78 exceeds 72, so 4 is kept and
                                    // expansion ends.
                                    if (dm2 + t1 > funcVal + funcVal && 7 * dm2 + 5 * t1 > 12 * funcVal)
                                    {
                                        t = 2;
                                    }
                                    tmp1 = tmp1 + alpha;
                                    alpha = alpha * 2.0;
                                    for (ii = 0; ii < numParameters; ii++)
                                    {
                                        parameterVector[ii] = wsp[ii];
                                    }
                                    funcVal = dm2;
                                } // end else
                            } // End while

                            break;
                        }// End outer if statement
                        else // Second Phase
                        {
                            // Once alpha is below alphn the search gives up, and the test2 check
                            // below then ends this pass.
                            if (alpha < alphn)
                            {
                                test2 = true;
                                break;
                            }

                            if (NumIterations > MaxIterations || l > 1000000)
                            {
                                return Status.MaxIterations;
                            }
                            // After a failed trial at alpha, the midpoint is tried, and a decrease
                            // there is accepted at once.
                            alpha = alpha / 2.0;
                            for (ii = 0; ii < numParameters; ii++)
                            {
                                wsp[ii] = parameterVector[ii] + alpha * wsp[numParameters + ii];
                            }
                            t1 = likelihoodFunc(wsp);
                            l = l + 1;
                            t = 1;
                            if (t1 < funcVal)
                            {
                                tmp1 = tmp1 + alpha;
                                funcVal = t1;
                                for (ii = 0; ii < numParameters; ii++)
                                {
                                    parameterVector[ii] = wsp[ii];
                                }
                                break;
                            }

                            // Calculate a new alpha by quadratic interpolation
                            var tmpQuad = (funcVal + dm2) - (t1 + t1);
                            var tmpLin = (funcVal - dm2) * 0.5;
                            c = (tmpQuad > 0) ? 1 + tmpLin / tmpQuad : 0.1;
                            if (c < 0.1) c = 0.1;
                            alpha = alpha * c;

                        }

                    }
                    // A pass ends when the step collapsed below alphn, or when a search that used
                    // halving moved less than alphn in total.
                    if (test2 == true || (t == 1 && tmp1 < alphn))
                    {
                        break;
                    }

                    // alpha now holds the total step actually taken, which the update below needs.
                    // Only after this copy can tmp1 be reused as scratch in the central-difference
                    // loop.
                    alpha = tmp1;

                    // The old gradient is saved in the last workspace block before the gradient is
                    // recomputed at the new point.
                    for (ii = 0; ii < numParameters; ii++)
                    {
                        wsp[ii] = parameterVector[ii];
                        wsp[numParameters * 3 + ii] = grad[ii];
                    }

                    // Calculate the gradients using either the forward or central finite difference
                    if (evaluationPhase == 1)
                    {
                        for (ii = 0; ii < numParameters; ii++)
                        {
                            var h = magnitudeVector[ii] * StepSize;
                            wsp[ii] = wsp[ii] + h;
                            dm2 = likelihoodFunc(wsp);
                            grad[ii] = (dm2 - funcVal) / h;
                            wsp[ii] = wsp[ii] - h;
                        }
                        l = l + numParameters;
                    }
                    else if (evaluationPhase == 2)
                    {
                        for (ii = 0; ii < numParameters; ii++)
                        {
                            var h = magnitudeVector[ii] * StepSize;
                            wsp[ii] = wsp[ii] + h;
                            dm2 = likelihoodFunc(wsp);
                            wsp[ii] = wsp[ii] - h - h;
                            tmp1 = likelihoodFunc(wsp);
                            grad[ii] = (dm2 - tmp1) / (2 * h);
                            wsp[ii] = wsp[ii] + h;
                        }
                        l = l + 2 * numParameters;
                    }

                    if (NumIterations >= MaxIterations)
                    {
                        // Exceeded the maximum number of iterations
                        return Status.MaxIterations;
                    }
                    // Moves the saved old gradient into wsp[0..n−1] before Sub1 overwrites the
                    // last block, and forms dm2 as the new gradient's slope along the direction.
                    dm2 = 0;
                    for (ii = 0; ii < numParameters; ii++)
                    {
                        wsp[ii] = wsp[numParameters * 3 + ii];
                        dm2 = dm2 + grad[ii] * wsp[numParameters + ii];
                    }
                    // d becomes the decrease this iteration achieved, which sets the next starting
                    // alpha through −2d/diff.
                    d = relDif - funcVal;
                    t2 = dm2 - diff;
                    // t2 is the change in slope along the direction. The factors are updated only
                    // when t2 is positive; otherwise the old ones are kept.
                    if (t2 > 0)
                    {
                        // The two branches build different first update vectors from the new and
                        // old gradients. Either way, a second rank-one update follows along the
                        // old gradient, with weight 1/diff or −alphao.
                        if (t2 + alpha * diff <= 0)
                        {
                            for (ii = 0; ii < numParameters; ii++)
                            {
                                wsp[numParameters + ii] = grad[ii] - wsp[ii];
                            }
                            sig = 1.0 / (alpha * t2);
                        }
                        else
                        {
                            alphao = alpha / (t2 - alpha * diff);
                            dm1 = t2 * alphao - 1;
                            for (ii = 0; ii < numParameters; ii++)
                            {
                                wsp[numParameters + ii] = dm1 * wsp[ii] + grad[ii];
                            }
                            sig = 1 / (alphao * t2 * t2);
                        }

                        Sub1(hess, wsp, sig, dmin, numParameters);

                        for (ii = 0; ii < numParameters; ii++)
                        {
                            wsp[numParameters + ii] = wsp[ii];
                        }

                        sig = (t2 + alpha * diff <= 0) ? 1.0 / diff : -alphao;
                        Sub1(hess, wsp, sig, dmin, numParameters);
                    }
                }
            }

            return Status.Success;
        }


        /// <summary>
        /// Applies a rank-one update sig·z·zᵀ, with z taken from wsp[n..2n−1], to the matrix held
        /// as packed unit-lower-triangular and diagonal factors. It first solves L·w = z into
        /// wsp[2n..3n−1], then walks the diagonal updating each factor and the remaining weight
        /// sig, and finally adjusts the off-diagonal entries row by row. dmin is a copy, so any
        /// lowering of it lasts only for this call. The block wsp[3n..4n−1] is overwritten here,
        /// which is why the caller moves the saved gradient out first.
        /// </summary>
        private void Sub1(double[] hess, double[] wsp, double sig, double dmin, int numParams)
        {
            // L has a unit diagonal, so w's first component equals z's first component.
            wsp[numParams + numParams] = wsp[numParams];
            int k;
            double v, u;

            for (int i = 1; i < numParams; i++)
            {
                k = i;
                v = wsp[numParams + i];
                for (int j = 0; j <= i - 1; j++)
                {
                    v = v - hess[k] * wsp[numParams + numParams + j];
                    k = k + numParams - j - 1;
                }
                wsp[numParams + numParams + i] = v;
            }
            k = 0;
            for (int i = 0; i < numParams; i++)
            {
                v = wsp[numParams + numParams + i];
                u = hess[k] + sig * v * v;

                // A non-positive diagonal factor is replaced by dmin so that the direction solve
                // can still divide by every diagonal entry.
                if (u <= 0) u = dmin;
                if (u < dmin) dmin = u;
                hess[k] = u;
                wsp[3 * numParams + i] = v * sig / u;
                sig = sig - u * wsp[3 * numParams + i] * wsp[3 * numParams + i];
                k = k + numParams - i;
            }

            k = 0;
            for (int i = 0; i < numParams - 1; i++)
            {
                ++k;
                for (int j = i + 1; j < numParams; j++)
                {
                    wsp[numParams + j] = wsp[numParams + j] - hess[k] * wsp[numParams + numParams + i];
                    hess[k++] += wsp[3 * numParams + i] * wsp[numParams + j];
                }
            }
        }
    }
}
