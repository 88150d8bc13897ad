/*
 * Pairs an SWMMOutageInfo with flood figures: how many junctions flooded, the worst junction and
 * its flood value.
 */
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Report
{
    public class SWMMOutageReportInfo
    {
        public SWMMOutageInfo SWMMOutageInfo { get; set; }

        public int FloodedJunctions { get; set; }
        public string WorstJunction { get; set; }
        public double WorstFlood { get; set; }


    }
}
