namespace CyneTra.Application
{
    /// <summary>Help topics of the model forms that open the help file by name (ShowHelp).</summary>
    public static class HelpUtils
    {
        /// <summary>
        /// The help file's topic numbers of these pages are not known here; 0 opens the help file
        /// at its start.
        /// </summary>
        public static class HelpList
        {
            public const int DemandBuilder = 0;
            public const int FireflowSurvey = 0;
            public const int CreateMapDisplay = 0;
        }
    }
}
