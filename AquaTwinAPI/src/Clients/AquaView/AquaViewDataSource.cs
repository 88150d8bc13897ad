/*
 * Serves viewer read and write requests by pairing a project session, opened through the sewer and
 * water APIs, with a runtime data source that answers most reads. ReadProjectSession opens a
 * project or adopts the one already open in the host, then BindProjectSession stores the
 * normalized folder and category under a lock and passes the same context to the runtime source
 * when it is the model-module type; CloseProjectSession clears it all again. Most Read* methods
 * delegate through ReadRuntime, which turns a runtime "notSupported" outcome into a not-ready
 * result. The water UDF members need a bound water session and a passing license check, build
 * dashboard payloads from UDF zones, sequences and network-asset GeoJSON, and save edits and a
 * style JSON file under the project's UDFData folder.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;
using System.IO.Compression;
using System.Text.Json;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Clients.AquaView
{
    /// <summary>
    /// Implements three viewer interfaces on one object so that session binding, runtime reads,
    /// terrain preparation and flood export all share the same API instances and session context.
    /// </summary>
    public sealed class AquaViewDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer, IAquaViewFloodViewerExporter
    {
        /// <summary>
        /// Used to initialize sewer projects and to load scenarios, either during session setup or
        /// when a sewer simulation read finds no SWMM model loaded.
        /// </summary>
        private readonly CyneTra.API.AquaTwinSewerAPI _sewerApi;
        /// <summary>
        /// Used for water project setup, for binding or clearing the project session on every bind,
        /// and for all UDF zone reads and saves.
        /// </summary>
        private readonly CyneTra.API.AquaTwinWaterAPI _waterApi;
        /// <summary>
        /// Answers most Read* calls. When it is the model-module implementation it also receives
        /// the session context on bind and close, and it is type-tested for terrain and
        /// flood-export support.
        /// </summary>
        private readonly IAquaViewDataSource _runtimeDataSource;
        /// <summary>
        /// Guards every read and write of _projectSession, so a bind or close on one thread never
        /// races a UDF call on another.
        /// </summary>
        private readonly object _projectSessionGate = new object();
        /// <summary>
        /// Null until a bind succeeds and again after CloseProjectSession. The UDF read and write
        /// methods require it to be non-null and marked "water".
        /// </summary>
        private AquaViewProjectSessionContext? _projectSession;

        /// <summary>
        /// Creates fresh sewer and water APIs and the default model-module runtime source.
        /// </summary>
        public AquaViewDataSource()
            : this(new CyneTra.API.AquaTwinSewerAPI(), new CyneTra.API.AquaTwinWaterAPI(), new AquaTwinAPI.Domain.AquaView.AquaViewModelModuleRuntimeDataSource())
        {

        }

        /// <summary>
        /// Keeps the default API instances but takes the runtime source from the caller.
        /// </summary>
        public AquaViewDataSource(IAquaViewDataSource runtimeDataSource)
            : this(new CyneTra.API.AquaTwinSewerAPI(), new CyneTra.API.AquaTwinWaterAPI(), runtimeDataSource)
        {

        }

        /// <summary>
        /// Both APIs are required. A null runtime source falls back to the model-module
        /// implementation, so _runtimeDataSource is never null.
        /// </summary>
        public AquaViewDataSource(CyneTra.API.AquaTwinSewerAPI sewerApi, CyneTra.API.AquaTwinWaterAPI waterApi, IAquaViewDataSource? runtimeDataSource = null)
        {
            _sewerApi = sewerApi ?? throw new ArgumentNullException(nameof(sewerApi));
            _waterApi = waterApi ?? throw new ArgumentNullException(nameof(waterApi));
            _runtimeDataSource = runtimeDataSource ?? new AquaTwinAPI.Domain.AquaView.AquaViewModelModuleRuntimeDataSource();
        }

        /// <summary>
        /// Opens or adopts a project and binds the session. Every exception, including those thrown
        /// on the extension-page path, is turned into a not-ready result rather than being allowed
        /// to escape.
        /// </summary>
        public AquaViewReadResult ReadProjectSession(AquaViewReadRequest request)
        {
            var projectPath = request.GetString("projectPath");
            // Any value other than "water", including a missing one, is treated as "sewer".
            var category = NormalizeAssetCategory(request.GetString("assetCategory"));
            // Defaults to true. Only the literal "false", in any letter case, turns it off, so a
            // missing value, "no" or "0" all leave it on.
            var openActiveScenario = !string.Equals(request.GetString("openActiveScenario"), "false", StringComparison.OrdinalIgnoreCase);
            var scenarioName = request.GetString("scenarioName");
            // A named scenario takes precedence over the active one: InitProject is told not to
            // open the active scenario, and the named scenario is opened afterwards.
            var hasScenarioName = !string.IsNullOrWhiteSpace(scenarioName);
            try
            {
                // An extension-page host already has a project open, so this path adopts that
                // session instead of initializing one from projectPath.
                if (request.HostKind == CyneTra.AquaView.Contracts.HostViewer.AquaViewHostKind.ExtensionPage)
                {
                    return ReadExistingArcGisProjectSession(request, category, openActiveScenario, scenarioName);
                }

                if (string.IsNullOrWhiteSpace(projectPath))
                {
                    return AquaViewReadResult.InvalidRequest(request.CapabilityId, "projectPath is required for standalone AquaView project/session initialization.");
                }

                if (string.Equals(category, "water", StringComparison.OrdinalIgnoreCase))
                {
                    // InitApplication runs before InitProject. A false return from InitProject
                    // stops the method before any session state is changed.
                    _waterApi.InitApplication();
                    if (!_waterApi.InitProject(projectPath, openActiveScenario && !hasScenarioName))
                    {
                        return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "AquaView water project/session initialization returned false.");
                    }
                    if (hasScenarioName)
                    {
                        _waterApi.OpenScenario(scenarioName!);
                    }
                }
                else
                {
                    _sewerApi.InitApplication();
                    if (!_sewerApi.InitProject(projectPath, openActiveScenario && !hasScenarioName))
                    {
                        return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "AquaView sewer project/session initialization returned false.");
                    }
                    if (hasScenarioName)
                    {
                        _sewerApi.OpenScenario(scenarioName!);
                    }
                }

                // For water this is always null; for sewer it comes from the asset service's
                // active analysis or pipe inspection.
                var activeInspectionName = ResolveActiveInspectionName(category);
                // The project service's folder is preferred over the requested path, so the bound
                // path reflects where the project actually opened. The requested path is used only
                // when the service or its folder is null.
                var boundProjectFolder = CyneTra.Application.ProjectService.GetInstance()?.GetProjectFolder() ?? projectPath;
                // The returned value is the normalized folder, and that is what the success
                // payload reports instead of the raw request string.
                projectPath = BindProjectSession(boundProjectFolder, category, activeInspectionName, request.HostKind);
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewDataSource),
                    new
                    {
                        ProjectPath = projectPath,
                        AssetCategory = category,
                        ActiveInspectionName = activeInspectionName,
                        OpenActiveScenario = openActiveScenario,
                        ScenarioName = scenarioName,
                        ProjectSessionReady = true
                    });
            }
            catch (Exception ex)
            {
                // The exception message is added to the text so the caller can see why
                // initialization failed.
                return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "AquaView project/session is not ready: " + ex.Message);
            }
        }

        /// <summary>
        /// Checks the host's open project without re-initializing it: the folder must be present,
        /// valid and existing, the asset registry must be loaded, and its category must match the
        /// one requested.
        /// </summary>
        private AquaViewReadResult ReadExistingArcGisProjectSession(AquaViewReadRequest request, string category, bool openActiveScenario, string? scenarioName)
        {
            var projectFolder = CyneTra.Application.ProjectService.GetInstance()?.GetProjectFolder();
            if (string.IsNullOrWhiteSpace(projectFolder))
            {
                return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "The active ArcGIS AquaTwin project folder is not ready.");
            }

            try
            {
                // Normalization throws for malformed paths. Only the three path-related exception
                // types are turned into a specific not-ready message here; any other exception
                // reaches the caller's catch.
                projectFolder = NormalizeProjectDirectory(projectFolder!);
            }
            catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
            {
                return AquaViewReadResult.NotReady(
                    request.CapabilityId,
                    nameof(AquaViewDataSource),
                    "The active ArcGIS AquaTwin project folder is invalid: " + exception.Message);
            }

            if (!Directory.Exists(projectFolder))
            {
                return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "The active ArcGIS AquaTwin project folder does not exist.");
            }

            var assetService = CyneTra.Application.AssetService.GetInstance();
            var assetRegInfo = assetService?.AssetRegInfo;
            if (assetRegInfo is null)
            {
                return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "The ArcGIS AquaTwin project/session is not ready.");
            }

            // Any registered category other than Water counts as sewer, to match
            // NormalizeAssetCategory.
            var activeCategory = assetRegInfo.AssetCategory == CyneTra.Core.Common.AssetCategory.Water ? "water" : "sewer";
            // A request for "water" while a sewer project is open (or the reverse) is reported as
            // not ready, not bound under the wrong category.
            if (!string.Equals(category, activeCategory, StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.NotReady(
                    request.CapabilityId,
                    nameof(AquaViewDataSource),
                    $"The active ArcGIS AquaTwin project is {activeCategory}, not {category}.");
            }

            var activeInspectionName = ResolveActiveInspectionName(category);
            // The folder is normalized again inside BindProjectSession, and that is harmless
            // because normalization leaves an already normalized path unchanged.
            var boundProjectFolder = BindProjectSession(projectFolder!, category, activeInspectionName, request.HostKind);
            return AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewDataSource),
                new
                {
                    ProjectPath = boundProjectFolder,
                    AssetCategory = category,
                    ActiveInspectionName = activeInspectionName,
                    OpenActiveScenario = openActiveScenario,
                    ScenarioName = scenarioName,
                    ProjectSessionReady = true,
                    ExistingSessionBound = true
                });
        }

        /// <summary>
        /// Records the session in three places in a fixed order: the water API (bound for water,
        /// cleared for sewer), the locked _projectSession field, and the runtime source if it is
        /// the model-module type. Returns the normalized folder.
        /// </summary>
        private string BindProjectSession(string projectFolder, string category, string? activeInspectionName, CyneTra.AquaView.Contracts.HostViewer.AquaViewHostKind hostKind)
        {
            var normalizedProjectFolder = NormalizeProjectDirectory(projectFolder);
            if (string.Equals(category, "water", StringComparison.OrdinalIgnoreCase))
            {
                _waterApi.BindProjectSession(normalizedProjectFolder);
            }
            else
            {
                // Clearing on a sewer bind means a water session from an earlier bind never
                // survives a switch to sewer.
                _waterApi.ClearProjectSession();
            }
            lock (_projectSessionGate)
            {
                // A new immutable record replaces the old one, so GetProjectSession readers see
                // either the complete old context or the complete new one.
                _projectSession = new AquaViewProjectSessionContext(normalizedProjectFolder, category);
            }
            if (_runtimeDataSource is AquaTwinAPI.Domain.AquaView.AquaViewModelModuleRuntimeDataSource runtimeDataSource)
            {
                runtimeDataSource.SetProjectSessionContext(normalizedProjectFolder, category, activeInspectionName, hostKind);
            }

            return normalizedProjectFolder;
        }

        /// <summary>
        /// Reverses BindProjectSession: the field becomes null, the water API session is cleared,
        /// and the runtime source gets null context with the standalone host kind. After this, UDF
        /// calls report not ready until the next bind.
        /// </summary>
        public void CloseProjectSession()
        {
            lock (_projectSessionGate)
            {
                _projectSession = null;
            }
            _waterApi.ClearProjectSession();
            if (_runtimeDataSource is AquaTwinAPI.Domain.AquaView.AquaViewModelModuleRuntimeDataSource runtimeDataSource)
            {
                runtimeDataSource.SetProjectSessionContext(null, null, null, CyneTra.AquaView.Contracts.HostViewer.AquaViewHostKind.StandaloneWindow);
            }
        }

        /// <summary>
        /// Reads the current context under the gate. The record is immutable, so callers can keep
        /// using it after the lock is released.
        /// </summary>
        private AquaViewProjectSessionContext? GetProjectSession()
        {
            lock (_projectSessionGate)
            {
                return _projectSession;
            }
        }

        /// <summary>
        /// This and the similar one-line Read* methods add nothing beyond ReadRuntime's mapping of
        /// unsupported outcomes to not-ready.
        /// </summary>
        public AquaViewReadResult ReadScenarioRun(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadScenarioRun);
        }

        public AquaViewReadResult ReadStartupFrame(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadStartupFrame);
        }

        public AquaViewReadResult ReadFrameTimestep(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadFrameTimestep);
        }

        public AquaViewReadResult ReadFloodArtifact(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadFloodArtifact);
        }

        public AquaViewReadResult ReadNetworkAssets(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadNetworkAssets);
        }

        public AquaViewReadResult ReadMapDisplay(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadMapDisplay);
        }

        public AquaViewReadResult ReadInspectionLayers(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadInspectionLayers);
        }

        /// <summary>
        /// Sewer simulation reads first make sure a SWMM model is loaded, opening a scenario if
        /// needed. A non-null readiness result is returned as-is and the runtime is never called.
        /// </summary>
        public AquaViewReadResult ReadSewerSimulation(AquaViewReadRequest request)
        {
            var scenarioReadinessResult = EnsureSewerSimulationScenarioReady(request);
            if (scenarioReadinessResult is not null)
            {
                return scenarioReadinessResult;
            }

            return ReadRuntime(request, _runtimeDataSource.ReadSewerSimulation);
        }

        public AquaViewReadResult ReadValveCriticality(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadValveCriticality);
        }

        /// <summary>
        /// Builds the water UDF dashboard payload. Several request flags pick a reduced form:
        /// readinessOnly returns only counts, catchBasinsOnly returns only catch-basin assets, and
        /// otherwise zones, network layers, diagnostics and style are assembled.
        /// </summary>
        public AquaViewReadResult ReadWaterUdf(AquaViewReadRequest request)
        {
            var requestedAssetCategory = NormalizeAssetCategory(request.GetString("assetCategory"));
            // The category is checked only when one is supplied. A blank category is allowed,
            // while "sewer" or any unknown value (which normalizes to sewer) is rejected.
            if (!string.IsNullOrWhiteSpace(request.GetString("assetCategory")) &&
                !string.Equals(requestedAssetCategory, "water", StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.InvalidRequest(request.CapabilityId, "UDF is available only for water projects.");
            }

            var session = GetProjectSession();
            // The session must have been bound as water by ReadProjectSession. A sewer session or
            // no session fails here before the license check.
            if (session is null || !string.Equals(session.AssetCategory, "water", StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "An initialized water project session is required for UDF data.");
            }

            if (!AssetModule.IsWaterProLicenseEligible())
            {
                return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "This function requires an AquaTwin Water Pro license.");
            }

            try
            {
                // The hydraulic options act as the sign that a water model is loaded. Without them
                // the UDF data is not read at all.
                var modelInfo = CyneTra.Application.ModelService.GetInstance()?.ModelInfo;
                if (modelInfo?.OptionHydraulic is null)
                {
                    return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "The active water model is not ready for the UDF dashboard.");
                }

                var zones = _waterApi.ReadUDFZones().ToArray();
                // Sequences from every zone are flattened, and a null Sequences list counts as
                // empty. Zones with no sequences anywhere lead to "no result", not to an empty
                // dashboard.
                var allSequences = zones.SelectMany(zone => zone.Sequences ?? new List<UDFSequenceInfo>()).ToArray();
                if (allSequences.Length == 0)
                {
                    return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "No UDF result is available for this water project.");
                }

                // Only the exact text "true", in any case, turns on this flag and the later
                // boolean flags. Any other value leaves them off.
                var readinessOnly = string.Equals(request.GetString("readinessOnly"), "true", StringComparison.OrdinalIgnoreCase);
                if (readinessOnly)
                {
                    return AquaViewReadResult.Success(
                        request.CapabilityId,
                        nameof(AquaViewDataSource),
                        new
                        {
                            DataReady = true,
                            ZoneCount = zones.Length,
                            ResultSequenceCount = allSequences.Length,
                            CheckedAt = DateTime.UtcNow
                        });
                }

                var forceRefresh = string.Equals(request.GetString("forceRefresh"), "true", StringComparison.OrdinalIgnoreCase);
                var catchBasinsOnly = string.Equals(request.GetString("catchBasinsOnly"), "true", StringComparison.OrdinalIgnoreCase);
                if (catchBasinsOnly)
                {
                    // Returns catch-basin assets alone, without zones, style or diagnostics.
                    // forceRefresh is passed through to the API.
                    var catchBasins = _waterApi.ReadUDFCatchBasinNetworkAssets(forceRefresh);
                    return AquaViewReadResult.Success(
                        request.CapabilityId,
                        nameof(AquaViewDataSource),
                        new
                        {
                            Category = "water",
                            ProjectFolder = session.ProjectFolder,
                            NetworkAssets = catchBasins,
                            GeneratedAt = DateTime.UtcNow
                        });
                }
                // The unit system and the pressure and flow units are read once here and passed
                // down, so every zone and sequence in one payload uses the same labels.
                var bUSUnit = ModelWrapper.IsUSUnit();
                var pressureUnit = ModelWrapper.GetPressureUnit();
                var flowUnit = ModelWrapper.GetFlowUnit().ToString().ToLowerInvariant();
                // Called before the GeoJSON builder and before GetWaterUdfEligiblePipeIds, both of
                // which read each sequence's SeqResults.
                _waterApi.PopulateUDFResultPipeResults(zones, forceRefresh);
                var udfResultPipeGeoJson = WaterUdfResultPipeGeoJsonBuilder.Build(zones);
                // Collects one identity per eligible flushing pipe that the classifier says does
                // not need result geometry. Zone and sequence names are trimmed so these keys
                // match the (zoneId, sequenceId) lookups made later in BuildWaterUdfZone.
                var udfResultPipeGeometryIdentities = zones
                    .SelectMany(zone => (zone.Sequences ?? new List<UDFSequenceInfo>()).SelectMany(sequence =>
                        GetWaterUdfEligiblePipeIds(sequence)
                            .Where(pipeId => !WaterUdfPipeGeometryClassifier.RequiresResultGeometry(sequence, pipeId))
                            .Select(pipeId => new WaterUdfResultPipeGeometryIdentity(
                                zone.Name?.Trim() ?? string.Empty,
                                sequence.Name?.Trim() ?? string.Empty,
                                pipeId))))
                    .ToArray();
                // Pipe ids are deduplicated with ordinal, case-sensitive comparison, while the
                // valve and hydrant ids below use case-insensitive comparison.
                var udfPipeIds = udfResultPipeGeometryIdentities
                    .Select(item => item.PipeId)
                    .Distinct(StringComparer.Ordinal)
                    .ToArray();
                var udfValveIds = allSequences
                    .SelectMany(sequence => sequence.Valves ?? new List<UDFValveStatus>())
                    .Select(valve => valve.AssetId)
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                var udfHydrantIds = allSequences
                    .SelectMany(sequence => new[] { sequence.PrimaryHydrant, sequence.SecondaryHydrant })
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                // Catch basins are included by default. Only "false" switches to the core call,
                // which leaves them out.
                var networkAssets = !string.Equals(request.GetString("includeCatchBasins"), "false", StringComparison.OrdinalIgnoreCase)
                    ? _waterApi.ReadUDFOperationalNetworkAssets(udfPipeIds, udfValveIds, udfHydrantIds, forceRefresh)
                    : _waterApi.ReadUDFCoreOperationalNetworkAssets(udfPipeIds, udfValveIds, udfHydrantIds, forceRefresh);
                // These ids come from the GeoJSON of the asset with id "water-udf-source-pipe",
                // which tells which pipes can be drawn from source geometry.
                var availableSourcePipeIds = GetWaterUdfNetworkAssetFeatureIds(networkAssets, "water-udf-source-pipe");
                // Combines the pipes the builder drew with the source-geometry identities that
                // actually have source features. Distinct uses the identity type's default
                // equality, so a pipe reached both ways is counted once.
                var resultIdentitiesBySequence = udfResultPipeGeoJson.IncludedPipes
                    .Concat(udfResultPipeGeometryIdentities.Where(item => availableSourcePipeIds.Contains(item.PipeId)))
                    .Distinct()
                    .ToArray();
                // Each (zone, sequence) key maps to an ordinal set of pipe ids.
                // BuildWaterUdfSequence lists only flushing pipes in this set in its flush path.
                var includedPipeIdsBySequence = resultIdentitiesBySequence
                    .GroupBy(item => (item.ZoneId, item.SequenceId))
                    .ToDictionary(group => group.Key, group => group.Select(item => item.PipeId).ToHashSet(StringComparer.Ordinal));
                var zonePayload = zones.Select(zone => BuildWaterUdfZone(zone, bUSUnit, pressureUnit, flowUnit, includedPipeIdsBySequence)).ToArray();
                // Every source-geometry identity whose pipe has no source feature produces a
                // diagnostic, so a missing pipe is reported rather than quietly dropped.
                var unavailableOutputDiagnostics = udfResultPipeGeometryIdentities
                    .Where(item => !availableSourcePipeIds.Contains(item.PipeId))
                    .Select(item => new WaterUdfResultPipeGeometryDiagnostic(
                        item.ZoneId,
                        item.SequenceId,
                        item.PipeId,
                        "source pipe geometry was unavailable"))
                    .ToArray();
                // The result-pipe layer is placed first, before the API-provided layers, in the
                // NetworkAssets array.
                networkAssets = new object[]
                {
                    new
                    {
                        Id = "water-udf-result-pipes",
                        Name = "UDF Result Pipes",
                        CatchBasin = false,
                        GeometryType = "line",
                        DefaultPickSemantic = "udf-pipe-results",
                        GeoJson = udfResultPipeGeoJson.GeoJson
                    }
                }.Concat(networkAssets).ToArray();
                // Falls back to the default style when the project has no saved style file or the
                // file is invalid.
                var dashboardStyle = ReadWaterUdfDashboardStyle(session.ProjectFolder);
                return AquaViewReadResult.Success(
                    request.CapabilityId,
                    nameof(AquaViewDataSource),
                    new
                    {
                        Category = "water",
                        ProjectFolder = session.ProjectFolder,
                        Zones = zonePayload,
                        NetworkAssets = networkAssets,
                        WaterUdfDiagnostics = udfResultPipeGeoJson.Diagnostics
                            .Concat(unavailableOutputDiagnostics)
                            .Select(diagnostic => diagnostic.Message)
                            .ToArray(),
                        DashboardStyle = dashboardStyle,
                        GeneratedAt = DateTime.UtcNow
                    });
            }
            catch (Exception ex)
            {
                // Any failure while reading or building, including API exceptions, is reported as
                // not ready with the exception message.
                return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), "Water UDF data is not ready: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes hydrant field values into one sequence's HydrantParameters and saves the zone.
        /// The checks run in order: request shape, water session, license, loaded model, then zone
        /// and sequence lookup.
        /// </summary>
        public AquaViewReadResult SaveWaterUdfFieldMeasurements(AquaViewWaterUdfFieldMeasurementsWriteRequest request)
        {
            const string capabilityId = "aquaview.waterUdf.fieldMeasurements.write";
            if (request == null || string.IsNullOrWhiteSpace(request.ZoneId) || string.IsNullOrWhiteSpace(request.SequenceId))
            {
                return AquaViewReadResult.InvalidRequest(capabilityId, "zoneId and sequenceId are required.");
            }

            var session = GetProjectSession();
            if (session is null || !string.Equals(session.AssetCategory, "water", StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "An initialized water project session is required for UDF data.");
            }

            if (!AssetModule.IsWaterProLicenseEligible())
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "This function requires an AquaTwin Water Pro license.");
            }

            if (CyneTra.Application.ModelService.GetInstance()?.ModelInfo?.OptionHydraulic is null)
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "The active water model is not ready for UDF field measurement editing.");
            }

            try
            {
                var zone = _waterApi.ReadUDFZone(request.ZoneId);
                if (zone is null)
                {
                    return AquaViewReadResult.InvalidRequest(capabilityId, $"UDF zone '{request.ZoneId}' was not found.");
                }

                // Sequence names are matched case-insensitively, and the first match wins if names
                // differ only in case.
                var sequence = (zone.Sequences ?? new List<UDFSequenceInfo>()).FirstOrDefault(item => string.Equals(item.Name, request.SequenceId, StringComparison.OrdinalIgnoreCase));
                if (sequence is null)
                {
                    return AquaViewReadResult.InvalidRequest(capabilityId, $"UDF sequence '{request.SequenceId}' was not found.");
                }

                var parameters = sequence.HydrantParameters ?? Array.Empty<SequenceParameter>();
                // A null Values list saves no parameter changes but still updates FieldLastUpdate
                // and saves the zone.
                foreach (var value in request.Values ?? Array.Empty<AquaViewWaterUdfFieldMeasurementValue>())
                {
                    // Keys have the form "parameter-N", where N is the parameter's position in the
                    // unfiltered HydrantParameters array, as produced by BuildWaterUdfParameter.
                    // Example: "parameter-2" with three parameters passes; "parameter-3" or
                    // "parameter--1" is rejected.
                    if (!TryParseWaterUdfParameterIndex(value.ParameterKey, out var index) ||
                        index < 0 ||
                        index >= parameters.Length)
                    {
                        return AquaViewReadResult.InvalidRequest(capabilityId, $"Unknown UDF parameter key '{value.ParameterKey}'.");
                    }

                    var parameter = parameters[index];
                    // Flush Length rows are never editable, which matches their removal from the
                    // read payload.
                    if (parameter is null || string.IsNullOrWhiteSpace(parameter.Parameter) || parameter.Parameter.StartsWith("Flush Length", StringComparison.OrdinalIgnoreCase))
                    {
                        return AquaViewReadResult.InvalidRequest(capabilityId, $"UDF parameter '{value.ParameterKey}' cannot be edited.");
                    }

                    // Available Flow rows are derived values. They are accepted here without
                    // error, but neither field is written.
                    var isAvailableFlow = parameter.Parameter.StartsWith("Available Flow", StringComparison.OrdinalIgnoreCase);
                    // The primary and secondary fields are written only when the matching hydrant
                    // is set, so a value for an absent hydrant is ignored.
                    if (!isAvailableFlow && !string.IsNullOrWhiteSpace(sequence.PrimaryHydrant))
                    {
                        parameter.Field = value.PrimaryField;
                    }

                    if (!isAvailableFlow && !string.IsNullOrWhiteSpace(sequence.SecondaryHydrant))
                    {
                        parameter.Field2 = value.SecondaryField;
                    }
                }

                // The "O" format gives an ISO 8601 round-trip UTC timestamp. The same string is
                // stored on the sequence and returned in the payload.
                var savedAt = DateTime.UtcNow.ToString("O");
                sequence.FieldLastUpdate = savedAt;
                _waterApi.SaveUDFZone(zone);

                return AquaViewReadResult.Success(
                    capabilityId,
                    nameof(AquaViewDataSource),
                    new
                    {
                        ZoneId = zone.Name,
                        SequenceId = sequence.Name,
                        Success = true,
                        SavedAt = savedAt
                    });
            }
            catch (Exception ex)
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "UDF field measurements could not be saved: " + ex.Message);
            }
        }

        /// <summary>
        /// Stores a free-text comment on one sequence. The length limit is checked before any
        /// session or license check, so an oversized comment is rejected even when no session
        /// exists.
        /// </summary>
        public AquaViewReadResult SaveWaterUdfSequenceComment(AquaViewWaterUdfSequenceCommentWriteRequest request)
        {
            const string capabilityId = "aquaview.waterUdf.sequenceComment.write";
            if (request == null || string.IsNullOrWhiteSpace(request.ZoneId) || string.IsNullOrWhiteSpace(request.SequenceId))
            {
                return AquaViewReadResult.InvalidRequest(capabilityId, "zoneId and sequenceId are required.");
            }

            // A null comment counts as length 0. Exactly 4000 characters is accepted and 4001 is
            // rejected.
            if ((request.Comment?.Length ?? 0) > 4000)
            {
                return AquaViewReadResult.InvalidRequest(capabilityId, "UDF sequence comments cannot exceed 4000 characters.");
            }

            var session = GetProjectSession();
            if (session is null || !string.Equals(session.AssetCategory, "water", StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "An initialized water project session is required for UDF data.");
            }

            if (!AssetModule.IsWaterProLicenseEligible())
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "This function requires an AquaTwin Water Pro license.");
            }

            try
            {
                var zone = _waterApi.ReadUDFZone(request.ZoneId);
                if (zone is null)
                {
                    return AquaViewReadResult.InvalidRequest(capabilityId, $"UDF zone '{request.ZoneId}' was not found.");
                }

                var sequence = (zone.Sequences ?? new List<UDFSequenceInfo>()).FirstOrDefault(item => string.Equals(item.Name, request.SequenceId, StringComparison.OrdinalIgnoreCase));
                if (sequence is null)
                {
                    return AquaViewReadResult.InvalidRequest(capabilityId, $"UDF sequence '{request.SequenceId}' was not found.");
                }

                // A null comment clears the stored comment to an empty string.
                sequence.Comments = request.Comment ?? string.Empty;
                _waterApi.SaveUDFZone(zone);

                return AquaViewReadResult.Success(
                    capabilityId,
                    nameof(AquaViewDataSource),
                    new
                    {
                        ZoneId = zone.Name,
                        SequenceId = sequence.Name,
                        Comment = sequence.Comments,
                        Success = true
                    });
            }
            catch (Exception ex)
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "UDF sequence comment could not be saved: " + ex.Message);
            }
        }

        /// <summary>
        /// Validates and normalizes the dashboard style, then writes it to
        /// UDFData/udf-dashboard-style.json inside the bound project folder.
        /// </summary>
        public AquaViewReadResult SaveWaterUdfStyle(AquaViewWaterUdfStyleWriteRequest request)
        {
            const string capabilityId = "aquaview.waterUdf.style.write";
            var session = GetProjectSession();
            if (session is null || !string.Equals(session.AssetCategory, "water", StringComparison.OrdinalIgnoreCase))
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "An initialized water project session is required for UDF style editing.");
            }

            if (!AssetModule.IsWaterProLicenseEligible())
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "This function requires an AquaTwin Water Pro license.");
            }

            // Validation runs before any file work, so an invalid request never creates the
            // UDFData folder.
            if (!TryNormalizeWaterUdfStyle(request, out var normalized, out var validationMessage))
            {
                return AquaViewReadResult.InvalidRequest(capabilityId, validationMessage);
            }

            var dataFolder = Path.Combine(session.ProjectFolder, "UDFData");
            var stylePath = Path.Combine(dataFolder, "udf-dashboard-style.json");
            // A unique temporary name next to the target lets the complete file be written first
            // and then moved into place, so a reader never sees a half-written style file.
            var tempPath = stylePath + ".tmp-" + Guid.NewGuid().ToString("N");
            try
            {
                Directory.CreateDirectory(dataFolder);
                File.WriteAllText(tempPath, JsonSerializer.Serialize(normalized, WaterUdfStyleJsonOptions));
                // Overwrite replaces any existing style file in one move.
                File.Move(tempPath, stylePath, overwrite: true);
                return AquaViewReadResult.Success(capabilityId, nameof(AquaViewDataSource), new { Success = true, FilePath = stylePath });
            }
            catch (Exception exception)
            {
                return AquaViewReadResult.NotReady(capabilityId, nameof(AquaViewDataSource), "UDF style could not be saved: " + exception.Message);
            }
            finally
            {
                // Removes the temporary file if the write or move failed and left it behind. After
                // a successful move it no longer exists, so this does nothing.
                if (File.Exists(tempPath)) File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Never throws: a missing file, unreadable JSON or a style that fails normalization all
        /// give the default style.
        /// </summary>
        private static AquaViewWaterUdfStyleWriteRequest ReadWaterUdfDashboardStyle(string projectFolder)
        {
            var stylePath = Path.Combine(projectFolder, "UDFData", "udf-dashboard-style.json");
            if (!File.Exists(stylePath)) return CreateDefaultWaterUdfStyle();
            try
            {
                var payload = JsonSerializer.Deserialize<AquaViewWaterUdfStyleWriteRequest>(File.ReadAllText(stylePath), WaterUdfStyleJsonOptions);
                return TryNormalizeWaterUdfStyle(payload, out var normalized, out _) ? normalized : CreateDefaultWaterUdfStyle();
            }
            catch { return CreateDefaultWaterUdfStyle(); }
        }

        /// <summary>
        /// Accepts only format "aquaview-water-udf-style", version 1 and dashboard "water-udf".
        /// Every known layer except flushed zones and catch basins must be present with a #RRGGBB
        /// color. The result starts from the defaults and overlays each supplied layer with its
        /// color lower-cased. On failure, normalized holds the defaults and message says why.
        /// </summary>
        private static bool TryNormalizeWaterUdfStyle(AquaViewWaterUdfStyleWriteRequest? request, out AquaViewWaterUdfStyleWriteRequest normalized, out string message)
        {
            // Set first so that every false return still leaves a usable default in the out
            // parameter.
            normalized = CreateDefaultWaterUdfStyle();
            message = string.Empty;
            if (request is null || request.Version != 1 || !string.Equals(request.Format, "aquaview-water-udf-style", StringComparison.Ordinal) || !string.Equals(request.DashboardId, "water-udf", StringComparison.Ordinal))
            {
                message = "UDF style format, version, or dashboardId is invalid.";
                return false;
            }
            if (request.Layers is null)
            {
                message = "UDF style layers are required.";
                return false;
            }
            foreach (var layerId in WaterUdfStyleLayerIds)
            {
                if (!request.Layers.TryGetValue(layerId, out var value))
                {
                    // These two layers may be left out and keep their default colors. Every other
                    // known layer must be supplied.
                    if (string.Equals(layerId, "water-udf-flushed-zones", StringComparison.OrdinalIgnoreCase) || string.Equals(layerId, "water-udf-catchbasins", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // A missing required layer gets the same color-format message as a malformed
                    // color.
                    message = $"UDF style color for '{layerId}' must use #RRGGBB format.";
                    return false;
                }
                if (!IsHexColor(value.Color))
                {
                    message = $"UDF style color for '{layerId}' must use #RRGGBB format.";
                    return false;
                }
            }

            var layers = CreateDefaultWaterUdfStyle().Layers.ToDictionary(
                item => item.Key,
                item => new AquaViewWaterUdfLayerStyleValue { Color = item.Value.Color },
                StringComparer.OrdinalIgnoreCase);
            // Extra layer ids outside the known set are kept, provided they pass the id rule and
            // carry a valid color.
            foreach (var layer in request.Layers)
            {
                if (!IsValidWaterUdfStyleLayerId(layer.Key) || layer.Value is null || !IsHexColor(layer.Value.Color))
                {
                    message = $"UDF style layer '{layer.Key}' is invalid or does not use #RRGGBB color format.";
                    return false;
                }
                // Example: "#ABCDEF" for "water-udf-valves-open" is stored as "#abcdef". The
                // dictionary ignores key case, so a key differing only in case replaces the
                // default entry.
                layers[layer.Key] = new AquaViewWaterUdfLayerStyleValue { Color = layer.Value.Color.ToLowerInvariant() };
            }
            normalized = new AquaViewWaterUdfStyleWriteRequest { Format = "aquaview-water-udf-style", Version = 1, DashboardId = "water-udf", Layers = layers };
            return true;
        }
        /// <summary>
        /// Builds a new dictionary each time, so callers such as TryNormalizeWaterUdfStyle can
        /// change the result without affecting the shared defaults.
        /// </summary>
        private static AquaViewWaterUdfStyleWriteRequest CreateDefaultWaterUdfStyle() =>
            new()
            {
                Format = "aquaview-water-udf-style",
                Version = 1,
                DashboardId = "water-udf",
                Layers = WaterUdfDefaultLayerColors.Select(item => new KeyValuePair<string, AquaViewWaterUdfLayerStyleValue>(item.Key, new AquaViewWaterUdfLayerStyleValue { Color = item.Value })).ToDictionary(item => item.Key, item => item.Value, StringComparer.OrdinalIgnoreCase)
            };

        /// <summary>
        /// Exactly seven characters: "#" followed by six hex digits in either case. "#12345" and
        /// "#GGGGGG" fail, and so does null.
        /// </summary>
        private static bool IsHexColor(string? value) => value?.Length == 7 && value[0] == '#' && value.Skip(1).All(Uri.IsHexDigit);
        /// <summary>
        /// Allows 1 to 128 characters drawn from letters, digits and the marks - _ : . and rejects
        /// blank ids. char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private static bool IsValidWaterUdfStyleLayerId(string? value) => !string.IsNullOrWhiteSpace(value) && value.Length <= 128 && value.All(character => char.IsLetterOrDigit(character) || character is '-' or '_' or ':' or '.');

        /// <summary>
        /// Trims spaces, resolves relative paths against the current directory, and drops one
        /// trailing separator unless the path is a root. Example: " C:\Proj\ " gives "C:\Proj".
        /// Malformed input throws from GetFullPath.
        /// </summary>
        private static string NormalizeProjectDirectory(string path) =>
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(path.Trim()));

        /// <summary>
        /// Builds one zone's payload: its spec with unit labels, a summary totalled over its
        /// sequences, and each sequence's payload sorted by Order.
        /// </summary>
        private static object BuildWaterUdfZone(
            UDFZoneInfo zone,
            bool bUSUnit,
            PressureUnit pressureUnit,
            string flowUnit,
            IReadOnlyDictionary<(string ZoneId, string SequenceId), HashSet<string>> includedPipeIdsBySequence)
        {
            var orderedSequences = (zone.Sequences ?? new List<UDFSequenceInfo>())
                .OrderBy(sequence => sequence.Order)
                .ToArray();
            // This copy holds only Name, Description and the ordered sequences. It is the one
            // passed to the sequence builder and the operation counter.
            var orderedZone = new UDFZoneInfo
            {
                Name = zone.Name,
                Description = zone.Description,
                Sequences = orderedSequences.ToList()
            };
            var zoneId = zone.Name?.Trim() ?? string.Empty;
            var sequences = orderedSequences
                .Select(sequence =>
                {
                    var sequenceId = sequence.Name?.Trim() ?? string.Empty;
                    // A sequence without a key in the map gets an empty set, so its flush path is
                    // empty while its velocity and length figures still come from all of its
                    // flushing pipes.
                    includedPipeIdsBySequence.TryGetValue((zoneId, sequenceId), out var includedPipeIds);
                    return BuildWaterUdfSequence(orderedZone, sequence, bUSUnit, flowUnit, includedPipeIds ?? new HashSet<string>(StringComparer.Ordinal));
                })
                .ToArray();
            var operationCounts = CountWaterUdfOperations(orderedZone);
            var valveCount = orderedSequences.Sum(sequence => (sequence.Valves ?? new List<UDFValveStatus>())
                .Count(valve => !string.IsNullOrWhiteSpace(valve.AssetId)));
            // The zone distance is the sum of each sequence's flush length, which is the stored
            // FlushLength when positive and otherwise the computed pipe length.
            var distance = sequences.Sum(sequence => sequence.Distance);
            var allVelocities = sequences.SelectMany(sequence => sequence.Velocities).ToArray();
            // This is a plain mean over every flushing velocity in every sequence, not a mean of
            // sequence averages. Example: 1.0, 2.0 and 2.5 give 1.83. It is null when no
            // velocities exist.
            double? averageVelocity = allVelocities.Length == 0
                ? null
                : Math.Round(allVelocities.Average(), 2);

            return new
            {
                Id = zone.Name,
                Name = zone.Name,
                Description = zone.Description,
                Spec = new
                {
                    MaxLen = zone.MaxLen,
                    MaxLenUnit = bUSUnit ? "ft" : "m",
                    MaxVol = zone.MaxVol,
                    MaxVolUnit = bUSUnit ? "ft³" : "m³",
                    MaxSysVel = zone.MaxSysVel,
                    MinResPress = zone.MinResPress,
                    MinShearStress = zone.MinShearStress,
                    MinSysPress = zone.MinSysPress,
                    MinVel = zone.MinVel,
                    MinVelUnit = bUSUnit ? "ft/s" : "m/s",
                    PressureUnit = pressureUnit.ToString(),
                    ShearStressUnit = bUSUnit ? "lb/ft²" : "Pa",
                    HydrantOperationMethod = zone.HydrantOperationMethod == HydrantOperationMethod.TargetFlow ? "Target Flow" : "Nozzle Size"
                },
                Summary = new
                {
                    SequenceCount = sequences.Length,
                    Distance = Math.Round(distance, 1),
                    DistanceUnit = bUSUnit ? "ft" : "m",
                    AverageVelocity = averageVelocity,
                    AverageVelocityUnit = bUSUnit ? "ft/s" : "m/s",
                    ValveCount = valveCount,
                    ValvesOpenCount = operationCounts.Open,
                    ValvesCloseCount = operationCounts.Close,
                    HydrantsCount = operationCounts.Hydrants
                },
                Sequences = sequences.Select(sequence => sequence.Payload).ToArray()
            };
        }

        /// <summary>
        /// Counts open and closed valves with non-blank ids over all sequences, plus 0 to 2
        /// hydrants per sequence. A valve with any other status appears in neither valve count.
        /// </summary>
        private static (int Open, int Close, int Hydrants) CountWaterUdfOperations(UDFZoneInfo zone)
        {
            var sequences = (zone?.Sequences ?? new List<UDFSequenceInfo>()).OrderBy(sequence => sequence.Order).ToArray();
            var openCount = sequences.Sum(sequence => (sequence.Valves ?? new List<UDFValveStatus>()).Count(valve => !string.IsNullOrWhiteSpace(valve.AssetId) && valve.Status == SEQVavleStatus.VO));
            var closeCount = sequences.Sum(sequence => (sequence.Valves ?? new List<UDFValveStatus>()).Count(valve => !string.IsNullOrWhiteSpace(valve.AssetId) && valve.Status == SEQVavleStatus.VC));
            var hydrantCount = sequences.Sum(sequence => (string.IsNullOrWhiteSpace(sequence.PrimaryHydrant) ? 0 : 1) + (string.IsNullOrWhiteSpace(sequence.SecondaryHydrant) ? 0 : 1));
            return (openCount, closeCount, hydrantCount);
        }

        /// <summary>
        /// Returns the trimmed, distinct flushing pipe ids whose first result, matched by trimmed
        /// AssetId, has velocity at least 0.1. Example: pipes "P1", " P1", "P2" with P1 at 0.5 and
        /// P2 at 0.05 give only "P1". Pipes with no result are left out.
        /// </summary>
        private static string[] GetWaterUdfEligiblePipeIds(UDFSequenceInfo sequence)
        {
            var resultByPipe = (sequence.SeqResults?.PipeResults ?? new List<UDFPipeResult>())
                .Where(result => result is not null && !string.IsNullOrWhiteSpace(result.AssetId))
                .GroupBy(result => result.AssetId.Trim(), StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);
            return (sequence.GetFlushingPipes() ?? new List<string>())
                .Select(pipeId => pipeId?.Trim() ?? string.Empty)
                .Where(pipeId => !string.IsNullOrWhiteSpace(pipeId))
                .Where(pipeId => resultByPipe.TryGetValue(pipeId, out var result) && result.Velocity >= 0.1)
                .Distinct(StringComparer.Ordinal)
                .ToArray();
        }

        /// <summary>
        /// Finds the asset whose "id" property equals assetId (ignoring case) and collects feature
        /// ids from its GeoJSON. Reflection lookup is case-sensitive, so the members must be named
        /// exactly "id" and "geoJson". If the asset, its GeoJSON or its features are missing, or
        /// the JSON is malformed, the set is empty.
        /// </summary>
        private static HashSet<string> GetWaterUdfNetworkAssetFeatureIds(IEnumerable<object> networkAssets, string assetId)
        {
            var ids = new HashSet<string>(StringComparer.Ordinal);
            var asset = networkAssets.FirstOrDefault(item => string.Equals(Convert.ToString(item.GetType().GetProperty("id")?.GetValue(item)), assetId, StringComparison.OrdinalIgnoreCase));
            var geoJson = Convert.ToString(asset?.GetType().GetProperty("geoJson")?.GetValue(asset)) ?? string.Empty;
            if (string.IsNullOrWhiteSpace(geoJson)) return ids;
            try
            {
                using var document = JsonDocument.Parse(geoJson);
                if (!document.RootElement.TryGetProperty("features", out var features) || features.ValueKind != JsonValueKind.Array) return ids;
                foreach (var feature in features.EnumerateArray())
                {
                    if (!feature.TryGetProperty("properties", out var properties) || properties.ValueKind != JsonValueKind.Object) continue;
                    // The first name in this list that appears on the feature wins, even if its
                    // trimmed value is empty, because the loop breaks right after it. Example:
                    // {"AssetId": " P7 "} adds "P7".
                    foreach (var idName in new[] { "AssetID", "AssetId", "assetId", "PipeID", "ID", "id" })
                    {
                        if (!properties.TryGetProperty(idName, out var idValue)) continue;
                        var id = idValue.ToString().Trim();
                        if (!string.IsNullOrEmpty(id)) ids.Add(id);
                        break;
                    }
                }
            }
            catch (JsonException) { }
            return ids;
        }

        /// <summary>
        /// Builds one sequence's payload and the figures its zone totals. The flush path lists only
        /// pipes in includedPipeIds, while velocities and the fallback length use every flushing
        /// pipe that has a result.
        /// </summary>
        private static WaterUdfSequenceProjection BuildWaterUdfSequence(
            UDFZoneInfo zone,
            UDFSequenceInfo sequence,
            bool bUSUnit,
            string flowUnit,
            ISet<string> includedPipeIds)
        {
            var result = sequence.SeqResults;
            // Keys are the untrimmed AssetIds compared ordinally, unlike the trimmed keys in
            // GetWaterUdfEligiblePipeIds.
            var resultByPipe = (result?.PipeResults ?? new List<UDFPipeResult>())
                .ToDictionary(item => item.AssetId, StringComparer.Ordinal);
            var allFlushingPipes = sequence.GetFlushingPipes() ?? new List<string>();
            // The order of the sequence's flushing list is kept, and a pipe listed twice appears
            // once.
            var flushingPipes = allFlushingPipes.Where(includedPipeIds.Contains).Distinct(StringComparer.Ordinal).ToArray();
            var flushPath = flushingPipes.Select(pipeId =>
            {
                resultByPipe.TryGetValue(pipeId, out var pipeResult);
                return new
                {
                    Type = "pipe",
                    AssetId = pipeId,
                    Operation = "flush-path",
                    OpenOrder = (int?)null,
                    Velocity = pipeResult?.Velocity,
                    VelocityUnit = bUSUnit ? "ft/s" : "m/s",
                    Flow = pipeResult?.Flow,
                    FlowUnit = flowUnit,
                    Length = pipeResult?.Length,
                    LengthUnit = bUSUnit ? "ft" : "m",
                    Shear = pipeResult?.Stress,
                    ShearUnit = bUSUnit ? "lb/ft²" : "Pa"
                };
            });
            var valves = sequence.Valves ?? new List<UDFValveStatus>();
            var valveIds = valves.Select(valve => valve.AssetId).Where(id => !string.IsNullOrWhiteSpace(id)).ToArray();
            // Shared with the lambda below. operationRows runs once, at the ToArray that builds
            // Operations, so open valves are numbered 1, 2, 3 in list order.
            var openOrder = 0;
            var operationRows = valves.Select(valve =>
            {
                // Every status other than open is labelled "close" here, unlike
                // CountWaterUdfOperations, which counts only the closed status as a close.
                var isOpen = valve.Status == SEQVavleStatus.VO;
                return new
                {
                    Type = "valve",
                    AssetId = valve.AssetId,
                    Operation = isOpen ? "open" : "close",
                    OpenOrder = isOpen ? (int?)++openOrder : null
                };
            });
            // Valves the utility reports as still closed for this sequence within the ordered zone
            // are added as extra rows without an open order.
            var remainingClosed = (UDFUtl.GetRemainingClosedValves(zone, sequence) ?? new List<string>()).Select(assetId => new
            {
                Type = "valve",
                AssetId = assetId,
                Operation = "remaining-closed",
                OpenOrder = (int?)null
            });
            // The index is taken before filtering, so each parameter's key stays its position in
            // HydrantParameters, which SaveWaterUdfFieldMeasurements uses to find it again.
            var parameters = (sequence.HydrantParameters ?? Array.Empty<SequenceParameter>())
                .Select((parameter, index) => new { Parameter = parameter, Index = index })
                .Where(item => item.Parameter is not null && !string.IsNullOrWhiteSpace(item.Parameter.Parameter))
                .Where(item => !item.Parameter.Parameter.StartsWith("Flush Length", StringComparison.OrdinalIgnoreCase))
                .Select(item => BuildWaterUdfParameter(item.Parameter, item.Index))
                .ToArray();
            var hydrantIds = new[] { sequence.PrimaryHydrant, sequence.SecondaryHydrant }
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .ToArray();
            var flushingVelocities = allFlushingPipes
                .Select(pipeId => resultByPipe.TryGetValue(pipeId, out var pipeResult) ? pipeResult.Velocity : (double?)null)
                .Where(value => value.HasValue)
                .Select(value => value!.Value)
                .ToArray();
            // Counts every flushing pipe with a result, so a pipe listed twice adds its length
            // twice. Pipes without a result add 0.
            var flushingDistance = allFlushingPipes.Sum(pipeId => resultByPipe.TryGetValue(pipeId, out var pipeResult) ? pipeResult.Length : 0);
            // A positive stored FlushLength takes precedence. Otherwise the computed distance is
            // used, so 0 or a negative value falls back.
            var flushLength = sequence.FlushLength > 0 ? sequence.FlushLength : flushingDistance;

            var payload = new
            {
                Id = sequence.Name,
                Name = sequence.Name,
                Order = sequence.Order,
                Status = sequence.Status.ToString(),
                Message = sequence.Message ?? string.Empty,
                CatchBasin = sequence.CatchBasin.ToString(),
                Comments = sequence.Comments ?? string.Empty,
                FieldLastUpdate = sequence.FieldLastUpdate,
                FlushLength = Math.Round(flushLength, 1),
                FlushLengthUnit = bUSUnit ? "ft" : "m",
                ValveCount = valves.Count,
                HydrantIds = hydrantIds,
                Operations = flushPath.Cast<object>().Concat(operationRows).Concat(remainingClosed).ToArray(),
                Parameters = parameters
            };

            return new WaterUdfSequenceProjection(payload, flushLength, flushingVelocities, valveIds, hydrantIds);
        }

        /// <summary>
        /// Keeps a sequence's payload together with the numbers BuildWaterUdfZone adds up across
        /// sequences.
        /// </summary>
        private sealed record WaterUdfSequenceProjection
        {
            public WaterUdfSequenceProjection(object Payload, double Distance, double[] Velocities, string[] ValveIds, string[] HydrantIds)
            {
                this.Payload = Payload;
                this.Distance = Distance;
                this.Velocities = Velocities;
                this.ValveIds = ValveIds;
                this.HydrantIds = HydrantIds;
            }
            public object Payload { get; init; }
            public double Distance { get; init; }
            public double[] Velocities { get; init; }
            public string[] ValveIds { get; init; }
            public string[] HydrantIds { get; init; }
        }

        /// <summary>
        /// The immutable session value kept in _projectSession. It holds the normalized folder and
        /// a category of "water" or "sewer".
        /// </summary>
        private sealed record AquaViewProjectSessionContext(string ProjectFolder, string AssetCategory);

        /// <summary>
        /// Splits a name such as "Residual Pressure (psi)" into group "Residual Pressure" and unit
        /// "psi". A name that does not end in ")" has no unit. For "(psi)" the unit is "psi" but
        /// the group stays "(psi)", because only an opening parenthesis after position 0 cuts the
        /// group.
        /// </summary>
        private static object BuildWaterUdfParameter(SequenceParameter parameter, int index)
        {
            var parameterName = parameter.Parameter.Trim();
            var unitStart = parameterName.LastIndexOf('(');
            var unitEnd = parameterName.EndsWith(")", StringComparison.Ordinal) ? parameterName.Length - 1 : -1;
            var unit = unitStart >= 0 && unitEnd > unitStart
                ? parameterName.Substring(unitStart + 1, unitEnd - unitStart - 1)
                : string.Empty;
            var group = unitStart > 0 ? parameterName.Substring(0, unitStart).Trim() : parameterName;

            return new
            {
                ParameterKey = $"parameter-{index}",
                Parameter = group,
                Unit = unit,
                PrimaryModel = parameter.Model,
                PrimaryField = parameter.Field,
                SecondaryModel = parameter.Model2,
                SecondaryField = parameter.Field2,
                FieldEditable = !group.StartsWith("Available Flow", StringComparison.OrdinalIgnoreCase),
                DerivedRow = group.StartsWith("Available Flow", StringComparison.OrdinalIgnoreCase)
            };
        }

        /// <summary>
        /// Accepts "parameter-" in any letter case followed by an integer. Example: "parameter-3"
        /// gives 3, while "parameter-x" fails. The range check is left to the caller.
        /// </summary>
        private static bool TryParseWaterUdfParameterIndex(string parameterKey, out int index)
        {
            index = -1;
            return !string.IsNullOrWhiteSpace(parameterKey)
                && parameterKey.StartsWith("parameter-", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(parameterKey.Substring("parameter-".Length), out index);
        }

        /// <summary>
        /// Case-insensitive defaults for the seven known dashboard layers. These keys are also the
        /// set of layers that style validation checks.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> WaterUdfDefaultLayerColors =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["water-udf-flushed-zones"] = "#356a96",
                ["water-udf-flushed-sequences"] = "#00a6d6",
                ["water-udf-selected-sequence"] = "#f58220",
                ["water-udf-valves-open"] = "#15933b",
                ["water-udf-valves-close"] = "#e02028",
                ["water-udf-valves-remaining-closed"] = "#64748b",
                ["water-udf-catchbasins"] = "#15933b"
            };
        /// <summary>
        /// A snapshot of the default keys, looped over in TryNormalizeWaterUdfStyle to require each
        /// known layer.
        /// </summary>
        private static readonly string[] WaterUdfStyleLayerIds = WaterUdfDefaultLayerColors.Keys.ToArray();

        /// <summary>
        /// Writes camelCase, indented JSON and reads property names in any case, so files written
        /// here read back the same way.
        /// </summary>
        private static readonly JsonSerializerOptions WaterUdfStyleJsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true
        };

        public AquaViewReadResult ReadTerrain(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadTerrain);
        }

        /// <summary>
        /// A runtime without terrain support gives a plain NotSupported result, while a runtime
        /// that supports it but answers "notSupported" is turned into a pending not-ready result.
        /// </summary>
        public async Task<AquaViewReadResult> PrepareTerrainAsync(AquaViewReadRequest request, CancellationToken cancellationToken = default)
        {
            if (_runtimeDataSource is not IAquaViewTerrainPreparer terrainPreparer)
            {
                return AquaViewReadResult.NotSupported(request.CapabilityId);
            }

            var result = await terrainPreparer.PrepareTerrainAsync(request, cancellationToken).ConfigureAwait(false);
            return string.Equals(result.Outcome, "notSupported", StringComparison.OrdinalIgnoreCase)
                ? PendingSourceExtraction(request, "Terrain preparation source extraction is pending.")
                : result;
        }

        /// <summary>
        /// Unlike the read methods, this throws instead of returning a result:
        /// ArgumentNullException for a null request and NotSupportedException when the runtime
        /// cannot export.
        /// </summary>
        public Task<FloodViewerExportSnapshotV1> CaptureFloodViewerExportAsync(
            FloodViewerExportSnapshotRequest request,
            CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            if (_runtimeDataSource is not IAquaViewFloodViewerExporter exporter)
            {
                throw new NotSupportedException("The initialized AquaView runtime does not support static Flood Viewer export.");
            }

            return exporter.CaptureFloodViewerExportAsync(request, cancellationToken);
        }

        public AquaViewReadResult ReadViewerSettings(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadViewerSettings);
        }

        public AquaViewReadResult ReadGraph(AquaViewReadRequest request)
        {
            return ReadRuntime(request, _runtimeDataSource.ReadGraph);
        }

        /// <summary>
        /// Always succeeds with a constant payload and does not consult the runtime.
        /// </summary>
        public AquaViewReadResult ReadDiagnostics(AquaViewReadRequest request)
        {
            return AquaViewReadResult.Success(request.CapabilityId, nameof(AquaViewDataSource), new { NativeReadbackEnabled = true });
        }

        /// <summary>
        /// Sewer only. It tries the active asset analysis name first, then the pipe inspection
        /// name. A blank analysis name falls through, and any exception gives null.
        /// </summary>
        private static string? ResolveActiveInspectionName(string category)
        {
            if (string.Equals(category, "water", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            try
            {
                var activeAnalysisName = CyneTra.Application.AssetService.GetInstance()?.GetActiveAssetAnalysisName(8, AssetNameType.Default);
                if (!string.IsNullOrWhiteSpace(activeAnalysisName))
                {
                    return activeAnalysisName;
                }

                return CyneTra.Application.AssetService.GetInstance()?.GetPipeInspectionInfo()?.Name;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only "water", in any case, maps to "water". Null, empty and every other value map to
        /// "sewer".
        /// </summary>
        private static string NormalizeAssetCategory(string? assetCategory)
        {
            return string.Equals(assetCategory, "water", StringComparison.OrdinalIgnoreCase)
                ? "water"
                : "sewer";
        }

        /// <summary>
        /// Returns null when the request is not for sewer or a SWMM model is already loaded.
        /// Otherwise it opens a scenario and checks again, returning a not-ready result if loading
        /// throws or still leaves no model.
        /// </summary>
        private AquaViewReadResult? EnsureSewerSimulationScenarioReady(AquaViewReadRequest request)
        {
            if (!string.Equals(NormalizeAssetCategory(request.GetString("assetCategory")), "sewer", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (CyneTra.Application.ModelService.GetInstance()?.SWMMModelInfo is not null)
            {
                return null;
            }

            // The first non-null value wins: the request's scenarioName, then its scenario, then
            // the registry's active scenario, then "Base".
            var scenarioName = request.GetString("scenarioName")
                ?? request.GetString("scenario")
                ?? CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario
                ?? "Base";

            try
            {
                _sewerApi.OpenScenario(scenarioName);
            }
            catch (Exception ex)
            {
                return AquaViewReadResult.NotReady(
                    request.CapabilityId,
                    nameof(AquaViewDataSource),
                    $"Sewer simulation data is not ready because scenario '{scenarioName}' could not be loaded: {ex.Message}");
            }

            // Checked again because OpenScenario may return without throwing yet leave no SWMM
            // model loaded.
            if (CyneTra.Application.ModelService.GetInstance()?.SWMMModelInfo is not null)
            {
                return null;
            }

            return AquaViewReadResult.NotReady(
                request.CapabilityId,
                nameof(AquaViewDataSource),
                $"Sewer simulation data is not ready because scenario '{scenarioName}' is not loaded.");
        }

        /// <summary>
        /// Always reports ready for the request's host kind and does not check any session state.
        /// </summary>
        public AquaViewReadResult ReadHostReadiness(AquaViewReadRequest request)
        {
            return AquaViewReadResult.Success(
                request.CapabilityId,
                nameof(AquaViewDataSource),
                new { Host = request.HostKind.ToString(), Ready = true });
        }

        /// <summary>
        /// Calls the runtime and changes only a "notSupported" outcome, compared without regard to
        /// case, into a not-ready result. Every other outcome is returned unchanged.
        /// </summary>
        private static AquaViewReadResult ReadRuntime(AquaViewReadRequest request, Func<AquaViewReadRequest, AquaViewReadResult> read)
        {
            var result = read(request);
            return string.Equals(result.Outcome, "notSupported", StringComparison.OrdinalIgnoreCase)
                ? PendingSourceExtraction(request, "Runtime source extraction is pending.")
                : result;
        }

        /// <summary>
        /// The not-ready outcome tells callers that support for the capability is expected later
        /// rather than absent.
        /// </summary>
        private static AquaViewReadResult PendingSourceExtraction(AquaViewReadRequest request, string message)
        {
            return AquaViewReadResult.NotReady(request.CapabilityId, nameof(AquaViewDataSource), message);
        }
    }
}
