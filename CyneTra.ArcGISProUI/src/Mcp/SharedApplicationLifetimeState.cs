namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Stages of a shared composition's life, in order. Absent is first, so a new lifetime starts
/// with no composition.
/// </summary>
internal enum SharedApplicationLifetimeState
{
    Absent,
    Constructing,
    Accepting,
    AdmissionClosed,
    Draining,
    Disposed
}
