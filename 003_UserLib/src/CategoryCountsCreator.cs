/*
 * Reads a category counts section whose components alternate between a label and an integer count,
 * using only the first line of each component. It fills parallel lists of labels, counts and the
 * labels' source line numbers.
 */
using System.Collections.Generic;
using System.Linq;

namespace UserLib
{
    public class CategoryCountsCreator
    {
        public List<string> CategoryLabels { get; set; }

        public List<int> CategoryCounts { get; set; }

        public List<int> LineNumbers { get; set; }

        public CategoryCountsCreator(WorkspaceSection categoryCountsSection)
        {
            CategoryLabels = new List<string>();
            CategoryCounts = new List<int>();
            LineNumbers = new List<int>();
            // Reading starts on a label, so components 1, 3, 5 and so on are labels and 2, 4, 6
            // are their counts. A section that ends on a label leaves CategoryLabels one entry
            // longer than CategoryCounts.
            bool isLabel = true;
            foreach (var component in categoryCountsSection.SectionComponents)
            {
                if (isLabel)
                {
                    CategoryLabels.Add(component.ComponentLines.First().Content);
                    isLabel = false;
                    LineNumbers.Add(component.ComponentLines.First().LineNumber);
                }
                else
                {
                    if (!int.TryParse(component.ComponentLines.First().Content, out int count))
                    {
                        throw new WorkspaceFileException(component.ComponentLines.First().LineNumber, "Invalid counts");
                    }
                    CategoryCounts.Add(count);
                    isLabel = true;
                }
            }
        }
    }
}
