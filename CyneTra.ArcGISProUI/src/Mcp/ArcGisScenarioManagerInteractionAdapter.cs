/*
 * Exposes the host's native Scenario Manager dialog as a semantic interaction surface. Open either
 * attaches to one already-visible scenario designer form for the active asset category, or
 * launches a new one through the native launcher and polls until it appears. Both paths register a
 * ParentBinding keyed by a trimmed interaction id. GetState, SetElement and InvokeElement look
 * that binding up, run their work on the WPF UI dispatcher, and answer with a session snapshot
 * that CreateSession rebuilds from the form's semantic state. A Twin Set assignment is first
 * staged on the binding and only later written to the form by a separate command.
 */
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Model;
using CyneTra.AssetModule;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core.Common;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using HostWindow = System.Windows.Window;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Every public entry point resolves a binding first and then marshals to the UI thread. The only
/// shared mutable state is the binding table, which is guarded by _gate.
/// </summary>
internal sealed class ArcGisScenarioManagerInteractionAdapter : IHostInteractionAdapter
{
    private const string HostKind = "arcgis";
    private const string SurfaceKind = "scenarios";
    /// <summary>
    /// Prefixes both kinds of id this adapter creates. GUID-based ids use the N format, giving 32
    /// hex digits. Handle-based ids use the lowercase hex of the window handle, for example handle
    /// 0x1A2B gives "scenarios:1a2b".
    /// </summary>
    private const string InteractionPrefix = "scenarios:";
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
    private readonly LiveArcGisTwinSetsCatalogHostContext _context;
    /// <summary>
    /// Set at construction. It is read only in CreateSession, where it feeds the
    /// mutationExecutionEnabled element and the enabled flags of execute-mode commands.
    /// InvokeElement does not check it directly.
    /// </summary>
    private readonly bool _executeEnabled;
    /// <summary>
    /// The lock covers only dictionary operations and the disposed check in TryGetBinding. Semantic
    /// and resolver calls run outside it.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keys are trimmed by NormalizeInteractionId before use, but comparison is ordinal.
    /// Surrounding spaces therefore do not matter, while letter case does.
    /// </summary>
    private readonly Dictionary<string, ParentBinding> _bindings = new(StringComparer.Ordinal);
    /// <summary>
    /// Element ids accepted by SetElement. Any other id is rejected before the UI thread is
    /// involved. "name" and "comment" correspond to the child-dialog elements that CreateSession
    /// adds.
    /// </summary>
    private static readonly HashSet<string> SettableElements = new(StringComparer.Ordinal)
    {
        "selectedScenario",
        "selectedAssetType",
        "pendingTwinSetAssignment",
        "name",
        "comment",
    };
    private static readonly HashSet<string> Commands = new(StringComparer.Ordinal)
    {
        "create",
        "delete",
        "applyTwinSetAssignment",
        "refresh",
        "close",
        "confirm",
        "cancel",
        "makeCurrent",
    };
    /// <summary>
    /// These commands must pass HostInteractionExecutionGuard.RequireAuthorizedStart in
    /// InvokeElement. They are the same four commands that CreateSession publishes with mode
    /// "execute".
    /// </summary>
    private static readonly HashSet<string> ExecuteCommands = new(StringComparer.Ordinal)
    {
        "delete",
        "applyTwinSetAssignment",
        "confirm",
        "makeCurrent",
    };

    internal ArcGisScenarioManagerInteractionAdapter(
        ArcGisMcpVisibleSurfaceResolver surfaceResolver,
        ArcGisModalUiDispatcher modalUiDispatcher,
        bool executeEnabled)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
        _executeEnabled = executeEnabled;
        // The catalog context is built here rather than passed in. Capture is called anew on each
        // use, so this adapter keeps no cached snapshot of availability, category or version.
        _context = new LiveArcGisTwinSetsCatalogHostContext("Scenario Manager");
    }

    /// <summary>
    /// Each accessor takes its own Capture, so the two values come from separate snapshots.
    /// </summary>
    internal CapabilityAvailability GetAvailability() => _context.Capture().Availability;
    internal string GetAvailabilityVersion() => _context.Capture().Version;

    /// <summary>
    /// The capability id must match exactly, while the host kind ignores case. "ArcGIS" is
    /// therefore accepted, but "Model.Scenarios.Open" is not.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind) =>
        string.Equals(capabilityId, "model.scenarios.open", StringComparison.Ordinal)
        && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// True only when TryGetBinding finds a non-disposed form, either in the local table or through
    /// the resolver's registered forms.
    /// </summary>
    public bool CanHandleInteraction(string interactionId) => TryGetBinding(interactionId, out _);
    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }
        // surfaceId may come back null. A null surfaceId means "use the single visible parent, or
        // launch one if there is none".
        if (!ScenarioManagerInteractionArguments.TryParseOpenArguments(
                request.Arguments, out var surfaceId, out var surfaceMessage, out var surfaceError))
        {
            return HostInteractionResult.InvalidRequest(
                request.CapabilityId, surfaceMessage, surfaceError);
        }
        // Cancellation is checked once arguments are known to be valid, and is thrown rather than
        // returned as a result.
        request.CancellationToken.ThrowIfCancellationRequested();

        var context = _context.Capture();
        if (!context.Availability.IsAvailable)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                context.Availability.UnavailableReason ?? "Scenario Manager is not ready.");
        }

        try
        {
            // Discovery casts and inspects WinForms forms from the surface registry, so it runs on
            // the UI thread under the same cancellation token.
            var matches = RunOnUiThread(
                request.CancellationToken,
                () => FindMatchingParents(context.Category, surfaceId));
            // With an explicit surfaceId, exactly one match is required, so both zero and two
            // matches fail. Without one, zero matches falls through to launching a new dialog, and
            // two or more are ambiguous.
            if (surfaceId is not null && matches.Count != 1)
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    "surfaceId must identify exactly one visible Scenario Manager parent for the active domain.");
            }
            if (surfaceId is null && matches.Count > 1)
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    "Multiple Scenario Manager parents are visible for the active domain; provide surfaceId.");
            }

            if (matches.Count == 1)
            {
                return AttachExisting(request, matches[0]);
            }
            return OpenNativeParent(request, context.Category);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure, for example from the dispatcher or the native launcher, is
            // reported as NotReady with the exception text appended.
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Scenario Manager dialog failed to open. " + ex.Message);
        }
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
        {
            // The request carries only an interaction id, so the fixed capability id is reported.
            return HostInteractionResult.NotSupported("model.scenarios.open");
        }
        // CreateSession reads the form handle and the semantic state, so the whole snapshot is
        // built on the UI thread.
        return RunOnUiThread(
            request.CancellationToken,
            () => HostInteractionResult.Success(
                "model.scenarios.open",
                nameof(ArcGisScenarioManagerInteractionAdapter),
                CreateSession(request.InteractionId, binding)));
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
        {
            return HostInteractionResult.NotSupported("model.scenarios.open");
        }
        if (!SettableElements.Contains(request.ElementId))
        {
            return HostInteractionResult.InvalidRequest(
                "model.scenarios.open",
                "Unsupported Scenario Manager element '" + request.ElementId + "'.");
        }

        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                var message = "Scenario Manager element was updated through the native form.";
                // A staged assignment is not written to the form here. It is checked against the
                // current native state and stored only on the binding, and InvokeElement's
                // applyTwinSetAssignment writes it later.
                if (request.ElementId == "pendingTwinSetAssignment")
                {
                    // A value that does not convert to a string becomes the empty string. That
                    // string must then appear among the native options to pass the check below.
                    var assignment = ScenarioManagerInteractionArguments.ToSemanticValue(request.Value)
                                     as string ?? string.Empty;
                    var state = binding.Semantic.ReadScenarioManagerSemanticState();
                    if (string.IsNullOrEmpty(state.SelectedScenario) ||
                        string.IsNullOrEmpty(state.SelectedAssetTypeId))
                    {
                        throw new InvalidOperationException(
                            "Select a scenario and asset type before staging a Twin Set assignment.");
                    }
                    // The comparison is ordinal, so "Set A" is rejected when the native option is
                    // "set a".
                    if (!state.TwinSetAssignment.Options.Contains(
                            assignment, StringComparer.Ordinal))
                    {
                        throw new InvalidOperationException(
                            "Twin Set assignment must match one of the native options exactly.");
                    }
                    binding.PendingTwinSetAssignment = assignment;
                    message = "Twin Set assignment was staged for approved execution.";
                }
                else
                {
                    // All other settable elements are forwarded to the form's semantic parent as
                    // converted values.
                    binding.Semantic.SetScenarioManagerSemanticValue(
                        request.ElementId,
                        ScenarioManagerInteractionArguments.ToSemanticValue(request.Value));
                    // The staged assignment was validated against the previous selection, so
                    // changing the scenario or asset type discards it.
                    if (request.ElementId is "selectedScenario" or "selectedAssetType")
                    {
                        binding.PendingTwinSetAssignment = null;
                    }
                }
                return HostInteractionResult.Success(
                    "model.scenarios.open",
                    nameof(ArcGisScenarioManagerInteractionAdapter),
                    CreateSession(request.InteractionId, binding),
                    message);
            }
            catch (InvalidOperationException ex)
            {
                return HostInteractionResult.InvalidRequest("model.scenarios.open", ex.Message);
            }
        });
    }

    /// <summary>
    /// Binds to a form found by FindMatchingParents. The candidate's registry interaction id is
    /// reused when it is present; otherwise a fresh GUID id is minted. If that id already resolves
    /// to a binding, the existing one is reported and nothing is registered again.
    /// </summary>
    private HostInteractionResult AttachExisting(
        HostInteractionOpenRequest request,
        ParentCandidate candidate)
    {
        return RunOnUiThread(request.CancellationToken, () =>
        {
            var interactionId = string.IsNullOrWhiteSpace(candidate.InteractionId)
                ? InteractionPrefix + Guid.NewGuid().ToString("N")
                : candidate.InteractionId;
            if (TryGetBinding(interactionId, out var existing))
            {
                return HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisScenarioManagerInteractionAdapter),
                    CreateSession(interactionId, existing),
                    "Attached to the existing exact Scenario Manager interaction.");
            }
            // The binding is registered before the modal dispatcher receives the form, so the
            // removal callback handed over next always has a binding to remove.
            var binding = RegisterBinding(interactionId, candidate.Form, candidate.Semantic);
            _modalUiDispatcher.RegisterAttachedForm(
                interactionId,
                candidate.Form,
                () => RemoveBinding(interactionId));
            return HostInteractionResult.Success(
                request.CapabilityId,
                nameof(ArcGisScenarioManagerInteractionAdapter),
                CreateSession(interactionId, binding),
                "Attached to the exact visible Scenario Manager parent.");
        });
    }

    /// <summary>
    /// Launches a new Scenario Manager through DocWinData.Instance.LuanchScenarioManager. The
    /// launcher call runs inside the delegate given to the modal dispatcher, and the finally block
    /// below runs only after it returns. While it runs, the tick handler's publish call is the only
    /// way a result leaves early.
    /// </summary>
    private HostInteractionResult OpenNativeParent(
        HostInteractionOpenRequest request,
        AssetCategory category)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Scenario Manager could not be opened because the UI dispatcher is not available.",
                new { reason = "uiDispatcherNotReady" });
        }
        // The launch is refused when the caller is already on the UI thread. The reason code tells
        // the caller to retry from a background thread.
        if (dispatcher.CheckAccess())
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Scenario Manager modal dialog cannot be opened synchronously from the UI thread.",
                new { reason = "modalOpenRequiresBackgroundCaller" });
        }

        // The id is minted before the launch because it doubles as the launch token. Forms created
        // inside the launch scope report it as their LaunchToken, which is how the tick handler
        // tells its own dialog apart from others.
        var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
        return _modalUiDispatcher.Invoke<HostInteractionResult>(dispatcher, request.CancellationToken, publish =>
        {
            // Both the tick handler and the finally block read these captured locals. registered
            // being non-null marks that this launch has been bound.
            ParentBinding? registered = null;
            HostInteractionResult? publishedResult = null;
            // A WinForms timer ticks through the UI thread's message loop. It can therefore keep
            // polling every 20 ms while the launcher call is running on that same thread.
            using var observer = new System.Windows.Forms.Timer
            {
                Interval = 20,
            };
            observer.Tick += (_, _) =>
            {
                // Further ticks do nothing once this launch has been bound, even if one was queued
                // before Stop took effect.
                if (registered is not null)
                {
                    return;
                }
                // Only forms carrying this launch's token count. A Scenario Manager that was
                // already visible has a different token and is ignored.
                var candidates = FindMatchingParents(category)
                    .Where(candidate => string.Equals(
                        candidate.LaunchToken, interactionId, StringComparison.Ordinal))
                    .ToArray();
                if (candidates.Length == 0)
                {
                    return;
                }
                // More than one form with the same token is treated as an error. Every one of them
                // is closed and InvalidRequest is published.
                if (candidates.Length > 1)
                {
                    observer.Stop();
                    foreach (var candidate in candidates)
                    {
                        candidate.Form.Close();
                    }
                    publishedResult = HostInteractionResult.InvalidRequest(
                        request.CapabilityId,
                        "The native Scenario Manager launcher produced multiple owned parents.");
                    publish(publishedResult);
                    return;
                }
                var created = candidates[0];
                // The timer is stopped before registering, so no second tick can bind the same
                // form again.
                observer.Stop();
                registered = RegisterBinding(interactionId, created.Form, created.Semantic);
                _modalUiDispatcher.RegisterMcpOwnedForm(
                    interactionId,
                    created.Form,
                    () => RemoveBinding(interactionId));
                publishedResult = HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisScenarioManagerInteractionAdapter),
                    CreateSession(interactionId, registered),
                    "Scenario Manager was opened through DocWinData.Instance.LuanchScenarioManager().");
                // publish hands the success result to the waiting caller while the native dialog
                // stays open for further interaction.
                publish(publishedResult);
            };
            try
            {
                observer.Start();
                // The launch scope wraps only the launcher call, so only forms created during it
                // receive this interaction id as their token.
                using (ScenarioManagerSemanticLaunchScope.Begin(interactionId))
                {
                    DocWinData.Instance.LuanchScenarioManager();
                }
            }
            finally
            {
                // The timer is stopped even when the launcher throws. If a form was bound, its
                // binding is removed once the launcher call returns, so the id stops resolving
                // after that point. RemoveBinding throws while a native child is still active.
                observer.Stop();
                if (registered is not null)
                {
                    RemoveBinding(interactionId);
                }
            }
            // If publish already ran, the same result is returned again. Otherwise the launcher
            // returned without any form being found, and NotReady is returned.
            return publishedResult ?? HostInteractionResult.NotReady(
                request.CapabilityId,
                "Scenario Manager did not produce a visible native parent.",
                new { reason = "scenarioManagerNotReady" });
        });
    }

    /// <summary>
    /// Scans the resolver's raw snapshot and keeps only forms whose type fits the category. Biota
    /// maps to frmScenarioDesigner, StormSewer and SWMM map to frmSWMMScenarioDesigner, and every
    /// other category matches nothing. When a surfaceId is given, it may equal either the registry
    /// SurfaceId or the handle-based id.
    /// </summary>
    private IReadOnlyList<ParentCandidate> FindMatchingParents(
        AssetCategory category,
        string? surfaceId = null)
    {
        var candidates = new List<ParentCandidate>();
        foreach (var visible in _surfaceResolver.Registry.SnapshotRaw())
        {
            IScenarioManagerSemanticParent? semantic = category switch
            {
                AssetCategory.Biota =>
                    visible.Form as frmScenarioDesigner,
                AssetCategory.StormSewer or AssetCategory.SWMM =>
                    visible.Form as frmSWMMScenarioDesigner,
                _ => null,
            };
            if (semantic is null)
            {
                continue;
            }
            // This is the same handle-based format that CreateSession publishes as parentIdentity,
            // so that value can be passed back as a surfaceId.
            var interactionId = InteractionPrefix +
                ((long)visible.Handle).ToString("x");
            if (surfaceId is not null &&
                !string.Equals(surfaceId, visible.SurfaceId, StringComparison.Ordinal) &&
                !string.Equals(surfaceId, interactionId, StringComparison.Ordinal))
            {
                continue;
            }
            // The candidate keeps the registry's InteractionId, not the handle-based id computed
            // above. The handle-based id is used only for matching.
            candidates.Add(new ParentCandidate(
                visible.Form,
                semantic,
                visible.InteractionId,
                semantic.ScenarioManagerSemanticLaunchToken));
        }
        return candidates;
    }

    /// <summary>
    /// Claims the form's semantic ownership under the trimmed id, then stores the binding,
    /// replacing any earlier one under that id, and finally registers the form with the surface
    /// resolver.
    /// </summary>
    private ParentBinding RegisterBinding(
        string interactionId,
        Form form,
        IScenarioManagerSemanticParent semantic)
    {
        var normalized = NormalizeInteractionId(interactionId);
        semantic.BindScenarioManagerSemanticInteractionOwner(normalized);
        var binding = new ParentBinding(form, semantic);
        lock (_gate)
        {
            _bindings[normalized] = binding;
        }
        _surfaceResolver.RegisterInteraction(normalized, form);
        return binding;
    }

    /// <summary>
    /// Looks in the local table first, skipping disposed forms. If that fails, it falls back to
    /// forms registered with the resolver that implement the semantic interface. The fallback
    /// builds a new ParentBinding on each call and does not store it, so any value staged on it is
    /// not seen by later lookups.
    /// </summary>
    private bool TryGetBinding(string interactionId, out ParentBinding? binding)
    {
        var normalized = NormalizeInteractionId(interactionId);
        lock (_gate)
        {
            if (_bindings.TryGetValue(normalized, out binding) &&
                !binding.Form.IsDisposed)
            {
                return true;
            }
        }
        if (_surfaceResolver.TryGetRegisteredForm(normalized, out var form) &&
            form is IScenarioManagerSemanticParent semantic &&
            !form.IsDisposed)
        {
            binding = new ParentBinding(form, semantic);
            return true;
        }
        binding = null;
        return false;
    }

    /// <summary>
    /// Releases semantic ownership before unregistering anything. If the release returns false, the
    /// method throws and both the table entry and the resolver entry are left in place. An id with
    /// no local binding is simply unregistered from the resolver.
    /// </summary>
    private void RemoveBinding(string interactionId)
    {
        var normalized = NormalizeInteractionId(interactionId);
        ParentBinding? existing;
        lock (_gate)
        {
            _bindings.TryGetValue(normalized, out existing);
        }
        if (existing is not null &&
            !existing.Semantic.ReleaseScenarioManagerSemanticInteractionOwner(normalized))
        {
            throw new InvalidOperationException(
                "Scenario Manager interaction cleanup is pending while a native child is active.");
        }
        _surfaceResolver.UnregisterInteraction(normalized);
        lock (_gate)
        {
            _bindings.Remove(normalized);
        }
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
        {
            return HostInteractionResult.NotSupported("model.scenarios.open");
        }
        return RunOnUiThread(request.CancellationToken, () =>
        {
            // The authorization check runs before argument validation and before any native call,
            // using a session snapshot taken at this moment.
            if (ExecuteCommands.Contains(request.ElementId))
            {
                var rejected = HostInteractionExecutionGuard.RequireAuthorizedStart(
                    request, CreateSession(request.InteractionId, binding));
                if (rejected is not null)
                {
                    return rejected;
                }
            }
            var argumentError = ScenarioManagerInteractionArguments.ValidateCommand(request.Arguments);
            if (argumentError is not null)
            {
                return HostInteractionResult.InvalidRequest(
                    "model.scenarios.open", argumentError.Message, argumentError);
            }
            // create and confirm open a native child dialog. The child slot is reserved
            // synchronously, and the actual open is posted with BeginInvoke. This call therefore
            // returns success without waiting for the child to appear.
            if (request.ElementId is "create" or "confirm")
            {
                var interactionId = NormalizeInteractionId(request.InteractionId);
                var reservation = binding.Semantic.ReserveScenarioManagerSemanticChildOpen(
                    interactionId,
                    request.ElementId);
                try
                {
                    binding.Form.BeginInvoke(() =>
                        binding.Semantic.InvokeReservedScenarioManagerSemanticChildOpen(
                            interactionId,
                            reservation,
                            request.ElementId));
                }
                catch
                {
                    // If posting fails, the reservation is cancelled so the slot does not stay
                    // held, and the original exception is rethrown.
                    binding.Semantic.CancelScenarioManagerSemanticChildOpen(
                        interactionId,
                        reservation);
                    throw;
                }
                return HostInteractionResult.Success(
                    "model.scenarios.open",
                    nameof(ArcGisScenarioManagerInteractionAdapter),
                    CreateSession(request.InteractionId, binding));
            }
            // Writes the staged value to the native "twinSetAssignment" element and then clears
            // it. Without a staged value, the InvalidOperationException is not converted here,
            // unlike in SetElement.
            if (request.ElementId == "applyTwinSetAssignment")
            {
                if (binding.PendingTwinSetAssignment is null)
                {
                    throw new InvalidOperationException("No Twin Set assignment is staged.");
                }
                binding.Semantic.SetScenarioManagerSemanticValue(
                    "twinSetAssignment",
                    binding.PendingTwinSetAssignment);
                binding.PendingTwinSetAssignment = null;
            }
            else
            {
                // Every other command is forwarded by name to the semantic parent. delete and
                // refresh also drop the staged assignment.
                binding.Semantic.InvokeScenarioManagerSemanticCommand(request.ElementId);
                if (request.ElementId is "delete" or "refresh")
                {
                    binding.PendingTwinSetAssignment = null;
                }
            }
            return HostInteractionResult.Success(
                "model.scenarios.open",
                nameof(ArcGisScenarioManagerInteractionAdapter),
                CreateSession(request.InteractionId, binding));
        });
    }

    /// <summary>
    /// Rebuilds the whole session from live state on each call. Parent-level editing and commands
    /// are allowed only while no child is open and the lifecycle state is "parent".
    /// </summary>
    private HostInteractionSession CreateSession(
        string interactionId,
        ParentBinding binding)
    {
        var state = binding.Semantic.ReadScenarioManagerSemanticState();
        var context = _context.Capture();
        var executeEnabled = _executeEnabled;
        var child = state.Child;
        var openParentCommands = child is null && state.LifecycleState == "parent";
        // Only a non-blank child validation message is surfaced, as a single warning. Parent state
        // never produces validation messages.
        var validationMessages = string.IsNullOrWhiteSpace(child?.ValidationMessage)
            ? Array.Empty<HostInteractionValidationMessage>()
            : new[]
            {
                new HostInteractionValidationMessage
                {
                    Severity = "warning",
                    Code = "nativeValidation",
                    Message = child!.ValidationMessage,
                },
            };
        // Execute-mode commands additionally need executeEnabled. refresh needs only that no child
        // is open. For example, while a child is open, only name, comment, and possibly confirm
        // and cancel can be enabled.
        var elements = new List<HostInteractionElement>
        {
            ValueElement("lifecycleState", "Lifecycle State", state.LifecycleState, "view"),
            ValueElement("domain", "Authoritative Domain", context.Category.ToString().ToLowerInvariant(), "view"),
            ValueElement("parentIdentity", "Parent Identity", InteractionPrefix +
                binding.Form.Handle.ToInt64().ToString("x"), "view"),
            ValueElement("projectReady", "Project Ready", context.Availability.IsAvailable, "view"),
            ValueElement("readinessVersion", "Readiness Version", context.Version, "view"),
            ValueElement("mutationExecutionEnabled", "Mutation Execution Enabled", executeEnabled, "view"),
            ValueElement("activeScenario", "Active Scenario", state.ActiveScenario, "view"),
            ValueElement("completionPending", "Model Completion Pending",
                state.CompletionPending, "view"),
            ValueElement("loadedModelConfirmed", "Loaded Model Confirmed",
                state.LoadedModelConfirmed, "view"),
            CommandElement("makeCurrent", "Make Current", "execute",
                openParentCommands &&
                executeEnabled &&
                state.CanMakeCurrent,
                new { state.SelectedScenario, state.ActiveScenario }),
            ValueElement("scenarioCatalog", "Scenario Catalog", new
            {
                state.ScenarioCatalog,
                state.ScenarioCount,
                state.ScenariosTruncated,
            }, "view"),
            ValueElement("selectedScenario", "Selected Scenario", new
            {
                state.SelectedScenario,
                state.SelectedScenarioParent,
                state.SelectedScenarioIsCurrent,
            }, "assist", openParentCommands),
            ValueElement("assetTypeCatalog", "Asset Types", state.AssetTypeCatalog, "view"),
            ValueElement("selectedAssetType", "Selected Asset Type",
                state.SelectedAssetTypeId, "assist", openParentCommands),
            ValueElement("twinSetAssignment", "Twin Set Assignment", state.TwinSetAssignment, "view"),
            ValueElement("pendingTwinSetAssignment", "Pending Twin Set Assignment",
                binding.PendingTwinSetAssignment, "assist",
                openParentCommands &&
                !string.IsNullOrEmpty(state.SelectedScenario) &&
                !string.IsNullOrEmpty(state.SelectedAssetTypeId)),
            CommandElement("create", "Create", "assist", openParentCommands && state.CanCreate),
            CommandElement("delete", "Delete", "execute",
                openParentCommands &&
                executeEnabled &&
                state.CanDelete,
                new { scenarioName = state.SelectedScenario }),
            CommandElement("applyTwinSetAssignment", "Apply Twin Set Assignment", "execute",
                openParentCommands &&
                executeEnabled &&
                binding.PendingTwinSetAssignment is not null,
                new
                {
                    state.SelectedScenario,
                    state.SelectedAssetTypeId,
                    currentAssignment = state.TwinSetAssignment.Value,
                    pendingAssignment = binding.PendingTwinSetAssignment,
                }),
            CommandElement("refresh", "Refresh", "view", child is null),
            CommandElement("close", "Close", "view", openParentCommands),
        };
        // Child elements exist only while a child dialog is open. name and comment are always
        // enabled, confirm needs executeEnabled and CanConfirm, and cancel needs CanCancel.
        if (child is not null)
        {
            elements.Add(ValueElement("childKind", "Child Kind", child.ChildKind, "view"));
            elements.Add(ValueElement("childMode", "Child Mode", child.Mode, "view"));
            elements.Add(ValueElement("childParentScenario", "Child Parent Scenario",
                child.ParentScenario, "view"));
            elements.Add(ValueElement("name", "Scenario Name", child.Name, "assist", true));
            elements.Add(ValueElement("comment", "Scenario Comment", child.Comment, "assist", true));
            elements.Add(CommandElement("confirm", "Confirm", "execute",
                executeEnabled &&
                child.CanConfirm,
                new
                {
                    mode = child.Mode,
                    child.ParentScenario,
                    child.Name,
                    child.Comment,
                }));
            elements.Add(CommandElement("cancel", "Cancel", "assist", child.CanCancel));
        }
        // The returned id is trimmed, and each element passes through DescribeElement before being
        // returned.
        return new HostInteractionSession
        {
            InteractionId = NormalizeInteractionId(interactionId),
            CapabilityId = "model.scenarios.open",
            HostKind = HostKind,
            ValidationMessages = validationMessages,
            Elements = elements
                .Select(ScenarioManagerInteractionArguments.DescribeElement)
                .ToArray(),
        };
    }
    /// <summary>
    /// Value elements are disabled unless enabled is passed, so "view" elements stay read-only.
    /// </summary>
    private static HostInteractionElement ValueElement(
        string id,
        string name,
        object? value,
        string mode,
        bool enabled = false) => new()
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Value = value,
            Mode = mode,
            IsEnabled = enabled,
            IsVisible = true,
        };

    /// <summary>
    /// Command elements advertise a single supported command, "invoke".
    /// </summary>
    private static HostInteractionElement CommandElement(
        string id,
        string name,
        string mode,
        bool enabled,
        object? value = null) => new()
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = mode,
            IsVisible = true,
            IsEnabled = enabled,
            Value = value,
            SupportedCommands = new[] { "invoke" },
        };

    /// <summary>
    /// Uses the current WPF application's dispatcher, which may be null, at Normal priority. How a
    /// null dispatcher is handled is left to ArcGisUiDispatcher.Invoke.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action) =>
        ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal);
    /// <summary>
    /// Null becomes the empty string. Otherwise only surrounding whitespace is removed.
    /// </summary>
    private static string NormalizeInteractionId(string? interactionId) =>
        interactionId?.Trim() ?? string.Empty;

    private sealed record ParentCandidate(
        Form Form,
        IScenarioManagerSemanticParent Semantic,
        string InteractionId,
        string LaunchToken);

    /// <summary>
    /// Pairs a form with its semantic view and holds the staged Twin Set assignment. The staged
    /// value is read and written only inside RunOnUiThread delegates.
    /// </summary>
    private sealed class ParentBinding
    {
        internal ParentBinding(
            Form form,
            IScenarioManagerSemanticParent semantic)
        {
            Form = form;
            Semantic = semantic;
        }

        internal Form Form { get; }
        internal IScenarioManagerSemanticParent Semantic { get; }
        internal string? PendingTwinSetAssignment { get; set; }
    }

    /// <summary>
    /// Reports the progress of a native activation task. Status is "modelPending" while the task
    /// runs. After success it is the observation's Status, or "failed" when that is null. A faulted
    /// or cancelled task gives "failed".
    /// </summary>
    private sealed class DeferredActivationReceipt
    {
        private readonly Task<ScenarioActivationObservation> _completion;
        public DeferredActivationReceipt(
            string interactionId,
            Task<ScenarioActivationObservation> completion)
        {
            InteractionId = interactionId;
            _completion = completion;
        }
        public string InteractionId { get; }
        public bool CommandComplete => true;
        public bool CompletionPending => !_completion.IsCompleted;
        /// <summary>
        /// Result is read only after RanToCompletion has been checked, so these getters never block
        /// or rethrow the task's exception.
        /// </summary>
        public bool LoadedModelConfirmed =>
            _completion.Status == TaskStatus.RanToCompletion &&
            _completion.Result?.LoadedModelConfirmed == true;
        public string Status
        {
            get
            {
                if (!_completion.IsCompleted)
                {
                    return "modelPending";
                }
                return _completion.Status == TaskStatus.RanToCompletion
                    ? _completion.Result?.Status ?? "failed"
                    : "failed";
            }
        }
        public string ActiveScenario =>
            _completion.Status == TaskStatus.RanToCompletion
                ? _completion.Result?.ActiveScenario ?? string.Empty
                : string.Empty;
    }

    /// <summary>
    /// Awaits without returning to the captured context. It throws unless the observation exists
    /// and its Status is exactly "complete".
    /// </summary>
    private static async Task ObserveNativeActivationAsync(
        Task<ScenarioActivationObservation> completion)
    {
        var observed = await completion.ConfigureAwait(false);
        if (observed is null || observed.Status != "complete")
        {
            throw new InvalidOperationException(
                "Native scenario continuation did not confirm complete target loading.");
        }
    }
}
