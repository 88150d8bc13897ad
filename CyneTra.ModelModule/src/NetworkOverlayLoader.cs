/*
 * Serves network asset geometry as JSON for map overlays, picking a fixed list of water or sewer
 * asset definitions from the current registration info. Viewport requests first try a per-project
 * file cache: one GeoJSON file per asset plus a manifest, checked against a mapping signature, a
 * format version and each asset's source identity. When that cache cannot be used, they read live
 * asset by asset through an in-memory viewport cache. Complete loads and standalone exports always
 * read live over a whole-world extent. Cache decisions are logged as JSON lines, and enabled asset
 * IDs are stored back on the registration info.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyneTra.AssetModule.Service;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyneTra.ModelModule;

/// <summary>
/// Loads network asset geometry on demand for map overlays.
/// </summary>
/// <remarks>
/// <para>
/// Overview:
/// - Provides <see cref="LoadVisibleAssetsAsync"/> that returns GeoJSON for enabled network assets intersected with the request bbox.
/// - Uses <see cref="ArcGisNetworkGeometrySource"/> by default to read geometry as GeoJSON.
/// - Maintains a simple in-memory cache of viewport results (keyed by asset id, bbox and zoom) and a file cache
///   of complete GeoJSON exports persisted in the project folder.
/// - Persists the last-enabled asset IDs in <c>AssetRegInfo.FloodViewerNetworkOverlayInfo</c>.
/// </para>
/// </remarks>
public sealed class NetworkOverlayLoader
{
    /// <summary>
    /// Every geometry read goes through this source. Only when it also implements
    /// INetworkGeometrySourceIdentityProvider can the file cache be used; otherwise every viewport
    /// request falls back to live reads.
    /// </summary>
    private readonly INetworkGeometrySource _geometrySource;
    /// <summary>
    /// Upper bound for the viewport cache. On reaching it, the whole dictionary is cleared before
    /// the next insert instead of evicting single entries, so the 161st insert starts a fresh cache
    /// holding one entry.
    /// </summary>
    private const int MaxViewportCacheEntries = 160;
    /// <summary>
    /// Manifest format version. A manifest with a lower version is reported as legacy-version and
    /// any other difference as version-mismatch; both force a rebuild.
    /// </summary>
    private const int ExportCacheVersion = 10;
    /// <summary>
    /// Guards _viewportCache against overlapping async requests; every read, write and clear of the
    /// dictionary happens under this lock.
    /// </summary>
    private readonly object _cacheLock = new();
    /// <summary>
    /// Maps a key from BuildCacheKey (asset id, rounded bbox, floored zoom) to GeoJSON text read
    /// live; only non-empty results are stored.
    /// </summary>
    private readonly Dictionary<string, string> _viewportCache = [];

    /// <summary>
    /// Initializes an instance of the <see cref="NetworkOverlayLoader"/> with a default ArcGIS data source.
    /// </summary>
    public NetworkOverlayLoader()
        : this(new ArcGisNetworkGeometrySource())
    {
    }

    /// <summary>
    /// Initializes an instance of the <see cref="NetworkOverlayLoader"/> class.
    /// </summary>
    /// <param name="geometrySource">
    /// The geometry source used to resolve and read geometry for network assets.
    /// </param>
    public NetworkOverlayLoader(INetworkGeometrySource geometrySource)
    {
        _geometrySource = geometrySource ?? throw new ArgumentNullException(nameof(geometrySource));
    }

    /// <summary>
    /// Provides current organization's utility type and water asset configuration to web front-end
    /// </summary>
    /// <returns>
    /// Returns a JSON string presenting the current utility type and the available assets with their enabled state.
    /// </returns>
    public string GetConfigJson()
    {
        // The enabled flag comes from GetEnabledAssetIds, so before any IDs have been saved every
        // listed asset is reported as enabled.
        AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
        var definitions = GetAssetDefinitions(regInfo);
        var enabledSet = GetEnabledAssetIds(regInfo, definitions);
        // assetType is "water" when IsWater() is true and "sewer" otherwise; the standalone export
        // and the cache signature use the same rule.
        var jsonObj = new
        {
            assetType = regInfo.IsWater() ? "water" : "sewer",
            availableAssets = definitions.Select(
                def =>
                    new
                    {
                        id = def.Id,
                        label = def.Label,
                        geometry = def.GeometryKind,
                        enabled = enabledSet.Contains(def.Id)
                    })
                .ToArray()
        };
        return JsonConvert.SerializeObject(jsonObj);
    }

    /// <summary>
    /// Loads complete enabled network assets without viewport-dependent queries or viewport cache entries.
    /// </summary>
    public async Task<string> LoadCompleteAssetsAsync(Request request, CancellationToken cancellationToken)
    {
        // Unlike LoadVisibleAssetsAsync, this path does not save the enabled IDs and touches
        // neither cache. It also fails the whole call on any bad layer instead of substituting an
        // empty payload.
        cancellationToken.ThrowIfCancellationRequested();

        AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
        var definitions = GetAssetDefinitions(regInfo);
        // Matching is case-insensitive, so "Water-Pipe" selects the "water-pipe" definition, and
        // duplicate IDs collapse into one entry of the set.
        var enabledIds = new HashSet<string>(request.EnabledAssetIds, StringComparer.OrdinalIgnoreCase);
        var unknownIds = enabledIds.Where(
            id => !definitions.Any(definition => string.Equals(definition.Id, id, StringComparison.OrdinalIgnoreCase))).ToArray();
        // Any requested ID without a definition fails the call before any geometry is read, and
        // every such ID is listed in the message.
        if (unknownIds.Length > 0)
        {
            throw new ArgumentException($"Unknown enabled network layer IDs: {string.Join(", ", unknownIds)}", nameof(request));
        }

        var results = new List<object>();
        // Results follow the fixed definition order, not the order of IDs in the request.
        foreach (var definition in definitions.Where(definition => enabledIds.Contains(definition.Id)))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The bbox covers the whole world, with latitude limited to ±85, at zoom 18. Since 18
            // is not below 15.5, a system valve request gets only the configured isolation clause
            // and no Consequence filter. The viewer context is fixed to the same value as
            // Request's default, whatever the caller asked for.
            var geometryRequest = BuildGeometryRequest(
                    definition,
                    new Request
                    {
                        MinLon = -180,
                        MinLat = -85,
                        MaxLon = 180,
                        MaxLat = 85,
                        Zoom = 18,
                        ViewerContext = "floodviewer"
                    },
                    regInfo)
                with
                {
                    // The with-expression copies the built request and sets RequireComplete.
                    // Progress stays null because no progress sink was passed to
                    // BuildGeometryRequest.
                    RequireComplete = true
                };
            var geoJson = await _geometrySource.ReadGeoJsonAsync(geometryRequest, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // JObject.Parse throws on text that is not a JSON object, and that exception leaves
            // the method just like the explicit checks below.
            var featureCollection = JObject.Parse(geoJson);
            if (featureCollection["type"]?.ToString() != "FeatureCollection"
                || featureCollection["features"] is not JArray features)
            {
                throw new InvalidDataException($"Network layer '{definition.Id}' did not return a complete FeatureCollection.");
            }

            // Every feature must have type "Feature" and a geometry object of one of the six
            // listed types; GeometryCollection and null geometries are rejected with
            // InvalidDataException.
            foreach (var feature in features)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (feature["type"]?.ToString() != "Feature"
                    || feature["geometry"] is not JObject geometry
                    || geometry["type"]?.ToString() is not ("Point" or "MultiPoint" or "LineString" or "MultiLineString" or "Polygon" or "MultiPolygon"))
                {
                    throw new InvalidDataException($"Network layer '{definition.Id}' contains an unsupported feature geometry.");
                }

                // Coordinates are checked recursively down to each individual position.
                ValidateCompleteCoordinates(geometry["coordinates"], cancellationToken);
            }

            // geoJson is added as a string, so the final serialization embeds it as escaped JSON
            // text, not as a nested object.
            results.Add(new
            {
                id = definition.Id,
                label = definition.Label,
                geometry = definition.GeometryKind,
                geoJson
            });
        }

        cancellationToken.ThrowIfCancellationRequested();
        return JsonConvert.SerializeObject(new
        {
            requestId = request.RequestId,
            results
        });
    }

    /// <summary>
    /// Walks a coordinates array of any depth: if its first item is an array, every item is
    /// validated as a nested array; otherwise the array is one position. For example, [[10, 20],
    /// [11, 21]] recurses twice, while [200, 10] fails because 200 is outside ±180.
    /// </summary>
    private static void ValidateCompleteCoordinates(JToken? token, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (token is not JArray coordinates || coordinates.Count == 0)
        {
            throw new InvalidDataException("Complete network geometry contains missing coordinates.");
        }

        // Only the first item decides whether this level is nested; the recursive call then
        // validates each later item on its own.
        if (coordinates[0] is JArray)
        {
            foreach (var child in coordinates)
            {
                ValidateCompleteCoordinates(child, cancellationToken);
            }

            return;
        }

        // A position needs at least two items, and every item, including any third value, must be
        // a JSON number; integers and floats are both accepted.
        if (coordinates.Count < 2 || coordinates.Any(
                value => value.Type is not (JTokenType.Float or JTokenType.Integer)))
        {
            throw new InvalidDataException("Complete network geometry contains invalid coordinates.");
        }

        // Only the first two values are range-checked, as longitude within ±180 and latitude
        // within ±90, and both must be finite.
        var longitude = (double)coordinates[0];
        var latitude = (double)coordinates[1];
        if (!double.IsFinite(longitude) ||
            !double.IsFinite(latitude) ||
            Math.Abs(longitude) > 180 ||
            Math.Abs(latitude) > 90)
        {
            throw new InvalidDataException("Complete network geometry coordinates must be finite WGS84 longitude/latitude.");
        }
    }

    /// <summary>
    /// Loads the viewport-aware network overlay payload for the supplied request.
    /// </summary>
    /// <param name="request">
    /// The overlay request describing the viewport, zoom, viewer context, and enabled assets.
    /// </param>
    /// <param name="cancellationToken">
    /// A token used to cancel the asynchronous operation when the viewport changes.
    /// </param>
    /// <returns>
    /// A task that resolves to a JSON string containing the request identifier and one entry per enabled network asset.
    /// Each entry includes the asset id, label, geometry type, and GeoJSON FeatureCollection payload.
    /// </returns>
    public async Task<string> LoadVisibleAssetsAsync(Request request, CancellationToken cancellationToken)
    {
        // Definitions keep the fixed definition order; requested IDs that match no definition are
        // ignored here rather than rejected.
        AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
        var allDefinitions = GetAssetDefinitions(regInfo);
        var definitions = allDefinitions
            .Where(def => request.EnabledAssetIds.Contains(def.Id, StringComparer.OrdinalIgnoreCase))
            .ToArray();
        // The request's IDs are saved before filtering, so unmatched IDs are stored too, with
        // blanks and case-insensitive duplicates dropped by SaveEnabledAssetIds. Saving also
        // happens when nothing matches.
        SaveEnabledAssetIds(regInfo, request.EnabledAssetIds);

        // With no matching definition, the response is an empty results array and neither cache
        // nor the geometry source is touched.
        if (definitions.Length == 0)
        {
            return JsonConvert.SerializeObject(new
            {
                requestId = request.RequestId,
                results = Array.Empty<object>()
            });
        }

        // A forced refresh clears the in-memory cache here; inside
        // TryLoadVisibleAssetsFromDashboardCacheAsync it also forces the file cache to be rebuilt.
        if (request.ForceRefreshCache)
        {
            lock (_cacheLock)
            {
                _viewportCache.Clear();
            }
        }

        // The file cache is tried first. It returns null for every condition that requires live
        // reads; any non-blank string is the complete response.
        var cachedResponse = await TryLoadVisibleAssetsFromDashboardCacheAsync(
            regInfo,
            definitions,
            request,
            cancellationToken);

        if (!string.IsNullOrWhiteSpace(cachedResponse))
        {
            return cachedResponse;
        }

        // Live path: definitions are read one after another, so a slow layer delays every later
        // one.
        var sw = Stopwatch.StartNew();
        List<object> results = new(definitions.Length);

        for (int definitionIndex = 0; definitionIndex < definitions.Length; definitionIndex++)
        {
            var definition = definitions[definitionIndex];

            // Cancellation is only checked between assets. A cancel stops the loop, and the
            // results collected so far are still serialized and returned.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            // Example: asset "water-pipe", bbox (-0.123456, 51.5, 0.1, 51.6) and zoom 14.7 give
            // "water-pipe|-0.1235|51.5000|0.1000|51.6000|14".
            var cacheKey = BuildCacheKey(definition.Id, request);
            // Starts as an empty collection so the entry added after the try block is valid
            // whichever branch below runs.
            var geoJson = EmptyFeatureCollection();

            try
            {
                lock (_cacheLock)
                {
                    // A hit adds its own result and moves to the next asset, skipping the shared
                    // Add and ReportAssetComplete at the bottom; its progress stage text marks the
                    // layer as cached.
                    if (_viewportCache.TryGetValue(cacheKey, out var cachedGeoJson))
                    {
                        results.Add(new
                        {
                            id = definition.Id,
                            label = definition.Label,
                            geometry = definition.GeometryKind,
                            geoJson = cachedGeoJson
                        });
                        ReportAssetComplete(
                            request,
                            "Using cached network layer",
                            definition,
                            definitionIndex,
                            definitions.Length);
                        continue;
                    }
                }

                // The read happens outside the lock, since an await is not allowed inside a lock
                // statement.
                geoJson = await _geometrySource.ReadGeoJsonAsync(
                    BuildGeometryRequest(
                        definition,
                        request,
                        regInfo,
                        CreateGeometryProgress(
                            request,
                            "Reading network features",
                            definition,
                            definitionIndex,
                            definitions.Length)),
                    cancellationToken);

                // Empty results are not cached, so an asset with no features in this bbox is read
                // again on the next identical request.
                if (!IsEmptyFeatureCollection(geoJson))
                {
                    lock (_cacheLock)
                    {
                        // Whole-cache reset at the limit rather than per-entry eviction; see
                        // MaxViewportCacheEntries.
                        if (_viewportCache.Count >= MaxViewportCacheEntries)
                        {
                            _viewportCache.Clear();
                        }

                        _viewportCache[cacheKey] = geoJson;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A canceled read still produces an entry holding an empty collection, and the
                // loop then stops at the next cancellation check.
                Debug.WriteLine($"[AquaView Dashboard] Network overlay asset '{definition.Id}' canceled; using empty payload.");
                geoJson = EmptyFeatureCollection();
            }
            catch (Exception ex)
            {
                // Any other failure goes only to debug output and the asset is returned empty, so
                // one broken layer does not fail the whole request.
                Debug.WriteLine($"[AquaView Dashboard] Network overlay asset '{definition.Id}' failed; using empty payload. {ex.Message}");
                geoJson = EmptyFeatureCollection();
            }

            results.Add(new
            {
                id = definition.Id,
                label = definition.Label,
                geometry = definition.GeometryKind,
                geoJson
            });
            // Reached after a successful read and after a caught failure, so the progress sink
            // sees a completion for each asset the live loop handles.
            ReportAssetComplete(request, "Reading network features", definition, definitionIndex, definitions.Length);
        }

        sw.Stop();
        // The zoom is printed with one decimal, and the elapsed time covers only the live loop,
        // not the earlier file-cache attempt.
        Debug.WriteLine(
            $"[FloodViewer Perf] Network overlay request {request.RequestId} {sw.ElapsedMilliseconds} ms, assets={definitions.Length}, zoom={request.Zoom:F1}");

        return JsonConvert.SerializeObject(new
        {
            requestId = request.RequestId,
            results
        });
    }

    /// <summary>
    /// Exports every definition, not just the enabled ones, each flagged with its enabled state.
    /// Missing bounds default to longitude ±180 and latitude ±85 at zoom 18; the request keeps the
    /// default viewer context and has no progress sink.
    /// </summary>
    public async Task<string> BuildStandaloneAssetExportJsonAsync(
        double? minLon,
        double? minLat,
        double? maxLon,
        double? maxLat,
        CancellationToken cancellationToken)
    {
        AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
        var definitions = GetAssetDefinitions(regInfo).ToArray();
        var enabledSet = GetEnabledAssetIds(regInfo, definitions);
        if (definitions.Length == 0)
        {
            return JsonConvert.SerializeObject(new { assets = Array.Empty<object>() });
        }

        var assets = new List<object>(definitions.Length);
        foreach (var definition in definitions)
        {
            // Cancellation stops the export, both here and when thrown by the read. Other failures
            // substitute an empty collection for that asset only.
            cancellationToken.ThrowIfCancellationRequested();
            string geoJson;
            try
            {
                var response = new Request
                {
                    MinLon = minLon ?? -180,
                    MinLat = minLat ?? -85,
                    MaxLon = maxLon ?? 180,
                    MaxLat = maxLat ?? 85,
                    Zoom = 18
                };
                geoJson = await _geometrySource.ReadGeoJsonAsync(
                    BuildGeometryRequest(definition, response, regInfo),
                    cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[AquaView Dashboard] Standalone network export failed for '{definition.Id}': {ex.Message}");
                geoJson = EmptyFeatureCollection();
            }

            // geoJson is parsed back into an object so it nests as JSON instead of an escaped
            // string. Text that deserializes to null is replaced by the empty collection, and text
            // that is not valid JSON throws out of the method, because this runs outside the try.
            assets.Add(new
            {
                id = definition.Id,
                label = definition.Label,
                geometry = definition.GeometryKind,
                enabled = enabledSet.Contains(definition.Id),
                geoJson = JsonConvert.DeserializeObject(geoJson) ?? JsonConvert.DeserializeObject(EmptyFeatureCollection())
            });
        }

        // version is the fixed value 1 of this export format, separate from ExportCacheVersion,
        // and generatedUtc is taken at serialization time.
        return JsonConvert.SerializeObject(new
        {
            format = "aquaview-network-data",
            version = 1,
            generatedUtc = DateTime.UtcNow,
            assetType = regInfo.IsWater() ? "water" : "sewer",
            assets
        });
    }

    /// <summary>
    /// Before any save (HasSavedEnabledAssetIds false), every definition counts as enabled. After a
    /// save, only the saved list counts, and that list may be empty, so an all-off choice stays
    /// all-off. A null saved list counts as empty.
    /// </summary>
    private static HashSet<string> GetEnabledAssetIds(
        AssetRegInfo regInfo,
        IReadOnlyList<AssetDefinition> definitions)
    {
        // Creates the overlay info on first use, which modifies regInfo even on this read path.
        regInfo.FloodViewerNetworkOverlayInfo ??= new FloodViewerNetworkOverlayInfo();

        if (!regInfo.FloodViewerNetworkOverlayInfo.HasSavedEnabledAssetIds)
        {
            return new HashSet<string>(
                definitions.Select(definition => definition.Id),
                StringComparer.OrdinalIgnoreCase);
        }

        return new HashSet<string>(
            regInfo.FloodViewerNetworkOverlayInfo.EnabledAssetIds ?? [],
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Marks the IDs as saved so GetEnabledAssetIds stops defaulting to all definitions; blank IDs
    /// are dropped and case-insensitive duplicates collapse to one.
    /// </summary>
    private static void SaveEnabledAssetIds(AssetRegInfo regInfo, IEnumerable<string> enabledIds)
    {
        regInfo.FloodViewerNetworkOverlayInfo ??= new FloodViewerNetworkOverlayInfo();
        regInfo.FloodViewerNetworkOverlayInfo.HasSavedEnabledAssetIds = true;
        regInfo.FloodViewerNetworkOverlayInfo.EnabledAssetIds = enabledIds
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Rounding to four decimals lets tiny viewport changes reuse an entry. InvariantCulture keeps
    /// "." as the decimal separator on any locale. Flooring the zoom lets 14.0 through 14.99 share
    /// one key.
    /// </summary>
    private static string BuildCacheKey(string assetId, Request request)
    {
        var key = string.Join(
            "|",
            assetId,
            Math.Round(request.MinLon, 4).ToString("F4", System.Globalization.CultureInfo.InvariantCulture),
            Math.Round(request.MinLat, 4).ToString("F4", System.Globalization.CultureInfo.InvariantCulture),
            Math.Round(request.MaxLon, 4).ToString("F4", System.Globalization.CultureInfo.InvariantCulture),
            Math.Round(request.MaxLat, 4).ToString("F4", System.Globalization.CultureInfo.InvariantCulture),
            Math.Floor(request.Zoom).ToString(System.Globalization.CultureInfo.InvariantCulture));
        return key;
    }

    /// <summary>
    /// Looks up the layer mapping for the asset type; with no mapping, the layer, ID field and
    /// length field become empty strings, not null.
    /// </summary>
    private static NetworkGeometryRequest BuildGeometryRequest(
        AssetDefinition definition,
        Request request,
        AssetRegInfo regInfo,
        IProgress<NetworkGeometryProgress>? progress = null)
    {
        var mapping = regInfo.LayerMappingInfo(definition.AssetType);
        var layerName = mapping?.LayerName ?? string.Empty;
        var idField = mapping?.IDField ?? string.Empty;
        var whereClause = string.Empty;

        // Only in water projects with an isolation valve layer configured does the system valve
        // read from that layer instead of the mapped one, filtered by the configured clause and
        // the zoom clause. Example: clause "Active = 1" gives "(Active = 1) AND (Consequence > 0)"
        // at zoom 14 and just "(Active = 1)" at zoom 16.
        if (regInfo.IsWater() && definition.AssetType == (int)WaterAssetType.SYSTEMVALVE && !string.IsNullOrWhiteSpace(regInfo.IsolationValveLayer))
        {
            layerName = regInfo.IsolationValveLayer;
            whereClause = CombineWhereClauses(regInfo.IsolationValveWhereClause, BuildSystemValveViewportWhereClause(request.Zoom));
        }

        // The request's bbox, zoom and viewer context are passed through unchanged, and the where
        // clause stays empty for every other case.
        return new NetworkGeometryRequest(
            definition.Id,
            definition.AssetType,
            definition.Label,
            definition.GeometryKind,
            layerName,
            idField,
            mapping?.LengthField ?? string.Empty,
            whereClause,
            request.MinLon,
            request.MinLat,
            request.MaxLon,
            request.MaxLat,
            request.Zoom,
            request.ViewerContext)
        {
            Progress = progress
        };
    }

    /// <summary>
    /// Returns null when the caller gave no progress sink, so the geometry source gets no progress
    /// object. Otherwise each feature-count update is re-reported with the stage, the asset and its
    /// index and count, flagged as not complete.
    /// </summary>
    private static IProgress<NetworkGeometryProgress>? CreateGeometryProgress(
        Request request,
        string stage,
        AssetDefinition definition,
        int assetIndex,
        int assetCount)
    {
        if (request.Progress == null)
        {
            return null;
        }

        // InlineProgress calls this lambda directly on the reporting thread, so updates are
        // forwarded without posting to a synchronization context.
        return new InlineProgress<NetworkGeometryProgress>(
            update => request.Progress.Report(new NetworkOverlayProgress(
                stage,
                definition.Id,
                definition.Label,
                assetIndex,
                assetCount,
                update.CompletedFeatures,
                update.TotalFeatures,
                false)));
    }

    /// <summary>
    /// Reports 1 of 1 with the completion flag set, marking the asset done no matter how many
    /// features it had; with no sink nothing is reported.
    /// </summary>
    private static void ReportAssetComplete(
        Request request,
        string stage,
        AssetDefinition definition,
        int assetIndex,
        int assetCount)
    {
        request.Progress?.Report(new NetworkOverlayProgress(
            stage,
            definition.Id,
            definition.Label,
            assetIndex,
            assetCount,
            1,
            1,
            true));
    }

    /// <summary>
    /// Below zoom 15.5, only valves with Consequence &gt; 0 are requested; from 15.5 upward no
    /// extra filter is added. Example: zoom 15.4 filters, 15.5 does not.
    /// </summary>
    private static string BuildSystemValveViewportWhereClause(double zoom)
    {
        return zoom < 15.5
            ? "Consequence > 0"
            : string.Empty;
    }

    /// <summary>
    /// Drops blank clauses, trims and parenthesizes the rest and joins them with AND, so each
    /// clause is grouped as a unit. With no usable clause the result is an empty string.
    /// </summary>
    private static string CombineWhereClauses(params string[] clauses)
    {
        var normalizedClauses = clauses
            .Where(clause => !string.IsNullOrWhiteSpace(clause))
            .Select(clause => $"({clause.Trim()})")
            .ToArray();

        return normalizedClauses.Length == 0 ? string.Empty : string.Join(" AND ", normalizedClauses);
    }

    /// <summary>
    /// Returns the whole response from the file cache, or null whenever the caller must read live.
    /// The steps run in order: resolve the folder, resolve identities, validate, rebuild if needed,
    /// recheck identities after a rebuild, validate again, then read each asset file. Cancellation
    /// propagates; any other exception becomes a logged live fallback.
    /// </summary>
    private async Task<string?> TryLoadVisibleAssetsFromDashboardCacheAsync(
        AssetRegInfo regInfo,
        IReadOnlyList<AssetDefinition> requestedDefinitions,
        Request request,
        CancellationToken cancellationToken)
    {
        var exportFolder = ResolveNetworkCacheFolder(request.ViewerContext, request.ProjectFolder);
        // Without a project folder there is no file cache, so the request goes live.
        if (string.IsNullOrWhiteSpace(exportFolder))
        {
            ClearViewportCache();
            return null;
        }

        var allDefinitions = GetAssetDefinitions(regInfo);
        // The signature covers all definitions, not only the requested ones, so one manifest stays
        // valid across different enabled subsets.
        var signature = BuildExportSignature(regInfo, allDefinitions);
        // Identities are resolved only for the requested assets, one call per asset.
        var sourceIdentities = await ResolveSourceIdentitiesAsync(regInfo, requestedDefinitions, request, cancellationToken);
        var unavailableIdentityIds = sourceIdentities
            .Where(pair => pair.Value == null)
            .Select(pair => pair.Key)
            .OrderBy(id => id, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // A single unavailable identity turns off the file cache for the whole request; this
        // always happens when the geometry source offers no identities.
        if (unavailableIdentityIds.Length > 0)
        {
            ClearViewportCache();
            LogNetworkOverlayDiagnostic(
                "cache-source-identity-unavailable-live-fallback",
                new
                {
                    requestId = request.RequestId,
                    viewerContext = request.ViewerContext,
                    projectFolder = request.ProjectFolder,
                    assetIds = unavailableIdentityIds,
                    cacheFolder = exportFolder
                });
            return null;
        }

        try
        {
            var manifestPath = GetManifestPath(exportFolder);
            var validation = ValidateExportCache(manifestPath, exportFolder, requestedDefinitions, signature, sourceIdentities);
            // Rebuilds when forced or on any validation failure. Validation stops at the first
            // failing asset, so the AssetIds logged below may name only that asset.
            var mustRebuild = request.ForceRefreshCache || !validation.IsCurrent;
            if (mustRebuild)
            {
                ClearViewportCache();
                // Maps the validation reason to an event name; reasons without their own event,
                // such as missing-manifest or mapping-signature-mismatch, log as
                // cache-invalidated.
                var invalidationEvent = validation.Reason switch
                {
                    "legacy-version" => "cache-invalidated-legacy-version",
                    "source-identity-mismatch" => "cache-invalidated-source-identity-mismatch",
                    "source-identity-unavailable" => "cache-source-identity-unavailable-live-fallback",
                    _ => "cache-invalidated"
                };
                LogNetworkOverlayDiagnostic(
                    invalidationEvent,
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        reason = request.ForceRefreshCache ? "force-refresh" : validation.Reason,
                        assetIds = validation.AssetIds,
                        cacheFolder = exportFolder,
                        expectedVersion = ExportCacheVersion
                    });
                LogNetworkOverlayDiagnostic(
                    "cache-rebuild-start",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        reason = request.ForceRefreshCache ? "force-refresh" : validation.Reason,
                        assetIds = requestedDefinitions.Select(definition => definition.Id).ToArray(),
                        cacheFolder = exportFolder
                    });
                // The rebuild re-exports only the requested assets over the whole world;
                // EnsureExportCacheAsync keeps other assets already listed in a matching manifest.
                await EnsureExportCacheAsync(
                    regInfo,
                    requestedDefinitions,
                    allDefinitions,
                    exportFolder,
                    signature,
                    sourceIdentities,
                    request,
                    cancellationToken);
                // Identities are read again after the export. If any requested asset's cache key
                // changed, or is null either time, the files just written may not match the
                // source, so the cache is bypassed for this request.
                var postBuildSourceIdentities = await ResolveSourceIdentitiesAsync(
                    regInfo,
                    requestedDefinitions,
                    request,
                    cancellationToken);
                var changedDuringRebuildIds = requestedDefinitions
                    .Where(definition => !SourceIdentityMatches(
                        sourceIdentities.GetValueOrDefault(definition.Id),
                        postBuildSourceIdentities.GetValueOrDefault(definition.Id)))
                    .Select(definition => definition.Id)
                    .ToArray();
                if (changedDuringRebuildIds.Length > 0)
                {
                    ClearViewportCache();
                    LogNetworkOverlayDiagnostic(
                        "cache-source-identity-changed-during-rebuild",
                        new
                        {
                            requestId = request.RequestId,
                            viewerContext = request.ViewerContext,
                            projectFolder = request.ProjectFolder,
                            assetIds = changedDuringRebuildIds,
                            cacheFolder = exportFolder
                        });
                    return null;
                }
                // From here on, the post-rebuild identities are the ones checked and logged.
                sourceIdentities = postBuildSourceIdentities;
                LogNetworkOverlayDiagnostic(
                    "cache-rebuild-complete",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        assetIds = requestedDefinitions.Select(definition => definition.Id).ToArray(),
                        cacheFolder = exportFolder
                    });
            }
            else
            {
                // On a hit, each asset's full identity is logged. The indexer cannot miss, because
                // ResolveSourceIdentitiesAsync adds a key for each requested definition.
                LogNetworkOverlayDiagnostic(
                    "cache-hit-source-identity",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        assetIds = requestedDefinitions.Select(definition => definition.Id).ToArray(),
                        assetSourceIdentities = requestedDefinitions.Select(definition => BuildManifestSourceIdentity(sourceIdentities[definition.Id])).ToArray(),
                        cacheFolder = exportFolder
                    });
                LogNetworkOverlayDiagnostic(
                    "cache-hit-request",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        assetIds = requestedDefinitions.Select(definition => definition.Id).ToArray(),
                        cacheFolder = exportFolder
                    });
            }
            // Validation runs again after both a hit and a rebuild, so a rebuild that did not
            // leave a current manifest ends in a live fallback instead of a partial read.
            var postBuildValidation = ValidateExportCache(manifestPath, exportFolder, requestedDefinitions, signature, sourceIdentities);
            if (!postBuildValidation.IsCurrent)
            {
                ClearViewportCache();
                LogNetworkOverlayDiagnostic(
                    "cache-live-fallback",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        reason = postBuildValidation.Reason,
                        assetIds = postBuildValidation.AssetIds,
                        cacheFolder = exportFolder
                    });
                return null;
            }

            var assets = new List<object>(requestedDefinitions.Count);
            for (int definitionIndex = 0; definitionIndex < requestedDefinitions.Count; definitionIndex++)
            {
                var definition = requestedDefinitions[definitionIndex];
                var filePath = GetAssetGeoJsonPath(exportFolder, definition.Id);
                // A file removed since validation makes this read throw, which the catch below
                // turns into a live fallback.
                var geoJson = await File.ReadAllTextAsync(filePath);
                // cacheExists is checked after the read has already succeeded, and the feature
                // count and bounds parse the text again just for this log line.
                LogNetworkOverlayDiagnostic(
                    "cache-read-asset",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        assetId = definition.Id,
                        assetLabel = definition.Label,
                        geometryKind = definition.GeometryKind,
                        cachePath = filePath,
                        cacheExists = File.Exists(filePath),
                        cacheLength = geoJson.Length,
                        cacheFeatureCount = TryReadFeatureCount(geoJson),
                        cacheBounds = TryReadGeoJsonBounds(geoJson),
                        cacheEmpty = IsEmptyFeatureCollection(geoJson),
                        assetSourceIdentity = BuildManifestSourceIdentity(sourceIdentities[definition.Id])
                    });
                assets.Add(new
                {
                    id = definition.Id,
                    label = definition.Label,
                    geometry = definition.GeometryKind,
                    geoJson
                });
                // Cached layers get a single completion report each, with no per-feature updates.
                ReportAssetComplete(
                    request,
                    "Reading cached network layer",
                    definition,
                    definitionIndex,
                    requestedDefinitions.Count);
            }

            return JsonConvert.SerializeObject(new
            {
                requestId = request.RequestId,
                results = assets
            });
        }
        catch (OperationCanceledException)
        {
            // Cancellation is not treated as a cache error; it propagates to the caller of
            // LoadVisibleAssetsAsync.
            throw;
        }
        catch (Exception ex)
        {
            // Any other error, including I/O or JSON failures during a rebuild, clears the
            // viewport cache and returns null so the caller reads live.
            ClearViewportCache();
            Debug.WriteLine($"[AquaView Network] Network cache failed; falling back to live reads. {ex.Message}");
            LogNetworkOverlayDiagnostic(
                "cache-live-fallback",
                new
                {
                    requestId = request.RequestId,
                    viewerContext = request.ViewerContext,
                    projectFolder = request.ProjectFolder,
                    reason = "cache-error",
                    exceptionType = ex.GetType().FullName,
                    exceptionMessage = ex.Message,
                    cacheFolder = exportFolder
                });
            return null;
        }
    }

    /// <summary>
    /// Builds a case-insensitive map with a null entry for each definition. When the source
    /// implements the identity provider, each asset's identity is read in turn: a failure is logged
    /// and leaves that entry null, while cancellation propagates.
    /// </summary>
    private async Task<Dictionary<string, NetworkGeometrySourceIdentity?>> ResolveSourceIdentitiesAsync(
        AssetRegInfo regInfo,
        IReadOnlyList<AssetDefinition> definitions,
        Request request,
        CancellationToken cancellationToken)
    {
        var result = definitions.ToDictionary(
            definition => definition.Id,
            _ => (NetworkGeometrySourceIdentity?)null,
            StringComparer.OrdinalIgnoreCase);
        // A source without identity support leaves every entry null, which makes the caller skip
        // the file cache.
        if (_geometrySource is not INetworkGeometrySourceIdentityProvider identityProvider)
        {
            return result;
        }

        foreach (var definition in definitions)
        {
            cancellationToken.ThrowIfCancellationRequested();
            NetworkGeometrySourceIdentity? identity = null;

            try
            {
                identity = await identityProvider.ReadSourceIdentityAsync(
                    BuildGeometryRequest(definition, request, regInfo),
                    cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogNetworkOverlayDiagnostic(
                    "source-identity-error",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        assetId = definition.Id,
                        assetLabel = definition.Label,
                        exceptionType = ex.GetType().FullName,
                        exceptionMessage = ex.Message
                    });
            }

            // Every asset is logged as resolved or unavailable, even when an error was already
            // logged for it.
            result[definition.Id] = identity;
            LogNetworkOverlayDiagnostic(
                identity == null ? "source-identity-unavailable" : "source-identity-resolved",
                new
                {
                    requestId = request.RequestId,
                    viewerContext = request.ViewerContext,
                    projectFolder = request.ProjectFolder,
                    assetId = definition.Id,
                    assetLabel = definition.Label,
                    sourceIdentity = BuildManifestSourceIdentity(identity)
                });
        }

        return result;
    }

    /// <summary>
    /// Writes one GeoJSON file per asset to export, then rewrites the manifest. An asset whose read
    /// failed is stored as an empty collection and still listed, so it later validates as current
    /// with no features while its source identity is unchanged.
    /// </summary>
    private async Task EnsureExportCacheAsync(
        AssetRegInfo regInfo,
        IReadOnlyList<AssetDefinition> definitionsToExport,
        IReadOnlyList<AssetDefinition> manifestDefinitions,
        string exportFolder,
        string signature,
        IReadOnlyDictionary<string, NetworkGeometrySourceIdentity?> sourceIdentities,
        Request request,
        CancellationToken cancellationToken)
    {
        // Creates the cache folder when missing and does nothing when it already exists.
        Directory.CreateDirectory(exportFolder);
        var manifestPath = GetManifestPath(exportFolder);

        for (int definitionIndex = 0; definitionIndex < definitionsToExport.Count; definitionIndex++)
        {
            var definition = definitionsToExport[definitionIndex];
            cancellationToken.ThrowIfCancellationRequested();
            string geoJson;
            try
            {
                // Same whole-world, zoom-18 read as LoadCompleteAssetsAsync, but it keeps the
                // caller's viewer context, reports progress under the "Building network cache"
                // stage and does not set RequireComplete.
                geoJson = await _geometrySource.ReadGeoJsonAsync(
                    BuildGeometryRequest(
                        definition,
                        new Request
                        {
                            MinLon = -180,
                            MinLat = -85,
                            MaxLon = 180,
                            MaxLat = 85,
                            Zoom = 18,
                            ViewerContext = request.ViewerContext
                        },
                        regInfo,
                        CreateGeometryProgress(
                            request,
                            "Building network cache",
                            definition,
                            definitionIndex,
                            definitionsToExport.Count)),
                    cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[AquaView Network] Network cache export failed for '{definition.Id}': {ex.Message}");
                LogNetworkOverlayDiagnostic(
                    "cache-export-error",
                    new
                    {
                        requestId = request.RequestId,
                        viewerContext = request.ViewerContext,
                        projectFolder = request.ProjectFolder,
                        assetId = definition.Id,
                        assetLabel = definition.Label,
                        exceptionMessage = ex.Message,
                        exceptionType = ex.GetType().FullName
                    });
                geoJson = EmptyFeatureCollection();
            }
            // Overwrites the asset's file; the path maps every character other than a letter,
            // digit, "-" or "_" to "-".
            var filePath = GetAssetGeoJsonPath(exportFolder, definition.Id);
            // The write honours cancellation, so a cancel partway leaves earlier assets' files
            // rewritten while the manifest is not rewritten.
            await File.WriteAllTextAsync(filePath, geoJson, cancellationToken);
            LogNetworkOverlayDiagnostic(
                "cache-write-asset",
                new
                {
                    requestId = request.RequestId,
                    viewerContext = request.ViewerContext,
                    projectFolder = request.ProjectFolder,
                    assetId = definition.Id,
                    assetLabel = definition.Label,
                    geometryKind = definition.GeometryKind,
                    minLon = -180,
                    minLat = -85,
                    maxLon = 180,
                    maxLat = 85,
                    zoom = 18,
                    cachePath = filePath,
                    cacheLength = geoJson.Length,
                    cacheFeatureCount = TryReadFeatureCount(geoJson),
                    cacheBounds = TryReadGeoJsonBounds(geoJson),
                    cacheEmpty = IsEmptyFeatureCollection(geoJson),
                    assetSourceIdentity = sourceIdentities.TryGetValue(definition.Id, out var identity)
                        ? BuildManifestSourceIdentity(identity)
                        : null
                });
            ReportAssetComplete(request, "Building network cache", definition, definitionIndex, definitionsToExport.Count);
        }

        // The manifest lists the exported assets plus, when the old manifest matches version and
        // signature, earlier assets that are still defined and whose file exists.
        var manifestAssetDefinitions = ResolveExportManifestDefinitions(
            manifestPath,
            exportFolder,
            definitionsToExport,
            manifestDefinitions,
            signature);
        // Identities from a matching old manifest are kept for assets not exported in this run, so
        // a partial rebuild does not erase them.
        var existingManifestSourceIdentities = ReadExportManifestSourceIdentities(manifestPath, signature);
        // The Where keeps only assets whose file exists. For each one, an identity from this run
        // wins, a key present with a null value writes null, and otherwise the identity from the
        // old manifest is copied over.
        var manifest = new
        {
            format = "aquaview-dashboard-network-export",
            version = ExportCacheVersion,
            generatedUtc = DateTime.UtcNow,
            signature,
            assets = manifestAssetDefinitions
                .Where(definition => File.Exists(GetAssetGeoJsonPath(exportFolder, definition.Id)))
                .Select(definition => new
                {
                    id = definition.Id,
                    fileName = Path.GetFileName(GetAssetGeoJsonPath(exportFolder, definition.Id)),
                    label = definition.Label,
                    geometry = definition.GeometryKind,
                    sourceIdentity = sourceIdentities.TryGetValue(definition.Id, out var sourceIdentity)
                        ? BuildManifestSourceIdentity(sourceIdentity)
                        : existingManifestSourceIdentities.TryGetValue(definition.Id, out var existingIdentity)
                            ? existingIdentity
                            : null
                })
                .ToArray()
        };

        // Written last and indented; ValidateExportCache checks its version, signature and the
        // stored cache key of each asset.
        await File.WriteAllTextAsync(manifestPath, JsonConvert.SerializeObject(manifest, Formatting.Indented), cancellationToken);
    }

    /// <summary>
    /// Returns manifest definitions in their fixed order, filtered to the exported IDs plus
    /// carried-over ones. Example: exporting "water-pipe" when a matching old manifest lists
    /// hydrant and tank, and only the hydrant file exists, yields hydrant then pipe.
    /// </summary>
    private static IReadOnlyList<AssetDefinition> ResolveExportManifestDefinitions(
        string manifestPath,
        string exportFolder,
        IReadOnlyList<AssetDefinition> definitionsToExport,
        IReadOnlyList<AssetDefinition> manifestDefinitions,
        string signature)
    {
        var manifestDefinitionById = manifestDefinitions.ToDictionary(
            definition => definition.Id,
            StringComparer.OrdinalIgnoreCase);
        var assetIds = new HashSet<string>(
            definitionsToExport.Select(definition => definition.Id),
            StringComparer.OrdinalIgnoreCase);
        if (ExportManifestSignatureMatches(manifestPath, signature))
        {
            foreach (var existingAssetId in ReadExportManifestAssetIds(manifestPath))
            {
                if (manifestDefinitionById.ContainsKey(existingAssetId) &&
                    File.Exists(GetAssetGeoJsonPath(exportFolder, existingAssetId)))
                {
                    assetIds.Add(existingAssetId);
                }
            }
        }

        return manifestDefinitions
            .Where(definition => assetIds.Contains(definition.Id))
            .ToArray();
    }

    /// <summary>
    /// False when the manifest is missing, unreadable, of another version or of another signature.
    /// The comparison is ordinal, so any change in the serialized mapping counts.
    /// </summary>
    private static bool ExportManifestSignatureMatches(string manifestPath, string signature)
    {
        if (!File.Exists(manifestPath))
        {
            return false;
        }

        try
        {
            var manifestObj = JObject.Parse(File.ReadAllText(manifestPath));
            return (int?)manifestObj["version"] == ExportCacheVersion &&
                   string.Equals((string?)manifestObj["signature"], signature, StringComparison.Ordinal);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Reads the non-blank string IDs from the manifest's assets array; a missing file, a missing
    /// array or a parse error gives an empty list.
    /// </summary>
    private static IReadOnlyList<string> ReadExportManifestAssetIds(string manifestPath)
    {
        if (!File.Exists(manifestPath))
        {
            return Array.Empty<string>();
        }

        try
        {
            var manifestObj = JObject.Parse(File.ReadAllText(manifestPath));
            var assets = manifestObj["assets"] as JArray;
            return assets == null
                ? Array.Empty<string>()
                : assets.OfType<JObject>()
                    .Select(asset => (string?)asset["id"])
                    .OfType<string>()
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .ToArray();
        }
        catch
        {
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Checks run in order and the first failure wins: manifest present, version equal, signature
    /// equal, then per requested asset: identity known, manifest entry, file present, stored cache
    /// key equal. Per-asset failures name only that asset. A parse error, or duplicate manifest IDs
    /// making ToDictionary throw, reports invalid-manifest.
    /// </summary>
    private static ExportCacheValidation ValidateExportCache(
        string manifestPath,
        string exportFolder,
        IReadOnlyList<AssetDefinition> definitions,
        string signature,
        IReadOnlyDictionary<string, NetworkGeometrySourceIdentity?> sourceIdentities)
    {
        var definitionIds = definitions.Select(definition => definition.Id).ToArray();
        if (!File.Exists(manifestPath))
        {
            return new(false, "missing-manifest", definitionIds);
        }

        try
        {
            var manifestObj = JObject.Parse(File.ReadAllText(manifestPath));
            var manifestVersion = (int?)manifestObj["version"];
            if (manifestVersion != ExportCacheVersion)
            {
                // A missing version casts to null, and null < 10 is false in C#, so it is reported
                // as version-mismatch, not legacy-version.
                return new(
                    false,
                    manifestVersion < ExportCacheVersion ? "legacy-version" : "version-mismatch",
                    definitionIds);
            }

            if (!string.Equals((string?)manifestObj["signature"], signature, StringComparison.Ordinal))
            {
                return new(false, "mapping-signature-mismatch", definitionIds);
            }

            var assets = manifestObj["assets"] as JArray;
            var manifestAssets = assets == null
                ? new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase)
                : assets.OfType<JObject>()
                    .Where(asset => !string.IsNullOrWhiteSpace((string?)asset["id"]))
                    .ToDictionary(
                        asset => (string?)asset["id"]!,
                        asset => asset,
                        StringComparer.OrdinalIgnoreCase);

            foreach (var definition in definitions)
            {
                if (!sourceIdentities.TryGetValue(definition.Id, out var sourceIdentity) || sourceIdentity == null)
                {
                    return new(false, "source-identity-unavailable", [definition.Id]);
                }

                if (!manifestAssets.TryGetValue(definition.Id, out var manifestAsset))
                {
                    return new(false, "missing-manifest-asset", [definition.Id]);
                }

                if (!File.Exists(GetAssetGeoJsonPath(exportFolder, definition.Id)))
                {
                    return new(false, "missing-asset-file", [definition.Id]);
                }

                // Only the stored cacheKey is compared here. A missing sourceIdentity gives null,
                // which fails unless the current key is also null.
                var manifestCacheKey = (string?)manifestAsset["sourceIdentity"]?["cacheKey"];
                if (!string.Equals(manifestCacheKey, sourceIdentity.CacheKey, StringComparison.Ordinal))
                {
                    return new(false, "source-identity-mismatch", [definition.Id]);
                }
            }

            return new(true, "current", definitionIds);
        }
        catch
        {
            return new(false, "invalid-manifest", definitionIds);
        }
    }

    /// <summary>
    /// Both identities must be present, with ordinally equal cache keys; two nulls do not match.
    /// </summary>
    private static bool SourceIdentityMatches(
        NetworkGeometrySourceIdentity? left,
        NetworkGeometrySourceIdentity? right)
    {
        return left != null &&
               right != null &&
               string.Equals(left.CacheKey, right.CacheKey, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns null for a null identity; otherwise copies its properties into an anonymous object
    /// that is serialized into log lines and manifest entries.
    /// </summary>
    private static object? BuildManifestSourceIdentity(NetworkGeometrySourceIdentity? identity)
    {
        return identity == null
            ? null
            : new
            {
                identity.Provider,
                identity.SourcePath,
                identity.SourceName,
                identity.Fingerprint,
                identity.SourceModifiedUtc,
                identity.SourceBytes,
                identity.SourceFileCount,
                identity.CacheKey
            };
    }

    /// <summary>
    /// Only reads a manifest that matches version and signature, so identities from a stale
    /// manifest are never carried forward. Null identity tokens are skipped, the rest are
    /// deep-cloned away from the parsed document, and a parse error keeps whatever was collected so
    /// far.
    /// </summary>
    private static Dictionary<string, JToken> ReadExportManifestSourceIdentities(string manifestPath, string signature)
    {
        var result = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        if (!ExportManifestSignatureMatches(manifestPath, signature))
        {
            return result;
        }

        try
        {
            var manifestObj = JObject.Parse(File.ReadAllText(manifestPath));
            if (manifestObj["assets"] is not JArray assets)
            {
                return result;
            }

            foreach (var asset in assets.OfType<JObject>())
            {
                var assetId = (string?)asset["id"];
                var sourceIdentity = asset["sourceIdentity"];
                if (!string.IsNullOrWhiteSpace(assetId) && sourceIdentity != null && sourceIdentity.Type != JTokenType.Null)
                {
                    result[assetId] = sourceIdentity.DeepClone();
                }
            }
        }
        catch
        {
        }

        return result;
    }

    /// <summary>
    /// Called at each file-cache fallback and rebuild, so live reads after it start from an empty
    /// viewport cache.
    /// </summary>
    private void ClearViewportCache()
    {
        lock (_cacheLock)
        {
            _viewportCache.Clear();
        }
    }

    /// <summary>
    /// Serializes the asset type and, for each definition, every mapped field name, plus the
    /// isolation layer and clause for the system valve type. Any difference in this text
    /// invalidates the manifest as mapping-signature-mismatch.
    /// </summary>
    private static string BuildExportSignature(AssetRegInfo regInfo, IReadOnlyList<AssetDefinition> definitions)
    {
        var payload = new
        {
            assetType = regInfo.IsWater() ? "water" : "sewer",
            assets = definitions.Select(definition =>
            {
                var mapping = regInfo.LayerMappingInfo(definition.AssetType);
                return new
                {
                    definition.Id,
                    definition.AssetType,
                    layer = mapping?.LayerName,
                    idField = mapping?.IDField,
                    fromIdField = mapping?.FromIDField,
                    toIdField = mapping?.ToIDField,
                    sizeField = mapping?.SizeField,
                    lengthField = mapping?.LengthField,
                    installYearField = mapping?.InstallYearField,
                    materialField = mapping?.MaterialField,
                    depthField = mapping?.DepthField,
                    isolationLayer = definition.AssetType == (int)WaterAssetType.SYSTEMVALVE ? regInfo.IsolationValveLayer : null,
                    isolationWhere = definition.AssetType == (int)WaterAssetType.SYSTEMVALVE ? regInfo.IsolationValveWhereClause : null
                };
            }).ToArray()
        };

        return JsonConvert.SerializeObject(payload, Formatting.None);
    }

    /// <summary>
    /// Uses the request's folder when given and the project service's folder otherwise; with
    /// neither, it returns an empty string, which turns off the file cache. "dashboard" in any case
    /// gets its own subfolder, every other context shares the default one, and both end in
    /// "network".
    /// </summary>
    private static string ResolveNetworkCacheFolder(string? viewerContext, string? requestProjectFolder)
    {
        var projectFolder = string.IsNullOrWhiteSpace(requestProjectFolder)
            ? ProjectService.GetInstance()?.GetProjectFolder(false)
            : requestProjectFolder;
        var isDashboardContext = string.Equals(viewerContext, "dashboard", StringComparison.OrdinalIgnoreCase);
        return string.IsNullOrWhiteSpace(projectFolder)
            ? string.Empty
            : Path.Combine(projectFolder, ".aquaview", isDashboardContext ? "dashboard" : "floodviewer", "network");
    }

    /// <summary>
    /// Example: "sewer-m_h" stays "sewer-m_h.geojson", while an ID containing a space or a dot has
    /// that character replaced by "-".
    /// </summary>
    private static string GetAssetGeoJsonPath(string exportFolder, string assetId)
    {
        var safeId = new string(assetId.Select(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' ? ch : '-').ToArray());
        return Path.Combine(exportFolder, safeId + ".geojson");
    }

    /// <summary>
    /// There is one manifest per cache folder, so each viewer context keeps its own.
    /// </summary>
    private static string GetManifestPath(string exportFolder)
    {
        return Path.Combine(exportFolder, "network-manifest.json");
    }

    /// <summary>
    /// Returns a JSON payload containing an empty GeoJSON FeatureCollection.
    /// </summary>
    private static string EmptyFeatureCollection()
        => "{\"type\":\"FeatureCollection\",\"features\":[]}";

    /// <summary>
    /// Only blank text or the exact compact string from EmptyFeatureCollection counts as empty; the
    /// same collection written with other spacing counts as non-empty and would be cached.
    /// </summary>
    private static bool IsEmptyFeatureCollection(string? geoJson)
    {
        if (string.IsNullOrWhiteSpace(geoJson))
        {
            return true;
        }

        return string.Equals(geoJson, EmptyFeatureCollection(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns 0 for blank text, and null when there is no features array or the text does not
    /// parse.
    /// </summary>
    private static int? TryReadFeatureCount(string geoJson)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(geoJson))
            {
                return 0;
            }

            var root = JObject.Parse(geoJson);
            return root["features"] is JArray features ? features.Count : (int?)null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Scans every feature's coordinates at any depth. Example: points [1, 2] and [3, -1] give
    /// bounds (1, -1, 3, 2). With no finite position the bounds stay infinite, and null is
    /// returned.
    /// </summary>
    private static NetworkGeoJsonBounds? TryReadGeoJsonBounds(string geoJson)
    {
        try
        {
            var root = JObject.Parse(geoJson);
            if (root["features"] is not JArray features)
            {
                return null;
            }

            var minLon = double.PositiveInfinity;
            var minLat = double.PositiveInfinity;
            var maxLon = double.NegativeInfinity;
            var maxLat = double.NegativeInfinity;
            foreach (var feature in features.OfType<JObject>())
            {
                ExpandCoordinateBounds(
                    feature["geometry"]?["coordinates"],
                    ref minLon,
                    ref minLat,
                    ref maxLon,
                    ref maxLat);
            }

            return double.IsFinite(minLon) && double.IsFinite(minLat) && double.IsFinite(maxLon) && double.IsFinite(maxLat)
                ? new NetworkGeoJsonBounds(minLon, minLat, maxLon, maxLat)
                : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// With no resolvable project folder, the event goes to debug output. Otherwise one JSON line
    /// holding UTC time, event name and details is appended to the context's log file. Every error
    /// inside is swallowed, so logging does not interrupt a load.
    /// </summary>
    private static void LogNetworkOverlayDiagnostic(string eventName, object details)
    {
        try
        {
            var path = ResolveNetworkDiagnosticLogPath(details);
            if (string.IsNullOrWhiteSpace(path))
            {
                Debug.WriteLine($"[AquaView Network] {eventName}: {JsonConvert.SerializeObject(details)}");
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var line = JsonConvert.SerializeObject(new
            {
                utc = DateTime.UtcNow,
                @event = eventName,
                details
            });
            File.AppendAllText(path, line + Environment.NewLine);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reads the project folder and viewer context from the details object by reflection, since
    /// callers pass anonymous objects. Both the folder and the file name depend on whether the
    /// context is "dashboard".
    /// </summary>
    private static string? ResolveNetworkDiagnosticLogPath(object details)
    {
        var projectFolder = TryReadProjectFolder(details);
        if (string.IsNullOrWhiteSpace(projectFolder))
        {
            projectFolder = ProjectService.GetInstance()?.GetProjectFolder(false);
        }

        if (string.IsNullOrWhiteSpace(projectFolder))
        {
            return null;
        }

        var viewerContext = TryReadViewerContext(details);
        var isDashboardContext = string.Equals(viewerContext, "dashboard", StringComparison.OrdinalIgnoreCase);
        var aquaViewDir = Path.Combine(projectFolder, ".aquaview", isDashboardContext ? "dashboard" : "floodviewer");
        var fileName = isDashboardContext ? "aquaview-dashboard-network.log" : "aquaview-floodviewer-network.log";
        return Path.Combine(aquaViewDir, fileName);
    }

    /// <summary>
    /// Accepts either casing of the property name; the anonymous objects in this class use
    /// "viewerContext". A missing property or any error gives an empty string, which selects the
    /// default context.
    /// </summary>
    private static string TryReadViewerContext(object details)
    {
        try
        {
            var property = details.GetType().GetProperty("ViewerContext")
                ?? details.GetType().GetProperty("viewerContext");
            return property?.GetValue(details)?.ToString() ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Same lookup for the project folder; an empty result makes the caller fall back to the
    /// project service.
    /// </summary>
    private static string TryReadProjectFolder(object details)
    {
        try
        {
            var property = details.GetType().GetProperty("ProjectFolder")
                ?? details.GetType().GetProperty("projectFolder");
            return property?.GetValue(details)?.ToString() ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Outcome of ValidateExportCache: whether the cache is current, the reason string the caller
    /// maps to events, and the asset IDs to log.
    /// </summary>
    private sealed record ExportCacheValidation(bool IsCurrent, string Reason, IReadOnlyList<string> AssetIds);

    /// <summary>
    /// Bounds used only in cache diagnostics.
    /// </summary>
    private sealed record NetworkGeoJsonBounds(double MinLon, double MinLat, double MaxLon, double MaxLat);

    /// <summary>
    /// Minimal IProgress&lt;T&gt; whose Report runs the callback synchronously.
    /// </summary>
    private sealed class InlineProgress<T> : IProgress<T>
    {
        private readonly Action<T> _report;

        public InlineProgress(Action<T> report)
        {
            _report = report ?? throw new ArgumentNullException(nameof(report));
        }

        public void Report(T value)
        {
            _report(value);
        }
    }

    /// <summary>
    /// Fixed definition lists in order: six water types or eleven sewer types, chosen by IsWater().
    /// This order drives result order, manifest order and the standalone export.
    /// </summary>
    private static List<AssetDefinition> GetAssetDefinitions(AssetRegInfo regInfo)
    {
        if (regInfo.IsWater())
        {
            return new List<AssetDefinition>
            {
                CreateWaterDefinition(WaterAssetType.TANK, "point"),
                CreateWaterDefinition(WaterAssetType.PRESSUREREDUCINGVALVE, "point"),
                CreateWaterDefinition(WaterAssetType.HYDRANT, "point"),
                CreateWaterDefinition(WaterAssetType.PIPE, "line"),
                CreateWaterDefinition(WaterAssetType.SYSTEMVALVE, "point"),
                CreateWaterDefinition(WaterAssetType.FLOODINGFIXTURE, "line")
            };
        }

        // The sewer pipe entry comes from CreateSewerPipeDefinition, whose asset type depends on
        // the registration info.
        return new List<AssetDefinition>
        {
            CreateSewerDefinition(SewerAssetType.M_H, "point"),
            CreateSewerDefinition(SewerAssetType.Wet_Well, "point"),
            CreateSewerDefinition(SewerAssetType.Pump_Station, "point"),
            CreateSewerDefinition(SewerAssetType.Lift_Station, "point"),
            CreateSewerDefinition(SewerAssetType.CSO_Regulator, "line"),
            CreateSewerDefinition(SewerAssetType.TP_Regulator, "line"),
            CreateSewerDefinition(SewerAssetType.Outfall, "line"),
            CreateSewerDefinition(SewerAssetType.Storage, "line"),
            CreateSewerPipeDefinition(regInfo),
            CreateSewerDefinition(SewerAssetType.Storage_Polygon, "polygon"),
            CreateSewerDefinition(SewerAssetType.Inlets, "point")
        };
    }

    /// <summary>
    /// The ID is "water-" plus the lower-case enum name (PIPE gives "water-pipe"), and the label is
    /// the enum name unchanged.
    /// </summary>
    private static AssetDefinition CreateWaterDefinition(WaterAssetType type, string geometryKind)
    {
        return new AssetDefinition
        {
            Id = "water-" + type.ToString().ToLowerInvariant(),
            AssetType = (int)type,
            Label = type.ToString(),
            GeometryKind = geometryKind
        };
    }

    /// <summary>
    /// The ID is "sewer-" plus the lower-case enum name, so M_H gives "sewer-m_h".
    /// </summary>
    private static AssetDefinition CreateSewerDefinition(SewerAssetType type, string geometryKind)
    {
        return new AssetDefinition
        {
            Id = "sewer-" + type.ToString().ToLowerInvariant(),
            AssetType = (int)type,
            Label = type == SewerAssetType.Pipes ? "Conduit" : type.ToString(),
            GeometryKind = geometryKind
        };
    }

    /// <summary>
    /// The ID and label are fixed while the asset type comes from GetPipeAssetType, so the mapping
    /// lookup follows the configured pipe type.
    /// </summary>
    private static AssetDefinition CreateSewerPipeDefinition(AssetRegInfo regInfo)
    {
        var assetType = regInfo.GetPipeAssetType();
        return new AssetDefinition
        {
            Id = "sewer-conduit",
            AssetType = assetType,
            Label = "Conduit",
            GeometryKind = "line"
        };
    }

    /// <summary>
    /// An array whose first two items are numbers is one position: its longitude and latitude widen
    /// the bounds, further values are ignored, and a non-finite pair is skipped. Any other array is
    /// searched item by item, covering nested rings and multi-geometries.
    /// </summary>
    private static void ExpandCoordinateBounds(
        JToken? token,
        ref double minLon,
        ref double minLat,
        ref double maxLon,
        ref double maxLat)
    {
        if (token is not JArray values || values.Count == 0)
        {
            return;
        }

        if (values.Count >= 2 &&
            values[0].Type is JTokenType.Float or JTokenType.Integer &&
            values[1].Type is JTokenType.Float or JTokenType.Integer)
        {
            var lon = (double)values[0];
            var lat = (double)values[1];
            if (double.IsFinite(lon) && double.IsFinite(lat))
            {
                minLon = Math.Min(minLon, lon);
                minLat = Math.Min(minLat, lat);
                maxLon = Math.Max(maxLon, lon);
                maxLat = Math.Max(maxLat, lat);
            }

            return;
        }

        foreach (var value in values)
        {
            ExpandCoordinateBounds(value, ref minLon, ref minLat, ref maxLon, ref maxLat);
        }
    }

    /// <summary>
    /// Describes one overlay layer. Id is the case-insensitive key for enabled sets, cache keys,
    /// file names and manifest entries.
    /// </summary>
    private sealed class AssetDefinition
    {
        public string Id { get; init; } = string.Empty;

        public int AssetType { get; init; }

        public string Label { get; init; } = string.Empty;

        public string GeometryKind { get; init; } = string.Empty;
    }

    /// <summary>
    /// Represents a request to map network overlay.
    /// </summary>
    /// <remarks>
    /// Parameters
    /// - <c>RequestId</c>: Request identifier.
    /// - <c>MinLon</c>: Viewable minimal longitude.
    /// - <c>MinLat</c>: Viewable minimal latitude.
    /// - <c>MaxLon</c>: Viewable maximal longitude.
    /// - <c>MaxLat</c>: Viewable maximal latitude.
    /// - <c>Zoom</c>: Current map zoom.
    /// - <c>ViewerContext</c>: The requested viewer context, like <c>floodviewer</c> and <c>dashboard</c>.
    /// - <c>ProjectFolder</c>: Project folder used for the network cache.
    /// - <c>ForceRefreshCache</c>: True to clear the viewport cache and rebuild the network cache before reading geometry.
    /// - <c>EnabledAssetIds</c>: The enabled asset IDs.
    /// - <c>Progress</c>: The optional progress sink.
    /// </remarks>
    public sealed class Request
    {
        public int RequestId { get; init; }

        public double MinLon { get; init; }

        public double MinLat { get; init; }

        public double MaxLon { get; init; }

        public double MaxLat { get; init; }

        public double Zoom { get; init; }

        /// <summary>
        /// The default is empty, which makes LoadVisibleAssetsAsync return no results and also save
        /// an empty enabled list.
        /// </summary>
        public IReadOnlyList<string> EnabledAssetIds { get; init; } = Array.Empty<string>();

        /// <summary>
        /// Only "dashboard" in any case selects the dashboard cache folder and log; every other
        /// value uses the default ones.
        /// </summary>
        public string ViewerContext { get; init; } = "floodviewer";

        public string? ProjectFolder { get; init; }

        /// <summary>
        /// Clears the viewport cache and forces a file-cache rebuild in LoadVisibleAssetsAsync; the
        /// other public methods ignore it.
        /// </summary>
        public bool ForceRefreshCache { get; init; }

        /// <summary>
        /// When null, no progress object reaches the geometry source and completion reports are
        /// skipped.
        /// </summary>
        public IProgress<NetworkOverlayProgress>? Progress { get; init; }
    }
}
