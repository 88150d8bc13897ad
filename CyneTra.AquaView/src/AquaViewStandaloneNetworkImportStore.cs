/*
 * Turns uploaded network JSON, either an object with an "assets" array or a bare GeoJSON object,
 * into a StandaloneNetworkImport that holds a metadata config JSON, the parsed assets and an
 * optional bounding box. ParseJson parses the text and hands the root to ParseElement, which reads
 * each asset's label, id, GeoJSON and enabled flag, settles its geometry kind and feeds every
 * coordinate into one shared BoundsAccumulator. BuildConfigJson serializes asset metadata without
 * geometry, BuildAssetResponse answers a request by echoing its requestId with the geometry of the
 * requested assets, and BuildSourceSummary yields label/value rows for display. GeoJSON is kept as
 * strings and parsed again by each helper that needs it, and those helpers fall back to defaults
 * on malformed GeoJSON instead of throwing.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Linq;

namespace CyneTra.AquaView;

public static class AquaViewStandaloneNetworkImportStore
{
    /// <summary>
    /// Sent in place of an asset's geometry when it has none, so every returned asset carries a
    /// parseable FeatureCollection.
    /// </summary>
    public const string EmptyFeatureCollectionJson = "{\"type\":\"FeatureCollection\",\"features\":[]}";

    public static StandaloneNetworkImport ParseJson(string json, string fallbackAssetName)
    {
        // The document is disposed once ParseElement returns; everything ParseElement keeps is
        // copied out as strings through GetString or GetRawText.
        using var document = JsonDocument.Parse(json);
        return ParseElement(document.RootElement, fallbackAssetName);
    }

    public static StandaloneNetworkImport ParseElement(JsonElement root, string fallbackAssetName)
    {
        // The asset-list form is checked first, so an object with an "assets" array is read as a
        // list even if it also has a "type".
        if (root.ValueKind == JsonValueKind.Object &&
            root.TryGetProperty("assets", out var assetsElement) &&
            assetsElement.ValueKind == JsonValueKind.Array)
        {
            var assets = new List<StandaloneNetworkAsset>();
            var bounds = new BoundsAccumulator();
            // Counts only object entries, so fallback labels stay consecutive: with fallback
            // "Pipes" and entries [unlabelled object, 5, unlabelled object] the labels are "Pipes
            // 1" and "Pipes 2".
            var index = 0;
            foreach (var assetElement in assetsElement.EnumerateArray())
            {
                if (assetElement.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                var label = TryGetString(assetElement, "label") ?? $"{fallbackAssetName} {index + 1}";
                // Uses the given id, otherwise the label, sanitized in both cases; two assets that
                // sanitize to the same id are both kept.
                var id = SanitizeAssetId(TryGetString(assetElement, "id") ?? label);
                var geoJson = ReadGeoJson(assetElement);
                // An explicit geometryKind wins only if it is polygon, line or point; otherwise
                // the kind is inferred from the GeoJSON, and "line" is used when that fails too.
                var kind = NormalizeGeometryKind(TryGetString(assetElement, "geometryKind"), geoJson, "line");
                // A missing or unreadable flag leaves the asset enabled.
                var enabled = TryGetBoolean(assetElement, "enabled") ?? true;
                assets.Add(new StandaloneNetworkAsset(id, label, kind, enabled, geoJson));
                // Disabled assets still widen the bounds.
                ExtendBoundsFromGeoJson(geoJson, bounds);
                index++;
            }

            // An empty array, or one with no object entries, is rejected rather than producing an
            // empty import.
            if (assets.Count == 0)
            {
                throw new InvalidOperationException("Network data JSON does not contain any assets.");
            }

            return new StandaloneNetworkImport(BuildConfigJson(assets), assets, bounds.Build());
        }

        // Any object with a non-blank string "type" is accepted here; the rest of its structure is
        // not checked.
        if (LooksLikeGeoJson(root))
        {
            // A blank fallback name gives the label "Network" and so the id "network".
            var label = string.IsNullOrWhiteSpace(fallbackAssetName) ? "Network" : fallbackAssetName;
            var id = SanitizeAssetId(label);
            var geoJson = root.GetRawText();
            var kind = NormalizeGeometryKind(null, geoJson, "line");
            var asset = new StandaloneNetworkAsset(id, label, kind, true, geoJson);
            var bounds = new BoundsAccumulator();
            ExtendBoundsFromGeoJson(geoJson, bounds);
            return new StandaloneNetworkImport(BuildConfigJson(new[] { asset }), new[] { asset }, bounds.Build());
        }

        throw new InvalidOperationException("Network data JSON must be an AquaView asset list or a GeoJSON feature collection.");
    }

    public static string BuildConfigJson(IEnumerable<StandaloneNetworkAsset> assets)
    {
        // Geometry is left out; the config carries only metadata, in the order the assets were
        // given.
        var payload = new
        {
            assets = assets.Select(asset => new
            {
                id = asset.Id,
                label = asset.Label,
                geometryKind = asset.GeometryKind,
                enabled = asset.Enabled
            })
        };

        return JsonSerializer.Serialize(payload);
    }

    public static StandaloneNetworkAssetResponse BuildAssetResponse(JsonElement request, IEnumerable<StandaloneNetworkAsset> assets)
    {
        // Becomes -1 when requestId is missing or not a 32-bit integer, e.g. the string "5" or the
        // number 3.5.
        var requestId = request.TryGetProperty("requestId", out var requestIdElement) &&
            requestIdElement.TryGetInt32(out var value)
            ? value
            : -1;
        // Stays null when the request has no enabledAssetIds array, which means no filtering.
        HashSet<string>? enabledAssetIds = null;
        if (request.TryGetProperty("enabledAssetIds", out var enabledElement) &&
            enabledElement.ValueKind == JsonValueKind.Array)
        {
            // Non-string and blank entries are dropped, so [""] leaves an empty set and every
            // asset is returned.
            enabledAssetIds = new HashSet<string>(
                enabledElement.EnumerateArray()
                    .Where(item => item.ValueKind == JsonValueKind.String)
                    .Select(item => item.GetString()!)
                    .Where(value => !string.IsNullOrWhiteSpace(value)),
                StringComparer.OrdinalIgnoreCase);
        }

        var responseAssets = assets
            .Where(asset => enabledAssetIds is null || enabledAssetIds.Count == 0 || enabledAssetIds.Contains(asset.Id))
            .Select(asset => new
            {
                id = asset.Id,
                label = asset.Label,
                geometryKind = asset.GeometryKind,
                geoJson = string.IsNullOrWhiteSpace(asset.GeoJson)
                    ? EmptyFeatureCollectionJson
                    : asset.GeoJson
            })
            .ToArray();

        var body = JsonSerializer.Serialize(new
        {
            requestId,
            assets = responseAssets
        });

        return new StandaloneNetworkAssetResponse(requestId, body);
    }

    public static object BuildSourceSummary(StandaloneNetworkImport parsed)
    {
        var assetCount = parsed.Assets.Count;
        var enabledAssetCount = parsed.Assets.Count(asset => asset.Enabled);
        // Each asset's GeoJSON is parsed again here; malformed text counts as zero features.
        var featureCount = parsed.Assets.Sum(asset => CountGeoJsonFeatures(asset.GeoJson));
        // Kinds are grouped and sorted, e.g. two line assets and one polygon give "2 line, 1
        // polygon"; a blank kind is shown as "unknown".
        var geometry = string.Join(", ", parsed.Assets
            .GroupBy(asset => string.IsNullOrWhiteSpace(asset.GeometryKind) ? "unknown" : asset.GeometryKind)
            .OrderBy(group => group.Key)
            .Select(group => $"{group.Count()} {group.Key}"));

        return new
        {
            entries = new object[]
            {
                new { label = "Layers", value = FormatInteger(assetCount) },
                new { label = "Enabled", value = FormatInteger(enabledAssetCount) },
                new { label = "Features", value = FormatInteger(featureCount) },
                new { label = "Geometry", value = string.IsNullOrWhiteSpace(geometry) ? "n/a" : geometry }
            }
        };
    }

    private static string? TryGetString(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element))
        {
            return null;
        }

        // Numbers, booleans and null yield null, so callers use their own fallback.
        return element.ValueKind == JsonValueKind.String ? element.GetString() : null;
    }

    private static bool? TryGetBoolean(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element))
        {
            return null;
        }

        // Accepts JSON booleans and the strings that bool.TryParse reads, such as "True" or
        // "false"; any other value yields null.
        return element.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String when bool.TryParse(element.GetString(), out var value) => value,
            _ => null
        };
    }

    private static string? ReadGeoJson(JsonElement assetElement)
    {
        if (!assetElement.TryGetProperty("geoJson", out var geoJsonElement))
        {
            return null;
        }

        // A string is kept verbatim without being checked; an object or array is copied as raw
        // JSON text; any other kind means no geometry.
        return geoJsonElement.ValueKind switch
        {
            JsonValueKind.String => geoJsonElement.GetString(),
            JsonValueKind.Object => geoJsonElement.GetRawText(),
            JsonValueKind.Array => geoJsonElement.GetRawText(),
            _ => null
        };
    }

    private static bool LooksLikeGeoJson(JsonElement root)
    {
        return root.ValueKind == JsonValueKind.Object &&
            root.TryGetProperty("type", out var type) &&
            type.ValueKind == JsonValueKind.String &&
            !string.IsNullOrWhiteSpace(type.GetString());
    }

    /// <summary>
    /// The configured kind is compared after trimming and lower-casing, so " Polygon " becomes
    /// "polygon".
    /// </summary>
    private static string NormalizeGeometryKind(string? configuredKind, string? geoJson, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(configuredKind))
        {
            return configuredKind.Trim().ToLowerInvariant() switch
            {
                "polygon" => "polygon",
                "line" => "line",
                "point" => "point",
                _ => InferGeometryKindFromGeoJson(geoJson, fallback)
            };
        }

        return InferGeometryKindFromGeoJson(geoJson, fallback);
    }

    /// <summary>
    /// Unlike the configured kind, the GeoJSON type names must match case exactly, so "linestring"
    /// falls back; any parse failure also returns the fallback.
    /// </summary>
    private static string InferGeometryKindFromGeoJson(string? geoJson, string fallback)
    {
        if (string.IsNullOrWhiteSpace(geoJson))
        {
            return fallback;
        }

        try
        {
            using var document = JsonDocument.Parse(geoJson);
            var geometryType = ReadGeometryType(document.RootElement);
            if (string.IsNullOrWhiteSpace(geometryType))
            {
                return fallback;
            }

            return geometryType switch
            {
                "Polygon" or "MultiPolygon" => "polygon",
                "LineString" or "MultiLineString" => "line",
                "Point" or "MultiPoint" => "point",
                _ => fallback
            };
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// In a FeatureCollection the first feature that has a string geometry type decides, so a mixed
    /// collection takes its kind from that feature.
    /// </summary>
    private static string? ReadGeometryType(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object ||
            !root.TryGetProperty("type", out var typeElement) ||
            typeElement.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        var type = typeElement.GetString();
        if (string.Equals(type, "FeatureCollection", StringComparison.OrdinalIgnoreCase) &&
            root.TryGetProperty("features", out var featuresElement) &&
            featuresElement.ValueKind == JsonValueKind.Array)
        {
            foreach (var feature in featuresElement.EnumerateArray())
            {
                if (feature.ValueKind == JsonValueKind.Object &&
                    feature.TryGetProperty("geometry", out var geometry) &&
                    geometry.ValueKind == JsonValueKind.Object &&
                    geometry.TryGetProperty("type", out var geometryType) &&
                    geometryType.ValueKind == JsonValueKind.String)
                {
                    return geometryType.GetString();
                }
            }

            return null;
        }

        // A Feature whose geometry is missing or null drops through and returns "Feature", which
        // the caller maps to its fallback.
        if (string.Equals(type, "Feature", StringComparison.OrdinalIgnoreCase) &&
            root.TryGetProperty("geometry", out var featureGeometry) &&
            featureGeometry.ValueKind == JsonValueKind.Object &&
            featureGeometry.TryGetProperty("type", out var singleType) &&
            singleType.ValueKind == JsonValueKind.String)
        {
            return singleType.GetString();
        }

        return type;
    }

    /// <summary>
    /// Keeps letters and digits lower-cased and collapses each run of other characters into one
    /// hyphen, e.g. " Main Line #2 " becomes "main-line-2"; input with no letters or digits becomes
    /// "network".
    /// </summary>
    private static string SanitizeAssetId(string rawValue)
    {
        var builder = new StringBuilder(rawValue.Length);
        foreach (var ch in rawValue)
        {
            if (char.IsLetterOrDigit(ch))
            {
                builder.Append(char.ToLowerInvariant(ch));
            }
            else if (builder.Length > 0 && builder[^1] != '-')
            {
                builder.Append('-');
            }
        }

        // Only a trailing hyphen can be left over here, e.g. from "Line #".
        var value = builder.ToString().Trim('-');
        return string.IsNullOrWhiteSpace(value) ? "network" : value;
    }

    private static void ExtendBoundsFromGeoJson(string? geoJson, BoundsAccumulator accumulator)
    {
        if (string.IsNullOrWhiteSpace(geoJson))
        {
            return;
        }

        try
        {
            using var document = JsonDocument.Parse(geoJson);
            ExtendBoundsFromGeoJsonElement(document.RootElement, accumulator);
        }
        catch
        {
            // Malformed GeoJSON does not contribute to the bounds.
        }
    }

    /// <summary>
    /// Walks containers and geometries recursively and sends each position to the accumulator; type
    /// names must match case exactly, and unknown types add nothing.
    /// </summary>
    private static void ExtendBoundsFromGeoJsonElement(JsonElement element, BoundsAccumulator accumulator)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty("type", out var typeElement) ||
            typeElement.ValueKind != JsonValueKind.String)
        {
            return;
        }

        switch (typeElement.GetString())
        {
            case "FeatureCollection":
                if (element.TryGetProperty("features", out var features) && features.ValueKind == JsonValueKind.Array)
                {
                    foreach (var feature in features.EnumerateArray())
                    {
                        ExtendBoundsFromGeoJsonElement(feature, accumulator);
                    }
                }

                break;
            case "Feature":
                // A null geometry is passed down and stops at the object check above.
                if (element.TryGetProperty("geometry", out var geometry))
                {
                    ExtendBoundsFromGeoJsonElement(geometry, accumulator);
                }

                break;
            case "GeometryCollection":
                if (element.TryGetProperty("geometries", out var geometries) && geometries.ValueKind == JsonValueKind.Array)
                {
                    foreach (var geometryElement in geometries.EnumerateArray())
                    {
                        ExtendBoundsFromGeoJsonElement(geometryElement, accumulator);
                    }
                }

                break;
            case "Point":
                if (element.TryGetProperty("coordinates", out var pointCoordinates))
                {
                    ExtendBoundsFromCoordinate(pointCoordinates, accumulator);
                }

                break;
            case "MultiPoint":
            case "LineString":
                if (element.TryGetProperty("coordinates", out var coordinates) && coordinates.ValueKind == JsonValueKind.Array)
                {
                    foreach (var coordinateElement in coordinates.EnumerateArray())
                    {
                        ExtendBoundsFromCoordinate(coordinateElement, accumulator);
                    }
                }

                break;
            // Both are arrays of position arrays; non-array members are skipped.
            case "MultiLineString":
            case "Polygon":
                if (element.TryGetProperty("coordinates", out var rings) && rings.ValueKind == JsonValueKind.Array)
                {
                    foreach (var ring in rings.EnumerateArray())
                    {
                        if (ring.ValueKind != JsonValueKind.Array)
                        {
                            continue;
                        }

                        foreach (var coordinateElement in ring.EnumerateArray())
                        {
                            ExtendBoundsFromCoordinate(coordinateElement, accumulator);
                        }
                    }
                }

                break;
            case "MultiPolygon":
                if (element.TryGetProperty("coordinates", out var polygons) && polygons.ValueKind == JsonValueKind.Array)
                {
                    foreach (var polygon in polygons.EnumerateArray())
                    {
                        if (polygon.ValueKind != JsonValueKind.Array)
                        {
                            continue;
                        }

                        foreach (var ring in polygon.EnumerateArray())
                        {
                            if (ring.ValueKind != JsonValueKind.Array)
                            {
                                continue;
                            }

                            foreach (var coordinateElement in ring.EnumerateArray())
                            {
                                ExtendBoundsFromCoordinate(coordinateElement, accumulator);
                            }
                        }
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Only the first two values are read, as longitude then latitude; any altitude is ignored, and
    /// a position without two readable numbers adds nothing.
    /// </summary>
    private static void ExtendBoundsFromCoordinate(JsonElement coordinate, BoundsAccumulator accumulator)
    {
        if (coordinate.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        using var enumerator = coordinate.EnumerateArray();
        if (!enumerator.MoveNext() || !TryReadCoordinateValue(enumerator.Current, out var lonValue))
        {
            return;
        }

        if (!enumerator.MoveNext() || !TryReadCoordinateValue(enumerator.Current, out var latValue))
        {
            return;
        }

        accumulator.Extend(lonValue, latValue);
    }

    /// <summary>
    /// Accepts JSON numbers and numeric strings in invariant culture, e.g. "12.5"; "12,5" fails
    /// because thousands separators are not allowed.
    /// </summary>
    private static bool TryReadCoordinateValue(JsonElement element, out double value)
    {
        value = default;
        return element.ValueKind switch
        {
            JsonValueKind.Number => element.TryGetDouble(out value),
            JsonValueKind.String => double.TryParse(element.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value),
            _ => false
        };
    }

    private static int CountGeoJsonFeatures(string? geoJson)
    {
        if (string.IsNullOrWhiteSpace(geoJson))
        {
            return 0;
        }

        try
        {
            using var document = JsonDocument.Parse(geoJson);
            return CountGeoJsonFeatures(document.RootElement);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// A FeatureCollection counts its array length, including any non-object entries, a
    /// GeometryCollection counts its geometries, and a lone Feature or geometry counts as one; type
    /// names must match case exactly.
    /// </summary>
    private static int CountGeoJsonFeatures(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty("type", out var typeElement) ||
            typeElement.ValueKind != JsonValueKind.String)
        {
            return 0;
        }

        return typeElement.GetString() switch
        {
            "FeatureCollection" when element.TryGetProperty("features", out var features) && features.ValueKind == JsonValueKind.Array => features.GetArrayLength(),
            "Feature" => 1,
            "GeometryCollection" when element.TryGetProperty("geometries", out var geometries) && geometries.ValueKind == JsonValueKind.Array => geometries.GetArrayLength(),
            "Point" or "MultiPoint" or "LineString" or "MultiLineString" or "Polygon" or "MultiPolygon" => 1,
            _ => 0
        };
    }

    /// <summary>
    /// Adds group separators in invariant culture, e.g. 12345 becomes "12,345".
    /// </summary>
    private static string FormatInteger(long value) => value.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Starts at opposite infinities so the first accepted point sets all four limits.
    /// </summary>
    private sealed class BoundsAccumulator
    {
        private double _minLon = double.PositiveInfinity;
        private double _maxLon = double.NegativeInfinity;
        private double _minLat = double.PositiveInfinity;
        private double _maxLat = double.NegativeInfinity;

        public void Extend(double lon, double lat)
        {
            // Non-finite values, which can come from parsed strings, are ignored instead of
            // stretching the box.
            if (!double.IsFinite(lon) || !double.IsFinite(lat))
            {
                return;
            }

            _minLon = Math.Min(_minLon, lon);
            _maxLon = Math.Max(_maxLon, lon);
            _minLat = Math.Min(_minLat, lat);
            _maxLat = Math.Max(_maxLat, lat);
        }

        public StandaloneDataBounds? Build()
        {
            // Returns null when no point was accepted or when the box has zero width or height,
            // e.g. a single Point at (10, 50) or points that all share one longitude.
            if (!double.IsFinite(_minLon) ||
                !double.IsFinite(_maxLon) ||
                !double.IsFinite(_minLat) ||
                !double.IsFinite(_maxLat) ||
                _maxLon <= _minLon ||
                _maxLat <= _minLat)
            {
                return null;
            }

            return new StandaloneDataBounds(_minLon, _maxLon, _minLat, _maxLat);
        }
    }
}

/// <summary>
/// Result of ParseElement: the metadata config from BuildConfigJson, the assets in input order, and
/// bounds that stay null when none could be computed.
/// </summary>
public sealed record StandaloneNetworkImport(
    string ConfigJson,
    IReadOnlyList<StandaloneNetworkAsset> Assets,
    StandaloneDataBounds? Bounds);
