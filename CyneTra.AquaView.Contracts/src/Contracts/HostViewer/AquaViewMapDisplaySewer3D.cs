/*
 * Immutable records describe sewer geometry for 3D map display. Conduits are centerlines of 3D
 * points with a diameter and cross-section shape, and nodes are invert points that can optionally
 * carry a structure's dimensions.
 */
using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// The last two parameters default to null, so callers may leave out the section outline and filled
/// depth.
/// </summary>
public sealed record AquaViewMapDisplaySewerConduit3D(
    string AssetKey,
    string? AssetId,
    string? FromAssetKey,
    string? ToAssetKey,
    IReadOnlyList<AquaViewMapDisplayPoint3D> Centerline,
    double PhysicalDiameter,
    string CrossSectionShape,
    string Provenance,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics,
    IReadOnlyList<AquaViewMapDisplayPoint2D>? SectionOutline = null,
    double? FilledDepth = null);

public sealed record AquaViewMapDisplayStructure3D(
    string Kind,
    string? Type,
    string? Shape,
    double? Height,
    double? Width,
    double? Length,
    double? SideSlope,
    double? BaseElevation = null,
    double? InletOffset = null);

/// <summary>
/// Structure defaults to null, so a node can be built without any structure dimensions.
/// </summary>
public sealed record AquaViewMapDisplaySewerSymbolNode3D(
    string AssetKey,
    string? AssetId,
    string ObjectTypeName,
    AquaViewMapDisplayPoint3D Invert,
    double? TopElevation,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics,
    AquaViewMapDisplayStructure3D? Structure = null);
