/*
 * Holds skeletonizer thresholds and options with their defaults. MaxSize, InflowAssignType and
 * CompensatedStorage are public fields rather than properties.
 */
namespace CyneTra.Core.Info
{
    public class SkeletonizerInfo
    {
        public double MaxSize = 1;
        public double MaxSizeDiff { get; set; } = 0.1;
        public double MaxSlopeDiff { get; set; } = 0.1;
        public double MaxInvertDiff { get; set; } = 0.1;

        public InflowAssignType InflowAssignType = InflowAssignType.Upstream;
        public bool UpstreamOutlet { get; set; } = true;

        public bool CompensatedStorage = true;
    }
}
