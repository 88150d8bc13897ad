namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// The minimum and maximum of a layer's value range.
/// </summary>
public sealed record AquaViewMapDisplayClassBreak(
    double Minimum,
    double Maximum);
