/*
 * Connects the native Model Attributes dialog, a WinForms editor form for water or sewer/storm
 * models, to the host interaction protocol so a caller can open or attach to it, read its state as
 * session elements, change its target type and close it. Open checks host readiness through
 * CaptureContext and validates the requested target. It then searches registered forms on the UI
 * thread and either attaches to one match or launches a new modal dialog through the modal
 * dispatcher from a background caller. Every opened interaction is kept in a lock-guarded
 * dictionary keyed by trimmed interaction id and mirrored in the surface resolver. GetState,
 * SetElement and InvokeElement all need a binding that Open created and whose form is not
 * disposed.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Model;
using CyneTra.ArcGISProUI.VisibleSurfaces;
using CyneTra.ModelModule;
using SystemForm = System.Windows.Forms.Form;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Holds state across calls: the bindings created by Open are what the later state, set and invoke
/// requests look up by interaction id.
/// </summary>
internal sealed class ArcGisModelAttributesInteractionAdapter : IHostInteractionAdapter
{
    private const string HostKind = "arcgis";
    private const string SurfaceKind = "modelAttributes";
    /// <summary>
    /// Prefix for every interaction id this adapter creates and for surface ids built from form
    /// handles. AttachExisting reuses a registry id only when it carries this prefix.
    /// </summary>
    private const string InteractionPrefix = "modelAttributes:";
    /// <summary>
    /// The only element id that SetElement accepts.
    /// </summary>
    private const string CurrentTargetElement = "currentTargetType";
    /// <summary>
    /// The only element id that InvokeElement accepts.
    /// </summary>
    private const string CloseElement = "close";
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
    /// <summary>
    /// Guards only _bindings. Calls to the surface resolver are made outside this lock.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keys are always passed through NormalizeInteractionId first, so ids differing only in
    /// surrounding whitespace share one entry.
    /// </summary>
    private readonly Dictionary<string, ModelAttributesBinding> _bindings = new(StringComparer.Ordinal);

    internal ArcGisModelAttributesInteractionAdapter(
        ArcGisMcpVisibleSurfaceResolver surfaceResolver,
        ArcGisModalUiDispatcher modalUiDispatcher)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
    }

    /// <summary>
    /// Re-evaluates readiness on every call; nothing is cached.
    /// </summary>
    internal CapabilityAvailability GetAvailability() => CaptureContext().Availability;

    /// <summary>
    /// The version joins the service revisions with the readiness flags, so it changes whenever any
    /// of them changes and callers can compare versions to detect a changed context.
    /// </summary>
    internal string GetAvailabilityVersion() => CaptureContext().Version;

    public bool CanOpen(string capabilityId, string hostKind) =>
        string.Equals(capabilityId, "model.attributes.open", StringComparison.Ordinal)
        && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// False both for unknown ids and for ids whose form has been disposed.
    /// </summary>
    public bool CanHandleInteraction(string interactionId) =>
        TryGetBinding(interactionId, out _);

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
            return HostInteractionResult.NotSupported(request.CapabilityId);

        // On success, surfaceId and requestedTarget may each be null, meaning no specific dialog
        // or no specific target was asked for.
        if (!ModelAttributesInteractionArguments.TryReadOpen(
                request.Arguments,
                out var surfaceId,
                out var requestedTarget,
                out var argumentError))
        {
            return HostInteractionResult.InvalidRequest(request.CapabilityId, argumentError.Message, argumentError);
        }

        // Cancellation is checked before any host state is read.
        request.CancellationToken.ThrowIfCancellationRequested();
        var context = CaptureContext();
        if (!context.Availability.IsAvailable)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                context.Availability.UnavailableReason ?? "Model Attributes is not ready.");
        }

        // A bad target name is rejected here, before any form is searched. The native value is
        // discarded because the target is resolved again below.
        if (requestedTarget is not null
            && !TryResolveTarget(context.Category, requestedTarget, out _, out var targetError))
        {
            return TargetFailure(context.Category, "arguments.targetType", requestedTarget, targetError);
        }

        try
        {
            // The form search runs on the UI thread because it reads form handles and semantic
            // state.
            var matches = RunOnUiThread(
                request.CancellationToken,
                () => FindMatchingForms(context.Category, surfaceId));
            // An explicit surface id must select exactly one dialog. Zero or several matches are
            // both reported with ambiguous set to false.
            if (surfaceId is not null && matches.Count != 1)
            {
                var failure = ModelAttributesInteractionArguments.DescribeSurfaceFailure(surfaceId, ambiguous: false);
                return HostInteractionResult.InvalidRequest(request.CapabilityId, failure.Message, failure);
            }

            // Without a surface id, zero matches falls through to opening a new dialog and one
            // match attaches, but more than one cannot be chosen between.
            if (surfaceId is null && matches.Count > 1)
            {
                var failure = ModelAttributesInteractionArguments.DescribeSurfaceFailure(surfaceId, ambiguous: true);
                return HostInteractionResult.InvalidRequest(request.CapabilityId, failure.Message, failure);
            }

            if (matches.Count == 1)
                return AttachExisting(request, context, matches[0], requestedTarget);

            // Default target when none was requested: WATER_JUNCTION for water, otherwise the
            // first sewer target. If that list is empty, an empty string goes on to resolution.
            var nativeText = requestedTarget ?? (context.Category == CyneTra.Core.Common.AssetCategory.WaterAsset
                ? CyneTra.Core.Common.WaterAssetType.WATER_JUNCTION.ToString()
                : ModelAttributesSemanticTargets.GetSewerTargets().FirstOrDefault() ?? string.Empty);
            // Even a target validated above is resolved again here to obtain the native integer
            // that the launcher needs.
            if (!TryResolveTarget(context.Category, nativeText, out var targetNative, out targetError))
                return TargetFailure(context.Category, "arguments.targetType", nativeText, targetError);

            return OpenNative(request, context, targetNative);
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException ex)
        {
            return HostInteractionResult.InvalidRequest(request.CapabilityId, ex.Message);
        }
        catch (Exception ex)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Model Attributes dialog failed to open. " + ex.Message);
        }
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
            return HostInteractionResult.NotSupported("model.attributes.open");

        // The session is built on the UI thread because it reads the form handle and the dialog's
        // semantic state.
        return RunOnUiThread(
            request.CancellationToken,
            () => HostInteractionResult.Success(
                "model.attributes.open",
                nameof(ArcGisModelAttributesInteractionAdapter),
                CreateSession(request.InteractionId, binding, includeDescriptions: true)));
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
            return HostInteractionResult.NotSupported("model.attributes.open");

        if (!string.Equals(request.ElementId, CurrentTargetElement, StringComparison.Ordinal))
        {
            var failure = ModelAttributesInteractionArguments.DescribeUnknownElement(request.ElementId, false);
            return HostInteractionResult.InvalidRequest("model.attributes.open", failure.Message, failure);
        }

        // A null result means the value is acceptable, which the non-null GetString below relies
        // on.
        var valueFailure = ModelAttributesInteractionArguments.ValidateTargetValue(request.Value);
        if (valueFailure is not null)
        {
            return HostInteractionResult.InvalidRequest(
                "model.attributes.open",
                valueFailure.Message,
                valueFailure);
        }

        var targetType = request.Value.GetString()!;
        // The target is checked against the category recorded in the binding when it was opened,
        // not against the current project.
        if (!TryResolveTarget(binding.Category, targetType, out _, out var domainError))
            return TargetFailure(binding.Category, "value", targetType, domainError);

        // The project context may have changed since Open. A binding opened for water is refused
        // once the active category is sewer, even if the target name was valid.
        var currentContext = CaptureContext();
        if (!currentContext.Availability.IsAvailable || currentContext.Category != binding.Category)
        {
            return HostInteractionResult.NotReady(
                "model.attributes.open",
                currentContext.Availability.UnavailableReason
                    ?? "The active model Attributes domain changed after the interaction opened.");
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        try
        {
            // The UI thread only starts the refresh and hands back its Task. This thread then
            // blocks on it, and GetResult rethrows the task's own exception rather than an
            // AggregateException.
            var refreshTask = RunOnUiThread(
                request.CancellationToken,
                () => binding.Semantic.SetModelAttributesTargetTypeAsync(targetType));
            refreshTask.GetAwaiter().GetResult();
            // The session is read with CancellationToken.None, so a cancellation after the target
            // has already changed cannot prevent reporting the new state.
            return RunOnUiThread(
                CancellationToken.None,
                () => HostInteractionResult.Success(
                    "model.attributes.open",
                    nameof(ArcGisModelAttributesInteractionAdapter),
                    CreateSession(request.InteractionId, binding),
                    "Model Attributes target changed through the native target control."));
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException ex)
        {
            return HostInteractionResult.InvalidRequest(
                "model.attributes.open",
                ex.Message);
        }
        catch (Exception ex)
        {
            return HostInteractionResult.NotReady(
                "model.attributes.open",
                "The native model Attributes target refresh failed. " + ex.Message);
        }
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out var binding))
            return HostInteractionResult.NotSupported("model.attributes.open");

        if (!string.Equals(request.ElementId, CloseElement, StringComparison.Ordinal))
        {
            var failure = ModelAttributesInteractionArguments.DescribeUnknownElement(
                request.ElementId,
                command: true);
            return HostInteractionResult.InvalidRequest(
                "model.attributes.open",
                failure.Message,
                failure);
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        try
        {
            // The close runs on the UI thread. The lambda returns a dummy value only because
            // RunOnUiThread needs a result type.
            RunOnUiThread(
                request.CancellationToken,
                () =>
                {
                    binding.Semantic.CloseModelAttributesSemantic();
                    return true;
                });
            // The binding is dropped only after the close call returns without throwing. If
            // closing throws, the binding stays registered.
            RemoveBinding(request.InteractionId);
            return HostInteractionResult.Success(
                "model.attributes.open",
                nameof(ArcGisModelAttributesInteractionAdapter),
                payload: new { interactionId = NormalizeInteractionId(request.InteractionId), state = "closed" },
                message: "Model Attributes dialog was closed through its native form.");
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            return HostInteractionResult.NotReady(
                "model.attributes.open",
                "Model Attributes dialog could not be closed. " + ex.Message);
        }
    }

    private HostInteractionResult AttachExisting(
        HostInteractionOpenRequest request,
        ModelAttributesHostContext context,
        ModelAttributesCandidate candidate,
        string? targetType)
    {
        // A registry id without the prefix is replaced by a new one, "modelAttributes:" followed
        // by a 32-digit hex GUID.
        var interactionId = candidate.InteractionId is not null
            && candidate.InteractionId.StartsWith(InteractionPrefix, StringComparison.Ordinal)
            ? candidate.InteractionId
            : InteractionPrefix + Guid.NewGuid().ToString("N");

        // The requested target is applied before the binding exists. A failure here propagates to
        // Open's handlers and leaves nothing registered.
        if (targetType is not null)
        {
            var refreshTask = RunOnUiThread(
                request.CancellationToken,
                () => candidate.Semantic.SetModelAttributesTargetTypeAsync(targetType));
            refreshTask.GetAwaiter().GetResult();
        }

        return RunOnUiThread(
            request.CancellationToken,
            () =>
            {
                // A live binding for the same id means this dialog is already attached, so it is
                // reported again without registering twice.
                if (TryGetBinding(interactionId, out var existing))
                {
                    return HostInteractionResult.Success(
                        request.CapabilityId,
                        nameof(ArcGisModelAttributesInteractionAdapter),
                        CreateSession(interactionId, existing, includeDescriptions: true),
                        "Attached to the existing exact model Attributes interaction.");
                }

                var binding = RegisterBinding(interactionId, candidate.Form, candidate.Semantic, context.Category);
                try
                {
                    // The callback given to the modal dispatcher removes the binding. If
                    // registration itself throws, the binding added just above is rolled back
                    // before rethrowing.
                    _modalUiDispatcher.RegisterAttachedForm(interactionId, candidate.Form, () => RemoveBinding(interactionId));
                }
                catch
                {
                    RemoveBinding(interactionId);
                    throw;
                }

                return HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisModelAttributesInteractionAdapter),
                    CreateSession(interactionId, binding, includeDescriptions: true),
                    "Attached to the exact visible normal model Attributes dialog.");
            });
    }

    private HostInteractionResult OpenNative(
        HostInteractionOpenRequest request,
        ModelAttributesHostContext context,
        int nativeTarget)
    {
        // Requires a live WPF dispatcher: null, shutdown started and shutdown finished are all
        // refused.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is not { HasShutdownStarted: false } || dispatcher.HasShutdownFinished)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Model Attributes could not be opened because the ArcGIS UI dispatcher is not available.",
                new { reason = "uiDispatcherNotReady" });
        }

        // The open waits for a result produced on the UI thread, so a caller that is already on
        // that thread is turned away.
        if (dispatcher.CheckAccess())
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Model Attributes modal dialog cannot be opened synchronously from the UI thread.",
                new { reason = "modalOpenRequiresBackgroundCaller" });
        }

        // A fresh id is always generated here. The launcher receives it as a launch token, and the
        // published form must report the same token.
        var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
        return _modalUiDispatcher.InvokeAsync<HostInteractionResult>(
            dispatcher,
            request.CancellationToken,
            publish => OpenOwnedOnUiThreadAsync(request, context, nativeTarget, interactionId, publish));
    }

    /// <summary>
    /// Runs on the UI thread under the modal dispatcher. The launcher calls back once with the
    /// form's semantic object, and that callback registers the binding and pushes the success
    /// result through publish to the waiting caller. When the launcher's task completes, the
    /// finally block removes the binding, so this interaction id is valid only while that await is
    /// pending.
    /// </summary>
    private async Task<HostInteractionResult> OpenOwnedOnUiThreadAsync(
        HostInteractionOpenRequest request,
        ModelAttributesHostContext context,
        int nativeTarget,
        string interactionId,
        Action<HostInteractionResult> publish)
    {
        ModelAttributesBinding? registered = null;
        HostInteractionResult? published = null;
        try
        {
            await ArcGisModelAttributesDialogLauncher.OpenFromMcpAsync(
                nativeTarget,
                interactionId,
                semantic =>
                {
                    // The published object must be the form itself, of the exact editor type for
                    // the category, a normal launch, and carry this request's launch token.
                    // Otherwise the open fails and nothing is registered.
                    if (semantic is not SystemForm form
                        || !IsCompatibleForm(form, semantic, context.Category)
                        || !string.Equals(semantic.ModelAttributesLaunchToken, interactionId, StringComparison.Ordinal))
                    {
                        throw new InvalidOperationException(
                            "The native launcher did not publish the exact expected model Attributes form.");
                    }

                    registered = RegisterBinding(interactionId, form, semantic, context.Category);
                    _modalUiDispatcher.RegisterMcpOwnedForm(
                        interactionId,
                        form,
                        () => RemoveBinding(interactionId));
                    published = HostInteractionResult.Success(
                        request.CapabilityId,
                        nameof(ArcGisModelAttributesInteractionAdapter),
                        CreateSession(interactionId, registered, includeDescriptions: true),
                        "Model Attributes opened through the shared native modal launcher.");
                    publish(published);
                });
            // A null published value means the launcher finished without ever invoking the
            // callback.
            return published ?? HostInteractionResult.NotReady(
                request.CapabilityId,
                "The native model Attributes launcher did not produce an initialized dialog.",
                new { reason = "modelAttributesNotReady" });
        }
        catch (Exception ex)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Model Attributes dialog failed to open. " + ex.Message);
        }
        finally
        {
            if (registered is not null)
                RemoveBinding(interactionId);
        }
    }

    /// <summary>
    /// Considers every registered raw surface and keeps those that are not disposed, have the exact
    /// editor type and domain for the category, and are normal launches. A surface id matches
    /// either the handle-derived id, so handle 0x1A2B gives "modelAttributes:1a2b", or the
    /// registry's own SurfaceId. A null surfaceId keeps every compatible form.
    /// </summary>
    private IReadOnlyList<ModelAttributesCandidate> FindMatchingForms(
        CyneTra.Core.Common.AssetCategory category,
        string? surfaceId)
    {
        var result = new List<ModelAttributesCandidate>();
        foreach (var raw in _surfaceResolver.Registry.SnapshotRaw())
        {
            if (raw.IsDisposed || !TryGetCompatibleSemantic(raw.Form, category, out var semantic)
                || !semantic.IsNormalModelAttributesLaunch)
            {
                continue;
            }

            // The same hex format as CreateSession, so a surfaceId read from a session finds the
            // same form here.
            var candidateSurfaceId = InteractionPrefix + ((long)raw.Handle).ToString("x");
            if (surfaceId is not null
                && !string.Equals(surfaceId, candidateSurfaceId, StringComparison.Ordinal)
                && !string.Equals(surfaceId, raw.SurfaceId, StringComparison.Ordinal))
            {
                continue;
            }

            result.Add(new ModelAttributesCandidate(raw.Form, semantic, raw.InteractionId));
        }

        return result;
    }

    /// <summary>
    /// Overwrites any existing entry for the same normalized id, then mirrors the id in the surface
    /// resolver outside the lock.
    /// </summary>
    private ModelAttributesBinding RegisterBinding(
        string interactionId,
        SystemForm form,
        IModelAttributesSemantic semantic,
        CyneTra.Core.Common.AssetCategory category)
    {
        var normalized = NormalizeInteractionId(interactionId);
        var binding = new ModelAttributesBinding(form, semantic, category);
        lock (_gate)
            _bindings[normalized] = binding;

        _surfaceResolver.RegisterInteraction(normalized, form);
        return binding;
    }

    /// <summary>
    /// A binding whose form is disposed counts as missing, but its entry stays in the dictionary
    /// until RemoveBinding is called.
    /// </summary>
    private bool TryGetBinding(string interactionId, out ModelAttributesBinding binding)
    {
        var normalized = NormalizeInteractionId(interactionId);
        lock (_gate)
        {
            if (_bindings.TryGetValue(normalized, out binding!)
                && !binding.Form.IsDisposed)
            {
                return true;
            }
        }

        binding = null!;
        return false;
    }

    /// <summary>
    /// The resolver entry is unregistered first, then the dictionary entry. Removing an id with no
    /// dictionary entry is a no-op for the dictionary.
    /// </summary>
    private void RemoveBinding(string interactionId)
    {
        var normalized = NormalizeInteractionId(interactionId);
        _surfaceResolver.UnregisterInteraction(normalized);
        lock (_gate)
            _bindings.Remove(normalized);
    }

    /// <summary>
    /// Must run where the form can be read, which every caller here does on the UI thread. The
    /// target and close elements are enabled only while the form is not disposed and the reported
    /// lifecycle is "open". The other three values are always read-only view elements.
    /// </summary>
    private static HostInteractionSession CreateSession(
        string interactionId,
        ModelAttributesBinding binding,
        bool includeDescriptions = false)
    {
        var state = binding.Semantic.ReadModelAttributesSemanticState();
        var surfaceId = InteractionPrefix + binding.Form.Handle.ToInt64().ToString("x");
        var enabled = !binding.Form.IsDisposed && state.LifecycleState == "open";
        return new HostInteractionSession
        {
            InteractionId = NormalizeInteractionId(interactionId),
            CapabilityId = "model.attributes.open",
            HostKind = HostKind,
            ValidationMessages = Array.Empty<HostInteractionValidationMessage>(),
            Elements = new[]
            {
                ValueElement("lifecycleState", "Lifecycle State", state.LifecycleState, "view", false),
                ValueElement("domain", "Authoritative Domain", state.Domain, "view", false),
                ValueElement("surfaceId", "Surface ID", surfaceId, "view", false),
                ValueElement(CurrentTargetElement, "Current Target Type", state.CurrentTargetType, "assist", enabled, includeDescriptions),
                ValueElement("availableTargetTypes", "Available Target Types", state.AvailableTargetTypes, "view", false),
                CommandElement(CloseElement, "Close", "view", enabled, includeDescriptions)
            }
        };
    }

    /// <summary>
    /// A set-value schema is attached only when descriptions are requested and the element is
    /// enabled, so a closed dialog never advertises a settable target.
    /// </summary>
    private static HostInteractionElement ValueElement(
        string id,
        string name,
        object? value,
        string mode,
        bool enabled,
        bool includeDescriptions = false) => new()
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = enabled,
            IsVisible = true,
            Value = value,
            SetValueSchema = includeDescriptions && enabled
                ? ModelAttributesInteractionArguments.DescribeValue(id)
                : null
        };

    /// <summary>
    /// Command descriptions depend on includeDescriptions alone, so they appear even when the
    /// element is disabled.
    /// </summary>
    private static HostInteractionElement CommandElement(
        string id,
        string name,
        string mode,
        bool enabled,
        bool includeDescriptions) => new()
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = enabled,
            IsVisible = true,
            SupportedCommands = new[] { "invoke" },
            CommandDescriptions = includeDescriptions
                ? ModelAttributesInteractionArguments.DescribeCommand(id)
                : null
        };

    /// <summary>
    /// The error lists the valid names for the domain. Water gets the water targets, sewer and
    /// storm share the sewer targets, and any other category gets an empty list.
    /// </summary>
    private static HostInteractionResult TargetFailure(
        CyneTra.Core.Common.AssetCategory category,
        string path,
        string targetType,
        string message)
    {
        var validTargets = category switch
        {
            CyneTra.Core.Common.AssetCategory.WaterAsset => ModelAttributesSemanticTargets.GetWaterTargets(),
            CyneTra.Core.Common.AssetCategory.SewerAsset or CyneTra.Core.Common.AssetCategory.StormAsset => ModelAttributesSemanticTargets.GetSewerTargets(),
            _ => Array.Empty<string>()
        };
        var failure = ModelAttributesInteractionArguments.DescribeTargetFailure(
            DomainName(category),
            path,
            targetType,
            validTargets,
            message);
        return HostInteractionResult.InvalidRequest("model.attributes.open", message, failure);
    }

    /// <summary>
    /// Water names are parsed only for water, and sewer names for sewer and storm. For example, a
    /// water name under StormAsset fails with "Unsupported stormasset model Attributes target ...".
    /// </summary>
    private static bool TryResolveTarget(
        CyneTra.Core.Common.AssetCategory category,
        string targetType,
        out int nativeTarget,
        out string error)
    {
        nativeTarget = 0;
        error = string.Empty;
        if (category == CyneTra.Core.Common.AssetCategory.WaterAsset
            && ModelAttributesSemanticTargets.TryParseWaterTarget(targetType, out var waterTarget))
        {
            nativeTarget = (int)waterTarget;
            return true;
        }

        if (category is CyneTra.Core.Common.AssetCategory.SewerAsset or CyneTra.Core.Common.AssetCategory.StormAsset
            && ModelAttributesSemanticTargets.TryParseSewerTarget(targetType, out var sewerTarget))
        {
            nativeTarget = (int)sewerTarget;
            return true;
        }

        error = $"Unsupported {DomainName(category)} model Attributes target '{targetType}'. Exact native target names are required.";
        return false;
    }

    /// <summary>
    /// ReferenceEquals requires the published semantic object to be exactly the one the form
    /// exposes, not merely an equivalent instance.
    /// </summary>
    private static bool IsCompatibleForm(SystemForm form, IModelAttributesSemantic semantic, CyneTra.Core.Common.AssetCategory category)
    {
        return TryGetCompatibleSemantic(form, category, out var actual)
            && ReferenceEquals(actual, semantic)
            && semantic.IsNormalModelAttributesLaunch;
    }

    /// <summary>
    /// The type check is exact equality, so subclasses of the editor forms are not accepted. The
    /// form's domain string must also equal the lowercased category, for example "waterasset" or
    /// "sewerasset".
    /// </summary>
    private static bool TryGetCompatibleSemantic(
        SystemForm form,
        CyneTra.Core.Common.AssetCategory category,
        out IModelAttributesSemantic semantic)
    {
        IModelAttributesSemantic? actual = null;
        semantic = null!;
        var compatibleType = category switch
        {
            CyneTra.Core.Common.AssetCategory.WaterAsset => form.GetType() == typeof(frmTwinEditor),
            CyneTra.Core.Common.AssetCategory.SewerAsset or CyneTra.Core.Common.AssetCategory.StormAsset =>
                form.GetType() == typeof(CyneTra.ModelModule.SWMM.frmSWMMTwinEditor),
            _ => false
        };
        if (!compatibleType || form is not IModelAttributesSemantic candidate)
            return false;
        actual = candidate;
        if (!string.Equals(actual.ModelAttributesDomain, DomainName(category), StringComparison.Ordinal))
            return false;

        semantic = actual;
        return true;
    }

    /// <summary>
    /// Builds the version string from all inputs first and then checks readiness in a fixed order:
    /// dispatcher, asset registration, category, model, license. Only the first failing check
    /// supplies the reason. An example version is
    /// "modelAttributes|12|4|WaterAsset|7|True|True|True". Any exception yields OtherAssets with
    /// the fixed version "modelAttributes|error".
    /// </summary>
    private static ModelAttributesHostContext CaptureContext()
    {
        try
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            var assetService = CyneTra.Application.AssetService.GetInstance();
            var assetInfo = assetService?.AssetRegInfo;
            var modelService = CyneTra.Application.ModelService.GetInstance();
            // With no registration data the category becomes OtherAssets, but the assetInfo check
            // below reports the missing registration before the category check can.
            var category = assetInfo?.AssetCategory ?? CyneTra.Core.Common.AssetCategory.OtherAssets;
            var hasDispatcher = dispatcher is { HasShutdownStarted: false, HasShutdownFinished: false };
            // Water needs ModelInfo, while sewer and storm both need SWMMModelInfo.
            var hasModel = category switch
            {
                CyneTra.Core.Common.AssetCategory.WaterAsset => modelService?.ModelInfo is not null,
                CyneTra.Core.Common.AssetCategory.SewerAsset or CyneTra.Core.Common.AssetCategory.StormAsset => modelService?.SWMMModelInfo is not null,
                _ => false
            };
            // Any one of the four license checks is enough, as long as the category is water,
            // sewer or storm.
            var eligible = category is CyneTra.Core.Common.AssetCategory.WaterAsset or CyneTra.Core.Common.AssetCategory.SewerAsset or CyneTra.Core.Common.AssetCategory.StormAsset
                && (CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible()
                    || CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible()
                    || CyneTra.AssetModule.AssetModule.IsSewerLicenseEligible()
                    || CyneTra.AssetModule.AssetModule.IsSurgeLicenseEligible());
            var version = string.Join(
                "|",
                SurfaceKind,
                assetService?.ContextRevision ?? 0L,
                assetInfo?.ContextRevision ?? 0L,
                category,
                modelService?.ContextRevision ?? 0L,
                hasDispatcher,
                hasModel,
                eligible);
            if (!hasDispatcher)
                return ModelAttributesHostContext.Unavailable(category, version, "Model Attributes requires the active ArcGIS UI dispatcher.");
            if (assetInfo is null)
                return ModelAttributesHostContext.Unavailable(category, version, "Model Attributes requires active asset registration data.");
            if (category is not CyneTra.Core.Common.AssetCategory.WaterAsset
                and not CyneTra.Core.Common.AssetCategory.SewerAsset
                and not CyneTra.Core.Common.AssetCategory.StormAsset)
            {
                return ModelAttributesHostContext.Unavailable(
                    category,
                    version,
                    "Model Attributes supports only Water, Sewer, or Storm projects.");
            }

            if (!hasModel)
                return ModelAttributesHostContext.Unavailable(category, version, $"Model Attributes requires the active {DomainName(category)} model.");
            if (!eligible)
                return ModelAttributesHostContext.Unavailable(category, version, "Model Attributes requires an eligible AquaTwin license.");

            return new ModelAttributesHostContext(category, CapabilityAvailability.Available(), version);
        }
        catch (Exception ex)
        {
            return ModelAttributesHostContext.Unavailable(
                CyneTra.Core.Common.AssetCategory.OtherAssets,
                "modelAttributes|error",
                "Model Attributes readiness could not be evaluated. " + ex.Message);
        }
    }

    /// <summary>
    /// Lowercases the enum name, so WaterAsset becomes "waterasset". This string is compared
    /// against the form's domain and used in messages.
    /// </summary>
    private static string DomainName(CyneTra.Core.Common.AssetCategory category) =>
        category.ToString().ToLowerInvariant();

    /// <summary>
    /// Blocks the caller until the action has run on the WPF dispatcher at Normal priority, and
    /// returns its result.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
    {
        return ArcGisUiDispatcher.Invoke(
            System.Windows.Application.Current?.Dispatcher,
            cancellationToken,
            action,
            System.Windows.Threading.DispatcherPriority.Normal);
    }

    /// <summary>
    /// Null becomes an empty string and whitespace is trimmed, so " modelAttributes:ab " and
    /// "modelAttributes:ab" name the same interaction.
    /// </summary>
    private static string NormalizeInteractionId(string? interactionId) =>
        interactionId?.Trim() ?? string.Empty;

    /// <summary>
    /// InteractionId comes from the surface registry and may be null or lack the prefix.
    /// </summary>
    private sealed record ModelAttributesCandidate(
        SystemForm Form,
        IModelAttributesSemantic Semantic,
        string? InteractionId);

    /// <summary>
    /// Category is fixed when the binding is registered, and SetElement compares it with the
    /// current context.
    /// </summary>
    private sealed record ModelAttributesBinding(
        SystemForm Form,
        IModelAttributesSemantic Semantic,
        CyneTra.Core.Common.AssetCategory Category);

    /// <summary>
    /// Availability carries the failure reason, and Version is the string that
    /// GetAvailabilityVersion returns.
    /// </summary>
    private sealed record ModelAttributesHostContext(
        CyneTra.Core.Common.AssetCategory Category,
        CapabilityAvailability Availability,
        string Version)
    {
        /// <summary>
        /// Keeps the category and version even when unavailable, so callers still get a comparable
        /// version.
        /// </summary>
        internal static ModelAttributesHostContext Unavailable(
            CyneTra.Core.Common.AssetCategory category,
            string version,
            string reason) => new(category, CapabilityAvailability.Unavailable(reason), version);
    }
}
