/*
 * Holds one mesh cell's values for display, grouped by the ComponentModel Category attribute into
 * an "Output" section of instantaneous values and a "Summary" section of maximum depth and volume
 * totals. DisplayName supplies the shown label where it differs from the property name. Output
 * members are plain floats that read 0 until set, while most summary volumes are nullable so a
 * missing value can be told apart from a true zero.
 */
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class MeshAttributeRow
    {
        [Category("Output")]
        [DisplayName("Mesh ID")]
        public long MeshID { get; set; }
        [Category("Output")]
        public float Depth { get; set; }
        [Category("Output")]
        public float Velocity { get; set; }
        [Category("Output")]
        [DisplayName("Flow Direction")]
        public float FlowDirection { get; set; }
        [Category("Output")]
        public float Flow { get; set; }
        [Category("Output")]
        [DisplayName("Infiltration Rate")]
        public float Infiltration { get; set; }
        [Category("Output")]
        [DisplayName("Rainfall Rate")]
        public float Rainfall { get; set; }
        [Category("Output")]
        [DisplayName("Evaporation Rate")]
        public float Evaporation { get; set; }
        /// <summary>
        /// MaxDepth is the one Summary member that is not nullable, so a row with no summary data
        /// still reads 0 here rather than null.
        /// </summary>
        [Category("Summary")]
        [DisplayName("Maximum Depth")]
        public float MaxDepth { get; set; }
        /// <summary>
        /// Null marks a volume that was never supplied, which stays distinct from a computed 0. The
        /// same convention holds for every nullable volume below, including ContinuityError.
        /// </summary>
        [Category("Summary")]
        [DisplayName("Initial Volume")]
        public float? InitialVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Final Volume")]
        public float? FinalVolume { get; set; }
        [Category("Summary")]
        [DisplayName("1D to 2D Inflow Volume")]
        public float? InflowVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Boundary Inflow Volume")]
        public float? BoundaryInflowVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Rainfall Volume")]
        public float? RainfallVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Source Inflow Volume")]
        public float? SourceInflowVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Neighbor Inflow Volume")]
        public float? NeighborInflowVolume { get; set; }
        [Category("Summary")]
        [DisplayName("2D to 1D Outflow Volume")]
        public float? OutflowVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Boundary Outflow Volume")]
        public float? BoundaryOutflowVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Evaporation Volume")]
        public float? EvaporationVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Infiltration Volume")]
        public float? InfiltrationVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Neighbor Outflow Volume")]
        public float? NeighborOutflowVolume { get; set; }
        [Category("Summary")]
        [DisplayName("Continuity Error")]
        public float? ContinuityError { get; set; }
    }
}
