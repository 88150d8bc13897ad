/*
 * Gathers the network and inspection layers that a dashboard export embeds, and enriches sewer
 * conduit features with model results. Network layer ids come from the caller or from the network
 * configuration. Layers are read first from the project's on-disk cache, and the read capability
 * is asked only when the cache lacks any requested id. Every returned layer is a detached copy
 * with "enabled" set to true. Helpers cover property lookup by several candidate names, id
 * normalization, depth-to-inch conversion, wrapping of the valve criticality layer, and a total
 * system length read from an aggregate query with fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Service;
using CyneTra.Core.SWMM;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.AquaViewHost;

public partial class frmDashboardViewer : Form
{
    /// <summary>
    /// Returns null when no asset with id "sewer-conduit" (matched case-insensitively) exists or
    /// its GeoJSON has no "features" array. Otherwise it builds a new asset whose features are
    /// copies of the originals, enriched from the matching model conduit. Features with no matching
    /// conduit are still kept, unchanged.
    /// </summary>
    private static JsonObject BuildSewerPerformanceConduitNetworkAsset(
        JsonArray networkAssets,
        SWMMModelInfo modelInfo)
    {
        var conduitAsset = networkAssets
            .OfType<JsonObject>()
            .FirstOrDefault(asset => string.Equals(
                asset["id"]?.GetValue<string>(),
                "sewer-conduit",
                StringComparison.OrdinalIgnoreCase));
        var geoJson = ReadGeoJsonObject(conduitAsset?["geoJson"]);
        if (geoJson?["features"] is not JsonArray features)
        {
            return null;
        }

        // Conduits without an AssetId are dropped. Ids are trimmed and lower-cased, and on
        // duplicates only the first conduit in list order is kept, so " P-1" and "p-1" resolve to
        // the same entry.
        var conduits = (modelInfo.Conduits ?? new List<Conduit>())
            .Where(conduit => !string.IsNullOrWhiteSpace(conduit.AssetId))
            .GroupBy(conduit => NormalizeDashboardFeatureId(conduit.AssetId))
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        var enrichedFeatures = new JsonArray();

        foreach (var feature in features.OfType<JsonObject>())
        {
            // Each feature is re-parsed from its JSON text instead of being added directly. A
            // JsonNode can have only one parent, so adding the original would throw, and editing
            // it would change the source asset.
            var clonedFeature = JsonNode.Parse(feature.ToJsonString(JsonOptions)) as JsonObject;
            if (clonedFeature == null)
            {
                continue;
            }

            // A feature without a "properties" object gets an empty one, so the lookup and
            // enrichment below always have an object to work on.
            var properties = clonedFeature["properties"] as JsonObject;
            if (properties == null)
            {
                properties = new JsonObject();
                clonedFeature["properties"] = properties;
            }

            // The candidates are tried in this order, each first by exact key and then
            // case-insensitively. The first non-blank value wins, so "assetId" takes precedence
            // over "Name".
            var assetId = ReadFirstJsonString(
                properties,
                "assetId",
                "AssetID",
                "AssetId",
                "ConduitID",
                "Conduit ID",
                "conduitId",
                "id",
                "ID",
                "Name");
            if (assetId.Length > 0 &&
                conduits.TryGetValue(NormalizeDashboardFeatureId(assetId), out var conduit))
            {
                // The summary indexes are read as given and written under the property names
                // below. Several values are stored under two spellings, such as RemainCapacity and
                // RemainingCapacity, so readers using either name find them.
                var maxFlow = conduit.GetSummaryValue(0);
                var remainCapacity = conduit.GetSummaryValue(6);
                var maxVelocity = conduit.GetSummaryValue(2);
                var pipeSizeInches = SewerDepthToInches(conduit.DepthMax);
                properties["assetId"] = conduit.AssetId;
                properties["conduitId"] = conduit.AssetId;
                properties["Active"] = conduit.Active;
                properties["Description"] = conduit.Description;
                properties["Tag"] = conduit.Tag;
                properties["From"] = conduit.FromNodeId;
                properties["To"] = conduit.ToNodeId;
                properties["Length"] = conduit.Length;
                properties["Roughness"] = conduit.Roughness;
                properties["InletOffset"] = conduit.InletOffset;
                properties["OutletOffset"] = conduit.OutletOffset;
                properties["InitialFlow"] = conduit.FlowInit;
                properties["MaximumFlowAllowed"] = conduit.FlowMax;
                properties["MaxFlow"] = maxFlow;
                properties["RemainCapacity"] = remainCapacity;
                properties["RemainingCapacity"] = remainCapacity;
                properties["MaxVelocity"] = maxVelocity;
                properties["DepthMax"] = conduit.DepthMax;
                properties["MaxDepth"] = conduit.DepthMax;
                properties["PipeSizeInches"] = pipeSizeInches;
                properties["pipeSizeInches"] = pipeSizeInches;
            }

            enrichedFeatures.Add(clonedFeature);
        }

        // The whole GeoJSON object is copied so that its other members, such as "type", carry
        // over. Only "features" is then replaced with the enriched array. If the copy fails, an
        // empty object is used.
        var enrichedGeoJson = JsonNode.Parse(geoJson.ToJsonString(JsonOptions)) as JsonObject ?? new JsonObject();
        enrichedGeoJson["features"] = enrichedFeatures;
        return new JsonObject
        {
            ["id"] = "sewer-conduit",
            ["label"] = "Conduit",
            ["enabled"] = true,
            ["geometryKind"] = "line",
            ["color"] = conduitAsset?["color"]?.GetValue<string>() ?? "#155e75",
            ["outlineColor"] = "#ffffff",
            ["lineStyle"] = "solid",
            ["geoJson"] = enrichedGeoJson
        };
    }

    /// <summary>
    /// Returns the first non-blank value among the given field names, or an empty string when none
    /// is found. String values are trimmed. Any other value uses its JSON text with surrounding
    /// quotes removed, so the number 42 yields "42".
    /// </summary>
    private static string ReadFirstJsonString(JsonObject properties, params string[] fields)
    {
        // Maps each lower-cased key to the first original key with that spelling. This lets a
        // field name match a key that differs only in case, such as "ASSETID" for "assetId".
        var propertyNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var propertyName in properties.Select(property => property.Key))
        {
            var normalizedName = propertyName.ToLowerInvariant();
            if (!propertyNames.ContainsKey(normalizedName))
            {
                propertyNames.Add(normalizedName, propertyName);
            }
        }

        foreach (var field in fields)
        {
            var propertyName = properties.ContainsKey(field) ? field : null;
            if (propertyName == null &&
                propertyNames.TryGetValue(field.ToLowerInvariant(), out var resolvedPropertyName))
            {
                propertyName = resolvedPropertyName;
            }

            // Missing keys and JSON null values are skipped, so the next candidate name is tried.
            if (propertyName == null || properties[propertyName] == null)
            {
                continue;
            }

            if (properties[propertyName] is JsonValue value &&
                value.TryGetValue<string>(out var text) &&
                !string.IsNullOrWhiteSpace(text))
            {
                return text.Trim();
            }

            // Reached for non-string values and for blank strings. A blank string serializes to
            // something like "\"  \"", which stays whitespace after the quotes are trimmed, so it
            // is skipped as well.
            var rawText = properties[propertyName]?.ToJsonString().Trim('"');
            if (!string.IsNullOrWhiteSpace(rawText))
            {
                return rawText;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Null becomes an empty string. For example, "  Pipe-7 " becomes "pipe-7", which gives
    /// dictionary keys and lookups one common form.
    /// </summary>
    private static string NormalizeDashboardFeatureId(string id)
    {
        return (id ?? string.Empty).Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Values of 3 or less are multiplied by 12, and larger values pass through unchanged. For
    /// example, 1.5 becomes 18 while 8 stays 8.
    /// </summary>
    private static double SewerDepthToInches(double depth)
    {
        return depth <= 3
            ? depth * 12d
            : depth;
    }

    /// <summary>
    /// True when the absolute difference is within the tolerance. With the default of 0.000001, 1.0
    /// and 1.0000005 compare equal.
    /// </summary>
    private static bool NearlyEqual(double left, double right, double tolerance = 0.000001d)
    {
        return Math.Abs(left - right) <= tolerance;
    }

    /// <summary>
    /// Uses the requested ids when any are given, and otherwise the configured ones. If the cache
    /// holds every id, it is returned without calling the read capability.
    /// </summary>
    private JsonArray BuildDashboardExportNetworkAssets(
        string[] requestedAssetIds = null,
        IProgress<NetworkOverlayProgress> progress = null)
    {
        var enabledAssetIds = requestedAssetIds != null && requestedAssetIds.Length > 0
            ? requestedAssetIds
            : ReadDashboardExportNetworkAssetIds();
        var cachedAssets = BuildDashboardExportNetworkAssetsFromCache(enabledAssetIds, progress);
        if (ContainsAllDashboardExportNetworkAssets(cachedAssets, enabledAssetIds))
        {
            return cachedAssets;
        }

        try
        {
            // The capability result is normalized for the primary length field, then filtered to
            // the enabled ids. An empty result falls back to the cached layers, even when those
            // are only partial.
            var arguments = BuildNetworkExportRequestArguments(requestId: 900000, enabledAssetIds);
            if (progress != null)
            {
                arguments["progress"] = progress;
            }

            var assets = ReadRequiredApiPayload<AquaViewNetworkAssetsPayload>(
                "aquaview.networkAssets.read",
                arguments);
            var json = string.IsNullOrWhiteSpace(assets.Json) ? "{\"assets\":[]}" : assets.Json;
            var normalizedJson = NormalizeDashboardNetworkPayloadJson(
                json,
                GetDashboardPrimaryNetworkLengthField(),
                progress);
            var browserAssets = BuildDashboardExportNetworkAssetsFromPayload(normalizedJson, enabledAssetIds);
            return browserAssets.Count > 0
                ? browserAssets
                : cachedAssets.Count > 0 ? cachedAssets : browserAssets;
        }
        catch (Exception ex)
        {
            // On any failure, partial cached layers are returned. If there were none, the cache is
            // read a second time and that result is returned.
            Debug.WriteLine("[AquaView Dashboard] Export network assets unavailable: " + ex.Message);
            return cachedAssets.Count > 0
                ? cachedAssets
                : BuildDashboardExportNetworkAssetsFromCache(enabledAssetIds, progress);
        }
    }

    /// <summary>
    /// Returns false for an empty id list or an empty asset array. An empty cache therefore never
    /// counts as complete, and the capability is still asked. Ids are compared case-insensitively.
    /// </summary>
    private static bool ContainsAllDashboardExportNetworkAssets(
        JsonArray assets,
        IReadOnlyCollection<string> enabledAssetIds)
    {
        if (enabledAssetIds.Count == 0 || assets.Count == 0)
        {
            return false;
        }

        var exportedAssetIds = assets
            .OfType<JsonObject>()
            .Select(asset => asset["id"]?.GetValue<string>() ?? string.Empty)
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return enabledAssetIds.All(exportedAssetIds.Contains);
    }

    /// <summary>
    /// Keeps only assets whose id appears in the enabled list, ignoring case. Each kept asset is
    /// marked enabled and then added as a re-parsed copy, since the original still belongs to the
    /// payload array. Returns an empty array when the payload has no "assets" array.
    /// </summary>
    private static JsonArray BuildDashboardExportNetworkAssetsFromPayload(
        string payloadJson,
        IReadOnlyCollection<string> enabledAssetIds)
    {
        var payload = ReadNetworkAssetsPayloadRoot(payloadJson);
        var browserAssets = new JsonArray();
        if (payload?["assets"] is not JsonArray assets)
        {
            return browserAssets;
        }

        foreach (var asset in assets.OfType<JsonObject>())
        {
            var id = asset["id"]?.GetValue<string>() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(id) ||
                !enabledAssetIds.Any(assetId => string.Equals(assetId, id, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            asset["enabled"] = true;
            browserAssets.Add(JsonNode.Parse(asset.ToJsonString(JsonOptions)));
        }

        return browserAssets;
    }

    /// <summary>
    /// Reads layers listed in &lt;project&gt;/.aquaview/dashboard/network/network-manifest.json and
    /// returns them in manifest order, not request order. A missing manifest, a missing "assets"
    /// array, or any exception yields an empty array, and the exception case also drops layers
    /// already read.
    /// </summary>
    private JsonArray BuildDashboardExportNetworkAssetsFromCache(
        IReadOnlyCollection<string> enabledAssetIds,
        IProgress<NetworkOverlayProgress> progress = null)
    {
        var browserAssets = new JsonArray();
        try
        {
            var networkCacheRoot = Path.Combine(
                _selectedProjectFolder,
                ".aquaview",
                "dashboard",
                "network");
            var manifestPath = Path.Combine(networkCacheRoot, "network-manifest.json");
            if (!File.Exists(manifestPath))
            {
                return browserAssets;
            }

            var fullCacheRoot = Path.GetFullPath(networkCacheRoot);
            using var document = JsonDocument.Parse(File.ReadAllText(manifestPath));
            if (!document.RootElement.TryGetProperty("assets", out var assetsElement) ||
                assetsElement.ValueKind != JsonValueKind.Array)
            {
                return browserAssets;
            }

            var primaryLengthField = GetDashboardPrimaryNetworkLengthField();
            var enabledAssetIdArray = enabledAssetIds.ToArray();
            foreach (var asset in assetsElement.EnumerateArray())
            {
                if (asset.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                // Manifest entries that are not objects, have no id, or whose id is not requested
                // are skipped.
                var id = ReadFirstString(asset, "id");
                if (string.IsNullOrWhiteSpace(id) ||
                    !enabledAssetIds.Any(assetId => string.Equals(assetId, id, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                var fileName = ReadFirstString(asset, "file");
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    // Without a "file" entry, the layer file defaults to "<id>.geojson" in the
                    // cache folder.
                    fileName = id + ".geojson";
                }

                // The combined path is resolved to a full path. Entries whose path does not begin
                // with the full cache root, or whose file does not exist, are skipped.
                var filePath = Path.GetFullPath(Path.Combine(networkCacheRoot, fileName));
                if (!filePath.StartsWith(fullCacheRoot, StringComparison.OrdinalIgnoreCase) ||
                    !File.Exists(filePath))
                {
                    continue;
                }

                if (JsonNode.Parse(File.ReadAllText(filePath)) is not JsonObject geoJson)
                {
                    continue;
                }

                var browserAsset = new JsonObject
                {
                    ["id"] = id,
                    ["label"] = ReadFirstString(asset, "label"),
                    ["geometryKind"] = ReadFirstString(asset, "geometryKind"),
                    ["enabled"] = true,
                    ["geoJson"] = geoJson
                };
                // The layer's position in the requested list, together with a count clamped to at
                // least 1, is passed to the length normalization step and to the progress report.
                var assetIndex = Array.FindIndex(
                    enabledAssetIdArray,
                    assetId => string.Equals(assetId, id, StringComparison.OrdinalIgnoreCase));
                NormalizeGeoJsonLengthProperties(
                    browserAsset,
                    primaryLengthField,
                    progress,
                    id,
                    ReadFirstString(asset, "label"),
                    Math.Max(0, assetIndex),
                    Math.Max(1, enabledAssetIdArray.Length),
                    "Preparing cached network features");
                browserAssets.Add(browserAsset);
                // A report is sent after each layer is added, carrying its id, label and position.
                progress?.Report(new NetworkOverlayProgress(
                    "Reading cached network layer",
                    id,
                    ReadFirstString(asset, "label"),
                    Math.Max(0, assetIndex),
                    Math.Max(1, enabledAssetIdArray.Length),
                    1,
                    1,
                    true));
            }
        }
        catch (Exception ex)
        {
            Debug.WriteLine("[AquaView Dashboard] Cached export network assets unavailable: " + ex.Message);
            return new JsonArray();
        }

        return browserAssets;
    }

    /// <summary>
    /// Asks for the two fixed inspection layer ids under the dashboard viewer context. Each object
    /// in the returned "assets" array is copied, marked enabled and returned. Any failure, or a
    /// payload without an "assets" array, gives an empty array.
    /// </summary>
    private JsonArray BuildDashboardExportInspectionLayers(IProgress<DashboardInspectionLayerProgress> progress = null)
    {
        try
        {
            var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                ["requestId"] = 910000,
                ["viewerContext"] = "dashboard",
                ["enabledLayerIds"] = new[]
                {
                    "inspection-pipe-inspection",
                    "inspection-defect-heatmap"
                }
            };
            if (progress != null)
            {
                arguments["progress"] = progress;
            }

            var assets = ReadRequiredApiPayload<AquaViewNetworkAssetsPayload>(
                "aquaview.inspectionLayers.read",
                arguments);
            // A blank payload is treated as an empty assets list, so it is not a parse error.
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(assets.Json) ? "{\"assets\":[]}" : assets.Json);
            var browserLayers = new JsonArray();
            if (!document.RootElement.TryGetProperty("assets", out var assetsElement) ||
                assetsElement.ValueKind != JsonValueKind.Array)
            {
                return browserLayers;
            }

            foreach (var asset in assetsElement.EnumerateArray())
            {
                if (asset.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                // GetRawText is re-parsed into a mutable JsonObject. The JsonDocument elements are
                // read-only and are disposed with the document.
                if (JsonNode.Parse(asset.GetRawText()) is not JsonObject browserLayer)
                {
                    continue;
                }

                browserLayer["enabled"] = true;
                browserLayers.Add(browserLayer);
            }

            return browserLayers;
        }
        catch (Exception ex)
        {
            Debug.WriteLine("[AquaView Dashboard] Export inspection layers unavailable: " + ex.Message);
            return new JsonArray();
        }
    }

    /// <summary>
    /// Uses the same capability with no arguments to read the configured layer ids. Valve
    /// criticality pound layers are excluded, and duplicates are removed ignoring case. An empty
    /// result, a missing array, or an exception falls back to the primary network ids.
    /// </summary>
    private string[] ReadDashboardExportNetworkAssetIds()
    {
        try
        {
            var config = ReadRequiredApiPayload<AquaViewNetworkConfigPayload>(
                "aquaview.networkAssets.read",
                null);
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(config.Json) ? "{\"assets\":[]}" : config.Json);
            if (!document.RootElement.TryGetProperty("assets", out var assetsElement) ||
                assetsElement.ValueKind != JsonValueKind.Array)
            {
                return BuildPrimaryNetworkAssetIds();
            }

            var assetIds = assetsElement
                .EnumerateArray()
                .Where(asset => asset.ValueKind == JsonValueKind.Object)
                .Select(asset => ReadFirstString(asset, "id"))
                .Where(id => !string.IsNullOrWhiteSpace(id) && !IsValveCriticalityPoundLayer(id))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            return assetIds.Length > 0 ? assetIds : BuildPrimaryNetworkAssetIds();
        }
        catch (Exception ex)
        {
            Debug.WriteLine("[AquaView Dashboard] Export network config unavailable: " + ex.Message);
            return BuildPrimaryNetworkAssetIds();
        }
    }

    /// <summary>
    /// Starts from the primary request arguments and sets "enabledAssetIds". An empty list is
    /// replaced by the primary ids, so the request never carries an empty selection.
    /// </summary>
    private Dictionary<string, object> BuildNetworkExportRequestArguments(int requestId, string[] enabledAssetIds)
    {
        var arguments = BuildPrimaryNetworkRequestArguments(requestId);
        arguments["enabledAssetIds"] = enabledAssetIds.Length > 0
            ? enabledAssetIds
            : BuildPrimaryNetworkAssetIds();
        return arguments;
    }

    /// <summary>
    /// Text that parses to a JSON null gives null. An object that already has a non-null "geoJson"
    /// member is returned as is. Anything else is treated as bare GeoJSON and wrapped in an
    /// anonymous layer object with fixed id, label, color and line geometry. The return type is
    /// therefore either a JsonNode or an anonymous object.
    /// </summary>
    private static object BuildExportedWaterValveCriticalityPoundLayer(string poundLayerJson)
    {
        var parsedLayer = JsonNode.Parse(poundLayerJson);
        if (parsedLayer == null)
        {
            return null;
        }

        if (parsedLayer is JsonObject layerObject && layerObject.TryGetPropertyValue("geoJson", out var geoJson) && geoJson != null)
        {
            return parsedLayer;
        }

        return new
        {
            id = "water-valve-criticality-pounds",
            label = "Valve Criticality Pounds",
            enabled = true,
            geometryKind = "line",
            color = "#d62525",
            geoJson = parsedLayer
        };
    }

    /// <summary>
    /// Asks the asset aggregate capability to sum "length" over sewer gravity mains. The first
    /// positive total found is returned, from the direct read or then from the fallback result.
    /// Otherwise the caller's fallbackLength is returned.
    /// </summary>
    private double ReadDashboardTotalSystemLength(double fallbackLength, IProgress<NetworkOverlayProgress> progress = null)
    {
        // The request is built as a JsonObject and then parsed into a JsonDocument so that a
        // JsonElement can be passed on. The using statement keeps the document alive until the
        // method ends.
        using var request = JsonDocument.Parse(new JsonObject
        {
            ["assetDomain"] = "sewer",
            ["assetType"] = "Sewer Gravity Mains",
            ["metrics"] = new JsonArray
            {
                new JsonObject
                {
                    ["op"] = "sum",
                    ["field"] = "length",
                    ["alias"] = "totalLength"
                }
            },
            ["scanMode"] = "bounded",
            ["maxRows"] = 0,
            ["maxGroups"] = 1
        }.ToJsonString());
        var arguments = BuildDashboardReadArguments("asset.aggregate.read", request.RootElement);
        var aggregateResult = _readGateway.Read(new ReadRequest
        {
            CapabilityId = "asset.aggregate.read",
            HostKind = "arcgis",
            Arguments = arguments
        });
        // Only an outcome of exactly "success" (case-sensitive) with a positive total is accepted.
        // A zero or missing total goes on to the fallback. An exception from this first read is
        // not caught here and reaches the caller.
        if (string.Equals(aggregateResult.Outcome, "success", StringComparison.Ordinal) &&
            TryReadTotalLengthMetricValue(aggregateResult.Payload) is double aggregateTotal &&
            aggregateTotal > 0)
        {
            return aggregateTotal;
        }

        try
        {
            // Exceptions from the fallback aggregate are swallowed, so a failure there still
            // returns the caller's fallbackLength.
            var fallbackResult = BuildDashboardTotalLengthAggregateFallbackResult(
                "asset.aggregate.read",
                progress);
            if (TryReadTotalLengthMetricValue(fallbackResult.Payload) is double payloadFallbackTotal &&
                payloadFallbackTotal > 0)
            {
                return payloadFallbackTotal;
            }
        }
        catch
        {
        }

        return fallbackLength;
    }

}
