using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Active managed Rule geometry in the geodesic filled-square workflow model coordinate space.
/// </summary>
public sealed record AquaViewWallSourceGeometryPayload(
    IReadOnlyList<AquaViewWallSourceAreaGeometry> Areas,
    string CoordinateSpace = "model",
    string SourceAvailability = "available");

/// <summary>
/// Workflow geometry for one managed Area.
/// </summary>
public sealed record AquaViewWallSourceAreaGeometry(
    int AreaIndex,
    IReadOnlyList<AquaViewWallSourceLineGeometry> Walls);

/// <summary>
/// Workflow geometry for one managed Rule/wall identity.
/// </summary>
public sealed record AquaViewWallSourceLineGeometry(
    string Id,
    IReadOnlyList<IReadOnlyList<AquaViewWallSourceCoordinate>> Parts);

/// <summary>
/// One workflow model-space coordinate.
/// </summary>
public sealed record AquaViewWallSourceCoordinate(double X, double Y);
