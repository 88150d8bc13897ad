/*
 * Answers readiness, lists scenario names, and previews and runs scenario create, delete, Twin Set
 * assignment and activation against the host's scenario catalog. Preview turns a request into a
 * prepared plan that records the snapshot's project key and context version plus a digest of the
 * catalog and a digest of the target's files or assignment. Run resolves the same request again
 * against the current catalog, and any difference in those four values makes the approved plan
 * stale. Catalog access goes through the Scenario Manager operation host when the resolver finds
 * one, or straight to the AssetService catalog when none is found; an ambiguous resolution raises
 * an error. Listing, activation and activation previews run on the WPF dispatcher, and create,
 * delete and assign outcomes, including partial ones, are reported without rollback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Windows;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Domain.Model;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// One instance serves both the scenario list read and the scenario actions, and both paths share
/// the same snapshot capture and catalog-access helpers.
/// </summary>
internal sealed class ArcGisScenarioActionRunner : IScenarioActionRunner, IScenarioReadAdapter
{
    /// <summary>
    /// Captured again on every call rather than cached, so each availability check, preview and run
    /// sees the host state at that moment.
    /// </summary>
    private readonly LiveArcGisTwinSetsCatalogHostContext _context;
    private readonly ScenarioService _service;
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;

    /// <summary>
    /// The parameterless form labels its host context "Scenario actions" and uses the shared
    /// surface resolver.
    /// </summary>
    internal ArcGisScenarioActionRunner() : this(new LiveArcGisTwinSetsCatalogHostContext("Scenario actions"), new ScenarioService(), ArcGisMcpVisibleSurfaceResolver.Shared) { }

    internal ArcGisScenarioActionRunner(LiveArcGisTwinSetsCatalogHostContext context, ScenarioService service)
        : this(context, service, ArcGisMcpVisibleSurfaceResolver.Shared) { }

    internal ArcGisScenarioActionRunner(
        LiveArcGisTwinSetsCatalogHostContext context,
        ScenarioService service,
        ArcGisMcpVisibleSurfaceResolver surfaceResolver)
    {
        // All three dependencies are required, so a missing one fails at construction and not on
        // first use.
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
    }

    public CapabilityAvailability GetAvailability(string capabilityId)
    {
        // Capability ids outside ScenarioActionIds are rejected before any host state is captured.
        if (!ScenarioActionIds.Contains(capabilityId))
            return CapabilityAvailability.Unavailable("Unknown Scenario action capability.");
        try
        {
            var baseAvailability = _context.Capture().Availability;
            // Only activation needs the native Data Explorer; every other id, and any unavailable
            // base state, returns the base availability unchanged.
            if (!baseAvailability.IsAvailable || capabilityId != "model.scenario.activate")
                return baseAvailability;

            // Preserve native Data Explorer lifecycle: never materialize the dialog
            // merely to answer readiness. An existing instance is all that is needed.
            return IsNativeDataExplorerAvailable()
                ? baseAvailability
                : CapabilityAvailability.Unavailable("Native Data Explorer is unavailable.");
        }
        catch
        {
            // Any exception while capturing or probing becomes Unavailable, so a readiness query
            // never throws.
            return CapabilityAvailability.Unavailable("Scenario action readiness could not be evaluated from the current host state.");
        }
    }

    /// <summary>
    /// Appends the Data Explorer presence to the context version, e.g.
    /// "&lt;version&gt;|dataExplorer:False", so the version string changes when the Data Explorer
    /// appears or is disposed even while the context version stays the same.
    /// </summary>
    public string GetAvailabilityVersion()
        => _context.Capture().Version + "|dataExplorer:" + IsNativeDataExplorerAvailable();

    private static bool IsNativeDataExplorerAvailable()
    {
        // Reads the existing instance only; nothing here creates the dialog, and a disposed
        // instance counts as absent.
        var native = DocWinData.ExistingInstance;
        return native is not null && !native.IsDisposed;
    }

    /// <summary>
    /// Reports the context availability alone, without the Data Explorer check that the
    /// per-capability overload applies to activation.
    /// </summary>
    public CapabilityAvailability GetAvailability() => _context.Capture().Availability;

    public ReadResult Read(CancellationToken cancellationToken)
    {
        // Built before the try block so that both the success result and the NotReady result carry
        // the same provenance.
        var provenance = new ReadProvenance
        {
            CapabilityId = "model.scenario.list",
            Source = "nativeScenarioCatalog",
            Handler = nameof(ArcGisScenarioActionRunner)
        };
        try
        {
            var result = ArcGisUiDispatcher.Invoke(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                () =>
                {
                    // Throws InvalidOperationException when the host is unavailable, which the
                    // general catch below turns into NotReady.
                    var snapshot = CaptureAvailableSnapshot();
                    // Uses snapshot mode (pure: true), so when an operation host exists the names
                    // come from its catalog snapshot rather than its live catalog; the active
                    // scenario comes from the host snapshot.
                    return ReadFromAuthoritativeScenarioCatalog(snapshot.Category, cancellationToken, scenarios => ReadResult.Success(
                        new ScenarioListResult
                        {
                            ActiveScenario = snapshot.ActiveScenario,
                            Scenarios = ScenarioService.ListScenarioNames(scenarios)
                        },
                        provenance), pure: true);
                },
                System.Windows.Threading.DispatcherPriority.Normal);
            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the caller sees it as cancellation rather than as a
            // NotReady read.
            throw;
        }
        catch (Exception)
        {
            // Every other failure, including an ambiguous Scenario Manager, collapses into one
            // fixed NotReady message and the exception detail is dropped.
            return ReadResult.NotReady(null, provenance, "Authoritative native scenario catalog is unavailable.");
        }
    }

    public ActionResult Preview(ScenarioActionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        try
        {
            // Activation resolution is marshalled to the UI dispatcher because it probes the Data
            // Explorer and the Scenario Manager forms; the other operations resolve on the calling
            // thread.
            var preview = request.Operation == "activate"
                ? ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, request.CancellationToken, () =>
                    ResolveTarget(request), System.Windows.Threading.DispatcherPriority.Normal)
                : ResolveTarget(request);
            return ActionResult.Success(request.CapabilityId, nameof(ArcGisScenarioActionRunner), preview,
                "Scenario target resolved without opening the Scenario Manager dialog.");
        }
        catch (ArgumentException ex)
        {
            // ArgumentException comes from request validation (invalid or existing names, unknown
            // scenarios, deleting Base, invalid typeId or Twin Set) and is reported as an invalid
            // request.
            return ActionResult.InvalidRequest(request.CapabilityId, ex.Message);
        }
        catch (InvalidOperationException ex)
        {
            // InvalidOperationException covers host unavailability, an ambiguous Scenario Manager,
            // a busy activation owner and a missing parent model; any other exception type
            // propagates to the caller.
            return ActionResult.NotReady(request.CapabilityId, ex.Message);
        }
    }

    public ActionResult Run(
        ScenarioActionRequest request,
        ScenarioActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(preparedPreview);
        ArgumentNullException.ThrowIfNull(executionStart);
        // Activation has its own path because it runs on the dispatcher and drives the native Data
        // Explorer instead of ScenarioService.
        if (request.Operation == "activate")
            return RunActivation(request, preparedPreview, executionStart);
        var plan = preparedPreview.PreparedPlan;
        // Without the approved plan there is nothing to compare the current state against, so
        // nothing is executed.
        if (plan is null)
            return ActionResult.NotReady(request.CapabilityId, "The approved Scenario prepared plan is unavailable.",
                new { refreshed = false, rollbackAvailable = false, executionAttempted = true });
        // Flipped through a callback only after execution authorization succeeds, so the catch can
        // tell a failure before any mutation from one raised while ScenarioService was changing
        // state.
        var executionStarted = false;
        try
        {
            var snapshot = CaptureAvailableSnapshot();
            return ExecuteWithAuthoritativeScenarioCatalog(snapshot.Category, request.CancellationToken, scenarios =>
                RunAgainstCatalog(request, preparedPreview, executionStart, plan, snapshot, scenarios, () => executionStarted = true));
        }
        catch (Exception ex)
        {
            // Before start, the reason is chosen by matching the message prefix thrown by
            // ResolveScenarioManagerOperationHost, so rewording that message changes this
            // classification to scenarioStateUnavailable.
            return executionStarted
                ? ActionResult.NotReady(
                    request.CapabilityId,
                    "Scenario execution started but the shared Scenario service raised an error; resulting state is unknown and no rollback was performed.",
                    new { refreshed = false, rollbackAvailable = false, executionAttempted = true, unknownOrPartial = true })
                : ActionResult.NotReady(request.CapabilityId, ex.Message, new { reason = ex.Message.StartsWith("Multiple compatible Scenario Manager", StringComparison.Ordinal) ? "ambiguousScenarioManager" : "scenarioStateUnavailable", refreshed = false, rollbackAvailable = false, executionAttempted = true });
        }
    }

    private ActionResult RunActivation(
        ScenarioActionRequest request,
        ScenarioActionPreview preview,
        ExecutionStartAuthorization executionStart)
    {
        // Both locals are captured by the dispatcher lambda so the catch below can report whether
        // native work began and which scenario was active beforehand.
        var started = false;
        var previous = string.Empty;
        try
        {
            return ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, request.CancellationToken, () =>
            {
                var snapshot = CaptureAvailableSnapshot();
                // Recorded from the snapshot before anything changes; it becomes PreviousScenario
                // and drives the Changed flag in every result.
                previous = snapshot.ActiveScenario;
                var native = DocWinData.ExistingInstance;
                if (native is null || native.IsDisposed)
                    return ActionResult.NotReady(request.CapabilityId, "Native Data Explorer is unavailable.");
                // The host is null when no Scenario Manager form is found; activation then works
                // directly against the AssetService catalog.
                var owner = ResolveScenarioManagerOperationHost(
                    snapshot.Category, request.CancellationToken).Host;
                var plan = preview.PreparedPlan ?? throw new InvalidOperationException("Approved scenario plan is unavailable.");
                // An owner that is not in its parent state, has a child open or has a completion
                // pending is refused before any catalog read.
                if (owner is not null) RequireActivationIdle(owner);

                // Runs inside the owner's live operation when an owner exists; it validates the
                // plan again against a fresh snapshot and the live catalog, because
                // StartActivation checked only the snapshot catalog.
                ActionResult Activate(List<ScenarioInfo> catalog)
                {
                    ValidatePreparedPlan(plan, ResolveTarget(
                        request, CaptureAvailableSnapshot(), catalog).PreparedPlan);
                    var target = ScenarioService.ResolveActivationTarget(catalog, request.ScenarioName);
                    var lifetime = owner?.ActivationLifetime;
                    ScenarioActivationObservation? priorCompletion = null;
                    // Outstanding native work is finished first when a selection is pending or the
                    // owner's loaded identity differs from the AssetService active scenario; a
                    // completion that is not "complete" is returned without activating the target.
                    if (lifetime is not null && (lifetime.SelectionPending ||
                        !string.Equals(lifetime.LoadedIdentity, AssetService.GetInstance().AssetRegInfo.ActiveScenario, StringComparison.Ordinal)))
                    {
                        priorCompletion = lifetime.CompleteNative();
                        if (priorCompletion.Status != "complete")
                            return ActivationResult(request, priorCompletion, previous);
                    }
                    var result = native.ActivateScenario(target);
                    // An "unchanged" activation reports the prior completion just finished when
                    // there was one; otherwise, when the lifetime can reuse its last completion
                    // for this catalog and target, its LoadedModelConfirmed flag is carried over.
                    if (result.Status == "unchanged" && priorCompletion is not null)
                        result = priorCompletion;
                    else if (result.Status == "unchanged" && lifetime?.CanReuseCompletion(catalog, target.Name) == true)
                        result.LoadedModelConfirmed = lifetime.Observation!.LoadedModelConfirmed;
                    // Only activations that changed something are recorded on the lifetime, so an
                    // "unchanged" result never replaces the stored observation.
                    if (result.Status != "unchanged") lifetime?.RecordCompletion(result, catalog);
                    return ActivationResult(request, result, previous);
                }

                ActionResult StartActivation(List<ScenarioInfo> catalog)
                {
                    // Validates against the snapshot captured at the start of this dispatcher
                    // call, before execution authorization is requested.
                    ValidatePreparedPlan(plan, ResolveTarget(request, snapshot, catalog).PreparedPlan);
                    // TryStart must succeed before any native call; a refusal returns a stale
                    // result and leaves started false.
                    if (!executionStart.TryStart(((IExecutionAuthorizationTarget)preview).GetAuthorizationTarget(), out var reason))
                        return Stale(request.CapabilityId, reason);
                    started = true;
                    return owner is not null
                        ? owner.ExecuteLiveScenarioOperation<ActionResult>(Activate)
                        : Activate(catalog);
                }

                // With an owner, the catalog is read through its snapshot and activation then runs
                // in its live operation; without one, the AssetService catalog serves both steps
                // and a null catalog throws.
                return owner is not null
                    ? owner.ReadScenarioCatalogSnapshot<ActionResult>(StartActivation)
                    : StartActivation(AssetService.GetInstance().GetScenarioInfos()
                        ?? throw new InvalidOperationException("Scenario catalog is not available."));
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        catch (OperationCanceledException) when (!started) { throw; }
        catch
        {
            // After start, Changed compares the earlier scenario with the AssetService active
            // scenario read now; before start it is always false and the status is "failed".
            return ActionResult.NotReady(request.CapabilityId, started ? "Native scenario activation did not complete; no rollback was performed." : "Approved native scenario context is unavailable or stale.",
                new AquaTwinAPI.Domain.Model.ScenarioActivationResult
                {
                    Status = started ? "partial" : "failed",
                    RequestedScenario = request.ScenarioName,
                    PreviousScenario = previous,
                    ActiveScenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario ?? string.Empty,
                    Changed = started && previous != AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario,
                    Warnings = [started ? "nativeCompletionFailed" : "scenarioStateUnavailable"]
                });
        }
    }

    private static void RequireActivationIdle(IScenarioManagerOperationHost owner)
    {
        // The owner must expose its semantic state and an activation lifetime; otherwise
        // activation cannot be coordinated with it and is refused.
        if (owner is not IScenarioManagerSemanticParent parent || owner.ActivationLifetime is null)
            throw new InvalidOperationException("Native Scenario Manager continuation is unavailable.");
        var state = parent.ReadScenarioManagerSemanticState();
        // Idle means lifecycle state "parent", no child window open and no completion pending;
        // anything else throws InvalidOperationException.
        if (state.LifecycleState is not "parent" || state.ChildIsOpen || owner.ActivationLifetime.CompletionPending)
            throw new InvalidOperationException("Native Scenario Manager has pending owned work.");
    }

    private static ActionResult ActivationResult(ScenarioActionRequest request, ScenarioActivationObservation result, string previous)
    {
        // LoadedModelConfirmed holds only when the resulting active scenario equals the requested
        // name by ordinal comparison; warnings are de-duplicated and capped at eight.
        var activation = new AquaTwinAPI.Domain.Model.ScenarioActivationResult
        {
            Status = result.Status,
            RequestedScenario = request.ScenarioName,
            PreviousScenario = previous,
            ActiveScenario = result.ActiveScenario,
            Changed = previous != result.ActiveScenario,
            LoadedModelConfirmed = result.LoadedModelConfirmed && string.Equals(result.ActiveScenario, request.ScenarioName, StringComparison.Ordinal),
            CompletionPending = false,
            Warnings = result.Warnings.Distinct().Take(8).ToArray()
        };
        // Only "complete" and "unchanged" count as success; for example previous "A", status
        // "complete", active "B" gives a success with Changed true, while "partial" gives NotReady
        // carrying the same receipt.
        return result.Status is "complete" or "unchanged"
            ? ActionResult.Success(request.CapabilityId, nameof(ArcGisScenarioActionRunner), activation)
            : ActionResult.NotReady(request.CapabilityId, "Native scenario activation is incomplete; no rollback was performed.", activation);
    }

    private ActionResult RunAgainstCatalog(
        ScenarioActionRequest request,
        ScenarioActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart,
        ScenarioPreparedPlan plan,
        ArcGisTwinSetsCatalogHostSnapshot snapshot,
        List<ScenarioInfo> scenarios,
        Action markExecutionStarted)
    {
        // Resolves the request again against the catalog passed in by the owner or the
        // AssetService, producing the current plan to compare with the approved one.
        var current = (ResolveTarget(request, snapshot, scenarios).PreparedPlan)
            ?? throw new InvalidOperationException("The current Scenario prepared plan is unavailable.");
        // A stale plan throws before authorization, so executionStarted is still false and Run
        // reports scenarioStateUnavailable.
        ValidatePreparedPlan(plan, current);
        if (!executionStart.TryStart(((IExecutionAuthorizationTarget)preparedPreview).GetAuthorizationTarget(), out var reason))
            return Stale(request.CapabilityId, reason);
        // Marks the point after which a thrown exception means the resulting state is unknown.
        markExecutionStarted();
        ScenarioActionResult result;
        // Each branch executes from the approved plan's fields rather than the request's; a
        // failure that is not "partial" returns NotReady, while a partial result still goes on to
        // the host refresh and a success with a partial message.
        if (plan.Operation == "create")
        {
            var create = _service.CreateScenario(scenarios, plan.ParentScenario!, plan.Name!, plan.Comment ?? string.Empty);
            // The affected list is empty when creation returned no scenario.
            result = Result(plan, create.Scenario is null ? [] : [create.Scenario.Name], create.Status, create.Message, [], create.ArtifactDetails, create.PartialArtifactsMayRemain);
            if (!create.Success && create.Status != "partial")
                return ActionResult.NotReady(request.CapabilityId, create.Message, result);
        }
        else if (plan.Operation == "delete")
        {
            var delete = _service.DeleteScenario(scenarios, plan.Name!);
            // Delete warnings are passed both as warnings and as artifact details.
            result = Result(plan, delete.DeletedScenarioNames, delete.Status, delete.Message, delete.Warnings, delete.Warnings, delete.PartialArtifactsMayRemain);
            if (!delete.Success && delete.Status != "partial")
                return ActionResult.NotReady(request.CapabilityId, delete.Message, result);
        }
        else
        {
            var assign = _service.AssignTwinSet(scenarios, plan.IsWater, plan.ScenarioName!, plan.TypeId!, plan.TwinSetName ?? string.Empty);
            // Assignment has no separate warning list, so a nonempty message becomes its only
            // warning; the receipt then records the previous and new Twin Set names.
            result = Result(plan, [plan.ScenarioName!], assign.Status, assign.Message, string.IsNullOrEmpty(assign.Message) ? [] : [assign.Message], [], assign.PartialArtifactsMayRemain)
                .withTwinSet(assign.PreviousTwinSetName, assign.NewTwinSetName);
            if (!assign.Success && assign.Status != "partial")
                return ActionResult.NotReady(request.CapabilityId, assign.Message, result);
        }
        // The refresh outcome is recorded in the receipt as "requested" or "failed"; a failed
        // refresh does not fail the action.
        result = result.withRefresh(RefreshHost());
        return ActionResult.Success(request.CapabilityId, nameof(ArcGisScenarioActionRunner), result,
            result.Status == "complete" ? "Scenario action completed through the shared Scenario service." : "Scenario action produced a partial receipt; no rollback was performed.");
    }

    private ScenarioActionPreview ResolveTarget(ScenarioActionRequest request)
    {
        var snapshot = CaptureAvailableSnapshot();
        // Activation fails early without a live Data Explorer, matching the readiness rule in
        // GetAvailability.
        if (request.Operation == "activate" && !IsNativeDataExplorerAvailable())
            throw new InvalidOperationException("Native Data Explorer is unavailable.");
        // Activation reads the owner's snapshot catalog, while create, delete and assign read its
        // live catalog.
        return ReadFromAuthoritativeScenarioCatalog(snapshot.Category, request.CancellationToken, scenarios => ResolveTarget(request, snapshot, scenarios),
            pure: request.Operation == "activate");
    }

    private ScenarioActionPreview ResolveTarget(
        ScenarioActionRequest request,
        ArcGisTwinSetsCatalogHostSnapshot snapshot,
        List<ScenarioInfo> scenarios)
    {
            var isWater = snapshot.Category == AssetCategory.Water;
            // Water maps to "water" and Storm to "storm"; every other category is treated as
            // "sewer".
            var domain = snapshot.Category == AssetCategory.Water ? "water" : snapshot.Category == AssetCategory.Storm ? "storm" : "sewer";
            // Computed for every operation, so a change to any catalog entry between preview and
            // run makes any approved plan stale.
            var catalogDigest = CatalogDigest(scenarios, isWater);
            string[] affected = [];
            var scenarioName = request.Name;
            string? currentTwin = null;
            string digest;
            if (request.Operation == "create")
            {
                // The name must pass ScenarioService validation and must not already exist, and
                // the parent's model file must be present before a plan is offered.
                var validation = ScenarioService.ValidateCreateName(scenarios, request.Name!);
                if (!validation.IsValid) throw new ArgumentException(validation.Message);
                if (CyneTra.AssetModule.AssetModule.ScenarioExists(request.Name!)) throw new ArgumentException($"Scenario name '{request.Name}' has existed.");
                var parentModel = AssetService.GetInstance().GetModelPath(request.ParentScenario!, true);
                if (string.IsNullOrEmpty(parentModel) || !File.Exists(parentModel))
                    throw new InvalidOperationException("Parent scenario model.inp is not available.");
                // The target directory is the asset data path joined with the new name using a
                // backslash.
                var target = AssetService.GetInstance().GetAssetDataPath(true) + "\\" + request.Name!;
                // The digest covers the parent's model and run files and the target directory,
                // model and run files, so any file change between preview and run makes the plan
                // stale.
                digest = ScenarioActionResult.Hash(JsonSerializer.Serialize(new
                {
                    parent = request.ParentScenario,
                    name = request.Name,
                    comment = request.Comment,
                    parentModel = ObserveFile(parentModel),
                    parentRun = ObserveFile(AssetService.GetInstance().GetModelRunPath(request.ParentScenario!, true)),
                    target = ObserveDirectory(target),
                    targetModel = ObserveFile(Path.Combine(target, "model.inp")),
                    targetRun = ObserveFile(Path.Combine(target, "model.run"))
                }));
            }
            else if (request.Operation == "delete")
            {
                // Base is refused whatever its letter case.
                if (string.Equals(request.Name, "Base", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("You are not allowed to delete a base scenario.");
                // Empty names are dropped from the resolved list; when nothing remains, the
                // scenario is reported as not found.
                affected = ScenarioService.ResolveScenarioAndDescendants(scenarios, request.Name!).Select(item => item.Name).Where(item => !string.IsNullOrEmpty(item)).ToArray();
                if (affected.Length == 0) throw new ArgumentException($"Scenario '{request.Name}' was not found.");
                // Hashes each affected scenario's directory contents, so files added, removed or
                // edited under any affected scenario make the plan stale.
                digest = ScenarioActionResult.Hash(JsonSerializer.Serialize(
                    affected.Select(item => new { name = item, directory = ObserveDirectory(AssetService.GetInstance().GetScenarioPath(item)) }).ToArray()));
            }
            else if (request.Operation == "activate")
            {
                scenarioName = request.ScenarioName!;
                // Called only to validate the target; its return value is not used here.
                ScenarioService.ResolveActivationTarget(scenarios, scenarioName);
                var lifecycleOwner = ResolveScenarioManagerOperationHost(snapshot.Category, request.CancellationToken).Host;
                if (lifecycleOwner is not null) RequireActivationIdle(lifecycleOwner);
                var app = AssetService.GetInstance();
                // The digest covers the files at both model paths plus the owner's loaded identity
                // and pending-selection flag, so native activity after preview makes the plan
                // stale.
                digest = ScenarioActionResult.Hash(JsonSerializer.Serialize(new { target = scenarioName, model = ObserveFile(app.GetModelRunPath(scenarioName, false)), selectedModel = ObserveFile(app.GetModelPath(scenarioName, false)), loaded = lifecycleOwner?.ActivationLifetime?.LoadedIdentity, pending = lifecycleOwner?.ActivationLifetime?.SelectionPending }));
            }
            else
            {
                // Any other operation string is handled as a Twin Set assignment.
                scenarioName = request.ScenarioName!;
                var scenario = scenarios.FirstOrDefault(item => string.Equals(item.Name, request.ScenarioName, StringComparison.Ordinal));
                if (scenario is null) throw new ArgumentException($"Scenario '{request.ScenarioName}' was not found.");
                // TryResolveType yields both the index used for the Twin Set lookups and the
                // typeId used in the digest.
                if (!ScenarioService.TryResolveType(request.TypeId, isWater, out var index, out var typeId))
                    throw new ArgumentException("typeId is not valid for the current Scenario Manager domain.");
                var available = _service.ReadAvailableTwinSets(isWater, index);
                if (!available.Contains(request.TwinSetName ?? string.Empty, StringComparer.Ordinal))
                    throw new ArgumentException("Twin Set is not available for the selected asset type.");
                currentTwin = ScenarioService.ReadAssignedTwinSet(scenario, isWater, index);
                // The digest joins scenario, resolved type, current and requested Twin Set with
                // '|', e.g. "S1|T|Old|New", so a reassignment made elsewhere makes the plan stale.
                digest = ScenarioActionResult.Hash($"{request.ScenarioName}|{typeId}|{currentTwin}|{request.TwinSetName}");
            }
            // ProjectKey, ContextVersion, CatalogDigest and TargetDigest are the four values
            // ValidatePreparedPlan compares at run time; the other fields drive execution.
            var plan = new ScenarioPreparedPlan
            {
                ProjectKey = snapshot.ProjectKey,
                ContextVersion = snapshot.Version,
                Domain = domain,
                IsWater = isWater,
                Operation = request.Operation,
                CatalogDigest = catalogDigest,
                TargetDigest = digest,
                ParentScenario = request.ParentScenario,
                Name = request.Name,
                Comment = request.Comment,
                ScenarioName = request.ScenarioName,
                TypeId = request.TypeId,
                TwinSetName = request.TwinSetName,
                AffectedDescendantNames = affected
            };
            return new ScenarioActionPreview
            {
                Operation = request.Operation,
                ProjectIdentity = ScenarioActionResult.Hash(snapshot.ProjectKey),
                ProjectDisplayName = snapshot.ProjectDisplayName,
                Domain = domain,
                ActiveScenario = snapshot.ActiveScenario,
                ParentScenario = request.ParentScenario,
                ScenarioName = scenarioName,
                TypeId = request.TypeId,
                CurrentTwinSetName = currentTwin,
                NewTwinSetName = request.TwinSetName,
                AffectedDescendantNames = affected,
                OpensDialog = false,
                DirectRunAvailable = true,
                RollbackAvailable = false,
                SideEffects = SideEffects(request.Operation, affected.Length),
                PreparedPlan = plan
            };
    }

    private ArcGisTwinSetsCatalogHostSnapshot CaptureAvailableSnapshot()
    {
        var snapshot = _context.Capture();
        // Throwing InvalidOperationException here lets Preview and Run report the unavailability
        // reason as NotReady.
        if (!snapshot.Availability.IsAvailable)
            throw new InvalidOperationException(snapshot.Availability.UnavailableReason ?? "Scenario actions are unavailable.");
        return snapshot;
    }

    private TResult ReadFromAuthoritativeScenarioCatalog<TResult>(
        AssetCategory category,
        CancellationToken cancellationToken,
        Func<List<ScenarioInfo>, TResult> reader,
        bool pure = false)
    {
        // Throws when the resolution is ambiguous; a null host means no form was found and the
        // AssetService catalog is used instead.
        var ownerResolution = ResolveScenarioManagerOperationHost(category, cancellationToken);
        if (ownerResolution.Host is not null)
            return pure
                ? ownerResolution.Host.ReadScenarioCatalogSnapshot(reader)
                : ownerResolution.Host.ReadLiveScenarioCatalog(reader);

        // A null catalog throws rather than letting the reader run on nothing.
        var catalog = AssetService.GetInstance().GetScenarioInfos()
            ?? throw new InvalidOperationException("Scenario catalog is not available.");
        return reader(catalog);
    }

    private TResult ExecuteWithAuthoritativeScenarioCatalog<TResult>(
        AssetCategory category,
        CancellationToken cancellationToken,
        Func<List<ScenarioInfo>, TResult> operation)
    {
        // Mutations run inside the owner's live operation when an owner exists, otherwise directly
        // on the AssetService catalog.
        var ownerResolution = ResolveScenarioManagerOperationHost(category, cancellationToken);
        if (ownerResolution.Host is not null)
            return ownerResolution.Host.ExecuteLiveScenarioOperation(operation);

        var catalog = AssetService.GetInstance().GetScenarioInfos()
            ?? throw new InvalidOperationException("Scenario catalog is not available.");
        return operation(catalog);
    }

    private ArcGisScenarioManagerOperationHostResolution ResolveScenarioManagerOperationHost(
        AssetCategory category,
        CancellationToken cancellationToken)
    {
        var resolution = _surfaceResolver.ResolveScenarioManagerOperationHost(category, cancellationToken);
        if (resolution.IsAmbiguous)
        {
            // Run classifies failures by this message's prefix, so the wording is relied on
            // outside this method.
            throw new InvalidOperationException(
                "Multiple compatible Scenario Manager forms are open; authoritative Scenario ownership is ambiguous.");
        }

        return resolution;
    }

    private static void ValidatePreparedPlan(ScenarioPreparedPlan approved, ScenarioPreparedPlan current)
    {
        // All four are ordinal comparisons; two null values count as equal, while a null against a
        // value counts as a change.
        if (!string.Equals(approved.ProjectKey, current.ProjectKey, StringComparison.Ordinal)
            || !string.Equals(approved.ContextVersion, current.ContextVersion, StringComparison.Ordinal)
            || !string.Equals(approved.CatalogDigest, current.CatalogDigest, StringComparison.Ordinal)
            || !string.Equals(approved.TargetDigest, current.TargetDigest, StringComparison.Ordinal))
            throw new InvalidOperationException("Approved Scenario target is stale.");
    }

    private static string CatalogDigest(IReadOnlyList<ScenarioInfo> scenarios, bool isWater)
        => ScenarioActionResult.Hash(JsonSerializer.Serialize(scenarios.Select(item => item is null
            ? null
            : new
            {
                item.Name,
                item.Parenent,
                item.Comment,
                item.ApplyDemand,
                item.DemandSetID,
                raw = ScenarioService.ReadRawAlternativeSnapshot(item)
            }).ToArray()));

    private static string[] SideEffects(string operation, int descendantCount) => operation switch
    {
        "create" => ["creates or reuses one scenario directory, overwrites model.inp, overwrites model.run when the parent run file exists, persists Scenarios.json"],
        "delete" => ["removes scenario catalog entries for the selected scenario and descendants",
            "deletes scenario directories when present",
            descendantCount > 1 ? "active descendant falls back to the deleted scenario parent" : "active scenario may fall back to the deleted scenario parent"],
        "activate" => ["saves dirty source data using native selector semantics, switches identity, loads target model and Twin Sets, completes native host refresh"],
        _ => ["updates the selected scenario Twin Set assignment and persists Scenarios.json"]
    };

    /// <summary>
    /// Builds the receipt for create, delete and assign; dialog and rollback flags are always
    /// false.
    /// </summary>
    private static ScenarioActionResult Result(
        ScenarioPreparedPlan plan,
        IReadOnlyList<string> affected,
        string? status,
        string message,
        IReadOnlyList<string> warnings,
        IReadOnlyList<string> artifactDetails,
        bool partialArtifactsMayRemain) => new()
    {
        Status = string.IsNullOrEmpty(status) ? (warnings.Count == 0 ? "complete" : "partial") : status,
        Operation = plan.Operation,
        Domain = plan.Domain,
        OpensDialog = false,
        DirectRunAvailable = true,
        RollbackAvailable = false,
        AffectedScenarioNames = affected,
        Warnings = string.IsNullOrEmpty(message) ? warnings : warnings.Concat([message]).ToArray(),
        ArtifactDetails = artifactDetails,
        PartialArtifactsMayRemain = partialArtifactsMayRemain
    };

    private static ObservedFile ObserveFile(string path)
    {
        try
        {
            // A blank or missing path gives a not-present record with zero length and time and an
            // empty hash, so absence has one fixed fingerprint.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return new ObservedFile(false, 0, 0, string.Empty);
            // Opened with read sharing; a file that cannot be opened this way ends in the catch
            // below.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var hash = SHA256.Create();
            return new ObservedFile(true, stream.Length, File.GetLastWriteTimeUtc(path).Ticks,
                Convert.ToHexString(hash.ComputeHash(stream)));
        }
        catch
        {
            // An unreadable file is recorded as present with no length or time and the marker
            // "unreadable", which keeps digest construction from throwing.
            return new ObservedFile(true, null, null, "unreadable");
        }
    }

    private static ObservedDirectory ObserveDirectory(string path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                return new ObservedDirectory(false, 0, string.Empty);
            // Walks all subdirectories, then sorts the entry descriptions ordinally so enumeration
            // order does not affect the hash.
            var entries = Directory.EnumerateFileSystemEntries(path, "*", SearchOption.AllDirectories)
                .Select(entry => DescribeDirectoryEntry(path, entry)).OrderBy(item => item, StringComparer.Ordinal).ToArray();
            return new ObservedDirectory(true, entries.Length, ScenarioActionResult.Hash(string.Join("\n", entries)));
        }
        catch
        {
            // A directory that cannot be walked is recorded as present with no count and the
            // marker "unreadable".
            return new ObservedDirectory(true, null, "unreadable");
        }
    }

    private static string DescribeDirectoryEntry(string rootPath, string entry)
    {
        // Paths are relative to the root and use forward slashes, so the digest does not depend on
        // where the scenario directory sits.
        var relative = Path.GetRelativePath(rootPath, entry).Replace('\\', '/');
        if (Directory.Exists(entry))
            return "D|" + relative;
        var file = ObserveFile(entry);
        // A file entry looks like "F|sub/model.inp|True|1024|" followed by the hex digest;
        // last-write time is left out, so touching a file without changing its content keeps the
        // directory digest.
        return "F|" + relative + "|" + file.Exists + "|" + file.Length + "|" + file.Sha256;
    }

    /// <summary>
    /// Returns "requested" when both host updates return without throwing and "failed" otherwise;
    /// it never throws.
    /// </summary>
    private static string RefreshHost()
    {
        try
        {
            DocWinData.Instance.UpdateScenarioCombo();
            DocWinData.Instance.UpdateMapData();
            return "requested";
        }
        catch
        {
            return "failed";
        }
    }

    /// <summary>
    /// Used when execution authorization refuses to start; the reason marks the context as stale
    /// and nothing was executed.
    /// </summary>
    private static ActionResult Stale(string capabilityId, string message)
        => ActionResult.NotReady(capabilityId, message, new { reason = "staleExecutionContext", refreshed = false, rollbackAvailable = false });
}
