/*
 * Serves network asset geometry as JSON for a map overlay, choosing water or sewer asset
 * definitions from the current asset registration. A request for visible assets first tries a
 * per-project disk cache: one whole-layer GeoJSON file per asset, plus a manifest whose signature
 * records the layer mappings and the source folders' write times. If no cache folder can be
 * resolved, or that path throws, it falls back to live viewport reads through the injected
 * geometry source. Those live reads are memoized in a dictionary that all calls share under a
 * lock. The user's enabled asset ids are saved on the registration object and reused by the config
 * and export payloads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AssetService = CyneTra.Application.AssetService;
using ProjectService = CyneTra.Application.ProjectService;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Holds one geometry source and one in-memory viewport cache per instance, so callers that
    /// share an instance also share cached GeoJSON between requests.
    /// </summary>
    public sealed class NetworkOverlayLoader
    {
        /// <summary>
        /// Upper bound on the in-memory cache; reaching it empties the whole dictionary rather than
        /// evicting single entries.
        /// </summary>
        private const int MaxViewportCacheEntries = 160;
        /// <summary>
        /// Written into every manifest and compared on read, so a manifest carrying any other
        /// version number is treated as stale and its files are re-exported.
        /// </summary>
        private const int ExportCacheVersion = 8;
        /// <summary>
        /// Performs every geometry read, both the live viewport reads and the whole-layer exports
        /// that fill the disk cache.
        /// </summary>
        private readonly INetworkGeometrySource _geometrySource;
        /// <summary>
        /// Guards every access to _viewportCache, because concurrent LoadVisibleAssetsAsync calls
        /// read and write it from different continuations.
        /// </summary>
        private readonly object _cacheLock = new();
        /// <summary>
        /// Maps a key built by BuildCacheKey (asset id, rounded bounds, floored zoom) to the raw
        /// GeoJSON text returned for that viewport.
        /// </summary>
        private readonly Dictionary<string, string> _viewportCache = new();

        /// <summary>
        /// Uses a default geometry source when none is supplied.
        /// </summary>
        public NetworkOverlayLoader()
            : this(new ArcGisNetworkGeometrySource())
        {
        }

        /// <summary>
        /// Rejects a null source up front, so later reads never need a null check.
        /// </summary>
        public NetworkOverlayLoader(INetworkGeometrySource geometrySource)
        {
            _geometrySource = geometrySource ?? throw new ArgumentNullException(nameof(geometrySource));
        }

        /// <summary>
        /// Builds the overlay's startup configuration. It lists every definition for the current
        /// regime, and each one is flagged enabled when it is in the saved selection, or when
        /// nothing has been saved yet.
        /// </summary>
        public string GetConfigJson()
        {
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            var definitions = GetAssetDefinitions(regInfo);
            var enabledSet = GetEnabledAssetIds(regInfo, definitions);
            var payload = new
            {
                regime = regInfo.IsWater() ? "water" : "sewer",
                assets = definitions.Select(def => new
                {
                    id = def.Id,
                    label = def.Label,
                    geometryKind = def.GeometryKind,
                    enabled = enabledSet.Contains(def.Id)
                }).ToArray()
            };

            return JsonConvert.SerializeObject(payload);
        }

        /// <summary>
        /// Returns a JSON object that echoes the request id and holds one entry per requested
        /// asset, with geoJson embedded as a string. The disk cache is tried first. Only when that
        /// returns null or whitespace does it fall back to per-asset live reads, served from the
        /// memory cache where possible.
        /// </summary>
        public async Task<string> LoadVisibleAssetsAsync(Request request, CancellationToken cancellationToken)
        {
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            // Keeps the regime's definition order but only the ids the request enabled, matched
            // case-insensitively; ids that match no definition are silently dropped.
            var definitions = GetAssetDefinitions(regInfo)
                .Where(def => request.EnabledAssetIds.Contains(def.Id, StringComparer.OrdinalIgnoreCase))
                .ToArray();
            // Saved before the empty check, so turning every asset off is persisted as an explicit
            // empty selection.
            SaveEnabledAssetIds(regInfo, request.EnabledAssetIds);

            // Nothing enabled means no reads at all; the response still echoes the request id so
            // the caller can match it.
            if (definitions.Length == 0)
            {
                return JsonConvert.SerializeObject(new { requestId = request.RequestId, assets = Array.Empty<object>() });
            }

            // A forced refresh empties the memory cache here, and the same flag also makes the
            // disk cache re-export every requested asset.
            if (request.ForceRefreshCache)
            {
                lock (_cacheLock)
                {
                    _viewportCache.Clear();
                }
            }

            // Returns null when no project folder resolves or when anything in the cache path
            // throws; both cases fall through to the live loop below.
            var cachedResponse = await TryLoadVisibleAssetsFromDashboardCacheAsync(regInfo, definitions, request, cancellationToken);
            if (!string.IsNullOrWhiteSpace(cachedResponse))
            {
                return cachedResponse;
            }

            var sw = Stopwatch.StartNew();
            var results = new List<object>(definitions.Length);

            // Each asset is read in turn; a failure on one asset yields an empty collection for
            // that asset instead of failing the whole response.
            foreach (var definition in definitions)
            {
                // Once cancellation is seen, the remaining assets are left out of the response
                // entirely rather than returned as empty payloads.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Coordinates rounded to four decimals and zoom floored, e.g. MinLon -122.419416
                // becomes "-122.4194" and zoom 14.7 becomes "14", so small pans or fractional
                // zooms reuse an entry.
                var cacheKey = BuildCacheKey(definition.Id, request);
                var geoJson = EmptyFeatureCollection();

                try
                {
                    // The continue inside the lock skips the live read; the lock is released when
                    // control leaves the block.
                    lock (_cacheLock)
                    {
                        if (_viewportCache.TryGetValue(cacheKey, out var cachedGeoJson))
                        {
                            geoJson = cachedGeoJson;
                            results.Add(new
                            {
                                id = definition.Id,
                                label = definition.Label,
                                geometryKind = definition.GeometryKind,
                                geoJson
                            });
                            continue;
                        }
                    }

                    // The read runs outside the lock, so two concurrent requests for the same key
                    // may both read and the later write wins.
                    geoJson = await _geometrySource.ReadGeoJsonAsync(
                        BuildGeometryRequest(definition, request, regInfo),
                        cancellationToken);

                    // Only non-empty results are cached, so an empty read is retried on the next
                    // request. Emptiness here means an exact match to EmptyFeatureCollection or
                    // blank text.
                    if (!IsEmptyFeatureCollection(geoJson))
                    {
                        lock (_cacheLock)
                        {
                            // With 160 entries stored, the next new entry first wipes all of them,
                            // so the cache never holds more than 160.
                            if (_viewportCache.Count >= MaxViewportCacheEntries)
                            {
                                _viewportCache.Clear();
                            }

                            _viewportCache[cacheKey] = geoJson;
                        }
                    }

                    results.Add(new
                    {
                        id = definition.Id,
                        label = definition.Label,
                        geometryKind = definition.GeometryKind,
                        geoJson
                    });
                }
                catch (OperationCanceledException)
                {
                    // The canceled asset still gets an entry with an empty collection; if the
                    // token itself is canceled, the next iteration's check then stops the loop.
                    Debug.WriteLine($"[AquaView Dashboard] Network overlay asset '{definition.Id}' canceled; using empty payload.");
                    geoJson = EmptyFeatureCollection();
                    results.Add(new
                    {
                        id = definition.Id,
                        label = definition.Label,
                        geometryKind = definition.GeometryKind,
                        geoJson
                    });
                    continue;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged to debug output only and replaced with an empty
                    // collection, so the response keeps one entry per processed asset.
                    Debug.WriteLine($"[AquaView Dashboard] Network overlay asset '{definition.Id}' failed; using empty payload. {ex.Message}");
                    geoJson = EmptyFeatureCollection();
                    results.Add(new
                    {
                        id = definition.Id,
                        label = definition.Label,
                        geometryKind = definition.GeometryKind,
                        geoJson
                    });
                }
            }

            sw.Stop();
            // Elapsed time covers only the live-read loop, not the disk-cache attempt that ran
            // before it.
            Debug.WriteLine($"[FloodViewer Perf] Network overlay request {request.RequestId} {sw.ElapsedMilliseconds} ms, assets={definitions.Length}, zoom={request.Zoom:F1}");
            return JsonConvert.SerializeObject(new
            {
                requestId = request.RequestId,
                assets = results
            });
        }

        /// <summary>
        /// Builds a standalone export of every regime asset, not just the enabled ones, each with
        /// its enabled flag. Unlike the overlay response, geoJson is embedded as parsed JSON rather
        /// than as a string. Missing bounds default to the whole world clipped at ±85 latitude.
        /// Cancellation propagates to the caller instead of producing partial output.
        /// </summary>
        public async Task<string> BuildStandaloneAssetExportJsonAsync(double? minLon, double? minLat, double? maxLon, double? maxLat, CancellationToken cancellationToken)
        {
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            var definitions = GetAssetDefinitions(regInfo).ToArray();
            var enabledSet = GetEnabledAssetIds(regInfo, definitions);
            if (definitions.Length == 0)
            {
                return JsonConvert.SerializeObject(new { assets = Array.Empty<object>() });
            }

            var assets = new List<object>(definitions.Length);
            foreach (var definition in definitions)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string geoJson;
                try
                {
                    // Zoom is fixed at 18, which also keeps BuildSystemValveViewportWhereClause
                    // from adding its low-zoom filter to valve reads. ViewerContext keeps the
                    // Request default.
                    geoJson = await _geometrySource.ReadGeoJsonAsync(
                        BuildGeometryRequest(
                            definition,
                            new Request
                            {
                                MinLon = minLon ?? -180,
                                MinLat = minLat ?? -85,
                                MaxLon = maxLon ?? 180,
                                MaxLat = maxLat ?? 85,
                                Zoom = 18
                            },
                            regInfo),
                        cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so the export aborts as a whole; the general catch below would
                    // otherwise turn cancellation into an empty asset.
                    throw;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[AquaView Dashboard] Standalone network export failed for '{definition.Id}': {ex.Message}");
                    geoJson = EmptyFeatureCollection();
                }

                // Deserializing turns the text into a JSON token so it nests as an object. If the
                // text deserializes to null, for example when it is empty, the empty collection is
                // parsed instead.
                assets.Add(new
                {
                    id = definition.Id,
                    label = definition.Label,
                    geometryKind = definition.GeometryKind,
                    enabled = enabledSet.Contains(definition.Id),
                    geoJson = JsonConvert.DeserializeObject(geoJson) ?? JsonConvert.DeserializeObject(EmptyFeatureCollection())
                });
            }

            var payload = new
            {
                format = "aquaview-network-data",
                version = 1,
                exportedAtUtc = DateTime.UtcNow,
                regime = regInfo.IsWater() ? "water" : "sewer",
                assets
            };

            return JsonConvert.SerializeObject(payload);
        }

        /// <summary>
        /// Mutates regInfo by creating the overlay info when absent. The set compares
        /// case-insensitively to match the ids sent by callers.
        /// </summary>
        private static HashSet<string> GetEnabledAssetIds(AssetRegInfo regInfo, IReadOnlyList<AssetDefinition> definitions)
        {
            regInfo.FloodViewerNetworkOverlayInfo ??= new FloodViewerNetworkOverlayInfo();
            if (!regInfo.FloodViewerNetworkOverlayInfo.HasSavedEnabledAssetIds)
            {
                // No saved selection yet means every asset counts as enabled, which is what a
                // first run shows.
                return new HashSet<string>(definitions.Select(definition => definition.Id), StringComparer.OrdinalIgnoreCase);
            }

            return new HashSet<string>(
                regInfo.FloodViewerNetworkOverlayInfo.EnabledAssetIds ?? new List<string>(),
                StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Persists the selection on the in-memory registration object. Blank ids are dropped and
        /// duplicates differing only by case collapse to the first spelling, so ["A","a"," "] saves
        /// as ["A"].
        /// </summary>
        private static void SaveEnabledAssetIds(AssetRegInfo regInfo, IEnumerable<string> enabledIds)
        {
            regInfo.FloodViewerNetworkOverlayInfo ??= new FloodViewerNetworkOverlayInfo();
            // Setting the flag separates "user enabled nothing" (empty list, flag true) from
            // "never saved" (flag false), which GetEnabledAssetIds treats as all enabled.
            regInfo.FloodViewerNetworkOverlayInfo.HasSavedEnabledAssetIds = true;
            regInfo.FloodViewerNetworkOverlayInfo.EnabledAssetIds = enabledIds
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Joins id, four rounded bounds and floored zoom with "|", using invariant culture so the
        /// decimal separator is always "." whatever the machine locale. Example:
        /// "water-pipe|-1.2346|50.0000|0.5000|51.0000|14".
        /// </summary>
        private static string BuildCacheKey(string assetId, Request request)
        {
            var cacheKey = string.Join("|",
                assetId,
                Math.Round(request.MinLon, 4).ToString("F4", CultureInfo.InvariantCulture),
                Math.Round(request.MinLat, 4).ToString("F4", CultureInfo.InvariantCulture),
                Math.Round(request.MaxLon, 4).ToString("F4", CultureInfo.InvariantCulture),
                Math.Round(request.MaxLat, 4).ToString("F4", CultureInfo.InvariantCulture),
                Math.Floor(request.Zoom).ToString(CultureInfo.InvariantCulture));
            return cacheKey;
        }

        /// <summary>
        /// Turns a definition and a viewport into a source request, taking layer, path and field
        /// names from the registration's layer mapping. Missing mapping values become empty
        /// strings, and a blank feature class name falls back to the regime's default name.
        /// </summary>
        private static NetworkGeometryRequest BuildGeometryRequest(
            AssetDefinition definition,
            Request request,
            AssetRegInfo regInfo)
        {
            var layerMappingInfo = regInfo.LayerMappingInfo(definition.AssetType);
            var layerName = layerMappingInfo?.LayerName ?? string.Empty;
            var sourcePath = layerMappingInfo?.DataSourcePath ?? string.Empty;
            // When no mapping exists, the null-conditional yields null, so the default name is
            // used and the non-null branch is never reached with a null mapping.
            var featureClassName = string.IsNullOrWhiteSpace(layerMappingInfo?.FeatureClassName)
                ? GetLegacyDefaultFeatureClassName(regInfo, definition.AssetType)
                : layerMappingInfo.FeatureClassName;
            var idField = layerMappingInfo?.IDField ?? string.Empty;
            var extraWhereClause = string.Empty;

            // For water control valves with an isolation valve layer configured, the read switches
            // layer and feature class to that layer. It then filters by the configured where
            // clause, plus the zoom clause below 15.5.
            if (regInfo.IsWater() && definition.AssetType == (int)WaterAssetType.ControlValve && !string.IsNullOrWhiteSpace(regInfo.IsolationValveLayer))
            {
                layerName = regInfo.IsolationValveLayer;
                featureClassName = regInfo.IsolationValveLayer;
                extraWhereClause = CombineWhereClauses(
                    regInfo.IsolationValveWhereClause,
                    BuildSystemValveViewportWhereClause(request.Zoom));
            }

            // Bounds, zoom and viewer context pass straight through from the request; the cache
            // exports pass fixed whole-world bounds here.
            return new NetworkGeometryRequest(
                definition.Id,
                definition.AssetType,
                definition.Label,
                definition.GeometryKind,
                layerName,
                sourcePath,
                featureClassName ?? string.Empty,
                idField,
                layerMappingInfo?.LengthField ?? string.Empty,
                extraWhereClause,
                request.MinLon,
                request.MinLat,
                request.MaxLon,
                request.MaxLat,
                request.Zoom,
                request.ViewerContext);
        }

        /// <summary>
        /// Below zoom 15.5 a fixed filter is applied and at 15.5 or above none is, e.g. zoom 14
        /// gives "Consequence &gt; 0" and zoom 16 gives an empty string.
        /// </summary>
        private static string BuildSystemValveViewportWhereClause(double zoom)
        {
            return zoom < 15.5 ? "Consequence > 0" : string.Empty;
        }

        /// <summary>
        /// Drops blank clauses, trims and parenthesizes the rest, then joins them with AND. For
        /// example "X = 1" and "Consequence &gt; 0" give "(X = 1) AND (Consequence &gt; 0)", and
        /// all-blank input gives an empty string.
        /// </summary>
        private static string CombineWhereClauses(params string[] clauses)
        {
            var normalized = clauses
                .Where(clause => !string.IsNullOrWhiteSpace(clause))
                .Select(clause => "(" + clause.Trim() + ")")
                .ToArray();
            return normalized.Length == 0 ? string.Empty : string.Join(" AND ", normalized);
        }

        /// <summary>
        /// Serves a request from the disk cache, exporting whole layers first when the manifest is
        /// missing, stale, or a forced refresh is requested. Null means "use live reads"; any
        /// exception, including cancellation during the first export, lands in the final catch and
        /// returns null.
        /// </summary>
        private async Task<string> TryLoadVisibleAssetsFromDashboardCacheAsync(
            AssetRegInfo regInfo,
            IReadOnlyList<AssetDefinition> requestedDefinitions,
            Request request,
            CancellationToken cancellationToken)
        {
            // Without a project folder there is nowhere to cache, so the caller goes straight to
            // live reads.
            var exportFolder = ResolveNetworkCacheFolder(request.ViewerContext, request.ProjectFolder);
            if (string.IsNullOrWhiteSpace(exportFolder))
            {
                return null;
            }

            // The signature is built from every regime definition, not only the requested ones, so
            // a mapping change to any asset invalidates the cache for every request.
            var allDefinitions = GetAssetDefinitions(regInfo);
            var signature = BuildExportSignature(regInfo, allDefinitions);
            try
            {
                var manifestPath = GetManifestPath(exportFolder);
                // Checks only the requested assets against the manifest, so a request for a subset
                // can be current even when other assets were never exported.
                var cacheIsCurrent = IsExportCacheCurrent(manifestPath, exportFolder, requestedDefinitions, signature);
                if (request.ForceRefreshCache || !cacheIsCurrent)
                {
                    await EnsureExportCacheAsync(regInfo, requestedDefinitions, allDefinitions, exportFolder, signature, request, cancellationToken);
                }

                // Re-checked after the possible export because a failed write or a concurrent
                // delete can leave files absent; on the first pass this catches any still missing.
                var missingDefinitions = requestedDefinitions
                    .Where(definition => !File.Exists(GetAssetGeoJsonPath(exportFolder, definition.Id)))
                    .ToArray();
                if (missingDefinitions.Length > 0)
                {
                    // Cancellation here is logged and swallowed so whatever files already exist
                    // are still returned; missing ones are read as empty below.
                    try
                    {
                        await EnsureExportCacheAsync(regInfo, missingDefinitions, allDefinitions, exportFolder, signature, request, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        LogNetworkOverlayDiagnostic(
                            "cache-export-canceled-read-existing",
                            new
                            {
                                request.RequestId,
                                request.ViewerContext,
                                request.ProjectFolder,
                                RequestedAssets = requestedDefinitions.Select(definition => definition.Id).ToArray(),
                                AssetsToExport = missingDefinitions.Select(definition => definition.Id).ToArray(),
                                ExportFolder = exportFolder
                            });
                    }
                }
                else
                {
                    LogNetworkOverlayDiagnostic(
                        "cache-hit-request",
                        new
                        {
                            request.RequestId,
                            request.ViewerContext,
                            request.ProjectFolder,
                            RequestedAssets = requestedDefinitions.Select(definition => definition.Id).ToArray(),
                            ExportFolder = exportFolder
                        });
                }

                // Files are read in requested-definition order, and an absent file becomes an
                // empty collection instead of an error.
                var assets = new List<object>(requestedDefinitions.Count);
                foreach (var definition in requestedDefinitions)
                {
                    var filePath = GetAssetGeoJsonPath(exportFolder, definition.Id);
                    // The read takes no cancellation token, so once this loop starts it reads
                    // every file.
                    var geoJson = File.Exists(filePath)
                        ? await File.ReadAllTextAsync(filePath)
                        : EmptyFeatureCollection();
                    LogNetworkOverlayDiagnostic(
                        "cache-read-asset",
                        new
                        {
                            request.RequestId,
                            request.ViewerContext,
                            request.ProjectFolder,
                            AssetId = definition.Id,
                            definition.Label,
                            definition.GeometryKind,
                            FilePath = filePath,
                            FileExists = File.Exists(filePath),
                            FileLength = geoJson.Length,
                            FeatureCount = TryReadFeatureCount(geoJson),
                            IsEmpty = IsEmptyFeatureCollection(geoJson)
                        });
                    assets.Add(new
                    {
                        id = definition.Id,
                        label = definition.Label,
                        geometryKind = definition.GeometryKind,
                        geoJson
                    });
                }

                // Same response shape as the live path, so callers cannot tell which path served
                // them except by the diagnostic log.
                return JsonConvert.SerializeObject(new
                {
                    requestId = request.RequestId,
                    assets
                });
            }
            catch (Exception ex)
            {
                // Swallows every failure, including IO and manifest errors, and returns null so
                // LoadVisibleAssetsAsync does the live reads.
                Debug.WriteLine($"[AquaView Network] Network cache failed; falling back to live reads. {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Exports each listed definition as a whole-layer GeoJSON file, then rewrites the manifest
        /// with the current signature. The manifest covers the just-exported ids plus any
        /// still-valid ids from the previous manifest. Because the manifest is written last,
        /// cancellation mid-loop leaves the old manifest in place.
        /// </summary>
        private async Task EnsureExportCacheAsync(
            AssetRegInfo regInfo,
            IReadOnlyList<AssetDefinition> definitionsToExport,
            IReadOnlyList<AssetDefinition> manifestDefinitions,
            string exportFolder,
            string signature,
            Request request,
            CancellationToken cancellationToken)
        {
            // Creates the folder and any missing parents; it is a no-op when the folder already
            // exists.
            Directory.CreateDirectory(exportFolder);

            var manifestPath = GetManifestPath(exportFolder);
            foreach (var definition in definitionsToExport)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string geoJson;
                try
                {
                    // Whole-world bounds at zoom 18 make each file a full layer, not a viewport,
                    // which is why one file can serve every later pan and zoom.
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
                            regInfo),
                        cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so the caller decides how to handle cancellation; it also skips
                    // writing both the file and the manifest.
                    throw;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[AquaView Network] Network cache export failed for '{definition.Id}': {ex.Message}");
                    LogNetworkOverlayDiagnostic(
                        "cache-export-error",
                        new
                        {
                            request.RequestId,
                            request.ViewerContext,
                            request.ProjectFolder,
                            AssetId = definition.Id,
                            definition.Label,
                            ex.Message,
                            ExceptionType = ex.GetType().FullName
                        });
                    // A failed read still writes an empty collection file. That file then counts
                    // as present in later checks, so the asset is not read again until the
                    // signature changes or a refresh is forced.
                    geoJson = EmptyFeatureCollection();
                }

                var filePath = GetAssetGeoJsonPath(exportFolder, definition.Id);
                // Overwrites any earlier file for the same id; the token can cancel the write
                // itself.
                await File.WriteAllTextAsync(filePath, geoJson, cancellationToken);
                LogNetworkOverlayDiagnostic(
                    "cache-write-asset",
                    new
                    {
                        request.RequestId,
                        request.ViewerContext,
                        request.ProjectFolder,
                        AssetId = definition.Id,
                        definition.Label,
                        definition.GeometryKind,
                        MinLon = -180,
                        MinLat = -85,
                        MaxLon = 180,
                        MaxLat = 85,
                        Zoom = 18,
                        FilePath = filePath,
                        FileLength = geoJson.Length,
                        FeatureCount = TryReadFeatureCount(geoJson),
                        IsEmpty = IsEmptyFeatureCollection(geoJson)
                    });
            }

            // Reads the previous manifest before it is overwritten below, so assets exported by
            // earlier calls under the same signature stay listed.
            var manifestAssetDefinitions = ResolveExportManifestDefinitions(
                manifestPath,
                exportFolder,
                definitionsToExport,
                manifestDefinitions,
                signature);
            // Only definitions whose file exists at write time are listed, so IsExportCacheCurrent
            // can trust the manifest to reflect files on disk when it was written.
            var manifest = new
            {
                format = "aquaview-dashboard-network-export",
                version = ExportCacheVersion,
                exportedAtUtc = DateTime.UtcNow,
                signature,
                assets = manifestAssetDefinitions
                    .Where(definition => File.Exists(GetAssetGeoJsonPath(exportFolder, definition.Id)))
                    .Select(definition => new
                    {
                        id = definition.Id,
                        fileName = Path.GetFileName(GetAssetGeoJsonPath(exportFolder, definition.Id)),
                        label = definition.Label,
                        geometryKind = definition.GeometryKind
                    })
                    .ToArray()
            };

            // Indented JSON; the manifest is replaced whole, never merged in place.
            await File.WriteAllTextAsync(
                manifestPath,
                JsonConvert.SerializeObject(manifest, Formatting.Indented),
                cancellationToken);
        }

        /// <summary>
        /// Returns the definitions the new manifest should list, in manifestDefinitions order.
        /// These are the just-exported ids, plus the old manifest's ids when its version and
        /// signature still match, each id is a known definition and its file exists. Example:
        /// exporting only "water-tank" onto a matching manifest listing "water-pipe" yields both.
        /// </summary>
        private static IReadOnlyList<AssetDefinition> ResolveExportManifestDefinitions(
            string manifestPath,
            string exportFolder,
            IReadOnlyList<AssetDefinition> definitionsToExport,
            IReadOnlyList<AssetDefinition> manifestDefinitions,
            string signature)
        {
            // ToDictionary throws on duplicate ids; the lists from GetAssetDefinitions have
            // distinct ids per regime.
            var manifestDefinitionById = manifestDefinitions.ToDictionary(
                definition => definition.Id,
                StringComparer.OrdinalIgnoreCase);
            var assetIds = new HashSet<string>(
                definitionsToExport.Select(definition => definition.Id),
                StringComparer.OrdinalIgnoreCase);
            // A manifest with another signature or version contributes nothing, so its old files
            // drop out of the listing even though they stay on disk.
            if (ExportManifestSignatureMatches(manifestPath, signature))
            {
                foreach (var id in ReadExportManifestAssetIds(manifestPath))
                {
                    if (manifestDefinitionById.ContainsKey(id) &&
                        File.Exists(GetAssetGeoJsonPath(exportFolder, id)))
                    {
                        assetIds.Add(id);
                    }
                }
            }

            // Filtering manifestDefinitions, not assetIds, drops ids that are not known
            // definitions and keeps the regime's order.
            var result = manifestDefinitions
                .Where(definition => assetIds.Contains(definition.Id))
                .ToArray();

            return result;
        }

        /// <summary>
        /// True only when the manifest exists, parses, carries the current ExportCacheVersion and
        /// an exactly equal signature. A missing version key casts to null and fails the check, and
        /// any read or parse error yields false.
        /// </summary>
        private static bool ExportManifestSignatureMatches(string manifestPath, string signature)
        {
            if (!File.Exists(manifestPath))
            {
                return false;
            }

            try
            {
                var manifest = JObject.Parse(File.ReadAllText(manifestPath));
                return (int?)manifest["version"] == ExportCacheVersion &&
                    string.Equals((string)manifest["signature"], signature, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists non-blank ids from the manifest's "assets" array, skipping entries that are not
        /// objects. A missing file, a non-array "assets" or a parse error all give an empty list.
        /// </summary>
        private static IReadOnlyList<string> ReadExportManifestAssetIds(string manifestPath)
        {
            if (!File.Exists(manifestPath))
            {
                return Array.Empty<string>();
            }

            try
            {
                var manifest = JObject.Parse(File.ReadAllText(manifestPath));
                if (manifest["assets"] is not JArray manifestAssets)
                {
                    return Array.Empty<string>();
                }

                // Entries without an "id" cast to null and are removed by the blank check.
                return manifestAssets
                    .OfType<JObject>()
                    .Select(asset => (string)asset["id"])
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .ToArray();
            }
            catch
            {
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// The cache is current only when the manifest's version and signature match and every
        /// given definition is both listed and present as a file. An empty definitions list passes
        /// once version and signature match, because All on an empty sequence is true.
        /// </summary>
        private static bool IsExportCacheCurrent(
            string manifestPath,
            string exportFolder,
            IReadOnlyList<AssetDefinition> definitions,
            string signature)
        {
            if (!File.Exists(manifestPath))
            {
                return false;
            }

            try
            {
                var manifest = JObject.Parse(File.ReadAllText(manifestPath));
                if ((int?)manifest["version"] != ExportCacheVersion)
                {
                    return false;
                }

                if (!string.Equals((string)manifest["signature"], signature, StringComparison.Ordinal))
                {
                    return false;
                }

                var manifestAssets = manifest["assets"] as JArray;
                var manifestAssetIds = new HashSet<string>(
                    (manifestAssets ?? new JArray())
                        .OfType<JObject>()
                        .Select(asset => (string)asset["id"])
                        .Where(id => !string.IsNullOrWhiteSpace(id)),
                    StringComparer.OrdinalIgnoreCase);

                // Listing alone is not enough; a file deleted after the manifest was written makes
                // the cache stale.
                return definitions.All(definition =>
                    manifestAssetIds.Contains(definition.Id) &&
                    File.Exists(GetAssetGeoJsonPath(exportFolder, definition.Id)));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Serializes, in definition order, the regime plus each definition's layer mapping fields,
        /// isolation valve settings for control valves, and the data source folder's last write
        /// time. Any change to these yields a different string and so invalidates the disk cache.
        /// </summary>
        private static string BuildExportSignature(AssetRegInfo regInfo, IReadOnlyList<AssetDefinition> definitions)
        {
            var payload = new
            {
                regime = regInfo.IsWater() ? "water" : "sewer",
                layers = definitions.Select(definition =>
                {
                    var layerInfo = regInfo.LayerMappingInfo(definition.AssetType);
                    return new
                    {
                        definition.Id,
                        definition.AssetType,
                        layerInfo?.LayerName,
                        layerInfo?.DataSourcePath,
                        layerInfo?.FeatureClassName,
                        layerInfo?.IDField,
                        layerInfo?.FromIDField,
                        layerInfo?.ToIDField,
                        layerInfo?.SizeField,
                        layerInfo?.LengthField,
                        layerInfo?.InstallYearField,
                        layerInfo?.MaterialField,
                        layerInfo?.DepthField,
                        IsolationValveLayer = definition.AssetType == (int)WaterAssetType.ControlValve ? regInfo.IsolationValveLayer : null,
                        IsolationValveWhereClause = definition.AssetType == (int)WaterAssetType.ControlValve ? regInfo.IsolationValveWhereClause : null,
                        SourceModifiedUtc = GetSourceModifiedUtc(layerInfo?.DataSourcePath)
                    };
                }).ToArray()
            };

            return JsonConvert.SerializeObject(payload, Formatting.None);
        }

        /// <summary>
        /// Default feature class name per asset type when the mapping gives none; the int is cast
        /// to the regime's enum, and any type not listed gets an empty string.
        /// </summary>
        private static string GetLegacyDefaultFeatureClassName(AssetRegInfo regInfo, int assetType)
        {
            if (regInfo.IsWater())
            {
                return (WaterAssetType)assetType switch
                {
                    WaterAssetType.Junction => "wFitting",
                    WaterAssetType.Tank => "wTank",
                    WaterAssetType.ClearWell => "wClearWell",
                    WaterAssetType.Pump => "wPump",
                    WaterAssetType.ControlValve => "wControlValve",
                    WaterAssetType.Pipe => "wPressurizedMain",
                    _ => string.Empty
                };
            }

            // Several sewer types share one name, e.g. Node, Junction2 and Junction3 all map to
            // "ssNetworkStructure".
            return (SewerAssetType)assetType switch
            {
                SewerAssetType.Junction => "ssManhole",
                SewerAssetType.Node => "ssNetworkStructure",
                SewerAssetType.Junction2 => "ssNetworkStructure",
                SewerAssetType.Junction3 => "ssNetworkStructure",
                SewerAssetType.Outfall => "ssPump",
                SewerAssetType.Conduit => "ssGravityMain",
                SewerAssetType.Link => "ssGravityMain",
                SewerAssetType.Link2 => "ssGravityMain",
                SewerAssetType.Link3 => "ssGravityMain",
                SewerAssetType.Subcatch => "Subcatchment",
                SewerAssetType.Raingage => "Raingage",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Cache folder is &lt;project&gt;/.aquaview/&lt;dashboard|floodviewer&gt;/network. The
        /// request's folder wins over the project service's; only a case-insensitive "dashboard"
        /// selects the dashboard branch, and any other value, including null, selects floodviewer.
        /// </summary>
        private static string ResolveNetworkCacheFolder(string viewerContext, string requestProjectFolder)
        {
            var projectFolder = string.IsNullOrWhiteSpace(requestProjectFolder)
                ? ProjectService.GetInstance()?.GetProjectFolder(false)
                : requestProjectFolder;
            var isDashboard = string.Equals(viewerContext, "dashboard", StringComparison.OrdinalIgnoreCase);
            // No project folder yields an empty string, which
            // TryLoadVisibleAssetsFromDashboardCacheAsync treats as "no cache".
            return string.IsNullOrWhiteSpace(projectFolder)
                ? string.Empty
                : Path.Combine(projectFolder, ".aquaview", isDashboard ? "dashboard" : "floodviewer", "network");
        }

        /// <summary>
        /// File name comes from the asset id with every character other than letters, digits, '-'
        /// and '_' replaced by '-', e.g. "sewer-link3" stays as is and "a.b" becomes "a-b.geojson".
        /// </summary>
        private static string GetAssetGeoJsonPath(string exportFolder, string assetId)
        {
            var fileName = new string(assetId.Select(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' ? ch : '-').ToArray());
            return Path.Combine(exportFolder, $"{fileName}.geojson");
        }

        /// <summary>
        /// Fixed name inside the export folder, so each viewer context has its own manifest.
        /// </summary>
        private static string GetManifestPath(string exportFolder)
        {
            return Path.Combine(exportFolder, "network-manifest.json");
        }

        /// <summary>
        /// Returns the folder's last write time in round-trip "O" format for use in the signature,
        /// or an empty string when none can be read.
        /// </summary>
        private static string GetSourceModifiedUtc(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            {
                return string.Empty;
            }

            try
            {
                return Directory.GetLastWriteTimeUtc(path).ToString("O", CultureInfo.InvariantCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Canonical empty collection text. IsEmptyFeatureCollection compares against this exact
        /// string, so an empty collection written with other spacing or key order counts as
        /// non-empty.
        /// </summary>
        private static string EmptyFeatureCollection()
        {
            return "{\"type\":\"FeatureCollection\",\"features\":[]}";
        }

        /// <summary>
        /// True for blank text or an ordinal match to the canonical empty string; content is not
        /// parsed.
        /// </summary>
        private static bool IsEmptyFeatureCollection(string geoJson)
        {
            return string.IsNullOrWhiteSpace(geoJson) ||
                string.Equals(geoJson, EmptyFeatureCollection(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Feature count for diagnostics only: 0 for blank text, the "features" array length when
        /// present, and null when the text is not a JSON object or has no such array.
        /// </summary>
        private static int? TryReadFeatureCount(string geoJson)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(geoJson))
                {
                    return 0;
                }

                var feature = JObject.Parse(geoJson);
                return feature["features"] is JArray features
                    ? features.Count
                    : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one JSON line per event to a per-context log under the project folder, or writes
        /// to debug output when no folder resolves.
        /// </summary>
        private static void LogNetworkOverlayDiagnostic(string eventName, object details)
        {
            try
            {
                // The path is derived from properties on the details object itself, so each event
                // needs ViewerContext and ProjectFolder members to land in the intended log.
                var logPath = ResolveNetworkDiagnosticLogPath(details);
                if (string.IsNullOrWhiteSpace(logPath))
                {
                    Debug.WriteLine($"[AquaView Network] {eventName}: {JsonConvert.SerializeObject(details)}");
                    return;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(logPath)!);
                var entry = JsonConvert.SerializeObject(new
                {
                    timestampUtc = DateTime.UtcNow,
                    eventName,
                    details
                });
                // Appended synchronously and without locking; each entry is one line of timestamp,
                // event name and details.
                File.AppendAllText(logPath, entry + Environment.NewLine);
            }
            catch
            {
                // Diagnostics must never disrupt rendering.
            }
        }

        /// <summary>
        /// Log file is
        /// &lt;project&gt;/.aquaview/&lt;dashboard|floodviewer&gt;/aquaview-&lt;context&gt;-network.log,
        /// beside the network cache folder rather than inside it. A null return sends logging to
        /// debug output.
        /// </summary>
        private static string ResolveNetworkDiagnosticLogPath(object details)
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
            var isDashboard = string.Equals(viewerContext, "dashboard", StringComparison.OrdinalIgnoreCase);
            // Anything other than a case-insensitive "dashboard" context, including a missing
            // property, goes to the floodviewer log.
            return Path.Combine(
                projectFolder,
                ".aquaview",
                isDashboard ? "dashboard" : "floodviewer",
                isDashboard ? "aquaview-dashboard-network.log" : "aquaview-floodviewer-network.log");
        }

        /// <summary>
        /// Reads a ViewerContext or viewerContext property by reflection, since details are
        /// anonymous objects. Returns an empty string when neither exists, its value is null, or
        /// reflection throws.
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
        /// Same reflection lookup for ProjectFolder or projectFolder; an empty result makes the
        /// caller fall back to the project service.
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
        /// Builds a fresh definition list on each call: six water assets or eleven sewer assets.
        /// The list order sets the order of every response, manifest and signature.
        /// </summary>
        private static List<AssetDefinition> GetAssetDefinitions(AssetRegInfo regInfo)
        {
            if (regInfo.IsWater())
            {
                return new List<AssetDefinition>
                {
                    CreateWaterDefinition(WaterAssetType.Junction, "point"),
                    CreateWaterDefinition(WaterAssetType.Tank, "point"),
                    CreateWaterDefinition(WaterAssetType.ClearWell, "point"),
                    CreateWaterDefinition(WaterAssetType.Pump, "line"),
                    CreateWaterDefinition(WaterAssetType.ControlValve, "point"),
                    CreateWaterDefinition(WaterAssetType.Pipe, "line")
                };
            }

            // "Conduit" appears twice with different ids, from Link3's relabel and the pipe
            // definition, so callers must rely on id rather than label.
            return new List<AssetDefinition>
            {
                CreateSewerDefinition(SewerAssetType.Junction, "point"),
                CreateSewerDefinition(SewerAssetType.Node, "point"),
                CreateSewerDefinition(SewerAssetType.Junction2, "point"),
                CreateSewerDefinition(SewerAssetType.Junction3, "point"),
                CreateSewerDefinition(SewerAssetType.Outfall, "line"),
                CreateSewerDefinition(SewerAssetType.Link3, "line"),
                CreateSewerDefinition(SewerAssetType.Link, "line"),
                CreateSewerDefinition(SewerAssetType.Link2, "line"),
                CreateSewerPipeDefinition(regInfo),
                CreateSewerDefinition(SewerAssetType.Subcatch, "polygon"),
                CreateSewerDefinition(SewerAssetType.Raingage, "point")
            };
        }

        /// <summary>
        /// Id is "water-" plus the lowercased enum name, e.g. ControlValve gives
        /// "water-controlvalve"; the label is the enum name unchanged.
        /// </summary>
        private static AssetDefinition CreateWaterDefinition(WaterAssetType type, string geometryKind)
        {
            return new AssetDefinition
            {
                Id = $"water-{type.ToString().ToLowerInvariant()}",
                AssetType = (int)type,
                Label = type.ToString(),
                GeometryKind = geometryKind
            };
        }

        /// <summary>
        /// Id is "sewer-" plus the lowercased enum name; Link3 keeps id "sewer-link3" but takes the
        /// label "Conduit".
        /// </summary>
        private static AssetDefinition CreateSewerDefinition(SewerAssetType type, string geometryKind)
        {
            return new AssetDefinition
            {
                Id = $"sewer-{type.ToString().ToLowerInvariant()}",
                AssetType = (int)type,
                Label = type == SewerAssetType.Link3 ? "Conduit" : type.ToString(),
                GeometryKind = geometryKind
            };
        }

        /// <summary>
        /// Fixed id "sewer-conduit" whose asset type comes from the registration, so its layer
        /// mapping follows whatever GetPipeAssetType returns.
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
        /// Immutable description of one overlay asset: Id keys files, caches and selections;
        /// AssetType selects layer mappings; Label and GeometryKind pass through to responses.
        /// </summary>
        private sealed class AssetDefinition
        {
            public string Id { get; init; } = string.Empty;
            public int AssetType { get; init; }
            public string Label { get; init; } = string.Empty;
            public string GeometryKind { get; init; } = string.Empty;
        }

        /// <summary>
        /// Viewport request from the overlay. Bounds are in longitude and latitude degrees, and
        /// RequestId is echoed so the caller can match responses.
        /// </summary>
        public sealed class Request
        {
            public int RequestId { get; init; }
            public double MinLon { get; init; }
            public double MinLat { get; init; }
            public double MaxLon { get; init; }
            public double MaxLat { get; init; }
            public double Zoom { get; init; }
            /// <summary>
            /// Anything other than "dashboard" selects the floodviewer cache and log folders.
            /// </summary>
            public string ViewerContext { get; init; } = "floodviewer";
            /// <summary>
            /// Null or blank means the project service's folder is used for both cache and logs.
            /// </summary>
            public string ProjectFolder { get; init; }
            public bool ForceRefreshCache { get; init; }
            /// <summary>
            /// Default empty, which makes LoadVisibleAssetsAsync save an empty selection and return
            /// no assets.
            /// </summary>
            public IReadOnlyList<string> EnabledAssetIds { get; init; } = Array.Empty<string>();
        }
    }
}
