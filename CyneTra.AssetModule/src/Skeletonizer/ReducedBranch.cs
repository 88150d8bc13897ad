/*
 * Holds the result of reducing one network branch: the removed node and link ids, its starting and
 * downstream nodes, and a compensated volume.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.AssetModule.Skeletonizer
{
    public class ReducedBranch
    {
        public HashSet<String> ReducedNodes { get; set; } = new HashSet<String>();
        public HashSet<String> ReducedLinks { get; set; } = new HashSet<string>();
        public String StartingNode { get; set; }
        public String DownstreamNode { get; set; }
        public Double CompensatedVol { get; set; }
    }
}
