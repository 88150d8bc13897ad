/*
 * Carries init-only display values for a fire-flow capacity curve window, with strings defaulting
 * to empty and the curve to an empty array so none of them start null.
 */
using System.Collections.Generic;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Presentation state for the fire-flow capacity curve window.
    /// </summary>
    public sealed class FireFlowCapacityCurveDialogState
    {
        public string JunctionId { get; init; } = string.Empty;
        public string IntervalMode { get; init; } = "numberOfIntervals";
        public int IntervalCount { get; init; }
        public float FlowIncrement { get; init; }
        public string FlowUnit { get; init; } = string.Empty;
        public string PressureUnit { get; init; } = string.Empty;
        public int PointCount { get; init; }
        /// <summary>
        /// Curve entries are typed only as object, so any consumer must cast each element itself.
        /// </summary>
        public IReadOnlyList<object> Curve { get; init; } = System.Array.Empty<object>();
    }
}
