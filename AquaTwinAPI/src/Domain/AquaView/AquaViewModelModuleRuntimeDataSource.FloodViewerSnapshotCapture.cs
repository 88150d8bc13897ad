/*
 * Builds a complete, self-contained flood viewer export from the running flood runtime. It first
 * copies the request and takes a consistent set of runtime fields under `_gate`. Without holding
 * the lock, it then encodes the mesh geometry, one element per timestep, the selected network
 * layers, the walls and a metadata element, and tags each of them with the same export id. Before
 * returning, it takes `_gate` again and compares every captured value with the live state, so
 * callers get either a snapshot of one unchanged runtime or an exception.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.Application;
using CyneTra.AquaView;
using CyneTra.AquaView.Contracts;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.ModelModule;

namespace AquaTwinAPI.Domain.AquaView;

public sealed partial class AquaViewModelModuleRuntimeDataSource :
    IAquaViewDataSource,
    IAquaViewTerrainPreparer,
    IAquaViewFloodViewerExporter
{
    private async Task<CyneTra.AquaView.Contracts.HostViewer.FloodViewerExportSnapshotV1>
        CaptureFloodViewerSnapshotCoreAsync(
            CyneTra.AquaView.Contracts.HostViewer.FloodViewerExportSnapshotRequest request,
            CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        cancellationToken.ThrowIfCancellationRequested();
        // Round-trips the request through JSON with `ExportJsonOptions`, so the method works on
        // its own new instance and changes the caller makes to the original during the awaits
        // below cannot reach the export.
        request = JsonSerializer.Deserialize<
            CyneTra.AquaView.Contracts.HostViewer.FloodViewerExportSnapshotRequest>(
            JsonSerializer.Serialize(request, ExportJsonOptions),
            ExportJsonOptions)!;
        var assetService = AssetService.GetInstance();
        // The asset service revision and active scenario are recorded here and compared again at
        // the end to detect a context switch during the export.
        Int64 capturedContextRevision = assetService.ContextRevision;
        String? capturedActiveScenario = assetService.AssetRegInfo.ActiveScenario;
        DataLoader capturedDataLoader;
        String capturedModelPath;
        String capturedScenarioName;
        String? capturedProjectFolder;
        String? capturedAssetCategory;
        Int64 capturedExportSessionRevision;
        // All runtime fields are copied inside one lock so they form a matching set; an
        // uninitialized runtime (null `_dataLoader`) fails here before any work is done.
        lock (_gate)
        {
            capturedDataLoader = _dataLoader
                ?? throw new InvalidOperationException("Flood runtime is not initialized.");
            capturedModelPath = _modelPath!;
            capturedScenarioName = _scenarioName!;
            capturedProjectFolder = _projectFolder;
            capturedAssetCategory = _assetCategory;
            capturedExportSessionRevision = _exportSessionRevision;
        }
        // Ordinal comparison, so a scenario name that differs only in letter case is rejected.
        if (!String.Equals(request.ScenarioName, capturedScenarioName, StringComparison.Ordinal))
            throw new InvalidOperationException("Export state belongs to a different scenario.");
        if (String.IsNullOrWhiteSpace(request.ModelName) || !capturedDataLoader.HasWGS84Bounds)
            throw new InvalidOperationException(
                "Export requires a model display name and WGS84 geometry.");
        using IDisposable sourceLease = capturedDataLoader.AcquireExportSourceLease(cancellationToken);
        var staticMesh = capturedDataLoader.GetStaticMeshData()
            ?? throw new InvalidOperationException("Static mesh is unavailable.");
        Int32 meshCount = staticMesh.MeshCount;
        Int32 frameCount = capturedDataLoader.TotalTimesteps;
        // One label per frame index, 0 to `frameCount - 1`; a zero frame count gives an empty
        // array.
        var timestamps = Enumerable.Range(0, frameCount)
            .Select(capturedDataLoader.GetTimestampLabel).ToArray();
        // The requested timeline is checked against these labels before any of the costly encoding
        // starts.
        ValidateExportTimeline(request, timestamps);
        // The "N" format gives 32 hex digits without hyphens; the same id is written into every
        // element so the mesh, frames, layers and metadata of one export can be matched together.
        var exportId = Guid.NewGuid().ToString("N");
        var encodedCoordinates = AquaViewRuntimePayloadEncoding.EncodeDoublesAsFloats(
            capturedDataLoader.GetPolygonCoordsFlat());
        var encodedOffsets = AquaViewRuntimePayloadEncoding.EncodeUInts(
            capturedDataLoader.GetPolygonRingOffsetsFlat());
        var encodedCentroids = AquaViewRuntimePayloadEncoding.EncodeDoublesAsFloats(
            capturedDataLoader.GetCentroidCoordsFlat());
        // Derived from the mesh count and the three encoded arrays; it is written into every frame
        // as well and reused as `stateFingerprint` in the metadata.
        var geometryId = AquaViewRuntimePayloadEncoding.BuildGeometryId(
            meshCount, encodedCoordinates, encodedOffsets, encodedCentroids);
        // Kept in a variable because it feeds both the mesh vector and the single `maximumDepth`
        // value in the metadata.
        var maximumDepths = capturedDataLoader.GetAuthoritativeMaxDepths(cancellationToken);
        // Each per-cell vector is passed `meshCount`, so every array is tied to the same cell
        // count as `meshIds`.
        var mesh = ExportElement(new
        {
            schemaName = "aquaview-flood-viewer-mesh",
            schemaVersion = 1,
            exportId,
            geometryId,
            meshCount,
            meshIds = staticMesh.MeshIds,
            coordinates = encodedCoordinates,
            ringOffsets = encodedOffsets,
            centroidCoordinates = encodedCentroids,
            elevations = ExportVector(
                capturedDataLoader.GetExportElevations(cancellationToken), meshCount),
            maximumDepths = ExportVector(maximumDepths, meshCount)
        });
        // Capacity is preset to the known frame count.
        var frames = new List<JsonElement>(frameCount);
        for (var index = 0; index < frameCount; index++)
        {
            // Cancellation is checked once per frame, because each frame is loaded in full and a
            // long timeline would otherwise run to the end.
            cancellationToken.ThrowIfCancellationRequested();
            var frame = capturedDataLoader.GetCompleteExportFrame(
                index, cancellationToken)
                ?? throw new InvalidOperationException($"Frame {index} is unavailable.");
            // A frame returned for a different index would put its values under the wrong
            // timestamp, so this mismatch stops the export.
            if (frame.Index != index)
                throw new InvalidOperationException("Cached frame identity mismatch.");
            frames.Add(ExportElement(new
            {
                schemaName = "aquaview-flood-viewer-frame",
                schemaVersion = 1,
                exportId,
                geometryId,
                frameIndex = index,
                meshCount,
                timestamp = timestamps[index],
                waterDepths = ExportVector(frame.Depths, meshCount),
                velocities = ExportVector(frame.Velocities, meshCount),
                velocityAngles = ExportVector(frame.Angles, meshCount),
                groundwaterOutflows = ExportVector(frame.Outflows, meshCount),
                infiltrations = ExportVector(frame.Infiltrations, meshCount),
                rainfalls = ExportVector(frame.Rainfalls, meshCount),
                evaporations = ExportVector(frame.Evaporations, meshCount)
            }));
        }
        // The enabled network assets are read from the viewer state; their ids decide which assets
        // the loader returns in full.
        var networkSelection = ReadExportNetworkSelection(request.ViewerState);
        var loader = new NetworkOverlayLoader(_networkGeometrySource);
        var networkDocument = await loader.LoadCompleteAssetsAsync(
            new NetworkOverlayLoader.Request
            {
                EnabledAssetIds = networkSelection.Select(item => item.GetProperty("id").GetString()!).ToArray()
            }, cancellationToken);
        using var networkCatalog = JsonDocument.Parse(networkDocument);
        var networkLayers = new List<JsonElement>();
        var networkCatalogEntries = new List<object?>();
        foreach (var asset in networkCatalog.RootElement.GetProperty("assets").EnumerateArray())
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Taken before the add, so layers are numbered 0, 1, 2 in loop order; index 7 becomes
            // the file name `layer-007.js` below.
            var layerIndex = networkLayers.Count;
            var assetId = asset.GetProperty("id").GetString();
            var label = asset.GetProperty("label").GetString();
            var geometryKind = asset.GetProperty("geometryKind").GetString();
            // `Single` throws if the selection holds no entry or more than one entry with this
            // asset id, so each exported layer matches exactly one selection.
            var selection = networkSelection.Single(item => item.GetProperty("id").GetString() == assetId);
            var style = ReadExportNetworkStyle(selection, request.ViewerState);
            using var geoJsonDocument = JsonDocument.Parse(
                asset.GetProperty("geoJson").GetString()!);
            // The GeoJSON is normalized before the parsed document is disposed at the end of this
            // iteration.
            var normalizedGeoJson = NormalizeExportGeoJson(geoJsonDocument.RootElement);
            networkLayers.Add(ExportElement(new
            {
                schemaName = "aquaview-flood-viewer-network-layer",
                schemaVersion = 1,
                exportId,
                layerIndex,
                assetId,
                label,
                geometryKind,
                style,
                geoJson = normalizedGeoJson
            }));
            // The catalog entry shares its `layerIndex` with the layer element above, so the
            // metadata `src` path points at that layer's data file.
            networkCatalogEntries.Add(new
            {
                id = assetId,
                label,
                geometryKind,
                src = $"./data/network/layer-{layerIndex:D3}.js",
                style
            });
        }
        // `ensureSeeded: true` is passed on the same model path and loader captured under the
        // lock.
        var wallSettings = ReadWallSettings(
            capturedModelPath, capturedDataLoader,
            new AquaViewReadRequest(), ensureSeeded: true, cancellationToken);
        // Walls are exported only when at least one layer has a wall; otherwise this is null and
        // the metadata `walls` path is null too.
        JsonElement? exportedWalls = wallSettings.Layers.Any(layer => layer.Walls.Count > 0)
            ? ExportElement(new
            {
                schemaName = "aquaview-flood-viewer-walls",
                schemaVersion = 1,
                exportId,
                layers = wallSettings.Layers.Select(layer => new
                {
                    name = layer.Name,
                    walls = layer.Walls
                })
            })
            : null;
        // The active preset id is kept below only if it matches a preset that is still present
        // after normalization; otherwise it is written as null.
        var exportPresets = PortableFloodViewerStateNormalizer.NormalizePresets(
            request.Presets);
        // The metadata lists relative paths for every dataset; `{index6}` in the frame template is
        // a placeholder in the output string and is not filled in here.
        var metadata = ExportElement(new
        {
            schemaName = "aquaview-flood-viewer-export",
            schemaVersion = 1,
            exportId,
            createdAtUtc = DateTime.UtcNow,
            model = new { name = request.ModelName, scenario = capturedScenarioName },
            stateFingerprint = geometryId,
            meshCount,
            frameCount,
            bounds = new
            {
                minLon = capturedDataLoader.MinLon,
                minLat = capturedDataLoader.MinLat,
                maxLon = capturedDataLoader.MaxLon,
                maxLat = capturedDataLoader.MaxLat
            },
            maximumDepth = maximumDepths.Max(),
            timeline = request.Timeline,
            outputFormatting = new
            {
                decimals = request.OutputPrecision,
                flowDecimals = request.FlowPrecision,
                units = request.ParameterUnits
            },
            viewerState = PortableFloodViewerStateNormalizer.Normalize(request.ViewerState),
            presets = exportPresets,
            activePresetId = exportPresets.Any(preset => preset.Id == request.ActivePresetId)
                ? request.ActivePresetId
                : null,
            datasets = new
            {
                mesh = "./data/mesh.js",
                walls = exportedWalls is null ? null : "./data/walls.js",
                network = networkCatalogEntries,
                frameTemplate = "./data/frames/frame-{index6}.js"
            }
        });
        // This is the last cancellation point, so a cancelled export never reaches the consistency
        // check.
        cancellationToken.ThrowIfCancellationRequested();
        lock (_gate)
        {
            // Any change to a captured field, a replaced asset service instance, a new context
            // revision or a different active scenario means the data above may mix two runtime
            // states, so the whole snapshot is discarded.
            if (!(ReferenceEquals(capturedDataLoader, _dataLoader)
                && _scenarioName == capturedScenarioName
                && _modelPath == capturedModelPath
                && _exportSessionRevision == capturedExportSessionRevision
                && _projectFolder == capturedProjectFolder
                && _assetCategory == capturedAssetCategory
                && ReferenceEquals(assetService, AssetService.GetInstance())
                && assetService.ContextRevision == capturedContextRevision)
                || assetService.AssetRegInfo.ActiveScenario != capturedActiveScenario)
            {
                throw new InvalidOperationException(
                    "Flood runtime changed during export; retry with a fresh snapshot.");
            }
        }
        // Frames and network layers are returned as read-only wrappers; the walls element is null
        // when no walls were exported.
        return new CyneTra.AquaView.Contracts.HostViewer.FloodViewerExportSnapshotV1(
            metadata, mesh, frames.AsReadOnly(), networkLayers.AsReadOnly(), exportedWalls);
    }
}
