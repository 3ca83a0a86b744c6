/*
 * Checks the command-line parser by passing space-split argument lists to
 * CommandLineArguments.Parse and comparing a one-line summary of the result against expected text.
 * Describe folds the return value, the flags, the three file names and the error message into one
 * string, so each case fits in one InlineData row. A second test reuses one instance to show that
 * options from an earlier parse are cleared.
 */
using User;
using Xunit;

namespace Tests
{
    public class CommandLineArgumentsTests
    {
        /// <summary>
        /// Builds "ok" or "fail", then a word for each set flag in the fixed order help, update,
        /// validate, batch, then w=, o=, c= and the error message. TrimEnd drops the space left
        /// before an empty message, so an empty command line yields "ok help w= o= c=".
        /// </summary>
        private static string Describe(bool parsed, CommandLineArguments a)
        {
            return (parsed ? "ok" : "fail") + (a.DisplayHelp ? " help" : "") + (a.CheckForUpdates ? " update" : "") +
                (a.Validate ? " validate" : "") + (a.BatchMode ? " batch" : "") +
                $" w={a.WorkspaceFile} o={a.OutputFile} c={a.CountsFile} {a.ErrorMessage}".TrimEnd();
        }

        /// <summary>
        /// In the expected strings, an empty command line and -help both set help, "ws -help -x"
        /// still parses ok despite the unknown -x, and -counts without -output fails outside batch
        /// mode as well as in it.
        /// </summary>
        [Theory]
        [InlineData("", "ok help w= o= c=")]
        [InlineData("-help", "ok help w= o= c=")]
        [InlineData("-update", "ok update w= o= c=")]
        [InlineData("ws -help -x", "ok help w=ws o= c=")]
        [InlineData("ws -update", "ok update w=ws o= c=")]
        [InlineData("ws -validate", "ok validate w=ws o= c=")]
        [InlineData("ws -validate x", "fail validate w=ws o= c=")]
        [InlineData("ws -output out", "ok w=ws o=out c=")]
        [InlineData("ws -counts cn -output out", "ok w=ws o=out c=cn")]
        [InlineData("ws -batch -output out -counts cn", "ok batch w=ws o=out c=cn")]
        [InlineData("ws -batch -output out", "fail batch w=ws o=out c= Both an output file and counts file must be specified in batch mode.")]
        [InlineData("ws -counts cn", "fail w=ws o= c=cn An output file prefix must be specified.")]
        [InlineData("ws -output out -counts", "fail w=ws o=out c= Invalid command line syntax")]
        [InlineData("ws -x", "fail w=ws o= c= Unrecognized command line argument \"-x\"")]
        public void ParseSetsOptionsOrError(string commandLine, string expected)
        {
            CommandLineArguments arguments = new CommandLineArguments();
            // Splitting "" would give one empty argument, so an empty command line becomes a
            // zero-length array instead.
            string[] args = commandLine == "" ? new string[0] : commandLine.Split(' ');
            Assert.Equal(expected, Describe(arguments.Parse(args), arguments));
        }

        [Fact]
        public void SecondParseDoesNotCarryOverOptions()
        {
            CommandLineArguments arguments = new CommandLineArguments();
            // The first parse sets batch, output and counts; the second parse of the same object
            // must report none of them.
            arguments.Parse(new[] { "ws", "-batch", "-output", "out", "-counts", "cn" });
            Assert.True(arguments.Parse(new[] { "other", "-output", "o2" }));
            Assert.Equal("ok w=other o=o2 c=", Describe(true, arguments));
        }
    }
}
