/*
 * Lets a host-interaction caller open, inspect, edit and drive the Fire Flow Options dialog inside
 * ArcGIS, either by attaching to a dialog that is already shown or by opening it modally from an
 * open Fire Flow System Safety dialog. Each dialog is found under a trimmed interaction id, first
 * through the surface resolver's registrations and then through a local dictionary guarded by a
 * lock. Every read or change of a form is marshalled onto the WPF dispatcher thread, and each
 * reply is a session snapshot built from the form's semantic state. Opening registers the form
 * with both the modal dispatcher and the local dictionary, and closing or losing the form removes
 * both entries.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.ModelModule;
using System.Windows;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisFireFlowOptionsInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Host kind this adapter answers to; CanOpen compares it case-insensitively, and every session
    /// reports it back.
    /// </summary>
    private const string HostKind = "arcgis";
    /// <summary>
    /// Every interaction id created here starts with this prefix and is passed to the resolver when
    /// attaching, so ids have the form "fireFlowOptions:" followed by 32 hex digits.
    /// </summary>
    private const string InteractionPrefix = "fireFlowOptions:";
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
    /// <summary>
    /// Lock object for _forms, because requests can arrive on background threads while dispatcher
    /// callbacks add and remove entries.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Forms this adapter opened or attached, keyed by interaction id with case-sensitive ordinal
    /// comparison; lookups trim the id before using it as a key.
    /// </summary>
    private readonly Dictionary<string, frmFireflowOption> _forms = new(StringComparer.Ordinal);

    /// <summary>
    /// Both collaborators are required, and a null argument fails at construction instead of on the
    /// first request.
    /// </summary>
    internal ArcGisFireFlowOptionsInteractionAdapter(
        ArcGisMcpVisibleSurfaceResolver surfaceResolver,
        ArcGisModalUiDispatcher modalUiDispatcher)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
    }

    /// <summary>
    /// Only the exact, case-sensitive capability id "fireFlow.options.open" matches, while the host
    /// kind may differ in case, so "ArcGIS" is accepted.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
        => string.Equals(capabilityId, "fireFlow.options.open", StringComparison.Ordinal)
            && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A form registered in the resolver counts only if it is a Fire Flow Options form; otherwise
    /// the local dictionary decides. Unlike TryGetForm, this check does not skip a disposed form
    /// that is still tracked locally.
    /// </summary>
    public bool CanHandleInteraction(string interactionId)
    {
        if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registered)
            && registered is frmFireflowOption)
        {
            return true;
        }

        lock (_gate)
        {
            return _forms.ContainsKey(NormalizeInteractionId(interactionId));
        }
    }

    /// <summary>
    /// Tries to attach to an existing dialog first and opens a new modal one only when none is
    /// found and a parent id is given. Cancellation is rethrown, and any other failure becomes a
    /// NotReady result.
    /// </summary>
    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        // Cancellation is checked before any UI work is queued, so a request that is already
        // cancelled throws instead of touching the dispatcher.
        request.CancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The resolver looks for a visible Fire Flow Options form on the UI thread, using the
            // optional surfaceId or semanticKey arguments, and returns null when nothing matches.
            var attached = RunOnUiThread(request.CancellationToken, () => _surfaceResolver.TryAttachExisting<frmFireflowOption>(
                request.CapabilityId,
                "fireFlowOptions",
                FireFlowOptionsInteractionArguments.OptionalString(request.Arguments, "surfaceId"),
                FireFlowOptionsInteractionArguments.OptionalString(request.Arguments, "semanticKey"),
                InteractionPrefix));
            if (attached is not null)
            {
                // The removal callback drops the local entry when the modal dispatcher lets go of
                // the form, so _forms does not keep a dialog that is gone.
                _modalUiDispatcher.RegisterAttachedForm(
                    attached.InteractionId,
                    attached.Form,
                    () => RemoveForm(attached.InteractionId));

                lock (_gate)
                {
                    _forms[attached.InteractionId] = attached.Form;
                }

                return HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisFireFlowOptionsInteractionAdapter),
                    CreateSession(attached.InteractionId, attached.Form, attached.ValidationMessages, includeDescriptions: true),
                    "Attached to existing Fire Flow Options dialog.");
            }

            // With no existing dialog to attach to, a new one can only be opened from a parent, so
            // a missing or blank parentInteractionId is reported as an invalid request with a
            // description of the failure.
            var parentInteractionId = FireFlowOptionsInteractionArguments.OptionalString(request.Arguments, "parentInteractionId");
            if (string.IsNullOrWhiteSpace(parentInteractionId))
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    "surfaceId, semanticKey, or parentInteractionId is required to attach or open Fire Flow Options.",
                    FireFlowOptionsInteractionArguments.DescribeParentFailure(request.Arguments, invalidReference: false));
            }

            // A fresh id is built from the prefix and a GUID in "N" format, which has no dashes,
            // so each opened dialog gets its own key.
            var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
            return OpenModalOptionsFromParent(request, parentInteractionId.Trim(), interactionId);
        }
        catch (OperationCanceledException)
        {
            // Cancellation passes through unchanged so the caller sees the cancellation itself
            // rather than a NotReady result.
            throw;
        }
        catch (Exception ex)
        {
            // The exception message goes into the human-readable text, and the diagnostic built
            // from the exception goes into the validation field.
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                $"Fire Flow Options dialog failed to open. {ex.Message}",
                payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex));
        }
    }

    /// <summary>
    /// Reports the current session for a tracked dialog. An unknown id returns NotSupported, and
    /// the form state is read on the UI thread with descriptions included.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("fireFlow.options.open");
        }

        return RunOnUiThread(request.CancellationToken, () => HostInteractionResult.Success(
            "fireFlow.options.open",
            nameof(ArcGisFireFlowOptionsInteractionAdapter),
            CreateSession(request.InteractionId, form, includeDescriptions: true)));
    }

    /// <summary>
    /// Writes one element's value through the form's semantic setter and returns the refreshed
    /// session. A null semantic value is sent as an empty string.
    /// </summary>
    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("fireFlow.options.open");
        }

        try
        {
            // The async delegate runs on the dispatcher, and the calling thread blocks until it
            // produces a result (see RunOnUiThreadAsync).
            return RunOnUiThreadAsync(request.CancellationToken, async () =>
            {
                try
                {
                    await form.SetSemanticValueAsync(request.ElementId, FireFlowOptionsInteractionArguments.ToSemanticValue(request.Value) ?? string.Empty);
                    return HostInteractionResult.Success(
                        "fireFlow.options.open",
                        nameof(ArcGisFireFlowOptionsInteractionAdapter),
                        CreateSession(request.InteractionId, form),
                        "Fire Flow Options element was updated.");
                }
                catch (InvalidOperationException ex)
                {
                    // An InvalidOperationException from the form is treated as a rejected value,
                    // so the caller gets InvalidRequest with a diagnostic that includes the value
                    // it sent.
                    return HostInteractionResult.InvalidRequest(
                        "fireFlow.options.open",
                        ex.Message,
                        AssetLofInteractionArguments.GetDiagnostic(ex, request.Value));
                }
                catch (Exception ex)
                {
                    return HostInteractionResult.NotReady(
                        "fireFlow.options.open",
                        $"Fire Flow Options element update failed. {ex.Message}",
                        payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex, request.Value));
                }
            });
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException that escapes the dispatch itself, rather than the form
            // call, is reported as NotReady instead of InvalidRequest.
            return HostInteractionResult.NotReady("fireFlow.options.open", ex.Message);
        }
    }

    /// <summary>
    /// Runs a dialog command after the execution guard allows it. "close" is handled here by
    /// closing the dialog directly, and every other element id goes to the form's semantic command
    /// handler.
    /// </summary>
    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("fireFlow.options.open");
        }

        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            // A non-null result from the guard means the start was refused, and that result is
            // returned before anything on the form is touched.
            var started = HostInteractionExecutionGuard.RequireAuthorizedStart(request, CreateSession(request.InteractionId, form));
            if (started is not null)
            {
                return started;
            }

            try
            {
                if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
                {
                    // The session is captured before closing because the form may be disposed
                    // afterwards, and the reply still needs its final state.
                    var session = CreateSession(request.InteractionId, form);
                    var saveChanges = FireFlowOptionsInteractionArguments.OptionalBooleanOrDefault(request.Arguments, "saveChanges", false);
                    // If the form's own close call returns false, this polls for up to two seconds
                    // for the dialog to disappear. saveChanges defaults to false, so closing
                    // without the argument discards edits.
                    var closed = form.CloseSemanticDialog(saveChanges)
                        || WaitForFormClosed(request.InteractionId, form, TimeSpan.FromSeconds(2));
                    if (!closed)
                    {
                        return HostInteractionResult.NotReady(
                            "fireFlow.options.open",
                            "Fire Flow Options dialog did not close. The save operation was not completed.");
                    }

                    // Once the dialog is confirmed closed, both registrations are dropped so later
                    // requests for this id return NotSupported.
                    _surfaceResolver.UnregisterInteraction(request.InteractionId);
                    RemoveForm(request.InteractionId);
                    return HostInteractionResult.Success(
                        "fireFlow.options.open",
                        nameof(ArcGisFireFlowOptionsInteractionAdapter),
                        new { session, saveChanges },
                        "Fire Flow Options dialog was closed.");
                }

                // Child forms that the command opens are reported through the callback and
                // registered as separate interactions while the command runs.
                var completion = await form.InvokeSemanticCommandAsync(
                    request.ElementId,
                    child => RegisterCommandForm(request.InteractionId, request.ElementId, child));
                // A command such as OK or Cancel can close the dialog. A disposed or hidden form
                // yields no session, and its registrations are removed so the id stops resolving.
                var commandSession = form.IsDisposed || !form.Visible ? null : CreateSession(request.InteractionId, form);
                if (commandSession is null)
                {
                    _surfaceResolver.UnregisterInteraction(request.InteractionId);
                    RemoveForm(request.InteractionId);
                }

                // The payload is the same for every outcome; warningCount is always 0 here.
                var commandPayload = new
                {
                    session = commandSession,
                    outcome = completion.Outcome,
                    warningCount = 0
                };

                // Outcome strings are compared exactly: "failed" maps to NotReady, "cancelled"
                // maps to Cancelled, and any other outcome counts as success.
                if (string.Equals(completion.Outcome, "failed", StringComparison.Ordinal))
                {
                    return HostInteractionResult.NotReady("fireFlow.options.open", completion.Message, commandPayload);
                }

                if (string.Equals(completion.Outcome, "cancelled", StringComparison.Ordinal))
                {
                    return HostInteractionResult.Cancelled(
                        "fireFlow.options.open",
                        nameof(ArcGisFireFlowOptionsInteractionAdapter),
                        commandPayload,
                        completion.Message);
                }

                return HostInteractionResult.Success(
                    "fireFlow.options.open",
                    nameof(ArcGisFireFlowOptionsInteractionAdapter),
                    commandPayload,
                    completion.Message);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (InvalidOperationException ex)
            {
                return HostInteractionResult.InvalidRequest(
                    "fireFlow.options.open",
                    ex.Message,
                    AssetLofInteractionArguments.GetDiagnostic(ex));
            }
            catch (Exception ex)
            {
                return HostInteractionResult.NotReady(
                    "fireFlow.options.open",
                    $"Fire Flow Options command failed. {ex.Message}",
                    payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex));
            }
        });
    }

    /// <summary>
    /// Opens the Options dialog through a live System Safety dialog. The parent must be registered
    /// and not disposed, a WPF dispatcher must exist, and the caller must not already be on the UI
    /// thread.
    /// </summary>
    private HostInteractionResult OpenModalOptionsFromParent(
        HostInteractionOpenRequest request,
        string parentInteractionId,
        string interactionId)
    {
        frmSystemSafety? systemSafety = null;
        // The conditional expression is discarded and used only to assign systemSafety. The
        // assignment happens only when the lookup succeeds and the registered form is an
        // undisposed frmSystemSafety.
        _ = _surfaceResolver.TryGetRegisteredForm(parentInteractionId, out var registeredParent) &&
            registeredParent is frmSystemSafety parent && !parent.IsDisposed
                ? systemSafety = parent
                : null;
        if (systemSafety is null)
        {
            return HostInteractionResult.InvalidRequest(
                request.CapabilityId,
                "parentInteractionId must reference an open Fire Flow System Safety dialog.",
                FireFlowOptionsInteractionArguments.DescribeParentFailure(request.Arguments, invalidReference: true));
        }

        // System.Windows.Application.Current is null when no WPF application is running. In that case the modal
        // cannot be hosted.
        var uiDispatcher = System.Windows.Application.Current?.Dispatcher;
        if (uiDispatcher is null)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Fire Flow Options dialog could not be opened because the UI dispatcher is not available.",
                new { reason = "uiDispatcherNotReady", parentInteractionId });
        }

        // Opening a modal while on the dispatcher thread would block the thread that has to show
        // it, so such calls are refused and the caller is told a background thread is needed.
        if (uiDispatcher.CheckAccess())
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Fire Flow Options modal dialog cannot be opened synchronously from the UI thread.",
                new { reason = "modalOpenRequiresBackgroundCaller", parentInteractionId });
        }

        // The modal dispatcher runs this delegate on the UI thread. The publish delegate lets a
        // result be handed back before the delegate returns.
        return _modalUiDispatcher.InvokeAsync<HostInteractionResult>(
            uiDispatcher,
            request.CancellationToken,
            async publish =>
            {
                try
                {
                    var registered = false;
                    HostInteractionResult? result = null;
                    // The callback runs once the Options form exists. It registers the form with
                    // the modal dispatcher, the resolver and _forms, and then publishes a success
                    // result with the new session.
                    var opened = await systemSafety.OpenOptionsSemanticDialogAsync(form =>
                    {
                        _modalUiDispatcher.RegisterMcpOwnedForm(
                            interactionId,
                            form,
                            () => RemoveForm(interactionId));
                        _surfaceResolver.RegisterInteraction(interactionId, form);
                        lock (_gate)
                        {
                            _forms[interactionId] = form;
                        }

                        registered = true;
                        result = HostInteractionResult.Success(
                            request.CapabilityId,
                            nameof(ArcGisFireFlowOptionsInteractionAdapter),
                            CreateSession(interactionId, form, includeDescriptions: true),
                            "Fire Flow Options dialog was opened through the native Fire Flow Options path.");
                        // Publishing from inside the callback returns the session as soon as the
                        // form is registered, without waiting for the awaited open call to return.
                        publish(result);
                    });
                    // If the open call reports failure or the callback never ran, the result
                    // becomes NotReady, replacing any success built in the callback.
                    if (!opened || !registered)
                    {
                        result = HostInteractionResult.NotReady(
                            request.CapabilityId,
                            "Fire Flow Options dialog could not be opened.",
                            new { reason = "fireFlowOptionsNotReady", parentInteractionId });
                    }
                    else
                    {
                        // After the awaited open call returns successfully, the registrations made
                        // in the callback are undone, so the id no longer resolves to this form.
                        _surfaceResolver.UnregisterInteraction(interactionId);
                        RemoveForm(interactionId);
                    }

                    // The fallback applies only if result is still null at this point.
                    return result ?? HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "Fire Flow Options dialog could not be opened.",
                        new { reason = "fireFlowOptionsNotReady", parentInteractionId });
                }
                catch (Exception ex)
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        $"Fire Flow Options dialog failed to open. {ex.Message}",
                        payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex));
                }
            });
    }

    /// <summary>
    /// Registers a form opened by a dialog command under a derived child id. For example,
    /// "fireFlowOptions:ab" with "updateHydrantSymbols" becomes
    /// "fireFlowOptions:ab:command:updateHydrantSymbols:" followed by 32 hex digits.
    /// </summary>
    private void RegisterCommandForm(string interactionId, string elementId, WinForms.Form form)
    {
        var childInteractionId = NormalizeInteractionId(interactionId) + ":command:" + elementId + ":" + Guid.NewGuid().ToString("N");
        // Child forms are never added to _forms, so their removal callback has nothing to clean
        // up.
        _modalUiDispatcher.RegisterMcpOwnedForm(childInteractionId, form, () => { });
    }

    /// <summary>
    /// Builds the session snapshot sent to callers. Descriptions and set-value schemas are added
    /// only when includeDescriptions is true, as in Open and GetState, which keeps replies to edits
    /// and commands smaller.
    /// </summary>
    private static HostInteractionSession CreateSession(
        string interactionId,
        frmFireflowOption form,
        IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null,
        bool includeDescriptions = false)
    {
        // The semantic state is read once, and every element below takes its value from this
        // single snapshot.
        var state = form.ReadSemanticState();
        // Elements with a choice list pass that list as the options argument. Title,
        // highRiskCategory and categoryEvaluationNote are created disabled, so they are view-only
        // and never get a set-value schema.
        return new HostInteractionSession
        {
            InteractionId = NormalizeInteractionId(interactionId),
            CapabilityId = "fireFlow.options.open",
            HostKind = HostKind,
            ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
            Elements =
            [
                CreateValueElement("title", "Dialog Title", "Current visible Fire Flow Options dialog title.", state.Title, enabled: false, includeDescriptions: includeDescriptions),
                CreateValueElement("activeTab", "Active Tab", "Selected Options tab. Use settings, categories, or advanced.", state.ActiveTab, enabled: true, state.TabOptions, includeDescriptions),
                CreateValueElement("defaultFireFlowDemand", "Default Fire Flow Demand", "Default fire-flow demand value in the dialog unit system.", state.DefaultFireFlowDemand, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("epsStartTime", "EPS Start Time", "Selected EPS start time.", state.EpsStartTime, enabled: true, state.EpsStartTimeOptions, includeDescriptions),
                CreateValueElement("extendedFireFlowDurationEnabled", "Extended Fire Flow Duration Enabled", "Whether extended fire-flow duration is enabled.", state.ExtendedFireFlowDurationEnabled, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("extendedFireFlowDurationHours", "Extended Fire Flow Duration", "Extended fire-flow duration in hours.", state.ExtendedFireFlowDurationHours, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("reportMinimumResidualPressure", "Report Minimum Residual Pressure", "Whether the run reports minimum residual pressure.", state.ReportMinimumResidualPressure, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("computeResidualPressure", "Compute Residual Pressure", "Whether the run computes residual pressure.", state.ComputeResidualPressure, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("computeAvailableFireFlow", "Compute Available Fire Flow", "Whether the run computes available fire flow at a minimum pressure.", state.ComputeAvailableFireFlow, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("availableFireFlowMinimumPressure", "Available Fire Flow Minimum Pressure", "Minimum pressure used for available-fire-flow calculation.", state.AvailableFireFlowMinimumPressure, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("computeMaximumFireFlow", "Compute Maximum Fire Flow", "Whether the run computes maximum fire flow.", state.ComputeMaximumFireFlow, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("maximumFireFlowConstraintMode", "Maximum Fire Flow Constraint Mode", "Maximum fire-flow constraint mode. Use minimumPressure or maximumVelocity.", state.MaximumFireFlowConstraintMode, enabled: true, state.MaximumFireFlowConstraintModeOptions, includeDescriptions),
                CreateValueElement("maximumFireFlowMinimumPressure", "Maximum Fire Flow Minimum Pressure", "Minimum pressure used when maximum fire flow is limited by pressure.", state.MaximumFireFlowMinimumPressure, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("limitingVelocity", "Limiting Velocity", "Velocity limit paired with the minimum-pressure maximum-fire-flow constraint.", state.LimitingVelocity, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("maximumVelocity", "Maximum Velocity", "Maximum velocity used when maximum fire flow is limited by velocity.", state.MaximumVelocity, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("limitingPressure", "Limiting Pressure", "Pressure limit paired with the maximum-velocity maximum-fire-flow constraint.", state.LimitingPressure, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("dualConstraints", "Dual Constraints", "Whether both maximum-fire-flow constraints are applied.", state.DualConstraints, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("applySavedSelection", "Apply Saved Selection", "Whether available-fire-flow calculation is limited to a saved selection.", state.ApplySavedSelection, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("savedSelection", "Saved Selection", "Saved selection used when applySavedSelection is enabled.", state.SavedSelection, enabled: true, state.SavedSelectionOptions, includeDescriptions),
                CreateValueElement("excellentCategory", "Excellent Category", "Percentage text input for Excellent (e.g. 100%); readback is a normalized ratio.", state.ExcellentCategory, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("goodCategory", "Good Category", "Percentage text input for Good; readback is a normalized ratio.", state.GoodCategory, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("fairCategory", "Fair Category", "Percentage text input for Fair; readback is a normalized ratio.", state.FairCategory, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("poorCategory", "Poor Category", "Percentage text input for Poor; readback is a normalized ratio. Values below this are High Risk.", state.PoorCategory, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("highRiskCategory", "High Risk Category", "Derived read-only category for values below poorCategory.", state.HighRiskCategory, enabled: false, includeDescriptions: includeDescriptions),
                CreateValueElement("categoryEvaluationNote", "Category Evaluation Note", "Read-only text explaining category evaluation.", state.CategoryEvaluationNote, enabled: false, includeDescriptions: includeDescriptions),
                CreateValueElement("analysisTarget", "Analysis Target", "Fire-flow target type. Use junctions or hydrants.", state.AnalysisTarget, enabled: true, state.AnalysisTargetOptions, includeDescriptions),
                CreateValueElement("hydrantLayer", "Hydrant Layer", "Hydrant layer used when analysisTarget is hydrants.", state.HydrantLayer, enabled: true, state.HydrantLayerOptions, includeDescriptions),
                CreateValueElement("hydrantIdField", "Hydrant ID Field", "Field containing hydrant IDs.", state.HydrantIdField, enabled: true, state.HydrantIdFieldOptions, includeDescriptions),
                CreateValueElement("hydrantConnectivityMode", "Hydrant Connectivity Mode", "Hydrant connectivity mode. Use associatedPipeIdField or connectedLateralLayer.", state.HydrantConnectivityMode, enabled: true, state.HydrantConnectivityModeOptions, includeDescriptions),
                CreateValueElement("associatedPipeIdField", "Associated Pipe ID Field", "Hydrant field containing associated pipe IDs.", state.AssociatedPipeIdField, enabled: true, state.AssociatedPipeIdFieldOptions, includeDescriptions),
                CreateValueElement("searchDistance", "Search Distance", "Hydrant search distance.", state.SearchDistance, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("hydrantLateralLengthField", "Hydrant Lateral Length Field", "Hydrant field containing lateral lengths.", state.HydrantLateralLengthField, enabled: true, state.HydrantLateralLengthFieldOptions, includeDescriptions),
                CreateValueElement("connectedLateralLayer", "Connected Lateral Layer", "Lateral layer used for hydrant connectivity.", state.ConnectedLateralLayer, enabled: true, state.ConnectedLateralLayerOptions, includeDescriptions),
                CreateValueElement("hydrantElevationLayer", "Hydrant Elevation Layer", "Elevation layer used for hydrant analysis.", state.HydrantElevationLayer, enabled: true, state.HydrantElevationLayerOptions, includeDescriptions),
                CreateValueElement("includeHydrantLateralLoss", "Include Hydrant Lateral Loss", "Whether hydrant lateral loss is included.", state.IncludeHydrantLateralLoss, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("lateralDiameter", "Lateral Diameter", "Hydrant lateral diameter.", state.LateralDiameter, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("defaultLateralLength", "Default Lateral Length", "Default hydrant lateral length.", state.DefaultLateralLength, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("lateralRoughness", "Lateral Roughness", "Hydrant lateral roughness coefficient.", state.LateralRoughness, enabled: true, includeDescriptions: includeDescriptions),
                CreateValueElement("lateralMinorLoss", "Lateral Minor Loss", "Hydrant lateral minor-loss coefficient.", state.LateralMinorLoss, enabled: true, includeDescriptions: includeDescriptions),
                CreateCommandElement("ok", "OK", "Save settings and close the Options dialog.", "execute", includeDescriptions),
                CreateCommandElement("cancel", "Cancel", "Close the Options dialog without saving.", "view", includeDescriptions),
                CreateCommandElement("close", "Close", "Close the Options dialog. Pass saveChanges=true to save first.", "execute", includeDescriptions),
                CreateCommandElement("autoAssociateToPipes", "Auto Associate To Pipes", "Run the dialog command that associates hydrants to pipes.", "execute", includeDescriptions),
                CreateCommandElement("updateHydrantSymbols", "Update Hydrant Symbols", "Run the dialog command that updates hydrant symbols.", "execute", includeDescriptions)
            ]
        };
    }

    /// <summary>
    /// Finds the form for an id. A Fire Flow Options form in the resolver wins; otherwise a locally
    /// tracked entry is used only if it is not disposed.
    /// </summary>
    private bool TryGetForm(string interactionId, out frmFireflowOption form)
    {
        if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registered)
            && registered is frmFireflowOption optionsForm)
        {
            form = optionsForm;
            return true;
        }

        // The dictionary is read under the lock because dispatcher callbacks may add or remove
        // entries at the same time.
        lock (_gate)
        {
            if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out form!)
                && !form.IsDisposed)
            {
                return true;
            }
        }

        // On failure, the out value is null despite its non-nullable type, so callers must check
        // the return value before using form.
        form = null!;
        return false;
    }

    /// <summary>
    /// A form counts as closed when it is disposed or hidden, when the resolver no longer has the
    /// id, or when the id now maps to a different form object.
    /// </summary>
    private bool IsFormClosed(string interactionId, frmFireflowOption form)
    {
        if (form.IsDisposed || !form.Visible)
        {
            return true;
        }

        if (!_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registered))
        {
            return true;
        }

        return !ReferenceEquals(registered, form);
    }

    /// <summary>
    /// Polls IsFormClosed every 25 ms until the timeout, then checks once more after the deadline.
    /// A two-second timeout gives at most about 80 polls.
    /// </summary>
    private bool WaitForFormClosed(string interactionId, frmFireflowOption form, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        do
        {
            if (IsFormClosed(interactionId, form))
            {
                return true;
            }

            // This wait runs inside the dispatched delegate, so pending WinForms messages are
            // pumped here; without this, the sleep would stop the close from being processed while
            // the loop waits for it.
            WinForms.Application.DoEvents();
            Thread.Sleep(25);
        }
        while (DateTime.UtcNow < deadline);

        return IsFormClosed(interactionId, form);
    }

    /// <summary>
    /// Removing an id that is not present does nothing, so removal callbacks and explicit removals
    /// can both run for the same id.
    /// </summary>
    private void RemoveForm(string interactionId)
    {
        lock (_gate)
        {
            _forms.Remove(NormalizeInteractionId(interactionId));
        }
    }

    /// <summary>
    /// Builds one editable or view-only element. When options are given, the value is wrapped
    /// together with them, so callers see { value, options } instead of the bare value.
    /// </summary>
    private static HostInteractionElement CreateValueElement(
        string elementId,
        string displayName,
        string description,
        object? value,
        bool enabled,
        IReadOnlyList<string>? options = null,
        bool includeDescriptions = false)
    {
        return new HostInteractionElement
        {
            ElementId = elementId,
            DisplayName = displayName,
            Description = description,
            ElementType = FireFlowOptionsInteractionArguments.ClassifyValue(elementId),
            Mode = enabled ? "assist" : "view",
            IsEnabled = enabled,
            IsVisible = true,
            Value = options is null ? value : new { value, options },
            SetValueSchema = includeDescriptions && enabled ? FireFlowOptionsInteractionArguments.DescribeValue(elementId) : null
        };
    }

    /// <summary>
    /// Builds a command element that accepts only "invoke". The command description tells
    /// DescribeCommand whether the mode is "execute", so "cancel", which uses "view", is described
    /// as non-executing.
    /// </summary>
    private static HostInteractionElement CreateCommandElement(string elementId, string displayName, string description, string mode, bool includeDescriptions)
    {
        return new HostInteractionElement
        {
            ElementId = elementId,
            DisplayName = displayName,
            Description = description,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = true,
            IsVisible = true,
            SupportedCommands = new[] { "invoke" },
            CommandDescriptions = includeDescriptions ? FireFlowOptionsInteractionArguments.DescribeCommand(elementId, mode == "execute") : null
        };
    }

    /// <summary>
    /// Runs the function synchronously on the WPF application dispatcher at normal priority; the
    /// dispatcher may be null when no WPF application is running.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
        => ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal);

    /// <summary>
    /// Starts the async function on the dispatcher and blocks the calling thread until it
    /// completes. GetResult rethrows the original exception instead of wrapping it in an
    /// AggregateException.
    /// </summary>
    private static T RunOnUiThreadAsync<T>(CancellationToken cancellationToken, Func<Task<T>> action)
        => ArcGisUiDispatcher.InvokeAsync(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal).GetAwaiter().GetResult();

    /// <summary>
    /// A null id becomes an empty string and other ids are trimmed, so "  fireFlowOptions:ab " and
    /// "fireFlowOptions:ab" find the same form.
    /// </summary>
    private static string NormalizeInteractionId(string? interactionId)
        => interactionId?.Trim() ?? string.Empty;
}
