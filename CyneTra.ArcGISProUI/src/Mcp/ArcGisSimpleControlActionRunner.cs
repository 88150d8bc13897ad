/*
 * Validates and applies native Simple Control changes to the in-memory Water model, using a
 * two-step preview then run. Both steps go through Dispatch, which hands the work to the injected
 * dispatcher delegate and turns failures into NotReady results. Each step calls Prepare again
 * against a freshly captured host snapshot, so nothing is kept between calls. Run applies only
 * when the fingerprint from the earlier preview still matches a new one and the execution
 * authorization agrees to start. Availability comes from ArcGisSimpleControlHostContext, read from
 * the same snapshot.
 */
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using CyneTra.Application;
using CyneTra.Core.Water;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisSimpleControlActionRunner : ISimpleControlActionRunner
{
    /// <summary>
    /// Returns a fresh host snapshot on each call; GetAvailability, GetAvailabilityVersion and
    /// every Prepare call read it again instead of caching it.
    /// </summary>
    private readonly Func<SimpleControlReadHostInfo> _capture;
    /// <summary>
    /// Receives the cancellation token and the work to run, and returns that work's result;
    /// Dispatch passes every preview and run through it.
    /// </summary>
    private readonly Func<CancellationToken, Func<ActionResult>, ActionResult> _dispatch;
    /// <summary>
    /// When this returns true, Prepare refuses any change so that an open editor is not bypassed.
    /// </summary>
    private readonly Func<bool> _hasEditor;

    /// <summary>
    /// Uses ArcGisSimpleControlHostContext.CaptureCurrent as the snapshot source; the other
    /// constructor lets a different source be supplied.
    /// </summary>
    internal ArcGisSimpleControlActionRunner(
        Func<CancellationToken, Func<ActionResult>, ActionResult> dispatch,
        Func<bool> hasEditor) : this(ArcGisSimpleControlHostContext.CaptureCurrent, dispatch, hasEditor)
    {
    }

    internal ArcGisSimpleControlActionRunner(
        Func<SimpleControlReadHostInfo> capture,
        Func<CancellationToken, Func<ActionResult>, ActionResult> dispatch,
        Func<bool> hasEditor)
    {
        _capture = capture ?? throw new ArgumentNullException(nameof(capture));
        _dispatch = dispatch ?? throw new ArgumentNullException(nameof(dispatch));
        _hasEditor = hasEditor ?? throw new ArgumentNullException(nameof(hasEditor));
    }

    /// <summary>
    /// The capability id must match one of SimpleControlActionIds.All exactly (ordinal); only then
    /// is the live host context checked.
    /// </summary>
    public CapabilityAvailability GetAvailability(string capabilityId) =>
        SimpleControlActionIds.All.Contains(capabilityId, StringComparer.Ordinal)
            ? ArcGisSimpleControlHostContext.Availability(_capture())
            : CapabilityAvailability.Unavailable("Unknown Simple Control action.");

    /// <summary>
    /// Combines context revisions with the availability state, so a change to either gives a
    /// different string.
    /// </summary>
    public string GetAvailabilityVersion() => ArcGisSimpleControlHostContext.Version(_capture());

    /// <summary>
    /// Preview runs the same Prepare as Run but never calls SimpleControlService.Apply; on success
    /// it returns only the prepared preview.
    /// </summary>
    public ActionResult Preview(SimpleControlActionRequest request) => Dispatch(request, () =>
    {
        var error = Prepare(request, out var host, out var mutation, out var preview);
        return error ?? ActionResult.Success(request.CapabilityId, nameof(ArcGisSimpleControlActionRunner), preview,
            "Validated native Simple Control change; no model data was applied.");
    });

    public ActionResult Run(
        SimpleControlActionRequest request,
        SimpleControlActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        ArgumentNullException.ThrowIfNull(preparedPreview);
        ArgumentNullException.ThrowIfNull(executionStart);
        return Dispatch(request, () =>
        {
            var error = Prepare(request, out var host, out var mutation, out var currentPreview);
            if (error is not null) return error;
            // The preview approved earlier must have the same confirmation fingerprint as one
            // rebuilt now; any difference means the collection or target changed since then.
            if (!string.Equals(preparedPreview.ConfirmationFingerprint,
                currentPreview!.ConfirmationFingerprint, StringComparison.Ordinal))
                return ActionResult.NotReady(request.CapabilityId,
                    "The approved Simple Control collection or target changed; preview again.");
            // Cancellation is checked before TryStart, the last point at which the run can stop
            // without trying to start.
            request.CancellationToken.ThrowIfCancellationRequested();
            // The authorization target comes from the current preview, so the start check covers
            // exactly what is about to be applied.
            if (!executionStart.TryStart(((IExecutionAuthorizationTarget)currentPreview).GetAuthorizationTarget(), out var startUnavailable))
                return ActionResult.NotReady(request.CapabilityId, startUnavailable);
            // Past this point a thrown exception becomes a NotReady result that reports whether
            // execution started, not a propagated error.
            SimpleControlService.Apply(host.Model!, mutation!.Controls);
            // Apply is treated as complete only when the model now holds the very collection
            // instance that was prepared (reference equality, not content equality).
            var completed = ReferenceEquals(host.Model.Controls, mutation.Controls);
            if (!completed)
                return ActionResult.NotReady(request.CapabilityId,
                    "Native application could not be confirmed. Read current controls before any retry.",
                    new { started = true, applied = false, completed = false });
            var result = new SimpleControlActionResult
            {
                Status = completed ? "complete" : "unknown",
                Operation = request.Operation,
                RequestedControlUid = request.ControlUid,
                AffectedControlUid = request.ControlUid,
                ResultingControlUid = mutation.AffectedOrdinal is { } after && request.Operation != "delete"
                    ? mutation.Controls[after].UID : null,
                ResultingDefinition = mutation.AffectedOrdinal is { } o && request.Operation != "delete"
                    ? mutation.Controls[o].GetStatement() : null,
                ProjectDisplayName = host.ProjectDisplayName,
                ActiveScenario = currentPreview.ActiveScenario,
                Applied = completed,
                Completed = completed,
                Changed = completed
            };
            return ActionResult.Success(request.CapabilityId, nameof(ArcGisSimpleControlActionRunner), result,
                "Native Simple Controls applied in memory. Refresh model.simpleControl.list for current UIDs.");
        }, executionStart);
    }

    /// <summary>
    /// Cancellation is checked here, before the dispatcher is called. Preview passes no
    /// executionStart, so HasStarted is never true there and any cancellation is rethrown.
    /// </summary>
    private ActionResult Dispatch(
        SimpleControlActionRequest request,
        Func<ActionResult> action,
        ExecutionStartAuthorization? executionStart = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        request.CancellationToken.ThrowIfCancellationRequested();
        try
        {
            // An OperationCanceledException is rethrown only while execution has not started. Any
            // other exception, or a cancellation after start, becomes NotReady with started and
            // applied flags so the caller knows to read controls before retrying.
            return _dispatch(request.CancellationToken, action);
        }
        catch (OperationCanceledException) when (executionStart?.HasStarted != true)
        {
            throw;
        }
        catch (Exception)
        {
            return ActionResult.NotReady(request.CapabilityId, executionStart?.HasStarted == true
                ? "Native execution started but completion could not be established. Read current controls before any retry."
                : "Authoritative Simple Control context could not be prepared.",
                new { started = executionStart?.HasStarted == true, applied = false });
        }
    }

    /// <summary>
    /// Returns null on success with all out values set, or an error result. On error, mutation and
    /// preview stay null.
    /// </summary>
    private ActionResult? Prepare(
        SimpleControlActionRequest request,
        out SimpleControlReadHostInfo host,
        out SimpleControlMutationInfo? mutation,
        out SimpleControlActionPreview? preview)
    {
        // The out values are reset first so every early return leaves them in a known state.
        host = null!;
        mutation = null;
        preview = null;
        request.CancellationToken.ThrowIfCancellationRequested();
        // The capability id must map to the same operation the request names and be a known id;
        // for example, a create capability sent with Operation "delete" is rejected.
        if (SimpleControlActionIds.Operation(request.CapabilityId) != request.Operation ||
            !SimpleControlActionIds.All.Contains(request.CapabilityId, StringComparer.Ordinal))
            return ActionResult.InvalidRequest(request.CapabilityId, "Unknown or mismatched Simple Control operation.");
        host = _capture();
        var availability = ArcGisSimpleControlHostContext.Availability(host);
        if (!availability.IsAvailable) return ActionResult.NotReady(request.CapabilityId, availability.UnavailableReason);
        // An open native editor blocks preview and run alike.
        if (_hasEditor()) return ActionResult.NotReady(request.CapabilityId,
            "A native Simple Control editor is open. Use its explicit semantic Save/discard path before direct mutation.");
        SimpleControlStatementInfo? statement = null;
        int? assetType = null;
        if (request.Operation != "delete")
        {
            // Only create and update parse form fields. Enum parsing is case-sensitive, so
            // "enabled" does not match a member named "Enabled".
            if (!Enum.TryParse<SimpleControlStatus>(request.Status, false, out var status) ||
                !Enum.TryParse<ControlType>(request.ControlType, false, out var type))
                return ActionResult.InvalidRequest(request.CapabilityId, "Invalid native form choices.");
            // Delete leaves assetType and statement null. Missing text fields become empty strings
            // instead of nulls.
            assetType = host.Registry!.GetAssetType(request.AssetType!);
            statement = new SimpleControlStatementInfo
            {
                AssetId = request.AssetId ?? "",
                Status = status,
                Setting = request.Setting ?? "",
                ControlType = type,
                NodeId = request.NodeId ?? "",
                Level = request.Level ?? "",
                Time = request.Time ?? "",
                ClockTime = request.ClockTime ?? ""
            };
        }
        string? error = null;
        // TryPrepareMutation builds the complete resulting collection and the affected ordinal;
        // Run later applies this same collection object.
        if (!SimpleControlService.TryPrepareMutation(host.Model!, request.Operation,
            request.ControlUid, assetType, statement, out mutation, out error))
            return ActionResult.InvalidRequest(request.CapabilityId, error);
        var before = SimpleControlService.Read(host.Model!);
        var after = mutation!.Controls;
        var affected = mutation.AffectedOrdinal;
        // CollectionFingerprint hashes the serialized current controls.
        // PreparedDefinitionFingerprint hashes selected definition fields of the prepared
        // controls, and the UID is not among them.
        preview = new SimpleControlActionPreview
        {
            Request = request,
            Operation = request.Operation,
            ProjectIdentity = host.ProjectIdentity,
            ProjectDisplayName = host.ProjectDisplayName,
            ActiveScenario = host.Registry!.ActiveScenario,
            ContextVersion = host.Version,
            CollectionFingerprint = ArcGisSimpleControlHostContext.Hash(JsonSerializer.Serialize(before)),
            PreparedDefinitionFingerprint = ArcGisSimpleControlHostContext.Hash(JsonSerializer.Serialize(
                after.Select(c => new
                {
                    c.AssetId, c.Enable, c.ControlType, c.Setting,
                    c.NodeId, c.NodeSetting, c.Time, c.Comments, c.LinkDescription, c.NodeDescription
                }))),
            AffectedOrdinal = affected,
            AffectedUid = request.ControlUid,
            BeforeCount = before.Count,
            AfterCount = after.Count,
            DefinitionBefore = request.Operation != "create" && affected.HasValue
                ? before[affected.Value].Statement : null,
            DefinitionAfter = request.Operation != "delete" && affected.HasValue
                ? after[affected.Value].GetStatement() : null,
            SideEffects = new[]
            {
                "Native full-collection Save rebuilds records, may regenerate every UID and sets parsed Enable values.",
                "Other statements retain native order/definitions subject to existing native Save canonicalization.",
                "Applies the current in-memory Water model only; no disk save, scenario switch or model run."
            }
        };
        return null;
    }
}
