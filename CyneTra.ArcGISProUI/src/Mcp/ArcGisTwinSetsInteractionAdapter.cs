/*
 * Lets a host-interaction client drive the native Twin Sets dialog. Open checks readiness, then
 * looks on the UI thread for visible Twin Sets parent forms that match the active asset category.
 * It attaches to a single match, or launches a new parent and waits for it to appear. Each parent
 * is bound under a trimmed interaction id in a locked dictionary, and the surface resolver's
 * registrations act as a fallback lookup. GetState, SetElement and InvokeElement resolve that id
 * to the form's semantic interface and rebuild the session payload from its current state after
 * each call.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Model;
using CyneTra.ArcGISProUI.VisibleSurfaces;
using CyneTra.AssetModule;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Serves only the "model.twinSets.open" capability on the "arcgis" host. Every result and payload
/// it returns is built against that capability id.
/// </summary>
internal sealed class ArcGisTwinSetsInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// CanOpen compares this ignoring case, but sessions report it exactly as written here.
    /// </summary>
    private const string HostKind = "arcgis";
    private const string SurfaceKind = "twinSets";
    /// <summary>
    /// Prefixes every id this class generates: GUID ids from AttachExisting and OpenNativeParent,
    /// and handle-based ids from FindMatchingParents and CreateSession.
    /// </summary>
    private const string InteractionPrefix = "twinSets:";
    /// <summary>
    /// SetElement rejects any other element id before it reaches the UI thread. The session reports
    /// many more elements, but the extra ones are view-only.
    /// </summary>
    private static readonly HashSet<string> SettableElements = new(StringComparer.Ordinal)
    {
        "selectedTypeId",
        "selectedTwinSetName",
        "mergeTarget",
        "name",
        "applySelection",
    };
    /// <summary>
    /// InvokeElement accepts these ids only. The four create and clone commands open a native child
    /// asynchronously, while the rest run synchronously on the UI thread.
    /// </summary>
    private static readonly HashSet<string> Commands = new(StringComparer.Ordinal)
    {
        "create",
        "createGlobal",
        "createFromSelection",
        "clone",
        "merge",
        "delete",
        "refresh",
        "close",
        "confirm",
        "cancel",
    };
    /// <summary>
    /// These commands need HostInteractionExecutionGuard authorization. They match the commands and
    /// child actions that CreateSession marks with mode "execute".
    /// </summary>
    private static readonly HashSet<string> ExecuteCommands = new(StringComparer.Ordinal)
    {
        "merge",
        "delete",
        "confirm",
    };

    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
    private readonly LiveArcGisTwinSetsCatalogHostContext _context;
    /// <summary>
    /// Fixed at construction. It only gates whether execute-mode commands are reported as enabled
    /// and exposes the flag as a view element.
    /// </summary>
    private readonly bool _executeEnabled;
    /// <summary>
    /// Guards _bindings only. Calls into the resolver and the semantic interface happen outside the
    /// lock.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keys are normalized ids compared ordinally, so "twinSets:AB" and "twinSets:ab" are separate
    /// entries.
    /// </summary>
    private readonly Dictionary<string, ParentBinding> _bindings = new(StringComparer.Ordinal);

    internal ArcGisTwinSetsInteractionAdapter(
        ArcGisMcpVisibleSurfaceResolver surfaceResolver,
        ArcGisModalUiDispatcher modalUiDispatcher,
        bool executeEnabled)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
        _executeEnabled = executeEnabled;
        _context = new LiveArcGisTwinSetsCatalogHostContext("Twin Sets");
    }

    /// <summary>
    /// Each call takes a fresh capture, so calling both methods can yield an availability and a
    /// version from different snapshots.
    /// </summary>
    internal CapabilityAvailability GetAvailability() => _context.Capture().Availability;

    internal string GetAvailabilityVersion() => _context.Capture().Version;

    public bool CanOpen(string capabilityId, string hostKind)
    {
        // Host kind ignores case, so "ArcGIS" is accepted; the capability id must match exactly.
        return string.Equals(capabilityId, "model.twinSets.open", StringComparison.Ordinal) &&
            string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);
    }

    public bool CanHandleInteraction(string interactionId)
    {
        // Also true for ids found only through the resolver's registered forms, not just ids bound
        // here.
        return TryGetBinding(interactionId, out _);
    }

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        // A null surfaceId means no specific parent was requested.
        if (!TwinSetsInteractionArguments.TryParseOpenArguments(request.Arguments, out var surfaceId, out var validationMessage, out var validationError))
        {
            return HostInteractionResult.InvalidRequest(request.CapabilityId, validationMessage, validationError);
        }

        // Cancellation throws here instead of returning a result, before any state is captured.
        request.CancellationToken.ThrowIfCancellationRequested();
        var context = _context.Capture();
        if (!context.Availability.IsAvailable)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                context.Availability.UnavailableReason ?? "Twin Sets is not ready.");
        }

        try
        {
            // The search runs on the UI thread because it reads form properties.
            var parents = RunOnUiThread(
                request.CancellationToken,
                () => FindMatchingParents(context.Category, surfaceId));

            // An explicit surfaceId never falls back to launching. Zero matches and two or more
            // matches are both rejected.
            if (surfaceId is not null && parents.Count != 1)
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    "surfaceId must identify exactly one visible Twin Sets parent for the active domain.");
            }

            // Without surfaceId: zero matches launches a new parent, one attaches, and more than
            // one is ambiguous.
            if (surfaceId is null && parents.Count > 1)
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    "Multiple Twin Sets parents are visible for the active domain; provide surfaceId.");
            }

            return parents.Count == 1
                ? AttachExisting(request, parents[0])
                : OpenNativeParent(request, context.Category);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so callers see it as cancellation. Every other exception,
            // including failures inside the UI dispatch, becomes NotReady with the exception
            // message.
            throw;
        }
        catch (Exception ex)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                $"Twin Sets dialog failed to open. {ex.Message}");
        }
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
        {
            return HostInteractionResult.NotSupported("model.twinSets.open");
        }

        // The payload is built on the UI thread because CreateSession reads live form state.
        return RunOnUiThread(request.CancellationToken, () =>
            HostInteractionResult.Success(
                "model.twinSets.open",
                nameof(ArcGisTwinSetsInteractionAdapter),
                payload: CreateSession(request.InteractionId, binding)));
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
        {
            return HostInteractionResult.NotSupported("model.twinSets.open");
        }

        if (!SettableElements.Contains(request.ElementId))
        {
            return HostInteractionResult.InvalidRequest(
                "model.twinSets.open",
                $"Unsupported Twin Sets element '{request.ElementId}'.");
        }

        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                // InvalidOperationException from the semantic setter becomes InvalidRequest
                // carrying its message. Other exceptions propagate to the caller.
                binding.Semantic.SetTwinSetsSemanticValue(
                    request.ElementId,
                    TwinSetsInteractionArguments.ToSemanticValue(request.Value));
                return HostInteractionResult.Success(
                    "model.twinSets.open",
                    nameof(ArcGisTwinSetsInteractionAdapter),
                    payload: CreateSession(request.InteractionId, binding),
                    message: "Twin Sets element was updated through the native form.");
            }
            catch (InvalidOperationException ex)
            {
                return HostInteractionResult.InvalidRequest(
                    "model.twinSets.open",
                    ex.Message);
            }
        });
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
        {
            return HostInteractionResult.NotSupported("model.twinSets.open");
        }

        if (!Commands.Contains(request.ElementId))
        {
            return HostInteractionResult.InvalidRequest(
                "model.twinSets.open",
                $"Unsupported Twin Sets command '{request.ElementId}'.");
        }

        // These commands open a native child form instead of changing state directly, so they take
        // a separate path.
        if (request.ElementId is "create" or "createGlobal" or "createFromSelection" or "clone")
        {
            // The delegate returns null on success and a failure result otherwise.
            var childOpenFailure = RunOnUiThread<HostInteractionResult?>(request.CancellationToken, () =>
            {
                var invalid = TwinSetsInteractionArguments.ValidateCommand(request.Arguments);
                if (invalid is not null)
                {
                    return HostInteractionResult.InvalidRequest(
                        "model.twinSets.open",
                        invalid.Message,
                        invalid);
                }
                // The child slot is reserved synchronously, and the open itself is queued with
                // BeginInvoke so this call does not wait for the child to finish opening.
                var interactionId = NormalizeInteractionId(request.InteractionId);
                var reservation = binding.Semantic.ReserveTwinSetsSemanticChildOpen(
                    interactionId,
                    request.ElementId);
                try
                {
                    binding.Form.BeginInvoke(new Action(() =>
                        binding.Semantic.InvokeReservedTwinSetsSemanticChildOpen(
                            interactionId,
                            reservation,
                            request.ElementId)));
                }
                catch
                {
                    // If queuing fails, the reservation is released first so the parent is not
                    // left holding a pending child, and then the exception propagates.
                    binding.Semantic.CancelTwinSetsSemanticChildOpen(
                        interactionId,
                        reservation);
                    throw;
                }
                return null;
            });
            if (childOpenFailure is not null)
            {
                return childOpenFailure;
            }

            // A second UI hop builds the payload. It reflects whatever the form reports at that
            // moment, which may be before the queued child open has run.
            return RunOnUiThread(request.CancellationToken, () =>
                HostInteractionResult.Success(
                    "model.twinSets.open",
                    nameof(ArcGisTwinSetsInteractionAdapter),
                    payload: CreateSession(request.InteractionId, binding)));
        }

        var commandFailure = RunOnUiThread<HostInteractionResult?>(request.CancellationToken, () =>
        {
            if (ExecuteCommands.Contains(request.ElementId))
            {
                // The guard is checked against the current session before the arguments are
                // validated. Any non-null guard result is returned unchanged.
                var guard = HostInteractionExecutionGuard.RequireAuthorizedStart(
                    request,
                    CreateSession(request.InteractionId, binding));
                if (guard is not null)
                {
                    return guard;
                }
            }

            var invalidCommand = TwinSetsInteractionArguments.ValidateCommand(request.Arguments);
            if (invalidCommand is not null)
            {
                return HostInteractionResult.InvalidRequest(
                    "model.twinSets.open",
                    invalidCommand.Message,
                    invalidCommand);
            }

            // Runs synchronously on the UI thread, so the follow-up payload below already reflects
            // the command's effect on state.
            binding.Semantic.InvokeTwinSetsSemanticCommand(request.ElementId);
            return null;
        });
        if (commandFailure is not null)
        {
            return commandFailure;
        }

        return RunOnUiThread(request.CancellationToken, () =>
            HostInteractionResult.Success(
                "model.twinSets.open",
                nameof(ArcGisTwinSetsInteractionAdapter),
                payload: CreateSession(request.InteractionId, binding)));
    }

    private HostInteractionResult AttachExisting(
        HostInteractionOpenRequest request,
        ParentCandidate candidate)
    {
        return RunOnUiThread(request.CancellationToken, () =>
        {
            // Reuses the resolver's id for the visible form when it has one; otherwise a fresh
            // GUID id is generated.
            var interactionId = string.IsNullOrWhiteSpace(candidate.InteractionId)
                ? InteractionPrefix + Guid.NewGuid().ToString("N")
                : candidate.InteractionId;
            // Repeated Open calls on an already bound id return the existing binding without
            // registering it again. A freshly generated GUID id never reaches this branch.
            if (TryGetBinding(interactionId, out var binding))
            {
                return HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisTwinSetsInteractionAdapter),
                    payload: CreateSession(interactionId, binding),
                    message: "Attached to the existing exact Twin Sets interaction.");
            }

            var registered = RegisterBinding(interactionId, candidate.Form, candidate.Semantic);
            // The dispatcher tracks the attached form and runs the removal callback for this id.
            _modalUiDispatcher.RegisterAttachedForm(
                interactionId,
                candidate.Form,
                () => RemoveBinding(interactionId));
            return HostInteractionResult.Success(
                request.CapabilityId,
                nameof(ArcGisTwinSetsInteractionAdapter),
                payload: CreateSession(interactionId, registered),
                message: "Attached to the exact visible Twin Sets parent.");
        });
    }

    private HostInteractionResult OpenNativeParent(
        HostInteractionOpenRequest request,
        AssetCategory category)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Twin Sets could not be opened because the UI dispatcher is not available.",
                new { errorCode = "uiDispatcherNotReady" });
        }

        // As the message states, a modal open is refused on the UI thread. The caller must be a
        // background thread that waits for the published result.
        if (dispatcher.CheckAccess())
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Twin Sets modal dialog cannot be opened synchronously from the UI thread.",
                new { errorCode = "modalOpenRequiresBackgroundCaller" });
        }
        // This id is also the launch token. Parents are matched by comparing their
        // TwinSetsSemanticLaunchToken with it, which singles out the form this launch created
        // among any other visible parents.
        var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");

        // The callback runs on the UI thread and receives publish, which the tick handler calls as
        // soon as a result is known, while the launch call further down has not yet returned.
        return _modalUiDispatcher.Invoke<HostInteractionResult>(dispatcher, request.CancellationToken, publish =>
        {
            ParentBinding? registered = null;
            HostInteractionResult? publishedResult = null;
            // A WinForms timer ticks on this UI thread, so it fires during the launch call only
            // while that call pumps messages, as a modal dialog loop does. It polls every 20 ms.
            var observer = new System.Windows.Forms.Timer { Interval = 20 };
            try
            {
                observer.Tick += (_, _) =>
                {
                    // After a parent is registered, further ticks do nothing even if the timer has
                    // not stopped yet.
                    if (registered is not null)
                    {
                        return;
                    }

                    var parents = FindMatchingParents(category);
                    var matches = parents
                        .Where(candidate => string.Equals(
                            candidate.LaunchToken,
                            interactionId,
                            StringComparison.Ordinal))
                        .ToArray();
                    if (matches.Length == 0)
                    {
                        return;
                    }
                    // Two or more parents carrying this token are all closed, and an
                    // InvalidRequest is published instead of guessing which one to keep.
                    if (matches.Length > 1)
                    {
                        observer.Stop();
                        foreach (var duplicate in matches)
                        {
                            duplicate.Form.Close();
                        }
                        publishedResult = HostInteractionResult.InvalidRequest(
                            request.CapabilityId,
                            "The native Twin Sets launcher produced multiple owned parents.");
                        publish(publishedResult);
                        return;
                    }
                    var parent = matches[0];
                    observer.Stop();
                    // The form is registered as MCP-owned with a cleanup callback, unlike the
                    // attached path in AttachExisting.
                    registered = RegisterBinding(interactionId, parent.Form, parent.Semantic);
                    _modalUiDispatcher.RegisterMcpOwnedForm(interactionId, parent.Form,
                        () => RemoveBinding(interactionId));
                    publishedResult = HostInteractionResult.Success(
                        request.CapabilityId,
                        nameof(ArcGisTwinSetsInteractionAdapter),
                        payload: CreateSession(interactionId, registered),
                        message: "Twin Sets was opened through DocWinData.Instance.LuanchTwinSets().");
                    publish(publishedResult);
                };

                try
                {
                    observer.Start();
                    // The launch runs inside a scope begun with the id, so the parent it creates
                    // can be matched by launch token.
                    using (TwinSetsSemanticLaunchScope.Begin(interactionId))
                    {
                        DocWinData.Instance.LuanchTwinSets();
                    }
                }
                finally
                {
                    // When the launch call returns, polling stops and any binding made here is
                    // removed, so the interaction ends with the dialog. RemoveBinding throws if a
                    // native child is still active.
                    observer.Stop();
                    if (registered is not null)
                    {
                        RemoveBinding(interactionId);
                    }
                }

                // When a result was published, the same result is returned here; otherwise the
                // parent never appeared and the result is twinSetsNotReady.
                return publishedResult ?? HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Twin Sets did not produce a visible native parent.",
                    new { errorCode = "twinSetsNotReady" });
            }
            finally
            {
                // The timer is disposed even if the launch or the cleanup throws.
                observer.Dispose();
            }
        });
    }
    /// <summary>
    /// Maps the category to the form type it accepts: Scada to frmAlternativeSet, Sewer or Hamoun
    /// to frmSWMMAlternativeSet. Any other category yields an empty list.
    /// </summary>
    private IReadOnlyList<ParentCandidate> FindMatchingParents(
        AssetCategory category,
        string? surfaceId = null)
    {
        var results = new List<ParentCandidate>();
        foreach (var visible in _surfaceResolver.Registry.SnapshotRaw())
        {
            ITwinSetsSemanticParent? parent = category switch
            {
                AssetCategory.Scada => visible.Form as frmAlternativeSet,
                AssetCategory.Sewer or AssetCategory.Hamoun => visible.Form as frmSWMMAlternativeSet,
                _ => null,
            };
            if (parent is null) continue;
            // A handle-based id in lowercase hex; for example, handle 0x1A2B gives
            // "twinSets:1a2b". It is used only for matching surfaceId here and is not stored in
            // the candidate.
            var interactionId = InteractionPrefix + ((long)visible.Handle).ToString("x");
            // A surfaceId may name either the resolver's SurfaceId or the handle-based id, which
            // is also what CreateSession reports as parentIdentity.
            if (surfaceId is not null &&
                !string.Equals(surfaceId, visible.SurfaceId, StringComparison.Ordinal) &&
                !string.Equals(surfaceId, interactionId, StringComparison.Ordinal))
            {
                continue;
            }
            results.Add(new ParentCandidate(
                visible.Form,
                parent,
                visible.InteractionId,
                parent.TwinSetsSemanticLaunchToken));
        }
        return results;
    }

    private ParentBinding RegisterBinding(
        string interactionId,
        Form form,
        ITwinSetsSemanticParent semantic)
    {
        // The semantic parent is bound to its owner before the entry is stored. An existing entry
        // with the same normalized id is overwritten.
        var normalized = NormalizeInteractionId(interactionId);
        semantic.BindTwinSetsSemanticInteractionOwner(normalized);
        var binding = new ParentBinding(form, semantic);
        lock (_gate)
        {
            _bindings[normalized] = binding;
        }

        // This registration is what lets TryGetBinding fall back to the resolver once the
        // dictionary entry is gone.
        _surfaceResolver.RegisterInteraction(normalized, form);
        return binding;
    }

    private bool TryGetBinding(string interactionId, out ParentBinding binding)
    {
        var normalized = NormalizeInteractionId(interactionId);
        lock (_gate)
        {
            // Entries whose form is disposed count as missing but are not removed from the
            // dictionary here.
            if (_bindings.TryGetValue(normalized, out binding!) &&
                !binding.Form.IsDisposed)
            {
                return true;
            }
        }

        // The fallback accepts any registered form that implements the semantic interface. It
        // creates a new binding each time and never caches it in _bindings.
        if (_surfaceResolver.TryGetRegisteredForm(normalized, out var form) &&
            form is ITwinSetsSemanticParent semantic &&
            !form.IsDisposed)
        {
            binding = new ParentBinding(form, semantic);
            return true;
        }

        binding = null!;
        return false;
    }

    private void RemoveBinding(string interactionId)
    {
        var normalized = NormalizeInteractionId(interactionId);
        ParentBinding? binding;
        lock (_gate)
        {
            _bindings.TryGetValue(normalized, out binding);
        }
        // If the parent refuses to release ownership because a native child is active, this throws
        // before unregistering, and both the binding and the resolver registration stay in place.
        // With no dictionary entry, the id is still unregistered.
        if (binding is not null &&
            !binding.Semantic.ReleaseTwinSetsSemanticInteractionOwner(normalized))
        {
            throw new InvalidOperationException(
                "Twin Sets interaction cleanup is pending while a native child is active.");
        }
        _surfaceResolver.UnregisterInteraction(normalized);
        lock (_gate)
        {
            _bindings.Remove(normalized);
        }
    }

    private HostInteractionSession CreateSession(string interactionId, ParentBinding binding)
    {
        var state = binding.Semantic.ReadTwinSetsSemanticState();
        var availability = _context.Capture();
        var canExecute = IsExecuteEnabled();
        var child = state.Child;
        // True only when no child is open and the lifecycle is "parent". Every parent-level assist
        // and execute element is enabled only in that state.
        var parent = child is null && state.LifecycleState == "parent";
        // A selection revision is reported only for a child in createFromSelection mode, or in
        // create mode with ApplySelection set; otherwise it is null.
        long? selectionRevision = child is not null &&
            (child.Mode == "createFromSelection" ||
             (child.Mode == "create" && child.ApplySelection))
            ? state.SelectionRevision : null;
        // A non-blank child validation message becomes the session's single warning; otherwise the
        // list is empty.
        var messages = string.IsNullOrWhiteSpace(child?.ValidationMessage)
            ? Array.Empty<HostInteractionValidationMessage>()
            : new[]
            {
                new HostInteractionValidationMessage
                {
                    Severity = "warning",
                    Code = "nativeValidation",
                    Message = child.ValidationMessage!,
                },
            };
        var elements = new List<HostInteractionElement>
        {
            Value("lifecycleState", "Lifecycle State", state.LifecycleState, "view", false),
            Value("domain", "Authoritative Domain", availability.Category.ToString().ToLowerInvariant(), "view", false),
            Value("parentIdentity", "Parent Identity", InteractionPrefix + binding.Form.Handle.ToInt64().ToString("x"), "view", false),
            Value("projectReady", "Project Ready", availability.Availability.IsAvailable, "view", false),
            Value("readinessVersion", "Readiness Version", availability.Version, "view", false),
            Value("modelReady", "Model Ready", state.ModelReady, "view", false),
            Value("selectionReadiness", "Selection Readiness", state.SelectionReadiness, "view", false),
            Value("selectionRevision", "Selection Revision", selectionRevision, "view", false),
            Value("mutationExecutionEnabled", "Mutation Execution Enabled", canExecute, "view", false),
            Value("typeCatalog", "Twin Sets Types", state.TypeCatalog, "view", false),
            Value("selectedTypeId", "Selected Type", state.SelectedTypeId, "assist", parent),
            Value(
                "selectedTwinSetName",
                "Selected Twin Set",
                state.SelectedTwinSetName,
                "assist",
                parent && !string.IsNullOrEmpty(state.SelectedTypeId)),
            Value("sourceName", "Source Twin Set", state.SourceName, "view", false),
            Value(
                "mergeTarget",
                "Merge Target",
                new
                {
                    current = state.MergeTarget,
                    eligible = state.MergeTargets,
                    totalCount = state.MergeTargetCount,
                    truncated = state.MergeTargetsTruncated,
                },
                "assist",
                parent && state.MergeTargetCount > 0),
            Value("createMode", "Create Mode", state.CreateMode, "view", false),
            Value(
                "attributesAvailability",
                "Twin Attributes",
                state.AttributesAvailable ? "manualOnly" : "unavailable",
                "manualOnly",
                false),
            Command("create", "Create", "assist", parent && state.CanCreate),
            Command("createGlobal", "Create Global", "assist", parent && state.CanCreateGlobal),
            Command("createFromSelection", "Create from Selection", "assist", parent && state.CanCreateFromSelection),
            Command("clone", "Clone", "assist", parent && state.CanClone),
            Command("merge", "Merge", "execute", parent && canExecute && state.CanMerge),
            Command("delete", "Delete", "execute", parent && canExecute && state.CanDelete),
            Command("refresh", "Refresh", "view", child is null),
            Command("close", "Close", "view", parent),
        };
        // Child elements are appended only while a child is open, so their ids disappear from the
        // session once it closes.
        if (child is not null)
        {
            elements.Add(Value("childKind", "Child Kind", child.ChildKind, "view", false));
            elements.Add(Value("childMode", "Child Mode", child.Mode, "view", false));
            elements.Add(Value("childTypeId", "Child Type", child.TypeId, "view", false));
            elements.Add(Value("name", "Twin Set Name", child.Name, "assist", true));
            // Only a "nameInput" child offers applySelection, enabled when the child reports that
            // selection can be applied.
            if (string.Equals(child.ChildKind, "nameInput", StringComparison.Ordinal))
            {
                elements.Add(Value(
                    "applySelection",
                    "Apply to Selection",
                    child.ApplySelection,
                    "assist",
                    child.ApplySelectionAvailable));
            }
            // Confirm, like Merge and Delete, requires execution to be enabled, while Cancel
            // depends only on the child.
            elements.Add(Command("confirm", "Confirm", "execute", canExecute && child.CanConfirm));
            elements.Add(Command("cancel", "Cancel", "assist", child.CanCancel));
        }

        // The id is normalized again, and each element passes through DescribeElement before it is
        // returned.
        return new HostInteractionSession
        {
            InteractionId = NormalizeInteractionId(interactionId),
            CapabilityId = "model.twinSets.open",
            HostKind = HostKind,
            ValidationMessages = messages,
            Elements = elements.Select(TwinSetsInteractionArguments.DescribeElement).ToArray(),
        };
    }

    private bool IsExecuteEnabled() => _executeEnabled;

    /// <summary>
    /// Builds a value element that is always visible; mode and enabled come from the caller.
    /// </summary>
    private static HostInteractionElement Value(
        string id,
        string name,
        object? value,
        string mode,
        bool enabled)
    {
        return new HostInteractionElement
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = enabled,
            IsVisible = true,
            Value = value,
        };
    }

    /// <summary>
    /// Builds a command element with no value and "invoke" as its only supported command.
    /// </summary>
    private static HostInteractionElement Command(
        string id,
        string name,
        string mode,
        bool enabled)
    {
        return new HostInteractionElement
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = enabled,
            IsVisible = true,
            SupportedCommands = new[] { "invoke" },
        };
    }

    /// <summary>
    /// The dispatcher may be null when no WPF application is running; it is passed on to
    /// ArcGisUiDispatcher.Invoke unchanged.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return ArcGisUiDispatcher.Invoke(
            dispatcher,
            cancellationToken,
            action,
            DispatcherPriority.Normal);
    }

    /// <summary>
    /// Null becomes an empty string and surrounding whitespace is trimmed; for example, "
    /// twinSets:ab " becomes "twinSets:ab". Case is kept.
    /// </summary>
    private static string NormalizeInteractionId(string interactionId) => interactionId?.Trim() ?? string.Empty;
    /// <summary>
    /// InteractionId is the resolver's id for the visible form, and LaunchToken is the parent's
    /// token, compared against GUID ids in OpenNativeParent.
    /// </summary>
    private sealed record ParentCandidate(
        Form Form,
        ITwinSetsSemanticParent Semantic,
        string InteractionId,
        string LaunchToken);

    private sealed record ParentBinding(Form Form, ITwinSetsSemanticParent Semantic);
}
