/*
 * Reads the model files and prepares the flood runtime for map display and for export. Model paths
 * resolve to a 2D model JSON, which feeds the mesh and wall-layer reads; inspection layers and
 * per-asset properties are served from the host loaders and from the pinned frame session. Shared
 * runtime state (_dataLoader, the active inspection name, the inspection layer loader) is read and
 * changed under _gate, while frame sessions and their cached engines are used under
 * _mapDisplayFrameGate. PrepareMapDisplaySimulationCoreAsync must have loaded a run before
 * PrepareMapDisplaySimulationForExport, which throws when no loader exists. The valve criticality
 * payload is shaped here for the dashboard.
 */
using System.Diagnostics;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Info;
using CyneTra.ModelModule;
using Newtonsoft.Json;

namespace AquaTwinAPI.Domain.AquaView;

public sealed partial class AquaViewModelModuleRuntimeDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
{
    /// <summary>The inspection an export is prepared for; a blank name means the default inspection.</summary>
    private sealed record InspectionSettingsState(string? InspectionName)
    {
        /// <summary>
        /// The name is trimmed and a blank name becomes null, so " A " and "A" give the same
        /// identity and blank means the default inspection.
        /// </summary>
        public static InspectionSettingsState CreateExportIdentity(string? inspectionName) =>
            new(string.IsNullOrWhiteSpace(inspectionName) ? null : inspectionName.Trim());
    }

    /// <summary>
    /// The request's "modelPath", else the active 2D model's file; empty when the file does not
    /// exist.
    /// </summary>
    private static string ResolveModelPath(AquaViewReadRequest request)
    {
        // An explicit "modelPath" argument wins; a blank one falls back to the host's 2D model
        // file.
        string? path = request.GetString("modelPath");
        if (string.IsNullOrWhiteSpace(path)) path = SafeGetPath(() => AssetService.GetInstance()?.Get2DModelFile("", false));
        // A path whose file does not exist resolves to the empty string, which ReadTwoDModel then
        // treats as no model.
        return !string.IsNullOrWhiteSpace(path) && File.Exists(path) ? path! : string.Empty;
    }

    /// <summary>The request's "meshRecords", else the meshes of the model's first 2D area.</summary>
    private static IReadOnlyList<MeshRecord> ResolveMeshRecords(AquaViewReadRequest request) =>
        request.GetValue<List<MeshRecord>>("meshRecords")
        ?? ReadTwoDModel(ResolveModelPath(request))?.TwoDAreas?.FirstOrDefault()?.Meshes
        ?? new List<MeshRecord>();

    /// <summary>
    /// The whole file is read and deserialized with Newtonsoft.Json on every call; a blank or
    /// missing path returns null without reading anything.
    /// </summary>
    private static TwoDModelInfo? ReadTwoDModel(string modelPath) =>
        string.IsNullOrWhiteSpace(modelPath) || !File.Exists(modelPath)
            ? null
            : JsonConvert.DeserializeObject<TwoDModelInfo>(File.ReadAllText(modelPath));

    /// <summary>
    /// One wall layer a 2D area, each wall placed from the host's wall source geometry when it
    /// holds that wall, else from the wall's stored vertices. A seeded (export) read is strict:
    /// incomplete source geometry throws instead of being skipped.
    /// </summary>
    private AquaViewWallSettings ReadWallSettings(
        string modelPath,
        DataLoader loader,
        AquaViewReadRequest request,
        bool ensureSeeded = false,
        CancellationToken cancellationToken = default,
        bool forceRefresh = false)
    {
        // With no model or no 2D areas, the result is a zero-count settings object instead of an
        // error.
        TwoDModelInfo? model = ReadTwoDModel(modelPath);
        if (model?.TwoDAreas is null) return new AquaViewWallSettings(0, Array.Empty<AquaViewWallLayerSettings>());
        // A seeded read uses the complete, cancellable source read; otherwise the plain read is
        // used.
        AquaViewWallSourceGeometryPayload source = ensureSeeded
            ? _wallGeometrySource.ReadCompleteWallSourceGeometry(model, loader, cancellationToken)
            : _wallGeometrySource.ReadWallSourceGeometry(model, loader);
        // The source coordinates count as WGS84 only when CoordinateSpace is "wgs84" in any
        // casing; a null source gives false.
        bool sourceIsWgs84 = string.Equals(source?.CoordinateSpace, "wgs84", StringComparison.OrdinalIgnoreCase);
        // One layer per area, named by its 1-based index ("Area 1", "Area 2"). The layer path is
        // the wall layer's Path, else its Layer, else empty, and a null area or wall list gives a
        // layer with no walls.
        var layers = model.TwoDAreas.Select((area, areaIndex) => new AquaViewWallLayerSettings(
            "Area " + (areaIndex + 1),
            model.WallLayer?.Path ?? model.WallLayer?.Layer ?? string.Empty,
            (area?.WallLines ?? new List<WallLine>()).Select(wall => new AquaViewWallLineSettings(
                wall.ID ?? string.Empty,
                wall.Description ?? string.Empty,
                wall.Porousness,
                wall.CrestLevel,
                FindHostWallSourceParts(source, areaIndex, wall.ID ?? string.Empty, ensureSeeded) is { } parts
                    ? BuildWallCoordinatePartsFromSource(parts, loader, sourceIsWgs84, ensureSeeded)
                    : BuildWallCoordinatePartsFromVertices(wall.Parts, loader))).ToArray())).ToArray();
        return new AquaViewWallSettings(layers.Length, layers);
    }

    /// <summary>
    /// Sewer inspection layers: without "enabledLayerIds" the layer configuration, else the
    /// enabled layers' GeoJSON.
    /// </summary>
    private AquaViewReadResult ReadInspectionLayersCore(AquaViewReadRequest request, string capabilityId)
    {
        // Non-sewer categories are rejected before any loader is touched.
        if (!string.Equals(ResolveAssetCategory(request), "sewer", StringComparison.OrdinalIgnoreCase))
            return AquaViewReadResult.InvalidRequest(capabilityId, "Inspection layers are only available for sewer projects.");
        try
        {
            DashboardInspectionLayerLoader loader = GetInspectionLayerLoader();
            // A missing list and an empty list differ: only a missing list returns the
            // configuration JSON, while an empty list still goes to LoadLayersAsync.
            IReadOnlyList<string>? enabledLayerIds = request.GetStringList("enabledLayerIds");
            // The async load is waited on synchronously with CancellationToken.None, so the caller
            // cannot cancel it from here.
            string json = enabledLayerIds is null
                ? loader.GetConfigJson()
                : loader.LoadLayersAsync(
                        enabledLayerIds,
                        request.GetInt32("selectedDefectScore"),
                        request.GetInt32("selectedPipeInspectionScore"),
                        CancellationToken.None,
                        request.GetValue<IProgress<DashboardInspectionLayerProgress>>("progress"))
                    .GetAwaiter().GetResult();
            return AquaViewReadResult.Success(capabilityId, nameof(AquaViewModelModuleRuntimeDataSource),
                new AquaViewInspectionLayersPayload(json));
        }
        catch (Exception ex)
        {
            // Any failure, including one from the load, is returned as a not-ready result instead
            // of being thrown.
            return NotReady(request, "Inspection layers could not be read: " + ex.Message);
        }
    }

    /// <summary>
    /// One asset's properties at a timestep from the pinned session, with a series over the
    /// requested timesteps when the session holds their output.
    /// </summary>
    private AquaViewReadResult ReadMapDisplayProperties(
        AquaViewReadRequest request,
        AquaViewMapDisplayPropertyRequestV1? propertyRequest)
    {
        if (propertyRequest is null)
            return AquaViewReadResult.InvalidRequest(request.CapabilityId, "A Map Display property request payload is required.");
        // The whole read holds the frame gate, so the session's cached property engine is never
        // built twice at the same time.
        lock (_mapDisplayFrameGate)
        {
            if (!TryGetMapDisplayFrameSession(request.HostKind, out MapDisplayFrameSession? session, out string reason))
                return NotReady(request, reason);
            EnsureMapDisplaySummary(session);
            // The property engine is created once per session and reused on later reads, built on
            // the session's base engine.
            AquaViewMapDisplayReadEngine engine = session.PropertyEngine ??= new AquaViewMapDisplayReadEngine(
                session.Snapshot, null, CreateMapDisplayPropertyReader(session),
                session.RunSummaryModel is not null, session.RunSummaryUnavailableReason,
                preparedEngine: session.BaseEngine);
            AquaViewMapDisplayPropertyResultV1 result = engine.BuildProperties(propertyRequest);
            if (propertyRequest.SeriesTimestepIndices is { Count: > 0 } steps)
            {
                var asset = engine.ValidatePropertyRequest(propertyRequest);
                // Steps outside the asset's output or the snapshot's timestamps are dropped, and
                // each remaining step is built from that step's single output row.
                var series = steps.Where(step => step >= 0 && step < asset.Output.Count
                        && step < session.Snapshot.Timestamps.Count)
                    .Select(step => BuildPropertyFrame(engine, propertyRequest, session,
                        new KeyValuePair<int, IReadOnlyList<IReadOnlyDictionary<string, float>>>(step, new[] { asset.Output[step] })))
                    .ToArray();
                // SeriesAvailable is true only when no step was dropped. For example, requesting
                // [0, 5, 99] with 10 outputs gives two frames and false; duplicate steps are kept
                // and counted.
                result = result with { SeriesAvailable = series.Length == steps.Count, Series = series };
            }
            return AquaViewReadResult.Success(request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), result);
        }
    }

    /// <summary>
    /// Prepares the flood runtime for a map display simulation: marks the simulation in progress,
    /// takes the inspection settings, and (re)loads the 2D run from the model data path when asked
    /// or when none is loaded, keeping the loaded scenario and output. Throws when the run cannot
    /// be loaded.
    /// </summary>
    private Task PrepareMapDisplaySimulationCoreAsync(
        CancellationToken cancellationToken,
        string? modelDataPath,
        IProgress<string>? progress,
        bool isProjectOpen,
        bool overwriteInspectionData,
        bool updateGoogleTimeline,
        bool refreshMaxState,
        bool publishFloodStack,
        bool isExportCapture,
        bool forceRefreshOutput,
        InspectionSettingsState inspectionSettings)
    {
        // Cancellation is checked only once, before any state changes.
        cancellationToken.ThrowIfCancellationRequested();
        // The in-progress flag is raised before loading and is not cleared in this method.
        AssetService.GetInstance()?.SetSimulationInProgress(true);
        DataLoader? current;
        // The current loader is taken under the gate, but any reload happens outside the lock.
        lock (_gate)
        {
            current = _dataLoader;
            if (overwriteInspectionData)
            {
                // A null inspection name keeps the current active name; the stored loader is
                // dropped either way, so later inspection reads use a new one.
                _activeInspectionName = inspectionSettings.InspectionName ?? _activeInspectionName;
                _inspectionLayerLoader = null;
            }
        }
        if (forceRefreshOutput || current is null)
        {
            progress?.Report("Loading 2D results");
            var arguments = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrWhiteSpace(modelDataPath)) arguments["modelPath"] = modelDataPath;
            if (current is not null)
            {
                // The current scenario (falling back to _scenarioName when its name is empty),
                // output file, timestep count and labels are passed on, so the reload keeps the
                // same run.
                arguments["scenarioName"] = current.ScenarioName.Length > 0 ? current.ScenarioName : _scenarioName;
                arguments["sourceOutputFilePath"] = current.OutputFilePath;
                arguments["totalTimesteps"] = _totalTimesteps;
                arguments["timelineLabels"] = _timelineLabels;
            }
            AquaViewReadResult result = ReadScenarioRun(new AquaViewReadRequest
            {
                CapabilityId = AquaViewCapabilityIds.ScenarioRunRead,
                HostKind = _sessionHostKind,
                Arguments = arguments
            });
            // Any outcome other than "success" is turned into an exception carrying the read's
            // message.
            if (result.Outcome != "success")
                throw new InvalidOperationException(result.Message ?? "The 2D run could not be prepared.");
        }
        else if (refreshMaxState && !current.HasPersistedGlobalMaxDepth)
        {
            // Without a reload, the global maximum depth is computed only when it was asked for
            // and none is persisted.
            current.ComputeGlobalMaxDepth();
        }
        return Task.CompletedTask;
    }

    /// <summary>The export starts from the viewer's timeline position, which must be a readable frame.</summary>
    private void PrepareMapDisplaySimulationForExport(int timelineIndex)
    {
        DataLoader loader;
        lock (_gate)
            loader = _dataLoader ?? throw new InvalidOperationException("Flood runtime is not initialized.");
        // The index must lie in [0, TotalTimesteps) and its frame must build. For example, with 48
        // timesteps, 0 through 47 pass and 48 throws.
        if (timelineIndex < 0 || timelineIndex >= loader.TotalTimesteps
            || loader.BuildFrameValues(timelineIndex, CancellationToken.None) is null)
            throw new ArgumentException($"Timeline position {timelineIndex} is not an available frame.");
    }

    private FloodViewerExportSnapshotV1 CaptureFloodViewerExport(FloodViewerExportSnapshotRequest request, long session)
    {
        Debug.WriteLine($"[AquaView Export] capture {session} for scenario '{request.ScenarioName}'");
        // The async capture is blocked on synchronously, with no cancellation.
        return CaptureFloodViewerSnapshotCoreAsync(request, CancellationToken.None).GetAwaiter().GetResult();
    }

    /// <summary>
    /// The Valve Criticality dashboard data: the customer types and, per pounded area, the
    /// figures the dashboard reads.
    /// </summary>
    private static object BuildValveCriticalityDashboardPayload(ValveCriticalityInfo dataInfo)
    {
        // A null pound list gives empty customer types and no pounds.
        var pounds = dataInfo.PoundInfos ?? new List<PoundInfo>();
        return new
        {
            CustomerTypes = pounds.SelectMany(pound => BuildCustomerTypeCounts(pound).Keys)
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(type => type, StringComparer.OrdinalIgnoreCase).ToArray(),
            PoundInfos = pounds.Select(pound => new
            {
                pound.PoundID,
                pound.CustomerCount,
                CustomerTypeCounts = BuildCustomerTypeCounts(pound),
                pound.PipeCount,
                pound.PipeLength,
                pound.ValveCount,
                pound.LowPressureNode,
                pound.LowPresDmd,
                pound.HighVelocityPipe,
                pound.HighHeadlossPipe,
                pound.ServAvail,
                pound.ImpactedDmd,
                pound.ImpactedJunctions,
                pound.ImpactedPopulation,
                PipeIDs = EnumerateStrings(pound.PipeIDs).ToArray(),
                ValveIDs = EnumerateStrings(pound.ValveIDs).ToArray()
            }).ToArray()
        };
    }
}
