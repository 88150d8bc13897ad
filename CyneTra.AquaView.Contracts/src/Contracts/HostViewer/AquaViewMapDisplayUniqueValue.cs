namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Unique value entry.
/// </summary>
public sealed record AquaViewMapDisplayUniqueValue(object Value, int Count);
