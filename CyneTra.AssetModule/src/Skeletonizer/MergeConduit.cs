/*
 * Plain data holder for one conduit: its two end node IDs, a point list, numeric properties, and
 * sets of node and link IDs.
 */
using CyneTra.Core.Common;
using System.Collections.Generic;

namespace CyneTra.AssetModule.Skeletonizer
{
    public class MergeConduit
    {
        public string StartingNode { get; set; }
        public string DownstreamNode { get; set; }
        public string ConduitID { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<Vertix> Points { get; set; }

        public double Length { get; set; }
        public double InletOffset { get; set; }
        public double OutletOffset { get; set; }
        public double DepthMax { get; set; }
        public double Roughness { get; set; }

        /// <summary>
        /// Both sets start empty rather than null, so callers can add to them at once, and adding
        /// an ID already present leaves the set unchanged.
        /// </summary>
        public HashSet<string> ReducedNodes { get; set; } = new HashSet<string>();
        public HashSet<string> ReducedLinks { get; set; } = new HashSet<string>();
    }
}
