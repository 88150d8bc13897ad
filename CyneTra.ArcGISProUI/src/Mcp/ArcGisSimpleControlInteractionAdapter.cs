/*
 * Exposes a native Simple Control parent form as a named-command host interaction session that
 * agents can read and drive. Open validates the options, then tries on the UI thread to attach to
 * an existing compatible parent; only when no semantic parent exists does it open a new owned one
 * through the modal dispatcher. Each open or attach records a Binding under a fresh interaction ID
 * in both the surface registry and the local dictionary, with cleanup callbacks that remove both
 * entries. GetState, SetElement and InvokeElement run on the UI thread and recheck the binding and
 * the host context on every call; Observe turns failures other than cancellation into NotReady
 * results.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.ArcGISProUI.VisibleSurfaces;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Owns native Simple Control parents presented as visible named-command Host Interaction.
/// The parent itself mutates only ModelModule memory; no independent apply/save path exists.
/// </summary>
internal sealed class ArcGisSimpleControlInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Compared with == in CanOpen, so the match is exact and ordinal.
    /// </summary>
    private const string CapabilityId = "host.semanticUi.session.open";
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaces;
    private readonly ArcGisModalUiDispatcher _modal;
    private readonly Func<bool> _hostIsRunning;
    private readonly IExecutionContextAuthority _executionContext;
    /// <summary>
    /// Keyed by interaction ID with ordinal comparison; entries are removed only by the cleanup
    /// callbacks handed to the modal dispatcher in Register.
    /// </summary>
    private readonly ConcurrentDictionary<string, Binding> _bindings = new(StringComparer.Ordinal);

    /// <summary>
    /// The running-state delegate is stored rather than evaluated, so a host generation that stops
    /// is noticed on the next call.
    /// </summary>
    internal ArcGisSimpleControlInteractionAdapter(ArcGisMcpVisibleSurfaceResolver surfaces,
        ArcGisModalUiDispatcher modal, Func<bool> hostIsRunning, IExecutionContextAuthority executionContext)
    {
        _surfaces = surfaces ?? throw new ArgumentNullException(nameof(surfaces));
        _modal = modal ?? throw new ArgumentNullException(nameof(modal));
        _hostIsRunning = hostIsRunning ?? throw new ArgumentNullException(nameof(hostIsRunning));
        _executionContext = executionContext ?? throw new ArgumentNullException(nameof(executionContext));
    }

    /// <summary>
    /// When the host is not running, the current context is never captured and a fixed Unavailable
    /// result is returned.
    /// </summary>
    internal CapabilityAvailability GetAvailability() => _hostIsRunning()
        ? ArcGisSimpleControlHostContext.Availability(ArcGisSimpleControlHostContext.CaptureCurrent())
        : CapabilityAvailability.Unavailable("The owning MCP host generation is not running.");
    /// <summary>
    /// Appends the running flag to the context version, so the string changes when the host stops
    /// even if the context does not; a context version X gives "X|True", then "X|False".
    /// </summary>
    internal string GetAvailabilityVersion() => ArcGisSimpleControlHostContext.Version(ArcGisSimpleControlHostContext.CaptureCurrent()) + "|" + _hostIsRunning();

    /// <summary>
    /// Host kind matching ignores case, so "ArcGIS" and "arcgis" both pass; the capability ID must
    /// match exactly.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind) => capabilityId == CapabilityId &&
        string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only checks presence; whether the form and host context are still valid is checked later by
    /// RequireBinding.
    /// </summary>
    public bool CanHandleInteraction(string interactionId) => _bindings.ContainsKey(interactionId);

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind)) return HostInteractionResult.NotSupported(request.CapabilityId);
        // Option parsing failures return InvalidRequest before any UI dispatch.
        if (!SimpleControlOpenOptions.TryParse(request.Arguments, out SimpleControlOpenOptions options,
            out string optionError, out ArgumentValidationError? optionDiagnostic))
            return HostInteractionResult.InvalidRequest(CapabilityId, optionError!, optionDiagnostic);
        // The first UI pass only tries to attach. Any non-null result, including NotReady or
        // InvalidRequest, is returned as is. A null result means no semantic parent is open at
        // all, and only then is a new owned parent opened through the modal dispatcher.
        return Observe(() => OnUi(request.CancellationToken, () => TryAttach(options)) ??
            _modal.Invoke<HostInteractionResult>(System.Windows.Application.Current?.Dispatcher, request.CancellationToken,
                publish => { var host = RequireHost(); var scope = ArcGisSimpleControlHostContext.ResolveScope(host, options);
                // Attaching is retried here so a parent that appeared after the first pass is
                // reused rather than duplicated.
                var existing = TryAttach(host, scope, options.SurfaceId); if (existing != null) return existing;
                var id = $"simpleControl:{Guid.NewGuid():N}"; Binding? binding = null;
                // The callback rechecks that the host is still running and that the editor's model
                // is the same instance captured above; otherwise it throws and no binding is
                // registered.
                ModelModule.ModelModule.EditSimpleControl(scope.Item1, scope.Item2, id, semantic =>
                { _ = RequireHost(); if (!ReferenceEquals(host.Model, semantic.Model)) throw new InvalidOperationException(
                    "The native model changed before opening Simple Controls.");
                    semantic.SetOwnerAvailability(_hostIsRunning);
                    // Registered as owned. The success result is published when the form is first
                    // shown, so the caller receives the session while the parent is on screen.
                    binding = Register(id, (System.Windows.Forms.Form)semantic, semantic, host, true); binding.Form.Shown += (_, _) =>
                    publish(Success(CreateSession(binding, true), "Native Simple Control parent opened; no controls applied.")); });
                // A null binding means the callback never ran. Otherwise the final state is
                // reported through Completed once EditSimpleControl returns.
                return binding == null ? HostInteractionResult.NotReady(CapabilityId, "Native Simple Control parent did not open.") :
                    Completed(binding.Semantic.ReadState(), "Native Simple Control parent closed."); }));
    }

    /// <summary>
    /// Convenience overload that captures the host and resolves the scope from the options.
    /// </summary>
    private HostInteractionResult? TryAttach(SimpleControlOpenOptions options) { var host = RequireHost();
        return TryAttach(host, ArcGisSimpleControlHostContext.ResolveScope(host, options), options.SurfaceId); }

    private HostInteractionResult? TryAttach(SimpleControlReadHostInfo host,
        (int AssetType, string AssetId) scope, string? surfaceId)
    {
        // Holds every live form that implements the semantic parent interface, whatever its scope.
        // It is kept so that "none open" can be told apart from "open but incompatible".
        var raw = _surfaces.Registry.SnapshotRaw().Where(s => !s.IsDisposed && s.Form is ISimpleControlSemanticParent).ToArray();
        // Narrows the list to parents whose scope matches, and whose surface ID matches when one
        // was supplied.
        var semanticParents = raw.Where(s => ArcGisSimpleControlHostContext.MatchesScope(
            (ISimpleControlSemanticParent)s.Form, host, scope, SurfaceId(s), surfaceId)).ToArray();
        if (semanticParents.Length > 1) return HostInteractionResult.NotReady(CapabilityId,
            "Multiple compatible Simple Control parents exist; provide an exact surfaceId.");
        if (semanticParents.Length == 0)
        {
            // An explicit surfaceId that matches nothing is treated as a caller error, with a
            // diagnostic that JSON-encodes the given value.
            if (surfaceId != null) return HostInteractionResult.InvalidRequest(CapabilityId,
                "surfaceId does not identify a compatible native Simple Control parent.",
                new ArgumentValidationError { Code = "unknown", Path = "arguments.surfaceId",
                    Expected = "an exact current compatible parent surface ID", Actual = JsonSerializer.Serialize(surfaceId),
                    Hint = "Read the current surface registry and use its returned surface ID for this native scope." });
            // Returns null only when no semantic parent exists, which tells Open to create one. If
            // some exist but none is compatible, the result is NotReady.
            return raw.Length == 0 ? null :
                HostInteractionResult.NotReady(CapabilityId, "A conflicting native Simple Control editor is already open.");
        }
        var semanticParent = semanticParents[0];
        // A parent that already has an interaction ID is not attached a second time; the caller is
        // told to keep using the existing ID.
        if (!string.IsNullOrEmpty(semanticParent.InteractionId)) return HostInteractionResult.NotReady(CapabilityId,
            "This Simple Control parent already has an interaction owner. Continue using its existing interactionId.");
        // Attached parents are registered as not owned, so the modal dispatcher treats them as
        // forms this adapter did not open.
        var binding = Register("simpleControl:" + Guid.NewGuid().ToString("N"), semanticParent.Form,
            (ISimpleControlSemanticParent)semanticParent.Form, host, false);
        return Success(CreateSession(binding, true), "Attached native Simple Control parent; pending text was not applied.");
    }
    /// <summary>
    /// Derives the surface ID from the window handle in lowercase hex; a handle of 0x1A2B gives
    /// "simpleControl:1a2b".
    /// </summary>
    private static string SurfaceId(ArcGisRawVisibleSurfaceInfo surface) =>
        $"simpleControl:{(long)surface.Handle:x}";

    /// <summary>
    /// Fails if the registry already shows another interaction on this form. It then records the
    /// binding in both the registry and the dictionary. The owned flag selects which dispatcher
    /// registration is used; both cleanup callbacks remove the dictionary entry and unregister the
    /// interaction.
    /// </summary>
    private Binding Register(string id, System.Windows.Forms.Form form, ISimpleControlSemanticParent semantic,
        SimpleControlReadHostInfo host, bool owned)
    {
        var existing = _surfaces.Registry.SnapshotRaw().FirstOrDefault(s => ReferenceEquals(s.Form, form));
        if (!string.IsNullOrEmpty(existing?.InteractionId))
            throw new InvalidOperationException("The native Simple Control parent acquired another interaction owner.");
        var binding = new Binding(id, form, semantic, host);
        _surfaces.RegisterInteraction(id, form); _bindings[id] = binding;
        if (owned) _modal.RegisterMcpOwnedForm(id, form, () => { _bindings.TryRemove(id, out _);
            _surfaces.UnregisterInteraction(id); });
        else _modal.RegisterAttachedForm(id, form, () => { _bindings.TryRemove(id, out _);
            _surfaces.UnregisterInteraction(id); });
        return binding;
    }

    /// <summary>
    /// Uses descriptions on the session elements, unlike the sessions built after edits and
    /// commands.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request) => Observe(() =>
        OnUi(request.CancellationToken, () => Success(CreateSession(RequireBinding(request.InteractionId), true))));

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        // The value is validated before dispatching to the UI thread, so malformed input never
        // reaches the native form.
        var failure = SimpleControlInteractionArguments.ValidateValue(request.Value);
        if (failure != null) return HostInteractionResult.InvalidRequest(CapabilityId, failure.Message, failure);
        return Observe(() => OnUi(request.CancellationToken, () =>
        { var binding = RequireBinding(request.InteractionId); var element = RequireElement(binding, request.ElementId);
            // A field counts as editable only if it is in assist mode and exposes no commands;
            // commands and read-only values are rejected with an invalidValue diagnostic.
            if (element.Mode != "assist" || element.SupportedCommands.Count != 0) return HostInteractionResult.InvalidRequest(CapabilityId,
                "This Simple Control element is not an editable field.", ElementDiagnostic(request.ElementId,
                    "an enabled editable field", "This Simple Control element is not an editable field.", "invalidValue"));
            // Only stages text in the native field; the applied controls and the model stay
            // unchanged.
            binding.Semantic.SetValue(request.ElementId, request.Value.GetString());
            return Success(CreateSession(binding), "Native field staged; applied controls unchanged."); }));
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        // The command allowlist, argument validation and the execution-authorization fields are
        // all checked before any UI work.
        if (!SimpleControlInteractionContract.Commands.Contains(request.ElementId))
            return HostInteractionResult.InvalidRequest(CapabilityId, "Unsupported Simple Control command.",
                ElementDiagnostic(request.ElementId, "an enabled command from the current Simple Control session", "Unsupported Simple Control command."));
        var failure = SimpleControlInteractionArguments.ValidateCommandArguments(request.Arguments);
        if (failure != null) return HostInteractionResult.InvalidRequest(CapabilityId, failure.Message, failure);
        var execute = SimpleControlInteractionContract.ExecuteCommands.Contains(request.ElementId);
        // Execute-class commands need both an execution start and an approved preview; missing
        // either returns NotReady without touching the form.
        if (execute && (request.ExecutionStart == null || request.ApprovedExecutionPreview == null))
            return HostInteractionResult.NotReady(CapabilityId, "Saving requires the existing prepared Execute authorization.");
        return Observe(() => OnUi(request.CancellationToken, () =>
        {
            var binding = RequireBinding(request.InteractionId); RequireElement(binding, request.ElementId);
            HostInteractionResult? rejection = null;
            // Runs inside InvokeCommand for execute commands only. It re-resolves the binding,
            // then revalidates the request against a fresh session and a newly captured execution
            // context. It returns the rejection message, or null to allow the apply.
            string? apply() { var current = RequireBinding(binding.Id);
                rejection = SimpleControlInteractionContract.RevalidateApply(request, CreateSession(current), _executionContext.Capture()); return rejection?.Message; }
            string reservation;
            ModelModule.SimpleControlParentSemanticState state;
            // Add and edit open a child dialog. The open is reserved now and posted with
            // BeginInvoke, so this UI call finishes and returns state before the child actually
            // opens.
            if (request.ElementId is "add" or "edit")
            {
                reservation = binding.Semantic.ReserveChildOpen(request.ElementId);
                try { binding.Form.BeginInvoke(new Action(() => {
                    // If the binding is no longer valid when the posted open runs, the reservation
                    // is cancelled rather than left pending.
                    try { RequireBinding(binding.Id); binding.Semantic.InvokeReservedChildOpen(reservation, request.ElementId); }
                    catch (InvalidOperationException) { binding.Semantic.CancelChildOpen(reservation); }
                })); } catch { binding.Semantic.CancelChildOpen(reservation); throw; }
                // Read after reserving, so it reflects the pending open rather than an opened
                // child.
                state = binding.Semantic.ReadState();
            }
            else { if (execute &&
                (rejection = HostInteractionExecutionGuard.RequireAuthorizedStart(request,
                    CreateSession(binding))) != null)
                    return rejection;
                state = binding.Semantic.InvokeCommand(request.ElementId, execute ? apply : null);
            }
            // Completed decides among Cancelled, NotReady and Success from the resulting state.
            return Completed(state, "Simple Control command completed."); }));
    }

    /// <summary>
    /// Throws rather than returning a result; callers run inside Observe, which turns the exception
    /// message into a NotReady result.
    /// </summary>
    private SimpleControlReadHostInfo RequireHost()
    {
        if (!_hostIsRunning()) throw new InvalidOperationException("The owning MCP host generation is not running.");
        var host = ArcGisSimpleControlHostContext.CaptureCurrent();
        var availability = ArcGisSimpleControlHostContext.Availability(host);
        if (!availability.IsAvailable) throw new InvalidOperationException(availability.UnavailableReason);
        return host;
    }

    private Binding RequireBinding(string id)
    {
        var host = RequireHost();
        // The binding must exist, its form must not be disposed, and the registry must still map
        // this ID to the same form instance.
        if (!_bindings.TryGetValue(id, out var binding) || binding.Form.IsDisposed
            || !_surfaces.TryGetRegisteredForm(id, out var current) || !ReferenceEquals(current, binding.Form))
            throw new InvalidOperationException("The native Simple Control interaction owner is no longer available.");
        // Model instance, project identity and version must all equal the snapshot taken at
        // registration; any change invalidates the interaction.
        if (!ReferenceEquals(host.Model, binding.Host.Model) || host.ProjectIdentity != binding.Host.ProjectIdentity
            || host.Version != binding.Host.Version) throw new InvalidOperationException(
                "The owning Simple Control project/model/scenario context changed.");
        return binding;
    }

    private HostInteractionElement RequireElement(Binding binding, string id)
    {
        // Builds a fresh session so element availability reflects the current native state, not a
        // cached one.
        var element = CreateSession(binding).Elements.SingleOrDefault(e => e.ElementId == id);
        if (element == null) { var unavailable = new InvalidOperationException(
            "Simple Control element is unavailable in the current native state.");
            // The diagnostic is stored in Exception.Data under the ArgumentValidationError type
            // key. Disabled or hidden elements throw without one.
            unavailable.Data[typeof(ArgumentValidationError)] = ElementDiagnostic(id,
                "an element from the current Simple Control session", unavailable.Message);
            throw unavailable; }
        if (!element.IsEnabled || !element.IsVisible) throw new InvalidOperationException(
            "Simple Control element is unavailable in the current native state.");
        return element;
    }

    private HostInteractionSession CreateSession(Binding binding, bool includeDescriptions = false)
    {
        var state = binding.Semantic.ReadState();
        // Idle means the mapping is valid, no child is opening or open, and the parent is not
        // closed; mutable also excludes executing. For example, with a selected control and
        // Executing true, add, edit and remove are disabled, while close stays enabled because
        // idle ignores Executing.
        var idle = state.MappingValid && !state.ChildOpening && !state.ChildOpen && !state.Closed;
        var mutable = idle && !state.Executing;
        var child = state.SelectedControlUid != null && mutable;
        // This scope object is attached to save and close. It includes the editor text, the
        // selection and a hash of all controls serialized from the model, so any change to the
        // model's controls or the editor alters it.
        var scope = new { binding.Host.ProjectIdentity, binding.Host.Version, binding.Host.Registry.ActiveScenario,
            binding.Semantic.AssetType, binding.Semantic.AssetId, state.EditorText,
            state.SelectionStart, state.SelectionLength, state.SelectedControlUid, state.MappingValid, state.Dirty,
            controlsHash = ArcGisSimpleControlHostContext.Hash(JsonSerializer.Serialize(SimpleControlService.Read(
                binding.Semantic.Model, null))), scopeKind = string.IsNullOrEmpty(binding.Semantic.AssetId)
            ? "fullCollection" : "assetScoped", visibleHost = true, modelMemoryOnly = true };
        // The controls list is capped at 200 entries while controlCount reports the full count;
        // 350 controls yield 200 listed and a controlCount of 350.
        var elements = new System.Collections.Generic.List<HostInteractionElement>
        {
            SimpleControlInteractionContract.Value("surfaceKind", "simpleControl"),
            SimpleControlInteractionContract.Value("controls", state.Controls.Take(200).ToArray()),
            SimpleControlInteractionContract.Value("controlCount", state.Controls.Count),
            SimpleControlInteractionContract.Value("selectedControlUid", state.SelectedControlUid?.ToString(), true, mutable, includeDescriptions),
            SimpleControlInteractionContract.Value("dirty", state.Dirty),
            SimpleControlInteractionContract.Value("mappingValid", state.MappingValid),
            SimpleControlInteractionContract.Value("childOpening", state.ChildOpening),
            SimpleControlInteractionContract.Value("childOpen", state.ChildOpen),
            SimpleControlInteractionContract.Value("childMode", state.ChildMode),
            SimpleControlInteractionContract.Value("executing", state.Executing),
            SimpleControlInteractionContract.Value("applied", state.Applied),
            SimpleControlInteractionContract.Value("lastError", state.LastError),
            SimpleControlInteractionContract.Command("add", "assist", mutable, null, includeDescriptions),
            SimpleControlInteractionContract.Command("edit", "assist", child, null, includeDescriptions),
            SimpleControlInteractionContract.Command("remove", "assist", child, null, includeDescriptions),
            SimpleControlInteractionContract.Command("childAccept", "assist", state.MappingValid && state.ChildOpen && !state.Executing, null, includeDescriptions),
            SimpleControlInteractionContract.Command("childCancel", "assist", state.ChildOpen && !state.Executing, null, includeDescriptions),
            SimpleControlInteractionContract.Command("save", "execute", idle && state.Dirty, scope, includeDescriptions),
            SimpleControlInteractionContract.Command("close", "execute", idle, scope, includeDescriptions),
            SimpleControlInteractionContract.Command("discard", "assist", !state.ChildOpen && !state.Closed && !state.Executing, null, includeDescriptions)
        };
        // Child-editor fields are added only while child state exists. Setting is enabled only
        // when SettingEnabled holds and Status is "Setting". Level, time and clockTime depend on
        // the control type being Below/Above, Timer or TimeOfDay. The asset fields lock when the
        // link is locked.
        var childState = state.Child;
        if (childState != null)
        {
            elements.AddRange(new[]
            {
                SimpleControlInteractionContract.Value("assetType", childState.AssetType, true, !childState.LinkLocked, includeDescriptions),
                SimpleControlInteractionContract.Value("assetId", childState.AssetId, true, !childState.LinkLocked, includeDescriptions),
                SimpleControlInteractionContract.Value("status", childState.Status, true, true, includeDescriptions),
                SimpleControlInteractionContract.Value("setting", childState.Setting, true, childState.SettingEnabled && childState.Status == "Setting", includeDescriptions),
                SimpleControlInteractionContract.Value("controlType", childState.ControlType, true, true, includeDescriptions),
                SimpleControlInteractionContract.Value("nodeId", childState.NodeId, true, childState.NodeEnabled, includeDescriptions),
                SimpleControlInteractionContract.Value("level", childState.Level, true, childState.ControlType is "Below" or "Above", includeDescriptions),
                SimpleControlInteractionContract.Value("time", childState.Time, true, childState.ControlType == "Timer", includeDescriptions),
                SimpleControlInteractionContract.Value("clockTime", childState.ClockTime, true, childState.ControlType == "TimeOfDay", includeDescriptions),
                SimpleControlInteractionContract.Value("assetTypeOptions", childState.AssetTypes, false, true, false),
                SimpleControlInteractionContract.Value("statusOptions", childState.Statuses, false, true, false),
                SimpleControlInteractionContract.Value("controlTypeOptions", childState.ControlTypes, false, true, false),
                SimpleControlInteractionContract.Value("statement", childState.Statement, false, true, false)
            });
        }
        return new HostInteractionSession { InteractionId = binding.Id,
            CapabilityId = CapabilityId, HostKind = "arcgis", Elements = elements };
    }

    /// <summary>
    /// Host is the context snapshot taken at registration, which RequireBinding compares against
    /// the live context.
    /// </summary>
    private sealed record Binding(string Id, System.Windows.Forms.Form Form, ISimpleControlSemanticParent Semantic, SimpleControlReadHostInfo Host);
    /// <summary>
    /// Cancellation takes precedence over LastError; a non-empty LastError becomes NotReady
    /// carrying the same payload; otherwise the result is Success.
    /// </summary>
    private static HostInteractionResult Completed(SimpleControlParentSemanticState state, string message)
    {
        var payload = new { state.Applied, state.Closed, state.Cancelled, state.LastError,
            listCommand = "model.simpleControl.list" };
        if (state.Cancelled) return HostInteractionResult.Cancelled(CapabilityId, nameof(ArcGisSimpleControlInteractionAdapter), payload, message);
        return !string.IsNullOrEmpty(state.LastError) ? HostInteractionResult.NotReady(CapabilityId, state.LastError, payload) :
            Success(payload, message);
    }
    private static HostInteractionResult Success(object payload, string? message = null) =>
        HostInteractionResult.Success(CapabilityId, nameof(ArcGisSimpleControlInteractionAdapter), payload, message);
    /// <summary>
    /// Runs the action on the WPF application dispatcher at Normal priority, honouring the
    /// cancellation token.
    /// </summary>
    private static T OnUi<T>(System.Threading.CancellationToken token, Func<T> action) =>
        ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, token, action,
            System.Windows.Threading.DispatcherPriority.Normal);

    /// <summary>
    /// Cancellation is rethrown so callers see it as cancellation; every other exception becomes
    /// NotReady with its message and any diagnostic extracted from it.
    /// </summary>
    private static HostInteractionResult Observe(Func<HostInteractionResult> operation)
    {
        try { return operation(); }
        catch (OperationCanceledException) { throw; }
        catch (Exception e) { return HostInteractionResult.NotReady(
            CapabilityId, e.Message, null, AssetLofInteractionArguments.GetDiagnostic(e)); }
    }
    /// <summary>
    /// Actual is the JSON-encoded element ID, so the ID save is reported as "save" with quotes.
    /// Code defaults to "unknown" unless the caller gives one.
    /// </summary>
    private static ArgumentValidationError ElementDiagnostic(string id, string expected, string message,
        string code = "unknown") => new() { Code = code, Path = "elementId", Expected = expected,
            Actual = JsonSerializer.Serialize(id), Message = message,
            Hint = "Read the current session and use an exact enabled elementId with its SupportedCommands." };
}
