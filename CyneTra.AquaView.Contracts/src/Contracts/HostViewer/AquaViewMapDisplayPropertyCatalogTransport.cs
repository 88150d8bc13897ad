/*
 * Positional records for a map display property catalog: a request identified by project, domain,
 * optional scenario and run, and geometry version, and a reply listing per-asset model input
 * sections, plus a layer request.
 */
using System.Collections.Generic;

namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewMapDisplayPropertyCatalogRequestV1(
    string Contract,
    int Version,
    string ProjectId,
    string Domain,
    string? ScenarioId,
    string? RunId,
    string? RunRevision,
    string GeometryVersion);

/// <summary>
/// Sections and an optional unavailable reason sit together, so an asset can carry either, or both.
/// </summary>
public sealed record AquaViewMapDisplayPropertyCatalogAssetV1(
    string AssetKey,
    IReadOnlyList<AquaViewMapDisplayModelInputSection> ModelInputSections,
    string? ModelInputUnavailableReason);

public sealed record AquaViewMapDisplayPropertyCatalogV1(
    IReadOnlyList<AquaViewMapDisplayPropertyCatalogAssetV1> Assets,
    bool RunSummaryPinned,
    string RunSummaryUnavailableReason);

public sealed record AquaViewMapDisplayLayerRequest(
    int ObjectTypeId,
    string FieldId);
