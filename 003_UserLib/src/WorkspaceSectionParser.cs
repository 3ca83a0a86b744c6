/*
 * Turns the next section of a workspace file into a WorkspaceSection, reading from the shared
 * reader. A first line containing ':' starts a legacy category-counts block in which each 'label:
 * count' line gives two components. A heading ending in ';' is a one-line section with no
 * components. Otherwise the lines after the heading are read until one ends in ';': commas split
 * them into components, and a component with no trailing comma continues onto the next line.
 * Returns null when no line remains.
 */
using System;
using System.Linq;

namespace UserLib
{
    public class WorkspaceSectionParser
    {
        public WorkspaceSection Parse(IWorkspaceFileReader fileReader)
        {
            string fileLine = fileReader.ReadLine();
            // The reader drops blank lines, so empty here means end of input, and null tells
            // WorkspaceParser to stop.
            if (string.IsNullOrEmpty(fileLine))
            {
                return null;
            }

            WorkspaceSection workspaceSection = new WorkspaceSection();
            // Taken before any further read, so it points at the heading line; the legacy path
            // also tags the first line's components with it.
            workspaceSection.StartingLineNumber = fileReader.LineNumber;

            // Check for legacy categoryCounts format. If found, handle it
            // separately.
            if (fileLine.Contains(':'))
            {
                workspaceSection.Heading = WorkspaceTokens.CategoryCountsSection;
                ParseLegacyCategoryCountsSection(fileLine, fileReader, workspaceSection);
                return workspaceSection;
            }

            // Check for one-line section.
            string line = fileLine;
            // The reader trims and drops empty lines, so the last character exists. Example:
            // "optimizer;" gives heading "optimizer" and no components.
            if (line[line.Length - 1] == WorkspaceTokens.SectionTerminator)
            {
                line = line.Substring(0, line.Length - 1);
                workspaceSection.Heading = line;
                return workspaceSection;
            }

            // This is a multi-line section.
            workspaceSection.Heading = line;

            bool sectionCompleted = false;
            // Kept across iterations so that a line ending in neither ',' nor ';' keeps adding
            // lines to the same component on the next pass.
            SectionComponent component = new SectionComponent();
            while (!sectionCompleted)
            {
                bool completeLine = false;

                string inLine = fileReader.ReadLine();
                // Input ran out before a ';' line; this exception carries no line number.
                if (string.IsNullOrEmpty(inLine))
                {
                    throw new WorkspaceFileException("Invalid file format");
                }
                if (inLine[inLine.Length - 1] == WorkspaceTokens.SectionTerminator)
                {
                    sectionCompleted = true;
                    completeLine = true;
                    inLine = inLine.Substring(0, inLine.Length - 1);   // Strip off the ';'.
                }
                else if (inLine[inLine.Length - 1] == WorkspaceTokens.ComponentDelimiter)
                {
                    completeLine = true;
                    inLine = inLine.Substring(0, inLine.Length - 1);   // Strip off the ','.
                }

                // Example: "a, b," has its trailing ',' stripped to "a, b" and splits into "a" and
                // " b"; "a" is closed in the loop, then "b" is added and, because completeLine is
                // true, closed as well. Without the trailing comma, "b" would stay open and take
                // the next line's text.
                if (inLine.Contains(WorkspaceTokens.ComponentDelimiter))
                {
                    string[] parts = inLine.Split(WorkspaceTokens.ComponentDelimiter);
                    // Every piece except the last is followed by a comma in the line, so each
                    // closes its component, which may already hold lines from earlier input.
                    for (int i = 0; i < parts.Length - 1; i += 1)
                    {
                        string c = parts[i].Trim();
                        component.ComponentLines.Add(new ComponentLine { Content = c, LineNumber = fileReader.LineNumber });
                        workspaceSection.SectionComponents.Add(component);
                        component = new SectionComponent();
                    }
                    component.ComponentLines.Add(new ComponentLine{ Content = parts[parts.Length - 1].Trim(), LineNumber = fileReader.LineNumber});
                    if (completeLine)
                    {
                        workspaceSection.SectionComponents.Add(component);
                        // On the terminating line no fresh component is needed because the loop
                        // ends.
                        if (!sectionCompleted)
                        {
                            component = new SectionComponent();
                        }
                    }
                }
                else
                {
                    // No comma inside, so the whole line joins the open component.
                    component.ComponentLines.Add(new ComponentLine { Content = inLine, LineNumber = fileReader.LineNumber });
                    if (completeLine)
                    {
                        workspaceSection.SectionComponents.Add(component);
                        if (!sectionCompleted)
                        {
                            component = new SectionComponent();
                        }
                    }
                }
            }

            return workspaceSection;
        }

        // Private.
        private void ParseLegacyCategoryCountsSection(string firstLine, IWorkspaceFileReader fileReader, WorkspaceSection categoryCountsSection)
        {
            // Parse has already consumed the first line, so it is handled here with the section's
            // starting line number.
            ParseLegacyCategoryCountsLine(firstLine, categoryCountsSection.StartingLineNumber, categoryCountsSection);

            string line = fileReader.ReadLine();
            // The reader never returns an empty line, so this runs to end of input and the legacy
            // block takes every line after it.
            while (!string.IsNullOrEmpty(line))
            {
                ParseLegacyCategoryCountsLine(line, fileReader.LineNumber, categoryCountsSection);
                line = fileReader.ReadLine();
            }
        }

        /// <summary>
        /// Example: "male: 12" gives two components, "male" then "12", both tagged with lineNumber;
        /// any text after a second colon is dropped.
        /// </summary>
        private void ParseLegacyCategoryCountsLine(string line, int lineNumber, WorkspaceSection categoryCountsSection)
        {
            SectionComponent component = new SectionComponent();
            string[] labelAndCount = line.Split(':');
            component.ComponentLines.Add(new ComponentLine { Content = labelAndCount[0].Trim(), LineNumber = lineNumber });
            categoryCountsSection.SectionComponents.Add(component);

            component = new SectionComponent();
            // A colon-free line has no second piece here, so labelAndCount[1] throws
            // IndexOutOfRangeException rather than WorkspaceFileException.
            component.ComponentLines.Add(new ComponentLine { Content = labelAndCount[1].Trim(), LineNumber = lineNumber });
            categoryCountsSection.SectionComponents.Add(component);
        }
    }
}
