/*
 * Serves Map Display reads through one cached MapDisplayFrameSession held in
 * _mapDisplayFrameSession. The session is pinned to the project folder, domain, host kind,
 * scenario, result artifact token and loaded model object, and it is rebuilt when any of them
 * changes. It carries lazily built read engines, an optional snapshot with registered attributes,
 * run summaries and a lazily opened fallback frame reader. Session and engine access happens under
 * _mapDisplayFrameGate, while the project context and 2D loader state are swapped under _gate.
 * SetProjectSessionContext resets both, and ReadScenarioRun loads and publishes a 2D DataLoader.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text;
namespace AquaTwinAPI.Domain.AquaView;
#nullable enable
public sealed partial class AquaViewModelModuleRuntimeDataSource :
    AquaTwinAPI.Clients.AquaView.IAquaViewDataSource,
    AquaTwinAPI.Clients.AquaView.IAquaViewTerrainPreparer,
    AquaTwinAPI.Clients.AquaView.IAquaViewFloodViewerExporter
{
    /// <summary>
    /// Guards _mapDisplayFrameSession and the engines and snapshots stored on it. Frame reads,
    /// catalog reads and session lookups all take it.
    /// </summary>
    private readonly object _mapDisplayFrameGate = new();
    /// <summary>
    /// Guards the project context and scenario loader fields, which SetProjectSessionContext and
    /// ReadScenarioRun replace together with _exportSessionRevision.
    /// </summary>
    private readonly object _gate = new();
    private readonly object _valveCriticalityCacheGate = new();
    private string _valveCriticalityCacheSignature = string.Empty;
    private IReadOnlyList<string> _timelineLabels = Array.Empty<string>();
    private string _modelPath = string.Empty;
    private string _scenarioName = string.Empty;
    private CyneTra.AquaView.Contracts.HostViewer.AquaViewHostKind _sessionHostKind =
        CyneTra.AquaView.Contracts.HostViewer.AquaViewHostKind.ModelModuleEmbedded;

    /// <summary>
    /// The session is resolved before this call. The base engine is created once per session under
    /// the gate, then metadata is built outside the gate. The metadata is stored on disk against
    /// the session's artifact token, and TryReadMapDisplayStartupMetadata later reads it back
    /// without building a session.
    /// </summary>
    private AquaTwinAPI.Clients.AquaView.AquaViewReadResult ReadPreparedMapDisplay(
        AquaTwinAPI.Clients.AquaView.AquaViewReadRequest request,
        AquaViewMapDisplayRunRequestV1 runRequest,
        MapDisplayFrameSession session)
    {
        AquaViewMapDisplayModelSnapshot snapshot = session.Snapshot;
        var cache = new AquaViewMapDisplayDiskCache(
            session.ProjectFolder, snapshot.Domain, request.HostKind, snapshot.ScenarioName);
        AquaViewMapDisplayRunMetadataV1 metadata;
        object payload;
        AquaViewMapDisplayReadEngine baseEngine;
        lock (_mapDisplayFrameGate)
        {
            baseEngine = session.BaseEngine ??= new AquaViewMapDisplayReadEngine(snapshot);
        }
        metadata = baseEngine.BuildMetadata();
        cache.StoreStartupMetadata(session.ArtifactToken, metadata);
        payload = metadata;
        // A run metadata read returns the metadata itself. Every geometry read first checks the
        // run request against that metadata.
        if (request.CapabilityId != "aquaview.mapDisplay.runMetadata.read")
        {
            string? contractError = AquaViewMapDisplayContractValidator.ValidateRunRequest(runRequest, metadata);
            if (contractError is not null) throw new MapDisplayRequestException(contractError);
            bool staticGeometry = request.CapabilityId == "aquaview.mapDisplay.staticGeometry3d.read";
            // The slot depends on the geometry kind and the requested static fields, so each field
            // list is cached separately. The run revision is passed with each lookup as well.
            string slot = AquaViewMapDisplayDiskCache.GeometrySlot(
                staticGeometry, runRequest.StaticFieldIds);
            // Registered attributes named in the static fields are attached before the build. A
            // cache hit reports every asset as loaded.
            if (!staticGeometry)
            {
                payload = cache.GetOrCreate(slot, snapshot.RunRevision,
                    () => BuildStaticAttributeGeometry(snapshot, runRequest, baseEngine),
                    _ => ReportCachedAssets(request, snapshot),
                    value => ValidGeometry(value, snapshot));
            }
            else if (runRequest.GeometryEncoding != "map-display-geometry-f64-v1")
            {
                payload = cache.GetOrCreate(slot, snapshot.RunRevision,
                    () => CreateStaticAttributeReader(snapshot, runRequest, baseEngine).BuildGeometry3D(runRequest),
                    _ => ReportCachedAssets(request, snapshot),
                    value => ValidGeometry(value, snapshot));
            }
            else
            {
                // The f64 encoding goes through the packed-geometry cache, whose builder also
                // receives the cache and the slot.
                payload = cache.GetOrCreatePackedGeometry(slot, snapshot.RunRevision,
                    () => ReadOrBuildStaticGeometry3D(request, snapshot, runRequest, baseEngine, cache, slot));
            }
        }
        return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.Success(
            request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), payload);
    }
    /// <summary>
    /// Needs no session. It returns null when the project, registration, model service, matching
    /// domain, loaded model, artifact token or disk entry is missing.
    /// </summary>
    private AquaViewMapDisplayRunMetadataV1? TryReadMapDisplayStartupMetadata(
        AquaTwinAPI.Clients.AquaView.AquaViewReadRequest request)
    {
        string? projectFolder = _projectFolder;
        CyneTra.Application.AssetService? assetService = CyneTra.Application.AssetService.GetInstance();
        var registration = assetService?.AssetRegInfo;
        CyneTra.Application.ModelService? modelService = CyneTra.Application.ModelService.GetInstance();
        if (string.IsNullOrWhiteSpace(projectFolder) || registration is null || modelService is null) return null;
        // Any registration category other than water is treated as sewer.
        string domain = registration.AssetCategory == CyneTra.Core.Common.AssetCategory.Water ? "water" : "sewer";
        if ((!string.IsNullOrWhiteSpace(_assetCategory)
            && !string.Equals(_assetCategory, domain, StringComparison.OrdinalIgnoreCase))
            || (domain == "water" ? modelService.ModelInfo is null : modelService.SWMMModelInfo is null)) return null;
        string scenarioName = string.IsNullOrWhiteSpace(registration.ActiveScenario)
            ? DefaultScenarioName : registration.ActiveScenario.Trim();
        string? artifactToken = CyneTra.AssetModule.Service.MapDisplayRunResultService.TryReadArtifactToken(
            assetService!, scenarioName);
        if (artifactToken is null) return null;
        var cache = new AquaViewMapDisplayDiskCache(
            projectFolder, domain, request.HostKind, scenarioName);
        AquaViewMapDisplayRunMetadataV1? diskMetadata = cache.TryReadStartupMetadata(
            artifactToken, AquaViewMapDisplayModelSnapshotFactory.ProjectIdForFolder(projectFolder),
            domain,
            scenarioName);
        // The artifact token is read again after the disk read, so metadata is not returned if the
        // run result changed while it was being read.
        if (diskMetadata is null
            || artifactToken != CyneTra.AssetModule.Service.MapDisplayRunResultService.TryReadArtifactToken(
                assetService!, scenarioName)) return null;
        // Stored metadata gets fresh production and stale-check times. Progress reports every
        // object counted in the capabilities as loaded from cache; for example, 1200 pipes and 300
        // nodes report 1500 of 1500.
        DateTimeOffset producedAtUtc = DateTimeOffset.UtcNow;
        int loadedAssets = diskMetadata.ObjectCapabilities.Sum(item => item.ObjectCount);
        request.MapDisplayAssetProgress?.Invoke("Cache", loadedAssets, loadedAssets);
        return diskMetadata with
        {
            ProducedAtUtc = producedAtUtc,
            StaleDetection = diskMetadata.StaleDetection with { CheckedAtUtc = producedAtUtc }
        };
    }
    /// <summary>
    /// The whole frame read runs under _mapDisplayFrameGate, so frame reads are serialized with
    /// session changes. The stopwatch starts before the lock, so sessionAndQueueMs includes the
    /// wait for it.
    /// </summary>
    private AquaTwinAPI.Clients.AquaView.AquaViewReadResult ReadMapDisplayFrame(
        AquaTwinAPI.Clients.AquaView.AquaViewReadRequest request,
        AquaViewMapDisplayFrameRequestV1 frameRequest)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        lock (_mapDisplayFrameGate)
        {
            if (!TryGetMapDisplayFrameSession(request.HostKind, out MapDisplayFrameSession? session,
                    out string reason))
                return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.NotReady(
                    request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), reason);
            // Registered attributes are attached only when a layer asks for an attribute: field
            // and none are attached yet. The read engine is then dropped, so the next step
            // rebuilds it on the enriched snapshot.
            if (frameRequest.Layers?.Any(layer => layer.FieldId?.StartsWith(
                    "attribute:", StringComparison.OrdinalIgnoreCase) == true) == true
                && session.SnapshotWithRegisteredAttributes is null)
            {
                session.SnapshotWithRegisteredAttributes =
                    AquaViewMapDisplayModelSnapshotFactory.AttachRegisteredAttributes(
                        session.Snapshot, new CyneTra.AssetModule.Service.AssetDataService());
                session.ReadEngine = null;
            }
            // Without attributes, the frame engine is the shared base engine, created here if
            // metadata has not been read yet.
            AquaViewMapDisplayReadEngine engine = session.ReadEngine ??=
                (session.SnapshotWithRegisteredAttributes is { } attributedSnapshot
                    ? new AquaViewMapDisplayReadEngine(attributedSnapshot)
                    : (session.BaseEngine ??= new AquaViewMapDisplayReadEngine(session.Snapshot)));
            double sessionAndQueueMs = stopwatch.Elapsed.TotalMilliseconds;
            // Validation throws before any column or fallback read starts.
            engine.ValidateFrameRequest(frameRequest);
            CyneTra.Core.Info.AssetRegInfo? registration = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
            int columnLayers = 0, fallbackLayers = 0;
            AquaViewMapDisplayFrameV1 frame;
            try
            {
                // A layer is read from the column reader when the water run supports it, and the
                // rest through the pinned fallback snapshot; both counts go to the performance map.
                string fallbackReason = string.Empty;
                frame = engine.BuildFrameSelective(frameRequest,
                    layer => SupportsColumnLayer(session, registration, layer),
                    (layer, step) => ReadColumnLayer(session, registration, layer, step, ref columnLayers),
                    types => CreateFallbackSnapshot(session, registration, frameRequest, types,
                        ref fallbackReason, ref fallbackLayers));
            }
            catch (MapDisplayFrameUnavailableException exception)
            {
                // An unavailable fallback model, such as the lazy frame reader finding a changed
                // artifact, becomes NotReady instead of an error.
                return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.NotReady(
                    request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), exception.Message);
            }
            // These values replace any Performance map the engine set. resultReadAndBuildMs is the
            // total minus the time before validation; for example, 42 ms in total with 5 ms before
            // validation gives 37.
            frame = frame with
            {
                Performance = new Dictionary<string, double>
                {
                    ["sessionAndQueueMs"] = sessionAndQueueMs,
                    ["resultReadAndBuildMs"] = stopwatch.Elapsed.TotalMilliseconds - sessionAndQueueMs,
                    ["hostTotalMs"] = stopwatch.Elapsed.TotalMilliseconds,
                    ["directColumns"] = columnLayers,
                    ["fallbackLayers"] = fallbackLayers
                }
            };
            return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.Success(
                request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), frame);
        }
    }
    private AquaTwinAPI.Clients.AquaView.AquaViewReadResult ReadMapDisplayPropertyCatalog(
        AquaTwinAPI.Clients.AquaView.AquaViewReadRequest request,
        AquaViewMapDisplayPropertyCatalogRequestV1 catalogRequest)
    {
        lock (_mapDisplayFrameGate)
        {
            if (!TryGetMapDisplayFrameSession(request.HostKind,
                    out MapDisplayFrameSession? session, out string reason))
                return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.NotReady(
                    request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), reason);
            // Summaries are attempted before the property engine is built. On its first run for a
            // session, EnsureMapDisplaySummary clears PropertyEngine, and the new engine takes the
            // summary model and unavailable reason as they stand then, reusing the base engine as
            // its prepared engine.
            EnsureMapDisplaySummary(session);
            AquaViewMapDisplayReadEngine engine = session.PropertyEngine ??= new AquaViewMapDisplayReadEngine(
                session.Snapshot,
                null,
                CreateMapDisplayPropertyReader(session),
                session.RunSummaryModel is not null,
                session.RunSummaryUnavailableReason,
                preparedEngine: session.BaseEngine);
            CyneTra.AssetModule.Service.AssetDataService service = new();
            AquaViewMapDisplayPropertyCatalogV1 catalog = engine.BuildPropertyCatalog(
                catalogRequest, objectTypeId => service
                    .GetDigitalTwinPropertySectionsBatch(
                        session.Snapshot.Domain, objectTypeId, session.RunSummaryModel));
            return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.Success(
                request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), catalog);
        }
    }

    /// <summary>
    /// As an iterator, nothing here runs until the first MoveNext, so session errors appear then
    /// and not at the call. Setup takes the gate once. After that, each batch of up to 128 assets
    /// is pulled under the gate and yielded outside it, so the consumer never holds the lock while
    /// handling a batch.
    /// </summary>
    public IEnumerable<AquaViewMapDisplayPropertyCatalogV1>
        ReadMapDisplayPropertyCatalogStream(
            AquaViewHostKind hostKind,
            AquaViewMapDisplayPropertyCatalogRequestV1 request,
            CancellationToken cancellationToken = default)
    {
        MapDisplayFrameSession session;
        AquaViewMapDisplayReadEngine engine;
        lock (_mapDisplayFrameGate)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!TryGetMapDisplayFrameSession(hostKind,
                    out MapDisplayFrameSession? current, out string reason))
                throw new InvalidOperationException(reason);
            session = current;
            EnsureMapDisplaySummary(session);
            engine = session.PropertyEngine ??= new AquaViewMapDisplayReadEngine(
                session.Snapshot,
                null,
                CreateMapDisplayPropertyReader(session),
                session.RunSummaryModel is not null,
                session.RunSummaryUnavailableReason,
                preparedEngine: session.BaseEngine);
        }
        // The data service and the chunked enumerator are created outside the lock. The using
        // disposes the enumerator when enumeration ends, throws or is abandoned by the consumer.
        CyneTra.AssetModule.Service.AssetDataService dataService = new();
        using IEnumerator<AquaViewMapDisplayPropertyCatalogAssetV1[]> batches =
            engine.EnumeratePropertyCatalog(request,
                objectTypeId => dataService.EnumerateDigitalTwinPropertySections(
                    session.Snapshot.Domain, objectTypeId, session.RunSummaryModel))
                .Chunk(128).GetEnumerator();
        while (true)
        {
            AquaViewMapDisplayPropertyCatalogAssetV1[] batch;
            lock (_mapDisplayFrameGate)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // If the session was replaced or closed between batches, enumeration stops with an
                // error instead of mixing assets from two runs.
                if (!ReferenceEquals(session, _mapDisplayFrameSession))
                    throw new InvalidOperationException(
                        "The Map Display export session closed or changed.");
                if (!batches.MoveNext()) break;
                batch = batches.Current;
            }
            // Each batch carries the summary availability recorded on the session.
            yield return new(batch, session.RunSummaryModel is not null,
                session.RunSummaryUnavailableReason);
        }
    }
    /// <summary>
    /// The callers here hold _mapDisplayFrameGate, since this both reads and replaces
    /// _mapDisplayFrameSession. Readiness is checked in order: project folder, registration and
    /// model service, domain, loaded model, artifact token. The first failure sets reason and
    /// returns false.
    /// </summary>
    private bool TryGetMapDisplayFrameSession(
        AquaViewHostKind hostKind,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out MapDisplayFrameSession? session,
        out string reason,
        bool forceRefresh = false,
        Action<string, int, int>? assetProgress = null)
    {
        session = null;
        reason = string.Empty;
        string? projectFolder = _projectFolder;
        string? assetCategory = _assetCategory;
        CyneTra.Application.AssetService? assetService = CyneTra.Application.AssetService.GetInstance();
        var registration = assetService?.AssetRegInfo;
        CyneTra.Application.ModelService? modelService = CyneTra.Application.ModelService.GetInstance();
        if (string.IsNullOrWhiteSpace(projectFolder)) { reason = "An initialized AquaView project session is required for Map Display reads."; return false; }
        if (registration is null || modelService is null) { reason = "The active AquaTwin model session is not ready for Map Display reads."; return false; }
        string domain = registration.AssetCategory == CyneTra.Core.Common.AssetCategory.Water ? "water" : "sewer";
        if (!string.IsNullOrWhiteSpace(assetCategory)
            && !string.Equals(assetCategory, domain, StringComparison.OrdinalIgnoreCase))
        { reason = $"The active AquaTwin project is '{domain}', not '{assetCategory}'."; return false; }
        string scenarioName = string.IsNullOrWhiteSpace(registration.ActiveScenario)
            ? DefaultScenarioName : registration.ActiveScenario.Trim();
        object? model = domain == "water" ? modelService.ModelInfo : (object?)modelService.SWMMModelInfo;
        if (model is null)
        {
            reason = "The active " + domain + " model is not ready for Map Display reads.";
            return false;
        }
        string? artifactToken = CyneTra.AssetModule.Service.MapDisplayRunResultService
            .TryReadArtifactToken(assetService!, scenarioName);
        if (artifactToken is null)
        { reason = "The current Map Display result artifact is unavailable."; return false; }
        MapDisplayFrameSession? cached = _mapDisplayFrameSession;
        // Reuse needs all six pins to match. The folder comparison ignores case, the others are
        // exact, and the model must be the same object, so reloading a model builds a new session
        // even with the same artifact token. forceRefresh always rebuilds.
        if (!forceRefresh && cached is not null
            && string.Equals(cached.ProjectFolder, projectFolder, StringComparison.OrdinalIgnoreCase)
            && string.Equals(cached.AssetCategory, domain, StringComparison.Ordinal)
            && cached.HostKind == hostKind
            && string.Equals(cached.ScenarioName, scenarioName, StringComparison.Ordinal)
            && string.Equals(cached.ArtifactToken, artifactToken, StringComparison.Ordinal)
            && ReferenceEquals(cached.Model, model))
        {
            session = cached;
            assetProgress?.Invoke("Cache", cached.Snapshot.Assets.Count, cached.Snapshot.Assets.Count);
            return true;
        }
        // The old session's column reader is disposed and the session is dropped before
        // rebuilding, so a failure below leaves no session rather than a stale one.
        _mapDisplayFrameSession?.ColumnReader?.Dispose();
        _mapDisplayFrameSession = null;
        CyneTra.AssetModule.Service.MapDisplayRunTimeline? timeline =
            CyneTra.AssetModule.Service.MapDisplayRunResultService.TryReadTimeline(
                assetService!, modelService, scenarioName, domain == "water");
        if (timeline is null)
        { reason = "The current Map Display result artifact is unavailable."; return false; }
        int? selectedGroup = null;
        // The snapshot is built without registered attributes; ReadMapDisplayFrame attaches them
        // only when a layer needs them.
        if (!AquaViewMapDisplayModelSnapshotFactory.TryCreate(
            projectFolder, domain, hostKind, selectedGroup, out AquaViewMapDisplayModelSnapshot? snapshot, out reason,
            includeRegisteredAttributes: false, assetProgress: assetProgress, forceRefreshCache: forceRefresh)
            || snapshot is null) return false;
        // The fallback reader opens on first use and checks the current artifact token against the
        // timeline's. A Lazy built with only a factory caches a thrown exception, so after one
        // failure every later fallback read on this session fails until the session is replaced.
        var lazyReader = new Lazy<CyneTra.AssetModule.Service.MapDisplayRunResultService.FrameReader>(() =>
        {
            if (!string.Equals(CyneTra.AssetModule.Service.MapDisplayRunResultService.TryReadArtifactToken(
                assetService!, scenarioName), timeline.ArtifactToken)
                || !CyneTra.AssetModule.Service.MapDisplayRunResultService.TryCreateFrameReader(
                    assetService!, modelService, registration, scenarioName,
                    domain == "water", out CyneTra.AssetModule.Service.MapDisplayRunResultService.FrameReader? result,
                    out string readerReason) || result is null)
                throw new MapDisplayFrameUnavailableException(
                    "The pinned Map Display fallback model is unavailable or changed.");
            return result;
        });
        // The session pins the timeline's artifact token. If that differs from the token read
        // above, the next lookup sees a mismatch and rebuilds.
        session = new MapDisplayFrameSession(projectFolder, domain, hostKind,
            scenarioName, timeline.ArtifactToken, model, snapshot, lazyReader);
        _mapDisplayFrameSession = session;
        return true;
    }

    /// <summary>
    /// Runs once per session whatever the outcome, because the flag is set first and a failure is
    /// not retried. Any exception, including the run-changed check, is kept as
    /// RunSummaryUnavailableReason instead of being thrown. PropertyEngine is cleared so that it is
    /// rebuilt with the summary state.
    /// </summary>
    private static void EnsureMapDisplaySummary(MapDisplayFrameSession session)
    {
        if (session.SummaryAttempted) return;
        session.SummaryAttempted = true;
        session.PropertyEngine = null;
        try
        {
            CyneTra.Application.AssetService assetService = CyneTra.Application.AssetService.GetInstance();
            CyneTra.Application.ModelService modelService = CyneTra.Application.ModelService.GetInstance();
            CyneTra.Core.Info.AssetRegInfo registration = assetService.AssetRegInfo;
            if (CyneTra.AssetModule.Service.MapDisplayRunResultService.TryReadArtifactToken(
                    assetService, session.ScenarioName) != session.ArtifactToken)
                throw new MapDisplayRequestException(
                    "The pinned Map Display run changed before summaries were read.");
            if (CyneTra.AssetModule.Service.MapDisplayRunResultService.TryCreateSummaryModel(
                assetService, modelService, registration, session.ScenarioName,
                session.AssetCategory == "water", out object? model, out string? reason))
            {
                session.RunSummaryModel = model;
            }
            else session.RunSummaryUnavailableReason = reason;
        }
        catch (Exception exception)
        {
            session.RunSummaryUnavailableReason = exception.Message;
        }
    }

    /// <summary>
    /// Uses the ArcGIS network and wall geometry sources, the same pair as CreateArcGisDashboard.
    /// </summary>
    public AquaViewModelModuleRuntimeDataSource()
        : this(new CyneTra.AssetModule.Service.ArcGisNetworkGeometrySource(),
            new CyneTra.ModelModule.ArcGisAquaViewWallGeometrySource())
    {
    }

    public AquaViewModelModuleRuntimeDataSource(
        CyneTra.AssetModule.Service.INetworkGeometrySource networkGeometrySource)
        : this(networkGeometrySource, new CyneTra.ModelModule.ArcGisAquaViewWallGeometrySource())
    {
    }

    /// <summary>
    /// Both geometry sources are required; a null source throws ArgumentNullException.
    /// </summary>
    public AquaViewModelModuleRuntimeDataSource(
        CyneTra.AssetModule.Service.INetworkGeometrySource networkGeometrySource,
        CyneTra.ModelModule.IAquaViewWallGeometrySource wallGeometrySource)
    {
        _networkGeometrySource = networkGeometrySource ?? throw new ArgumentNullException(nameof(networkGeometrySource));
        _wallGeometrySource = wallGeometrySource ?? throw new ArgumentNullException(nameof(wallGeometrySource));
    }

    /// <summary>
    /// Reads geometry from the file geodatabase sources instead of ArcGIS.
    /// </summary>
    public static AquaViewModelModuleRuntimeDataSource CreateStandalone()
    {
        return new AquaViewModelModuleRuntimeDataSource(
            new CyneTra.AssetModule.Service.FileGdbNetworkGeometrySource(null),
            new CyneTra.ModelModule.FileGdbAquaViewWallGeometrySource());
    }

    public static AquaViewModelModuleRuntimeDataSource CreateArcGisDashboard()
    {
        return new AquaViewModelModuleRuntimeDataSource(
            new CyneTra.AssetModule.Service.ArcGisNetworkGeometrySource(),
            new CyneTra.ModelModule.ArcGisAquaViewWallGeometrySource());
    }

    /// <summary>
    /// Project session reads are always answered as not supported.
    /// </summary>
    public AquaTwinAPI.Clients.AquaView.AquaViewReadResult ReadProjectSession(
        AquaTwinAPI.Clients.AquaView.AquaViewReadRequest request)
        => AquaTwinAPI.Clients.AquaView.AquaViewReadResult.NotSupported(request.CapabilityId);

    /// <summary>
    /// Bumps _exportSessionRevision, stores blank values as null, and drops the overlay and
    /// inspection loaders and the valve criticality cache. The Map Display session is then dropped
    /// under its own gate, with the two locks taken one after the other, so the next Map Display
    /// read builds a new session.
    /// </summary>
    public void SetProjectSessionContext(
        string? projectFolder,
        string? assetCategory,
        string? activeInspectionName,
        CyneTra.AquaView.Contracts.HostViewer.AquaViewHostKind hostKind)
    {
        lock (_gate)
        {
            _exportSessionRevision++;
            _projectFolder = string.IsNullOrWhiteSpace(projectFolder) ? null : projectFolder;
            _assetCategory = NormalizeAssetCategory(assetCategory);
            _activeInspectionName = string.IsNullOrWhiteSpace(activeInspectionName) ? null : activeInspectionName;
            _sessionHostKind = hostKind;
            _networkOverlayLoader = null;
            _inspectionLayerLoader = null;
            _valveCriticalityCacheSignature = string.Empty;
            _valveCriticalityCachePayload = null;
        }
        lock (_mapDisplayFrameGate)
        {
            _mapDisplayFrameSession?.ColumnReader?.Dispose();
            _mapDisplayFrameSession = null;
        }
    }

    /// <summary>
    /// Any exception while loading becomes NotReady, with its message appended.
    /// </summary>
    public AquaTwinAPI.Clients.AquaView.AquaViewReadResult ReadScenarioRun(
        AquaTwinAPI.Clients.AquaView.AquaViewReadRequest request)
    {
        try
        {
            bool hasScenarioName = request.Arguments.ContainsKey("scenarioName");
            bool hasOutputPath = request.Arguments.ContainsKey("sourceOutputFilePath");
            // scenarioName and sourceOutputFilePath come as a pair. With both, the loader opens
            // that scenario's output; with neither, it loads from the model path alone; with only
            // one, the request is invalid.
            if (hasScenarioName != hasOutputPath)
            {
                return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.InvalidRequest(
                    request.CapabilityId,
                    "scenarioName and sourceOutputFilePath must be supplied together.");
            }
            bool loadScenarioRun = hasScenarioName && hasOutputPath;
            string modelPath = ResolveModelPath(request);
            if (string.IsNullOrWhiteSpace(modelPath))
            {
                return NotReady(request, "AquaView 2D model path is not available.");
            }

            IReadOnlyList<CyneTra.Core.Info.MeshRecord> meshRecords = ResolveMeshRecords(request);
            if (meshRecords.Count == 0)
            {
                return NotReady(request, "AquaView 2D mesh records are not available.");
            }

            // A totalTimesteps argument takes priority over DataLoader's own count, and a count of
            // zero or less is not ready.
            int timesteps = request.GetInt32("totalTimesteps")
                ?? CyneTra.ModelModule.DataLoader.GetTotalTimesteps();
            if (timesteps <= 0)
            {
                return NotReady(request, "AquaView 2D output timesteps are not available.");
            }

            IReadOnlyList<string> timeline = request.GetStringList("timelineLabels")
                ?? Array.Empty<string>();
            string? scenarioName = null;
            if (loadScenarioRun)
            {
                string? requestedScenario = request.GetString("scenarioName");
                scenarioName = string.IsNullOrWhiteSpace(requestedScenario)
                    ? DefaultScenarioName
                    : requestedScenario.Trim();
            }
            CyneTra.ModelModule.DataLoader loader = loadScenarioRun
                ? new CyneTra.ModelModule.DataLoader(
                    modelPath,
                    scenarioName!,
                    request.GetString("sourceOutputFilePath"))
                : new CyneTra.ModelModule.DataLoader(modelPath);
            // The project folder falls back to the model path when there is no project service or
            // no folder.
            CyneTra.ModelModule.AquaViewSourceSpatialReferenceResolution spatialReference =
                CyneTra.ModelModule.AquaViewSourceSpatialReferenceResolver.Resolve(
                    new CyneTra.ModelModule.AquaViewSourceSpatialReferenceRequest(
                        modelPath,
                        ResolveIsWater(request),
                        BuildSourceSpatialReferenceHint(request),
                        CyneTra.Application.ProjectService.GetInstance()?.GetProjectFolder(false)
                            ?? modelPath,
                        ShouldAllowProjectFileSpatialReferenceFallback(request),
                        ShouldPreferProjectFileSpatialReference(request)));
            // The loader is initialized only after a spatial reference has been resolved and
            // applied to it.
            if (!spatialReference.Resolved || !spatialReference.TryApplyTo(loader))
            {
                return NotReady(
                    request,
                    spatialReference.Message
                    ?? "AquaView source spatial reference is not available.");
            }
            loader.Initialize(meshRecords.ToList(), timesteps, timeline);
            // Global max depth is computed only when the output does not already hold one.
            if (!loader.HasPersistedGlobalMaxDepth)
            {
                loader.ComputeGlobalMaxDepth();
            }

            // All loading work happens before the lock. The loader, new overlay and inspection
            // loaders, timestep count, labels and path are then published together with a revision
            // bump, and the cached geometry id and static artifacts are cleared.
            lock (_gate)
            {
                _exportSessionRevision++;
                _dataLoader = loader;
                _networkOverlayLoader = new CyneTra.ModelModule.NetworkOverlayLoader(_networkGeometrySource);
                _inspectionLayerLoader = CreateInspectionLayerLoader();
                _totalTimesteps = timesteps;
                _timelineLabels = timeline;
                _modelPath = modelPath;
                // Without an explicit scenario, the active scenario name is recorded, or the
                // default name when there is none.
                _scenarioName = loadScenarioRun
                    ? scenarioName!
                    : (CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario
                       ?? DefaultScenarioName);
                _geometryId = null;
                _staticArtifacts = null;
            }

            return AquaTwinAPI.Clients.AquaView.AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewModelModuleRuntimeDataSource),
                new AquaViewScenarioRunPayload(
                    _scenarioName,
                    modelPath,
                    timesteps,
                    timeline,
                    true,
                    BuildDataBoundsJson(loader),
                    loader.GlobalMaxDepth,
                    ReadWallSettings(modelPath, loader, request, forceRefresh: false)));
        }
        catch (Exception exception)
        {
            return NotReady(request, "AquaView scenario/run source is not ready: " + exception.Message);
        }
    }
}
