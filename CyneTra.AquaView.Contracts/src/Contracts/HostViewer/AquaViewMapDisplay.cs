/*
 * Immutable records for map display data: geometry objects with 2D coordinates, dimensions,
 * diagnostics and optional static attributes, plus per-object-type index ranges.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Value is nullable, so a dimension can carry a name and unit without a number.
/// </summary>
public sealed record AquaViewMapDisplayDimension(string Name, double? Value, string Unit, string Provenance);

public sealed record AquaViewMapDisplayDiagnostic(string Code, string Message);

/// <summary>
/// StaticAttributes defaults to null when omitted; FromAssetKey and ToAssetKey may also be null.
/// </summary>
public sealed record AquaViewMapDisplayGeometryObject(
    string AssetKey,
    string AssetId,
    int ObjectTypeId,
    string ObjectTypeName,
    bool Active,
    string? FromAssetKey,
    string? ToAssetKey,
    IReadOnlyList<string> ConnectedAssetKeys,
    string GeometryKind,
    IReadOnlyList<AquaViewMapDisplayPoint2D> Coordinates2D,
    IReadOnlyList<AquaViewMapDisplayDimension> Dimensions,
    string? CrossSectionShape,
    string? CrossSectionProvenance,
    string Provenance,
    IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics,
    IReadOnlyDictionary<string, object?>? StaticAttributes = null);

/// <summary>
/// Gives each object type a contiguous span as a start index and a count.
/// </summary>
public sealed record AquaViewMapDisplayTypeRange(int ObjectTypeId, int StartIndex, int Count);
