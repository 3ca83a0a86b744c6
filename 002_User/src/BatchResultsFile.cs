using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UserLib;

namespace User
{
    /// <summary>
    /// Class to write the results of a batch mode run to a file.
    /// </summary>
    public class BatchResultsFile
    {
        /// <summary>
        /// Write the results of a batch run to a file.
        /// </summary>
        /// <remarks>
        /// If the file already exists, the results are appended to the end of the file.
        /// In Stara-Calc the convenience functions are functions of the model's parameters.
        /// They are loaded into a Symbol class object.
        /// </remarks>
        /// <param name="fileName">the output file</param>
        /// <param name="model">the model's parameters and (solved) convenience functions</param>
        /// <param name="parameterEstimates">the parameter estimates</param>
        /// <param name="covarianceMatrix">the covariance matrix</param>
        public void WriteResults(string fileName, Model model, double[] parameterEstimates, double[,] covarianceMatrix)
        {
            double[] estimateErrors = new double[parameterEstimates.Length];
            for (int k = 0; k < parameterEstimates.Length; k++)
            {
                // The standard error of each estimate is the square root of its diagonal
                // covariance entry. For example, a variance of 0.04 gives an s.e. of 0.2.
                estimateErrors[k] = Math.Sqrt(covarianceMatrix[k, k]);
            }

            // The header is written only when the file does not exist yet, so later runs append
            // data rows under the first header. If the model's parameters or functions change
            // between runs, the columns will no longer line up with that header.
            if (!File.Exists(fileName)) // Header portion is written only when first creating the file.
            {
                // Write a header to the file.
                //   Parameters precede functions of the parameters. They are in the order specified by the model file.
                StringBuilder nameLine = new StringBuilder();
                foreach (Parameter p in model.Parameters)
                {
                    nameLine.Append(p.Name + ",s.e.,");
                }
                foreach (Symbol sym in model.ConvenienceFunctions)
                {
                    nameLine.Append(sym.Name + ",s.e.,");
                }
                string s = nameLine.ToString();
                // This drops the trailing comma left by the last ",s.e.," pair.
                s = s.Substring(0, s.Length - 1);
                StreamWriter sw = new StreamWriter(fileName);
                sw.WriteLine(s);
                sw.Close();
            }

            using (StreamWriter sw = new StreamWriter(fileName, true))
            {
                StringBuilder sb = new StringBuilder();
                // Zip pairs each estimate with its error by position. Both arrays have the same
                // length, so no values are dropped.
                IEnumerable<(double estimate, double se)> parameters = parameterEstimates.Zip(
                    estimateErrors,
                    (estimate, se) => (estimate, se)
                );
                foreach ((double estimate, double se) in parameters)
                {
                    sb.Append(FormattableString.Invariant($"{estimate},{se},"));
                }

                // These are always functions of the model's parameters that do not contain state variables.
                foreach (Symbol symbol in model.ConvenienceFunctions)
                {
                    // Functions are evaluated at the fitted estimates, so each row's columns
                    // follow the header order: parameters first, then functions.
                    sb.Append(FormattableString.Invariant($"{symbol.Evaluate(parameterEstimates)},"));
                    // Get the function's error.
                    double? funcVariance = FunctionVariance.Calculate(symbol, covarianceMatrix, model.Parameters, parameterEstimates);
                    // A function whose variance cannot be computed is written as "na", so the row
                    // keeps the same number of columns.
                    var funcError = !funcVariance.HasValue ? "na" : Math.Sqrt(funcVariance.Value).ToString(CultureInfo.InvariantCulture);
                    sb.Append(funcError + ",");
                }

                // Write the line to the file.
                string s = sb.ToString();
                // This removes the trailing comma so the row has as many fields as the header.
                sw.WriteLine(s.Substring(0, s.Length - 1));
            }
        }
    }
}
