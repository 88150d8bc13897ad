/*
 * Exposes the ArcGIS Fire Flow Capacity Curve dialog as a host interaction session that an
 * external caller can open, read, edit and drive by command. Each request first resolves the
 * dialog form, either through the shared visible-surface resolver or through this adapter's own
 * table keyed by interaction id. The work is then marshalled onto the WPF dispatcher thread, and
 * the form's semantic state is turned into a session snapshot. Opening a hydrant curve report runs
 * through the modal UI dispatcher instead, which can publish a result from inside the report
 * callback. Forms and last export paths are kept in two dictionaries guarded by one lock, and the
 * removal callbacks clear both.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.SecondaryData;
using AquaTwinAPI.Domain.Water;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Every operation reports the capability id "model.fireFlow.capacityCurve.dialog.session", except
/// Open, which echoes the capability id from the request.
/// </summary>
internal sealed class ArcGisFireFlowCapacityCurveInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Prefix of every interaction id minted in OpenOnUiThread, and the prefix handed to the
    /// resolver when it attaches to an already shown dialog.
    /// </summary>
    private const string InteractionPrefix = "fireFlowCapacityCurve:";
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
    /// <summary>
    /// A single lock guards both dictionaries below. Callers can reach them from the caller's
    /// thread (CanHandleInteraction, TryGetForm) and from the UI thread (session creation, removal
    /// callbacks).
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Holds the forms this adapter opened or attached, keyed by trimmed interaction id with exact,
    /// case-sensitive comparison.
    /// </summary>
    private readonly Dictionary<string, frmFireflowCapacityCurve> _forms = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds the most recent image export path per interaction. CreateSession reports it as the
    /// lastExportPath element, and RemoveForm drops it when the form goes away.
    /// </summary>
    private readonly Dictionary<string, string> _lastExportPaths = new(StringComparer.Ordinal);
    internal ArcGisFireFlowCapacityCurveInteractionAdapter(ArcGisMcpVisibleSurfaceResolver surfaceResolver, ArcGisModalUiDispatcher modalUiDispatcher)
    {
        // Both collaborators are required, because every lookup and every registration goes
        // through them.
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
    }

    /// <summary>
    /// Capability matching is case-sensitive, while the host kind matches case-insensitively, so
    /// "ArcGIS" and "arcgis" are both accepted.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
        => string.Equals(capabilityId, "model.fireFlow.capacityCurve.dialog.session", StringComparison.Ordinal)
           && string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks the resolver first and falls back to the local table. Unlike TryGetForm, this check
    /// does not test whether a locally held form has been disposed.
    /// </summary>
    public bool CanHandleInteraction(string interactionId)
    {
        if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registeredForm)
            && registeredForm is frmFireflowCapacityCurve)
        {
            return true;
        }

        // The lock is needed because the removal callbacks can change _forms on the UI thread
        // while this check runs on the caller's thread.
        lock (_gate)
        {
            return _forms.ContainsKey(NormalizeInteractionId(interactionId));
        }
    }

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        // An unsupported capability or host is rejected before any UI thread work is queued.
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        // The whole open, including reading arguments and creating the form, runs synchronously on
        // the dispatcher. The caller blocks until the result comes back.
        return RunOnUiThread(request.CancellationToken, () => OpenOnUiThread(request));
    }

    /// <summary>
    /// Returns a full snapshot with set-value schemas and command descriptions included, unlike the
    /// lighter snapshots returned after edits and commands.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("model.fireFlow.capacityCurve.dialog.session");
        }

        // Reading the form's semantic state touches its controls, so the read is done on the UI
        // thread.
        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                return HostInteractionResult.Success(
                    "model.fireFlow.capacityCurve.dialog.session",
                    nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                    CreateSession(request.InteractionId, form, includeDescriptions: true));
            }
            catch (OverflowException exception) when (AssetLofInteractionArguments.GetDiagnostic(exception) is { } diagnostic)
            {
                // The filter admits only overflows that carry a diagnostic, and these are reported
                // as NotReady with that diagnostic. Any other OverflowException propagates to the
                // caller.
                return HostInteractionResult.NotReady("model.fireFlow.capacityCurve.dialog.session", exception.Message, null, diagnostic);
            }
        });
    }

    /// <summary>
    /// Writes one editable value into the dialog, then returns the refreshed session.
    /// </summary>
    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("model.fireFlow.capacityCurve.dialog.session");
        }

        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                // A null converted value is passed on as an empty string. The form rejects element
                // ids or values it does not accept by throwing InvalidOperationException, which is
                // caught below.
                form.ApplySemanticValue(request.ElementId, FireFlowCapacityCurveInteractionArguments.ToSemanticValue(request.Value) ?? string.Empty);
                return HostInteractionResult.Success(
                    "model.fireFlow.capacityCurve.dialog.session",
                    nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                    CreateSession(request.InteractionId, form),
                    "Fire Flow Capacity Curve dialog element was updated.");
            }
            catch (InvalidOperationException exception)
            {
                // Invalid element or value errors become InvalidRequest, with whatever diagnostic
                // the exception carries.
                return HostInteractionResult.InvalidRequest("model.fireFlow.capacityCurve.dialog.session", exception.Message, AssetLofInteractionArguments.GetDiagnostic(exception));
            }
            catch (OverflowException exception) when (AssetLofInteractionArguments.GetDiagnostic(exception) is { } diagnostic)
            {
                // An overflow diagnosed at path "value" is blamed on the caller's input. Overflows
                // at any other path mean the dialog state is not ready.
                return diagnostic.Path == "value"
                    ? HostInteractionResult.InvalidRequest("model.fireFlow.capacityCurve.dialog.session", exception.Message, diagnostic)
                    : HostInteractionResult.NotReady("model.fireFlow.capacityCurve.dialog.session", exception.Message, null, diagnostic);
            }
        });
    }

    /// <summary>
    /// Commands are matched in this order: close, the two report commands, rejection of unknown
    /// ids, exportImage, and finally run.
    /// </summary>
    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("model.fireFlow.capacityCurve.dialog.session");
        }

        // The snapshot is taken before Close so that the response still reflects the dialog's last
        // state.
        if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
        {
            return RunOnUiThread(request.CancellationToken, () =>
            {
                var session = CreateSession(request.InteractionId, form);
                form.Close();
                // Drops the resolver registration, the local entry and the last export path for
                // this interaction.
                RemoveForm(request.InteractionId);
                return HostInteractionResult.Success(
                    "model.fireFlow.capacityCurve.dialog.session",
                    nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                    new { session },
                    "Fire Flow Capacity Curve dialog was closed.");
            });
        }

        // The report commands do not go through RunOnUiThread. OpenHydrantCurveReportFromParent
        // needs a background caller and does its own dispatching.
        if (string.Equals(request.ElementId, "openHydrantCurveReport", StringComparison.Ordinal))
        {
            // Cancellation is checked here only, before any dispatch. A cancelled token throws to
            // the caller instead of returning a result.
            request.CancellationToken.ThrowIfCancellationRequested();
            return OpenHydrantCurveReportFromParent(request, form, exportPdf: false);
        }

        if (string.Equals(request.ElementId, "exportHydrantCurveReport", StringComparison.Ordinal))
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            return OpenHydrantCurveReportFromParent(request, form, exportPdf: true);
        }

        // Any id other than run or exportImage is rejected at this point. For example, "cancel"
        // yields InvalidRequest with a described-unknown diagnostic.
        if (!string.Equals(request.ElementId, "run", StringComparison.Ordinal)
            && !string.Equals(request.ElementId, "exportImage", StringComparison.Ordinal))
        {
            return HostInteractionResult.InvalidRequest(
                "model.fireFlow.capacityCurve.dialog.session",
                $"Unsupported Fire Flow Capacity Curve command '{request.ElementId}'.",
                FireFlowCapacityCurveInteractionArguments.DescribeUnknown(request.ElementId, true, false, $"Unsupported Fire Flow Capacity Curve command '{request.ElementId}'."));
        }

        if (string.Equals(request.ElementId, "exportImage", StringComparison.Ordinal))
        {
            return RunOnUiThread(request.CancellationToken, () =>
            {
                try
                {
                    // The authorization guard sees the current session, and a non-null result
                    // stops the export before any file is written.
                    var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(request, CreateSession(request.InteractionId, form));
                    if (authorizationFailure is not null)
                    {
                        return authorizationFailure;
                    }

                    // The form returns the path it actually wrote, which may differ from any path
                    // given in the arguments. That returned path is what gets stored and reported.
                    var exportPath = form.ExportSemanticImage(FireFlowCapacityCurveInteractionArguments.ReadExportPath(request.Arguments));
                    lock (_gate)
                    {
                        // Stored under the trimmed id, so later snapshots of this session show it
                        // as lastExportPath.
                        _lastExportPaths[NormalizeInteractionId(request.InteractionId)] = exportPath;
                    }

                    return HostInteractionResult.Success(
                        "model.fireFlow.capacityCurve.dialog.session",
                        nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                        new { session = CreateSession(request.InteractionId, form), filePath = exportPath, contentType = "image/png" },
                        "Fire Flow Capacity Curve image was exported.");
                }
                catch (InvalidOperationException exception)
                {
                    return HostInteractionResult.InvalidRequest("model.fireFlow.capacityCurve.dialog.session", exception.Message, AssetLofInteractionArguments.GetDiagnostic(exception));
                }
                catch (Exception exception)
                {
                    // Any non-InvalidOperation failure, such as an I/O error, is reported as
                    // NotReady with the exception message appended.
                    return HostInteractionResult.NotReady("model.fireFlow.capacityCurve.dialog.session", $"Fire Flow Capacity Curve image export failed. {exception.Message}");
                }
            });
        }

        // Run is asynchronous on the UI thread. The calling thread still blocks until the run
        // finishes, because RunAsyncOnUiThread waits on the task.
        return RunAsyncOnUiThread(request.CancellationToken, async () =>
        {
            try
            {
                var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(request, CreateSession(request.InteractionId, form));
                if (authorizationFailure is not null)
                {
                    return authorizationFailure;
                }

                // A false result means the run did not complete, and it is reported as NotReady
                // rather than as an error.
                var completed = await form.RunSemanticAsync();
                if (!completed)
                {
                    return HostInteractionResult.NotReady("model.fireFlow.capacityCurve.dialog.session", "Fire Flow Capacity Curve dialog run did not complete.");
                }

                return HostInteractionResult.Success(
                    "model.fireFlow.capacityCurve.dialog.session",
                    nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                    CreateSession(request.InteractionId, form),
                    "Fire Flow Capacity Curve dialog Run command completed.");
            }
            catch (InvalidOperationException exception)
            {
                return HostInteractionResult.InvalidRequest("model.fireFlow.capacityCurve.dialog.session", exception.Message, AssetLofInteractionArguments.GetDiagnostic(exception));
            }
            catch (Exception exception)
            {
                // Run failures keep any diagnostic carried by the exception, unlike image export
                // failures.
                return HostInteractionResult.NotReady(
                    "model.fireFlow.capacityCurve.dialog.session",
                    $"Fire Flow Capacity Curve dialog run failed. {exception.Message}",
                    payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(exception));
            }
        });
    }

    /// <summary>
    /// Either attaches to a capacity curve dialog that is already shown or creates a new one. In
    /// both cases the form is registered before the session is returned.
    /// </summary>
    private HostInteractionResult OpenOnUiThread(HostInteractionOpenRequest request)
    {
        try
        {
            // The junction id is read first, so a malformed argument throws before anything is
            // attached or created. It then surfaces as NotReady with the argument's diagnostic.
            var junctionId = FireFlowCapacityCurveInteractionArguments.ReadJunctionId(request.Arguments);
            // The resolver searches existing dialogs using the optional surfaceId and the semantic
            // key. A match reuses that dialog's interaction id instead of minting a new one.
            var attached = _surfaceResolver.TryAttachExisting<frmFireflowCapacityCurve>(
                request.CapabilityId,
                "fireFlowCapacityCurve",
                FireFlowOptionsInteractionArguments.OptionalString(request.Arguments, "surfaceId"),
                FireFlowCapacityCurveInteractionArguments.ReadSemanticKey(request.Arguments),
                InteractionPrefix);
            if (attached is not null)
            {
                // An attached form is registered as attached, not as owned. When the modal
                // dispatcher signals its removal, the callback clears this adapter's state for it.
                _modalUiDispatcher.RegisterAttachedForm(attached.InteractionId, attached.Form, () => RemoveForm(attached.InteractionId));
                lock (_gate)
                {
                    _forms[attached.InteractionId] = attached.Form;
                }

                return HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                    CreateSession(attached.InteractionId, attached.Form, attached.ValidationMessages, includeDescriptions: true),
                    "Attached to existing Fire Flow Capacity Curve dialog.");
            }

            // A new form is created only when no existing dialog matched.
            var form = new frmFireflowCapacityCurve();
            // If Init fails, the form has not been shown or registered yet, so nothing needs to be
            // cleaned up.
            if (!form.Init(junctionId))
            {
                return HostInteractionResult.NotReady(request.CapabilityId, "Fire Flow Capacity Curve dialog could not be initialized.");
            }

            // The "N" format gives 32 hex digits with no hyphens, so the id looks like
            // "fireFlowCapacityCurve:" followed by those digits and is already trimmed.
            var interactionId = $"{InteractionPrefix}{Guid.NewGuid():N}";
            // Registered with the modal dispatcher before Show, so the removal callback is in
            // place once the form is visible.
            _modalUiDispatcher.RegisterMcpOwnedForm(interactionId, form, () => RemoveForm(interactionId));
            form.Show();
            form.BringToFront();
            // Registering with the resolver lets TryGetForm and CanHandleInteraction find this
            // form through the shared surface table as well.
            _surfaceResolver.RegisterInteraction(interactionId, form);
            lock (_gate)
            {
                _forms[interactionId] = form;
            }

            return HostInteractionResult.Success(
                request.CapabilityId,
                nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                CreateSession(interactionId, form, includeDescriptions: true),
                "Fire Flow Capacity Curve dialog was opened through the ArcGIS host.");
        }
        catch (Exception exception)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                $"Fire Flow Capacity Curve dialog failed to open. {exception.Message}",
                payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(exception));
        }
    }

    /// <summary>
    /// Builds a fresh snapshot from the form on every call, so values always reflect what is
    /// currently on screen. The element list and its order are fixed.
    /// </summary>
    private HostInteractionSession CreateSession(string interactionId, frmFireflowCapacityCurve form, IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null, bool includeDescriptions = false)
    {
        // The form is read first, and outside the lock, so that UI access never happens while
        // _gate is held.
        var state = form.ReadSemanticState();
        var normalizedInteractionId = NormalizeInteractionId(interactionId);
        string? lastExportPath;
        // Reading under the lock gives a consistent view against concurrent removals. An
        // interaction with no export yields null, which is reported as an empty string.
        lock (_gate)
        {
            _lastExportPaths.TryGetValue(normalizedInteractionId, out lastExportPath);
        }

        // Fourteen elements are listed. Only junctionId, intervalMode, intervalCount and
        // flowIncrement are editable; units, curve, lastExportPath and the run capability id are
        // read-only values, and the other five are commands.
        return new HostInteractionSession
        {
            InteractionId = normalizedInteractionId,
            CapabilityId = "model.fireFlow.capacityCurve.dialog.session",
            HostKind = "arcgis",
            ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
            Elements = new[]
            {
                ValueElement("junctionId", "Junction ID", state.JunctionId, isEnabled: true, includeDescriptions),
                ValueElement("intervalMode", "Interval Mode", state.IntervalMode, isEnabled: true, includeDescriptions),
                ValueElement("intervalCount", "Number of Intervals", state.IntervalCount, isEnabled: true, includeDescriptions),
                ValueElement("flowIncrement", "Flow Increment", FireFlowCapacityCurveInteractionArguments.FlowIncrementStateValue(state.FlowIncrement), isEnabled: true, includeDescriptions),
                ValueElement("flowUnit", "Flow Unit", state.FlowUnit, isEnabled: false, includeDescriptions),
                ValueElement("pressureUnit", "Pressure Unit", state.PressureUnit, isEnabled: false, includeDescriptions),
                ValueElement("curve", "Fire Flow Capacity Curve", state.Curve, isEnabled: false, includeDescriptions),
                CommandElement("run", "Run", "execute", includeDescriptions),
                ValueElement("lastExportPath", "Last Export Path", lastExportPath ?? string.Empty, isEnabled: false, includeDescriptions),
                CommandElement("exportImage", "Export Image", "execute", includeDescriptions),
                CommandElement("openHydrantCurveReport", "Open Hydrant Curve Report", "view", includeDescriptions),
                CommandElement("exportHydrantCurveReport", "Export Hydrant Curve Report", "execute", includeDescriptions),
                CommandElement("close", "Close", "view", includeDescriptions),
                ValueElement("runActionCapabilityId", "Run Action Capability", "model.fireFlow.capacityCurve.run", isEnabled: false, includeDescriptions)
            }
        };
    }

    /// <summary>
    /// Editable values get mode "assist" and read-only values get "view". A set-value schema is
    /// attached only when descriptions are requested and the element is editable.
    /// </summary>
    private static HostInteractionElement ValueElement(string elementId, string displayName, object? value, bool isEnabled, bool includeDescriptions)
        => new()
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = isEnabled ? "assist" : "view",
            IsEnabled = isEnabled,
            IsVisible = true,
            Value = value,
            SetValueSchema = includeDescriptions && isEnabled
                ? FireFlowCapacityCurveInteractionArguments.DescribeCapacityValue(elementId)
                : null
        };

    /// <summary>
    /// Every command is enabled and supports only "invoke". Descriptions mark the command as
    /// executing only when its mode is "execute".
    /// </summary>
    private static HostInteractionElement CommandElement(string elementId, string displayName, string mode, bool includeDescriptions)
        => new()
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = true,
            IsVisible = true,
            SupportedCommands = new[] { "invoke" },
            CommandDescriptions = includeDescriptions
                ? FireFlowCapacityCurveInteractionArguments.DescribeCapacityCommand(elementId, mode == "execute")
                : null
        };

    /// <summary>
    /// The resolver's registration wins. The local table is used only when the resolver does not
    /// return a capacity curve form for this id.
    /// </summary>
    private bool TryGetForm(string interactionId, out frmFireflowCapacityCurve form)
    {
        if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registeredForm)
            && registeredForm is frmFireflowCapacityCurve registeredHydraulicForm)
        {
            form = registeredHydraulicForm;
            return true;
        }

        lock (_gate)
        {
            // A form the user has already closed and disposed is treated as not found, even while
            // it is still in the table.
            if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out form) && !form.IsDisposed)
            {
                return true;
            }
        }

        // The out value is meaningless on failure, and callers must only use it after a true
        // result.
        form = null!;
        return false;
    }

    /// <summary>
    /// Called from the close command and from the modal dispatcher's removal callbacks. The
    /// resolver gets the id as passed, while the local tables use the trimmed id.
    /// </summary>
    private void RemoveForm(string interactionId)
    {
        _surfaceResolver.UnregisterInteraction(interactionId);
        lock (_gate)
        {
            var normalizedInteractionId = NormalizeInteractionId(interactionId);
            _forms.Remove(normalizedInteractionId);
            _lastExportPaths.Remove(normalizedInteractionId);
        }
    }

    /// <summary>
    /// Uses the current WPF application's dispatcher, which may be null. How a missing dispatcher
    /// is handled is left to ArcGisUiDispatcher.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
        => ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal);

    /// <summary>
    /// Blocks the calling thread on the asynchronous dispatcher call, so the caller receives the
    /// final result and not a task.
    /// </summary>
    private static T RunAsyncOnUiThread<T>(CancellationToken cancellationToken, Func<System.Threading.Tasks.Task<T>> action)
        => ArcGisUiDispatcher.InvokeAsync(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal).GetAwaiter().GetResult();

    /// <summary>
    /// Opens the hydrant curve report as a child of the capacity curve dialog, and can export it to
    /// PDF. The result can be published while the report is still open.
    /// </summary>
    private HostInteractionResult OpenHydrantCurveReportFromParent(
        HostInteractionInvokeElementRequest request,
        frmFireflowCapacityCurve form,
        bool exportPdf)
    {
        // The dispatcher is checked here directly, because the modal dispatcher needs a real
        // instance to work with.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return HostInteractionResult.NotReady(
                "model.fireFlow.capacityCurve.dialog.session",
                "Hydrant Curve Report could not be opened because the UI dispatcher is not available.",
                new { code = "uiDispatcherNotReady", interactionId = request.InteractionId });
        }

        // Requests are refused when the caller is already on the UI thread. Opening the report
        // dialog from that thread and waiting on it synchronously is not supported.
        if (dispatcher.CheckAccess())
        {
            return HostInteractionResult.NotReady(
                "model.fireFlow.capacityCurve.dialog.session",
                "Hydrant Curve Report modal dialog cannot be opened synchronously from the UI thread.",
                new { code = "modalOpenRequiresBackgroundCaller", interactionId = request.InteractionId });
        }

        // Each report gets its own id, so several reports opened in turn never share a
        // registration.
        var reportInteractionId = $"hydrantCurveReport:{Guid.NewGuid():N}";
        // The delegate runs on the UI thread. Calling publish hands the result back to the waiting
        // caller before the delegate itself returns.
        return _modalUiDispatcher.Invoke<HostInteractionResult>(dispatcher, request.CancellationToken, publish =>
        {
            // Set only inside the report callback. It tells whether the form actually produced a
            // report dialog.
            var registered = false;
            HostInteractionResult? result = null;
            try
            {
                // The authorization failure is published right away, so the waiting caller does
                // not wait for a dialog that is never opened.
                var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(request, CreateSession(request.InteractionId, form));
                if (authorizationFailure is not null)
                {
                    result = authorizationFailure;
                    publish(result);
                    return result;
                }

                // The callback receives the report form. Its result is published from inside the
                // callback, while the report is still registered.
                form.OpenHydrantCurveReportSemanticDialog(report =>
                {
                    // The report is owned by this request, and its removal only drops the resolver
                    // registration. It is not added to _forms, so this adapter's own commands
                    // cannot target it.
                    _modalUiDispatcher.RegisterMcpOwnedForm(reportInteractionId, report, () => _surfaceResolver.UnregisterInteraction(reportInteractionId));
                    _surfaceResolver.RegisterInteraction(reportInteractionId, report);
                    registered = true;
                    string? exportedFilePath = null;
                    // When exportPdf is false, exportedFilePath stays null and the content type is
                    // left empty.
                    if (exportPdf)
                    {
                        try
                        {
                            exportedFilePath = report.ExportSemanticPdf(FireFlowCapacityCurveInteractionArguments.ReadExportPath(request.Arguments));
                        }
                        catch (Exception exception)
                        {
                            // On a failed export the report stays open, and its session is
                            // returned so the caller can close it using reportInteractionId.
                            var failedSession = ArcGisHydrantCurveReportInteractionAdapter.CreateHydrantCurveReportSession(reportInteractionId, report);
                            result = HostInteractionResult.NotReady(
                                "model.fireFlow.capacityCurve.dialog.session",
                                $"Hydrant Curve Report PDF export failed. The report dialog remains open and can be closed with the returned reportInteractionId. {exception.Message}",
                                new HostInteractionChildSessionPayload
                                {
                                    Session = CreateSession(request.InteractionId, form),
                                    ChildSession = failedSession,
                                    ChildInteractionId = reportInteractionId,
                                    ReportInteractionId = reportInteractionId,
                                    SurfaceKind = "hydrantCurveReport",
                                    SemanticKey = report.SemanticAssetId,
                                    FilePath = exportedFilePath,
                                    ContentType = "application/pdf",
                                    ExportFailed = true
                                });
                            // The failure is published and the callback returns early, so the
                            // success result is never built.
                            publish(result);
                            return;
                        }
                    }

                    // The child session carries the exported path, or null for a plain open.
                    var childSession = ArcGisHydrantCurveReportInteractionAdapter.CreateHydrantCurveReportSession(reportInteractionId, report, exportedFilePath);
                    result = HostInteractionResult.Success(
                        "model.fireFlow.capacityCurve.dialog.session",
                        nameof(ArcGisFireFlowCapacityCurveInteractionAdapter),
                        new HostInteractionChildSessionPayload
                        {
                            Session = CreateSession(request.InteractionId, form),
                            ChildSession = childSession,
                            ChildInteractionId = reportInteractionId,
                            ReportInteractionId = reportInteractionId,
                            SurfaceKind = "hydrantCurveReport",
                            SemanticKey = report.SemanticAssetId,
                            FilePath = exportedFilePath,
                            ContentType = exportPdf ? "application/pdf" : null
                        },
                        exportPdf
                        ? "Hydrant Curve Report PDF was exported through the native report path."
                        : "Hydrant Curve Report was opened through the native report path.");
                    // Publishing the result here lets the waiting caller continue while the report
                    // dialog remains on screen.
                    publish(result);
                });

                // If the callback never ran, no report was opened and the request is reported as
                // not ready.
                if (!registered)
                {
                    result = HostInteractionResult.NotReady(
                        "model.fireFlow.capacityCurve.dialog.session",
                        "Hydrant Curve Report could not be opened.",
                        new { code = "hydrantCurveReportNotReady", interactionId = request.InteractionId });
                }
                else
                {
                    // Reached once the report call has returned. The report's resolver
                    // registration is removed here as well as through the modal dispatcher's
                    // callback.
                    _surfaceResolver.UnregisterInteraction(reportInteractionId);
                }
            }
            catch (InvalidOperationException exception)
            {
                // Argument and state errors thrown before or during the report open become
                // InvalidRequest, with any diagnostic they carry.
                result = HostInteractionResult.InvalidRequest("model.fireFlow.capacityCurve.dialog.session", exception.Message, AssetLofInteractionArguments.GetDiagnostic(exception));
            }
            catch (Exception exception)
            {
                result = HostInteractionResult.NotReady(
                    "model.fireFlow.capacityCurve.dialog.session",
                    $"Hydrant Curve Report command failed. {exception.Message}");
            }

            // A null result, such as when a failure happens before any result is set, falls back
            // to the same not-ready response used when no report opened.
            return result ?? HostInteractionResult.NotReady(
                "model.fireFlow.capacityCurve.dialog.session",
                "Hydrant Curve Report could not be opened.",
                new { code = "hydrantCurveReportNotReady", interactionId = request.InteractionId });
        });
    }

    /// <summary>
    /// Trims the id and maps null to empty, so " fireFlowCapacityCurve:abc " and
    /// "fireFlowCapacityCurve:abc" both find the same entry.
    /// </summary>
    private static string NormalizeInteractionId(string interactionId)
        => interactionId?.Trim() ?? string.Empty;
}
