/*
 * Records that carry map display data out for export: static 3D geometry, display frames paired
 * with their property layer values, per-asset properties, and other layers as raw JSON elements.
 * The stream record holds delegates rather than data, so each part is read only when a consumer
 * calls it, with the cancellation token carried alongside.
 */
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;

namespace CyneTra.AquaView.WebHost;

/// <summary>
/// TypedValues is optional and defaults to null, so callers that build a layer with only Values and
/// ValueStates leave it unset.
/// </summary>
public sealed record MapDisplayExportPropertyLayer(
    int ObjectTypeId,
    string FieldId,
    IReadOnlyList<double?> Values,
    IReadOnlyList<string> ValueStates,
    IReadOnlyList<object?>? TypedValues = null)
{
    /// <summary>
    /// Copies a display layer into the export property contract.
    /// </summary>
    public static MapDisplayExportPropertyLayer FromLayer(AquaViewMapDisplayLayerValues layer) =>
        new(layer.ObjectTypeId, layer.FieldId, layer.Values, layer.ValueStates, layer.TypedValues);
}

public sealed record MapDisplayExportPropertyFrame(
    int TimestepIndex,
    IReadOnlyList<MapDisplayExportPropertyLayer> LayerValues);

public sealed record MapDisplayExportFrame(
    AquaViewMapDisplayFrameV1 Frame,
    MapDisplayExportPropertyFrame PropertyFrame);

/// <summary>
/// Each delegate can be called independently; nothing here fixes the order in which a consumer
/// reads geometry, frames, properties and other layers.
/// </summary>
public sealed record MapDisplayExportStream(
    Func<AquaViewMapDisplayStaticGeometry3DV1> ReadGeometry3D,
    Func<IEnumerable<MapDisplayExportFrame>> ReadFrames,
    Func<IEnumerable<MapDisplayExportAssetProperty>> ReadProperties,
    Func<IEnumerable<KeyValuePair<string, JsonElement>>> ReadOtherLayers,
    CancellationToken CancellationToken);

public sealed record MapDisplayExportAssetProperty(
    string AssetKey,
    IReadOnlyList<AquaViewMapDisplayModelInputSection> ModelInputSections,
    string? ModelInputUnavailableReason,
    bool RunSummaryPinned,
    string? RunSummaryUnavailableReason);
