using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Subcatchment display geometry.
/// </summary>
public sealed record AquaViewMapDisplaySubcatchment3D(
    string AssetKey,
    string AssetId,
    IReadOnlyList<AquaViewMapDisplayPoint2D> Boundary);
