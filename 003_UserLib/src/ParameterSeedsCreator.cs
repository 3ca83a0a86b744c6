/*
 * Parses the parameterSeeds section into three parallel lists with one entry per component in file
 * order, so index i in ParameterNames, Seeds and LineNumbers describes the same seed. Model checks
 * the names against its parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace UserLib
{
    public class ParameterSeedsCreator
    {
        public List<string> ParameterNames { get; set; }
        public List<double> Seeds { get; set; }
        public List<int> LineNumbers { get; set; }


        public ParameterSeedsCreator(WorkspaceSection parameterSeedsSection)
        {
            ParameterNames = new List<string>();
            Seeds = new List<double>();
            LineNumbers = new List<int>();

            foreach (SectionComponent component in parameterSeedsSection.SectionComponents)
            {
                string seedLine = component.ComponentLines.First().Content;
                // Each first line must be name = number with exactly one equals sign; k = 0.5
                // gives name k and seed 0.5.
                string[] segments = seedLine.Split(new char[] { '=' });

                if (segments.Length != 2)
                {
                    throw new WorkspaceFileException(component.ComponentLines.First().LineNumber, "Invalid parameter seed specification");
                }

                string name = segments[0].Trim();

                double seed;

                // An empty name, or a number not readable in the invariant culture (which uses a
                // point for decimals), is rejected with the component's line.
                if (string.IsNullOrEmpty(name) || !double.TryParse(segments[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seed))
                {
                    throw new WorkspaceFileException(component.ComponentLines.First().LineNumber, "Invalid parameter seed specification");
                }

                ParameterNames.Add(name);
                Seeds.Add(seed);
                LineNumbers.Add(component.ComponentLines.First().LineNumber);
            }
        }
    }
}
