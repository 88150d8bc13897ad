using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// A system head-discharge curve can be computed within CyneTra that gives the flow delivery in the system when all pumps and reservoirs are emptied and the remaining system head is plotted against flow rate. This is done because in some systems, especially systems near equilibrium or having ineffective check valves, reversal of flow through pumps may result in erroneous answers. In most normal cases, this option has no effect on the analysis and the computed system head curve can be ignored.
    /// </summary>
    public class OptionSystemCurve
    {
        /// <summary>
        /// reserved for UI to update model object within the model based on the UID
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Browsable(false)]
        public virtual Guid UID { get; set; }

        [StringLength(64)]
        [Browsable(false)]
        public string ID { get; set; }

        /// <summary>
        /// pump to analyze for system & pump head curves
        /// </summary>
        [Category("System Head Curve")]
        [DisplayName("Target Pump")]
        public virtual string PumpID { get; set; }

        /// <summary>
        /// maximum system flow rate measured in flow units
        /// </summary>
        public virtual float MaxFlow { get; set; }

        /// <summary>
        /// number of points from pump discharge = 0 to max flow rate
        /// </summary>
        public virtual int MaxInterval { get; set; }

        /// <summary>
        /// system head curve points
        /// </summary>
        [Browsable(false)]
        public List<CurvePoint> SystemCurve { get; set; }

        /// <summary>
        /// pump head curve points
        /// </summary>
        public List<CurvePoint> PumpCurve { get; set; }

        /// <summary>
        /// MaxFlow is left at 0, so no curve range exists until it is set. With 10 intervals,
        /// points run from zero pump discharge to MaxFlow in MaxFlow/10 steps; MaxFlow 1000 gives a
        /// step of 100.
        /// </summary>
        public OptionSystemCurve()
        {
            // The empty PumpID means no target pump is chosen. SystemCurve and PumpCurve stay null
            // until results are computed.
            UID = Guid.NewGuid();
            PumpID = "";
            MaxInterval = 10;
        }
    }
}
