using CyneTra.Core.Survey;

namespace CyneTra.AssetModule.ServiceInspection;

/// <summary>
/// Builds the pipe identity keys used for deactivation comparisons.
/// Node matching requires both node IDs; otherwise the pipe segment
/// reference is used.
/// </summary>
internal static class PipeInspectionMatchingPolicy
{
    /// <summary>
    /// The global flag overrides each inspection's own option.
    /// </summary>
    public static PipeIDOption GetEffectiveOption(Inspection inspection, bool useSegmentReferenceForAll)
        => useSegmentReferenceForAll ? PipeIDOption.PipeSegmentReference : inspection.PipeIDOption;

    /// <summary>
    /// The prefixes stop node keys colliding with segment keys, and "\0" keeps "A"+"BC" apart from
    /// "AB"+"C". A blank node falls back to the segment reference. Returns empty when no ID is
    /// usable.
    /// </summary>
    public static string GetHeaderKey(Inspection inspection, bool useSegmentReferenceForAll)
    {
        PipeIDOption option = GetEffectiveOption(inspection, useSegmentReferenceForAll);
        return option == PipeIDOption.NodeReference &&
            !string.IsNullOrWhiteSpace(inspection.Upstream_MH) &&
            !string.IsNullOrWhiteSpace(inspection.Downstream_MH)
            ? "nodes\0" + inspection.Upstream_MH + "\0" + inspection.Downstream_MH
            : PipeKey(inspection.Pipe_Segment_Reference);
    }

    public static string PipeKey(string pipeId) => string.IsNullOrWhiteSpace(pipeId) ? string.Empty : "pipe\0" + pipeId;
}
