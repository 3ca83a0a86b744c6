/*
 * Exception for workspace file errors that keeps the raw message apart from the formatted one and
 * records the line, and optionally the column, where the error was found.
 */
using System;

namespace UserLib
{
    public class WorkspaceFileException : Exception
    {
        public WorkspaceFileException(int line, string message) : base(string.Format("{0} at line {1}.", message, line))
        {
            Line = line;
            ErrorMessage = message;
        }
        public WorkspaceFileException(int line, int column, string message) : base(string.Format("{0} at line {1}, column {2}.", message, line, column))
        {
            Line = line;
            Column = column;
            ErrorMessage = message;
        }

        /// <summary>
        /// Leaves Line and Column at zero, as when the section parser reaches end of input inside a
        /// section.
        /// </summary>
        public WorkspaceFileException(string message) : base(message)
        {
            ErrorMessage = message;
        }

        public int Line { get; set; }
        public int Column { get; set; }
        public string ErrorMessage { get; set; }
    }
}
