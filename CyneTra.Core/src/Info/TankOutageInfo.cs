/*
 * Holds one tank's result for one outage pipe: total supply, draining duration, levels before and
 * after, and the empty flag, all shown read-only in a property grid. Supply and duration are
 * nullable and stay null when the report has no such line for the tank.
 */
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class TankOutageInfo : BaseAssetInfo
    {

        [DisplayName("Tank ID")]
        public override string AssetId { get; set; }

        [ReadOnly(true)]
        [DisplayName("Total Supply")]
        public virtual double? OutageVol { get; set; }

        [ReadOnly(true)]
        [DisplayName("Draining Duration (hr)")]
        public virtual double? OutageEmpty { get; set; }
        [ReadOnly(true)]
        [DisplayName("Pre-Outage Water Level")]
        public double PreLevel { get; set; }
        [ReadOnly(true)]
        [DisplayName("Post-Outage Water Level")]
        public double PostLevel { get; set; }
        [ReadOnly(true)]
        [DisplayName("Tank Empty")]
        public bool Empty { get; set; }

    }
}
