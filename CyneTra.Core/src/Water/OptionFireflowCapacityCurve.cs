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
    /// Fireflow capacity curve: compute max fireflow capacity from pressure 0 to min hydrant pressure with interval method or maximum fireflow from min hydrant pressure in increasing flow
    /// </summary>
    public class OptionFireflowCapacityCurve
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
        /// Junction to caculate fireflow capacity curve
        /// </summary>
        [Category("Fire Flow Capacity Curve")]
        [DisplayName("Target Junction")]
        public virtual string JunctionID { get; set; }

        /// <summary>
        /// true: caculate from junction pressure 0 with interval method; false: from min hydrant pressure in increasing flow until pressure at target junction &lt; min hydrant pressure
        /// </summary>
        public bool IntervalMethod { get; set; } = true;
        /// <summary>
        /// how many intervals between 0 and Min Hydrant Pressure
        /// </summary>
        public int Internals { get; set; } = 10;

        /// <summary>
        /// increment of flow in increasing method
        /// </summary>
        public float Increment { get; set; } = (float)500.0;

        /// <summary>
        /// Filled with computed results and hidden from the grid; it stays null until a curve has
        /// been computed.
        /// </summary>
        [Browsable(false)]
        public List<CurvePoint> FireflowCapacityCurve { get; set; }

        /// <summary>
        /// The empty JunctionID means no target junction is chosen yet. With the defaults, the
        /// interval method splits 0 to the minimum hydrant pressure into 10 steps, and the
        /// increasing method steps flow by 500 per trial.
        /// </summary>
        public OptionFireflowCapacityCurve()
        {
            UID = Guid.NewGuid();
            JunctionID = "";
        }
    }
}
