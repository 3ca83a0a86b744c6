/*
 * Reads the optimizer section into four settings for the fletch optimizer. Defaults are set first,
 * so any key absent from the section keeps its default. The first component must name the
 * optimizer. Every later component is a single key = value line checked against a fixed set of
 * keys, and a repeated key overwrites the earlier value.
 */
using System;
using System.Globalization;
using System.Linq;

namespace UserLib
{
    public class OptimizerSettingsCreator
    {
        private const int DefaultMaxIterations = 20000;
        private const double DefaultPrecision = 1E-6;
        private const double DefaultStepSize = 1E-6;
        private const double DefaultEndingCriterion = 1E-4;

        public int MaxIterations { get; set; }
        public double Precision { get; set; }
        public double StepSize { get; set; }
        public double EndingCriterion { get; set; }

        public OptimizerSettingsCreator(WorkspaceSection optimizerSettingsSection)
        {
            MaxIterations = OptimizerSettingsCreator.DefaultMaxIterations;
            Precision = OptimizerSettingsCreator.DefaultPrecision;
            StepSize = OptimizerSettingsCreator.DefaultStepSize;
            EndingCriterion = DefaultEndingCriterion;

            // Only the first line of the first component is read as the optimizer name, and
            // surrounding spaces are ignored.
            SectionComponent component = optimizerSettingsSection.SectionComponents.First();
            string optimizer = component.ComponentLines.First().Content;
            if (optimizer.Trim() != "fletch")
            {
                throw new WorkspaceFileException(component.ComponentLines.First().LineNumber, "Currently the only supported optimizer is \"fletch.\".");
            }

            // Starts at 1 because component 0 holds the optimizer name.
            for (int i = 1; i < optimizerSettingsSection.SectionComponents.Count(); i++)
            {
                component = optimizerSettingsSection.SectionComponents[i];
                string expression = component.ComponentLines.First().Content;
                int lineNumber = component.ComponentLines.First().LineNumber;


                // Exactly one equals sign is allowed; a = b = c splits into three parts and is
                // rejected.
                string[] keyValuePair = expression.Split(new char[] { '=' });
                if (keyValuePair.Length != 2)
                {
                    throw new WorkspaceFileException(lineNumber, "Invalid format");
                }

                string key = keyValuePair[0].Trim();
                string value = keyValuePair[1].Trim();

                switch (key)
                {
                    // These two keys are accepted but change none of the settings held here.
                    case "usePreviousEstimatesAsSeeds":
                        break;
                    case "calculateCovariance":
                        break;
                    case "maxIterations":
                        int valueAsInt;
                        // Integers are parsed with the current culture's rules, unlike the doubles
                        // below.
                        if (!int.TryParse(value, out valueAsInt))
                        {
                            throw new WorkspaceFileException(lineNumber, "Invalid value specified.");
                        }
                        this.MaxIterations = valueAsInt;
                        break;
                    case "precision":
                        double valueAsDouble;
                        // Numbers are read in the invariant culture, so the decimal separator is
                        // always a point.
                        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out valueAsDouble))
                        {
                            throw new WorkspaceFileException(lineNumber, "Invalid value specified.");
                        }
                        this.Precision = valueAsDouble;
                        break;
                    case "stepSize":
                        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out valueAsDouble))
                        {
                            throw new WorkspaceFileException(lineNumber, "Invalid value specified.");
                        }
                        this.StepSize = valueAsDouble;
                        break;
                    case "endingCriterion":
                        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out valueAsDouble))
                        {
                            throw new WorkspaceFileException(lineNumber, "Invalid value specified.");
                        }
                        this.EndingCriterion = valueAsDouble;
                        break;
                    // Any other key is an error, so a misspelled key fails rather than being
                    // ignored.
                    default:
                        throw new WorkspaceFileException(lineNumber, "Invalid key specified.");
                }
            }
        }
    }
}
