/*
 * Works out which object-type and field pairs a map display export must carry, and declares the
 * record that holds the exported payload. Build walks each object layer in the definition JSON,
 * skips unusable layers, and sorts fields into three lists of dynamic text, color and flow layers,
 * checking each against the run metadata's field capabilities. AddOnce keeps a pair only the first
 * time it appears in a list, so an object type repeated across layers adds each field once. Build
 * throws instead of returning when a sewer link layer enables flow direction but the metadata
 * offers no field that supports direction.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CyneTra.AquaView.Contracts.HostViewer;

namespace CyneTra.AquaView.WebHost;

public sealed record MapDisplayExportData(
    object Definition,
    AquaViewMapDisplayRunMetadataV1 Metadata,
    AquaViewMapDisplayStaticGeometryV1 Geometry,
    AquaViewMapDisplayStaticGeometry3DV1 Geometry3D,
    IReadOnlyList<AquaViewMapDisplayFrameV1> Frames,
    IReadOnlyList<MapDisplayExportPropertyFrame> PropertyFrames,
    IReadOnlyList<MapDisplayExportAssetProperty> PropertyAssets,
    IReadOnlyList<AquaViewMapDisplayStatisticsV1> Statistics)
{
    /// <summary>
    /// Format and Version have getters only, so they serialize as the same fixed values on every
    /// instance.
    /// </summary>
    public string Format => "aquaview-map-display-export";
    public int Version => 1;
    public IReadOnlyDictionary<string, JsonElement>? OtherLayers { get; init; }
    /// <summary>
    /// JsonIgnore keeps the stream out of the serialized JSON; only code holding the object can
    /// reach it.
    /// </summary>
    [JsonIgnore]
    public MapDisplayExportStream? Stream { get; init; }
}

public static class MapDisplayExportLayerPlanner
{
    public static MapDisplayExportLayerPlan Build(
        JsonObject definition,
        AquaViewMapDisplayRunMetadataV1 metadata)
    {
        var dynamicText = new List<MapDisplayExportLayer>();
        var colors = new List<MapDisplayExportLayer>();
        var flows = new List<MapDisplayExportLayer>();
        // A definition without an objectLayers array gives three empty lists, not an error.
        if (definition["objectLayers"] is not JsonArray layers)
            return new(dynamicText, colors, flows);
        foreach (var layer in layers.OfType<JsonObject>())
        {
            // A missing objectTypeId becomes -1, which the check below rejects.
            var objectTypeId = layer["objectTypeId"]?.GetValue<int>() ?? -1;
            var fieldId = layer["fieldId"]?.GetValue<string>()?.Trim() ?? string.Empty;
            if (objectTypeId < 0 ||
                !string.IsNullOrWhiteSpace(layer["unavailableReason"]?.GetValue<string>()))
            {
                continue;
            }
            // Every available dynamic field of the object type goes into flows, whatever field the
            // layer shows; a layer showing "depth" still adds every other dynamic field of its
            // type.
            foreach (var dynamicField in metadata.FieldCapabilities.Where(item =>
                         item.ObjectTypeIds.Contains(objectTypeId) &&
                         string.Equals(item.TemporalKind, "dynamic", StringComparison.OrdinalIgnoreCase) &&
                         string.IsNullOrEmpty(item.MissingReason)))
            {
                AddOnce(flows, new(objectTypeId, dynamicField.FieldId, null, 1));
            }
            var capability = metadata.FieldCapabilities.FirstOrDefault(item =>
                item.ObjectTypeIds.Contains(objectTypeId) &&
                item.FieldId == fieldId &&
                !string.Equals(item.TemporalKind, "run-summary", StringComparison.OrdinalIgnoreCase) &&
                string.IsNullOrEmpty(item.MissingReason));
            // The layer's own field counts as dynamic text only when its capability is dynamic; a
            // static match is found but not added, and run-summary fields are excluded by the
            // lookup.
            if (capability is not null && string.Equals(capability.TemporalKind, "dynamic", StringComparison.OrdinalIgnoreCase))
                AddOnce(dynamicText, new(objectTypeId, fieldId, null, 1));
            var renderer = (layer["renderer"] as JsonObject)?["type"]?.GetValue<string>() ?? "single-symbol";
            // A missing renderer defaults to single-symbol, which maps to null and so adds no
            // color layer.
            var normalized = renderer switch
            {
                "graduated-colors" => "natural-breaks",
                "unique-values" => "unique-values",
                _ => null
            };
            if (normalized is not null)
            {
                // Without its own fieldId, the renderer colors by the layer's field.
                var rendererFieldId = (layer["renderer"] as JsonObject)?["fieldId"]?.GetValue<string>()?.Trim() ?? fieldId;
                var rendererCapability = metadata.FieldCapabilities.FirstOrDefault(item =>
                    item.ObjectTypeIds.Contains(objectTypeId) &&
                    item.FieldId == rendererFieldId &&
                    !string.Equals(item.TemporalKind, "run-summary", StringComparison.OrdinalIgnoreCase) &&
                    item.SupportsColor &&
                    string.IsNullOrEmpty(item.MissingReason));
                if (rendererCapability is not null)
                {
                    // Natural breaks use classCount clamped to 1..10 with 5 as default, so 12
                    // becomes 10 and 0 becomes 1; unique values always carry 1.
                    var classCount = normalized == "natural-breaks"
                        ? Math.Clamp((layer["renderer"] as JsonObject)?["classCount"]?.GetValue<int>() ?? 5, 1, 10)
                        : 1;
                    AddOnce(colors, new(objectTypeId, rendererFieldId, normalized, classCount));
                }
            }
            // Flow direction proceeds only when enabled is exactly true; a missing or false flag
            // skips it.
            if (layer["flowDirection"] is not JsonObject flow ||
                flow["enabled"]?.GetValue<bool>() != true ||
                !string.IsNullOrWhiteSpace(layer["unavailableReason"]?.GetValue<string>()))
            {
                continue;
            }
            var rawObjectName = metadata.ObjectCapabilities
                .FirstOrDefault(item => item.ObjectTypeId == objectTypeId)
                ?.ObjectTypeName;
            // Trimming and removing spaces, underscores and hyphens lets " Pump_s " match "Pumps";
            // an unknown type leaves null, which matches no name.
            var objectName = rawObjectName
                ?.Trim()
                .Replace(" ", "", StringComparison.Ordinal)
                .Replace("_", "", StringComparison.Ordinal)
                .Replace("-", "", StringComparison.Ordinal);
            // Only sewer runs whose object type is a conduit, pump, orifice or weir, singular or
            // plural and in any case, continue to the direction lookup.
            if (!string.Equals(metadata.Domain, "sewer", StringComparison.OrdinalIgnoreCase) ||
                (!string.Equals(objectName, "Conduit", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(objectName, "Conduits", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(objectName, "Pump", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(objectName, "Pumps", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(objectName, "Orifice", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(objectName, "Orifices", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(objectName, "Weir", StringComparison.OrdinalIgnoreCase) &&
                 !string.Equals(objectName, "Weirs", StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }
            var directionCapability = metadata.FieldCapabilities.FirstOrDefault(item =>
                item.ObjectTypeIds.Contains(objectTypeId) &&
                string.Equals(item.TemporalKind, "dynamic", StringComparison.OrdinalIgnoreCase) &&
                item.SupportsDirection &&
                string.IsNullOrEmpty(item.MissingReason));
            // The throw aborts the whole plan, so one misconfigured layer fails the export.
            if (directionCapability is null)
                throw new InvalidOperationException("The link flow-direction field is unavailable for export.");
            // The direction field joins dynamicText rather than flows.
            AddOnce(dynamicText, new(objectTypeId, directionCapability.FieldId, null, 1));
        }
        return new(dynamicText, colors, flows);
    }

    /// <summary>
    /// Pairs are compared by object type and field only, so a later duplicate with a different
    /// renderer or class count is dropped and the first entry wins.
    /// </summary>
    private static void AddOnce(List<MapDisplayExportLayer> layers, MapDisplayExportLayer layer)
    {
        if (!layers.Any(item => item.ObjectTypeId == layer.ObjectTypeId && item.FieldId == layer.FieldId))
            layers.Add(layer);
    }
}
