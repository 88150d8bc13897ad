/*
 * Graph axis settings: a minimum, a maximum and an interval, plus a separate X range.
 */
using CyneTra.Core;

namespace CyneTra.Core.Info
{
    public class GraphOptionInfo
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Interval { get; set; }
        public double MinX { get; set; }
        public double MaxX { get; set; }
    }
}
