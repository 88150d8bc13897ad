/*
 * Builds GeoJSON map layers from CCTV inspection data in a project folder: a line layer of
 * inspected pipes scored by peak score, and a point layer of defects placed along those pipes.
 * LoadLayersAsync runs LoadLayers on the thread pool. For each requested layer, LoadLayers either
 * reads a cached GeoJSON file or rebuilds it by joining the project's inspection JSON to pipe
 * geometry from a cached conduit GeoJSON, keyed by asset id. Each cache file has a manifest
 * holding a SHA-256 signature of the inputs, so changed options, score filter or source file write
 * times force a rebuild. Progress is reported per inspection, and diagnostics go to debug output
 * and an appended log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CyneTra.AssetModule.Service
{
    /// <summary>
    /// The class holds only immutable options and resolves every path and signature afresh on each
    /// call. The cache files on disk are the only state carried from one load to the next.
    /// </summary>
    public sealed class DashboardInspectionLayerLoader
    {
        /// <summary>
        /// Static, so every loader instance in the process serializes its appends to the shared log
        /// file through one lock. It guards only the file write, not the debug output.
        /// </summary>
        private static readonly object InspectionDiagnosticLogSync = new object();
        /// <summary>
        /// Written into each manifest and checked by IsExportCacheCurrent. Raising it makes every
        /// existing manifest fail that check, so all cached layers are rebuilt on the next load.
        /// </summary>
        private const int ExportCacheVersion = 9;
        /// <summary>
        /// This id is also the GeoJSON cache file name prefix, the key NormalizeEnabledLayerIds
        /// accepts and each feature's assetType. Renaming it leaves existing cache files unused.
        /// </summary>
        private const string PipeInspectionLayerId = "inspection-pipe-inspection";
        private const string PipeInspectionLayerLabel = "Pipe Inspection";
        private const string HeatMapLayerId = "inspection-defect-heatmap";
        private const string HeatMapLayerLabel = "Defects";

        private readonly DashboardInspectionLayerLoaderOptions _options;

        public DashboardInspectionLayerLoader(DashboardInspectionLayerLoaderOptions options = null)
        {
            // With no options, the three values passed are null. The project folder then resolves
            // to null, the export folder is empty, and both layers come back as empty feature
            // collections without any cache file being written.
            _options = options ?? new DashboardInspectionLayerLoaderOptions(null, null, null);
        }

        public string GetConfigJson()
        {
            // These are the same id, label, geometryType, visible and exposeInspections values
            // that LoadLayers emits, minus geoJson. The two places must be changed together.
            var layers = new[]
            {
                new
                {
                    id = PipeInspectionLayerId,
                    label = PipeInspectionLayerLabel,
                    geometryType = "line",
                    visible = true,
                    exposeInspections = true
                },
                new
                {
                    id = HeatMapLayerId,
                    label = HeatMapLayerLabel,
                    geometryType = "heatmap",
                    visible = true,
                    exposeInspections = false
                }
            };

            return Newtonsoft.Json.JsonConvert.SerializeObject(new { layers });
        }

        public Task<string> LoadLayersAsync(IReadOnlyList<string> enabledLayerIds, int? selectedDefectScore, int? selectedPipeInspectionScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress = null)
        {
            // The token goes both to Task.Run, so a token cancelled before the work starts yields
            // a cancelled task, and into LoadLayers, where it is checked per inspection and per
            // defect condition.
            return Task.Run(() => LoadLayers(enabledLayerIds, selectedDefectScore, selectedPipeInspectionScore, cancellationToken, progress), cancellationToken);
        }

        private string LoadLayers(IReadOnlyList<string> enabledLayerIds, int? selectedDefectScore, int? selectedPipeInspectionScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The set is never empty, so at least one layer is always built.
            var enabled = NormalizeEnabledLayerIds(enabledLayerIds);
            LogInspectionDiagnostic($"LoadLayers start defectScore={selectedDefectScore?.ToString(CultureInfo.InvariantCulture) ?? "all"}, " +
                                    $"pipeInspectionScore={selectedPipeInspectionScore?.ToString(CultureInfo.InvariantCulture) ?? "all"}, " +
                                    $"enabledLayerIds={string.Join(",", enabled)}, " +
                                    $"projectContext={!string.IsNullOrWhiteSpace(_options.ProjectFolder)}");
            // Layers are appended pipe layer first and heat map second, whatever order the caller
            // listed the ids in.
            var layers = new List<object>(2);
            if (enabled.Contains(PipeInspectionLayerId))
            {
                // geoJson is already serialized text. It therefore appears in the output as a JSON
                // string property, not as a nested object, and the consumer must parse it a second
                // time.
                var geoJson = EnsurePipeInspectionGeoJson(selectedPipeInspectionScore, cancellationToken, progress);
                layers.Add(new
                {
                    id = PipeInspectionLayerId,
                    label = PipeInspectionLayerLabel,
                    geometryType = "line",
                    visible = true,
                    exposeInspections = true,
                    geoJson
                });
            }

            if (enabled.Contains(HeatMapLayerId))
            {
                var geoJson = EnsureDefectHeatMapGeoJson(selectedDefectScore, cancellationToken, progress);
                layers.Add(new
                {
                    id = HeatMapLayerId,
                    label = HeatMapLayerLabel,
                    geometryType = "heatmap",
                    visible = true,
                    exposeInspections = false,
                    geoJson
                });
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(new { layers });
        }

        /// <summary>
        /// Only the two known layer ids survive, compared without regard to case. The caller's
        /// casing is kept, and the case-insensitive set still matches the constants. For example,
        /// ["INSPECTION-DEFECT-HEATMAP", "other"] yields just the heat map.
        /// </summary>
        private static HashSet<string> NormalizeEnabledLayerIds(IReadOnlyList<string> enabledLayerIds)
        {
            var enabled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (enabledLayerIds != null)
            {
                foreach (var layerId in enabledLayerIds)
                {
                    if (string.Equals(layerId, PipeInspectionLayerId, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(layerId, HeatMapLayerId, StringComparison.OrdinalIgnoreCase))
                    {
                        enabled.Add(layerId);
                    }
                }
            }

            // Null, empty or all-unknown input means "everything", so both layers are enabled.
            if (enabled.Count == 0)
            {
                enabled.Add(PipeInspectionLayerId);
                enabled.Add(HeatMapLayerId);
            }

            return enabled;
        }

        /// <summary>
        /// Cache-or-build step for the pipe layer; EnsureDefectHeatMapGeoJson follows the same
        /// steps with its own file names.
        /// </summary>
        private string EnsurePipeInspectionGeoJson(int? selectedScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress)
        {
            var exportFolder = ResolveDashboardInspectionExportFolder();
            // Without a project folder there is nowhere to cache. An empty collection is returned
            // and nothing is written.
            if (string.IsNullOrWhiteSpace(exportFolder))
            {
                return EmptyFeatureCollection();
            }

            Directory.CreateDirectory(exportFolder);
            // A score of 3 gives "inspection-pipe-inspection-score-3.geojson" and
            // "pipe-inspection-manifest-score-3.json". Null, 0 or 6 all count as no filter in
            // IsScoreFilter and share the unsuffixed files.
            var scopeSuffix = IsScoreFilter(selectedScore) ? $"-score-{selectedScore.Value}" : string.Empty;
            var geoJsonPath = Path.Combine(exportFolder, PipeInspectionLayerId + scopeSuffix + ".geojson");
            var manifestPath = Path.Combine(exportFolder, "pipe-inspection-manifest" + scopeSuffix + ".json");
            var signature = BuildExportSignature("pipe-inspection", selectedScore);
            // A cache hit needs both files present, plus a manifest with the current version and
            // an identical signature.
            if (IsExportCacheCurrent(manifestPath, geoJsonPath, signature))
            {
                var cachedGeoJson = File.ReadAllText(geoJsonPath);
                ReportLayerComplete(progress, "Reading cached CCTV inspection layer", PipeInspectionLayerId, PipeInspectionLayerLabel);
                return cachedGeoJson;
            }

            // The exporter never returns null here. When there is no source or no feature matches,
            // an empty collection is still written and cached until the signature inputs change.
            var geoJson = ExportPipeInspectionGeoJson(selectedScore, cancellationToken, progress);
            // The GeoJSON is written before the manifest. If this write throws, the old manifest
            // and its old signature stay on disk and the next load rebuilds.
            File.WriteAllText(geoJsonPath, geoJson);
            // Only version and signature are read back by IsExportCacheCurrent. The other manifest
            // fields are descriptive.
            File.WriteAllText(manifestPath, Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                source = "aquaview-dashboard-inspection-export",
                version = ExportCacheVersion,
                generatedUtc = DateTime.UtcNow,
                signature,
                scoreFilter = IsScoreFilter(selectedScore) ? selectedScore : null,
                layers = new[]
                {
                    new
                    {
                        id = PipeInspectionLayerId,
                        fileName = Path.GetFileName(geoJsonPath),
                        label = PipeInspectionLayerLabel,
                        geometryType = "line"
                    }
                }
            }, Newtonsoft.Json.Formatting.Indented));
            ReportLayerComplete(progress, "Building CCTV inspection layer", PipeInspectionLayerId, PipeInspectionLayerLabel);
            return geoJson;
        }

        private string EnsureDefectHeatMapGeoJson(int? selectedScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress)
        {
            var exportFolder = ResolveDashboardInspectionExportFolder();
            if (string.IsNullOrWhiteSpace(exportFolder))
            {
                return EmptyFeatureCollection();
            }

            Directory.CreateDirectory(exportFolder);
            var scopeSuffix = IsScoreFilter(selectedScore) ? $"-score-{selectedScore.Value}" : string.Empty;
            var geoJsonPath = Path.Combine(exportFolder, HeatMapLayerId + scopeSuffix + ".geojson");
            // The manifest name differs from the pipe layer's, so the two layers keep separate
            // cache entries in the same folder.
            var manifestPath = Path.Combine(exportFolder, "inspection-manifest" + scopeSuffix + ".json");
            var signature = BuildExportSignature("defect-heatmap", selectedScore);
            if (IsExportCacheCurrent(manifestPath, geoJsonPath, signature))
            {
                var cachedGeoJson = File.ReadAllText(geoJsonPath);
                ReportLayerComplete(progress, "Reading cached CCTV defect layer", HeatMapLayerId, HeatMapLayerLabel);
                return cachedGeoJson;
            }

            var geoJson = ExportDefectHeatMapGeoJson(selectedScore, cancellationToken, progress);
            File.WriteAllText(geoJsonPath, geoJson);
            File.WriteAllText(manifestPath, Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                source = "aquaview-dashboard-inspection-export",
                version = ExportCacheVersion,
                generatedUtc = DateTime.UtcNow,
                signature,
                scoreFilter = IsScoreFilter(selectedScore) ? selectedScore : null,
                layers = new[]
                {
                    new
                    {
                        id = HeatMapLayerId,
                        fileName = Path.GetFileName(geoJsonPath),
                        label = HeatMapLayerLabel,
                        geometryType = "heatmap"
                    }
                }
            }, Newtonsoft.Json.Formatting.Indented));
            ReportLayerComplete(progress, "Building CCTV defect layer", HeatMapLayerId, HeatMapLayerLabel);
            return geoJson;
        }

        /// <summary>
        /// A null result, meaning no usable source or zero features, becomes an empty collection.
        /// Callers therefore always receive valid FeatureCollection text.
        /// </summary>
        private string ExportDefectHeatMapGeoJson(int? selectedScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress)
        {
            var standaloneHeatMap = TryExportInspectionJsonDefectGeoJson(selectedScore, cancellationToken, progress);
            if (standaloneHeatMap != null)
            {
                return standaloneHeatMap;
            }

            return EmptyFeatureCollection();
        }

        private string ExportPipeInspectionGeoJson(int? selectedScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress)
        {
            // Same fallback rule as the heat map: null from the exporter becomes an empty
            // collection.
            var standalonePipeInspection = TryExportInspectionJsonPipeGeoJson(selectedScore, cancellationToken, progress);
            if (standalonePipeInspection != null)
            {
                return standalonePipeInspection;
            }

            return EmptyFeatureCollection();
        }

        /// <summary>
        /// Emits one line feature per active inspection whose rounded peak score is positive,
        /// matches the filter and whose PipeID has cached geometry. Returns null when either input
        /// is unavailable or nothing qualifies.
        /// </summary>
        private string TryExportInspectionJsonPipeGeoJson(int? selectedScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress)
        {
            var inspectionJsonPath = ResolveStandaloneInspectionJsonFile();
            var conduitGeometryByAssetId = ReadCachedConduitGeometryByAssetId();
            // Both sources are required. Inspections without geometry cannot be drawn, and
            // geometry without inspections has nothing to show.
            if (string.IsNullOrWhiteSpace(inspectionJsonPath) || conduitGeometryByAssetId.Count == 0)
            {
                LogInspectionDiagnostic($"Standalone pipe inspection source unavailable " +
                                        $"inspectionJsonExists={File.Exists(inspectionJsonPath)}, " +
                                        $"cachedConduitGeometryCount={conduitGeometryByAssetId.Count}");
                return null;
            }

            var root = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(inspectionJsonPath));
            // A root without a Name falls back to the inspection file name without extension.
            var inspectionName = (string)root["Name"] ?? Path.GetFileNameWithoutExtension(inspectionJsonPath);
            var features = new Newtonsoft.Json.Linq.JArray();
            // Materialized so the total count is known up front for progress percentages.
            var inspections = EnumerateInspectionJsonItems(root).ToArray();
            var progressReporter = new LayerProgressReporter(progress, "Building CCTV inspection features", PipeInspectionLayerId, PipeInspectionLayerLabel, inspections.Length);
            // Forced, so the consumer sees this stage start at zero even when the throttled
            // percent would not change.
            progressReporter.Report(0, force: true);
            for (var inspectionIndex = 0; inspectionIndex < inspections.Length; inspectionIndex++)
            {
                var inspection = inspections[inspectionIndex];
                // The finally block advances progress for every inspection, including skipped ones
                // and the one where cancellation throws.
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!IsInspectionJsonActive(inspection))
                    {
                        continue;
                    }

                    // PeakScore 2.5 becomes bucket 3, and 0.3 becomes 1. A missing, zero or
                    // negative PeakScore becomes 0 and is dropped even when no filter is set.
                    var score = NormalizeScoreBucket(ReadJsonDouble(inspection, "PeakScore"));
                    if (score <= 0 || !MatchesSelectedScoreBucket(score, selectedScore))
                    {
                        continue;
                    }

                    var pipeId = ReadJsonString(inspection, "PipeID");
                    // The lookup uses the trimmed id, and the dictionary ignores case. Several
                    // inspections of the same pipe each produce their own feature.
                    if (string.IsNullOrWhiteSpace(pipeId) || !conduitGeometryByAssetId.TryGetValue(pipeId.Trim(), out var geometry))
                    {
                        continue;
                    }

                    // DeepClone gives each feature its own geometry copy, since one cached pipe
                    // geometry can back several features.
                    features.Add(new Newtonsoft.Json.Linq.JObject
                    {
                        ["type"] = "Feature",
                        ["geometry"] = geometry.DeepClone(),
                        ["properties"] = new Newtonsoft.Json.Linq.JObject
                        {
                            ["assetType"] = PipeInspectionLayerId,
                            ["label"] = PipeInspectionLayerLabel,
                            ["inspectionName"] = inspectionName,
                            ["inspectionId"] = ReadJsonLong(inspection, "InspectionID"),
                            ["assetId"] = pipeId.Trim(),
                            ["pipeId"] = pipeId.Trim(),
                            ["sourceId"] = ReadJsonString(inspection, "SourceID"),
                            ["upstreamNode"] = ReadJsonString(inspection, "Upstream_MH"),
                            ["downstreamNode"] = ReadJsonString(inspection, "Downstream_MH"),
                            ["peakScore"] = score,
                            ["score"] = score
                        }
                    });
                }
                finally
                {
                    progressReporter.Report(inspectionIndex + 1);
                }
            }

            LogInspectionDiagnostic($"Standalone pipe inspection export featureCount={features.Count}");
            // Null rather than an empty collection, so ExportPipeInspectionGeoJson supplies the
            // empty result and logs show the zero count.
            return features.Count == 0
                ? null
                : new Newtonsoft.Json.Linq.JObject
                {
                    ["type"] = "FeatureCollection",
                    ["features"] = features
                }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Emits one point feature per matching condition of each active inspection, placed along
        /// its pipe in proportion to the condition's distance over the surveyed length.
        /// </summary>
        private string TryExportInspectionJsonDefectGeoJson(int? selectedScore, CancellationToken cancellationToken, IProgress<DashboardInspectionLayerProgress> progress)
        {
            var inspectionJsonPath = ResolveStandaloneInspectionJsonFile();
            var conduitGeometryByAssetId = ReadCachedConduitGeometryByAssetId();
            if (string.IsNullOrWhiteSpace(inspectionJsonPath) || conduitGeometryByAssetId.Count == 0)
            {
                LogInspectionDiagnostic($"Standalone defect heatmap source unavailable " +
                                        $"inspectionJsonExists={File.Exists(inspectionJsonPath)}, " +
                                        $"cachedConduitGeometryCount={conduitGeometryByAssetId.Count}");
                return null;
            }

            var root = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(inspectionJsonPath));
            var inspectionName = (string)root["Name"] ?? Path.GetFileNameWithoutExtension(inspectionJsonPath);
            var features = new Newtonsoft.Json.Linq.JArray();
            var inspections = EnumerateInspectionJsonItems(root).ToArray();
            var progressReporter = new LayerProgressReporter(progress, "Building CCTV defect features", HeatMapLayerId, HeatMapLayerLabel, inspections.Length);
            progressReporter.Report(0, force: true);
            for (var inspectionIndex = 0; inspectionIndex < inspections.Length; inspectionIndex++)
            {
                var inspection = inspections[inspectionIndex];
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (!IsInspectionJsonActive(inspection))
                    {
                        continue;
                    }

                    var pipeId = ReadJsonString(inspection, "PipeID");
                    if (string.IsNullOrWhiteSpace(pipeId) || !conduitGeometryByAssetId.TryGetValue(pipeId.Trim(), out var geometry))
                    {
                        continue;
                    }

                    // Only LineString and MultiLineString geometry yields coordinates. Other
                    // types, or lines with fewer than two points, skip the whole inspection.
                    var coordinates = FlattenLineCoordinates(geometry);
                    if (coordinates.Count < 2)
                    {
                        continue;
                    }

                    // A missing or non-positive Length_Surveyed falls back to Total_Length. If
                    // both are non-positive, every condition lands on the pipe's first point.
                    var surveyedLength = ReadJsonDouble(inspection, "Length_Surveyed");
                    if (surveyedLength <= 0)
                    {
                        surveyedLength = ReadJsonDouble(inspection, "Total_Length");
                    }

                    var conditions = inspection["Conditions"] as Newtonsoft.Json.Linq.JArray;
                    // Inspections without a Conditions array, or with non-object entries,
                    // contribute no points.
                    foreach (var condition in conditions?.OfType<Newtonsoft.Json.Linq.JObject>() ?? Enumerable.Empty<Newtonsoft.Json.Linq.JObject>())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var rawScore = ReadJsonDouble(condition, "Score");
                        // The filter rounds the clamped raw score. 3.5 matches 4, 9 matches 5, and
                        // a missing score reads as 0, is clamped to 1 and so matches filter 1.
                        if (!MatchesSelectedScore(rawScore, selectedScore))
                        {
                            continue;
                        }

                        // The condition's distance is scaled to the drawn line's length, so survey
                        // units and map units never need to agree.
                        var point = InterpolateCachedLinePoint(coordinates, ReadJsonDouble(condition, "Distance"), surveyedLength);
                        if (!point.HasValue)
                        {
                            continue;
                        }

                        // score is the clamped but unrounded value, while rawScore keeps the
                        // number exactly as read. distance is the raw survey distance, not a map
                        // length.
                        features.Add(new Newtonsoft.Json.Linq.JObject
                        {
                            ["type"] = "Feature",
                            ["geometry"] = new Newtonsoft.Json.Linq.JObject
                            {
                                ["type"] = "Point",
                                ["coordinates"] = new Newtonsoft.Json.Linq.JArray(point.Value.X, point.Value.Y)
                            },
                    ["properties"] = new Newtonsoft.Json.Linq.JObject
                    {
                        ["assetType"] = HeatMapLayerId,
                        ["label"] = HeatMapLayerLabel,
                        ["inspectionName"] = inspectionName,
                        ["inspectionId"] = ReadJsonLong(inspection, "InspectionID"),
                        ["conditionId"] = ReadJsonLong(condition, "ConditionID"),
                        ["assetId"] = pipeId.Trim(),
                        ["pipeId"] = pipeId.Trim(),
                        ["code"] = ReadJsonString(condition, "PACP_Code"),
                        ["score"] = NormalizeScore(rawScore),
                        ["rawScore"] = rawScore,
                        ["distance"] = ReadJsonDouble(condition, "Distance"),
                        ["continuous"] = ReadJsonString(condition, "Continuous")
                    }
                        });
                    }
                }
                finally
                {
                    progressReporter.Report(inspectionIndex + 1);
                }
            }

            LogInspectionDiagnostic($"Standalone defect heatmap export featureCount={features.Count}");
            return features.Count == 0
                ? null
                : new Newtonsoft.Json.Linq.JObject
                {
                    ["type"] = "FeatureCollection",
                    ["features"] = features
                }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Planar Euclidean distance in whatever units the geometry uses. Interpolation relies only
        /// on ratios of these lengths.
        /// </summary>
        private static double Distance(double x1, double y1, double x2, double y2)
        {
            var dx = x2 - x1;
            var dy = y2 - y1;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// The hash covers every input that can change an export: layer kind, asset category,
        /// project folder, active inspection name, resolved inspection file and its write time,
        /// conduit cache path and its write time, and the score filter.
        /// </summary>
        private string BuildExportSignature(string layerKind, int? selectedScore)
        {
            var payload = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                layers = layerKind,
                assetCategory = ResolveAssetCategory(),
                projectFolder = ResolveProjectFolder(),
                activeInspectionName = ResolveActiveInspectionName(),
                inspectionJson = ResolveStandaloneInspectionJsonFile(),
                inspectionJsonModifiedUtc = GetFileModifiedUtc(ResolveStandaloneInspectionJsonFile()),
                cachedConduitGeoJson = ResolveCachedConduitGeoJsonPath(),
                cachedConduitGeoJsonModifiedUtc = GetFileModifiedUtc(ResolveCachedConduitGeoJsonPath()),
                scoreFilter = IsScoreFilter(selectedScore) ? selectedScore : null
            });
            using var sha = SHA256.Create();
            // Convert.ToHexString yields 64 uppercase hex characters. IsExportCacheCurrent
            // compares them ordinally.
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(payload)));
        }

        /// <summary>
        /// Any read or parse failure counts as stale, so a corrupt manifest triggers a rebuild
        /// instead of an error.
        /// </summary>
        private static bool IsExportCacheCurrent(string manifestPath, string geoJsonPath, string signature)
        {
            if (!File.Exists(manifestPath) || !File.Exists(geoJsonPath))
            {
                return false;
            }

            try
            {
                var manifest = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(manifestPath));
                // A missing or non-numeric version casts to null and fails the comparison, as does
                // a missing signature.
                return (int?)manifest["version"] == ExportCacheVersion &&
                       string.Equals((string)manifest["signature"], signature, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The cache lives inside the project, under .aquaview/dashboard/inspection. An empty
        /// string means no project.
        /// </summary>
        private string ResolveDashboardInspectionExportFolder()
        {
            var projectFolder = ResolveProjectFolder();
            return string.IsNullOrWhiteSpace(projectFolder)
                ? string.Empty
                : Path.Combine(projectFolder, ".aquaview", "dashboard", "inspection");
        }

        /// <summary>
        /// Whitespace-only folders are treated as absent, so every caller can test for null or
        /// whitespace alone.
        /// </summary>
        private string ResolveProjectFolder()
        {
            return string.IsNullOrWhiteSpace(_options.ProjectFolder) ? null : _options.ProjectFolder;
        }

        /// <summary>
        /// Any value other than "water", ignoring case, maps to "sewer". In this class it only
        /// feeds the export signature.
        /// </summary>
        private string ResolveAssetCategory()
        {
            if (string.IsNullOrWhiteSpace(_options.AssetCategory))
            {
                return "sewer";
            }

            return _options.AssetCategory.Equals("water", StringComparison.OrdinalIgnoreCase) ? "water" : "sewer";
        }

        /// <summary>
        /// Trimmed, so " Base " and "Base" produce the same file lookup and the same signature.
        /// </summary>
        private string ResolveActiveInspectionName()
        {
            return string.IsNullOrWhiteSpace(_options.ActiveInspectionName) ? null : _options.ActiveInspectionName.Trim();
        }

        /// <summary>
        /// Resolution order: the Conduit inspection folder, else the "8" inspection folder. Within
        /// it, the active inspection name, then "Base", then any top-level JSON with Base first and
        /// the rest alphabetical. Returns null when none is found.
        /// </summary>
        private string ResolveStandaloneInspectionJsonFile()
        {
            var projectFolder = ResolveProjectFolder();
            if (string.IsNullOrWhiteSpace(projectFolder))
            {
                return null;
            }

            var inspectionFolder = Path.Combine(projectFolder, "AssetData", "Conduit", "Inspection");
            if (!Directory.Exists(inspectionFolder))
            {
                inspectionFolder = Path.Combine(projectFolder, "AssetData", "8", "Inspection");
            }
            if (!Directory.Exists(inspectionFolder))
            {
                return null;
            }

            var activeInspectionName = ResolveActiveInspectionName();
            // Null or blank names are dropped, so without an active name the search starts at
            // Base.
            var orderedNames = new[] { activeInspectionName, "Base" }.Where(name => !string.IsNullOrWhiteSpace(name));
            foreach (var name in orderedNames)
            {
                var candidate = Path.Combine(inspectionFolder, name + ".json");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }

            // Sort key 0 puts a file named Base, in any case, first; the rest follow in
            // case-insensitive path order. An empty folder yields null.
            return Directory.EnumerateFiles(inspectionFolder, "*.json", SearchOption.TopDirectoryOnly)
                .OrderBy(path => string.Equals(Path.GetFileNameWithoutExtension(path), "Base", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(path => path, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
        }

        /// <summary>
        /// Each call re-resolves the paths, including a directory scan, so every log line records
        /// the state at that moment.
        /// </summary>
        private void LogInspectionDiagnostic(string message)
        {
            var projectFolder = ResolveProjectFolder();
            var inspectionJson = ResolveStandaloneInspectionJsonFile();
            var cachedConduitGeoJson = ResolveCachedConduitGeoJsonPath();
            var text = $"[{DateTime.UtcNow:O}] {message}; " +
                       $"projectFolder={projectFolder ?? "<null>"}; " +
                       $"assetCategory={_options.AssetCategory ?? "<null>"}; " +
                       $"activeInspectionName={ResolveActiveInspectionName() ?? "<null>"}; " +
                       $"inspectionJson={inspectionJson ?? "<null>"}; " +
                       $"inspectionJsonExists={File.Exists(inspectionJson)}; " +
                       $"cachedConduitGeoJson={cachedConduitGeoJson}; " +
                       $"cachedConduitGeoJsonExists={File.Exists(cachedConduitGeoJson)}; " +
                       $"baseDirectory={AppContext.BaseDirectory}";

            // Debug output is written before the file attempt, so it appears even when the log
            // file cannot be written.
            Debug.WriteLine("[DashboardInspection] " + text);
            try
            {
                var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AquaTwin", "Logs");
                Directory.CreateDirectory(logFolder);
                var logPath = Path.Combine(logFolder, "aquaview-dashboard-inspection.log");
                // The lock keeps concurrent loaders in this process from interleaving their
                // appends.
                lock (InspectionDiagnosticLogSync)
                {
                    File.AppendAllText(logPath, text + Environment.NewLine);
                }
            }
            catch
            {
                // Diagnostics must not affect layer loading.
            }
        }

        /// <summary>
        /// Builds a case-insensitive asset id to geometry map from the cached conduit GeoJSON.
        /// Later features with a repeated id overwrite earlier ones. A missing file gives an empty
        /// map.
        /// </summary>
        private Dictionary<string, Newtonsoft.Json.Linq.JToken> ReadCachedConduitGeometryByAssetId()
        {
            var geometryByAssetId = new Dictionary<string, Newtonsoft.Json.Linq.JToken>(StringComparer.OrdinalIgnoreCase);
            var cachedPath = ResolveCachedConduitGeoJsonPath();
            if (!File.Exists(cachedPath))
            {
                return geometryByAssetId;
            }

            try
            {
                // On a read or parse failure the map keeps whatever was collected before the
                // exception. An empty map makes both exporters report the source as unavailable.
                var root = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(cachedPath));
                var features = root["features"] as Newtonsoft.Json.Linq.JArray;
                foreach (var feature in features?.OfType<Newtonsoft.Json.Linq.JObject>() ?? Enumerable.Empty<Newtonsoft.Json.Linq.JObject>())
                {
                    var properties = feature["properties"] as Newtonsoft.Json.Linq.JObject;
                    var assetId = ReadJsonString(properties, "assetId");
                    var geometry = feature["geometry"];
                    // Only object geometries are kept, which lets FlattenLineCoordinates treat
                    // each one as a JObject.
                    if (!string.IsNullOrWhiteSpace(assetId) && geometry is Newtonsoft.Json.Linq.JObject)
                    {
                        geometryByAssetId[assetId.Trim()] = geometry;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[DashboardInspection] Cached conduit geometry could not be read: " + ex.Message);
            }

            return geometryByAssetId;
        }

        private string ResolveCachedConduitGeoJsonPath()
        {
            // The conduit cache path is fixed to the sewer conduit file whatever the asset
            // category.
            var projectFolder = ResolveProjectFolder();
            return string.IsNullOrWhiteSpace(projectFolder)
                ? null
                : Path.Combine(projectFolder, ".aquaview", "dashboard", "network", "sewer-conduit.geojson");
        }

        /// <summary>
        /// A missing or non-array Inspections property gives an empty sequence, and non-object
        /// entries are skipped.
        /// </summary>
        private static IEnumerable<Newtonsoft.Json.Linq.JObject> EnumerateInspectionJsonItems(Newtonsoft.Json.Linq.JObject root)
        {
            var inspections = root["Inspections"] as Newtonsoft.Json.Linq.JArray;
            return inspections?.OfType<Newtonsoft.Json.Linq.JObject>() ?? Enumerable.Empty<Newtonsoft.Json.Linq.JObject>();
        }

        /// <summary>
        /// An absent or null Active flag counts as active. Only an explicit false-like value
        /// excludes the inspection.
        /// </summary>
        private static bool IsInspectionJsonActive(Newtonsoft.Json.Linq.JObject inspection)
        {
            var activeToken = inspection["Active"];
            return activeToken == null || activeToken.Type == Newtonsoft.Json.Linq.JTokenType.Null || activeToken.Value<bool>();
        }

        /// <summary>
        /// Flattens LineString or MultiLineString coordinates into one list. Multi-part lines are
        /// joined end to end, so the gap between parts counts as a segment when interpolating.
        /// Other types give an empty list.
        /// </summary>
        private static List<(double X, double Y)> FlattenLineCoordinates(Newtonsoft.Json.Linq.JToken geometry)
        {
            var coordinates = new List<(double X, double Y)>();
            var type = ReadJsonString(geometry as Newtonsoft.Json.Linq.JObject, "type");
            var coordinateToken = geometry["coordinates"];
            if (coordinateToken == null)
            {
                return coordinates;
            }

            if (string.Equals(type, "LineString", StringComparison.OrdinalIgnoreCase))
            {
                AddLineCoordinates(coordinates, coordinateToken);
            }
            else if (string.Equals(type, "MultiLineString", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var line in coordinateToken.OfType<Newtonsoft.Json.Linq.JArray>())
                {
                    AddLineCoordinates(coordinates, line);
                }
            }

            return coordinates;
        }

        /// <summary>
        /// Uses only the first two values of each position, ignoring any third value, and skips
        /// positions with fewer than two.
        /// </summary>
        private static void AddLineCoordinates(List<(double X, double Y)> coordinates, Newtonsoft.Json.Linq.JToken line)
        {
            foreach (var point in line.OfType<Newtonsoft.Json.Linq.JArray>())
            {
                if (point.Count >= 2)
                {
                    coordinates.Add((point[0]?.Value<double>() ?? 0, point[1]?.Value<double>() ?? 0));
                }
            }
        }

        /// <summary>
        /// Walks the line to the point at distance/inspectionLength of its total length. For
        /// (0,0),(3,0),(3,4) the total is 7. Distance 5 over length 10 gives target 3.5, which
        /// passes the first segment (3) and lands 0.5/4 into the second, at (3,0.5).
        /// </summary>
        private static (double X, double Y)? InterpolateCachedLinePoint(IReadOnlyList<(double X, double Y)> coordinates, double distance, double inspectionLength)
        {
            if (coordinates.Count == 0)
            {
                return null;
            }

            // One point, an unknown survey length, or a zero or negative distance all place the
            // defect at the line's start.
            if (coordinates.Count == 1 || inspectionLength <= 0 || distance <= 0)
            {
                return coordinates[0];
            }

            double totalLength = 0;
            for (var i = 1; i < coordinates.Count; i++)
            {
                totalLength += Distance(coordinates[i - 1].X, coordinates[i - 1].Y, coordinates[i].X, coordinates[i].Y);
            }

            // A line whose points all coincide has no length to divide, so the start point is
            // used.
            if (totalLength <= 0)
            {
                return coordinates[0];
            }

            // The fraction is clamped to 0..1, so distances beyond the surveyed length pin to the
            // far end.
            var targetLength = Math.Max(0, Math.Min(1, distance / inspectionLength)) * totalLength;
            double traveled = 0;
            for (var i = 1; i < coordinates.Count; i++)
            {
                var start = coordinates[i - 1];
                var end = coordinates[i];
                var segmentLength = Distance(start.X, start.Y, end.X, end.Y);
                if (segmentLength <= 0)
                {
                    // Repeated points are skipped to avoid dividing by a zero segment length.
                    continue;
                }

                if (traveled + segmentLength >= targetLength)
                {
                    var ratio = (targetLength - traveled) / segmentLength;
                    return (start.X + (end.X - start.X) * ratio, start.Y + (end.Y - start.Y) * ratio);
                }

                traveled += segmentLength;
            }

            // Reached only if rounding leaves the target just past the summed segments. The last
            // point is the natural end.
            return coordinates[coordinates.Count - 1];
        }

        private static string ReadJsonString(Newtonsoft.Json.Linq.JObject obj, string fieldName)
        {
            // A null object or a missing field yields an empty string, never null, so callers can
            // trim without checks.
            return (string)obj?[fieldName] ?? string.Empty;
        }

        private static double ReadJsonDouble(Newtonsoft.Json.Linq.JObject obj, string fieldName)
        {
            // A missing or null token reads as 0. obj must be non-null here, unlike in
            // ReadJsonString.
            var token = obj[fieldName];
            return token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null ? 0 : token.Value<double>();
        }

        private static long ReadJsonLong(Newtonsoft.Json.Linq.JObject obj, string fieldName)
        {
            var token = obj[fieldName];
            return token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null ? 0 : token.Value<long>();
        }

        /// <summary>
        /// Round-trip "O" timestamps make any rewrite of a source file change the export signature.
        /// A missing file gives an empty string.
        /// </summary>
        private static string GetFileModifiedUtc(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return string.Empty;
            }

            try
            {
                return File.GetLastWriteTimeUtc(path).ToString("O", CultureInfo.InvariantCulture);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Clamps to 1..5 without rounding: 0 becomes 1, 7.2 becomes 5, 2.4 stays 2.4. NaN or
        /// infinity becomes 1.
        /// </summary>
        private static double NormalizeScore(double score)
        {
            if (!double.IsFinite(score))
            {
                return 1;
            }
            return Math.Max(1, Math.Min(5, score));
        }

        /// <summary>
        /// With no valid filter every score matches. Otherwise, 2.5 normalizes to 2.5, rounds away
        /// from zero to 3, and matches filter 3.
        /// </summary>
        private static bool MatchesSelectedScore(double score, int? selectedScore)
        {
            return !IsScoreFilter(selectedScore) ||
                   (int)Math.Round(NormalizeScore(score), MidpointRounding.AwayFromZero) == selectedScore.Value;
        }

        /// <summary>
        /// Bucket scores from NormalizeScoreBucket are already whole numbers, so exact equality is
        /// enough.
        /// </summary>
        private static bool MatchesSelectedScoreBucket(int score, int? selectedScore)
        {
            return !IsScoreFilter(selectedScore) || score == selectedScore.Value;
        }

        /// <summary>
        /// Rounds half away from zero, then clamps to 1..5. 4.5 becomes 5, and 0.4 rounds to 0 but
        /// is raised to 1 because it was positive. Non-positive or non-finite scores give 0,
        /// meaning "no score".
        /// </summary>
        private static int NormalizeScoreBucket(double score)
        {
            if (!double.IsFinite(score) || score <= 0)
            {
                return 0;
            }

            return Math.Max(1, Math.Min(5, (int)Math.Round(score, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Only 1 through 5 act as a filter. Null and any other value mean "all scores", both for
        /// matching and for cache file names.
        /// </summary>
        private static bool IsScoreFilter(int? selectedScore)
        {
            return selectedScore.HasValue && selectedScore.Value >= 1 && selectedScore.Value <= 5;
        }

        /// <summary>
        /// Reports one of one items done and complete, for both the cache-hit and rebuild paths.
        /// </summary>
        private static void ReportLayerComplete(IProgress<DashboardInspectionLayerProgress> progress, string stage, string layerId, string layerLabel)
        {
            progress?.Report(new DashboardInspectionLayerProgress(stage, layerId, layerLabel, 1, 1, true));
        }

        /// <summary>
        /// Turns per-item counts into progress events, emitting only when the whole percent changes
        /// so large inspection files do not flood the consumer.
        /// </summary>
        private sealed class LayerProgressReporter
        {
            private readonly IProgress<DashboardInspectionLayerProgress> _progress;
            private readonly string _stage;
            private readonly string _layerId;
            private readonly string _layerLabel;
            private readonly int _totalItems;
            /// <summary>
            /// Starts at -1 so the first report is never suppressed as a repeat.
            /// </summary>
            private int _lastReportedPercent = -1;

            public LayerProgressReporter(IProgress<DashboardInspectionLayerProgress> progress, string stage, string layerId, string layerLabel, int totalItems)
            {
                _progress = progress;
                _stage = stage;
                _layerId = layerId;
                _layerLabel = layerLabel;
                // A negative total is treated as zero, which makes every report 100 percent and
                // complete.
                _totalItems = Math.Max(0, totalItems);
            }

            public void Report(int completedItems, bool force = false)
            {
                if (_progress == null)
                {
                    return;
                }

                // Clamping keeps over-counting or negative input within 0..total.
                var boundedCompleted = Math.Clamp(completedItems, 0, _totalItems);
                // With 250 items, item 1 floors to 0 percent and is suppressed after the forced
                // zero report. Item 3 reaches 1 percent and is sent.
                var percent = _totalItems <= 0 ? 100 : (int)Math.Floor(boundedCompleted * 100.0 / _totalItems);
                if (!force && percent == _lastReportedPercent)
                {
                    return;
                }

                _lastReportedPercent = percent;
                _progress.Report(new DashboardInspectionLayerProgress(
                    _stage,
                    _layerId,
                    _layerLabel,
                    boundedCompleted,
                    _totalItems,
                    boundedCompleted >= _totalItems));
            }
        }

        /// <summary>
        /// Literal empty FeatureCollection returned when no project or no features exist, so
        /// consumers always get the same GeoJSON shape.
        /// </summary>
        private static string EmptyFeatureCollection()
        {
            return "{\"type\":\"FeatureCollection\",\"features\":[]}";
        }
    }
}
