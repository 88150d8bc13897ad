/*
 * Records a pipe id, a connected point and a lateral length, with no behaviour.
 */
using CyneTra.Core.Common;

namespace CyneTra.Core.Water
{
    public class HydrantLateralInfo
    {
        public Vertix ConnectedPoint { get; set; }
        public string PipeID { get; set; }
        public double LateralLength { get; set; }
    }
}
