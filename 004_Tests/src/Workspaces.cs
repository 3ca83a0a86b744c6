/*
 * Holds workspace section snippets and helpers that feed text to WorkspaceParser through an
 * in-memory UTF-8 stream, so model and parsing tests need no files on disk.
 */
using System.IO;
using System.Text;
using UserLib;

namespace Tests
{
    /// <summary>
    /// Reads workspace text the way the program reads a workspace file.
    /// </summary>
    internal static class Workspaces
    {
        public const string Parameters = "parameters\np,\nq;\n";
        public const string Variables = "variables\npq = p * q;\n";
        public const string LikelihoodSection = "likelihood \"L\"\na, p,\nb, 1 - p;\n";
        public const string Seeds = "parameterSeeds\np = 0.3,\nq = 0.6;\n";
        public const string Optimizer = "optimizer\nfletch;\n";
        public const string All = Parameters + Variables + LikelihoodSection + Seeds + Optimizer;

        public static WorkspaceParser Parse(string text)
        {
            WorkspaceParser parser = new WorkspaceParser();
            // The parser reads through the same WorkspaceFileReader that reads a workspace file.
            parser.Parse(new WorkspaceFileReader(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)))));
            return parser;
        }

        public static Model Model(string text)
        {
            return new Model(Parse(text));
        }
    }
}
