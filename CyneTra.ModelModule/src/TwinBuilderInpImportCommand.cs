/*
 * Imports an INP network file into the active Twin Builder project in stages that share one
 * approved plan. CaptureSourceAsync wraps the source file in a lease. Prepare takes that lease and
 * binds it to a TwinBuilderInpExecutionPlan, together with the host paths, target map, spatial
 * reference and append fingerprint it reads, and returns the result as a
 * TwinBuilderInpPreparedImport. BeginAsync and then CompleteAsync run on that prepared import in
 * that order. Each of them re-runs TryValidateCurrent against the live host before it writes
 * anything. Each write stage records its progress in a shared TwinBuilderInpMutationProgress, and
 * the Completed, Cancelled and Failed results are built from those flags.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core;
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
    /// <summary>
    /// The approval records this path as the selected source, and TryValidateCurrent passes it
    /// again as SelectedSourcePath so the plan can compare the two. The bytes that are actually
    /// imported are read back through the plan's GetApprovedSourcePath, not from this string.
    /// </summary>
    public string SourcePath { get; init; } = string.Empty;

    /// <summary>
    /// When this is blank, Prepare shows only the file name of SourcePath. For example, a source
    /// ending in \net.inp is displayed as net.inp.
    /// </summary>
    public string SourceDisplayPath { get; init; } = string.Empty;

    /// <summary>
    /// Must be set and supported, or Prepare throws. Prepare also rejects a profile whose Domain
    /// differs, by ordinal comparison, from the profile resolved from the active project's asset
    /// category. Its IsWater flag chooses the water or sewer/storm path for the whole import.
    /// </summary>
    public TwinBuilderProjectProfile ProjectProfile { get; init; } = null!;

    /// <summary>
    /// Becomes the plan's OwnerInteractionId. A blank value falls back to "twinBuilder".
    /// </summary>
    public string OwnerId { get; init; } = string.Empty;

    /// <summary>
    /// Passed into the spatial reference descriptor both at approval and at every validation. When
    /// the plan's mode is "activeMap", TryValidateCurrent reads the live map's spatial reference
    /// instead of the approved one.
    /// </summary>
    public string SpatialReferenceMode { get; init; } = "activeMap";

    /// <summary>
    /// Passed unchanged into the descriptor, exactly like the mode. Preparation and validation both
    /// read it from this same request, so they always receive the same value.
    /// </summary>
    public string SpatialReferenceSource { get; init; } = "activeMap";

    /// <summary>
    /// Required: a null value raises TwinBuilderInpInputRequiredException with the input name
    /// "spatialReference". The object is kept together with its descriptor, so the exact approved
    /// instance can later be applied to a newly created map and to Model.gdb.
    /// </summary>
    public SpatialReference SpatialReference { get; init; } = null!;

    /// <summary>
    /// When set, the import uses "existingActiveMap" mode, and validation then requires the active
    /// map to be this same instance.
    /// </summary>
    public Map? TargetMap { get; init; }

    /// <summary>
    /// Consulted only when TargetMap is null. True selects "createNewMap"; false makes Prepare
    /// throw an input-required error for "targetMap". Unlike the other members it has a public
    /// setter, and TwinBuilderInpPreparedImport.AllowCreateTargetMap reads its current value from
    /// the request.
    /// </summary>
    public bool AllowCreateTargetMap { get; set; }

    /// <summary>
    /// Prepare trims this value and treats a blank one as "unset". When Model.gdb already exists,
    /// only "overwrite" or "append" are accepted, and the comparison is case-sensitive, so "Append"
    /// is rejected while " append " passes after trimming.
    /// </summary>
    public string ExistingTwinPolicy { get; init; } = "unset";

    /// <summary>
    /// A blank value falls back to the existing map's Name, or to "Map" when a new map is going to
    /// be created.
    /// </summary>
    public string TargetMapName { get; init; } = string.Empty;

    /// <summary>
    /// Copied into the approval as given and checked again during validation. Prepare does not
    /// derive it from the map.
    /// </summary>
    public string TargetMapIdentity { get; init; } = string.Empty;
}

/// <summary>
/// Owns a source lease until TakeLease hands it off or Dispose releases it; at most one of the two
/// ever gets the lease.
/// </summary>
public sealed class TwinBuilderInpSourceCapture : IDisposable
{
    /// <summary>
    /// Null once the lease has been taken or released. From then on LengthBytes throws
    /// ObjectDisposedException.
    /// </summary>
    private ITwinBuilderInpSourceLease? _lease;

    /// <summary>
    /// Only code in this assembly can wrap a lease. CaptureSourceAsync does so after
    /// TwinBuilderInpSourceLease.Capture has run on the thread pool.
    /// </summary>
    internal TwinBuilderInpSourceCapture(ITwinBuilderInpSourceLease lease)
    {
        _lease = lease ?? throw new ArgumentNullException(nameof(lease));
    }

    /// <summary>
    /// Reads the size without taking ownership, so the length can be shown to the user before
    /// Prepare runs.
    /// </summary>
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
    /// <summary>
    /// Kept because validation and BeginLicensedAsync read the source path, the spatial reference
    /// mode and source, and the create-map flag from it again.
    /// </summary>
    private readonly TwinBuilderInpImportPreparationRequest _request;
    /// <summary>
    /// Pairs the approved SpatialReference with its descriptor. Whenever the approved reference is
    /// needed, GetExactReference is called with the plan's descriptor.
    /// </summary>
    private readonly TwinBuilderApprovedSpatialReference<SpatialReference> _spatialReference;
    /// <summary>
    /// Set only for the "append" policy and only for the plan's domain. Null means Prepare approved
    /// no append target of this kind.
    /// </summary>
    private readonly TwinBuilderAppendTargetApproval<WaterModelInfo>? _waterAppend;
    private readonly TwinBuilderAppendTargetApproval<SWMMModelInfo>? _swmmAppend;
    /// <summary>
    /// Starts as the request's map, or as null in create mode. CompleteTargetMapCreation sets it to
    /// the new map. Validation compares the live active map with it by reference.
    /// </summary>
    private Map? _targetMap;
    /// <summary>
    /// Holds 0 or 1 and is flipped with Interlocked.Exchange, so the body of Dispose runs at most
    /// once.
    /// </summary>
    private int _disposed;
    /// <summary>
    /// Stays 0 until the first TryMarkImportLogRecorded call changes it to 1.
    /// </summary>
    private int _importLogRecorded;

    /// <summary>
    /// Internal, so instances come only from Prepare. By the time this runs, Prepare has already
    /// built the plan and handed the source lease to it.
    /// </summary>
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

    /// <summary>
    /// Shared by BeginLicensedAsync and CompleteAsync and read by the result factories. Every flag
    /// starts out false.
    /// </summary>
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

    /// <summary>
    /// Returns the planned target map name in both modes. In create mode, BeginLicensedAsync uses
    /// it as the name of the new map.
    /// </summary>
    public string ActiveMapName => Plan.TargetMapName;

    public string ActiveMapIdentity => Plan.TargetMapIdentity;

    /// <summary>
    /// A snapshot of Prepare's Directory.Exists check on Model.gdb. It does not check the disk
    /// again.
    /// </summary>
    public bool ModelGdbExists => Plan.ModelGdbExistedAtApproval;

    /// <summary>
    /// With no Model.gdb at approval, the policy is reported as "create" whatever was chosen. The
    /// result factory repeats this rule, so keep the two in step.
    /// </summary>
    public string EffectivePolicy => !Plan.ModelGdbExistedAtApproval ? "create" : Plan.ExistingTwinPolicy;

    /// <summary>
    /// The mutation list Prepare built. For example, with policy "append", an existing Model.gdb
    /// and a map still to be created, it reads "Create map 'Map'", "Append to Model.gdb", then the
    /// Base.inp entry and the model data entry.
    /// </summary>
    public IReadOnlyList<string> SideEffects => Plan.ExpectedMutations;

    /// <summary>
    /// Prepare sets this to false in every approval it builds.
    /// </summary>
    public bool RollbackAvailable => Plan.RollbackAvailable;

    public string RollbackStatement => Plan.RollbackMessage;

    /// <summary>
    /// These four flags read the shared progress object, so they change as BeginLicensedAsync and
    /// CompleteAsync move forward.
    /// </summary>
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

    /// <summary>
    /// BeginLicensedAsync applies this object both to a newly created map and to the creation of
    /// Model.gdb.
    /// </summary>
    internal SpatialReference SpatialReference => _spatialReference.GetExactReference(Plan.SpatialReference);

    /// <summary>
    /// Must run before CompleteTargetMapCreation. BeginLicensedAsync calls it right before creating
    /// the map and passes whichever map is active at that moment.
    /// </summary>
    internal void BeginTargetMapCreation(Map? currentActiveMap)
    {
        // Any map that became active after approval aborts creation, so a second map is never
        // created alongside one the user did not approve.
        if (currentActiveMap is not null)
            throw new InvalidOperationException("An ArcGIS map appeared after approval and before the planned Twin Builder map creation began.");
        // This is the plan's own gate. If it refuses, its reason becomes the exception message.
        if (!Plan.BeginTargetMapCreation(out string reason))
            throw new InvalidOperationException(reason);
    }

    /// <summary>
    /// Called once the new map's pane exists. On success, TargetMap returns this map, and
    /// CreateModelFeatures and later validations use it.
    /// </summary>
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

    /// <summary>
    /// RecordImportStarted uses this, so one prepared import never logs its start twice.
    /// </summary>
    internal bool TryMarkImportLogRecorded()
    {
        // Only the first caller gets true, even under concurrent calls, so the import log is
        // written once.
        return Interlocked.CompareExchange(ref _importLogRecorded, 1, 0) == 0;
    }

    /// <summary>
    /// Checks the model currently open in ModelService against the approval taken in Prepare. It
    /// passes the current model info and the plan's Model.gdb path to the approval's Validate.
    /// </summary>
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

        // The domain comes from the plan, so a water plan never consults the sewer/storm approval,
        // and the reverse holds too.
        if (Plan.IsWater)
        {
            if (_waterAppend is null)
            {
                reason = "The approved water append target is unavailable.";
                return false;
            }

            // If ModelService.GetInstance() returns null, Validate receives a null model and
            // decides the outcome itself.
            if (!_waterAppend.Validate(ModelService.GetInstance()?.ModelInfo, Plan.ModelGdbPath, out reason))
                return false;
            // These are the link ids captured at approval from GetLinkList, not the current ones.
            // BeginLicensedAsync turns them into the set it passes to
            // ModelModule.ReadVertixSection.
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

    /// <summary>
    /// Re-reads the host the same way Prepare does and rebuilds the precondition values. Both
    /// methods must therefore derive every path identically, and a change to how Prepare computes a
    /// path needs the same change here. BeginLicensedAsync passes false; CompleteAsync passes true,
    /// because by then Model.gdb may already have been written.
    /// </summary>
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
            // The same availability test as in Prepare, except that here it returns false with a
            // reason instead of throwing.
            if (registration is null || project is null || asset is null || string.IsNullOrWhiteSpace(projectFolder) || string.IsNullOrWhiteSpace(inpFolder))
            {
                reason = "The active Twin Builder host state is unavailable.";
                return false;
            }
            // Both folders are normalised to full paths, so the rebuilt paths take the same form
            // Prepare recorded.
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
                    // Example: in create mode, with the phase still Absent, suppose the user has
                    // opened a map since approval. Then noActiveMapAtApproval is false, this
                    // default case runs, and the Absent message is returned.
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
            // If the append check fails, its reason replaces the empty reason set at the top of
            // the method.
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
            // ProjectKey and every path are derived exactly as Prepare derives them. The key is
            // "project:" followed by the 16-character ShortHash of the project key, or of the
            // project folder when the project key is null.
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

    /// <summary>
    /// Repeats the steps CompleteAsync runs in its finally block. A prepared import that started
    /// executing but never reached CompleteAsync therefore still has its execution marked completed
    /// and its source cleaned up.
    /// </summary>
    public void Dispose()
    {
        // Only the first Dispose does any work.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        // An active execution is marked completed, which may clean up the source. If no cleanup
        // was requested, or it failed, the plan cleans up its owned source directly.
        TwinBuilderInpSourceCleanupResult sourceCleanup = Plan.ExecutionActive
            ? Plan.MarkExecutionCompleted()
            : TwinBuilderInpSourceCleanupResult.NotRequested();
        // CleanupOwnedSource runs both when no cleanup was requested and after a requested cleanup
        // failed. That includes an import that never started.
        if (!sourceCleanup.CleanupRequested || !sourceCleanup.Succeeded)
            Plan.CleanupOwnedSource();
    }
}

/// <summary>
/// The INP import of Twin Builder, in its three steps: Prepare captures the approval (source bytes,
/// host state, spatial reference, target map and the files the import will write), BeginAsync
/// checks the licence and the approval again, opens the network and creates Model.gdb, and
/// CompleteAsync builds the model features and writes the scenario files.
/// </summary>
public sealed class TwinBuilderInpImportCommand
{
    /// <summary>
    /// The capture runs on the thread pool. The token only keeps the work from starting if it is
    /// cancelled first. The returned capture owns the lease until Prepare takes it or the caller
    /// disposes the capture.
    /// </summary>
    public Task<TwinBuilderInpSourceCapture> CaptureSourceAsync(string sourcePath, CancellationToken cancellationToken = default) =>
        Task.Run(() => new TwinBuilderInpSourceCapture(TwinBuilderInpSourceLease.Capture(sourcePath)), cancellationToken);

    /// <summary>
    /// Takes the lease out of the capture immediately, so disposing the capture afterwards releases
    /// nothing. If preparation throws, the lease is released here instead.
    /// </summary>
    public TwinBuilderInpPreparedImport Prepare(TwinBuilderInpImportPreparationRequest request, TwinBuilderInpSourceCapture capture)
    {
        ArgumentNullException.ThrowIfNull(capture);
        ITwinBuilderInpSourceLease lease = capture.TakeLease();
        try
        {
            return Prepare(request, lease);
        }
        catch
        {
            // The internal overload leaves the lease with its caller when it fails, so this catch
            // is where a failed preparation gives up the lease.
            lease.Release();
            throw;
        }
    }

    /// <summary>
    /// A failure leaves the lease with the caller, as TwinBuilderInpExecutionPlan.Create does.
    /// </summary>
    internal TwinBuilderInpPreparedImport Prepare(TwinBuilderInpImportPreparationRequest request, ITwinBuilderInpSourceLease lease)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(lease);
        if (request.ProjectProfile is null || !request.ProjectProfile.IsSupported)
            throw new InvalidOperationException("Twin Builder INP import supports water, sewer and storm projects only.");
        if (request.SpatialReference is null)
            throw new TwinBuilderInpInputRequiredException("spatialReference", "Choose the spatial reference of the INP network.");

        var project = ProjectService.GetInstance();
        AssetService? asset = AssetService.GetInstance();
        AssetRegInfo? registration = asset?.AssetRegInfo;
        string? projectFolder = project?.GetProjectFolder(true);
        string? inpFolder = asset?.GetAssetDataPath(false);
        if (registration is null || project is null || asset is null || string.IsNullOrWhiteSpace(projectFolder) || string.IsNullOrWhiteSpace(inpFolder))
            throw new InvalidOperationException("The active Twin Builder host state is unavailable.");
        // The request's profile must match the profile resolved from the active project's asset
        // category, compared by ordinal Domain.
        TwinBuilderProjectProfile hostProfile = TwinBuilderProjectProfile.Resolve(registration.AssetCategory);
        if (!string.Equals(hostProfile.Domain, request.ProjectProfile.Domain, StringComparison.Ordinal))
            throw new InvalidOperationException("The Twin Builder project profile does not match the active project.");

        projectFolder = Path.GetFullPath(projectFolder);
        string assetRoot = Path.GetFullPath(inpFolder);
        // A blank active scenario means "Base", the same rule validation uses.
        string scenarioName = string.IsNullOrWhiteSpace(registration.ActiveScenario) ? "Base" : registration.ActiveScenario.Trim();
        ScenarioInfo scenario = asset.GetScenarioInfo(scenarioName)
            ?? throw new InvalidOperationException("The active Twin Builder scenario is unavailable.");
        string modelGdbPath = Path.Combine(projectFolder, "Model.gdb");
        // Checked once at approval. The result decides whether a policy is required and how the
        // Model.gdb mutation is worded.
        bool modelGdbExists = Directory.Exists(modelGdbPath);
        // For example, " append " becomes "append", and null or whitespace becomes "unset".
        // "unset" passes only when Model.gdb does not exist yet.
        string policy = string.IsNullOrWhiteSpace(request.ExistingTwinPolicy) ? "unset" : request.ExistingTwinPolicy.Trim();
        if (modelGdbExists && policy is not ("overwrite" or "append"))
            throw new TwinBuilderInpInputRequiredException("existingTwinPolicy", "An existing digital twin GeoDatabase was found. Choose overwrite or append.");

        string targetMapMode;
        string targetMapName;
        // An explicit TargetMap takes precedence over AllowCreateTargetMap.
        if (request.TargetMap is not null)
        {
            targetMapMode = "existingActiveMap";
            targetMapName = string.IsNullOrWhiteSpace(request.TargetMapName) ? request.TargetMap.Name : request.TargetMapName;
        }
        else if (request.AllowCreateTargetMap)
        {
            targetMapMode = "createNewMap";
            targetMapName = string.IsNullOrWhiteSpace(request.TargetMapName) ? "Map" : request.TargetMapName;
        }
        else
        {
            throw new TwinBuilderInpInputRequiredException("targetMap", "Open a map, or allow Twin Builder to create one.");
        }

        TwinBuilderSpatialReferenceDescriptor descriptor = CreateSpatialReferenceDescriptor(
            request.SpatialReferenceMode, request.SpatialReferenceSource, request.SpatialReference);
        // Base.inp always sits in the asset data folder. The scenario network may resolve to the
        // same file, which both AddFileTarget and CompleteAsync handle.
        string baseInpPath = Path.Combine(assetRoot, "Base.inp");
        string scenarioInpPath = Path.GetFullPath(asset.GetModelPath(scenarioName, false));
        string modelRunPath = Path.GetFullPath(asset.GetModelRunPath(scenarioName, false));
        // Captured now and stored in the approval. Validation captures them again and the plan
        // compares the two lists.
        IReadOnlyList<TwinBuilderAlternativeDestination> alternatives = CaptureAlternativeDestinations(assetRoot, scenario, request.ProjectProfile.IsWater);

        // Model.gdb is rebuilt by the import, so it is not tracked after its own stage; the files
        // written later are.
        var targets = new List<TwinBuilderTargetPrecondition>
        {
            TwinBuilderTargetPrecondition.CaptureDirectory("modelGdb", "Model geodatabase", modelGdbPath, "Model.gdb", true, false),
            TwinBuilderTargetPrecondition.CaptureFile("baseInp", "Base network", baseInpPath, "Base.inp", true)
        };
        // Skips a path whose full form already matches an existing target's Path, ignoring case,
        // so each file is tracked only once, under the first id given to it. For example, if the
        // scenario network resolves to Base.inp, no "scenarioInp" target is added.
        void AddFileTarget(string id, string role, string path)
        {
            if (targets.Any(target => string.Equals(target.Path, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))) return;
            targets.Add(TwinBuilderTargetPrecondition.CaptureFile(id, role, path, Path.GetFileName(path), true));
        }
        AddFileTarget("scenarioInp", "Scenario network", scenarioInpPath);
        AddFileTarget("modelRun", "Scenario model data", modelRunPath);
        foreach (TwinBuilderAlternativeDestination alternative in alternatives)
            AddFileTarget("alternative" + alternative.AlternativeType.ToString(System.Globalization.CultureInfo.InvariantCulture), "Alternative data", alternative.Path);

        TwinBuilderAppendTargetApproval<WaterModelInfo>? waterAppend = null;
        TwinBuilderAppendTargetApproval<SWMMModelInfo>? swmmAppend = null;
        string appendIdentity = string.Empty, appendFingerprint = string.Empty;
        // Only the "append" policy captures a model approval. For every other policy the identity
        // and fingerprint stay empty.
        if (string.Equals(policy, "append", StringComparison.Ordinal))
        {
            if (request.ProjectProfile.IsWater)
            {
                WaterModelInfo model = ModelService.GetInstance()?.ModelInfo
                    ?? throw new InvalidOperationException("No water model is open to append to.");
                // The water approval also keeps the current link ids. Its fingerprint is
                // WaterFingerprint computed over that same link list.
                waterAppend = new TwinBuilderAppendTargetApproval<WaterModelInfo>(model, modelGdbPath, WaterFingerprint, model.GetLinkList());
                appendIdentity = waterAppend.ModelIdentity;
                appendFingerprint = waterAppend.ApprovedFingerprint;
            }
            else
            {
                SWMMModelInfo model = ModelService.GetInstance()?.SWMMModelInfo
                    ?? throw new InvalidOperationException("No sewer/storm model is open to append to.");
                // The sewer/storm approval keeps no link list, and its fingerprint covers conduit
                // asset ids only.
                swmmAppend = new TwinBuilderAppendTargetApproval<SWMMModelInfo>(model, modelGdbPath, SwmmFingerprint);
                appendIdentity = swmmAppend.ModelIdentity;
                appendFingerprint = swmmAppend.ApprovedFingerprint;
            }
        }

        // The wording reflects the state at approval: without Model.gdb it reads "Create
        // Model.gdb"; otherwise "Append to" for append and "Overwrite" for overwrite.
        var mutations = new List<string>
        {
            (modelGdbExists ? (policy == "append" ? "Append to" : "Overwrite") : "Create") + " Model.gdb",
            "Write Base.inp and the scenario network files",
            "Save the scenario model data"
        };
        // The new map is listed first because BeginLicensedAsync creates it before Model.gdb.
        if (targetMapMode == "createNewMap") mutations.Insert(0, "Create map '" + targetMapName + "'");
        var approval = new TwinBuilderInpExecutionPlanApproval
        {
            SourcePath = request.SourcePath,
            SourceDisplayPath = string.IsNullOrWhiteSpace(request.SourceDisplayPath) ? Path.GetFileName(request.SourcePath) : request.SourceDisplayPath,
            OwnerInteractionId = string.IsNullOrWhiteSpace(request.OwnerId) ? "twinBuilder" : request.OwnerId,
            ProjectKey = "project:" + ShortHash(project.GetProjectKey() ?? projectFolder),
            ProjectName = Path.GetFileName(projectFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
            ProjectFolder = projectFolder,
            Scenario = scenarioName,
            Domain = request.ProjectProfile.Domain,
            IsWater = request.ProjectProfile.IsWater,
            SpatialReference = descriptor,
            TargetMapMode = targetMapMode,
            TargetMapName = targetMapName,
            TargetMapIdentity = request.TargetMapIdentity,
            ExistingTwinPolicy = policy,
            ModelGdbPath = modelGdbPath,
            ModelOutputPath = Path.GetFullPath(asset.GetModelOutputPath(scenarioName, "", false)),
            ModelReportPath = Path.GetFullPath(asset.GetModelReportPath(scenarioName, false)),
            ModelRunPath = modelRunPath,
            BaseInpPath = baseInpPath,
            ScenarioInpPath = scenarioInpPath,
            AlternativeDestinations = alternatives,
            TargetPreconditions = targets,
            AppendTargetIdentity = appendIdentity,
            AppendTargetFingerprint = appendFingerprint,
            ExpectedMutations = mutations,
            ExpectedArtifacts = targets.Select(target => target.DisplayPath).ToArray(),
            RollbackAvailable = false,
            RollbackMessage = "The import writes Model.gdb and the scenario files in place; restore them from a backup to undo it."
        };
        // Create receives the lease. If it throws, the public overload of Prepare releases the
        // lease.
        TwinBuilderInpExecutionPlan plan = TwinBuilderInpExecutionPlan.Create(approval, lease);
        return new TwinBuilderInpPreparedImport(plan, request,
            new TwinBuilderApprovedSpatialReference<SpatialReference>(request.SpatialReference, descriptor),
            request.TargetMap, asset, registration, scenario, waterAppend, swmmAppend);
    }

    /// <summary>
    /// Checks the licence and the approval, then opens the INP network in the model service, creates
    /// the target map when the plan says so and creates Model.gdb. Throws LicenseException when the
    /// project's licence does not cover the import.
    /// </summary>
    public async Task<TwinBuilderInpImportBeginResult> BeginAsync(TwinBuilderInpPreparedImport prepared, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(prepared);
        // The profile is resolved from the host registration captured at preparation, not from the
        // request.
        TwinBuilderProjectProfile profile = TwinBuilderProjectProfile.Resolve(prepared.Registration.AssetCategory);
        // Both licence flags are read live at this moment and passed to the profile's
        // IsLicenseEligible, which decides the outcome.
        if (!profile.IsLicenseEligible(AssetModule.AssetModule.IsWaterLicenseEligible(), AssetModule.AssetModule.IsSewerLicenseEligible()))
            throw new System.ComponentModel.LicenseException(typeof(TwinBuilderInpImportCommand));
        return await BeginLicensedAsync(prepared, cancellationToken);
    }

    /// <summary>The part of BeginAsync that runs once the licence check has passed.</summary>
    internal async Task<TwinBuilderInpImportBeginResult> BeginLicensedAsync(TwinBuilderInpPreparedImport prepared, CancellationToken cancellationToken)
    {
        // Cancellation is checked only here, before any mutation. The map creation and Model.gdb
        // steps below are not given the token.
        cancellationToken.ThrowIfCancellationRequested();
        // Passing false means no planned mutation is accepted yet, so the append target is always
        // re-checked at this point.
        if (!prepared.TryValidateCurrent(false, out string reason))
            throw new InvalidOperationException(reason);

        var warnings = new List<string>();
        // From here on the plan counts as executing, so CompleteAsync or Dispose has to end it.
        // Partial artifacts are reported from this point on, even if the very next step throws.
        prepared.Plan.MarkExecutionStarted();
        prepared.MutationProgress.MarkMutationMayHaveBegun();
        // Model.gdb is the first target opened for mutation. CompleteAsync closes it with
        // CompleteTargetMutation once the features are built.
        if (!prepared.Plan.BeginTargetMutation(prepared.Plan.ModelGdbPath, out reason))
            throw new InvalidOperationException(reason);
        bool append = string.Equals(prepared.Plan.ExistingTwinPolicy, "append", StringComparison.Ordinal);
        HashSet<string>? existingLinks = null;
        if (append)
        {
            // Re-checked immediately before the append is marked as started, because after
            // MarkAppendTargetMutationStarted a call to TryValidateCurrent(true, ...) no longer
            // checks the append target.
            if (!prepared.TryValidateAppendTarget(out IReadOnlyCollection<string> linkIds, out reason))
                throw new InvalidOperationException(reason);
            prepared.Plan.MarkAppendTargetMutationStarted();
            // Only water uses the approved link ids. For sewer/storm, existingLinks stays null.
            if (prepared.Plan.IsWater) existingLinks = new HashSet<string>(linkIds);
        }

        string sourcePath = prepared.Plan.GetApprovedSourcePath();
        string errorMessage = "";
        // A true result can still leave a message in errorMessage. That message becomes a warning
        // rather than a failure.
        if (!ModelService.GetInstance().OpenInpFile(prepared.Plan.IsWater, append, sourcePath, prepared.Plan.ModelOutputPath, ref errorMessage))
            throw new InvalidOperationException("Could not open the inp file '" + prepared.SourceDisplayPath + "'. " + errorMessage);
        if (!string.IsNullOrEmpty(errorMessage)) warnings.Add(errorMessage);
        // Water only. The section is read from the approved source, with the approved link ids
        // when appending and with null otherwise.
        if (prepared.Plan.IsWater) ModelModule.ReadVertixSection(sourcePath, existingLinks);

        SpatialReference spatialReference = prepared.SpatialReference;
        Map? map = prepared.TargetMap;
        if (string.Equals(prepared.Plan.TargetMapMode, "createNewMap", StringComparison.Ordinal))
        {
            prepared.BeginTargetMapCreation(MapView.Active?.Map);
            // The map is created on the ArcGIS queued worker and given the approved spatial
            // reference before its pane is opened.
            map = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                Map created = MapFactory.Instance.CreateMap(prepared.ActiveMapName, ArcGIS.Core.CIM.MapType.Map, ArcGIS.Core.CIM.MapViewingMode.Map, Basemap.ProjectDefault);
                created.SetSpatialReference(spatialReference);
                return created;
            });
            await ArcGIS.Desktop.Framework.FrameworkApplication.Panes.CreateMapPaneAsync(map);
            // Recorded only after the pane exists, so if pane creation throws, TargetMap stays
            // unset and MarkTargetMapCreated is never reached.
            prepared.CompleteTargetMapCreation(map);
            prepared.MutationProgress.MarkTargetMapCreated();
        }
        // Model.gdb is created with the approved spatial reference, against either the existing
        // map or the newly created one.
        if (!await ModelModule.CreateNewDatabaseAsync(spatialReference, map, true, true))
            throw new InvalidOperationException("Could not create the digital twin GeoDatabase '" + prepared.Plan.ModelGdbPath + "'.");
        // The warnings hold the non-fatal message from opening the file, if there was one.
        return new TwinBuilderInpImportBeginResult(warnings);
    }

    /// <summary>
    /// Writes the import log once, after the progress operation has started.
    /// </summary>
    public void RecordImportStarted(TwinBuilderInpPreparedImport prepared)
    {
        ArgumentNullException.ThrowIfNull(prepared);
        // Only the first call for a given prepared import writes the log entry; later calls do
        // nothing.
        if (prepared.TryMarkImportLogRecorded())
            Logger.AddLog(LogArea.Model, LogAction.Import, "INP File", "", "Import inp file " + prepared.SourceDisplayPath);
    }

    /// <summary>
    /// Builds the model features into Model.gdb, then writes Base.inp, the scenario network and its
    /// model data, and ends the plan's execution. Runs on the progress worker.
    /// </summary>
    public async Task<TwinBuilderInpImportExecutionResult> CompleteAsync(
        TwinBuilderInpPreparedImport prepared,
        ProgressStatusInfo progress,
        Action? fillSummary,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(prepared);
        TwinBuilderInpExecutionPlan plan = prepared.Plan;
        // Reads the latest progress message, so every result reports how far the worker got.
        string Progress() => progress?.Message ?? string.Empty;
        // Any one of three signals counts as a cancel: the token, the progress flag, or a pending
        // cancellation on the worker.
        bool Cancelled() => cancellationToken.IsCancellationRequested || progress?.Canceled == true || progress?.Worker?.CancellationPending == true;
        try
        {
            // Passing true lets the plan accept the Model.gdb and append changes
            // BeginLicensedAsync may already have made.
            if (!prepared.TryValidateCurrent(true, out string reason))
                return TwinBuilderInpImportExecutionResult.Failed(prepared, reason, Progress());
            if (!await ModelModule.CreateModelFeatures(prepared.TargetMap, true, false, progress, -1))
            {
                // A false result is classed as cancelled only if a cancel request is visible at
                // that moment; otherwise it is a failure.
                return Cancelled()
                    ? TwinBuilderInpImportExecutionResult.Cancelled(prepared, "The digital twin creation was cancelled.", Progress())
                    : TwinBuilderInpImportExecutionResult.Failed(prepared, "The model features could not be created in Model.gdb.", Progress());
            }
            plan.CompleteTargetMutation(plan.ModelGdbPath);
            prepared.MutationProgress.MarkModelGdbUpdated();
            // Cancellation is checked one last time before the scenario files are written. After
            // this point the copies and the save run to the end.
            if (Cancelled())
                return TwinBuilderInpImportExecutionResult.Cancelled(prepared, "The digital twin creation was cancelled.", Progress());

            var filePaths = new List<string> { plan.BaseInpPath, plan.ScenarioInpPath, plan.ModelRunPath };
            filePaths.AddRange(plan.ApprovedAlternativeDestinations.Select(destination => destination.Path));
            // All file targets are opened for mutation together before any of them is written.
            if (!plan.BeginTargetMutations(filePaths, out reason))
                return TwinBuilderInpImportExecutionResult.Failed(prepared, reason, Progress());
            string sourcePath = plan.GetApprovedSourcePath();
            // The approved source is copied to Base.inp, overwriting it. The scenario copy is
            // skipped when the two paths match ignoring case.
            File.Copy(sourcePath, plan.BaseInpPath, true);
            if (!string.Equals(plan.ScenarioInpPath, plan.BaseInpPath, StringComparison.OrdinalIgnoreCase))
                File.Copy(sourcePath, plan.ScenarioInpPath, true);
            // ToDictionary throws on a repeated type. CaptureAlternativeDestinations adds each
            // type at most once, replacing any existing demand entry.
            IReadOnlyDictionary<int, string> alternativeFiles = plan.ApprovedAlternativeDestinations
                .ToDictionary(destination => destination.AlternativeType, destination => destination.Path);
            ModelService modelService = ModelService.GetInstance();
            bool saved;
            IReadOnlyDictionary<string, int> counts;
            if (plan.IsWater)
            {
                WaterModelInfo model = modelService.ModelInfo;
                // The plan's Wkid is written into the model before its data is saved to the
                // approved files.
                model.WKid = plan.SpatialReferenceWkid;
                saved = prepared.Asset.SaveScenarioDataToApprovedTargets(prepared.Scenario, model, plan.ModelRunPath, alternativeFiles);
                // A null collection counts as 0.
                counts = new Dictionary<string, int>
                {
                    ["junctions"] = model.Junctions?.Count() ?? 0,
                    ["reservoirs"] = model.Reservoirs?.Count() ?? 0,
                    ["tanks"] = model.Tanks?.Count() ?? 0,
                    ["pipes"] = model.Pipes?.Count() ?? 0,
                    ["pumps"] = model.Pumps?.Count() ?? 0,
                    ["valves"] = model.Valves?.Count() ?? 0
                };
            }
            else
            {
                SWMMModelInfo model = modelService.SWMMModelInfo;
                model.WKid = plan.SpatialReferenceWkid;
                saved = prepared.Asset.SaveScenarioDataToApprovedTargets(prepared.Scenario, model, plan.ModelRunPath, alternativeFiles);
                counts = new Dictionary<string, int>
                {
                    ["junctions"] = model.Junctions?.Count() ?? 0,
                    ["outfalls"] = model.Outfalls?.Count() ?? 0,
                    ["storages"] = model.Storages?.Count() ?? 0,
                    ["conduits"] = model.Conduits?.Count() ?? 0,
                    ["pumps"] = model.Pumps?.Count() ?? 0,
                    ["subcatchments"] = model.Subcatchments?.Count() ?? 0
                };
            }
            // A failed save returns before ModelPath is changed and before the file targets are
            // completed. The result then shows ModelGdbUpdated true and ScenarioFilesUpdated
            // false.
            if (!saved)
                return TwinBuilderInpImportExecutionResult.Failed(prepared, "The scenario model data could not be saved.", Progress());
            // From now on the registration points at Base.inp as its model path.
            prepared.Registration.ModelPath = "Base.inp";
            // File completion is recorded only after the save has succeeded.
            // MarkScenarioFilesUpdated would throw if the Model.gdb stage had not been marked
            // first.
            foreach (string path in filePaths) plan.CompleteTargetMutationIfActive(path);
            prepared.MutationProgress.MarkScenarioFilesUpdated();
            // fillSummary runs after every flag is set and before the completed result is built.
            fillSummary?.Invoke();
            return TwinBuilderInpImportExecutionResult.Completed(prepared, counts, Progress());
        }
        catch (Exception ex)
        {
            // Exceptions, including those from File.Copy and the save, become a failed result that
            // carries the progress flags reached so far.
            return TwinBuilderInpImportExecutionResult.Failed(prepared, "The digital twin creation failed. " + ex.Message, Progress());
        }
        finally
        {
            // Runs on every return and every exception, so execution ends even when the first
            // validation fails.
            TwinBuilderInpSourceCleanupResult cleanup = plan.MarkExecutionCompleted();
            if (!cleanup.CleanupRequested || !cleanup.Succeeded) plan.CleanupOwnedSource();
        }
    }

    /// <summary>
    /// Takes the SHA-256 of the UTF-8 bytes and keeps the first 16 hex characters in lower case,
    /// which is 64 bits. A null input is hashed as the empty string.
    /// </summary>
    internal static string ShortHash(string value) =>
        Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty)))
            .Substring(0, 16).ToLowerInvariant();

    /// <summary>
    /// The vertical unit is always passed as empty, and the unit name falls back to empty when the
    /// reference has no Unit. The reference's JSON form goes into the descriptor as well.
    /// </summary>
    internal static TwinBuilderSpatialReferenceDescriptor CreateSpatialReferenceDescriptor(string mode, string source, SpatialReference spatialReference)
    {
        ArgumentNullException.ThrowIfNull(spatialReference);
        return TwinBuilderSpatialReferenceDescriptor.Create(
            mode, source, spatialReference.Name, spatialReference.Wkid, spatialReference.Unit?.Name ?? string.Empty,
            spatialReference.VcsWkid, string.Empty, spatialReference.ToJson());
    }

    /// <summary>
    /// The alternative files the scenario's model data is saved to, in alternative-type order.
    /// </summary>
    internal static IReadOnlyList<TwinBuilderAlternativeDestination> CaptureAlternativeDestinations(string assetRoot, ScenarioInfo scenario, bool isWater)
    {
        var destinations = new List<TwinBuilderAlternativeDestination>();
        AssetService asset = AssetService.GetInstance();
        // Returns an empty list when there is no scenario, no alternative info or no AssetService.
        if (scenario?.AlternativeInfo is null || asset is null) return destinations;
        int first = isWater ? (int)WaterAlternativeType.Junction : (int)SewerAlternativeType.Junction;
        int last = isWater ? (int)WaterAlternativeType.Status : (int)SewerAlternativeType.Run;
        // The loop also stops at the array length, so a short AlternativeInfo array simply yields
        // fewer entries.
        for (int type = first; type <= last && type < scenario.AlternativeInfo.Length; type++)
        {
            string name = scenario.AlternativeInfo[type]?.Name;
            // An alternative without a name gets no destination file.
            if (!string.IsNullOrWhiteSpace(name))
                destinations.Add(new TwinBuilderAlternativeDestination(type, Path.GetFullPath(asset.GetAlternativeFile(type, name))));
        }
        // With an applied demand set, the demand entry is replaced by one pointing at the demand
        // set's file and is moved to the end of the list. For example, a list of four types with
        // demand second comes back with demand fourth.
        if (scenario.ApplyDemand && !string.IsNullOrWhiteSpace(scenario.DemandSetID))
        {
            int demandType = isWater ? (int)WaterAlternativeType.Demand : (int)SewerAlternativeType.Demand;
            destinations.RemoveAll(destination => destination.AlternativeType == demandType);
            destinations.Add(new TwinBuilderAlternativeDestination(demandType, Path.GetFullPath(asset.GetAlternativeFile(demandType, scenario.DemandSetID))));
        }
        return destinations;
    }

    /// <summary>
    /// Sorting the ids ordinally makes the fingerprint independent of link order, so the same ids
    /// always give the same hash.
    /// </summary>
    private static string WaterFingerprint(WaterModelInfo model) =>
        ShortHash(string.Join("|", model.GetLinkList().OrderBy(id => id, StringComparer.Ordinal)));

    /// <summary>
    /// A null Conduits collection hashes the same as an empty one.
    /// </summary>
    private static string SwmmFingerprint(SWMMModelInfo model) =>
        ShortHash(string.Join("|", (model.Conduits ?? Enumerable.Empty<CyneTra.Core.SWMM.Conduit>()).Select(conduit => conduit.AssetId).OrderBy(id => id, StringComparer.Ordinal)));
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

    /// <summary>
    /// BeginLicensedAsync calls this right after the plan is marked started, before any write
    /// happens.
    /// </summary>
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
    /// <summary>
    /// The factories only ever pass "completed", "cancelled" or "failed".
    /// </summary>
    public string Status { get; private init; } = string.Empty;

    public string Message { get; private init; } = string.Empty;

    public string LastProgressMessage { get; private init; } = string.Empty;

    public string Domain { get; private init; } = string.Empty;

    public string InpImplementation { get; private init; } = string.Empty;

    public string Scenario { get; private init; } = string.Empty;

    public string EffectivePolicy { get; private init; } = string.Empty;

    /// <summary>
    /// Always the plan's Wkid, whatever the status.
    /// </summary>
    public int ResolvedWkid { get; private init; }

    /// <summary>
    /// Empty unless the status is completed. The keys differ by domain, for example "reservoirs"
    /// for water and "outfalls" for sewer/storm.
    /// </summary>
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

    /// <summary>
    /// This overload and the matching Failed overload need only the plan and the progress object,
    /// so a caller without a prepared import can build the same result.
    /// </summary>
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
    /// <summary>
    /// In this file, InputName is one of "spatialReference", "existingTwinPolicy" or "targetMap".
    /// </summary>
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
    /// <summary>
    /// A null exception also gets the general message.
    /// </summary>
    internal static string GetLicenseExceptionMessage(System.ComponentModel.LicenseException exception) =>
        string.IsNullOrWhiteSpace(exception?.Message)
            ? "Twin Builder INP import requires an AquaTwin license."
            : exception!.Message;
}
