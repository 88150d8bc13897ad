/*
 * Pairs an asset id with a single fire flow demand value.
 */
namespace CyneTra.Core.Water
{
    public class FireflowDemand
    {
		public string AssetId { get; set; }
        public float Demand { get; set; }
    }
}
