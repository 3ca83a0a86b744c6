/*
 * Reads a whole workspace by calling WorkspaceSectionParser repeatedly on one shared reader until
 * it returns null, collecting sections in file order. Parse replaces any earlier list and throws
 * WorkspaceFileException with the reader's current line when the input holds no section at all.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class WorkspaceParser : IWorkspaceParser
    {
        public List<WorkspaceSection> WorkspaceSections { get; set; }

        public void Parse(IWorkspaceFileReader fileReader)
        {
            WorkspaceSections = new List<WorkspaceSection>();
            WorkspaceSectionParser sParser = new WorkspaceSectionParser();

            WorkspaceSection section = sParser.Parse(fileReader);
            if (section == null)
            {
                throw new WorkspaceFileException(fileReader.LineNumber, "No workspace sections found.");
            }

            while (section != null)
            {
                WorkspaceSections.Add(section);
                section = sParser.Parse(fileReader);
            }
        }
    }
}
