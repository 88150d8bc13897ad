/*
 * Adapts network-overlay requests and service payloads for an embedded dashboard viewer, and sends
 * messages and scripts to that viewer. A viewer request becomes a flat argument dictionary. A
 * returned payload is located, even inside stringified wrappers, and filtered to two primary
 * network asset ids. Each of their features gets a "length" property, and the asset can be
 * summarized into bounds, total length and feature count. Per-feature progress is remapped into a
 * slice of an overall export percentage. Web messages and scripts pass through helpers that check
 * a readiness flag, marshal onto the UI thread and drop work once the form is closing or disposed.
 */
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.ModelModule;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    public partial class frmDashboardViewer : Form
    {
        #region Network overlay data contracts
        /// <summary>
        /// Each optional property is copied only when it has the expected JSON kind, and anything
        /// missing or malformed is left out rather than defaulted, so callers must treat an absent
        /// key as "not specified". Only viewerContext is set unconditionally. For example,
        /// {"requestId":7,"modelOnly":"yes"} yields viewerContext and requestId=7 but no modelOnly
        /// key.
        /// </summary>
        private static Dictionary<string, object?> BuildNetworkRequestArguments(JsonElement request)
        {
            var arguments = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

            arguments["viewerContext"] = "dashboard";

            // Only a literal JSON true sets the flag; false, the string "true" or absence leave
            // the key out.
            if (request.TryGetProperty("modelOnly", out var modelOnly)
                && modelOnly.ValueKind == JsonValueKind.True)
            {
                arguments["modelOnly"] = true;
            }

            // A fractional id such as 7.5 fails TryGetInt32 and is omitted.
            if (request.TryGetProperty("requestId", out var requestId)
                && requestId.TryGetInt32(out var numericId))
            {
                arguments["requestId"] = numericId;
            }

            // When a nested bounds object is present, any flat corner properties on the request
            // are ignored, even if the nested object lacks some corners.
            if (request.TryGetProperty("bounds", out var bounds))
            {
                foreach (var name in new[] { "minLon", "minLat", "maxLon", "maxLat" })
                {
                    if (TryReadDouble(bounds, name, out var value))
                    {
                        arguments[name] = value;
                    }
                }
            }
            else
            {
                // Keep the legacy flat-property contract alive if an older viewer
                // asset is loaded. New clients use the nested bounds object above.
                foreach (var name in new[] { "minLon", "minLat", "maxLon", "maxLat" })
                {
                    if (TryReadDouble(request, name, out var value))
                    {
                        arguments[name] = value;
                    }
                }
            }

            // Zoom is read from the top level under both the nested and the flat bounds contracts.
            if (TryReadDouble(request, "zoom", out var zoom))
            {
                arguments["zoom"] = zoom;
            }

            // Null, empty and whitespace-only names are dropped.
            if (request.TryGetProperty("layerFamily", out var layerFamily)
                && layerFamily.ValueKind == JsonValueKind.String)
            {
                var value = layerFamily.GetString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    arguments["layerFamily"] = value;
                }
            }

            // The ValueKind check keeps TryGetInt32 from being called on non-numbers. Decimal
            // scores such as 3.5 fail the integer read and are omitted.
            if (request.TryGetProperty("defectScore", out var defectScore)
                && defectScore.ValueKind == JsonValueKind.Number
                && defectScore.TryGetInt32(out var score))
            {
                arguments["defectScore"] = score;
            }

            if (request.TryGetProperty("pipeInspectionScore", out var inspectionScore)
                && inspectionScore.ValueKind == JsonValueKind.Number
                && inspectionScore.TryGetInt32(out var condition))
            {
                arguments["pipeInspectionScore"] = condition;
            }

            // Blank and null entries are removed; Cast<string> only narrows nullability after the
            // filter. An empty array still produces the key with an empty array, which callers can
            // tell apart from a request with no list at all.
            if (request.TryGetProperty("enabledAssetIds", out var visibleIds)
                && visibleIds.ValueKind == JsonValueKind.Array)
            {
                arguments["enabledAssetIds"] = visibleIds.EnumerateArray()
                    .Select(item => item.GetString())
                    .Where(value => !string.IsNullOrWhiteSpace(value))
                    .Cast<string>()
                    .ToArray();
            }

            return arguments;
        }

        /// <summary>
        /// Counts the top-level assets array and returns -1 when there is none. Unlike
        /// ReadNetworkAssetsPayloadRoot, it does not search into wrapper objects or stringified
        /// payloads.
        /// </summary>
        private static int TryReadNetworkAssetCount(string? payloadJson)
        {
            try
            {
                // A null payload becomes an empty string, which Parse rejects, so the catch turns
                // it into -1. A non-object root makes TryGetProperty throw, and that also ends in
                // -1.
                using var doc = JsonDocument.Parse(payloadJson ?? string.Empty);
                return doc.RootElement.TryGetProperty("assets", out var assets)
                    && assets.ValueKind == JsonValueKind.Array
                        ? assets.GetArrayLength()
                        : -1;
            }
            catch
            {
                return -1;
            }
        }
        #endregion

        /// <summary>
        /// Only the first assets entry with a primary id is summarized; any later primary asset is
        /// ignored. Features with no readable length add 0. TotalMiles divides by 5280 feet per
        /// mile, so two features of 2640 each give TotalLength 5280 and TotalMiles 1.0.
        /// </summary>
        private static NetworkAssetSummary? SummarizePrimaryNetworkAsset(
            string payloadJson,
            string? mappedLengthField = null)
        {
            try
            {
                var root = ReadNetworkAssetsPayloadRoot(payloadJson);
                if (root?["assets"] is not JsonArray assets)
                {
                    return null;
                }

                foreach (var item in assets.OfType<JsonObject>())
                {
                    // A non-string id makes GetValue throw, and the outer catch then returns null
                    // for the whole summary.
                    var id = item["id"]?.GetValue<string>() ?? string.Empty;
                    if (!IsDashboardPrimaryNetworkAsset(id))
                    {
                        continue;
                    }

                    var geoJson = ReadGeoJsonObject(item["geoJson"]);
                    // A primary asset without a features array ends the search with null instead
                    // of moving on to the next asset.
                    if (geoJson?["features"] is not JsonArray features)
                    {
                        return null;
                    }

                    double? minLon = null;
                    double? minLat = null;
                    double? maxLon = null;
                    double? maxLat = null;
                    double totalLength = 0;
                    var featureCount = 0;

                    foreach (var feature in features.OfType<JsonObject>())
                    {
                        // A feature counts even when it has no properties or geometry.
                        featureCount++;
                        if (feature["properties"] is JsonObject properties)
                        {
                            totalLength += ReadFirstLengthValue(properties, mappedLengthField) ?? 0;
                        }

                        // Coordinates can be nested to any depth, from Point to MultiPolygon;
                        // ExtendBounds walks all of them.
                        ExtendBounds(
                            feature["geometry"]?["coordinates"],
                            ref minLon,
                            ref minLat,
                            ref maxLon,
                            ref maxLat);
                    }

                    // All four extremes are set together by ExtendBounds, so bounds exist exactly
                    // when at least one coordinate pair was read.
                    var bounds = minLon.HasValue && minLat.HasValue && maxLon.HasValue && maxLat.HasValue
                        ? (minLon.Value, minLat.Value, maxLon.Value, maxLat.Value)
                        : ((double, double, double, double)?)null;

                    return new NetworkAssetSummary
                    {
                        AssetId = id,
                        Bounds = bounds,
                        TotalLength = totalLength,
                        TotalMiles = totalLength / 5280d,
                        FeatureCount = featureCount
                    };
                }

                return null;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[AquaView Dashboard] Network asset summary failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Invalid JSON and payloads without an assets array both yield null.
        /// </summary>
        private static JsonObject? ReadNetworkAssetsPayloadRoot(string payloadJson)
        {
            try
            {
                var node = JsonNode.Parse(payloadJson);
                return FindNetworkAssetsPayloadRoot(node);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs a depth-first search in a fixed order: a direct assets array, then stringified
        /// payloads under four key spellings, then every child value. For example,
        /// {"result":{"json":"{\"assets\":[]}"}} has no assets and no wrapper key at the top. The
        /// search descends into result, parses its "json" string and returns that inner object. A
        /// root found inside a string belongs to a separately parsed tree, so changes to it are not
        /// reflected in the outer node.
        /// </summary>
        private static JsonObject? FindNetworkAssetsPayloadRoot(JsonNode? node)
        {
            if (node is JsonObject obj)
            {
                if (obj["assets"] is JsonArray)
                {
                    return obj;
                }

                // Bridge responses can wrap the service JSON in a stringified payload.
                foreach (var key in new[] { "json", "Json", "payloadJson", "PayloadJson" })
                {
                    // Numbers, booleans and blank strings under these keys are skipped.
                    if (obj[key] is JsonValue value
                        && value.TryGetValue<string>(out var nestedJson)
                        && !string.IsNullOrWhiteSpace(nestedJson))
                    {
                        var nestedRoot = ReadNetworkAssetsPayloadRoot(nestedJson);
                        if (nestedRoot is not null)
                        {
                            return nestedRoot;
                        }
                    }
                }

                // Object values under the wrapper keys are also searched here, because the string
                // check above only handles string values.
                foreach (var child in obj)
                {
                    var found = FindNetworkAssetsPayloadRoot(child.Value);
                    if (found is not null)
                    {
                        return found;
                    }
                }
            }
            else if (node is JsonArray array)
            {
                foreach (var child in array)
                {
                    var found = FindNetworkAssetsPayloadRoot(child);
                    if (found is not null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// geoJson may be stored as an object or as a JSON string. A string is parsed into a new,
        /// detached object, and a parse error propagates to the caller's catch.
        /// </summary>
        private static JsonObject? ReadGeoJsonObject(JsonNode? geoJsonNode)
        {
            return geoJsonNode switch
            {
                JsonObject obj => obj,
                JsonValue value when value.TryGetValue<string>(out var raw)
                    => JsonNode.Parse(raw) as JsonObject,
                _ => null
            };
        }

        /// <summary>
        /// An array whose first two elements read as numbers is treated as a position [lon, lat,
        /// ...], and any further element such as elevation is ignored. Any other array is recursed
        /// into element by element. For example, [[-80,35],[-79,36]] gives minLon -80, maxLon -79,
        /// minLat 35 and maxLat 36. Numeric strings also count as coordinates.
        /// </summary>
        private static void ExtendBounds(
            JsonNode? coordinates,
            ref double? minLon,
            ref double? minLat,
            ref double? maxLon,
            ref double? maxLat)
        {
            if (coordinates is not JsonArray array)
            {
                return;
            }

            if (array.Count >= 2
                && TryReadJsonNodeDouble(array[0], out var lon)
                && TryReadJsonNodeDouble(array[1], out var lat))
            {
                minLon = minLon.HasValue ? Math.Min(minLon.Value, lon) : lon;
                minLat = minLat.HasValue ? Math.Min(minLat.Value, lat) : lat;
                maxLon = maxLon.HasValue ? Math.Max(maxLon.Value, lon) : lon;
                maxLat = maxLat.HasValue ? Math.Max(maxLat.Value, lat) : lat;
                return;
            }

            foreach (var child in array)
            {
                ExtendBounds(child, ref minLon, ref minLat, ref maxLon, ref maxLat);
            }
        }

        /// <summary>
        /// Overwrites every top-level asset's enabled flag, setting true only for the primary ids.
        /// Unlike payload normalization, it does not look inside wrappers. Input without an assets
        /// array, or that fails to parse, is returned unchanged.
        /// </summary>
        private static string NormalizeDashboardNetworkConfigJson(string configJson)
        {
            try
            {
                var root = JsonNode.Parse(configJson) as JsonObject;
                if (root?["assets"] is not JsonArray assets)
                {
                    return configJson;
                }

                foreach (var item in assets.OfType<JsonObject>())
                {
                    var id = item["id"]?.GetValue<string>() ?? string.Empty;
                    // An asset with a missing or null id compares as an empty string and is
                    // disabled.
                    item["enabled"] = IsDashboardPrimaryNetworkAsset(id);
                }

                return root.ToJsonString(JsonOptions);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[AquaView Dashboard] Network config normalization failed: " + ex.Message);
                return configJson;
            }
        }

        /// <summary>
        /// Mutates the located tree in place and reserializes it. Non-primary assets pass through
        /// untouched, and unparseable input or input without assets is returned as given.
        /// </summary>
        private static string? NormalizeDashboardNetworkPayloadJson(
            string payloadJson,
            string? mappedLengthField = null,
            IProgress<NetworkOverlayProgress>? progress = null)
        {
            try
            {
                var root = ReadNetworkAssetsPayloadRoot(payloadJson);
                if (root?["assets"] is not JsonArray assets)
                {
                    return payloadJson;
                }

                // The snapshot fixes the asset count and the indexes passed to progress. Skipped
                // non-primary assets still occupy an index, so with three assets where only the
                // last two are primary, reports cover layers 2 and 3 of 3.
                var dashboardAssets = assets.OfType<JsonObject>().ToArray();
                for (var assetIndex = 0; assetIndex < dashboardAssets.Length; assetIndex++)
                {
                    var item = dashboardAssets[assetIndex];
                    var id = item["id"]?.GetValue<string>() ?? string.Empty;
                    if (!IsDashboardPrimaryNetworkAsset(id))
                    {
                        continue;
                    }

                    NormalizeGeoJsonLengthProperties(
                        item,
                        mappedLengthField,
                        progress,
                        id,
                        item["label"]?.GetValue<string>() ?? id,
                        assetIndex,
                        dashboardAssets.Length,
                        "Preparing network features");
                }

                // The root holding the assets array is serialized here. When that array came from
                // a stringified wrapper, the output is the inner payload without the wrapper.
                return root.ToJsonString(JsonOptions);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[AquaView Dashboard] Network payload normalization failed: " + ex.Message);
                return payloadJson;
            }
        }

        /// <summary>
        /// These two ids decide which assets are enabled, summarized and length-normalized. The
        /// comparison ignores case.
        /// </summary>
        private static bool IsDashboardPrimaryNetworkAsset(string id)
        {
            return string.Equals(id, "sewer-conduit", StringComparison.OrdinalIgnoreCase)
                || string.Equals(id, "water-pipe", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsValveCriticalityPoundLayer(string id)
        {
            return string.Equals(
                id,
                "water-valve-criticality-pounds",
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Records the mapped field name on the asset, parses a string geoJson and copies each
        /// feature's first usable length into properties["length"]. Progress is reported only when
        /// the floored whole percent changes. With 250 features, completion 1 reports 0%,
        /// completion 2 stays at 0% and is skipped, and completion 3 reports 1%. That caps the
        /// reports at 101 however large the layer.
        /// </summary>
        private static void NormalizeGeoJsonLengthProperties(
            JsonObject assetNode,
            string? mappedLengthField,
            IProgress<NetworkOverlayProgress>? progress = null,
            string assetId = "",
            string assetLabel = "",
            int assetIndex = 0,
            int assetCount = 1,
            string stage = "Preparing network features")
        {
            if (!string.IsNullOrWhiteSpace(mappedLengthField))
            {
                // A blank mapped field leaves any existing lengthField untouched; otherwise the
                // name is stored trimmed.
                assetNode["lengthField"] = mappedLengthField.Trim();
            }

            // A string value that is not valid JSON throws here, and the caller's catch handles
            // it.
            var geoJson = assetNode["geoJson"] switch
            {
                JsonObject obj => obj,
                JsonValue value when value.TryGetValue<string>(out var raw)
                    => JsonNode.Parse(raw) as JsonObject,
                _ => null
            };

            if (geoJson?["features"] is not JsonArray features)
            {
                return;
            }

            var completed = 0;
            var lastReportedPercent = -1;
            var total = features.Count;
            foreach (var feature in features.OfType<JsonObject>())
            {
                // The finally block lets features skipped by continue still advance the progress
                // count.
                try
                {
                    if (feature["properties"] is not JsonObject properties)
                    {
                        continue;
                    }

                    var length = ReadFirstLengthValue(properties, mappedLengthField);
                    // Features without a usable length keep whatever "length" they had. When a
                    // length is found, it replaces "length" with a number, so a string such as
                    // "1,234.5" is stored as 1234.5.
                    if (length.HasValue)
                    {
                        properties["length"] = length.Value;
                    }
                }
                finally
                {
                    if (progress is not null)
                    {
                        completed++;
                        var percent = total > 0 ? (int)Math.Floor(completed * 100d / total) : 100;
                        if (percent != lastReportedPercent)
                        {
                            lastReportedPercent = percent;
                            progress.Report(new NetworkOverlayProgress(
                                stage,
                                assetId,
                                string.IsNullOrWhiteSpace(assetLabel) ? assetId : assetLabel,
                                Math.Max(0, assetIndex),
                                Math.Max(1, assetCount),
                                completed,
                                total,
                                completed >= total));
                        }
                    }
                }
            }

            // A parsed string copy is detached, so it is written back and the asset ends up
            // holding a nested object. An object geoJson was already edited in place.
            if (assetNode["geoJson"] is JsonValue)
            {
                assetNode["geoJson"] = geoJson;
            }
        }

        /// <summary>
        /// The first pass tries candidates by exact, case-sensitive name and accepts only finite
        /// values above zero. The second pass takes the first property key, in property order, that
        /// matches any candidate ignoring case, and returns its value even when zero or negative.
        /// For example, mapped "Len_Ft" with {"len_ft":120} fails the exact pass and returns 120
        /// from the second. {"Shape_Length":0} fails the exact pass, then returns 0 from the
        /// second.
        /// </summary>
        private static double? ReadFirstLengthValue(
            JsonObject properties,
            string? mappedLengthField = null)
        {
            var fallbackCandidates = new[]
            {
                "Shape_Length",
                "SHAPE_Length",
                "SHAPE_LENGTH",
                "shapeLength",
                "length_ft",
                "Length_ft",
                "lengthFt",
                "pipeLength",
                "Length",
                "LENGTH",
                "length"
            };

            foreach (var candidate in EnumerateLengthFieldCandidates(mappedLengthField, fallbackCandidates))
            {
                if (TryReadJsonNumber(properties, candidate, out var value) && value > 0)
                {
                    return value;
                }
            }

            // Last resort: match a candidate field name regardless of case.
            var fuzzyMatch = properties
                .Select(property => property.Key)
                .FirstOrDefault(propertyName =>
                    EnumerateLengthFieldCandidates(mappedLengthField, fallbackCandidates)
                        .Any(candidate => string.Equals(
                            propertyName,
                            candidate,
                            StringComparison.OrdinalIgnoreCase)));

            return fuzzyMatch is not null && TryReadJsonNumber(properties, fuzzyMatch, out var parsedValue)
                ? parsedValue
                : null;
        }

        /// <summary>
        /// Candidates are de-duplicated ignoring case, so only the first spelling of each name is
        /// tried in the exact pass. After "Shape_Length", the spellings "SHAPE_Length" and
        /// "SHAPE_LENGTH" are skipped, and a mapped "length" suppresses "Length", "LENGTH" and
        /// "length". The iterator is lazy and runs again for each property the second pass tests.
        /// </summary>
        private static IEnumerable<string> EnumerateLengthFieldCandidates(
            string? mappedLengthField,
            IEnumerable<string> fallbackCandidates)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrWhiteSpace(mappedLengthField)
                && seen.Add(mappedLengthField.Trim()))
            {
                yield return mappedLengthField.Trim();
            }

            foreach (var candidate in fallbackCandidates)
            {
                if (!string.IsNullOrWhiteSpace(candidate) && seen.Add(candidate))
                {
                    yield return candidate;
                }
            }
        }

        /// <summary>
        /// Reads the length field mapped for the registry's pipe asset type. It returns null when
        /// the service, registry or mapping is missing, the field is blank, or any call throws.
        /// </summary>
        private static string? GetDashboardPrimaryNetworkLengthField(
        )
        {
            try
            {
                var registryInfo = AssetService.GetInstance()?.AssetRegInfo;
                if (registryInfo is null)
                {
                    return null;
                }

                var layerMapping = registryInfo.LayerMappingInfo(registryInfo.GetPipeAssetType());
                var mapped = layerMapping?.LengthField;
                return string.IsNullOrWhiteSpace(mapped) ? null : mapped.Trim();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[AquaView Dashboard] Could not read mapped length field: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns false for a missing key or an explicit JSON null. The key lookup is
        /// case-sensitive.
        /// </summary>
        private static bool TryReadJsonNumber(JsonObject properties, string propertyName, out double value)
        {
            value = 0;
            if (!properties.TryGetPropertyValue(propertyName, out var node) || node is null)
            {
                return false;
            }

            return TryReadJsonNodeDouble(node, out value);
        }

        /// <summary>
        /// Accepts JSON numbers and numeric strings; NaN and infinities are rejected. String
        /// parsing uses the invariant culture, so the decimal separator is always a point.
        /// </summary>
        private static bool TryReadJsonNodeDouble(JsonNode? node, out double value)
        {
            // For example, "1,234.5" parses to 1234.5 because thousands separators are allowed,
            // while the string "NaN" parses but is then rejected.
            value = 0;

            if (node is not JsonValue jsonValue)
            {
                return false;
            }

            if (jsonValue.TryGetValue<double>(out value))
            {
                return double.IsFinite(value);
            }

            if (jsonValue.TryGetValue<string>(out var raw)
                && double.TryParse(raw, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                return double.IsFinite(value);
            }

            return false;
        }

        /// <summary>
        /// Appends one JSON line per event to a fixed file under local application data, creating
        /// the folder on every call when needed.
        /// </summary>
        private static void LogDashboardDiagnostic(string eventName, object? details)
        {
            try
            {
                var logDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "AquaTwin",
                    "Logs");
                Directory.CreateDirectory(logDir);
                var path = Path.Combine(logDir, "aquaview-arcgis-dashboard.log");
                var line = JsonSerializer.Serialize(new
                {
                    timestamp = DateTime.UtcNow,
                    eventName = eventName,
                    details = details
                }, JsonOptions);
                File.AppendAllText(path, line + Environment.NewLine);
            }
            catch
            {
                // Diagnostics must never affect dashboard behavior.
            }
        }

        /// <summary>
        /// Maps per-asset feature progress into the startPercent to endPercent range. For a range
        /// of 20 to 60, with the second of two assets at 50 of 100 features, (1 + 0.5) / 2 = 0.75
        /// and the result is 20 + round(0.75 * 40) = 50. lastPercent is captured once per returned
        /// instance, so all updates through one instance share the same forward-only floor.
        /// </summary>
        private static IProgress<NetworkOverlayProgress>? CreateDashboardNetworkProgress(
            IProgress<DashboardExportProgressUpdate>? progress,
            int startPercent,
            int endPercent)
        {
            if (progress is null)
            {
                return null;
            }

            var lastPercent = startPercent;
            return new InlineProgress<NetworkOverlayProgress>(update =>
            {
                // These guards keep a zero asset count or an out-of-range index from producing a
                // division by zero or a fraction above one.
                var assetCount = Math.Max(1, update.AssetCount);
                var assetIndex = Math.Clamp(update.AssetIndex, 0, assetCount - 1);
                var assetFraction = update.IsComplete
                    ? 1d
                    : update.TotalFeatures > 0
                        ? Math.Clamp(update.CompletedFeatures / (double)update.TotalFeatures, 0d, 1d)
                        : 0d;
                var overallFraction = Math.Clamp((assetIndex + assetFraction) / assetCount, 0d, 1d);
                var mappedPercent = startPercent + (int)Math.Round(
                    overallFraction * (endPercent - startPercent));

                // Progress should move forward only.
                lastPercent = Math.Max(lastPercent, mappedPercent);
                // Feature counts appear in the message only while an asset is in progress, for
                // example ", 50 / 100 features".
                var featureDetail = update.TotalFeatures > 0 && !update.IsComplete
                    ? $", {update.CompletedFeatures:N0} / {update.TotalFeatures:N0} features"
                    : string.Empty;
                progress.Report(new DashboardExportProgressUpdate(
                    $"{update.Stage}: {update.AssetLabel} (layer {assetIndex + 1:N0} / {assetCount:N0}{featureDetail})",
                    lastPercent));
            });
        }

        /// <summary>
        /// Treats inspection progress as two halves: the heatmap layer id fills the second half,
        /// and any other id fills the first. For a range of 60 to 80, another layer finishing gives
        /// (0 + 1) / 2 = 0.5 and 70. The heatmap at 30 of 60 items gives (1 + 0.5) / 2 = 0.75 and
        /// 75.
        /// </summary>
        private static IProgress<DashboardInspectionLayerProgress>? CreateDashboardInspectionProgress(
            IProgress<DashboardExportProgressUpdate>? progress,
            int startPercent,
            int endPercent)
        {
            if (progress is null)
            {
                return null;
            }

            var lastPercent = startPercent;
            return new InlineProgress<DashboardInspectionLayerProgress>(update =>
            {
                var cctvReportingOrder = string.Equals(
                    update.LayerId,
                    "inspection-defect-heatmap",
                    StringComparison.OrdinalIgnoreCase)
                        ? 1
                        : 0;
                var detailFraction = update.IsComplete
                    ? 1d
                    : update.TotalItems > 0
                        ? Math.Clamp(update.CompletedItems / (double)update.TotalItems, 0d, 1d)
                        : 0d;
                var completedLayers = Math.Clamp((cctvReportingOrder + detailFraction) / 2d, 0d, 1d);
                var mappedPercent = startPercent + (int)Math.Round(
                    completedLayers * (endPercent - startPercent));
                lastPercent = Math.Max(lastPercent, mappedPercent);
                var detailText = update.TotalItems > 0 && !update.IsComplete
                    ? $": {update.CompletedItems:N0} / {update.TotalItems:N0} inspections"
                    : string.Empty;
                progress.Report(new DashboardExportProgressUpdate(
                    $"{update.Stage} ({update.LayerLabel}){detailText}",
                    lastPercent));
            });
        }

        /// <summary>
        /// The percent is clamped to 0–100, and the progress field is always sent as null. Nothing
        /// is sent while the web view is not ready.
        /// </summary>
        private async Task SetViewerLoadingStateAsync(
            string state,
            string message,
            string? stage = null,
            int? percent = null)
        {
            await PostWebMessageSafeAsync(new
            {
                type = "setViewerLoadingState",
                state = state,
                message = message,
                progress = (int?)null,
                stage = stage,
                percent = percent.HasValue
                    ? Math.Max(0, Math.Min(100, percent.Value))
                    : (int?)null
            });
        }

        /// <summary>
        /// Always sends an empty steps list alongside the visibility flag.
        /// </summary>
        private async Task SendStartupStateAsync(bool visible)
        {
            await PostWebMessageSafeAsync(new
            {
                type = "setStartupState",
                visible = visible,
                steps = Array.Empty<object>()
            });
        }

        private async Task SendStandaloneSourceInfoAsync(
            string sourceType,
            string path,
            object? summary)
        {
            await PostWebMessageSafeAsync(new
            {
                type = "setStandaloneSourceInfo",
                sourceType = sourceType,
                path = path,
                summary = summary
            });
        }

        /// <summary>
        /// Returns the logo as a base64 data URL, reading the whole file into memory. It gives null
        /// when there is no logo path, the file is missing or the extension is not one of the
        /// listed image types. The extension check ignores case, so "Logo.PNG" maps to image/png.
        /// Read errors are logged as a diagnostic event and also give null.
        /// </summary>
        private string ResolveDashboardLogoDataUrl()
        {
            try
            {
                var logoPath = ResolveDashboardLogoPath();
                if (string.IsNullOrWhiteSpace(logoPath) || !File.Exists(logoPath))
                {
                    return null;
                }

                var extension = Path.GetExtension(logoPath).ToLowerInvariant();
                var mime = extension switch
                {
                    ".svg" => "image/svg+xml",
                    ".png" => "image/png",
                    ".jpg" => "image/jpeg",
                    ".jpeg" => "image/jpeg",
                    ".gif" => "image/gif",
                    ".bmp" => "image/bmp",
                    _ => string.Empty
                };

                if (string.IsNullOrWhiteSpace(mime))
                {
                    return null;
                }

                var bytes = File.ReadAllBytes(logoPath);
                return "data:" + mime + ";base64," + Convert.ToBase64String(bytes);
            }
            catch (Exception ex)
            {
                LogDashboardDiagnostic("dashboard-branding-read-error", new
                {
                    message = ex.Message,
                    type = ex.GetType().FullName
                });
                return null;
            }
        }

        /// <summary>
        /// The registry's configured logo wins when its file exists; otherwise the application logo
        /// is used, and an empty string means neither file exists.
        /// </summary>
        private static string ResolveDashboardLogoPath()
        {
            var assetLogo = ResolveConfiguredDashboardLogoPath();
            if (!string.IsNullOrWhiteSpace(assetLogo) && File.Exists(assetLogo))
            {
                return assetLogo;
            }

            var appLogo = AppService.GetInstance()?.GetLogoFile()?.Trim() ?? string.Empty;
            return !string.IsNullOrWhiteSpace(appLogo) && File.Exists(appLogo)
                ? appLogo
                : string.Empty;
        }

        private static string ResolveConfiguredDashboardLogoPath()
        {
            // AssetRegInfo.LogoImage is the add-in's Logo Image setting.
            var configured = AssetService.GetInstance()
                ?.AssetRegInfo?.LogoImage?.Trim() ?? string.Empty;
            return configured;
        }

        /// <summary>
        /// Serializes on the calling thread, then posts on the UI thread. Readiness is checked
        /// again there because it can change between the two steps. When the viewer is not ready,
        /// the message is dropped without error.
        /// </summary>
        private async Task PostWebMessageSafeAsync(object payload)
        {
            if (!_webViewReady)
            {
                return;
            }

            var json = JsonSerializer.Serialize(payload, JsonOptions);
            await RunOnUiThreadAsync(() =>
            {
                if (!_webViewReady || webView.CoreWebView2 is null)
                {
                    return Task.CompletedTask;
                }

                webView.CoreWebView2.PostWebMessageAsJson(json);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// The script's result string is awaited but discarded.
        /// </summary>
        private async Task ExecuteScriptSafeAsync(string script)
        {
            if (!_webViewReady || webView.CoreWebView2 is null)
            {
                return;
            }

            await RunOnUiThreadAsync<string>(() => webView.ExecuteScriptAsync(script));
        }

        /// <summary>
        /// Runs the action on the UI thread, and the returned task finishes when the action's task
        /// does. Called on the UI thread without defer, it runs the action directly. Defer forces
        /// queuing through BeginInvoke, so the action runs after the current message. A closing or
        /// disposed form, a missing handle, or a BeginInvoke that throws all return an
        /// already-completed task and skip the action.
        /// </summary>
        private Task RunOnUiThreadAsync(Func<Task> action, bool defer = false)
        {
            if (_isClosing || IsDisposed || !IsHandleCreated)
            {
                return Task.CompletedTask;
            }

            if (!InvokeRequired && !defer)
            {
                return action();
            }

            var tcs = new TaskCompletionSource<object?>();
            try
            {
                // BeginInvoke cannot await an async delegate, so the completion source carries the
                // action's completion or exception back to the caller.
                BeginInvoke(new Action(async () =>
                {
                    try
                    {
                        // The form can start closing between queuing and execution, so state is
                        // checked again before the action runs.
                        if (_isClosing || IsDisposed || !IsHandleCreated)
                        {
                            tcs.TrySetResult(null);
                            return;
                        }

                        await action();
                        tcs.TrySetResult(null);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                return Task.CompletedTask;
            }

            return tcs.Task;
        }

        /// <summary>
        /// Uses the same marshaling pattern but has no defer option. When the work is skipped it
        /// yields default(T), null for strings, which callers cannot tell apart from a real null
        /// result.
        /// </summary>
        private Task<T> RunOnUiThreadAsync<T>(Func<Task<T>> action)
        {
            if (_isClosing || IsDisposed || !IsHandleCreated)
            {
                return Task.FromResult(default(T)!);
            }

            if (!InvokeRequired)
            {
                return action();
            }

            var tcs = new TaskCompletionSource<T>();
            try
            {
                BeginInvoke(new Action(async () =>
                {
                    try
                    {
                        if (_isClosing || IsDisposed || !IsHandleCreated)
                        {
                            tcs.TrySetResult(default(T)!);
                            return;
                        }

                        var result = await action();
                        tcs.TrySetResult(result);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                return Task.FromResult(default(T)!);
            }

            return tcs.Task;
        }
    }
}
