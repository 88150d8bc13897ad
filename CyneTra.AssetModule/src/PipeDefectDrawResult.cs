/*
 * Carries the outcome of a pipe defect draw: a success flag, a scope label that defaults to
 * "none", asset counts, per-kind defect counts and a message.
 */
namespace CyneTra.AssetModule
{
    public class PipeDefectDrawResult
    {
        public string Scope { get; set; } = "none";

        public bool Success { get; set; }

        public int AssetCount { get; set; }

        public int SelectedAssetCount { get; set; }

        public int MatchedAssetCount { get; set; }

        public int PointDefectCount { get; set; }

        public int ContinuousDefectCount { get; set; }

        public int ConnectionDefectCount { get; set; }

        /// <summary>
        /// Computed on every read from the three per-kind counts, so 3 point, 2 continuous and 1
        /// connection defects give 6.
        /// </summary>
        public int TotalDefectCount =>
            PointDefectCount + ContinuousDefectCount + ConnectionDefectCount;

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Builds a failed result with zero counts and Scope "none"; a null message becomes an
        /// empty string.
        /// </summary>
        public static PipeDefectDrawResult Failure(string message)
        {
            return new PipeDefectDrawResult
            {
                Success = false,
                Message = message ?? string.Empty
            };
        }
    }
}
