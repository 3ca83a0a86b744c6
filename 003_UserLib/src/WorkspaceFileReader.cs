/*
 * Wraps a StreamReader so parsers see only meaningful lines: each raw line loses any '#' comment
 * tail and is trimmed, and blank or comment-only lines are skipped. LineNumber counts every
 * physical line consumed, so after ReadLine it names the line the returned text came from.
 */
using System;
using System.IO;

namespace UserLib
{
    public class WorkspaceFileReader : IWorkspaceFileReader
    {
        StreamReader sr;

        public WorkspaceFileReader(StreamReader sr)
        {
            this.sr = sr;
            LineNumber = 0;
        }

        public int LineNumber { get; set; }

        public string ReadLine()
        {
            string line = getLine();
            if (line == null)
            {
                // End of input gives null without advancing LineNumber.
                return null;
            }

            // The empty check runs first, so Substring(0, 1) always has a character to take.
            while (string.IsNullOrEmpty(line) || (line.Substring(0, 1) == "#"))
            {
                LineNumber += 1;
                line = getLine();
                if (line == null)
                {
                    return null;
                }
            }

            LineNumber += 1;
            return line;
        }

        // private.
        string getLine()
        {
            string line = sr.ReadLine();
            if (line == null)
            {
                return null;
            }

            // Delete comments.
            int index = line.IndexOf("#");
            // A '#' in the first column is left for ReadLine's skip check; after leading spaces
            // the line is cut here, trims to empty and is skipped.
            if (index > 0)
            {
                line = line.Substring(0, index);
            }

            return line.Trim();
        }
    }
}
