/*
 * Holds one reduced branch: its starting and downstream node names, a compensated volume, and the
 * names of the nodes and links it covers.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Skeletonizer
{
    public class ReducedBranch
    {
        public string StartingNode { set; get; }
        public string DownstreamNode { set; get; }
        public double CompensatedVol { set; get; }

        /// <summary>
        /// Both sets start empty, never null, and being hash sets they keep each name once.
        /// </summary>
        public HashSet<string> ReducedNodes { set; get; } = new HashSet<string>();
        public HashSet<string> ReducedLinks { set; get; } = new HashSet<string>();
    }
}
