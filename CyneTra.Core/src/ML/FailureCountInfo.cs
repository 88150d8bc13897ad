namespace CyneTra.Core.ML
{
    /// <summary>
    /// Represents the historical count of failure events recorded within a single calendar year.
    /// </summary>
    public class FailureCountInfo
    {
        /// <summary>
        /// The calendar year of the failure records.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// The total count of asset failures or breaks recorded during the specified year.
        /// </summary>
        public int Total { get; set; }
    }
}
