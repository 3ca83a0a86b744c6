/*
 * Runs the built program as a separate process through ProgramRunner, with workspace and counts
 * files written into a temporary folder, and checks exit codes, printed lines and the CSV files it
 * writes. TempFolder.Write returns the full path that is passed as an argument, and the folder is
 * also the working directory, so output prefixes such as "run" land beside the inputs. Field reads
 * CSV values with the invariant culture, so runs under a comma-decimal culture must still write
 * '.' decimals to pass.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test a job, through the program as Program.Main joins it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// One parameter p with a two-category likelihood and counts 30 and 70, so the estimate is
        /// 30/100 = 0.3 and its standard error is sqrt(0.3 * 0.7 / 100), about 0.0458; sq = p ^ 2
        /// is reported as a derived value.
        /// </summary>
        private const string Workspace =
            "parameters\np;\n" +
            "variables\nsq = p ^ 2;\n" +
            "likelihood \"L\"\nyes, p,\nno, 1 - p;\n" +
            "parameterSeeds\np = 0.5;\n" +
            "optimizer\nfletch,\nmaxIterations = 500;\n" +
            "categoryCounts\nyes, 30,\nno, 70;\n";

        // Even counts put the log-odds estimate at exactly zero.
        private const string LogOdds =
            "parameters\nb;\nvariables\np = exp(b) / (1 + exp(b));\nlikelihood \"L\"\nyes, p,\nno, 1 - p;\n" +
            "parameterSeeds\nb = 0;\noptimizer\nfletch;\ncategoryCounts\nyes, 50,\nno, 50;\n";

        // Two sightings with probability p each, of N animals of which some are never seen.
        private const string Abundance =
            "parameters\np,\nN;\nvariables\nseen = 1 - (1 - p) ^ 2;\nlikelihood \"L\"\n, (1 - p) ^ 2, N,\nboth, p ^ 2,\none, 2 * p * (1 - p);\n" +
            "parameterSeeds\np = 0.5,\nN = 100;\noptimizer\nfletch;\ncategoryCounts\nboth, 10,\none, 40;\n";

        /// <summary>
        /// Splits on every comma with no quote handling, so index counts commas from the start of
        /// the line.
        /// </summary>
        private static double Field(string line, int index)
        {
            return double.Parse(line.Split(',')[index], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// No arguments and -help must both exit 0 and print the usage text.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("-help")]
        public void HelpPrintsUsage(string arg)
        {
            string[] args = arg == "" ? new string[0] : new[] { arg };
            var (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, AppContext.BaseDirectory, args);
            Assert.Equal(0, exitCode);
            Assert.Contains("Usage:", output);
            Assert.Contains("StaraCalc workspaceFile -batch -output output-file -counts", output);
        }

        [Fact]
        public void UpdateStartsUpdaterBesideProgramOrSaysItIsMissing()
        {
            // In the build output folder there is no updater, so the program must print this
            // message and still exit 0.
            var (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, AppContext.BaseDirectory, "-update");
            Assert.Equal(0, exitCode);
            Assert.Equal("Updater feature is not available.", output.Trim());

            // Every build output file is copied into a fresh folder, so the program can be started
            // there with an updater beside it.
            using (TempFolder folder = new TempFolder())
            {
                foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
                {
                    File.Copy(file, Path.Combine(folder.Path, Path.GetFileName(file)));
                }
                string root = AppContext.BaseDirectory;
                // Walks up parent folders from the build output until it reaches the one holding
                // StaraCalc.sln, whose stubs folder supplies updater.exe.
                while (!File.Exists(Path.Combine(root, "StaraCalc.sln")))
                {
                    root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root));
                }
                File.Copy(Path.Combine(root, "stubs", "updater.exe"), Path.Combine(folder.Path, "updater.exe"));

                (exitCode, output) = ProgramRunner.Run(Path.Combine(folder.Path, "StaraCalc"), folder.Path, "-update");
                Assert.Equal(0, exitCode);
                // With the updater present, the program started from the copied folder must exit 0
                // and its output must include "/checknow".
                Assert.Contains("/checknow", output);
            }
        }

        [Fact]
        public void ValidateReportsDimensionOrNamesLikelihoodNotSummingToOne()
        {
            using (TempFolder folder = new TempFolder())
            {
                // A valid workspace prints exactly three lines: the sum-to-one check, a dimension
                // of 1 and a parameter count of 1.
                var (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, folder.Path, folder.Write("w.wsp", Workspace), "-validate");
                Assert.Equal(0, exitCode);
                Assert.Equal(new[] { "The probabilities for all likelihoods sum to one.", "Dimension of the MSS: 1", "Number of parameters: 1" },
                    output.Trim().Split('\n'));

                (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, folder.Path, folder.Write("bad.wsp", Workspace.Replace("1 - p", "0.5 - p")), "-validate");
                // With "1 - p" changed to "0.5 - p", the two probabilities sum to 0.5, so
                // validation exits 1 and names likelihood "L".
                Assert.Equal(1, exitCode);
                Assert.Equal("Probabilities for likelihood \"L\" do not sum to one.", output.Trim());

                // exp(p) and log(p) are separate factors, and 2e-1 * 10 is 2.
                string likelihoods = "likelihood \"U\"\nu, 0.1 * exp(p),\nv, 1 - 0.1 * exp(p);\nlikelihood \"W\"\nw, 2 * log(p),\nz, 1 - 2e-1 * 10 * log(p);\n";
                (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, folder.Path, folder.Write("d.wsp", Workspace.Replace("parameterSeeds", likelihoods + "parameterSeeds")), "-validate");
                // The workspace now has the three likelihoods L, U and W; Contains only checks the
                // dimension line, which must report 3.
                Assert.Equal(0, exitCode);
                Assert.Contains("Dimension of the MSS: 3", output);
            }
        }

        [Fact]
        public void EstimateWritesEstimatesCovarianceAndResiduals()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The output prefix "run" names the three files this test reads:
                // run_estimates.csv, run_covariance.csv and run_residuals.csv.
                var (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, folder.Path, folder.Write("w.wsp", Workspace), "-output", "run");
                Assert.Equal(0, exitCode);
                Assert.Contains("Estimation complete.", output);
                Assert.Contains("run_residuals.csv created.", output);

                // sqrt(0.21 / 100) = sqrt(0.0021), about 0.0458, the binomial standard error at p
                // = 0.3.
                double se = Math.Sqrt(0.3 * 0.7 / 100);
                string[] estimates = File.ReadAllLines(Path.Combine(folder.Path, "run_estimates.csv"));
                Assert.Equal("Name,Estimate,s.e.", estimates[0]);
                // Row 1 holds p: the estimate must match to 5 places and its s.e. to 4.
                Assert.Equal(0.3, Field(estimates[1], 1), 5);
                Assert.Equal(se, Field(estimates[1], 2), 4);
                Assert.StartsWith("sq,", estimates[2]);
                // By the delta method the derivative of p ^ 2 is 2p, so the s.e. of sq is 2 * 0.3
                // * 0.0458, about 0.0275.
                Assert.Equal(2 * 0.3 * se, Field(estimates[2], 2), 4);

                string[] covariance = File.ReadAllLines(Path.Combine(folder.Path, "run_covariance.csv"));
                // The header row starts with an empty cell and then lists the parameter names;
                // cell [1, 1] is the variance se * se = 0.0021.
                Assert.Equal(",p", covariance[0]);
                Assert.Equal(se * se, Field(covariance[1], 1), 6);

                string[] residuals = File.ReadAllLines(Path.Combine(folder.Path, "run_residuals.csv"));
                // Header plus one row for each category, yes and no, with 4 fields each; at p =
                // 0.3 the yes row's third field is 30, which is both its observed and its expected
                // count.
                Assert.Equal(3, residuals.Length);
                Assert.All(residuals, line => Assert.Equal(4, line.Split(',').Length));
                Assert.Equal(30, Field(residuals[1], 2), 3);

                // This run is under a culture whose decimal separator is a comma.
                (exitCode, _) = ProgramRunner.RunUnderCulture("de_DE.UTF-8", ProgramRunner.Program, folder.Path, folder.Write("z.wsp", LogOdds), "-output", "zero");
                // LogOdds has 50 and 50 counts, so p = 0.5 and b = 0; its variance is 1 / (100 *
                // 0.5 * 0.5) = 0.04, so the s.e. is 0.2.
                Assert.Equal(0, exitCode);
                estimates = File.ReadAllLines(Path.Combine(folder.Path, "zero_estimates.csv"));
                Assert.Equal(0, Field(estimates[1], 1));
                Assert.Equal(0.2, Field(estimates[1], 2), 4);
                Assert.Equal(0.04, Field(File.ReadAllLines(Path.Combine(folder.Path, "zero_covariance.csv"))[1], 1), 5);

                (exitCode, _) = ProgramRunner.Run(ProgramRunner.Program, folder.Path, folder.Write("a.wsp", Abundance), "-output", "abundance");
                // The empty label in Abundance carries N as its count, so a fourth residuals row,
                // labelled "\"L\" unobserved", follows the header, both and one.
                Assert.Equal(0, exitCode);
                residuals = File.ReadAllLines(Path.Combine(folder.Path, "abundance_residuals.csv"));
                Assert.Equal(4, residuals.Length);
                Assert.StartsWith("\"L\" unobserved,", residuals[3]);
            }
        }

        /// <summary>
        /// The counts file may use either "label: count" lines or a categoryCounts section; either
        /// one replaces the workspace's 30 and 70 counts, giving 45 / 100 = 0.45.
        /// </summary>
        [Theory]
        [InlineData("yes: 45\nno: 55\n")]
        [InlineData("categoryCounts\nyes, 45,\nno, 55;\n")]
        public void EstimateWithCountsTakesCountsFromFile(string counts)
        {
            using (TempFolder folder = new TempFolder())
            {
                var (exitCode, _) = ProgramRunner.Run(ProgramRunner.Program, folder.Path,
                    folder.Write("w.wsp", Workspace), "-output", "run", "-counts", folder.Write("c.txt", counts));
                Assert.Equal(0, exitCode);
                string[] estimates = File.ReadAllLines(Path.Combine(folder.Path, "run_estimates.csv"));
                Assert.Equal(0.45, Field(estimates[1], 1), 5);
            }
        }

        [Fact]
        public void EstimateWithCountsRefusesUnknownLabel()
        {
            using (TempFolder folder = new TempFolder())
            {
                var (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, folder.Path,
                    folder.Write("w.wsp", Workspace), "-output", "run", "-counts", folder.Write("c.txt", "yes: 45\nmaybe: 55\n"));
                Assert.Equal(1, exitCode);
                Assert.Equal("Undefined category \"maybe\" at line 2.", output.Trim());
            }
        }

        [Fact]
        public void BatchAppendsOneRowPerRunUnderOneHeader()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The same inputs run twice in batch mode, the second time under a comma-decimal
                // culture, and batch mode must print nothing.
                string workspace = folder.Write("w.wsp", Workspace);
                string counts = folder.Write("c.txt", "yes: 45\nno: 55\n");
                // The second run is under a culture whose decimal separator is a comma.
                foreach (string culture in new[] { null, "de_DE.UTF-8" })
                {
                    var (exitCode, output) = ProgramRunner.RunUnderCulture(culture, ProgramRunner.Program, folder.Path, workspace, "-batch", "-output", "all.csv", "-counts", counts);
                    Assert.Equal(0, exitCode);
                    Assert.Equal("", output);
                }
                string[] lines = File.ReadAllLines(Path.Combine(folder.Path, "all.csv"));
                // One header and two identical rows: the header is written only once, and the
                // second run's numbers match the first despite the culture.
                Assert.Equal(3, lines.Length);
                Assert.Equal("p,s.e.,sq,s.e.", lines[0]);
                Assert.Equal(lines[1], lines[2]);
                // The columns are p, its s.e., sq and its s.e.: 0.45, sqrt(0.45 * 0.55 / 100),
                // about 0.0497, and 0.45 ^ 2 = 0.2025.
                Assert.Equal(0.45, Field(lines[1], 0), 5);
                Assert.Equal(Math.Sqrt(0.45 * 0.55 / 100), Field(lines[1], 1), 4);
                Assert.Equal(0.2025, Field(lines[1], 2), 5);
            }
        }

        [Theory]
        [InlineData("{w} -output", "Invalid command line syntax")]
        [InlineData("nowhere.wsp -validate", "Workspace file \"nowhere.wsp\" not found.")]
        [InlineData("{w} -counts c.txt", "An output file prefix must be specified.")]
        [InlineData("{u} -validate", "Undefined symbol \"r\" at lines 6, 7.")]
        [InlineData("{s} -validate", "Unbalanced parentheses at line 6, column 5.")]
        public void WrongInputPrintsOneLineAndExitsWithOne(string commandLine, string message)
        {
            using (TempFolder folder = new TempFolder())
            {
                folder.Write("w.wsp", Workspace);
                folder.Write("u.wsp", Workspace.Replace("yes, p,\nno, 1 - p;", "yes, p * r,\nno, 1 - p * r;"));
                folder.Write("s.wsp", Workspace.Replace("yes, p,", "yes, p * q),"));
                // Removing '{' and turning '}' into ".wsp" changes "{w} -output" into "w.wsp
                // -output"; the names resolve in the temporary folder because it is the working
                // directory.
                string[] args = commandLine.Replace("{", "").Replace("}", ".wsp").Split(' ');
                var (exitCode, output) = ProgramRunner.Run(ProgramRunner.Program, folder.Path, args);
                Assert.Equal(1, exitCode);
                Assert.Equal(message, output.Trim());
            }
        }
    }
}
