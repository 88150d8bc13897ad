/*
 * Pairs a conduit's diameter (maximum depth) with its design depth ratio, set together through the
 * constructor.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    public class ConduitCapacity
    {
        [DisplayName("Diameter/Max. Depth")]
        public double MaxDepth { get; set; }

        [DisplayName("Design d/D")]
        public double MaxDD { get; set; }

        public ConduitCapacity(double rMaxDepth, double rMaxDD)
        {
            MaxDepth = rMaxDepth;
            MaxDD = rMaxDD;
        }
    }
}
