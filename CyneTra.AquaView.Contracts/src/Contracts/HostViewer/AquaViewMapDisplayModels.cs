/*
 * Immutable positional records carrying 3D map display data for sewer symbol links, rim samples,
 * water nodes and water links. They get record value equality, but list properties such as
 * ConnectionPath compare by reference for ordinary list types.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Structure is optional and defaults to null, so callers may omit it.
/// </summary>
public sealed record AquaViewMapDisplaySewerSymbolLink3D(
    string AssetKey,
    string AssetId,
    string ObjectTypeName,
    string FromAssetKey,
    string ToAssetKey,
    IReadOnlyList<AquaViewMapDisplayPoint3D> ConnectionPath,
    AquaViewMapDisplayPoint3D SymbolPosition,
    string CrossSectionShape,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics,
    AquaViewMapDisplayStructure3D? Structure = null);

public sealed record AquaViewMapDisplayRimSample(
    string AssetKey,
    AquaViewMapDisplayPoint3D Position,
    string Provenance);

public sealed record AquaViewMapDisplayWaterNode3D(
    string AssetKey,
    string AssetId,
    string ObjectTypeName,
    AquaViewMapDisplayPoint3D Position,
    bool Active);

/// <summary>
/// PhysicalDiameter is nullable, so a link can carry no diameter.
/// </summary>
public sealed record AquaViewMapDisplayWaterLink3D(
    string AssetKey,
    string AssetId,
    string ObjectTypeName,
    string FromAssetKey,
    string ToAssetKey,
    IReadOnlyList<AquaViewMapDisplayPoint3D> Centerline,
    double? PhysicalDiameter,
    bool Active);
