/*
 * Serves the flood viewer's runtime reads (frames, startup frame selection, render artifacts),
 * network asset overlays, inspection readiness and valve criticality data, and wraps every outcome
 * in an AquaViewReadResult. Each public read either returns Success or turns a missing source or a
 * caught exception into NotReady, or InvalidRequest for the water-only check, so callers get no
 * exception from the paths shown. Flood reads first need an initialized DataLoader from
 * TryGetInitializedLoader. Valve criticality payloads pass through a two-tier cache: a
 * process-local pair guarded by a lock, then manifest-checked files under the project folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveVel.Agent.Contracts;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Water;
using CyneTra.ModelModule;
using Newtonsoft.Json;

namespace AquaTwinAPI.Domain.AquaView
{
    /// <summary>
    /// Reads AquaView flood viewer runtime data through the CyneTra.ModelModule components.
    /// </summary>
    public sealed partial class AquaViewModelModuleRuntimeDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
    {
        /// <summary>
        /// Builds one complete frame: the per-frame depth, velocity, angle and max-depth arrays,
        /// plus the static polygon, ring-offset and centroid geometry from BuildStaticArtifacts, so
        /// a single response is enough to draw the frame.
        /// </summary>
        public AquaViewReadResult ReadFrameTimestep(AquaViewReadRequest request)
        {
            // A missing frameIndex reads frame 0.
            int frameIndex = request.GetInt32("frameIndex") ?? 0;
            DataLoader loader;
            if (!TryGetInitializedLoader(request, out loader))
            {
                return NotReady(request, "AquaView flood runtime is not initialized.");
            }

            try
            {
                // A null result means the loader has no values for this index, which is reported
                // as NotReady rather than as an empty frame.
                FloodFrameValues values = loader.BuildFrameValues(frameIndex, CancellationToken.None);
                if (values == null)
                {
                    return NotReady(request, "AquaView frame " + frameIndex + " is not available.");
                }

                AquaViewFloodRenderArtifactsPayload artifacts = BuildStaticArtifacts(loader);
                AquaViewFloodFrameArtifactArrays frameArrays = BuildFrameArrays(values);
                var payload = new AquaViewFloodFramePayload(
                    frameIndex,
                    AquaViewRuntimePayloadEncoding.NormalizeDisplayMode(request.GetString("displayMode")),
                    artifacts.MeshCount,
                    frameArrays.Depths,
                    frameArrays.Velocities,
                    frameArrays.Angles,
                    frameArrays.MaxDepths,
                    artifacts.StaticGeometry.PolygonCoords,
                    artifacts.StaticGeometry.RingOffsets,
                    artifacts.StaticGeometry.CentroidCoords,
                    AquaViewRuntimePayloadEncoding.EncodeTimestamp(values.Timestamp, loader.GetTimestampLabel(frameIndex)));

                return AquaViewReadResult.Success(request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), payload);
            }
            catch (Exception ex)
            {
                // Any loader or encoding failure is folded into NotReady with the frame number, so
                // the caller sees a readable message instead of an exception.
                return NotReady(request, "AquaView frame " + frameIndex + " could not be read: " + ex.Message);
            }
        }

        /// <summary>
        /// Lets FloodFrameSelector choose the frame the viewer should open on and reports whether
        /// that choice differs from the one asked for.
        /// </summary>
        public AquaViewReadResult ReadStartupFrame(AquaViewReadRequest request)
        {
            DataLoader loader;
            int requestedFrameIndex = request.GetInt32("frameIndex") ?? 0;
            if (!TryGetInitializedLoader(request, out loader))
            {
                return NotReady(request, "AquaView flood runtime is not initialized.");
            }

            try
            {
                // The async selector is run synchronously with GetResult. Its frame-builder
                // callback ignores the token it is handed and calls BuildFrameValues with
                // CancellationToken.None. The last delegate tells the selector whether source
                // output is still available.
                FloodViewerStartupFrameSelection selection =
                    FloodViewerStartupFrameSelector.ResolveAsync(
                        requestedFrameIndex,
                        loader.TotalTimesteps,
                        (frameIndex, cancellationToken) => Task.FromResult(loader.BuildFrameValues(frameIndex, CancellationToken.None)),
                        CancellationToken.None,
                        () => !loader.IsSourceOutputUnavailable).GetAwaiter().GetResult();
                // The flag is true whenever the chosen frame differs from the request, e.g. asking
                // for 5 and receiving 3 gives (3, true), while asking for 0 and receiving 0 gives
                // (0, false).
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewModelModuleRuntimeDataSource),
                    new AquaViewStartupFramePayload(
                        selection.FrameIndex,
                        selection.FrameIndex != requestedFrameIndex));
            }
            catch (Exception ex)
            {
                return NotReady(request, "AquaView startup frame could not be selected: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns either the static geometry artifacts alone or one frame's arrays tagged with the
        /// geometry id, so a client can fetch geometry once and then request only per-frame data.
        /// </summary>
        public AquaViewReadResult ReadFloodArtifact(AquaViewReadRequest request)
        {
            DataLoader loader;
            if (!TryGetInitializedLoader(request, out loader))
            {
                return NotReady(request, "AquaView flood runtime is not initialized.");
            }

            try
            {
                string artifactKind = request.GetString("artifactKind");
                // Only "static", compared case-insensitively, selects the geometry-only branch,
                // and it needs no frame index. Any other value, including null, falls through to a
                // frame read.
                if (string.Equals(artifactKind, "static", StringComparison.OrdinalIgnoreCase))
                {
                    return AquaViewReadResult.Success(
                        request.CapabilityId,
                        nameof(AquaViewModelModuleRuntimeDataSource),
                        BuildStaticArtifacts(loader));
                }

                int frameIndex = request.GetInt32("frameIndex") ?? 0;
                FloodFrameValues values = loader.BuildFrameValues(frameIndex, CancellationToken.None);
                if (values == null)
                {
                    return NotReady(request, "AquaView frame artifact " + frameIndex + " is not available.");
                }

                // Static artifacts are built here only for their GeometryId and MeshCount, which
                // tie the frame arrays to the geometry they index.
                AquaViewFloodRenderArtifactsPayload artifacts = BuildStaticArtifacts(loader);
                var payload = new AquaViewFloodFrameArtifactPayload(
                    1,
                    frameIndex,
                    artifacts.GeometryId,
                    AquaViewRuntimePayloadEncoding.NormalizeDisplayMode(request.GetString("displayMode")),
                    artifacts.MeshCount,
                    AquaViewRuntimePayloadEncoding.EncodeTimestamp(values.Timestamp, loader.GetTimestampLabel(frameIndex)),
                    BuildFrameArrays(values));
                return AquaViewReadResult.Success(request.CapabilityId, nameof(AquaViewModelModuleRuntimeDataSource), payload);
            }
            catch (Exception ex)
            {
                return NotReady(request, "AquaView flood artifact could not be read: " + ex.Message);
            }
        }

        /// <summary>
        /// Has three modes. With modelOnly it returns geometry built from the shared water model.
        /// Without a requestId it returns the overlay loader's configuration. Otherwise it loads
        /// the assets inside the requested map bounds under a timeout.
        /// </summary>
        public AquaViewReadResult ReadNetworkAssets(AquaViewReadRequest request)
        {
            if (GetBoolean(request, "modelOnly"))
            {
                // Model info comes from the ModelService singleton, and a null service or null
                // model info both yield NotReady.
                WaterModelInfo modelInfo = ModelService.GetInstance()?.ModelInfo;
                if (modelInfo == null)
                    return NotReady(request, "Water model data is not available.");

                try
                {
                    return AquaViewReadResult.Success(
                        request.CapabilityId,
                        nameof(AquaViewModelModuleRuntimeDataSource),
                        new AquaViewNetworkAssetsPayload(
                            request.GetInt32("requestId") ?? 0,
                            AquaViewSewerGeometry.BuildJson(modelInfo, request.HostKind, request.MapDisplayAssetProgress)));
                }
                catch (Exception ex)
                {
                    return NotReady(request, "Water model geometry could not be read: " + ex.Message);
                }
            }

            NetworkOverlayLoader loader = GetNetworkOverlayLoader();
            try
            {
                int requestedId;
                // A missing requestId is the signal for a config read. The payload then carries
                // config JSON, not GeoJSON.
                if (!request.GetInt32("requestId").HasValue)
                {
                    return AquaViewReadResult.Success(
                        request.CapabilityId,
                        nameof(AquaViewModelModuleRuntimeDataSource),
                        new AquaViewNetworkConfigPayload(loader.GetConfigJson()));
                }
                requestedId = request.GetInt32("requestId").GetValueOrDefault();

                // Missing bounds and zoom fall back to whatever GetDouble returns for absent keys,
                // and a missing enabledAssetIds list becomes an empty array. Either forceRefresh
                // or refreshCache set to true forces a cache refresh.
                var networkRequest = new NetworkOverlayLoader.Request
                {
                    RequestId = requestedId,
                    MinLon = GetDouble(request, "minLon"),
                    MinLat = GetDouble(request, "minLat"),
                    MaxLon = GetDouble(request, "maxLon"),
                    MaxLat = GetDouble(request, "maxLat"),
                    Zoom = GetDouble(request, "zoom"),
                    EnabledAssetIds = request.GetStringList("enabledAssetIds") ?? Array.Empty<string>(),
                    ViewerContext = NormalizeNetworkViewerContext(request.GetString("viewerContext")),
                    ProjectFolder = _projectFolder,
                    ForceRefreshCache = GetBoolean(request, "forceRefresh") || GetBoolean(request, "refreshCache"),
                    Progress = request.GetValue<IProgress<NetworkOverlayProgress>>("progress"),
                };

                // The same token is passed to the loader and to WaitAsync, so the loader can
                // observe the timeout as well as the wait giving up on it.
                var timeout = new CancellationTokenSource(NetworkAssetsReadTimeout);
                Task<string> readTask = loader.LoadVisibleAssetsAsync(networkRequest, timeout.Token);
                string geoJson;
                try
                {
                    // Blocks this thread until the loader finishes or the timeout token fires.
                    // WaitAsync throws OperationCanceledException on timeout even if the loader
                    // task is still running.
                    geoJson = readTask.WaitAsync(timeout.Token).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    // After a timeout the loader task may still be running and holding the token.
                    // Disposal of the token source is therefore deferred until that task ends, and
                    // a late fault is only written to debug output. Nothing waits on this
                    // continuation.
                    _ = readTask.ContinueWith(task =>
                    {
                        timeout.Dispose();
                        if (task.IsFaulted)
                        {
                            Debug.WriteLine($"[AquaView Dashboard] Timed-out network overlay request {networkRequest.RequestId} later faulted: {task.Exception}");
                        }
                    }, TaskScheduler.Default);
                    // The seconds are rounded to a whole number, e.g. a 30-second timeout reads
                    // "30 seconds".
                    return NotReady(
                        request,
                        "AquaView network assets read timed out after " +
                        NetworkAssetsReadTimeout.TotalSeconds.ToString("0") + " seconds.");
                }
                finally
                {
                    // Disposes the token source here only when the read has already finished;
                    // otherwise the continuation above owns disposal.
                    if (readTask.IsCompleted)
                    {
                        timeout.Dispose();
                    }
                }

                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewModelModuleRuntimeDataSource),
                    new AquaViewNetworkAssetsPayload(requestedId, geoJson));
            }
            catch (Exception ex)
            {
                return NotReady(request, "AquaView network assets could not be read: " + ex.Message);
            }
        }

        /// <summary>
        /// Routes the readiness capability to its own check and sends every other capability id to
        /// the shared layer reader.
        /// </summary>
        public AquaViewReadResult ReadInspectionLayers(AquaViewReadRequest request)
        {
            if (string.Equals(request.CapabilityId, "aquaview.inspection.readiness", StringComparison.OrdinalIgnoreCase))
            {
                return ReadInspectionReadiness(request);
            }

            return ReadInspectionLayersCore(request, request.CapabilityId);
        }

        /// <summary>
        /// Every outcome, including a non-sewer project or a thrown exception, is returned as
        /// Success carrying an availability flag and a message, so the dashboard can show the
        /// reason instead of a failure.
        /// </summary>
        private AquaViewReadResult ReadInspectionReadiness(AquaViewReadRequest request)
        {
            if (!string.Equals(ResolveAssetCategory(request), "sewer", StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewModelModuleRuntimeDataSource),
                    new AquaViewInspectionReadinessPayload(false, "Inspection dashboard data is only available for sewer projects."));
            }

            try
            {
                // A name supplied in the request takes priority over the stored active inspection
                // name. When both are blank, the service's default inspection info is read.
                string activeInspectionName = request.GetString("activeInspectionName") ?? _activeInspectionName;
                AssetService assetService = AssetService.GetInstance();
                PipeInspectionInfo info = string.IsNullOrWhiteSpace(activeInspectionName)
                    ? assetService.GetPipeInspectionInfo()
                    : assetService.GetPipeInspectionInfo(activeInspectionName);
                // The lifted comparison is false when info or Inspections is null, so available is
                // true only for at least one inspection.
                bool available = info?.Inspections?.Count > 0;
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewModelModuleRuntimeDataSource),
                    new AquaViewInspectionReadinessPayload(
                        available,
                        available ? null : "Inspection data is not available."));
            }
            catch (Exception ex)
            {
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewModelModuleRuntimeDataSource),
                    new AquaViewInspectionReadinessPayload(false, "Inspection data could not be read: " + ex.Message));
            }
        }

        /// <summary>
        /// Serves both the readiness probe and the full dashboard payload. Non-water projects are
        /// rejected as InvalidRequest before any asset service call.
        /// </summary>
        public AquaViewReadResult ReadValveCriticality(AquaViewReadRequest request)
        {
            if (!ResolveIsWater(request))
            {
                return AquaViewReadResult.InvalidRequest(
                    request.CapabilityId,
                    "Valve Criticality dashboard data is only available for water projects.");
            }

            try
            {
                // One GetValveCriticalityInfo call serves both the readiness probe and the full
                // payload.
                ValveCriticalityInfo dataInfo = AssetService.GetInstance().GetValveCriticalityInfo();
                // For readiness, data is available exactly when the asset service returns non-null
                // info. No payload is built on this path.
                if (string.Equals(request.CapabilityId, "aquaview.valveCriticality.readiness", StringComparison.OrdinalIgnoreCase))
                {
                    bool available = dataInfo != null;
                    return AquaViewReadResult.Success(
                        request.CapabilityId,
                        nameof(AquaViewModelModuleRuntimeDataSource),
                        new AquaViewValveCriticalityReadinessPayload(
                            available,
                            available ? null : "Valve Criticality Report data is not available."));
                }

                if (dataInfo == null)
                {
                    return NotReady(request, "Valve Criticality Report data is not available.");
                }

                // Either forceRefresh or refreshCache set to true bypasses both cache tiers and
                // rebuilds. The optional progress reporter is passed through to the pound layer
                // builder.
                AquaViewValveCriticalityPayload payload = GetValveCriticalityPayload(
                    dataInfo,
                    GetBoolean(request, "forceRefresh") || GetBoolean(request, "refreshCache"),
                    request.GetValue<IProgress<ValveCriticalityPoundLayerProgress>>("progress"));
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewModelModuleRuntimeDataSource),
                    payload);
            }
            catch (Exception ex)
            {
                return NotReady(request, "Valve Criticality Report data could not be read: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks first in the in-memory cache, then on disk, then builds from scratch. Whatever is
        /// returned becomes the new in-memory entry and is mirrored to disk when a project folder
        /// exists.
        /// </summary>
        private AquaViewValveCriticalityPayload GetValveCriticalityPayload(
            ValveCriticalityInfo dataInfo,
            bool forceRefresh = false,
            IProgress<ValveCriticalityPoundLayerProgress> progress = null)
        {
            string signature = BuildValveCriticalityCacheSignature(dataInfo);
            string cacheFolder = ResolveValveCriticalityCacheFolder();
            // The in-memory key includes the folder, so the same data under a different project
            // does not reuse the cached payload. With no folder, e.g. signature "S", the key is
            // just "S" and the disk cache is skipped.
            string cacheKey = string.IsNullOrWhiteSpace(cacheFolder)
                ? signature
                : cacheFolder + "|" + signature;

            // With forceRefresh the in-memory entry is ignored here and replaced below.
            if (!forceRefresh)
            {
                lock (_valveCriticalityCacheGate)
                {
                    if (_valveCriticalityCachePayload != null &&
                        string.Equals(_valveCriticalityCacheSignature, cacheKey, StringComparison.Ordinal))
                    {
                        // Even on a memory hit the disk copy is checked and rewritten if missing
                        // or stale, so files deleted while the process runs are restored.
                        EnsureValveCriticalityDiskCache(cacheFolder, signature, _valveCriticalityCachePayload);
                        return _valveCriticalityCachePayload;
                    }
                }
            }

            // forceRefresh skips the disk read as well. Otherwise a stale or unreadable disk cache
            // returns null and the ?? falls back to a full build.
            AquaViewValveCriticalityPayload payload = forceRefresh
                ? BuildValveCriticalityPayload(dataInfo, progress)
                : TryReadValveCriticalityDiskCache(cacheFolder, signature)
                    ?? BuildValveCriticalityPayload(dataInfo, progress);

            // forceRefresh passes overwrite=true so the rebuilt payload replaces files whose
            // manifest may still look current.
            EnsureValveCriticalityDiskCache(cacheFolder, signature, payload, forceRefresh);

            // The signature and payload are assigned together under the lock, so a reader never
            // matches a new key against an old payload.
            lock (_valveCriticalityCacheGate)
            {
                _valveCriticalityCacheSignature = cacheKey;
                _valveCriticalityCachePayload = payload;
            }

            return payload;
        }

        /// <summary>
        /// Serializes the dashboard model to compact JSON and builds the pound layer GeoJSON
        /// separately. A null pound layer is stored as an empty string.
        /// </summary>
        private static AquaViewValveCriticalityPayload BuildValveCriticalityPayload(
            ValveCriticalityInfo dataInfo,
            IProgress<ValveCriticalityPoundLayerProgress> progress = null)
        {
            string json = JsonConvert.SerializeObject(BuildValveCriticalityDashboardPayload(dataInfo), Formatting.None);
            string poundLayerJson = ValveCriticalityPoundLayerGeoJsonBuilder.Build(dataInfo, progress) ?? string.Empty;
            return new AquaViewValveCriticalityPayload(json, poundLayerJson);
        }

        /// <summary>
        /// Returns null when there is no folder, when the manifest check fails, or when reading a
        /// file throws, so the caller rebuilds in each of those cases.
        /// </summary>
        private static AquaViewValveCriticalityPayload TryReadValveCriticalityDiskCache(string cacheFolder, string signature)
        {
            if (string.IsNullOrWhiteSpace(cacheFolder))
            {
                return null;
            }

            string manifestPath = GetValveCriticalityManifestPath(cacheFolder);
            string payloadPath = GetValveCriticalityPayloadPath(cacheFolder);
            string poundLayerPath = GetValveCriticalityPoundLayerPath(cacheFolder);
            if (!IsValveCriticalityDiskCacheCurrent(manifestPath, payloadPath, poundLayerPath, signature))
            {
                return null;
            }

            try
            {
                return new AquaViewValveCriticalityPayload(
                    File.ReadAllText(payloadPath),
                    File.ReadAllText(poundLayerPath));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the two data files first and the manifest last, after both data writes have
        /// returned. A manifest carrying the current signature is therefore written only after both
        /// data files were written.
        /// </summary>
        private static void EnsureValveCriticalityDiskCache(
            string cacheFolder,
            string signature,
            AquaViewValveCriticalityPayload payload,
            bool overwrite = false)
        {
            if (string.IsNullOrWhiteSpace(cacheFolder))
            {
                return;
            }

            string manifestPath = GetValveCriticalityManifestPath(cacheFolder);
            string payloadPath = GetValveCriticalityPayloadPath(cacheFolder);
            string poundLayerPath = GetValveCriticalityPoundLayerPath(cacheFolder);
            // Without overwrite, a current manifest means the files already match this signature
            // and nothing is written.
            if (!overwrite && IsValveCriticalityDiskCacheCurrent(manifestPath, payloadPath, poundLayerPath, signature))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(cacheFolder);
                File.WriteAllText(payloadPath, payload.Json ?? string.Empty);
                File.WriteAllText(poundLayerPath, payload.PoundLayerJson ?? string.Empty);

                // The format constant and version 6 recorded here are the same values
                // IsValveCriticalityDiskCacheCurrent requires, so they must change together. The
                // file names are stored without folder paths.
                var manifest = new ValveCriticalityDiskCacheManifest(
                    ValveCriticalityDiskCacheFormat,
                    6,
                    DateTime.UtcNow,
                    signature,
                    Path.GetFileName(payloadPath),
                    Path.GetFileName(poundLayerPath));
                File.WriteAllText(
                    manifestPath,
                    System.Text.Json.JsonSerializer.Serialize(
                        manifest,
                        new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            }
            catch
            {
                // If the project folder is read-only, the process-local cache is already populated.
            }
        }

        /// <summary>
        /// The disk cache counts as current only if all three files exist and the manifest parses
        /// with the expected format, version 6 and an ordinal-equal signature. A missing or corrupt
        /// manifest returns false instead of throwing.
        /// </summary>
        private static bool IsValveCriticalityDiskCacheCurrent(
            string manifestPath,
            string payloadPath,
            string poundLayerPath,
            string signature)
        {
            if (!File.Exists(manifestPath) || !File.Exists(payloadPath) || !File.Exists(poundLayerPath))
            {
                return false;
            }

            try
            {
                ValveCriticalityDiskCacheManifest manifest =
                    System.Text.Json.JsonSerializer.Deserialize<ValveCriticalityDiskCacheManifest>(
                        File.ReadAllText(manifestPath));
                return manifest != null &&
                    string.Equals(manifest.Format, ValveCriticalityDiskCacheFormat, StringComparison.Ordinal) &&
                    manifest.Version == 6 &&
                    string.Equals(manifest.Signature, signature, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the stored project folder, or else asks for the current one. An empty result
        /// disables the disk cache for every caller above.
        /// </summary>
        private string ResolveValveCriticalityCacheFolder()
        {
            string projectFolder = !string.IsNullOrWhiteSpace(_projectFolder)
                ? _projectFolder
                : TryGetCurrentProjectFolder();
            // For a project folder P the cache lives in P/.aquaview/dashboard/valve-criticality.
            return string.IsNullOrWhiteSpace(projectFolder)
                ? string.Empty
                : Path.Combine(projectFolder, ".aquaview", "dashboard", "valve-criticality");
        }

        private static string GetValveCriticalityManifestPath(string cacheFolder) =>
            Path.Combine(cacheFolder, "manifest.json");

        private static string GetValveCriticalityPayloadPath(string cacheFolder) =>
            Path.Combine(cacheFolder, "payload.json");

        private static string GetValveCriticalityPoundLayerPath(string cacheFolder) =>
            Path.Combine(cacheFolder, "pound-layer.geojson");

        /// <summary>
        /// Builds a text fingerprint of the pound results and a small model summary. A change in
        /// any listed field changes the signature, which invalidates both cache tiers.
        /// </summary>
        private static string BuildValveCriticalityCacheSignature(ValveCriticalityInfo dataInfo)
        {
            // Each pound becomes a comma-joined record, and pounds are joined with "|" in their
            // original order, so reordering pounds changes the signature. Doubles are rounded to
            // three decimals, so a change below 0.0005 leaves the signature unchanged. Pipe and
            // valve ids are sorted case-insensitively, so their list order does not matter.
            string poundSignature = string.Join("|", (dataInfo.PoundInfos ?? new List<PoundInfo>()).Select(pound => string.Join(",", new[]
            {
                pound.PoundID ?? string.Empty,
                pound.CustomerCount.ToString(CultureInfo.InvariantCulture),
                pound.PipeCount.ToString(CultureInfo.InvariantCulture),
                pound.ValveCount.ToString(CultureInfo.InvariantCulture),
                FormatNullableInt(pound.LowPressureNode),
                Math.Round(pound.LowPresDmd, 3).ToString(CultureInfo.InvariantCulture),
                FormatNullableInt(pound.HighVelocityPipe),
                FormatNullableInt(pound.HighHeadlossPipe),
                Math.Round(pound.ServAvail, 3).ToString(CultureInfo.InvariantCulture),
                Math.Round(pound.ImpactedDmd, 3).ToString(CultureInfo.InvariantCulture),
                pound.ImpactedJunctions.ToString(CultureInfo.InvariantCulture),
                pound.ImpactedPopulation.ToString(CultureInfo.InvariantCulture),
                Math.Round(pound.PipeLength, 3).ToString(CultureInfo.InvariantCulture),
                string.Join(";", EnumerateStrings(pound.PipeIDs).OrderBy(value => value, StringComparer.OrdinalIgnoreCase)),
                string.Join(";", EnumerateStrings(pound.ValveIDs).OrderBy(value => value, StringComparer.OrdinalIgnoreCase)),
                string.Join(";", EnumerateCustomerTypeCounts(pound.CatCustomers))
            })));

            // The model part is only pipe count, total pipe length with negative lengths treated
            // as 0, and junction count. For example, lengths 10.5 and -1 with 3 junctions give
            // "2,10.5,3".
            List<Pipe> pipes = dataInfo.ModelInfo?.Pipes ?? new List<Pipe>();
            List<Junction> junctions = dataInfo.ModelInfo?.Junctions ?? new List<Junction>();
            string modelSignature = string.Join(",", new[]
            {
                pipes.Count.ToString(CultureInfo.InvariantCulture),
                Math.Round(pipes.Sum(pipe => Math.Max(0f, pipe.Length)), 3).ToString(CultureInfo.InvariantCulture),
                junctions.Count.ToString(CultureInfo.InvariantCulture)
            });

            // The model summary comes first, then the pound records. With no pounds the signature
            // ends in "|", e.g. "2,10.5,3|".
            return modelSignature + "|" + poundSignature;
        }

        /// <summary>
        /// A null value formats as an empty field, so null and a missing value produce the same
        /// signature text.
        /// </summary>
        private static string FormatNullableInt(int? value) =>
            value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;

        private static IEnumerable<string> EnumerateStrings(IEnumerable<string> values) =>
            values ?? Enumerable.Empty<string>();

        /// <summary>
        /// Orders customer categories case-insensitively and writes key=count, with a null count as
        /// 0. For example, {"Res": 4, "com": 2} gives "com=2" then "Res=4".
        /// </summary>
        private static IEnumerable<string> EnumerateCustomerTypeCounts(Dictionary<string, CustomerCount> values) =>
            (values ?? new Dictionary<string, CustomerCount>())
            .OrderBy(item => item.Key ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .Select(item => string.Join("=", new[]
            {
                item.Key ?? string.Empty,
                (item.Value?.Count ?? 0).ToString(CultureInfo.InvariantCulture)
            }));

        /// <summary>
        /// Drops blank category names, merges names that differ only by case or surrounding spaces,
        /// and sums their counts. For example, " Res"=3 and "res"=2 become one "Res" entry of 5,
        /// keyed by the first name's trimmed spelling.
        /// </summary>
        private static Dictionary<string, int> BuildCustomerTypeCounts(PoundInfo pound)
        {
            return (pound.CatCustomers ?? new Dictionary<string, CustomerCount>())
                .Where(item => !string.IsNullOrWhiteSpace(item.Key))
                .GroupBy(item => item.Key.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    group => group.First().Key.Trim(),
                    group => group.Sum(item => item.Value?.Count ?? 0),
                    StringComparer.OrdinalIgnoreCase);
        }
    }
}
