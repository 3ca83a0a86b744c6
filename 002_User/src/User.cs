using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Solver;
using UserLib;

namespace User
{

    /// <summary>
    /// Stara-Calc optional command line arguments.
    /// </summary>
    /// <remarks>
    /// The syntax of the command line accepted by the program is as follows:
    /// <code>
    /// StaraCalc.exe workspaceFile
    /// StaraCalc.exe workspaceFile -output outputPrefix
    /// StaraCalc.exe workspaceFile -output outputPrefix -counts categoryCountFile
    /// StaraCalc.exe workspaceFile -batch -output outputFile -counts categCountFile
    /// </code>
    /// </remarks>
    public class CommandLineArguments
    {
        /// <summary>
        /// Check if the program should just validate the model file and exit.
        /// </summary>
        public bool Validate { get; set; }

        /// <summary>
        /// Check if we are running in batch mode.
        /// </summary>
        public bool BatchMode { get; set; }

        /// <summary>
        /// Gets or sets the category counts file.
        /// </summary>
        public string CountsFile { get; set; }

        /// <summary>
        /// Get or sets the output file prefix.
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// Gets or sets the workspace filename.
        /// </summary>
        public string WorkspaceFile { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the name of the Stara-Calc program.
        /// </summary>
        public string ProgramName { get; set; }

        /// <summary>
        /// Gets or sets the version of the Stara-Calc program.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets if we are checking for updates.
        /// </summary>
        public bool CheckForUpdates { get; set; }

        /// <summary>
        /// Gets or sets if we are displaying program help.
        /// </summary>
        public bool DisplayHelp { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandLineArguments()
        {
            Version = GetAssemblyFileVersion();
            ProgramName = Process.GetCurrentProcess().ProcessName;
            CheckForUpdates = false;
            DisplayHelp = false;
        }

        /// <summary>
        /// Get a string that describes how the program should be used.
        /// </summary>
        /// <returns>the usage message</returns>
        public string UsageMessage()
        {
            string message = ProgramName + " " + Version + "\n" +
                "Usage:\n" + 
                ProgramName + " -help\n" + 
                ProgramName + " -update\n" + 
                ProgramName + " workspaceFile -validate\n" +
                ProgramName + " workspaceFile -output output-prefix\n" +
                ProgramName + " workspaceFile -output output-prefix -counts category-counts-file\n" +
                ProgramName + " workspaceFile -batch -output output-file -counts category-counts_file";
            return message;
        }

        /// <summary>
        /// Process the program's command line.
        /// </summary>
        /// <param name="args">An array of arguments</param>
        /// <returns>true = command line parsed successfully</returns>
        public bool Parse(string[] args)
		{
            // With no arguments the program shows the usage message instead of failing.
            if (args.Length == 0)
            {
                DisplayHelp = true;
                return true;
            }

			// These are reset so that a second call to Parse does not carry over values from an
			// earlier call.
			bool success = true;
			OutputFile = null;
			WorkspaceFile = null;
			CountsFile = null;
			BatchMode = false;

			// When there is only one argument, it should either be the -help or -update command.
			if (args.Length == 1)
			{
				// A lone "-help" or "-update" is a command, not a workspace file name. Any other
				// single argument falls through and is taken as the workspace file.
				if (args[0] == "-help")
				{
                    DisplayHelp = true;
					return true;
				}
				if (args[0] == "-update")
				{
                    CheckForUpdates = true;
                    return true;
				}
			}

			// The workspace file is always the first in the sequence.
			WorkspaceFile = args[0];

			// Options start after the workspace file at index 0.
			int i = 1;
			// Non-short-circuit & is used here. Because success is a plain bool, the result is the
			// same as with &&.
			while (i < args.Length & success)
			{
				switch (args[i])
				{
                    // Option handling stops at "-help", "-update" or "-validate", and anything
                    // after them is ignored. Those commands also skip ValidateCommandLine, so no
                    // output file is needed for them.
                    case "-help":
                        DisplayHelp = true;
                        return true;
					case "-update":
						CheckForUpdates = true;
						return true;
					case "-validate":
						// "-validate" is accepted only as "workspaceFile -validate" with exactly
						// two arguments. Validate is set even when the count is wrong, but Parse
						// then returns false with no error message, so the usage text is shown.
						return ProcessValidate(args);
					case "-output":
						success = ProcessOutputFile(i, args);
						// This skips the option and its value. If the value is missing, success
						// becomes false and the loop ends before the index is used again.
						i += 2;
						break;
					case "-counts":
						success = ProcessCountsFile(i, args);
						i += 2;
						break;
					case "-batch":
						BatchMode = true;
						i++;
						break;
					default:
						ErrorMessage = "Unrecognized command line argument \"" + args[i] + "\"";
						return false;
				}
			}
			if (!success)
			{
				ErrorMessage = "Invalid command line syntax";
				return false;
			}

			return ValidateCommandLine();
		}

		/// <summary>
		/// Process the validate program command.
		/// </summary>
		/// <param name="args">the command line arguments</param>
		/// <returns>true = valid program command</returns>
		private bool ProcessValidate(string[] args)
		{
			Validate = true;
			if (args.Length != 2)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Process the output file.
		/// </summary>
		/// <param name="index">position in the command array</param>
		/// <param name="args">the command line arguments</param>
		/// <returns>true = output file</returns>
		private bool ProcessOutputFile(int index, string[] args)
		{
			// The option must not be the last argument, because its value follows it. For example,
			// with 3 arguments an option at index 2 has no value.
			if (index >= args.Length - 1)
			{
				return false;
			}
			// The increment only changes the local copy of index. The caller's position is
			// advanced separately by 2.
			OutputFile = args[index += 1];
			return true;
		}

		/// <summary>
		/// Process the counts file.
		/// </summary>
		/// <param name="index">position in the command array</param>
		/// <param name="args">the command line arguments</param>
		/// <returns>true = counts file</returns>
		private bool ProcessCountsFile(int index, string[] args)
		{
			if (index >= args.Length - 1)
			{
				return false;
			}
			CountsFile = args[index += 1];
			return true;
		}

		/// <summary>
		/// Verify the command line.
		/// </summary>
		/// <returns>true = command line OK</returns>
		private bool ValidateCommandLine()
		{
			// A counts file is optional outside batch mode, where estimation runs without category
			// counts. In batch mode both files are needed, because the results are appended to a
			// single file.
			if (BatchMode) // Both output and counts file are required.
			{
				if (string.IsNullOrEmpty(OutputFile) || string.IsNullOrEmpty(CountsFile))
				{
					ErrorMessage = "Both an output file and counts file must be specified in batch mode.";
					return false;
				}
			}
			else
			{
				if (string.IsNullOrEmpty(OutputFile))
				{
					ErrorMessage = "An output file prefix must be specified.";
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Get the version of the program from the version of the calling assembly.
		/// </summary>
		/// <returns>the assembly version</returns>
		public static string GetAssemblyFileVersion()
		{
			Assembly a = Assembly.GetExecutingAssembly();
			FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(a.Location);
			string v = myFileVersionInfo.FileVersion;
			return v.Substring(0, v.Length - 2);
		}
    }
    
    /// <summary>
    /// Class to write a message to the Windows console instead of to a file.
    /// </summary>
    class ConsoleMessageLogger : IMessageLogger
    {
        /// <summary>
        /// Write a message to the standard output device.
        /// </summary>
        /// <param name="message">message to display</param>
        public void LogMessage(string message)
        {
            Console.WriteLine(message);
        }
    }

 
    /// <summary>
    /// Class to write the covariance matrix to a file.
    /// </summary>
    static public class CovarianceFile
    {
        /// <summary>
        /// Write the output to the designated file.
        /// </summary>
        /// <param name="sw">the StreamWriter</param>
        /// <param name="model">the model's parameters</param>
        /// <param name="covarianceMatrix">the covariance matrix</param>
        public static void Write(StreamWriter sw, Model model, double[,] covarianceMatrix)
        {
            // Write the header.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The leading empty cell leaves the top-left corner blank, so the parameter names line
            // up over the matrix columns.
            sb.Append(",");
            foreach (Parameter par in model.Parameters)
            {
                sb.Append(par.Name + ",");
            }
            string s = sb.ToString();
            // This removes the trailing comma so the header has one field per column.
            sw.WriteLine(s.Substring(0, s.Length - 1));

            // Fill in the covariance matrix.
            for (int k = 0; k < model.Parameters.Count(); k++)
            {
                // A new builder is used for each row so that earlier rows are not repeated.
                sb = new System.Text.StringBuilder();
                // write the parameter name as the first column in the row
                sb.Append(model.Parameters[k].Name + ",");
                for (int j = 0; j < model.Parameters.Count(); j++)
                {
                    // Row k, column j holds the covariance of parameter k with parameter j. The
                    // full symmetric matrix is written, not just one triangle.
                    sb.Append(covarianceMatrix[k, j].ToString(CultureInfo.InvariantCulture) + ",");
                }
                s = sb.ToString();
                sw.WriteLine(s.Substring(0, s.Length - 1));
            }
        }
    }
    
    /// <summary>
    /// Class to write the results of fitting the parameter estimates to an output file.
    /// </summary>
    static public class EstimatesFile
    {
        /// <summary>
        /// Write the output to the designated file.
        /// </summary>
        /// <param name="sw">the output StreamWriter</param>
        /// <param name="model">the model's parameters and other symbols</param>
        /// <param name="parameterEstimates">the parameter estimates</param>
        /// <param name="covarianceMatrix">the covariance matrix</param>
        public static void Write(StreamWriter sw, Model model, double[] parameterEstimates, double[,] covarianceMatrix)
        {
            // Write the parameter information.
            sw.WriteLine("Name,Estimate,s.e.");
            // Rows follow the order of the estimates. This assumes model.Parameters is in the same
            // order as the solver's solution vector.
            for (int i = 0; i < parameterEstimates.Length; i++)
            {
                sw.Write(model.Parameters[i].Name + ",");
                sw.Write(parameterEstimates[i].ToString(CultureInfo.InvariantCulture) + ",");
                sw.WriteLine(Math.Sqrt(covarianceMatrix[i, i]).ToString(CultureInfo.InvariantCulture));
            }

            // Write the convenience function information. These statements are always functions of the model parameters.
            for (int i = 0; i < model.ConvenienceFunctions.Count(); i++)
            {
                sw.Write(model.ConvenienceFunctions[i].Name + ",");
                sw.Write(model.ConvenienceFunctions[i].Evaluate(parameterEstimates).ToString(CultureInfo.InvariantCulture) + ",");
                // Get the function's error.
                double? funcVariance = FunctionVariance.Calculate(model.ConvenienceFunctions[i], covarianceMatrix, model.Parameters, parameterEstimates);
                // "na" is written when the function's variance cannot be computed, which keeps the
                // three-column layout.
                if (!funcVariance.HasValue)
                {
                    sw.WriteLine("na");
                }
                else
                {
                    double funcError = Math.Sqrt(funcVariance.Value);
                    sw.WriteLine(funcError.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
    }

    /// <summary>
    /// Main program class.
    /// </summary>
    class Program
    {
        // Calculates the MSS dimension for the likelihood components of the model.
        static Func<Model, int> calculateLikelihoodMSSDimension = (Model model) => DimensionCalculator.CalculateDimension(model);

        /// <summary>
        /// Entry point for the console program.
        /// </summary>
        /// <param name="args">command line arguments</param>
        static void Main(string[] args)
        {
            // **************************************************
            //   Part 1.   Validate the inputs and outputs
            // **************************************************
            bool success = true;

            // Process the command line arguments.
            CommandLineArguments clargs = new CommandLineArguments();
            // Parse can return false without setting ErrorMessage, for example on a malformed
            // -validate. In that case the usage text is shown instead of an error.
            if (!clargs.Parse(args))
            {
                if (string.IsNullOrEmpty(clargs.ErrorMessage))
                {
                    Console.WriteLine(clargs.UsageMessage());
                }
                else
                {
                    Console.WriteLine(clargs.ErrorMessage);
                }
                success = false;
            }
            else
            {
                if (clargs.DisplayHelp || clargs.CheckForUpdates)
                {
                    if (clargs.DisplayHelp)
                    {
                        Console.WriteLine(clargs.UsageMessage());
                    }
                    else
                    {
                        AutoUpdater updateCommand = new AutoUpdater();
                        updateCommand.CheckForUpdates();
                    }
                    // Exit ends the process here, so help and update requests never reach the
                    // workspace checks.
                    System.Environment.Exit(0); // Valid exit when displaying help or checking for an update.
                }

                // After -help and -update there should be at least one more argument.
                if (string.IsNullOrEmpty(clargs.WorkspaceFile))
                {
                    Console.WriteLine("Workspace file name required.");
                    success = false;
                }
                else if (!File.Exists(clargs.WorkspaceFile))
                {
                    Console.WriteLine("Workspace file \"" + clargs.WorkspaceFile + "\" not found.");
                    success = false;
                }
            }
            if (!success)
            {
                // Problems with the command line call. Terminate program.
                System.Environment.Exit(1);
            }

            // **************************************************
            //   Part 2.   Read the workspace file and
            //             validate the probability functions
            // **************************************************
            // Create the features of the model.
            Model model = null;
            WorkspaceParser workspaceParser = null;
            try
            {
                using (StreamReader sr = new StreamReader(clargs.WorkspaceFile))
                {
                    WorkspaceFileReader wfr = new WorkspaceFileReader(sr);
                    workspaceParser = new WorkspaceParser();
                    workspaceParser.Parse(wfr);
                    model = new Model(workspaceParser);
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
                // Exit does not return, so model is never used while still null after a failed
                // read.
                System.Environment.Exit(1);
            }

            // The probability check uses a test parameter vector because no estimates exist yet.
            double[] startParameters = model.CreateTestParameterVector();

            // Validate probability expressions.
            success = true;
            // Every likelihood is checked before exiting, so all failing likelihoods are reported,
            // not just the first.
            foreach (Likelihood likelihood in model.Likelihoods)
            {
                if (!likelihood.DoesSumToOne(startParameters))
                {
                    Console.WriteLine("Probabilities for likelihood \"" + likelihood.Name + "\" do not sum to one.");
                    success = false;
                }
            }

            if (!success)
            {
                System.Environment.Exit(1);
            }
            else if (clargs.Validate)
            {
                Console.WriteLine("The probabilities for all likelihoods sum to one.");
                Console.WriteLine($"Dimension of the MSS: {calculateLikelihoodMSSDimension(model)}");
                Console.WriteLine($"Number of parameters: {startParameters.Length}");
                System.Environment.Exit(0); // Valid exit when only validating the probabilities.
            }

            // **************************************************
            //   Part 3.   Read and validate the counts file
            // **************************************************
            // Read the counts file if a counts file name was specified.
            // This also validates the workspace file against the counts file entries.
            try
            {
                // Without -counts the model keeps whatever counts the workspace provided. When a
                // counts file is given, its entries are checked against the workspace while they
                // are set.
                if (!string.IsNullOrEmpty(clargs.CountsFile))
                {
                    CategoryCountsFile counts = new CategoryCountsFile();
                    counts.Parse(clargs.CountsFile);
                    CategoryCountsCreator catCountsCreator = new CategoryCountsCreator(counts.CategoryCountsSection);
                    model.SetCategoryCounts(catCountsCreator);
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
                System.Environment.Exit(1);
            }

            // **************************************************
            //   Part 4.   Estimate the parameters of the model
            // **************************************************
            double[] parameterEstimates = null;
            CovarianceCalculator covCalculator = null;
            try
            {
                // Create the function to write messages to the output.
                IMessageLogger messageLogger;
                if (clargs.BatchMode)
                {
                    // Batch runs suppress per-iteration messages, so the console output stays
                    // quiet over repeated runs.
                    messageLogger = new NullMessageLogger(); // don't report optimization iterations
                }
                else
                {
                    messageLogger = new ConsoleMessageLogger();
                }
                Estimator estimator = new Estimator();
                estimator.Estimate(messageLogger, model);
                parameterEstimates = estimator.Solution;

                // Calculate the covariance matrix.
                covCalculator = new CovarianceCalculator(model.EvaluateNegLogLikelihood, parameterEstimates);
                covCalculator.Calculate();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                System.Environment.Exit(1);
            }

            // **************************************************
            //   Part 5.   Write Results
            // **************************************************
            // Write results to batch mode or to a variety of output files.
            if (clargs.BatchMode)
            {
                try
                {
                    // Any existing results file will have the new results appended to the file.
                    BatchResultsFile resultsFile = new BatchResultsFile();
                    resultsFile.WriteResults(clargs.OutputFile, model, parameterEstimates, covCalculator.CovarianceMatrix);
                    // Exit inside the try ends the process after a successful write. The catch
                    // only handles failures raised while writing.
                    System.Environment.Exit(0);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    System.Environment.Exit(1);
                }
            }
            else
            {
                string outputFilePrefix = clargs.OutputFile;

                // Construct the paths to the output files.
                string estimatesFile = outputFilePrefix + "_estimates.csv";
                // The three outputs share one prefix. For example, the prefix "run1" gives
                // "run1_estimates.csv", "run1_covariance.csv" and "run1_residuals.csv".
                string covarianceFile = outputFilePrefix + "_covariance.csv";
                string residualsFile = outputFilePrefix + "_residuals.csv";

                // Write to output files. Overwrite existing files if they exist.
                try
                {
                    // StreamWriter without the append flag replaces any existing file. This
                    // differs from batch mode, which appends.
                    using (StreamWriter sw = new StreamWriter(estimatesFile))
                    {
                        EstimatesFile.Write(sw, model, parameterEstimates, covCalculator.CovarianceMatrix);
                    }

                    using (StreamWriter sw = new StreamWriter(covarianceFile))
                    {
                        CovarianceFile.Write(sw, model, covCalculator.CovarianceMatrix);
                    }

                    using (StreamWriter sw = new StreamWriter(residualsFile))
                    {
                        ResidualsFile.Write(sw, model, parameterEstimates);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    System.Environment.Exit(1);
                }

                // Success messages are printed only after all three files are written. A failure
                // partway exits with code 1 and may leave earlier files already written.
                Console.WriteLine(estimatesFile + " created.");
                Console.WriteLine(covarianceFile + " created.");
                Console.WriteLine(residualsFile + " created.");
                System.Environment.Exit(0);
            }
        } // end main
    } // end Program class

    /// <summary>
    /// Class to write the residual analysis to a file.
    /// </summary>
    static public class ResidualsFile
    {
        /// <summary>
        /// Write the output to the designated file.
        /// </summary>
        /// <param name="sr">the output StreamWriter</param>
        /// <param name="model">the model, needed for the independent variable (nbr of sampling units) array</param>
        /// <param name="parameterEstimates">the parameter estimates</param>
        public static void Write(StreamWriter sr, Model model, double[] parameterEstimates)
        {
            sr.WriteLine("Category,Observed,Expected,Anscombe Residual");
            ResidualsCalculator resCalc = new ResidualsCalculator();
            resCalc.Calculate(model, parameterEstimates);
            for (int i = 0; i < resCalc.Categories.Count(); i++)
            {
                sr.Write(resCalc.Categories[i] + ",");
                sr.Write(resCalc.Observed[i].ToString(CultureInfo.InvariantCulture) + ",");
                sr.Write(resCalc.Expected[i].ToString(CultureInfo.InvariantCulture) + ",");
                sr.WriteLine(resCalc.AnscombeResiduals[i].ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}
