/*
 * Supplies AquaView map display reads and flood viewer export snapshots from the active model run.
 * CaptureFloodViewerExportAsync first reruns map display preparation in export mode, then prepares
 * the requested timeline index and captures the export under a fresh session revision, clearing
 * the simulation-in-progress flag afterwards. Static helpers validate the export timeline, Network
 * selection, style and GeoJSON, raising ArgumentException or InvalidOperationException on bad
 * input. ReadMapDisplay dispatches on the capability id. It uses a frame session cached under
 * _mapDisplayFrameGate and builds a read engine per request. Its failures come back as
 * InvalidRequest or NotReady results rather than exceptions.
 */
using AquaTwinAPI.Clients.AquaView;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.AquaView.Contracts.HostViewer;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace AquaTwinAPI.Domain.AquaView;

public sealed partial class AquaViewModelModuleRuntimeDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
{
    private const int ValveCriticalityDiskCacheVersion = 6;
    private const string ValveCriticalityDiskCacheFormat = "aquaview-dashboard-valve-criticality-export";
    /// <summary>
    /// Increased atomically once per export capture; the value taken is handed to
    /// CaptureFloodViewerExport as that capture's session number.
    /// </summary>
    private long _exportSessionRevision;
    private CyneTra.ModelModule.DataLoader _dataLoader;
    private CyneTra.ModelModule.NetworkOverlayLoader _networkOverlayLoader;
    private CyneTra.AssetModule.Service.DashboardInspectionLayerLoader _inspectionLayerLoader;
    private readonly CyneTra.AssetModule.Service.INetworkGeometrySource _networkGeometrySource;
    private readonly CyneTra.ModelModule.IAquaViewWallGeometrySource _wallGeometrySource;
    private CyneTra.AquaView.Contracts.HostViewer.AquaViewValveCriticalityPayload _valveCriticalityCachePayload;
    private int _totalTimesteps;
    private string _projectFolder;
    private string _assetCategory;
    private string _activeInspectionName;
    private string _geometryId;
    private CyneTra.AquaView.Contracts.HostViewer.AquaViewFloodRenderArtifactsPayload _staticArtifacts;
    private const string AquaViewFolderName = "AquaView";

    private const string ViewerSettingsFileName = "viewer-settings.json";
    private const string DefaultScenarioName = "Base";
    private const int SewerSimulationDefaultMaxTimeseriesAssets = 20;

    /// <summary>
    /// Shared between reads; ReadMapDisplay only replaces or resets it while holding
    /// _mapDisplayFrameGate, and disposes its column reader before dropping it on a forced refresh.
    /// </summary>
    private MapDisplayFrameSession _mapDisplayFrameSession;

    public async Task<FloodViewerExportSnapshotV1> CaptureFloodViewerExportAsync(
        FloodViewerExportSnapshotRequest request,
        CancellationToken cancellationToken = default)
    {
        // The revision is taken before any preparation, so a capture that starts later always gets
        // a higher number.
        var session = Interlocked.Increment(ref _exportSessionRevision);
        // Preparation runs with CancellationToken.None, so the caller's token cannot stop it
        // midway. It forces an output refresh in export mode, publishes neither timeline nor flood
        // stack, and uses an export inspection identity built from request.InspectionName. It sits
        // ahead of the try block, so its exceptions propagate unwrapped.
        await Task.Run(
                async () => await PrepareMapDisplaySimulationCoreAsync(
                        CancellationToken.None,
                        request.ModelDataPath,
                        null,
                        isProjectOpen: false,
                        overwriteInspectionData: true,
                        updateGoogleTimeline: false,
                        refreshMaxState: true,
                        publishFloodStack: false,
                        isExportCapture: true,
                        forceRefreshOutput: true,
                        inspectionSettings: InspectionSettingsState.CreateExportIdentity(request.InspectionName))
                    .ConfigureAwait(false),
                CancellationToken.None)
            .ConfigureAwait(false);

        try
        {
            // The caller's token only takes effect if it is cancelled before the background work
            // starts; the timeline index must be prepared before the capture reads it.
            return await Task.Run(
                    () =>
                    {
                        PrepareMapDisplaySimulationForExport(request.TimelineIndex);
                        return CaptureFloodViewerExport(request, session);
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown unchanged so callers see it as cancellation, not as a
            // capture failure.
            throw;
        }
        catch (Exception exception)
        when (exception is not InvalidOperationException and not ArgumentException)
        {
            // Validation errors (InvalidOperationException and ArgumentException) are excluded by
            // the filter and pass through as-is; anything else is wrapped with its message.
            throw new FloodViewerExportCaptureException(
                $"Export overlay capture failed: {exception.Message}");
        }
        finally
        {
            // Runs after success or failure of the capture; the null-conditional call tolerates a
            // missing AssetService instance.
            await Task.Run(
                    () => AssetService.GetInstance()?.SetSimulationInProgress(false),
                    CancellationToken.None)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Serializes with the shared ExportJsonOptions so every export fragment uses the same JSON
    /// settings.
    /// </summary>
    private static JsonElement ExportElement(object value) =>
        JsonSerializer.SerializeToElement(value, ExportJsonOptions);

    private static string ExportVector(float[] values, int count)
    {
        // The length must equal count exactly and every value must be finite; for example count 3
        // with [1, NaN, 2] throws, while an empty array with count 0 passes.
        if (values.Length != count || values.Any(value => !float.IsFinite(value)))
            throw new InvalidOperationException("Export vector is incomplete or non-finite.");
        return AquaViewRuntimePayloadEncoding.EncodeFloats(values);
    }

    private static void ValidateExportTimeline(
        FloodViewerExportSnapshotRequest request,
        string[] labels)
    {
        // A missing timeline is rejected before any label comparison.
        var timeline = request.Timeline ??
            throw new ArgumentException("Timeline is required.");
        // Labels must be non-empty and equal the timeline's labels in order, and every parallel
        // array must have the same length. Clock and date labels must be non-blank, and elapsed
        // hours finite and non-decreasing: 0, 1, 1, 2 passes but 0, 2, 1 fails. Both precisions
        // must lie in 0 to 15, and units must be present.
        if (labels.Length == 0 ||
            !labels.SequenceEqual(timeline.Labels) ||
            timeline.ElapsedHours.Length != labels.Length ||
            timeline.ClockLabels.Length != labels.Length ||
            timeline.DateTimeLabels.Length != labels.Length ||
            timeline.ClockLabels.Any(string.IsNullOrWhiteSpace) ||
            timeline.DateTimeLabels.Any(string.IsNullOrWhiteSpace) ||
            timeline.ElapsedHours.Any(value => !double.IsFinite(value)) ||
            timeline.ElapsedHours.Zip(timeline.ElapsedHours.Skip(1), (a, b) => b < a)
                .Any(value => value) ||
            request.OutputPrecision < 0 || request.OutputPrecision > 15 ||
            request.FlowPrecision < 0 || request.FlowPrecision > 15 ||
            request.ParameterUnits is not { } units)
            throw new ArgumentException(
                "Captured graph metadata does not match the initialized timeline.");
        // All eight unit strings must be non-blank; a single empty unit rejects the whole request.
        if (new[]
            {
                units.Depth, units.Velocity, units.Head, units.Outflow,
                units.Infiltration, units.Rainfall, units.Evaporation,
                units.MaxDepth
            }.Any(string.IsNullOrWhiteSpace))
            throw new ArgumentException(
                "Captured native graph units are required for every parameter.");
    }

    private static JsonElement[] ReadExportNetworkSelection(JsonElement state)
    {
        // An empty networkAssets array is valid and yields an empty selection, but a missing or
        // non-array property is rejected.
        if (state.ValueKind != JsonValueKind.Object ||
            !state.TryGetProperty("networkAssets", out var assets) ||
            assets.ValueKind != JsonValueKind.Array)
        {
            throw new ArgumentException("Current Network selection is required, including an explicit empty selection.");
        }
        // Only assets whose enabled flag is true are kept. Each is cloned so it stays usable after
        // the source JSON document is disposed.
        var selected = assets.EnumerateArray()
            .Where(asset => asset.GetProperty("enabled").GetBoolean())
            .Select(asset => asset.Clone())
            .ToArray();
        // IDs are compared case-insensitively among the enabled assets only, so "Main" and "main"
        // count as duplicates.
        if (selected.Select(asset => asset.GetProperty("id").GetString())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count() != selected.Length)
        {
            throw new ArgumentException("Duplicate Network layer IDs.");
        }
        return selected;
    }

    private static object ReadExportNetworkStyle(JsonElement asset, JsonElement viewerState)
    {
        // Requires a string-valued property; an absent or non-string value fails the whole style.
        string ExportString(string name) =>
            asset.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : throw new ArgumentException("Invalid resolved Network style.");

        var fillColor = ExportString("color");
        // The outline color is optional and becomes null when absent or not a string.
        var outlineColor = asset.TryGetProperty("outlineColor", out var outline) &&
            outline.ValueKind == JsonValueKind.String ? outline.GetString() : null;
        var pointSymbol = ExportString("pointSymbol");
        var strokeStyle = ExportString("lineStyle");
        // Colors must be exactly # plus six hex digits, so "#1a2B3c" passes and "#fff" fails;
        // symbol and line style must match the fixed lists case-sensitively.
        if (!Regex.IsMatch(fillColor, "^#[0-9a-fA-F]{6}$") ||
            (outlineColor is not null && !Regex.IsMatch(outlineColor, "^#[0-9a-fA-F]{6}$")) ||
            !new[] { "circle", "square", "triangle", "diamond" }.Contains(pointSymbol) ||
            !new[] { "solid", "dashed", "dotted" }.Contains(strokeStyle))
        {
            throw new ArgumentException("Invalid resolved Network style.");
        }
        // The scale comes from symbology.networkSizeScale in the viewer state and must be finite
        // and between 0.4 and 3 inclusive.
        if (!(viewerState.TryGetProperty("symbology", out var symbology) &&
                symbology.TryGetProperty("networkSizeScale", out var scaleElement) &&
                scaleElement.TryGetDouble(out var scale) &&
                double.IsFinite(scale) &&
                scale is >= 0.4 and <= 3))
        {
            throw new ArgumentException("Resolved Network size scale is required.");
        }
        // The anonymous property names become the serialized keys of the exported style.
        return new { fillColor, outlineColor, pointSymbol, strokeStyle, sizeScale = scale };
    }

    private static object NormalizeExportGeoJson(JsonElement collection)
    {
        // The root must be a FeatureCollection; other GeoJSON roots are rejected outright.
        if (collection.GetProperty("type").GetString() != "FeatureCollection")
            throw new InvalidOperationException("Invalid Network GeoJSON.");
        var features = new List<object>();
        foreach (var feature in collection.GetProperty("features").EnumerateArray())
        {
            if (feature.GetProperty("type").GetString() != "Feature")
                throw new InvalidOperationException("Invalid Network feature.");
            var geometry = feature.GetProperty("geometry");
            var type = geometry.GetProperty("type").GetString();
            // Only these six geometry types are accepted, so a GeometryCollection or a null
            // geometry fails the export.
            if (!new[] { "Point", "MultiPoint", "LineString", "MultiLineString", "Polygon", "MultiPolygon" }
                    .Contains(type))
            {
                throw new InvalidOperationException("Unsupported Network geometry.");
            }
            var properties = new Dictionary<string, JsonElement>();
            if (feature.TryGetProperty("properties", out var props) &&
                props.ValueKind == JsonValueKind.Object)
            {
                // Only these whitelisted keys with scalar values are copied; objects, arrays,
                // nulls and every other key are dropped.
                foreach (var key in new[]
                {
                    "assetType", "label", "assetId", "objectId", "length",
                    "Consequence"
                })
                {
                    if (props.TryGetProperty(key, out var value) &&
                        value.ValueKind is JsonValueKind.String or JsonValueKind.Number
                            or JsonValueKind.True or JsonValueKind.False)
                    {
                        properties[key] = value.Clone();
                    }
                }
            }
            // Nesting counts the array levels above a single position: a Point is [x, y] (0), a
            // LineString is [[x, y], ...] (1), a Polygon adds rings (2), and a MultiPolygon adds
            // polygons (3).
            var nesting = type switch
            {
                "Point" => 0,
                "MultiPoint" or "LineString" => 1,
                "MultiLineString" or "Polygon" => 2,
                _ => 3
            };
            // The rebuilt feature carries only type, geometry and the filtered properties; any id
            // or bbox on the input is dropped.
            features.Add(new
            {
                type = "Feature",
                geometry = new
                {
                    type,
                    coordinates = NormalizeExportCoordinates(geometry.GetProperty("coordinates"), nesting)
                },
                properties
            });
        }
        return new { type = "FeatureCollection", features };
    }

    private static object NormalizeExportCoordinates(JsonElement coordinates, int nesting)
    {
        // Every array level must be non-empty, so an empty ring or empty line is rejected.
        if (coordinates.ValueKind != JsonValueKind.Array || coordinates.GetArrayLength() == 0)
            throw new InvalidOperationException("Invalid Network coordinates.");
        // Recurses one level per nesting step until it reaches individual positions.
        if (nesting > 0)
        {
            return coordinates.EnumerateArray()
                .Select(child => NormalizeExportCoordinates(child, nesting - 1))
                .ToArray();
        }
        // A position needs two finite numbers within longitude and latitude range. Extra values
        // are dropped, so [10.5, 45.2, 300] becomes [10.5, 45.2], while [200, 10] is rejected.
        if (coordinates.GetArrayLength() < 2 ||
            !coordinates[0].TryGetDouble(out var x) ||
            !coordinates[1].TryGetDouble(out var y) ||
            !double.IsFinite(x) || !double.IsFinite(y) ||
            x is < -180 or > 180 || y is < -90 or > 90)
        {
            throw new InvalidOperationException("Invalid Network WGS84 position.");
        }
        return new[] { x, y };
    }

    private static Func<CyneTra.AssetModule.Service.AssetDigitalTwinPropertiesRequest,
        CyneTra.AssetModule.Service.AssetDigitalTwinPropertiesResult> CreateMapDisplayPropertyReader(
        MapDisplayFrameSession session)
    {
        // When the session holds a run summary model, properties are read from that run. Otherwise
        // the request is copied with its output summary switched off.
        var service = new CyneTra.AssetModule.Service.AssetDataService();
        var runModel = session.RunSummaryModel;
        return runModel is not null
            ? request => service.GetDigitalTwinPropertiesFromRun(request, runModel)
            : request => service.GetDigitalTwinProperties(request with { IncludeOutputSummary = false });
    }

    // This source serves no Water UDF reads.
    public AquaViewReadResult ReadWaterUdf(AquaViewReadRequest request) =>
        AquaViewReadResult.NotSupported(request.CapabilityId);

    public AquaViewReadResult ReadMapDisplay(AquaViewReadRequest request)
    {
        try
        {
            // Each payload is parsed only for its matching capability id and stays null otherwise,
            // so later null checks double as capability checks.
            var geometryRequest = request.CapabilityId is
                "aquaview.mapDisplay.staticGeometry.read" or
                "aquaview.mapDisplay.staticGeometry3d.read"
                    ? request.GetValue<AquaViewMapDisplayRunRequestV1>("payload")
                    : null;
            var request3dFrame = request.CapabilityId == "aquaview.mapDisplay.frame.read"
                    ? request.GetValue<AquaViewMapDisplayFrameRequestV1>("payload")
                    : null;
            var propertyRequest = request.CapabilityId == "aquaview.mapDisplay.properties.read"
                ? request.GetValue<AquaViewMapDisplayPropertyRequestV1>("payload")
                : null;
            var propertyCatalogRequest = request.CapabilityId == "aquaview.mapDisplay.propertyCatalog.read"
                ? request.GetValue<AquaViewMapDisplayPropertyCatalogRequestV1>("payload")
                : null;
            var statisticsRequest = request.CapabilityId == "aquaview.mapDisplay.statistics.read"
                ? request.GetValue<AquaViewMapDisplayStatisticsRequestV1>("payload")
                : null;
            var statisticsBatchRequest = request.CapabilityId == "aquaview.mapDisplay.statistics.batch.read"
                ? request.GetValue<AquaViewMapDisplayStatisticsBatchRequestV1>("payload")
                : null;
            // Frame, property and catalog reads are handed off before any frame session is looked
            // up here.
            if (request3dFrame is not null)
                return ReadMapDisplayFrame(request, request3dFrame);
            if (request.CapabilityId == "aquaview.mapDisplay.properties.read")
                return ReadMapDisplayProperties(request, propertyRequest);
            if (request.CapabilityId == "aquaview.mapDisplay.propertyCatalog.read")
                return ReadMapDisplayPropertyCatalog(request, propertyCatalogRequest);

            // A refresh is forced only for run metadata reads whose forceRefresh value parses as
            // true, in any letter case.
            var forceRefresh = request.CapabilityId == "aquaview.mapDisplay.runMetadata.read" &&
                bool.TryParse(request.GetString("forceRefresh"), out var parsedForceRefresh) && parsedForceRefresh;
            // Without a forced refresh, startup metadata answers the read directly when it is
            // available, with no frame session needed.
            if (request.CapabilityId == "aquaview.mapDisplay.runMetadata.read" &&
                !forceRefresh &&
                TryReadMapDisplayStartupMetadata(request) is { } startupMetadata)
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewModelModuleRuntimeDataSource),
                    startupMetadata);

            // A forced refresh disposes the cached session's column reader and drops the session
            // under the gate, then clears the statistics cache so stale results are not reused.
            if (forceRefresh)
            {
                lock (_mapDisplayFrameGate)
                {
                    _mapDisplayFrameSession?.ColumnReader?.Dispose();
                    _mapDisplayFrameSession = null;
                }
                AquaViewMapDisplayReadEngine.ClearStatisticsCache();
            }
            MapDisplayFrameSession session;
            // The session is fetched or built while holding the gate, so concurrent reads never
            // see a half-built session; failure returns NotReady with its reason.
            lock (_mapDisplayFrameGate)
            {
                if (!TryGetMapDisplayFrameSession(
                        request.HostKind,
                        out session,
                        out var failure,
                        forceRefresh,
                        request.MapDisplayAssetProgress))
                    return AquaViewReadResult.NotReady(
                        request.CapabilityId,
                        nameof(AquaViewModelModuleRuntimeDataSource),
                        failure);
            }

            var snapshot = session.Snapshot;
            // Metadata and geometry reads return here from the prepared session without building
            // an engine.
            if (request.CapabilityId is
                "aquaview.mapDisplay.runMetadata.read" or
                "aquaview.mapDisplay.staticGeometry.read" or
                "aquaview.mapDisplay.staticGeometry3d.read")
            {
                return ReadPreparedMapDisplay(request, geometryRequest, session);
            }

            if (statisticsRequest is not null || statisticsBatchRequest is not null)
            {
                // Only field ids starting with "attribute:" in any case are attached, with
                // duplicates removed case-insensitively; for example "attribute:Diameter",
                // "ATTRIBUTE:diameter" and "qQ" attach one id.
                var statisticsFieldIds = (statisticsRequest is not null
                        ? new[] { statisticsRequest.FieldId }
                        : statisticsBatchRequest.Layers.Select(layer => layer.FieldId))
                    .Where(fieldId => fieldId?.StartsWith("attribute:", StringComparison.OrdinalIgnoreCase) == true)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                if (statisticsFieldIds.Length > 0)
                    snapshot = AquaViewMapDisplayModelSnapshotFactory.AttachRegisteredAttributes(
                        snapshot,
                        new CyneTra.AssetModule.Service.AssetDataService(),
                        statisticsFieldIds);
            }
            // The object types to read come from the single request or from all batch layers; the
            // set is null when neither request is present.
            var statisticsObjectTypes = statisticsRequest is not null
                ? new HashSet<int> { statisticsRequest.ObjectTypeId }
                : statisticsBatchRequest?.Layers?.Select(layer => layer.ObjectTypeId).ToHashSet();
            CyneTra.AssetModule.Service.MapDisplayRunResultService.FrameReader statisticsFrameReader = null;
            var statisticsRegistration = AssetService.GetInstance()?.AssetRegInfo;
            // Column reads are ruled out when the domain is not water, when no registration
            // exists, or when a steady run also has blank disconnect set.
            var columnsUnavailable = snapshot.Domain != "water" || statisticsRegistration is null ||
                (statisticsRegistration.WaterRunType == WaterRunType.Steady &&
                 statisticsRegistration.WaterBlankDisconnect);
            // Columns that failed once are skipped for the rest of this request.
            var failedColumns = new HashSet<(int ObjectTypeId, string FieldId)>();
            // The reader is built only on the first column read; each unit factor falls back to 1
            // when WaterUnitInfos is null.
            var columnReader = new Lazy<AquaViewWaterStatisticsReader>(() =>
                new AquaViewWaterStatisticsReader(
                    snapshot,
            AssetService.GetInstance().GetModelOutputPath(snapshot.ScenarioName, string.Empty, false),
                    statisticsRegistration.FlowPrecision,
                    statisticsRegistration.OutputPrecision,
                    (float)(statisticsRegistration.WaterUnitInfos?[0].Factor ?? 1d),
                    (float)(statisticsRegistration.WaterUnitInfos?[1].Factor ?? 1d)));
            try
            {
            // The engine only gets a per-timestep snapshot factory when a statistics read is
            // requested; other reads pass null.
            var engine = new AquaViewMapDisplayReadEngine(
                snapshot,
                statisticsRequest is null && statisticsBatchRequest is null
                    ? null
                    : timestepIndex =>
                    {
                        // The frame reader is created on the first timestep call and reused for
                        // the later steps of this request.
                        if (statisticsFrameReader is null)
                        {
                            var assetService = AssetService.GetInstance();
                            var modelService = ModelService.GetInstance();
                            var registration = assetService?.AssetRegInfo;
                            var frameReaderError = string.Empty;
                            if (assetService is null || modelService is null || registration is null ||
                                !CyneTra.AssetModule.Service.MapDisplayRunResultService.TryCreateFrameReader(
                                    assetService,
                                    modelService,
                                    registration,
                                    snapshot.ScenarioName,
                                    snapshot.Domain == "water",
                                    out statisticsFrameReader,
                                    out frameReaderError))
                            {
                                // This becomes a NotReady result through the outer
                                // InvalidOperationException handler.
                                throw new InvalidOperationException(
                                    string.IsNullOrWhiteSpace(frameReaderError)
                                        ? "The active AquaTwin model session is not ready for Map Display statistics."
                                        : frameReaderError);
                            }
                        }
                        // The final flag is true when any requested field id is exactly "qQ"; a
                        // failed or null step snapshot turns into an InvalidRequest result.
                        if (!AquaViewMapDisplayModelSnapshotFactory.TryCreateStatisticsSnapshot(
                                snapshot,
                                statisticsFrameReader,
                                timestepIndex,
                                statisticsObjectTypes,
                                out var stepSnapshot,
                                out var failure,
                                statisticsRequest?.FieldId == "qQ" ||
                                statisticsBatchRequest?.Layers.Any(layer => layer.FieldId == "qQ") == true) ||
                            stepSnapshot is null)
                            throw new MapDisplayRequestException(string.IsNullOrWhiteSpace(failure)
                                ? $"Map Display statistics timestep '{timestepIndex}' is unavailable."
                                : failure);
                        return stepSnapshot;
                    },
                statisticsLayerAtTimestep: (layer, step) =>
                    {
                        // Returning null declines the column read for this layer instead of
                        // failing the request.
                        if (columnsUnavailable ||
                            failedColumns.Contains((layer.ObjectTypeId, layer.FieldId)) ||
                            !AquaViewWaterStatisticsReader.Supports(layer.ObjectTypeId, layer.FieldId))
                            return null;
                        try
                        {
                            // Reading Value builds the shared reader on the first call.
                            return columnReader.Value.Read(layer, step);
                        }
                        catch (MapDisplayRequestException) when (columnReader.IsValueCreated)
                        {
                            // A request error after the reader exists marks only this column as
                            // failed; other columns are still tried.
                            failedColumns.Add((layer.ObjectTypeId, layer.FieldId));
                            return null;
                        }
                        catch (Exception exception) when (
                            exception is IOException or MapDisplayRequestException or ArgumentException or OverflowException)
                        {
                            // Any other listed error, including a failure while building the
                            // reader, turns column reads off for the rest of this request.
                            columnsUnavailable = true;
                            return null;
                        }
                    },
                preparedEngine: session.BaseEngine,
                statisticsDiskCache: new AquaViewMapDisplayDiskCache(
                    session.ProjectFolder,
                    snapshot.Domain,
                    request.HostKind,
                    snapshot.ScenarioName),
                statisticsProgress: statisticsRequest is not null || statisticsBatchRequest is not null
                    ? request.MapDisplayAssetProgress
                    : null);
            // An unknown capability id raises MapDisplayRequestException, which becomes an
            // InvalidRequest result.
            object payload = request.CapabilityId switch
            {
                    "aquaview.mapDisplay.runMetadata.read" => engine.BuildMetadata(),
                    "aquaview.mapDisplay.staticGeometry.read" => engine.BuildGeometry(geometryRequest),
                    "aquaview.mapDisplay.staticGeometry3d.read" => engine.BuildGeometry3D(geometryRequest),
                    "aquaview.mapDisplay.frame.read" => engine.BuildFrame(request3dFrame),
                    "aquaview.mapDisplay.statistics.read" => engine.BuildStatistics(statisticsRequest),
                    "aquaview.mapDisplay.statistics.batch.read" => engine.BuildStatisticsBatch(statisticsBatchRequest),
                    _ => throw new MapDisplayRequestException(
                        $"Unsupported Map Display capability '{request.CapabilityId}'.")
                };
            return AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                payload);
            }
            finally
            {
                // The reader is disposed only if it was created, so it is never built just to be
                // disposed.
                if (columnReader.IsValueCreated)
                    columnReader.Value.Dispose();
            }
        }
        catch (MapDisplayRequestException exception)
        {
            // Malformed requests are reported as invalid rather than as not ready.
            return AquaViewReadResult.InvalidRequest(request.CapabilityId, exception.Message);
        }
        catch (InvalidOperationException exception)
        {
            // Session and frame reader failures surface as NotReady with their own message.
            return AquaViewReadResult.NotReady(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                exception.Message);
        }
        catch (Exception exception)
        {
            // Any other failure is reported as NotReady with a prefixed message instead of
            // propagating.
            return AquaViewReadResult.NotReady(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                $"Map Display model read is not ready: {exception.Message}");
        }
    }
}
