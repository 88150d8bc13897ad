/*
 * Holds one node's values for a design hydraulic grade line table. Every field except DesignHead
 * is marked read-only for the grid.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    public class DesignHGL
    {
        [ReadOnly(true)]
        public string AssetId { get; set; }
        [ReadOnly(true)]
        public double InvertElevation { get; set; }
        [ReadOnly(true)]
        public double RimElevation { get; set; }
        [ReadOnly(true)]
        public double MaxConduitSize { get; set; }
        [ReadOnly(true)]
        public double Head { get; set;}
        [ReadOnly(true)]
        public double MaxHead { get; set; }
        public double DesignHead { get; set; }

        /// <summary>
        /// The constructor's parameter order differs from the property order: the last argument,
        /// rMaxPipeSize, is stored in MaxConduitSize.
        /// </summary>
        public DesignHGL(string sId, double rInvertElv, double rRimElv, double rHead, double rMaxHead, double rDesignHead, double rMaxPipeSize) 
        {
            AssetId = sId;
            InvertElevation = rInvertElv;
            RimElevation = rRimElv;
            Head = rHead;
            MaxHead = rMaxHead;
            DesignHead = rDesignHead;
            MaxConduitSize = rMaxPipeSize;
        }
    }
}
