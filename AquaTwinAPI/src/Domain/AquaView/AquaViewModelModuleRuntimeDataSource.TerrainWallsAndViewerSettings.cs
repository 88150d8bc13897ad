/*
 * Turns wall vertex parts into longitude/latitude lines, reads spatial-reference hints and flag or
 * number arguments from a read request, works out the asset category, and answers the terrain,
 * viewer-settings and graph reads. The terrain and graph reads return not-ready until _dataLoader
 * has been assigned. Terrain preparation builds the cache on a worker thread and then reports
 * status through the same path as ReadTerrain. State shared across calls (_dataLoader,
 * _assetCategory, the lazily created loaders, _staticArtifacts and _geometryId) is read and
 * written under _gate. Viewer settings are stored as JSON per project folder and scenario, falling
 * back to the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.ModelModule;
using Newtonsoft.Json;

namespace AquaTwinAPI.Domain.AquaView;

public sealed partial class AquaViewModelModuleRuntimeDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
{

    /// <summary>
    /// Each vertex is projected through the loader, and points whose projection throws or gives a
    /// non-finite value are dropped. A part must keep at least two points to be kept, since a line
    /// needs two ends. For example, three vertices with one failed projection give a kept part of
    /// two points, while two vertices with one failure give nothing. A null list or a null part
    /// adds nothing and never throws.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<AquaViewWallCoordinate>> BuildWallCoordinatePartsFromVertices(IEnumerable<IEnumerable<Vertix>>? parts, DataLoader loader)
    {
        var output = new List<IReadOnlyList<AquaViewWallCoordinate>>();
        if (parts == null)
        {
            return output;
        }

        foreach (IEnumerable<Vertix> part in parts)
        {
            if (part == null)
            {
                continue;
            }

            List<AquaViewWallCoordinate> coordinates = part
                .Select(point => ProjectWallCoordinate(point, loader)!)
                .Where(point => point != null)
                .Select(point => point!)
                .ToList();
            if (coordinates.Count >= 2)
            {
                output.Add(coordinates);
            }
        }

        return output;
    }

    /// <summary>
    /// In lenient mode, failures are dropped just as in BuildWallCoordinatePartsFromVertices. In
    /// strict mode, any null part, failed projection, out-of-range coordinate or part shorter than
    /// two points throws InvalidOperationException, so partial geometry is never returned. When
    /// sourceIsWgs84 is true, X is taken as longitude and Y as latitude with only a finiteness
    /// check, and the loader projection is skipped.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<AquaViewWallCoordinate>> BuildWallCoordinatePartsFromSource(
        IEnumerable<IEnumerable<AquaViewWallSourceCoordinate>>? parts,
        DataLoader loader,
        bool sourceIsWgs84,
        bool strict = false)
    {
        var output = new List<IReadOnlyList<AquaViewWallCoordinate>>();
        if (parts == null)
        {
            return output;
        }

        foreach (IEnumerable<AquaViewWallSourceCoordinate> part in parts)
        {
            if (part == null)
            {
                if (strict)
                {
                    throw new InvalidOperationException("Complete wall geometry contains a null part.");
                }
                continue;
            }

            var projected = part
                .Select(point => (AquaViewWallCoordinate?)(sourceIsWgs84
                    ? CreateWgs84WallCoordinate(point.X, point.Y)
                    : ProjectWallCoordinate(point.X, point.Y, loader)))
                .Select(point =>
                {
                    // The range check runs only in strict mode, so in lenient mode a coordinate
                    // such as longitude 181 is kept, while strict mode throws on it.
                    if (strict && (point == null || point.Longitude is < -180 or > 180 || point.Latitude is < -90 or > 90))
                    {
                        throw new InvalidOperationException("Complete wall coordinate projection failed or is invalid.");
                    }
                    return point;
                })
                .Where(point => point != null)
                .Select(point => point!)
                .ToList();
            // This check comes before the add below, so in strict mode any part reaching the add
            // has at least two points.
            if (strict && projected.Count < 2)
            {
                throw new InvalidOperationException("Complete wall part contains fewer than two coordinates.");
            }
            if (projected.Count >= 2)
            {
                output.Add(projected);
            }
        }

        return output;
    }

    /// <summary>
    /// Non-finite input gives null, which strict callers treat as a failed coordinate and lenient
    /// callers drop.
    /// </summary>
    private static AquaViewWallCoordinate? CreateWgs84WallCoordinate(double longitude, double latitude)
    {
        return double.IsFinite(longitude) && double.IsFinite(latitude)
            ? new AquaViewWallCoordinate(longitude, latitude)
            : null;
    }

    /// <summary>
    /// Strict mode joins the parts of every wall whose id matches, ignoring case, in every area
    /// with the given index, and gives an empty array rather than null when nothing matches.
    /// Lenient mode looks only in the first area with that index and takes the first matching wall.
    /// So if that first area lacks the wall, the result is null even when a later area with the
    /// same index has it.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<AquaViewWallSourceCoordinate>>? FindHostWallSourceParts(
        AquaViewWallSourceGeometryPayload? hostGeometry,
        int areaIndex,
        string wallId,
        bool strict = false)
    {
        if (hostGeometry?.Areas == null || string.IsNullOrWhiteSpace(wallId))
        {
            return null;
        }

        if (strict)
        {
            return hostGeometry.Areas
                .Where(item => item.AreaIndex == areaIndex)
                .SelectMany(item => item.Walls)
                .Where(wall => string.Equals(wall.Id, wallId, StringComparison.OrdinalIgnoreCase))
                .SelectMany(wall => wall.Parts)
                .ToArray();
        }

        return hostGeometry.Areas
            .FirstOrDefault(item => item.AreaIndex == areaIndex)?
            .Walls
            .FirstOrDefault(wall => string.Equals(wall.Id, wallId, StringComparison.OrdinalIgnoreCase))?
            .Parts;
    }

    private static AquaViewWallCoordinate? ProjectWallCoordinate(Vertix point, DataLoader loader)
    {
        return ProjectWallCoordinate(point.X, point.Y, loader);
    }

    /// <summary>
    /// Any exception from the loader, including an array shorter than two, gives null instead of
    /// propagating. Element 0 is read as longitude and element 1 as latitude.
    /// </summary>
    private static AquaViewWallCoordinate? ProjectWallCoordinate(double x, double y, DataLoader loader)
    {
        try
        {
            double[] coordinates = loader.ProjectCoordinateToLngLat(x, y);
            double longitude = coordinates[0];
            double latitude = coordinates[1];
            return double.IsFinite(longitude) && double.IsFinite(latitude)
                ? new AquaViewWallCoordinate(longitude, latitude)
                : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The precedence is an object-valued spatial reference first, then a positive WKID, then
    /// non-blank WKT. Each hint carries only one of the three, plus a source label that defaults to
    /// a kind-specific text. A WKID of 0 or below falls through to the WKT check, and the result is
    /// null when none of the three is present.
    /// </summary>
    private static AquaViewSourceSpatialReferenceHint? BuildSourceSpatialReferenceHint(AquaViewReadRequest request)
    {
        object? hostSpatialReference = request.GetValue<object>("sourceSpatialReference");
        if (hostSpatialReference != null)
        {
            return new AquaViewSourceSpatialReferenceHint(
                null,
                hostSpatialReference,
                null,
                request.GetString("sourceSpatialReferenceSource") ?? "host-spatial-reference");
        }

        int? wkid = request.GetInt32("sourceSpatialReferenceWkid");
        if (wkid is > 0)
        {
            return new AquaViewSourceSpatialReferenceHint(
                wkid.Value,
                null,
                null,
                request.GetString("sourceSpatialReferenceSource") ?? "host-wkid");
        }

        string? wkt = request.GetString("sourceSpatialReferenceWkt");
        return string.IsNullOrWhiteSpace(wkt)
            ? null
            : new AquaViewSourceSpatialReferenceHint(
                null,
                null,
                wkt,
                request.GetString("sourceSpatialReferenceSource") ?? "host-wkt");
    }

    /// <summary>
    /// Standalone and Embedded hosts always allow the fallback, even when the argument is
    /// explicitly "false"; other hosts need the argument to be true.
    /// </summary>
    private static bool ShouldAllowProjectFileSpatialReferenceFallback(AquaViewReadRequest request)
    {
        return GetBoolean(request, "sourceSpatialReferenceAllowProjectFileFallback")
               || request.HostKind is AquaViewHostKind.Standalone or AquaViewHostKind.Embedded;
    }

    private static bool ShouldPreferProjectFileSpatialReference(AquaViewReadRequest request)
    {
        return GetBoolean(request, "sourceSpatialReferencePreferProjectFile");
    }

    /// <summary>
    /// Only a bool, or a string that bool.TryParse accepts (such as "True" or "false"), counts; a
    /// number like 1, a JsonElement or any other value reads as false.
    /// </summary>
    private static bool GetBoolean(AquaViewReadRequest request, string name)
    {
        if (!request.Arguments.TryGetValue(name, out object? value) || value == null)
        {
            return false;
        }

        return value switch
        {
            bool boolean => boolean,
            string text when bool.TryParse(text, out bool parsed) => parsed,
            _ => false
        };
    }

    /// <summary>
    /// The order of sources is the request's assetCategory, then the cached _assetCategory under
    /// _gate, then the asset service, which is asked only for the AquaTwin host kind. A non-blank
    /// value other than "water" (for example "storm") gives false. An Unknown request host kind
    /// falls back to _sessionHostKind, and any exception from the service counts as not water.
    /// </summary>
    private bool ResolveIsWater(AquaViewReadRequest request)
    {
        string? assetCategory = request.GetString("assetCategory");
        if (!string.IsNullOrWhiteSpace(assetCategory))
        {
            return assetCategory.Equals("water", StringComparison.OrdinalIgnoreCase);
        }

        lock (_gate)
        {
            if (!string.IsNullOrWhiteSpace(_assetCategory))
            {
                return _assetCategory.Equals("water", StringComparison.OrdinalIgnoreCase);
            }
        }

        AquaViewHostKind hostKind = request.HostKind != AquaViewHostKind.Unknown ? request.HostKind : _sessionHostKind;
        if (hostKind == AquaViewHostKind.AquaTwin)
        {
            try
            {
                return AssetService.GetInstance().AssetRegInfo?.IsWater() ?? false;
            }
            catch
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    /// A category from the request is normalized to "water" or "sewer", but the cached
    /// _assetCategory is returned exactly as stored. The last step uses ResolveIsWater, whose first
    /// two checks have already failed here, so only its host-service path can change the answer.
    /// </summary>
    private string ResolveAssetCategory(AquaViewReadRequest request)
    {
        string? requested = NormalizeAssetCategory(request.GetString("assetCategory"));
        if (!string.IsNullOrWhiteSpace(requested))
        {
            return requested;
        }

        lock (_gate)
        {
            if (!string.IsNullOrWhiteSpace(_assetCategory))
            {
                return _assetCategory;
            }
        }

        return ResolveIsWater(request) ? "water" : "sewer";
    }

    /// <summary>
    /// Any non-blank value other than "water" in any casing maps to "sewer", so "WATER" gives
    /// "water" and "Storm" gives "sewer".
    /// </summary>
    private static string? NormalizeAssetCategory(string? assetCategory)
    {
        if (string.IsNullOrWhiteSpace(assetCategory))
        {
            return null;
        }

        return string.Equals(assetCategory, "water", StringComparison.OrdinalIgnoreCase)
            ? "water"
            : "sewer";
    }

    /// <summary>
    /// This succeeds only once _dataLoader has been assigned and never creates one, which lets
    /// callers answer not-ready instead of blocking.
    /// </summary>
    private bool TryGetInitializedLoader(AquaViewReadRequest request, out DataLoader loader)
    {
        lock (_gate)
        {
            if (_dataLoader != null)
            {
                loader = _dataLoader;
                return true;
            }
        }

        loader = null!;
        return false;
    }

    /// <summary>
    /// The loader is created at most once under _gate, so concurrent callers share a single
    /// instance.
    /// </summary>
    private NetworkOverlayLoader GetNetworkOverlayLoader()
    {
        lock (_gate)
        {
            _networkOverlayLoader ??= new NetworkOverlayLoader(_networkGeometrySource);
            return _networkOverlayLoader;
        }
    }

    private DashboardInspectionLayerLoader GetInspectionLayerLoader()
    {
        lock (_gate)
        {
            _inspectionLayerLoader ??= CreateInspectionLayerLoader();
            return _inspectionLayerLoader;
        }
    }

    /// <summary>
    /// The project folder, asset category and inspection name are copied when the loader is
    /// created. Because GetInspectionLayerLoader caches the result, later changes to those fields
    /// do not reach the cached loader.
    /// </summary>
    private DashboardInspectionLayerLoader CreateInspectionLayerLoader()
    {
        return new DashboardInspectionLayerLoader(new DashboardInspectionLayerLoaderOptions(
            _projectFolder,
            _assetCategory,
            _activeInspectionName));
    }

    /// <summary>
    /// The first successful call sets _geometryId and _staticArtifacts, and later calls return the
    /// cached payload whatever loader is passed. A missing static mesh throws before anything is
    /// cached, so a later call tries again. The geometry id is derived from the mesh count and the
    /// three encoded strings, so identical geometry gives an identical id.
    /// </summary>
    private AquaViewFloodRenderArtifactsPayload BuildStaticArtifacts(DataLoader loader)
    {
        lock (_gate)
        {
            if (_staticArtifacts != null)
            {
                return _staticArtifacts;
            }

            StaticMeshData staticMesh = loader.GetStaticMeshData()
                ?? throw new InvalidOperationException("Static mesh data is not available.");
            // Coordinates are narrowed from double to float before encoding, so the encoded values
            // carry float precision.
            string polygonCoords = AquaViewRuntimePayloadEncoding.EncodeDoublesAsFloats(loader.GetPolygonCoordsFlat());
            string polygonOffsets = AquaViewRuntimePayloadEncoding.EncodeUInts(loader.GetPolygonRingOffsetsFlat());
            string centroidCoords = AquaViewRuntimePayloadEncoding.EncodeDoublesAsFloats(loader.GetCentroidCoordsFlat());
            _geometryId = AquaViewRuntimePayloadEncoding.BuildGeometryId(staticMesh.MeshCount, polygonCoords, polygonOffsets, centroidCoords);
            _staticArtifacts = new AquaViewFloodRenderArtifactsPayload(
                1,
                staticMesh.MeshCount,
                _geometryId,
                new AquaViewFloodStaticGeometryArtifact(
                    polygonCoords,
                    polygonOffsets,
                    centroidCoords));
            return _staticArtifacts;
        }
    }

    /// <summary>
    /// The four encoded arrays are passed in the order depths, velocities, angles, max depths,
    /// matching the constructor's parameter order.
    /// </summary>
    private static AquaViewFloodFrameArtifactArrays BuildFrameArrays(FloodFrameValues frame)
    {
        return new AquaViewFloodFrameArtifactArrays(
            AquaViewRuntimePayloadEncoding.EncodeFloats(frame.Depths),
            AquaViewRuntimePayloadEncoding.EncodeFloats(frame.Velocities),
            AquaViewRuntimePayloadEncoding.EncodeFloats(frame.Angles),
            AquaViewRuntimePayloadEncoding.EncodeFloats(frame.MaxDepths));
    }

    /// <summary>
    /// Numeric CLR types, JSON number elements and invariant-culture strings such as "1.5" or "1e3"
    /// convert. A missing, null or unparsable value gives 0, for example "1,5", which
    /// NumberStyles.Float rejects. As a result, callers cannot tell an explicit 0 from an absent
    /// argument.
    /// </summary>
    private static double GetDouble(AquaViewReadRequest request, string name)
    {
        if (!request.Arguments.TryGetValue(name, out object? value) || value == null)
        {
            return 0d;
        }

        return value switch
        {
            double d => d,
            float f => f,
            decimal dec => (double)dec,
            int i => i,
            long l => l,
            JsonElement element when element.ValueKind == JsonValueKind.Number && element.TryGetDouble(out double d) => d,
            string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) => d,
            _ => 0d
        };
    }

    /// <summary>
    /// Only "dashboard" in any casing is kept; null or any other value becomes "floodviewer".
    /// </summary>
    private static string NormalizeNetworkViewerContext(string? viewerContext)
    {
        return string.Equals(viewerContext, "dashboard", StringComparison.OrdinalIgnoreCase)
            ? "dashboard"
            : "floodviewer";
    }

    /// <summary>
    /// This returns the JSON text "null", not a C# null, when the manifest is blank, unparsable or
    /// has degenerate bounds. For example, minLon 10 and maxLon 10 fail the strict greater-than
    /// check. Property names are read case-insensitively and written in camelCase through an
    /// anonymous object.
    /// </summary>
    private static string BuildTerrainBoundsJson(string? manifestJson)
    {
        if (string.IsNullOrWhiteSpace(manifestJson))
        {
            return "null";
        }

        try
        {
            var terrain = System.Text.Json.JsonSerializer.Deserialize<AquaViewTerrainInfo>(
                manifestJson,
                new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

            if (terrain == null
                || terrain.MaxLon <= terrain.MinLon
                || terrain.MaxLat <= terrain.MinLat)
            {
                return "null";
            }

            return JsonConvert.SerializeObject(new
            {
                minLon = terrain.MinLon,
                maxLon = terrain.MaxLon,
                minLat = terrain.MinLat,
                maxLat = terrain.MaxLat
            });
        }
        catch
        {
            return "null";
        }
    }

    public AquaViewReadResult ReadTerrain(AquaViewReadRequest request)
    {
        if (!TryGetInitializedLoader(request, out DataLoader loader))
        {
            return NotReady(request, "AquaView flood runtime is not initialized.");
        }

        // Any failure while inspecting the cache becomes a not-ready result carrying the exception
        // message rather than an exception.
        try
        {
            return TerrainSuccess(request, BuildTerrainStatus(loader));
        }
        catch (Exception ex)
        {
            return NotReady(request, "AquaView terrain status could not be read: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds the terrain cache when none is usable, then reports the status as ReadTerrain does.
    /// </summary>
    public System.Threading.Tasks.Task<AquaViewReadResult> PrepareTerrainAsync(
        AquaViewReadRequest request,
        CancellationToken cancellationToken = default)
    {
        if (!TryGetInitializedLoader(request, out DataLoader loader))
        {
            return System.Threading.Tasks.Task.FromResult(NotReady(request, "AquaView flood runtime is not initialized."));
        }

        // The token only stops the task from starting; cache generation itself runs with
        // CancellationToken.None, so it cannot be cancelled once begun. If the token is already
        // cancelled, the returned task is cancelled rather than yielding a not-ready result.
        return System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                // A null reason means the cache was already reusable or has just been built, so
                // the status is inspected again to report the outcome.
                string? reason = GenerateTerrainCache(loader);
                return reason == null
                    ? TerrainSuccess(request, BuildTerrainStatus(loader))
                    : NotReady(request, reason);
            }
            catch (Exception ex)
            {
                return NotReady(request, "AquaView terrain could not be prepared: " + ex.Message);
            }
        }, cancellationToken);
    }

    /// <summary>
    /// A "settings" argument is saved first; the settings on disk (or the defaults) are returned.
    /// </summary>
    public AquaViewReadResult ReadViewerSettings(AquaViewReadRequest request)
    {
        try
        {
            // The path is resolved before saving so that the save and the read that follows use
            // the same file, and the response shows the settings as written.
            string path = ResolveViewerSettingsPath(request);
            AquaViewViewerSettings? settings = request.GetValue<AquaViewViewerSettings>("settings");
            if (settings != null)
            {
                SaveViewerSettings(path, settings);
            }

            return AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                new AquaViewViewerSettingsPayload(ReadViewerSettingsOrDefault(path)));
        }
        catch (Exception ex)
        {
            return NotReady(request, "AquaView viewer settings could not be read: " + ex.Message);
        }
    }

    public AquaViewReadResult ReadGraph(AquaViewReadRequest request)
    {
        // Whenever a loader exists, the payload is always true with an empty string; no graph data
        // is read here.
        return TryGetInitializedLoader(request, out _)
            ? AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                new AquaViewGraphCrossSectionPayload(true, string.Empty))
            : NotReady(request, "AquaView flood runtime is not initialized.");
    }

    /// <summary>
    /// Diagnostics and host readiness are answered by AquaViewDataSource, not by this source.
    /// </summary>
    public AquaViewReadResult ReadDiagnostics(AquaViewReadRequest request)
        => AquaViewReadResult.NotSupported(request.CapabilityId);

    public AquaViewReadResult ReadHostReadiness(AquaViewReadRequest request)
        => AquaViewReadResult.NotSupported(request.CapabilityId);

    /// <summary>
    /// A reusable cache with a tile path maps to "ready", and a building cache with a tile path
    /// maps to "generating". Every other case, including a reusable cache without a path, maps to
    /// "unavailable" with "Not Ready". A null tile path is sent as an empty string.
    /// </summary>
    private static AquaViewTerrainStatusPayload BuildTerrainStatus(DataLoader loader)
    {
        TerrainCacheInspection inspection = loader.InspectTerrainCache(includeValidation: true);
        TerrainCacheStatus inspected = inspection.Status;
        string? tilePath = inspection.TilePath;
        string? manifestJson = inspection.ManifestJson;
        bool hasTerrainPath = !string.IsNullOrWhiteSpace(tilePath);
        string stableStatus = inspected switch
        {
            TerrainCacheStatus.ReusableCache when hasTerrainPath => "ready",
            TerrainCacheStatus.Building when hasTerrainPath => "generating",
            _ => "unavailable"
        };
        string message = stableStatus switch
        {
            "ready" => string.Empty,
            "generating" => "Generating terrain tiles...",
            _ => "Not Ready"
        };
        return new AquaViewTerrainStatusPayload(
            stableStatus,
            message,
            tilePath ?? string.Empty,
            BuildTerrainBoundsJson(manifestJson),
            inspection.BaselineElevation);
    }

    private static AquaViewReadResult TerrainSuccess(AquaViewReadRequest request, AquaViewTerrainStatusPayload payload)
    {
        return AquaViewReadResult.Success(request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), payload);
    }

    /// <summary>
    /// This returns null on success and a reason string otherwise; exceptions propagate to the
    /// caller's catch. The reuse check comes before the elevation-layer checks, so an existing
    /// usable cache is accepted even when no elevation layer is configured. The build is awaited
    /// synchronously, which blocks the worker thread started by PrepareTerrainAsync.
    /// </summary>
    private static string? GenerateTerrainCache(DataLoader loader)
    {
        string cachePath = loader.TerrainCachePath;
        string elevationLayerName = loader.GetCurrentElevationLayerName() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(cachePath) || !TerrainGenerationDiagnostics.HasValidBounds(loader.TerrainBounds))
        {
            return "Terrain setup is incomplete.";
        }

        TerrainCacheInspection inspection = loader.InspectTerrainCache(includeValidation: true);
        if (inspection.Status == TerrainCacheStatus.ReusableCache && inspection.HasUsableTiles)
        {
            return null;
        }
        if (string.IsNullOrWhiteSpace(elevationLayerName))
        {
            return "No elevation layer is configured for the active 2D area.";
        }
        if (!loader.HasRasterLayer())
        {
            return $"Elevation layer '{elevationLayerName}' is not present in the active map.";
        }

        loader.BuildTerrainCacheAsync(CancellationToken.None)
             .GetAwaiter()
             .GetResult();
        return null;
    }

    private static AquaViewViewerSettings ReadViewerSettingsOrDefault(string path)
    {
        // A missing file gives defaults; an existing file is handed to the settings parser as
        // read.
        if (!File.Exists(path))
        {
            return AquaViewViewerSettings.CreateDefault();
        }

        return AquaViewViewerSettingsProtocol.ParseSettingsJson(File.ReadAllText(path));
    }

    /// <summary>
    /// The directory is created when needed, and the file is overwritten with the normalized
    /// settings as indented camelCase JSON.
    /// </summary>
    private static void SaveViewerSettings(string path, AquaViewViewerSettings settings)
    {
        string? directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(
            AquaViewViewerSettings.Normalize(settings),
            new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                WriteIndented = true
            }));
    }

    private static string ResolveViewerSettingsPath(AquaViewReadRequest request)
    {
        // The project path comes from the request, then from the project service, and otherwise is
        // empty. An empty path sends the settings to the temp folder, keeping the same folder and
        // scenario layout.
        string projectPath = request.GetString("projectPath")
            ?? TryGetCurrentProjectFolder()
            ?? string.Empty;
        string scenarioName = NormalizeScenarioName(request.GetString("scenarioName") ?? TryGetActiveScenario());
        return string.IsNullOrWhiteSpace(projectPath)
            ? Path.Combine(Path.GetTempPath(), AquaViewFolderName, scenarioName, ViewerSettingsFileName)
            : GetViewerSettingsPath(projectPath, scenarioName);
    }

    /// <summary>
    /// The name is trimmed and each invalid file-name character is replaced with '_', so "A/B"
    /// becomes "A_B". A blank name uses DefaultScenarioName.
    /// </summary>
    private static string NormalizeScenarioName(string? scenarioName)
    {
        string normalized = string.IsNullOrWhiteSpace(scenarioName)
            ? DefaultScenarioName
            : scenarioName.Trim();
        foreach (char invalid in Path.GetInvalidFileNameChars())
        {
            normalized = normalized.Replace(invalid, '_');
        }
        return string.IsNullOrWhiteSpace(normalized) ? DefaultScenarioName : normalized;
    }

    private static string GetViewerSettingsPath(string projectFolder, string scenarioName)
    {
        return Path.Combine(projectFolder, AquaViewFolderName, scenarioName, ViewerSettingsFileName);
    }

    /// <summary>
    /// An exception from the project service becomes null, so path resolution falls through to the
    /// temp folder.
    /// </summary>
    private static string? TryGetCurrentProjectFolder()
    {
        try
        {
            return ProjectService.GetInstance()?.GetProjectFolder(false);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// An exception from the asset service becomes null, which NormalizeScenarioName turns into the
    /// default scenario.
    /// </summary>
    private static string? TryGetActiveScenario()
    {
        try
        {
            return AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// WGS84 longitude/latitude bounds are preferred over projected X/Y bounds. The invariant
    /// culture keeps '.' as the decimal separator, so -1.5 is never written as -1,5 and the JSON
    /// stays valid. The text "null" is returned when neither set of bounds exists.
    /// </summary>
    private static string BuildDataBoundsJson(DataLoader loader)
    {
        var culture = CultureInfo.InvariantCulture;
        if (loader.HasWGS84Bounds)
        {
            return $"{{\"minLon\":{loader.MinLon.ToString(culture)},\"maxLon\":{loader.MaxLon.ToString(culture)},\"minLat\":{loader.MinLat.ToString(culture)},\"maxLat\":{loader.MaxLat.ToString(culture)}}}";
        }
        if (loader.HasBounds)
        {
            return $"{{\"minX\":{loader.MinX.ToString(culture)},\"maxX\":{loader.MaxX.ToString(culture)},\"minY\":{loader.MinY.ToString(culture)},\"maxY\":{loader.MaxY.ToString(culture)}}}";
        }
        return "null";
    }

    private static AquaViewReadResult NotReady(AquaViewReadRequest request, string message)
    {
        return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), message);
    }
}
