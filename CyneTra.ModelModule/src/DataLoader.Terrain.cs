/*
 * Builds and inspects a terrain tile cache for the loader's scenario. BuildTerrainCacheAsync finds
 * the elevation raster that the model file names in the active map and writes a manifest marked
 * building. It then renders every Web Mercator tile covering the mesh's lon/lat bounds at each
 * zoom, sampling the raster once per pixel, and rewrites the manifest as complete.
 * InspectTerrainCache reads the manifest and tile folder back to decide whether the cache can be
 * reused.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using Newtonsoft.Json;

namespace CyneTra.ModelModule;

/// <summary>
/// The terrain half of DataLoader: a terrarium tile cache of the 2D area's elevation layer under
/// the project's AquaView/&lt;scenario&gt;/Terrain folder (manifest.json and tiles/{z}/{x}/{y}.png).
/// </summary>
public sealed partial class DataLoader
{
    private const int TerrainMinZoom = 10;
    private const int TerrainMaxZoom = 15;
    private const int TerrainTileSize = 256;

    /// <summary>The terrain root of the loader's scenario; empty without a project folder.</summary>
    public string TerrainCachePath
    {
        get
        {
            // Without a project folder there is nowhere to keep a cache, so callers receive an
            // empty path.
            string? projectFolder = ProjectService.GetInstance()?.GetProjectFolder(false);
            if (string.IsNullOrWhiteSpace(projectFolder)) return string.Empty;
            // The scenario falls back from the loader's own name to the active scenario, then to
            // the default scenario name.
            string scenario = string.IsNullOrWhiteSpace(ScenarioName)
                ? AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? FloodViewerAquaViewProjectPaths.DefaultScenarioName
                : ScenarioName;
            return FloodViewerAquaViewProjectPaths.GetTerrainRootPath(projectFolder, scenario);
        }
    }

    /// <summary>
    /// Without valid WGS84 bounds these are all zeros, and a build then covers only the one tile
    /// containing lon 0, lat 0 at each zoom.
    /// </summary>
    public (double minLon, double maxLon, double minLat, double maxLat) TerrainBounds =>
        HasWGS84Bounds ? (MinLon, MaxLon, MinLat, MaxLat) : (0d, 0d, 0d, 0d);

    /// <summary>The elevation (DEM) layer of the model's first 2D area, read from the model file.</summary>
    public string? GetCurrentElevationLayerName()
    {
        if (string.IsNullOrWhiteSpace(ModelPath) || !File.Exists(ModelPath)) return null;
        // Only the first 2D area's DEM counts; a model with no areas gives null.
        var model = JsonConvert.DeserializeObject<TwoDModelInfo>(File.ReadAllText(ModelPath));
        return model?.TwoDAreas?.FirstOrDefault()?.DEM;
    }

    public bool HasRasterLayer() => FindElevationLayer() is not null;

    private RasterLayer? FindElevationLayer()
    {
        string? name = GetCurrentElevationLayerName();
        // The layer is found by that name in the active map, searching into group layers, and must
        // be a raster layer.
        return string.IsNullOrWhiteSpace(name) ? null : MapView.Active?.Map?.FindLayers(name, true).OfType<RasterLayer>().FirstOrDefault();
    }

    /// <summary>
    /// Reads the cache manifest and tile folder. With validation, a cache built from another
    /// elevation layer reports ElevationLayerChanged.
    /// </summary>
    public TerrainCacheInspection InspectTerrainCache(bool includeValidation)
    {
        string root = TerrainCachePath;
        if (string.IsNullOrWhiteSpace(root))
            return new TerrainCacheInspection(TerrainCacheStatus.Missing, null, null, TerrainBaselineStatus.NotApplicable, null);
        string tilePath = Path.Combine(root, FloodViewerAquaViewProjectPaths.TilesFolderName);
        string manifestPath = Path.Combine(root, FloodViewerAquaViewProjectPaths.ScenarioManifestFileName);
        if (!File.Exists(manifestPath))
            return new TerrainCacheInspection(TerrainCacheStatus.Missing, tilePath, null, TerrainBaselineStatus.NotApplicable, null);
        // The raw manifest text is returned as it is, alongside the parsed form.
        string manifestJson = File.ReadAllText(manifestPath);
        TerrainCacheManifest? manifest = TerrainCacheManifestStore.Read(manifestPath);
        // Any PNG anywhere under the tiles folder counts as having tiles.
        bool hasTiles = Directory.Exists(tilePath) && Directory.EnumerateFiles(tilePath, "*.png", SearchOption.AllDirectories).Any();
        var inspection = TerrainCacheManifestInspection.Inspect(manifest, hasTiles);
        // The checks run in order, so a manifest still marked building wins even when tiles exist.
        // The layer-name comparison ignores case and runs only with validation, and only once
        // usable tiles are present.
        TerrainCacheStatus status =
            string.Equals(manifest?.BuildStatus, "building", StringComparison.OrdinalIgnoreCase) ? TerrainCacheStatus.Building
            : !hasTiles ? TerrainCacheStatus.TilesDirectoryMissing
            : !inspection.HasUsableCompletedTiles ? TerrainCacheStatus.Missing
            : includeValidation && !string.Equals(manifest!.ElevationLayerName, GetCurrentElevationLayerName(), StringComparison.OrdinalIgnoreCase)
                ? TerrainCacheStatus.ElevationLayerChanged
                : TerrainCacheStatus.ReusableCache;
        return new TerrainCacheInspection(status, tilePath, manifestJson, inspection.BaselineStatus, inspection.BaselineElevation);
    }

    /// <summary>
    /// Samples the elevation layer into terrarium tiles over the mesh bounds for zooms 10 to 15,
    /// then marks the manifest complete.
    /// </summary>
    public Task BuildTerrainCacheAsync(CancellationToken cancellationToken) => QueuedTask.Run(() =>
    {
        // The whole build runs inside ArcGIS Pro's QueuedTask, because layer and raster access
        // must happen there.
        RasterLayer layer = FindElevationLayer() ?? throw new InvalidOperationException("The elevation layer is not in the active map.");
        using var raster = layer.GetRaster();
        SpatialReference rasterReference = raster.GetSpatialReference();
        var (minLon, maxLon, minLat, maxLat) = TerrainBounds;
        string root = TerrainCachePath, manifestPath = Path.Combine(root, FloodViewerAquaViewProjectPaths.ScenarioManifestFileName);
        var manifest = new TerrainCacheManifest
        {
            CacheFormatVersion = 1, ModelName = Path.GetFileName(Path.GetDirectoryName(ModelPath)) ?? string.Empty,
            ScenarioName = ScenarioName, ElevationLayerName = layer.Name, SourceRasterPath = layer.Name,
            SourceSpatialReferenceSummary = $"WKID={rasterReference.Wkid}", SourceSpatialReferenceWkid = rasterReference.Wkid,
            MinLon = minLon, MaxLon = maxLon, MinLat = minLat, MaxLat = maxLat,
            MinZoom = TerrainMinZoom, MaxZoom = TerrainMaxZoom, BuildStatus = "building", GeneratedAtUtc = DateTime.UtcNow
        };
        // The manifest is written as building before any tile, so InspectTerrainCache reports
        // Building while the build runs. If the loop throws, including on cancellation, the
        // manifest stays marked building.
        TerrainCacheManifestStore.WriteAtomically(manifestPath, manifest);
        int width = raster.GetWidth(), height = raster.GetHeight(), written = 0;
        for (int zoom = TerrainMinZoom; zoom <= TerrainMaxZoom; zoom++)
        {
            // Tile y grows southward, so the north-west corner gives the smallest x and y, and the
            // south-east corner gives the largest.
            var (x0, y0) = TileOf(minLon, maxLat, zoom);
            var (x1, y1) = TileOf(maxLon, minLat, zoom);
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                {
                    // Cancellation is checked once per tile, not once per pixel.
                    cancellationToken.ThrowIfCancellationRequested();
                    using var bitmap = new Bitmap(TerrainTileSize, TerrainTileSize);
                    for (int py = 0; py < TerrainTileSize; py++)
                        for (int px = 0; px < TerrainTileSize; px++)
                        {
                            // Each pixel's center is turned back from tile coordinates into
                            // lon/lat with the inverse Web Mercator formulas, then projected into
                            // the raster's own spatial reference.
                            double n = Math.PI - 2 * Math.PI * (y + (py + 0.5) / TerrainTileSize) / (1 << zoom);
                            double lon = (x + (px + 0.5) / TerrainTileSize) / (1 << zoom) * 360 - 180;
                            double lat = 180 / Math.PI * Math.Atan(Math.Sinh(n));
                            var point = (MapPoint)GeometryEngine.Instance.Project(MapPointBuilderEx.CreateMapPoint(lon, lat, SpatialReferences.WGS84), rasterReference);
                            var cell = raster.MapToPixel(point.X, point.Y);
                            // Pixels that fall outside the raster get elevation 0.
                            double elevation = cell.Item1 >= 0 && cell.Item1 < width && cell.Item2 >= 0 && cell.Item2 < height
                                ? Convert.ToDouble(raster.GetPixelValue(0, cell.Item1, cell.Item2)) : 0d;
                            // Terrarium: elevation + 32768 = R * 256 + G + B / 256.
                            double value = Math.Max(0, Math.Min(65535.99, elevation + 32768));
                            // For example, elevation 100.5 gives value 32868.5, so R = 128, G =
                            // 32868 % 256 = 100 and B = 0.5 * 256 = 128. The clamp above keeps R
                            // within 0..255.
                            bitmap.SetPixel(px, py, Color.FromArgb((int)(value / 256), (int)value % 256, (int)((value - Math.Floor(value)) * 256)));
                        }
                    // Tiles are saved to tiles/{zoom}/{x}/{y}.png under the terrain root,
                    // replacing any earlier tile at that path.
                    string tileFile = Path.Combine(root, FloodViewerAquaViewProjectPaths.TilesFolderName, zoom.ToString(), x.ToString(), y + ".png");
                    Directory.CreateDirectory(Path.GetDirectoryName(tileFile)!);
                    bitmap.Save(tileFile, ImageFormat.Png);
                    written++;
                }
        }
        // The manifest is marked complete, with the tile count and the zoom range "10-15", only
        // after every tile has been written.
        manifest.BuildStatus = "complete";
        manifest.CompletedTiles = written;
        manifest.CompletedZooms = $"{TerrainMinZoom}-{TerrainMaxZoom}";
        TerrainCacheManifestStore.WriteAtomically(manifestPath, manifest);
    });

    private static (int X, int Y) TileOf(double lon, double lat, int zoom)
    {
        // Latitude is clamped to ±85.0511, the Web Mercator limit, and x and y are clamped into
        // 0..n-1. For example, lon 0, lat 0 at zoom 10 gives n = 1024 and tile (512, 512).
        double latRad = Math.Max(-85.0511, Math.Min(85.0511, lat)) * Math.PI / 180;
        int n = 1 << zoom;
        int x = (int)Math.Floor((lon + 180) / 360 * n);
        int y = (int)Math.Floor((1 - Math.Log(Math.Tan(latRad) + 1 / Math.Cos(latRad)) / Math.PI) / 2 * n);
        return (Math.Max(0, Math.Min(n - 1, x)), Math.Max(0, Math.Min(n - 1, y)));
    }
}
