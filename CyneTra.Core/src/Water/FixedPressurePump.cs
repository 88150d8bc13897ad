/*
 * A plain data holder for one pump's settings and per-step result arrays, with no behaviour of its
 * own; both network index properties start at -1 until a caller assigns them.
 */
namespace CyneTra.Core.Water
{
    public class FixedPressurePump
    {
        public string AssetID { get; set; }

        public bool FixFlowPump { get; set; } = false;

        public string TargetNode { get; set; }
       
        public float TargetPressure { get; set; }
        
        public float NodeElevation { get; set; }
       
        public string DSNode { get; set; }
        
        /// <summary>
        /// Both indexes default to -1, so any caller can tell whether one was ever set.
        /// </summary>
        public int NodeNetworkIndex { get; set; } = -1;
        
        public int LinkNetworkIndex { get; set; } = -1;

        public float TargetFlow { get; set; }

        public string FlowPatternID { get; set; }

        public float[] JunctionDemand { get; set; }
        
        public float[] JunctionPressue { get; set; }
        
        public float[] PumpFlow { get; set; }
        
        public float[] PumpHeadloss { get; set; }

    }
}
