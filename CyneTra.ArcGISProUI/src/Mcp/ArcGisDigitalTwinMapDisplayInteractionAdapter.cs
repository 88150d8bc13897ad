/*
 * Connects the digital twin map display dialog to host interaction requests. It can open the
 * dialog, read its state, set element values and invoke its commands. Open first tries to attach
 * to a dialog the surface resolver already knows about. If none matches, it shows a new modal
 * dialog, which is only allowed from a background thread. Each tracked form sits under an
 * interaction id in both the surface resolver and a local dictionary guarded by a lock, and
 * lookups try the resolver first. Work that touches a form runs on the WPF dispatcher thread, and
 * an interaction id stays valid only until close, host shutdown or the end of the modal call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;
using AquaTwinAPI.Domain.HostInteraction;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.ModelModule;
using CyneTra.ModelModule.SWMM;

namespace CyneTra.ArcGISProUI.Mcp
{
    /// <summary>
    /// Handles only the capability "digitalTwin.mapDisplay.open" on host kind "arcgis". Both form
    /// types, frmCreateMap and frmSWMMCreateMap, count as map display forms, but only frmCreateMap
    /// exposes semantic values and commands.
    /// </summary>
    internal sealed class ArcGisDigitalTwinMapDisplayInteractionAdapter : IHostInteractionAdapter
    {
        /// <summary>
        /// CanOpen compares against this value case-insensitively, and every session reports it
        /// unchanged.
        /// </summary>
        private const string HostKind = "arcgis";
        /// <summary>
        /// A new interaction id is this prefix plus a GUID. The prefix is also passed to the
        /// resolver when attaching to an existing dialog.
        /// </summary>
        private const string InteractionPrefix = "digitalTwinMapDisplay:";
        private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
        private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
        /// <summary>
        /// Guards every read and write of _forms, because requests arrive on caller threads while
        /// host close callbacks may fire on the UI thread.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// Local registry of forms by interaction id, using ordinal keys. It lets lookups succeed
        /// even when the resolver does not return the form.
        /// </summary>
        private readonly Dictionary<string, Form> _forms = new Dictionary<string, Form>(StringComparer.Ordinal);

        internal ArcGisDigitalTwinMapDisplayInteractionAdapter(
            ArcGisMcpVisibleSurfaceResolver surfaceResolver,
            ArcGisModalUiDispatcher modalUiDispatcher)
        {
            // Both collaborators are required, and a null throws at construction rather than on
            // the first request.
            _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
            _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
        }

        public bool CanOpen(string capabilityId, string hostKind)
        {
            // The capability id must match exactly, but the host kind ignores case, so "ArcGIS" is
            // accepted while "digitalTwin.MapDisplay.open" is not.
            return string.Equals(capabilityId, "digitalTwin.mapDisplay.open", StringComparison.Ordinal)
                && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);
        }

        public bool CanHandleInteraction(string interactionId)
        {
            // A resolver entry counts only if its form is one of the two map display types. An id
            // registered for some other dialog falls through to the local dictionary, whose check
            // does not look at IsDisposed.
            if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out Form resolvedForm)
                && IsMapDisplayForm(resolvedForm))
                return true;

            lock (_gate)
            {
                return _forms.ContainsKey(NormalizeInteractionId(interactionId));
            }
        }

        public HostInteractionResult Open(HostInteractionOpenRequest request)
        {
            // A capability this adapter does not handle gets NotSupported instead of an exception.
            if (!CanOpen(request.CapabilityId, request.HostKind))
                return HostInteractionResult.NotSupported(request.CapabilityId);

            // Cancellation is checked before any UI work. The catch below rethrows
            // OperationCanceledException, so cancellation reaches the caller instead of becoming a
            // NotReady result.
            request.CancellationToken.ThrowIfCancellationRequested();

            try
            {
                // BuildSemanticKey is passed as a delegate. It yields "water", "sewer" or null,
                // depending on the current asset registration.
                string semanticKey = DigitalTwinMapDisplayInteractionArguments.ReadSemanticKey(
                    request.Arguments,
                    BuildSemanticKey);
                string surfaceId = DigitalTwinMapDisplayInteractionArguments.ReadSurfaceId(request.Arguments);
                // Attaching runs on the UI thread because it inspects live forms. A null result
                // means no existing dialog matched the surface id and semantic key.
                ArcGisVisibleSurfaceAttachResult<Form> attached = RunOnUiThread(
                    request.CancellationToken,
                    () => _surfaceResolver.TryAttachExisting<Form>(
                        "digitalTwin.mapDisplay.open",
                        "digitalTwinMapDisplay",
                        surfaceId,
                        semanticKey,
                        InteractionPrefix));
                if (attached is not null)
                {
                    // The close callback drops the id from _forms once the host closes the form.
                    // The form is then stored locally as well, so TryGetForm still finds it if the
                    // resolver lookup fails.
                    _modalUiDispatcher.RegisterAttachedForm(
                        attached.InteractionId,
                        attached.Form,
                        () => RemoveForm(attached.InteractionId));
                    lock (_gate)
                    {
                        _forms[attached.InteractionId] = attached.Form;
                    }
                    // Validation messages produced while attaching go into the session.
                    // Descriptions are included so the caller gets value schemas and command
                    // descriptions on first contact.
                    return HostInteractionResult.Success(
                        request.CapabilityId,
                        nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                        CreateSession(
                            attached.InteractionId,
                            attached.Form,
                            attached.ValidationMessages,
                            includeDescriptions: true),
                        "Attached to existing Digital Twin Map Display dialog.");
                }

                // Builds an id such as "digitalTwinMapDisplay:" followed by 32 hex digits, since
                // the "N" format has no dashes.
                string interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
                return OpenModalMapDisplay(request, interactionId);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure becomes NotReady, with the exception message appended and a
                // diagnostic attached when one can be derived.
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Digital Twin Map Display dialog failed to open. " + ex.Message,
                    null,
                    AssetLofInteractionArguments.GetDiagnostic(ex));
            }
        }

        /// <summary>
        /// Rebuilds a full session snapshot, descriptions included, from the live form.
        /// </summary>
        public HostInteractionResult GetState(HostInteractionStateRequest request)
        {
            // The lookup runs on the caller thread. An unknown id, or a locally tracked form that
            // is already disposed, yields NotSupported.
            if (!TryGetForm(request.InteractionId, out Form? form) || form is null)
                return HostInteractionResult.NotSupported("digitalTwin.mapDisplay.open");

            // The state is read on the UI thread because it reads form controls. Only an
            // OverflowException carrying an ArgumentValidationError is turned into NotReady, and
            // other exceptions propagate.
            return RunOnUiThread(request.CancellationToken, () =>
            {
                try
                {
                    return HostInteractionResult.Success(
                        "digitalTwin.mapDisplay.open",
                        nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                        CreateSession(request.InteractionId, form, includeDescriptions: true));
                }
                catch (OverflowException ex) when (AssetLofInteractionArguments.GetDiagnostic(ex) is ArgumentValidationError diagnostic)
                {
                    return HostInteractionResult.NotReady(
                        "digitalTwin.mapDisplay.open",
                        ex.Message,
                        null,
                        diagnostic);
                }
            });
        }

        /// <summary>
        /// Updates one semantic element of the dialog and returns the resulting session.
        /// </summary>
        public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
        {
            if (!TryGetForm(request.InteractionId, out Form? form) || form is null)
                return HostInteractionResult.NotSupported("digitalTwin.mapDisplay.open");

            return RunOnUiThread(request.CancellationToken, () =>
            {
                // Only frmCreateMap has a semantic setter, so a sewer form gets SewerNotReady
                // instead.
                if (form is not frmCreateMap modelForm)
                {
                    return SewerNotReady();
                }

                try
                {
                    // The value is converted to its semantic form and then to text with the
                    // invariant culture, and null becomes an empty string. For example, a semantic
                    // value of the double 1.5 becomes "1.5" even under a culture that uses a
                    // decimal comma.
                    string valueText = Convert.ToString(FireFlowCapacityCurveInteractionArguments.ToSemanticValue(request.Value), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
                    // The session is built after the set, so the response shows the form as it is
                    // after the update. It is built without descriptions to keep the reply small.
                    modelForm.SetSemanticValue(request.ElementId, valueText);
                    return HostInteractionResult.Success(
                        "digitalTwin.mapDisplay.open",
                        nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                        CreateSession(request.InteractionId, modelForm),
                        "Digital Twin Map Display element was updated.");
                }
                catch (InvalidOperationException ex)
                {
                    // An InvalidOperationException from the setter is reported as a bad request,
                    // not as a host that is not ready.
                    return HostInteractionResult.InvalidRequest(
                        "digitalTwin.mapDisplay.open",
                        ex.Message,
                        AssetLofInteractionArguments.GetDiagnostic(ex));
                }
                catch (FormatException ex) when (AssetLofInteractionArguments.GetDiagnostic(ex) is ArgumentValidationError diagnostic)
                {
                    return HostInteractionResult.InvalidRequest(
                        "digitalTwin.mapDisplay.open",
                        ex.Message,
                        diagnostic);
                }
                catch (OverflowException ex) when (AssetLofInteractionArguments.GetDiagnostic(ex) is ArgumentValidationError diagnostic)
                {
                    // Blames the caller only when the overflow concerns the "value" path. For
                    // example, a diagnostic with Path "value" gives InvalidRequest, while any
                    // other path gives NotReady.
                    return string.Equals(diagnostic.Path, "value", StringComparison.Ordinal)
                        ? HostInteractionResult.InvalidRequest(
                            "digitalTwin.mapDisplay.open",
                            ex.Message,
                            diagnostic)
                        : HostInteractionResult.NotReady(
                            "digitalTwin.mapDisplay.open",
                            ex.Message,
                            null,
                            diagnostic);
                }
            });
        }

        /// <summary>
        /// Runs a named command on the dialog. Terminal commands wait for the command to finish,
        /// while the others return at once and expect the caller to poll.
        /// </summary>
        public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
        {
            if (!TryGetForm(request.InteractionId, out Form? form) || form is null)
                return HostInteractionResult.NotSupported("digitalTwin.mapDisplay.open");

            // Terminal commands on frmCreateMap skip RunOnUiThread here, because
            // InvokeTerminalCommand does its own dispatching and waits for the command to
            // complete.
            if (form is frmCreateMap directForm && IsTerminalCommand(request.ElementId))
            {
                return InvokeTerminalCommand(request, directForm);
            }

            return RunOnUiThread(request.CancellationToken, () =>
            {
                try
                {
                    // Close works for both form types, so a sewer dialog can still be shut through
                    // this adapter.
                    if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
                    {
                        // Close must still report the interaction's own identity, so build the session
                        // before the form is torn down.
                        HostInteractionSession closedSession = CreateSession(request.InteractionId, form);

                        form.Close();
                        // After the form closes, the id is removed from the resolver and from
                        // _forms, so later requests with it return NotSupported.
                        _surfaceResolver.UnregisterInteraction(request.InteractionId);
                        RemoveForm(request.InteractionId);
                        return HostInteractionResult.Success(
                            "digitalTwin.mapDisplay.open",
                            nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                            closedSession,
                            "Digital Twin Map Display dialog was closed.");
                    }

                    if (form is not frmCreateMap modelForm)
                    {
                        return SewerNotReady();
                    }

                    // The authorization guard is checked against a fresh session before the
                    // command runs, and any failure it returns is passed back unchanged.
                    HostInteractionResult? authorizationFailure =
                        HostInteractionExecutionGuard.RequireAuthorizedStart(
                            request,
                            CreateSession(request.InteractionId, modelForm));
                    if (authorizationFailure is not null)
                        return authorizationFailure;

                    // Non-terminal commands return right after being invoked. The result tells the
                    // caller how long to wait before polling the state.
                    modelForm.InvokeSemanticCommand(request.ElementId);
                    return HostInteractionResult.Success(
                        "digitalTwin.mapDisplay.open",
                        nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                        new
                        {
                            Session = CreateSession(request.InteractionId, modelForm),
                            PollAfterSeconds = GetSuggestedPollAfterSeconds(request.ElementId)
                        },
                        "Digital Twin Map Display command was invoked. Poll get_interaction_state for dialog busy state.");
                }
                catch (Exception ex)
                {
                    return HostInteractionResult.NotReady(
                        "digitalTwin.mapDisplay.open",
                        "Digital Twin Map Display command failed. " + ex.Message,
                        null,
                        AssetLofInteractionArguments.GetDiagnostic(ex));
                }
            });
        }

        private HostInteractionResult OpenModalMapDisplay(
            HostInteractionOpenRequest request,
            string interactionId)
        {
            // Application.Current can be null outside a running WPF application, and then there is
            // no dispatcher to show the dialog on.
            Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is null)
            {
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Digital Twin Map Display dialog could not be opened because the UI dispatcher is not available.",
                    new { Reason = "uiDispatcherNotReady" });
            }

            // Opening is only allowed from a background thread. A caller already on the UI thread
            // gets NotReady with reason modalOpenRequiresBackgroundCaller, and no dialog is shown.
            if (dispatcher.CheckAccess())
            {
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Digital Twin Map Display modal dialog cannot be opened synchronously from the UI thread.",
                    new { Reason = "modalOpenRequiresBackgroundCaller" });
            }

            // The lambda runs on the dispatcher. publish hands a result back to the waiting caller
            // before the lambda itself returns.
            return _modalUiDispatcher.Invoke<HostInteractionResult>(dispatcher, request.CancellationToken, publish =>
            {
                // Set inside the form callback. It tells apart a dialog that was registered from
                // one whose callback never ran.
                bool registered = false;
                HostInteractionResult? result = null;
                // Lets the modal dispatcher drop the id from _forms when the host closes the form.
                Action onHostClosed = () => RemoveForm(interactionId);

                try
                {
                    // The callback receives the newly created form. It registers the form in the
                    // modal dispatcher, the resolver and _forms before publishing success.
                    ModelModule.ModelModule.OpenDigitalTwinMapDisplayModal(form =>
                    {
                        _modalUiDispatcher.RegisterMcpOwnedForm(
                            interactionId,
                            form,
                            onHostClosed);
                        _surfaceResolver.RegisterInteraction(
                            interactionId,
                            form);
                        lock (_gate)
                        {
                            _forms[interactionId] = form;
                        }

                        registered = true;
                        result = HostInteractionResult.Success(
                            request.CapabilityId,
                            nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                            CreateSession(interactionId, form, includeDescriptions: true),
                            "Digital Twin Map Display dialog was opened through the native modal ArcGIS host path.");
                        // Called from inside the callback, before OpenDigitalTwinMapDisplayModal
                        // returns, so the caller gets the session while that call is still
                        // running.
                        publish(result);
                    });

                    // If the callback never ran, no form exists, and the result is NotReady with
                    // reason mapDisplayNotReady.
                    if (!registered)
                    {
                        result = HostInteractionResult.NotReady(
                            request.CapabilityId,
                            "Digital Twin Map Display dialog could not be opened.",
                            new { Reason = "mapDisplayNotReady" });
                    }
                    else
                    {
                        // Once OpenDigitalTwinMapDisplayModal returns, the id is unregistered and
                        // dropped, so it stays valid only while that call is running.
                        _surfaceResolver.UnregisterInteraction(interactionId);
                        RemoveForm(interactionId);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the modal open becomes NotReady, with the message and
                    // diagnostic taken from the exception.
                    result = HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "Digital Twin Map Display dialog failed to open. " + ex.Message,
                        null,
                        AssetLofInteractionArguments.GetDiagnostic(ex));
                }

                // Fallback for the case where neither a callback result nor an error result was
                // set.
                return result ?? HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Digital Twin Map Display dialog could not be opened.",
                    new { Reason = "mapDisplayNotReady" });
            });
        }

        /// <summary>
        /// Runs a terminal command and blocks the caller thread until it finishes. Thrown errors
        /// are mapped into results here.
        /// </summary>
        private HostInteractionResult InvokeTerminalCommand(
            HostInteractionInvokeElementRequest request,
            frmCreateMap form)
        {
            try
            {
                // These commands open a child dialog, so they go through the modal dispatcher,
                // which lets each child form be registered as MCP-owned while the command runs.
                if (OpensFollowUpDialog(request.ElementId))
                {
                    Dispatcher? sameThreadDispatcher = System.Windows.Application.Current?.Dispatcher;
                    if (sameThreadDispatcher is null)
                    {
                        return HostInteractionResult.NotReady(
                            "digitalTwin.mapDisplay.open",
                            "Digital Twin Map Display command could not open its native child dialog because the UI dispatcher is not available.",
                            null);
                    }

                    // The publish argument is ignored. The result is the completed outcome of
                    // ExecuteTerminalCommandAsync.
                    return _modalUiDispatcher.InvokeAsync<HostInteractionResult>(
                        sameThreadDispatcher,
                        request.CancellationToken,
                        _ => ExecuteTerminalCommandAsync(
                            request,
                            form,
                            child => RegisterCommandForm(
                                request.InteractionId,
                                request.ElementId,
                                child)));
                }

                // createMap, clearMap and exportAllTimeSteps run on the UI thread, and the caller
                // blocks until their task completes.
                return RunOnUiThreadAsync(
                    request.CancellationToken,
                    () => ExecuteTerminalCommandAsync(request, form));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it is not reported as a command failure.
                throw;
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException, for example from the command itself, is reported
                // as an invalid request.
                return HostInteractionResult.InvalidRequest(
                    "digitalTwin.mapDisplay.open",
                    ex.Message,
                    AssetLofInteractionArguments.GetDiagnostic(ex));
            }
            catch (Exception ex)
            {
                return HostInteractionResult.NotReady(
                    "digitalTwin.mapDisplay.open",
                    "Digital Twin Map Display command failed. " + ex.Message,
                    null,
                    AssetLofInteractionArguments.GetDiagnostic(ex));
            }
        }

        /// <summary>
        /// Checks authorization, awaits the command, then turns its outcome string into a result.
        /// "failed" becomes NotReady, "cancelled" becomes Cancelled, and any other outcome becomes
        /// Success. PollAfterSeconds is 0 because the command has already finished.
        /// </summary>
        private static async Task<HostInteractionResult> ExecuteTerminalCommandAsync(
            HostInteractionInvokeElementRequest request,
            frmCreateMap form,
            Action<Form>? onChildDialogReady = null)
        {
            HostInteractionResult? authorizationFailure =
                HostInteractionExecutionGuard.RequireAuthorizedStart(
                    request,
                    CreateSession(request.InteractionId, form));
            if (authorizationFailure is not null)
                return authorizationFailure;

            SemanticCommandCompletion completion = await form.InvokeTerminalSemanticCommandAsync(
                request.ElementId,
                onChildDialogReady ?? (_ => { }));
            var payload = new
            {
                Session = form.IsDisposed
                    ? null
                    : CreateSession(request.InteractionId, form),
                Outcome = completion.Outcome,
                PollAfterSeconds = 0
            };

            if (string.Equals(completion.Outcome, "failed", StringComparison.Ordinal))
            {
                return HostInteractionResult.NotReady(
                    "digitalTwin.mapDisplay.open",
                    completion.Message,
                    payload);
            }

            if (string.Equals(completion.Outcome, "cancelled", StringComparison.Ordinal))
            {
                return HostInteractionResult.Cancelled(
                    "digitalTwin.mapDisplay.open",
                    nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                    payload,
                    completion.Message);
            }

            return HostInteractionResult.Success(
                "digitalTwin.mapDisplay.open",
                nameof(ArcGisDigitalTwinMapDisplayInteractionAdapter),
                payload,
                completion.Message);
        }

        /// <summary>
        /// Registers a child dialog under an id such as "&lt;interaction id&gt;:command:save:&lt;32
        /// hex digits&gt;". The fresh GUID keeps repeated runs of the same command from colliding.
        /// The close callback is empty because these ids are never stored in _forms.
        /// </summary>
        private void RegisterCommandForm(string interactionId, string elementId, Form form)
        {
            string commandScopedInteractionId = NormalizeInteractionId(interactionId) + ":command:" + elementId + ":" + Guid.NewGuid().ToString("N");
            _modalUiDispatcher.RegisterMcpOwnedForm(
                commandScopedInteractionId,
                form,
                () => { });
        }

        /// <summary>
        /// For frmCreateMap, this builds 17 value elements and 13 command elements from one state
        /// snapshot. Any other form gets a warning plus just a domain value and a close command.
        /// Descriptions are added only when includeDescriptions is true.
        /// </summary>
        private static HostInteractionSession CreateSession(
            string interactionId,
            Form form,
            IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null,
            bool includeDescriptions = false)
        {
            if (form is frmCreateMap modelForm)
            {
                // The semantic state is read once, so all element values come from the same
                // moment.
                MapDisplaySemanticState state = modelForm.ReadSemanticState();
                return new HostInteractionSession
                {
                    InteractionId = NormalizeInteractionId(interactionId),
                    CapabilityId = "digitalTwin.mapDisplay.open",
                    HostKind = HostKind,
                    ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
                    Elements = new[]
                    {
                        CreateValueElement("domain", "Domain", state.Domain, enabled: false, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("nodes", "Nodes", state.Nodes, enabled: true, options: state.NodeOptions, includeDescriptions: includeDescriptions),
                        CreateValueElement("links", "Links", state.Links, enabled: true, options: state.LinkOptions, includeDescriptions: includeDescriptions),
                        CreateValueElement("nodeDecimals", "Node Decimals", state.NodeDecimals, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("linkDecimals", "Link Decimals", state.LinkDecimals, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("nodeSymbology", "Node Symbology", state.NodeSymbology, enabled: true, options: state.NodeSymbologyOptions, includeDescriptions: includeDescriptions),
                        CreateValueElement("linkSymbology", "Link Symbology", state.LinkSymbology, enabled: true, options: state.LinkSymbologyOptions, includeDescriptions: includeDescriptions),
                        CreateValueElement("flowDirections", "Display Flow Directions", state.FlowDirections, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("flowArrowSize", "Flow Arrow Size", state.FlowArrowSize, enabled: true, options: state.FlowArrowSizeOptions, includeDescriptions: includeDescriptions),
                        CreateValueElement("heatMap", "Display Heat Map On Junction Layer", state.HeatMap, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("nodeLabels", "Node Labels", state.NodeLabels, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("linkLabels", "Link Labels", state.LinkLabels, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("nodeUnits", "Node Units", state.NodeUnits, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("linkUnits", "Link Units", state.LinkUnits, enabled: true, options: null, includeDescriptions: includeDescriptions),
                        CreateValueElement("savedSelection", "Apply To Saved Selection", state.SavedSelection, enabled: true, options: state.SavedSelectionOptions, includeDescriptions: includeDescriptions),
                        CreateValueElement("time", "Time", state.Time, enabled: true, options: state.TimeOptions, includeDescriptions: includeDescriptions),
                        CreateValueElement("isBusy", "Is Busy", state.IsBusy, enabled: false, options: null, includeDescriptions: includeDescriptions),
                        CreateCommandElement("save", "Save", mode: "execute", includeDescriptions: includeDescriptions),
                        CreateCommandElement("clearSelection", "Clear Selection", mode: "view", includeDescriptions: includeDescriptions),
                        CreateCommandElement("clearMap", "Clear Map", mode: "execute", includeDescriptions: includeDescriptions),
                        CreateCommandElement("createMap", "Create Map", mode: "execute", includeDescriptions: includeDescriptions),
                        CreateCommandElement("editNodeSymbology", "Edit Node Symbology", mode: "execute", includeDescriptions: includeDescriptions),
                        CreateCommandElement("editLinkSymbology", "Edit Link Symbology", mode: "execute", includeDescriptions: includeDescriptions),
                        CreateCommandElement("exportAllTimeSteps", "Export All Time Steps", mode: "execute", includeDescriptions: includeDescriptions),
                        CreateCommandElement("autoBackward", "Auto Backward", mode: "view", includeDescriptions: includeDescriptions),
                        CreateCommandElement("backward", "Backward", mode: "view", includeDescriptions: includeDescriptions),
                        CreateCommandElement("forward", "Forward", mode: "view", includeDescriptions: includeDescriptions),
                        CreateCommandElement("autoForward", "Auto Forward", mode: "view", includeDescriptions: includeDescriptions),
                        CreateCommandElement("stop", "Stop", mode: "view", includeDescriptions: includeDescriptions),
                        CreateCommandElement("close", "Close", mode: "view", includeDescriptions: includeDescriptions)
                    }
                };
            }

            // Fallback for forms without semantic controls. It carries a
            // sewerSemanticControlsNotReady warning so callers know only close is available.
            return new HostInteractionSession
            {
                InteractionId = NormalizeInteractionId(interactionId),
                CapabilityId = "digitalTwin.mapDisplay.open",
                HostKind = HostKind,
                ValidationMessages = new[]
                {
                    new HostInteractionValidationMessage
                    {
                        Severity = "warning",
                        Code = "sewerSemanticControlsNotReady",
                        Message = "Sewer Digital Twin Map Display opened, but semantic field controls are not exposed yet."
                    }
                },
                Elements = new[]
                {
                    CreateValueElement("domain", "Domain", form is frmSWMMCreateMap ? "sewer" : "unknown", enabled: false, options: null, includeDescriptions: includeDescriptions),
                    CreateCommandElement("close", "Close", mode: "view", includeDescriptions: includeDescriptions)
                }
            };
        }

        /// <summary>
        /// Enabled elements get mode "assist" and disabled ones "view". When options are given, the
        /// value is wrapped together with them. For example, nodes = "A" with options ["A","B"]
        /// becomes { Value = "A", Options = ["A","B"] }. A set-value schema is attached only when
        /// the element is enabled and descriptions are requested.
        /// </summary>
        private static HostInteractionElement CreateValueElement(
            string elementId,
            string displayName,
            object? value,
            bool enabled,
            IReadOnlyList<string>? options,
            bool includeDescriptions)
        {
            return new HostInteractionElement
            {
                ElementId = elementId,
                DisplayName = displayName,
                ElementType = "semanticUi",
                Mode = enabled ? "assist" : "view",
                IsEnabled = enabled,
                IsVisible = true,
                Value = options is null ? value : new { Value = value, Options = options },
                SetValueSchema = includeDescriptions && enabled ? DigitalTwinMapDisplayInteractionArguments.DescribeValue(elementId) : null
            };
        }

        /// <summary>
        /// Each command supports only "invoke". Its description asks for confirmation only when
        /// mode is "execute".
        /// </summary>
        private static HostInteractionElement CreateCommandElement(
            string elementId,
            string displayName,
            string mode,
            bool includeDescriptions)
        {
            return new HostInteractionElement
            {
                ElementId = elementId,
                DisplayName = displayName,
                ElementType = "semanticUi",
                Mode = mode,
                IsEnabled = true,
                IsVisible = true,
                SupportedCommands = new[] { "invoke" },
                CommandDescriptions = includeDescriptions
                    ? DigitalTwinMapDisplayInteractionArguments.DescribeCommand(elementId, requiresConfirmation: mode == "execute")
                    : null
            };
        }

        /// <summary>
        /// Gives a suggested wait before polling: 2 seconds for exportAllTimeSteps, 1 for the
        /// auto-stepping commands and 0 for the rest.
        /// </summary>
        private static int GetSuggestedPollAfterSeconds(string elementId)
        {
            return elementId switch
            {
                "exportAllTimeSteps" => 2,
                "autoBackward" => 1,
                "autoForward" => 1,
                _ => 0
            };
        }

        /// <summary>
        /// save, editNodeSymbology and editLinkSymbology open a native child dialog while they run.
        /// </summary>
        private static bool OpensFollowUpDialog(string elementId)
        {
            return elementId switch
            {
                "save" => true,
                "editNodeSymbology" => true,
                "editLinkSymbology" => true,
                _ => false
            };
        }

        /// <summary>
        /// Terminal commands are awaited until they finish: createMap, clearMap,
        /// exportAllTimeSteps, and every command that opens a follow-up dialog.
        /// </summary>
        private static bool IsTerminalCommand(string elementId)
        {
            return string.Equals(elementId, "createMap", StringComparison.Ordinal)
                || string.Equals(elementId, "clearMap", StringComparison.Ordinal)
                || string.Equals(elementId, "exportAllTimeSteps", StringComparison.Ordinal)
                || OpensFollowUpDialog(elementId);
        }

        /// <summary>
        /// Checks the resolver first, accepting only map display form types. It then checks _forms,
        /// where a disposed form is treated as absent, although its entry is not removed here.
        /// </summary>
        private bool TryGetForm(string interactionId, out Form? form)
        {
            if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out Form resolvedForm)
                && IsMapDisplayForm(resolvedForm))
            {
                form = resolvedForm;
                return true;
            }

            lock (_gate)
            {
                if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out form) && !form.IsDisposed)
                    return true;
            }

            form = null;
            return false;
        }

        /// <summary>
        /// Removing an id that is not present does nothing, so host close callbacks and explicit
        /// close can both run safely.
        /// </summary>
        private void RemoveForm(string interactionId)
        {
            lock (_gate)
            {
                _forms.Remove(NormalizeInteractionId(interactionId));
            }
        }

        /// <summary>
        /// The shared reply when a semantic operation reaches a sewer form, which has no semantic
        /// controls.
        /// </summary>
        private static HostInteractionResult SewerNotReady()
        {
            return HostInteractionResult.NotReady(
                "digitalTwin.mapDisplay.open",
                "Sewer Digital Twin Map Display semantic controls are not supported yet.",
                new { Reason = "sewerSemanticControlsNotReady" });
        }

        /// <summary>
        /// Runs the action synchronously on the WPF dispatcher at normal priority and returns its
        /// value to the caller thread.
        /// </summary>
        private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
        {
            return ArcGisUiDispatcher.Invoke(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                action,
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Blocks on the dispatcher task with GetAwaiter().GetResult(). An exception therefore
        /// surfaces unwrapped, not as an AggregateException, which lets InvokeTerminalCommand's
        /// typed catches match.
        /// </summary>
        private static T RunOnUiThreadAsync<T>(CancellationToken cancellationToken, Func<Task<T>> action)
        {
            return ArcGisUiDispatcher.InvokeAsync(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                action,
                DispatcherPriority.Normal).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns null when there is no asset service or no registration info. Otherwise it
        /// returns "water" for water assets and "sewer" for anything else.
        /// </summary>
        private static string? BuildSemanticKey()
        {
            AssetRegInfo? info = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
            if (info is null)
                return null;
            return info.IsWater() ? "water" : "sewer";
        }

        /// <summary>
        /// The two dialog types this adapter treats as map display forms.
        /// </summary>
        private static bool IsMapDisplayForm(Form form)
        {
            return form is frmCreateMap or frmSWMMCreateMap;
        }

        private static string NormalizeInteractionId(string interactionId)
        {
            // Trims surrounding whitespace and maps null to an empty string, so " id " and "id"
            // refer to the same entry.
            return interactionId?.Trim() ?? string.Empty;
        }
    }
}
