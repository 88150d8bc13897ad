/*
 * Plain data holder for per-asset energy figures keyed by asset id, with no logic of its own.
 */
namespace CyneTra.Core.Water
{
    public class Energy
    {
        public string AssetId { get; set; }
        public float Utilization { get; set; }
        public float Effic { get; set; }

        public float VolKw { get; set; }
        public float AvgKw { get; set; }
        public float PeakKw { get; set; }
        public float CostPerDay { get; set; }
    }
}
