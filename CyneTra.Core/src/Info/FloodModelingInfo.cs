/*
 * Holds an elevation layer name and a flooded-node flag that starts off.
 */
namespace CyneTra.Core.Info
{
    public class FloodModelingInfo
    {
        public string ElevationLyr { get; set; }
        public bool FloodedNode { get; set; } = false;
    }
}
