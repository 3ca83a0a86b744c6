/*
 * Parses single expressions through EquationParser and EquationCreator, and whole workspace texts
 * through Workspaces.Parse. It checks operator precedence, the line and column given in errors,
 * components that span lines, the older "label: count" counts format and the refusal of malformed
 * sections.
 */
using System.Collections.Generic;
using System.Linq;
using UserLib;
using Xunit;

namespace Tests
{
    public class ParsingTests
    {
        /// <summary>
        /// "2 ^ 3 ^ 2" gives 64, so ^ groups from the left as (2 ^ 3) ^ 2, yet it still binds
        /// tighter than *, as "2 * 3 ^ 2" = 18 shows; "1.5e2/3-2*-1" is 150 / 3 + 2 = 52, with a
        /// unary minus after *.
        /// </summary>
        [Theory]
        [InlineData("1 + 2 * 3", 7)]
        [InlineData("(1 + 2) * 3", 9)]
        [InlineData("2 * 3 ^ 2", 18)]
        [InlineData("2 ^ 3 ^ 2", 64)]
        [InlineData("10 - 4 - 3", 3)]
        [InlineData("8 / 4 / 2", 1)]
        [InlineData("exp(log(5)) + 1", 6)]
        [InlineData("1.5e2/3-2*-1", 52)]
        [InlineData("2.5e-1 * 4 + 1E+1", 11)]
        public void EquationFollowsPrecedenceAndFunctions(string text, double value)
        {
            (IEquation equation, List<Symbol> symbols) = EquationCreator.CreateEquation(EquationParser.Parse(text, 1, 0));
            // These expressions contain only numbers and functions, so no symbol is collected.
            Assert.Empty(symbols);
            Assert.Equal(value, equation.Evaluate(new double[0]), 10);
        }

        /// <summary>
        /// The given line, 3, is echoed back; the column is the zero-based index of the offending
        /// character: '(' at 0, ')' at 5, the '(' after exp at 7, '$' at 4 and the second number at
        /// 2.
        /// </summary>
        [Theory]
        [InlineData("(1 + 2", "Unbalanced parentheses at line 3, column 0.")]
        [InlineData("1 + 2)", "Unbalanced parentheses at line 3, column 5.")]
        [InlineData("2 * exp(1", "Unbalanced parentheses at line 3, column 7.")]
        [InlineData("1 + $", "Invalid Syntax at line 3, column 4.")]
        [InlineData("1 2", "Invalid syntax at line 3, column 2.")]
        public void EquationErrorsGivePosition(string text, string message)
        {
            WorkspaceFileException e = Assert.Throws<WorkspaceFileException>(() => EquationParser.Parse(text, 3, 0));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void SectionComponentMaySpanLines()
        {
            WorkspaceSection section = Workspaces.Parse("# comment\n\nlikelihood \"L\"  # trailing\na, p *\n  (1 - p), b,\n1 - p * (1 - p);\n").WorkspaceSections.Single();
            Assert.Equal("likelihood \"L\"", section.Heading);
            Assert.Equal(3, section.StartingLineNumber);
            List<List<string>> components = section.SectionComponents
                .Select(c => c.ComponentLines.Select(l => l.LineNumber + ":" + l.Content).ToList()).ToList();
            Assert.Equal(new[] { "4:a" }, components[0]);
            Assert.Equal(new[] { "4:p *", "5:(1 - p)" }, components[1]);
            Assert.Equal(new[] { "5:b" }, components[2]);
            Assert.Equal(new[] { "6:1 - p * (1 - p)" }, components[3]);
        }

        [Fact]
        public void LegacyCountsBecomeCategoryCountsSection()
        {
            WorkspaceSection section = Workspaces.Parse("a: 3\n# skipped\nb : 4\n").WorkspaceSections.Single();
            Assert.Equal("categoryCounts", section.Heading);
            CategoryCountsCreator counts = new CategoryCountsCreator(section);
            Assert.Equal(new[] { "a", "b" }, counts.CategoryLabels);
            Assert.Equal(new[] { 3, 4 }, counts.CategoryCounts);
            Assert.Equal(new[] { 1, 3 }, counts.LineNumbers);
        }

        /// <summary>
        /// A last section with no closing ';', a file with only a comment and a non-numeric count
        /// each give the message shown.
        /// </summary>
        [Theory]
        [InlineData("parameters\np,\nq", "Invalid file format")]
        [InlineData("# nothing\n", "No workspace sections found. at line 1.")]
        [InlineData("categoryCounts\na, x;", "Invalid counts at line 2.")]
        public void MalformedSectionsAreRefused(string text, string message)
        {
            WorkspaceFileException e = Assert.Throws<WorkspaceFileException>(() => new CategoryCountsCreator(Workspaces.Parse(text).WorkspaceSections[0]));
            Assert.Equal(message, e.Message);
        }
    }
}
