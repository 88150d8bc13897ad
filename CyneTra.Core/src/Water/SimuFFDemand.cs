/*
 * Holds one demand value and its pattern name for a given asset ID.
 */
using CyneTra.Core;
using CyneTra.Editor;

namespace CyneTra.Core.Water
{
    public class SimuFFDemand
    {
        public string AssetId { get; set; }

        public float Demand { get; set; }

        public string Pattern { get; set; }
    }
}
