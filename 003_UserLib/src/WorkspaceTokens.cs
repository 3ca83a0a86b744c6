/*
 * Constants for the workspace format: section headings, optimizer option keys, settings for the
 * optimizer named "fletch", and the ';' terminator and ',' delimiter that WorkspaceSectionParser
 * splits on.
 */
namespace UserLib
{
    public static class WorkspaceTokens
    {
        public const string ParametersSection = "parameters";
        public const string VariablesSection = "variables";
        public const string LikelihoodSection = "likelihood";
        /// <summary>
        /// The section parser gives this heading to legacy colon-format blocks, whose text has no
        /// heading line.
        /// </summary>
        public const string CategoryCountsSection = "categoryCounts";
        public const string ParameterSeedsSection = "parameterSeeds";
        public const string ProfileLikelihoodsSection = "profileLikelihoodRequests";
        public const string OptimizerSection = "optimizer";
            public const string OptimizerUsePreviousEstimates = "usePreviousEstimatesAsSeeds";
            public const string OptimizerCalculateCovariance = "calculateCovariance";
        public const string EndingCriterion = "endingCriterion";

        // Fletch optimizer.
        public const string FletchOptimizer = "fletch";
        public const string FletchMaxIterations = "maxIterations";
        public const string FletchPrecision = "precision";
        public const string FletchStepSize = "stepSize";

        public const string Comment = "#";
        /// <summary>
        /// A line ending in this closes a multi-line section, and a heading ending in it forms a
        /// one-line section.
        /// </summary>
        public const char SectionTerminator = ';';
        /// <summary>
        /// Separates components; a line ending in it closes the component that is open.
        /// </summary>
        public const char ComponentDelimiter = ',';
    }
}
