using System;
using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Caller-owned immutable snapshot of one full remote primary wall-layer publication.
/// </summary>
public sealed record AquaViewWallLayerSettings(
    string Name,
    string Path,
    IReadOnlyList<AquaViewWallLineSettings> Walls);

/// <summary>
/// One full remote wall line publication.
/// </summary>
public sealed record AquaViewWallLineSettings(
    string Id,
    string Description,
    double Porousness,
    double CrestLevel,
    IReadOnlyList<IReadOnlyList<AquaViewWallCoordinate>> Parts)
{
    /// <summary>
    /// Initializes a full remote wall line with no geometry parts.
    /// </summary>
    public AquaViewWallLineSettings(
        string id,
        string description,
        double porousness,
        double crestLevel)
        : this(id, description, porousness, crestLevel, Array.Empty<IReadOnlyList<AquaViewWallCoordinate>>())
    {
    }
}

/// <summary>
/// One geographic coordinate in EPSG:4326 order.
/// </summary>
public sealed record AquaViewWallCoordinate(double Longitude, double Latitude);
