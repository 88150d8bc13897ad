/*
 * A plain two-dimensional X/Y point in double precision for the graph tree.
 */
namespace CyneTra.Core.GraphTree
{
    public class Point
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
