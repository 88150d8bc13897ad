/*
 * Immutable positional records define the JSON shape of a static map-display geometry payload.
 * Each property is bound by a System.Text.Json attribute to a fixed camelCase name, so renaming a
 * C# property leaves the wire format unchanged. The top-level record nests lists of objects, type
 * ranges and diagnostics, and the junction record nests a 3D point.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Version is an integer, while RunRevision and GeometryVersion are strings and are carried exactly
/// as given.
/// </summary>
public sealed record AquaViewMapDisplayStaticGeometryV1(
    [property: JsonPropertyName("contract")] string Contract,
    [property: JsonPropertyName("version")] int Version,
    [property: JsonPropertyName("projectId")] string ProjectId,
    [property: JsonPropertyName("domain")] string Domain,
    [property: JsonPropertyName("scenarioId")] string ScenarioId,
    [property: JsonPropertyName("runId")] string RunId,
    [property: JsonPropertyName("runRevision")] string RunRevision,
    [property: JsonPropertyName("geometryVersion")] string GeometryVersion,
    [property: JsonPropertyName("coordinateReference")] AquaViewMapDisplayCoordinateReference CoordinateReference,
    [property: JsonPropertyName("contractLengthUnit")] string ContractLengthUnit,
    [property: JsonPropertyName("contractElevationUnit")] string ContractElevationUnit,
    [property: JsonPropertyName("objects")] IReadOnlyList<AquaViewMapDisplayGeometryObject> Objects,
    [property: JsonPropertyName("orderedAssetKeys")] IReadOnlyList<string> OrderedAssetKeys,
    [property: JsonPropertyName("typeRanges")] IReadOnlyList<AquaViewMapDisplayTypeRange> TypeRanges,
    [property: JsonPropertyName("diagnostics")] IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics);

/// <summary>
/// Holds plain x, y and z doubles with no unit of its own, and record equality compares all three
/// values.
/// </summary>
public sealed record AquaViewMapDisplayPoint3D(
    [property: JsonPropertyName("x")] double X,
    [property: JsonPropertyName("y")] double Y,
    [property: JsonPropertyName("z")] double Z);

/// <summary>
/// RimElevation is nullable, so a junction can carry no rim value, whereas its invert is a full 3D
/// point.
/// </summary>
public sealed record AquaViewMapDisplaySewerJunction3D(
    [property: JsonPropertyName("assetKey")] string AssetKey,
    [property: JsonPropertyName("assetId")] string AssetId,
    [property: JsonPropertyName("invert")] AquaViewMapDisplayPoint3D Invert,
    [property: JsonPropertyName("rimElevation")] double? RimElevation,
    [property: JsonPropertyName("rimProvenance")] string RimProvenance,
    [property: JsonPropertyName("diagnostics")] IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics);
