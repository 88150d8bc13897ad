/*
 * Defines the payload for the host viewer's static 3D map geometry as an immutable,
 * JSON-serializable contract. It carries identifying values for the contract, project, scenario,
 * run and geometry version, plus the coordinate reference, units and display modes. It then holds
 * collections of sewer and water network elements, rim samples, ordered asset keys, diagnostics
 * and per-asset structures. System.Text.Json maps each property to the camelCase name given in its
 * attribute.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>
/// Required parameters come first; the optional ones default to null, so a payload without, for
/// example, water links deserializes with null rather than an empty list, and readers must check
/// before iterating. Record equality compares the list and dictionary members by reference, so two
/// payloads with equal contents in separate collections are not equal.
/// </summary>
public sealed record AquaViewMapDisplayStaticGeometry3DV1(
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
    [property: JsonPropertyName("linkOffsetsMode")] string LinkOffsetsMode,
    [property: JsonPropertyName("groundSurfaceKind")] string GroundSurfaceKind,
    [property: JsonPropertyName("junctions")] IReadOnlyList<AquaViewMapDisplaySewerJunction3D> Junctions,
    [property: JsonPropertyName("conduits")] IReadOnlyList<AquaViewMapDisplaySewerConduit3D> Conduits,
    [property: JsonPropertyName("rimSamples")] IReadOnlyList<AquaViewMapDisplayRimSample> RimSamples,
    [property: JsonPropertyName("orderedAssetKeys")] IReadOnlyList<string> OrderedAssetKeys,
    [property: JsonPropertyName("diagnostics")] IReadOnlyList<AquaViewMapDisplayDiagnostic> Diagnostics,
    [property: JsonPropertyName("diagnosticCounts")] IReadOnlyDictionary<string, int>? DiagnosticCounts = null,
    [property: JsonPropertyName("otherNodes")] IReadOnlyList<AquaViewMapDisplaySewerSymbolNode3D>? OtherNodes = null,
    [property: JsonPropertyName("otherLinks")] IReadOnlyList<AquaViewMapDisplaySewerSymbolLink3D>? OtherLinks = null,
    [property: JsonPropertyName("waterNodes")] IReadOnlyList<AquaViewMapDisplayWaterNode3D>? WaterNodes = null,
    [property: JsonPropertyName("waterLinks")] IReadOnlyList<AquaViewMapDisplayWaterLink3D>? WaterLinks = null,
    [property: JsonPropertyName("assetCatalog")] IReadOnlyList<AquaViewMapDisplayAssetCatalogEntry>? AssetCatalog = null,
    [property: JsonPropertyName("subcatchments")] IReadOnlyList<AquaViewMapDisplaySubcatchment3D>? Subcatchments = null,
    [property: JsonPropertyName("structureByAssetKey")] IReadOnlyDictionary<string, AquaViewMapDisplayStructure3D>? StructureByAssetKey = null);
