/*
 * Holds one parsed section: its heading, the line it started on, and its comma-separated
 * components in order, in a list that starts empty.
 */
using System.Collections.Generic;

namespace UserLib
{
    public class WorkspaceSection
    {
        public string Heading { get; set; }
        public int StartingLineNumber { get; set; }
        public List<SectionComponent> SectionComponents { get; set; }

        public WorkspaceSection()
        {
            SectionComponents = new List<SectionComponent>();
        }
    }
}
