using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule;

/// <summary>
/// Inputs to prepare an import. Both spatial reference fields default to "activeMap", and the twin
/// policy defaults to "unset".
/// </summary>
public sealed class TwinBuilderInpImportPreparationRequest
{
    public string SourcePath { get; init; } = string.Empty;

    public string SourceDisplayPath { get; init; } = string.Empty;

    public TwinBuilderProjectProfile ProjectProfile { get; init; } = null!;

    public string OwnerId { get; init; } = string.Empty;

    public string SpatialReferenceMode { get; init; } = "activeMap";

    public string SpatialReferenceSource { get; init; } = "activeMap";

    public SpatialReference SpatialReference { get; init; } = null!;

    public Map? TargetMap { get; init; }

    public bool AllowCreateTargetMap { get; init; }

    public string ExistingTwinPolicy { get; init; } = "unset";

    public string TargetMapName { get; init; } = string.Empty;

    public string TargetMapIdentity { get; init; } = string.Empty;
}

/// <summary>
/// Owns a source lease until TakeLease hands it off or Dispose releases it; at most one of the two
/// ever gets the lease.
/// </summary>
public sealed class TwinBuilderInpSourceCapture : IDisposable
{
    private ITwinBuilderInpSourceLease? _lease;

    internal TwinBuilderInpSourceCapture(ITwinBuilderInpSourceLease lease)
    {
        _lease = lease ?? throw new ArgumentNullException(nameof(lease));
    }

    public long LengthBytes => (_lease ?? throw new ObjectDisposedException(nameof(TwinBuilderInpSourceCapture))).LengthBytes;

    internal ITwinBuilderInpSourceLease TakeLease()
    {
        // The atomic swap transfers ownership exactly once. A second call, or a call after
        // Dispose, throws ObjectDisposedException instead of returning a lease that is already
        // owned elsewhere.
        return Interlocked.Exchange(ref _lease, null)
            ?? throw new ObjectDisposedException(nameof(TwinBuilderInpSourceCapture));
    }

    public void Dispose()
    {
        // Releases only a lease that was never taken, so disposing after TakeLease leaves release
        // to the new owner. Repeated Dispose calls do nothing.
        Interlocked.Exchange(ref _lease, null)?.Release();
    }
}

/// <summary>
/// Holds one approved import plan plus the live objects it was approved against. Before mutating,
/// callers re-check the host against that approval with TryValidateCurrent.
/// </summary>
public sealed class TwinBuilderInpPreparedImport : IDisposable
{
    private readonly TwinBuilderInpImportPreparationRequest _request;
    private readonly TwinBuilderApprovedSpatialReference<SpatialReference> _spatialReference;
    private readonly TwinBuilderAppendTargetApproval<WaterModelInfo>? _waterAppend;
    private readonly TwinBuilderAppendTargetApproval<SWMMModelInfo>? _swmmAppend;
    private Map? _targetMap;
    private int _disposed;
    private int _importLogRecorded;

    internal TwinBuilderInpPreparedImport(
        TwinBuilderInpExecutionPlan plan,
        TwinBuilderInpImportPreparationRequest request,
        TwinBuilderApprovedSpatialReference<SpatialReference> spatialReference,
        Map? targetMap,
        AssetService asset,
        AssetRegInfo registration,
        ScenarioInfo scenario,
        TwinBuilderAppendTargetApproval<WaterModelInfo>? waterAppend,
        TwinBuilderAppendTargetApproval<SWMMModelInfo>? swmmAppend)
    {
        Plan = plan;
        _request = request;
        _spatialReference = spatialReference;
        _targetMap = targetMap;
        Asset = asset;
        Registration = registration;
        Scenario = scenario;
        _waterAppend = waterAppend;
        _swmmAppend = swmmAppend;
    }

    internal TwinBuilderInpExecutionPlan Plan { get; }

    internal AssetService Asset { get; }

    internal AssetRegInfo Registration { get; }

    internal ScenarioInfo Scenario { get; }

    internal TwinBuilderInpMutationProgress MutationProgress { get; } = new();

    internal bool AllowCreateTargetMap => _request.AllowCreateTargetMap;

    public string PlanId => Plan.PlanId;

    public string ProjectKey => Plan.ProjectKey;

    public string ProjectName => Plan.ProjectName;

    public string ScenarioName => Plan.Scenario;

    public string Domain => Plan.Domain;

    /// <summary>
    /// Anything that is not water is reported as "EPA SWMM"; the result factory uses the same
    /// mapping.
    /// </summary>
    public string InpImplementation => Plan.IsWater ? "EPANET" : "EPA SWMM";

    public string SourceDisplayPath => Plan.SourceDisplayPath;

    public long SourceLengthBytes => Plan.SourceLengthBytes;

    public string SourceSha256 => Plan.SourceSha256;

    public string SpatialReferenceMode => Plan.SpatialReferenceMode;

    public string SpatialReferenceName => Plan.SpatialReference.Name;

    public int SpatialReferenceWkid => Plan.SpatialReferenceWkid;

    public string SpatialReferenceUnit => Plan.SpatialReference.Unit;

    public int SpatialReferenceVcsWkid => Plan.SpatialReference.VcsWkid;

    public string SpatialReferenceVerticalUnit => Plan.SpatialReference.VerticalUnit;

    public string SpatialReferenceDefinitionIdentity => Plan.SpatialReference.DefinitionSha256;

    public string TargetMapMode => Plan.TargetMapMode;

    public string ActiveMapName => Plan.TargetMapName;

    public string ActiveMapIdentity => Plan.TargetMapIdentity;

    public bool ModelGdbExists => Plan.ModelGdbExistedAtApproval;

    /// <summary>
    /// With no Model.gdb at approval, the policy is reported as "create" whatever was chosen. The
    /// result factory repeats this rule, so keep the two in step.
    /// </summary>
    public string EffectivePolicy => !Plan.ModelGdbExistedAtApproval ? "create" : Plan.ExistingTwinPolicy;

    public IReadOnlyList<string> SideEffects => Plan.ExpectedMutations;

    public bool RollbackAvailable => Plan.RollbackAvailable;

    public string RollbackStatement => Plan.RollbackMessage;

    public bool TargetMapCreated => MutationProgress.TargetMapCreated;

    public bool ModelGdbUpdated => MutationProgress.ModelGdbUpdated;

    public bool ScenarioFilesUpdated => MutationProgress.ScenarioFilesUpdated;

    public bool PartialArtifactsMayRemain => MutationProgress.PartialArtifactsMayRemain;

    /// <summary>
    /// True while running and also after a terminal state, so a finished import still reports as
    /// started.
    /// </summary>
    public bool ExecutionStarted => Plan.ExecutionActive || Plan.ExecutionTerminal;

    internal Map? TargetMap => _targetMap;

    internal SpatialReference SpatialReference => _spatialReference.GetExactReference(Plan.SpatialReference);

    internal void BeginTargetMapCreation(Map? currentActiveMap)
    {
        // Any map that became active after approval aborts creation, so a second map is never
        // created alongside one the user did not approve.
        if (currentActiveMap is not null)
            throw new InvalidOperationException("An ArcGIS map appeared after approval and before the planned Twin Builder map creation began.");
        if (!Plan.BeginTargetMapCreation(out string reason))
            throw new InvalidOperationException(reason);
    }

    internal void CompleteTargetMapCreation(Map map)
    {
        ArgumentNullException.ThrowIfNull(map);
        // The map is stored before the plan records completion. If the plan rejects it, the field
        // is cleared so validation never treats an unconfirmed map as the created target.
        _targetMap = map;
        try
        {
            Plan.CompleteTargetMapCreation();
        }
        catch
        {
            _targetMap = null;
            throw;
        }
    }

    internal bool TryMarkImportLogRecorded()
    {
        // Only the first caller gets true, even under concurrent calls, so the import log is
        // written once.
        return Interlocked.CompareExchange(ref _importLogRecorded, 1, 0) == 0;
    }

    internal bool TryValidateAppendTarget(out IReadOnlyCollection<string> linkIds, out string reason)
    {
        linkIds = Array.Empty<string>();
        // Policies other than "append" have nothing to check; they succeed with no link ids and an
        // empty reason.
        if (!string.Equals(Plan.ExistingTwinPolicy, "append", StringComparison.Ordinal))
        {
            reason = string.Empty;
            return true;
        }

        if (Plan.IsWater)
        {
            if (_waterAppend is null)
            {
                reason = "The approved water append target is unavailable.";
                return false;
            }

            if (!_waterAppend.Validate(ModelService.GetInstance()?.ModelInfo, Plan.ModelGdbPath, out reason))
                return false;
            linkIds = _waterAppend.ApprovedLinkIds;
            return true;
        }

        if (_swmmAppend is null)
        {
            reason = "The approved sewer/storm append target is unavailable.";
            return false;
        }
        // The sewer/storm branch never supplies link ids, so linkIds stays empty here.
        return _swmmAppend.Validate(ModelService.GetInstance()?.SWMMModelInfo, Plan.ModelGdbPath, out reason);
    }

    internal bool TryValidateCurrent(bool allowPlannedMutations, out string reason)
    {
        reason = string.Empty;
        try
        {
            var project = ProjectService.GetInstance();
            AssetService? asset = AssetService.GetInstance();
            AssetRegInfo? registration = asset?.AssetRegInfo;
            string? projectFolder = project?.GetProjectFolder(true);
            // A blank active scenario is treated as "Base"; otherwise the name is trimmed before
            // lookup.
            string scenarioName = string.IsNullOrWhiteSpace(registration?.ActiveScenario)
                ? "Base"
                : registration!.ActiveScenario.Trim();
            Map? currentMap = MapView.Active?.Map;
            string? inpFolder = asset?.GetAssetDataPath(false);
            if (registration is null || project is null || asset is null || string.IsNullOrWhiteSpace(projectFolder) || string.IsNullOrWhiteSpace(inpFolder))
            {
                reason = "The active Twin Builder host state is unavailable.";
                return false;
            }
            projectFolder = Path.GetFullPath(projectFolder);
            string assetRoot = Path.GetFullPath(inpFolder);
            ScenarioInfo? scenario = asset.GetScenarioInfo(scenarioName);
            if (scenario is null)
            {
                reason = "The active Twin Builder scenario is unavailable.";
                return false;
            }
            string modelGdbPath = Path.Combine(projectFolder, "Model.gdb");
            Map? selectedMap = _targetMap;
            if (string.Equals(Plan.TargetMapMode, "existingActiveMap", StringComparison.Ordinal))
            {
                // Reference equality is required. A different map instance fails even if it has
                // the same name.
                if (selectedMap is null || !ReferenceEquals(currentMap, selectedMap))
                {
                    reason = "The active map is no longer the exact map approved for Twin Builder.";
                    return false;
                }
            }
            else
            {
                // The phase and the live map must agree. Absent passes only while no map is
                // active. Creating always fails. Created passes only while the exact created map
                // is active.
                bool noActiveMapAtApproval = currentMap is null && selectedMap is null;
                bool createdExactMap = selectedMap is not null && ReferenceEquals(currentMap, selectedMap);
                switch (Plan.TargetMapPhase)
                {
                    case TwinBuilderTargetMapPhase.Absent when noActiveMapAtApproval:
                        break;
                    case TwinBuilderTargetMapPhase.Creating:
                        reason = "The approved Twin Builder target map creation has not completed.";
                        return false;
                    case TwinBuilderTargetMapPhase.Created when createdExactMap:
                        break;
                    default:
                        reason = Plan.TargetMapPhase == TwinBuilderTargetMapPhase.Absent
                            ? "An ArcGIS map appeared after approval and before planned map creation."
                            : "The created Twin Builder target map is no longer the exact active map.";
                        return false;
                }
            }

            // The append target is re-checked unless planned mutations are allowed and the append
            // mutation has already started.
            bool validateDurableAppendTarget = string.Equals(
                Plan.ExistingTwinPolicy,
                "append",
                StringComparison.Ordinal)
                && (!allowPlannedMutations || !Plan.AppendTargetMutationStarted);
            if (validateDurableAppendTarget
                && !TryValidateAppendTarget(out _, out reason))
            {
                return false;
            }

            // Uses the live map's spatial reference in "activeMap" mode or after the target map
            // was created; otherwise it uses the exact approved reference. A live map without a
            // spatial reference fails the check.
            SpatialReference? spatialReference = currentMap is not null
                && (string.Equals(Plan.SpatialReferenceMode, "activeMap", StringComparison.Ordinal)
                    || Plan.TargetMapPhase == TwinBuilderTargetMapPhase.Created)
                ? currentMap.SpatialReference
                : _spatialReference.GetExactReference(Plan.SpatialReference);
            if (spatialReference is null)
            {
                reason = "The approved Twin Builder target map no longer has a spatial reference.";
                return false;
            }
            var preconditions = new TwinBuilderInpExecutionPreconditions
            {
                SelectedSourcePath = _request.SourcePath,
                ProjectKey = "project:" + TwinBuilderInpImportCommand.ShortHash(project.GetProjectKey() ?? projectFolder),
                ProjectFolder = projectFolder,
                Scenario = scenarioName,
                Domain = TwinBuilderProjectProfile.Resolve(registration.AssetCategory).Domain,
                SpatialReference = TwinBuilderInpImportCommand.CreateSpatialReferenceDescriptor(
                    _request.SpatialReferenceMode,
                    _request.SpatialReferenceSource,
                    spatialReference),
                TargetMapMode = Plan.TargetMapMode,
                TargetMapIdentity = Plan.TargetMapIdentity,
                ExistingTwinPolicy = Plan.ExistingTwinPolicy,
                ModelGdbPath = modelGdbPath,
                ModelOutputPath = Path.GetFullPath(asset.GetModelOutputPath(scenarioName, "", false)),
                ModelReportPath = Path.GetFullPath(asset.GetModelReportPath(scenarioName, false)),
                ModelRunPath = Path.GetFullPath(asset.GetModelRunPath(scenarioName, false)),
                BaseInpPath = Path.Combine(assetRoot, "Base.inp"),
                ScenarioInpPath = Path.GetFullPath(asset.GetModelPath(scenarioName, false)),
                AlternativeDestinations = TwinBuilderInpImportCommand.CaptureAlternativeDestinations(assetRoot, scenario, Plan.IsWater),
                AppendTargetIdentity = Plan.AppendTargetIdentity,
                AppendTargetFingerprint = Plan.AppendTargetFingerprint
            };
            // The plan compares every captured value with what was approved. allowPlannedMutations
            // is passed through so changes this import already made are accepted.
            return Plan.MatchesExecutionPreconditions(preconditions, out reason, allowPlannedMutations);
        }
        catch (Exception ex)
        {
            // Any exception becomes a false result carrying its message, so callers get a reason
            // instead of an exception.
            reason = ex.Message;
            return false;
        }
    }

    public void Dispose()
    {
        // Only the first Dispose does any work.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        // An active execution is marked completed, which may clean up the source. If no cleanup
        // was requested, or it failed, the plan cleans up its owned source directly.
        TwinBuilderInpSourceCleanupResult sourceCleanup = Plan.ExecutionActive
            ? Plan.MarkExecutionCompleted()
            : TwinBuilderInpSourceCleanupResult.NotRequested();
        if (!sourceCleanup.CleanupRequested || !sourceCleanup.Succeeded)
            Plan.CleanupOwnedSource();
    }
}

public sealed record TwinBuilderInpImportBeginResult(IReadOnlyList<string> Warnings);

internal sealed record TwinBuilderSpatialReferenceRoundTripProof(
    bool ExactRoundTrip,
    string CanonicalArcGisJson,
    string DefinitionSha256,
    int Wkid,
    int VcsWkid,
    string VcsWkt,
    string Unit,
    string VerticalUnit,
    string SafeSummary);

/// <summary>
/// Records how far mutation got, for reporting. Every mark also sets PartialArtifactsMayRemain, and
/// no flag is ever cleared.
/// </summary>
internal sealed class TwinBuilderInpMutationProgress
{
    internal bool TargetMapCreated { get; private set; }
    internal bool ModelGdbUpdated { get; private set; }
    internal bool ScenarioFilesUpdated { get; private set; }
    internal bool PartialArtifactsMayRemain { get; private set; }

    internal void MarkMutationMayHaveBegun()
    {
        PartialArtifactsMayRemain = true;
    }

    internal void MarkTargetMapCreated()
    {
        PartialArtifactsMayRemain = true;
        TargetMapCreated = true;
    }

    internal void MarkModelGdbUpdated()
    {
        PartialArtifactsMayRemain = true;
        ModelGdbUpdated = true;
    }

    internal void MarkScenarioFilesUpdated()
    {
        // Stage order is enforced: scenario files can be reported only after the Model.gdb stage.
        if (!ModelGdbUpdated)
            throw new InvalidOperationException("Scenario files cannot be reported as updated before the Model.gdb stage completes.");
        PartialArtifactsMayRemain = true;
        ScenarioFilesUpdated = true;
    }
}

public sealed class TwinBuilderInpImportExecutionResult
{
    public string Status { get; private init; } = string.Empty;

    public string Message { get; private init; } = string.Empty;

    public string LastProgressMessage { get; private init; } = string.Empty;

    public string Domain { get; private init; } = string.Empty;

    public string InpImplementation { get; private init; } = string.Empty;

    public string Scenario { get; private init; } = string.Empty;

    public string EffectivePolicy { get; private init; } = string.Empty;

    public int ResolvedWkid { get; private init; }

    public IReadOnlyDictionary<string, int> ModelCounts { get; private init; } = new Dictionary<string, int>();

    public bool TargetMapCreated { get; private init; }

    public bool ModelGdbUpdated { get; private init; }

    public bool ScenarioFilesUpdated { get; private init; }

    public bool PartialArtifactsMayRemain { get; private init; }

    /// <summary>
    /// Private, so results are built only through the Completed, Cancelled and Failed factories.
    /// </summary>
    private TwinBuilderInpImportExecutionResult()
    {
    }

    internal static TwinBuilderInpImportExecutionResult Completed(
        TwinBuilderInpPreparedImport prepared,
        IReadOnlyDictionary<string, int> counts,
        string progress)
    {
        // A completed import always reports Model.gdb and scenario files as updated and no partial
        // artifacts. Only TargetMapCreated comes from the recorded progress.
        return Create(prepared.Plan, "completed", "The digital twin was created.", progress, counts, prepared.MutationProgress.TargetMapCreated, true, true, false);
    }

    internal static TwinBuilderInpImportExecutionResult Cancelled(TwinBuilderInpPreparedImport prepared, string message, string progress)
    {
        return Cancelled(prepared.Plan, prepared.MutationProgress, message, progress);
    }

    internal static TwinBuilderInpImportExecutionResult Cancelled(
        TwinBuilderInpExecutionPlan plan,
        TwinBuilderInpMutationProgress mutationProgress,
        string message,
        string progress)
    {
        // Cancelled and failed results carry no counts, only the recorded progress flags.
        return Create(plan, "cancelled", message, progress, new Dictionary<string, int>(),
            mutationProgress.TargetMapCreated,
            mutationProgress.ModelGdbUpdated,
            mutationProgress.ScenarioFilesUpdated,
            mutationProgress.PartialArtifactsMayRemain);
    }

    internal static TwinBuilderInpImportExecutionResult Failed(TwinBuilderInpPreparedImport prepared, string message, string progress)
    {
        return Failed(prepared.Plan, prepared.MutationProgress, message, progress);
    }

    internal static TwinBuilderInpImportExecutionResult Failed(
        TwinBuilderInpExecutionPlan plan,
        TwinBuilderInpMutationProgress mutationProgress,
        string message,
        string progress)
    {
        return Create(plan, "failed", message, progress, new Dictionary<string, int>(),
            mutationProgress.TargetMapCreated,
            mutationProgress.ModelGdbUpdated,
            mutationProgress.ScenarioFilesUpdated,
            mutationProgress.PartialArtifactsMayRemain);
    }

    private static TwinBuilderInpImportExecutionResult Create(
        TwinBuilderInpExecutionPlan plan,
        string status,
        string message,
        string progress,
        IReadOnlyDictionary<string, int> counts,
        bool targetMapCreated,
        bool modelUpdated,
        bool scenarioUpdated,
        bool partial)
    {
        return new()
        {
            Status = status,
            Message = message,
            LastProgressMessage = progress,
            Domain = plan.Domain,
            InpImplementation = plan.IsWater ? "EPANET" : "EPA SWMM",
            Scenario = plan.Scenario,
            EffectivePolicy = !plan.ModelGdbExistedAtApproval
                ? "create"
                : plan.ExistingTwinPolicy,
            ResolvedWkid = plan.SpatialReferenceWkid,
            ModelCounts = counts,
            TargetMapCreated = targetMapCreated,
            ModelGdbUpdated = modelUpdated,
            ScenarioFilesUpdated = scenarioUpdated,
            PartialArtifactsMayRemain = partial
        };
    }
}

/// <summary>
/// Signals that a named input must be supplied before preparation can continue; InputName says
/// which one.
/// </summary>
public sealed class TwinBuilderInpInputRequiredException : InvalidOperationException
{
    public TwinBuilderInpInputRequiredException(string inputName, string message)
        : base(message)
    {
        InputName = inputName;
    }

    public string InputName { get; }
}

/// <summary>
/// The notice shown when the INP import is refused for want of a licence: the refusal's own
/// message, or a general one when it carries none.
/// </summary>
internal static class TwinBuilderInpCreateget
{
    internal static string GetLicenseExceptionMessage(System.ComponentModel.LicenseException exception) =>
        string.IsNullOrWhiteSpace(exception?.Message)
            ? "Twin Builder INP import requires an AquaTwin license."
            : exception!.Message;
}
