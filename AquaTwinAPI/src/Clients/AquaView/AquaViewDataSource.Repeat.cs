/*
 * Serves each viewer read by capability family: project/session opening is done here against the
 * water or sewer application API, while most other reads are passed to a runtime data source.
 * Opening a session picks water or sewer from the request, initializes that API, optionally opens
 * a named scenario, looks up the active inspection name and, when the runtime is the default
 * concrete type, hands it the session context. Runtime reads answering notSupported are turned
 * into notReady results saying extraction is pending, and sewer simulation reads are first checked
 * for a loaded model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AquaTwinAPI.Domain.AquaView;
using CyneTra.API;
using CyneTra.Application;

namespace AquaTwinAPI.Clients.AquaView;

/// <summary>
/// AquaView read provider. It initializes the project session itself and
/// delegates runtime reads to the AquaView runtime data source.
/// </summary>
public sealed class AquaViewDataSource : IAquaViewDataSource, IAquaViewTerrainPreparer
{
    private readonly AquaTwinSewerAPI _sewerApi;
    private readonly AquaTwinWaterAPI _waterApi;
    /// <summary>
    /// Receives the delegated reads; when it is not the default concrete type it never gets the
    /// project session context.
    /// </summary>
    private readonly IAquaViewDataSource _runtimeDataSource;

    public AquaViewDataSource()
        : this(new AquaTwinSewerAPI(), new AquaTwinWaterAPI(), new AquaViewModelModuleRuntimeDataSource())
    {
    }

    public AquaViewDataSource(IAquaViewDataSource runtimeDataSource)
        : this(new AquaTwinSewerAPI(), new AquaTwinWaterAPI(), runtimeDataSource)
    {
    }

    /// <summary>
    /// Sewer and water APIs are required, but a null runtime falls back to a new default runtime
    /// instead of throwing.
    /// </summary>
    public AquaViewDataSource(AquaTwinSewerAPI sewerApi, AquaTwinWaterAPI waterApi, IAquaViewDataSource? runtimeDataSource = null)
    {
        _sewerApi = sewerApi ?? throw new ArgumentNullException(nameof(sewerApi));
        _waterApi = waterApi ?? throw new ArgumentNullException(nameof(waterApi));
        _runtimeDataSource = runtimeDataSource ?? new AquaViewModelModuleRuntimeDataSource();
    }

    public AquaViewReadResult ReadProjectSession(AquaViewReadRequest request)
    {
        // projectPath is the only required argument; blank or missing stops here before any API is
        // touched.
        var projectPath = request.GetString("projectPath");
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            return AquaViewReadResult.InvalidRequest(request.CapabilityId, "projectPath is required for AquaView project/session initialization.");
        }

        // Anything other than "water" in any case, including a missing value, is treated as sewer.
        var assetCategory = NormalizeAssetCategory(request.GetString("assetCategory"));
        // Only the text "false", ignoring case, turns this off; a boolean false argument works too
        // because GetString gives "False", while "no" or "0" leave it on.
        var openActiveScenario = !string.Equals(request.GetString("openActiveScenario"), "false", StringComparison.OrdinalIgnoreCase);
        var scenarioName = request.GetString("scenarioName");
        // A named scenario overrides the active one: with scenarioName "S1", InitProject is told
        // not to open the active scenario and S1 is opened afterwards.
        var openRequestedScenario = !string.IsNullOrWhiteSpace(scenarioName);

        // Any exception from initialization, scenario opening or the context hand-off becomes a
        // notReady result carrying the exception message.
        try
        {
            if (string.Equals(assetCategory, "water", StringComparison.OrdinalIgnoreCase))
            {
                _waterApi.InitApplication();
                // A false return ends the call as notReady and skips the scenario, inspection and
                // context steps.
                if (!_waterApi.InitProject(projectPath, openActiveScenario && !openRequestedScenario))
                {
                    return AquaViewReadResult.NotReady(request.CapabilityId, "AquaViewDataSource", "AquaView water project/session initialization returned false.");
                }

                if (openRequestedScenario)
                {
                    _waterApi.OpenScenario(scenarioName!);
                }
            }
            else
            {
                _sewerApi.InitApplication();
                if (!_sewerApi.InitProject(projectPath, openActiveScenario && !openRequestedScenario))
                {
                    return AquaViewReadResult.NotReady(request.CapabilityId, "AquaViewDataSource", "AquaView sewer project/session initialization returned false.");
                }

                if (openRequestedScenario)
                {
                    _sewerApi.OpenScenario(scenarioName!);
                }
            }

            // Resolve the active pipe inspection name while the project session is open.
            var resolvedInspectionName = ResolveActiveInspectionName(assetCategory);

            // Hand the project session context to the runtime data source.
            if (_runtimeDataSource is AquaViewModelModuleRuntimeDataSource viewModelModuleRuntime)
            {
                viewModelModuleRuntime.SetProjectSessionContext(projectPath, assetCategory, resolvedInspectionName, request.HostKind);
            }

            return AquaViewReadResult.Success(
                request.CapabilityId,
                "AquaViewDataSource",
                new
                {
                    projectPath,
                    assetCategory,
                    inspectionName = resolvedInspectionName,
                    openActiveScenario,
                    scenarioName,
                    loaded = true
                });
        }
        catch (Exception ex)
        {
            return AquaViewReadResult.NotReady(request.CapabilityId, "AquaViewDataSource", $"AquaView project/session is not ready: {ex.Message}");
        }
    }

    public AquaViewReadResult ReadScenarioRun(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadScenarioRun);

    public AquaViewReadResult ReadStartupFrame(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadStartupFrame);

    public AquaViewReadResult ReadFrameTimestep(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadFrameTimestep);

    public AquaViewReadResult ReadFloodArtifact(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadFloodArtifact);

    public AquaViewReadResult ReadNetworkAssets(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadNetworkAssets);

    public AquaViewReadResult ReadInspectionLayers(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadInspectionLayers);

    /// <summary>
    /// The readiness check runs before delegating, so the runtime is asked only for water requests
    /// or once a sewer model is loaded.
    /// </summary>
    public AquaViewReadResult ReadSewerSimulation(AquaViewReadRequest request)
    {
        var scenarioReadiness = CheckSewerSimulationScenarioReady(request);
        if (scenarioReadiness is not null)
        {
            return scenarioReadiness;
        }

        return ReadRuntime(request, _runtimeDataSource.ReadSewerSimulation);
    }

    public AquaViewReadResult ReadValveCriticality(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadValveCriticality);

    public AquaViewReadResult ReadTerrain(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadTerrain);

    /// <summary>
    /// Two cases differ: a runtime that cannot prepare terrain gives notSupported straight back,
    /// while a runtime answering notSupported is reported as notReady pending extraction.
    /// </summary>
    public async Task<AquaViewReadResult> PrepareTerrainAsync(AquaViewReadRequest request, CancellationToken cancellationToken = default)
    {
        if (_runtimeDataSource is not IAquaViewTerrainPreparer terrainPreparer)
        {
            return AquaViewReadResult.NotSupported(request.CapabilityId);
        }

        var result = await terrainPreparer
            .PrepareTerrainAsync(request, cancellationToken)
            .ConfigureAwait(false);

        return string.Equals(result.Outcome, "notSupported", StringComparison.OrdinalIgnoreCase)
            ? PendingSourceExtraction(request, "Terrain preparation source extraction is pending.")
            : result;
    }

    public AquaViewReadResult ReadViewerSettings(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadViewerSettings);

    public AquaViewReadResult ReadGraph(AquaViewReadRequest request) => ReadRuntime(request, _runtimeDataSource.ReadGraph);

    /// <summary>
    /// Answered here without the runtime and without reading any arguments.
    /// </summary>
    public AquaViewReadResult ReadDiagnostics(AquaViewReadRequest request) =>
        AquaViewReadResult.Success(request.CapabilityId, "AquaViewDataSource", new { hasDiagnostics = true });

    // Resolves the active pipe inspection (asset name) for the given asset
    // category. Returns null for water (or when no inspection is active).
    private static string? ResolveActiveInspectionName(string category)
    {
        if (string.Equals(category, "water", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Tries the active analysis name first and falls back to the pipe inspection info name; a
        // missing service instance yields null through the null-conditional calls, and any
        // exception becomes null so a failed lookup never fails session opening.
        try
        {
            // "Pipe inspection" corresponds to AnalysisType=8.
            var analysisName = CyneTra.Application.AssetService.GetInstance()?.GetActiveAssetAnalysisName(
                8,
                CyneTra.Core.Info.AssetNameType.Purpose);
            if (!string.IsNullOrWhiteSpace(analysisName))
            {
                return analysisName;
            }

            return CyneTra.Application.AssetService.GetInstance()?.GetPipeInspectionInfo()?.Name;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Maps any input to exactly "water" or "sewer", so later comparisons only need those two
    /// values.
    /// </summary>
    private static string NormalizeAssetCategory(string? assetCategory) =>
        string.Equals(assetCategory, "water", StringComparison.OrdinalIgnoreCase) ? "water" : "sewer";

    /// <summary>
    /// Returns null to let the read continue or a notReady result to stop it; water skips the
    /// check, and for sewer a non-null model info from the model service counts as loaded.
    /// </summary>
    private static AquaViewReadResult? CheckSewerSimulationScenarioReady(AquaViewReadRequest request)
    {
        if (!string.Equals(NormalizeAssetCategory(request.GetString("assetCategory")), "sewer", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var model = CyneTra.Application.ModelService.GetInstance()?.SWMMModelInfo;
        if (model is not null)
        {
            return null;
        }

        // Used only in the message: scenarioName, then scenario, then the registry's active
        // scenario, then "Base"; an empty string argument is not null, so it would show as ''.
        var scenarioName = request.GetString("scenarioName")
            ?? request.GetString("scenario")
            ?? CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario
            ?? "Base";
        return AquaViewReadResult.NotReady(
            request.CapabilityId,
            "AquaViewDataSource",
            $"Sewer simulation data is not ready because scenario '{scenarioName}' is not loaded.");
    }

    /// <summary>
    /// Reports the host kind name and ready as true regardless of session state.
    /// </summary>
    public AquaViewReadResult ReadHostReadiness(AquaViewReadRequest request) =>
        AquaViewReadResult.Success(
            request.CapabilityId,
            "AquaViewDataSource",
            new { context = request.HostKind.ToString(), ready = true });

    /// <summary>
    /// Maps only the notSupported outcome, compared ignoring case; success, notReady and
    /// invalidRequest pass through unchanged with the runtime's own provenance.
    /// </summary>
    private static AquaViewReadResult ReadRuntime(AquaViewReadRequest request, Func<AquaViewReadRequest, AquaViewReadResult> read)
    {
        var result = read(request);
        return string.Equals(result.Outcome, "notSupported", StringComparison.OrdinalIgnoreCase)
            ? PendingSourceExtraction(request, "Runtime source extraction is pending.")
            : result;
    }

    /// <summary>
    /// Rebuilds the result with this class as handler and no payload, dropping the runtime's
    /// message.
    /// </summary>
    private static AquaViewReadResult PendingSourceExtraction(AquaViewReadRequest request, string message) =>
        AquaViewReadResult.NotReady(request.CapabilityId, "AquaViewDataSource", message);
}
