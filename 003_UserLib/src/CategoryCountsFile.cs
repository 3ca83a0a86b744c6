/*
 * Loads a workspace file and keeps its section headed "categoryCounts". The reader is closed once
 * parsing finishes, and the first section with that heading is the one kept. A file without such a
 * section raises an exception that names the file.
 */
using System;
using System.IO;

namespace UserLib
{
    public class CategoryCountsFile
    {
        public WorkspaceSection CategoryCountsSection { get; set; }

        public void Parse(string fileName)
        {
            var workspaceParser = new WorkspaceParser();
            using (var streamReader = new StreamReader(fileName))
            {
                workspaceParser.Parse(new WorkspaceFileReader(streamReader));
            }
            CategoryCountsSection = workspaceParser.WorkspaceSections.Find(x => x.Heading == "categoryCounts");
            if (CategoryCountsSection == null)
            {
                throw new Exception("Category counts not found in file \"" + fileName + ".\"");
            }
        }
    }
}
