/*
 * Lets a remote client drive an already-open Hydrant Curve Report. Open attaches to a visible
 * report through the surface resolver and records it under its interaction ID. GetState then reads
 * the title, report type and junction ID. InvokeElement exports a PDF, only after an authorized
 * start, or closes the report, and SetElement refuses every change. Forms are looked up first
 * among the resolver's registered forms, then in this adapter's own map, both keyed by the trimmed
 * ID. One lock guards the map and the export paths, which are cleared when the form closes, and
 * all form work runs on the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// The Hydrant Curve Report session: the modal summary report (frmSummaryReport) that the Fire
/// Flow Capacity Curve dialog opens. It attaches only to a visible report (or the child session
/// the capacity curve adapter registered), reads its state, exports it to PDF and closes it.
/// </summary>
internal sealed class ArcGisHydrantCurveReportInteractionAdapter : IHostInteractionAdapter
{
    private const string InteractionPrefix = "hydrantCurveReport:";
    private const string CapabilityId = FireFlowHydrantCurveReportInteractionCapabilityProvider.CapabilityId;
    private const string AdapterName = nameof(ArcGisHydrantCurveReportInteractionAdapter);
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    /// <summary>
    /// Guards _forms and _lastExportPaths, which are touched both on the dispatcher and on request
    /// threads through TryGetForm.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keys are trimmed interaction IDs compared ordinally, so "a" and " a " share an entry but "A"
    /// does not.
    /// </summary>
    private readonly Dictionary<string, frmSummaryReport> _forms = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds the last exported PDF path per session until RemoveForm drops it together with the
    /// form.
    /// </summary>
    private readonly Dictionary<string, string> _lastExportPaths = new(StringComparer.Ordinal);

    internal ArcGisHydrantCurveReportInteractionAdapter(ArcGisMcpVisibleSurfaceResolver surfaceResolver)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
    }

    /// <summary>
    /// The session of one report. exportedFilePath is the last PDF written for it, empty until one
    /// is exported.
    /// </summary>
    internal static HostInteractionSession CreateHydrantCurveReportSession(
        string interactionId,
        frmSummaryReport report,
        string? exportedFilePath = null,
        IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null,
        bool includeDescriptions = false)
        => new()
        {
            InteractionId = NormalizeInteractionId(interactionId),
            CapabilityId = CapabilityId,
            HostKind = "arcgis",
            ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
            Elements = new[]
            {
                ValueElement("title", "Report Title", report.Text),
                ValueElement("reportType", "Report Type", report.SemanticReportType.ToString()),
                ValueElement("junctionId", "Junction ID", report.SemanticAssetId),
                ValueElement("lastExportPath", "Last Export Path", exportedFilePath ?? string.Empty),
                CommandElement("exportPdf", "Export PDF", "execute", includeDescriptions),
                CommandElement("close", "Close", "view", includeDescriptions)
            }
        };

    /// <summary>
    /// The capability ID must match exactly. The host kind is compared without case, so ArcGIS
    /// matches arcgis.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
        => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal)
           && string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An interaction is handled only while its form is registered with the resolver, or recorded
    /// here and not disposed.
    /// </summary>
    public bool CanHandleInteraction(string interactionId) => TryGetForm(interactionId, out _);

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        return RunOnUiThread(request.CancellationToken, () =>
        {
            // Attachment uses the optional surfaceId and semanticKey arguments, and no path
            // creates a report. A missing or unmatched report returns InvalidRequest with a
            // described reason.
            var attached = _surfaceResolver.TryAttachExisting<frmSummaryReport>(
                CapabilityId,
                "hydrantCurveReport",
                FireFlowOptionsInteractionArguments.OptionalString(request.Arguments, "surfaceId"),
                FireFlowOptionsInteractionArguments.OptionalString(request.Arguments, "semanticKey"),
                InteractionPrefix);
            if (attached is null)
            {
                var failure = FireFlowCapacityCurveInteractionArguments.DescribeReportAttachFailure(request.Arguments);
                return HostInteractionResult.InvalidRequest(request.CapabilityId, failure.Message, failure);
            }

            // The handler runs RemoveForm when the report closes, whether by the user or by the
            // close command. Opening the same report twice adds a second handler, and the extra
            // removal finds nothing.
            attached.Form.FormClosed += (_, _) => RemoveForm(attached.InteractionId);
            lock (_gate)
            {
                _forms[attached.InteractionId] = attached.Form;
            }

            return HostInteractionResult.Success(request.CapabilityId, AdapterName,
                CreateSession(attached.InteractionId, attached.Form, attached.ValidationMessages, includeDescriptions: true),
                "Attached to existing Hydrant Curve Report.");
        });
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        // The lookup runs on the calling thread. Only building the session touches the form, on
        // the dispatcher.
        if (!TryGetForm(request.InteractionId, out var report))
        {
            return HostInteractionResult.NotSupported(CapabilityId);
        }

        // Validation messages appear only in the Open result; state reads pass none.
        return RunOnUiThread(request.CancellationToken, () => HostInteractionResult.Success(
            CapabilityId, AdapterName, CreateSession(request.InteractionId, report, null, includeDescriptions: true)));
    }

    /// <summary>
    /// The report has no settable elements; every set is refused as read-only.
    /// </summary>
    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        // An unknown ID is NotSupported. A known one gets InvalidRequest naming the element as
        // read-only.
        if (!TryGetForm(request.InteractionId, out _))
        {
            return HostInteractionResult.NotSupported(CapabilityId);
        }

        var failure = FireFlowCapacityCurveInteractionArguments.DescribeReportReadOnly(request.ElementId);
        return HostInteractionResult.InvalidRequest(CapabilityId, failure.Message, failure);
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var report))
        {
            return HostInteractionResult.NotSupported(CapabilityId);
        }

        // Close needs no execution authorization. Any ID other than close or exportPdf falls to
        // the unsupported branch below.
        if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
        {
            return RunOnUiThread(request.CancellationToken, () =>
            {
                var interactionId = NormalizeInteractionId(request.InteractionId);
                // The session is built before Close, so the response shows the report as it was,
                // including its last export path, which RemoveForm deletes next.
                var session = CreateSession(interactionId, report);
                // Closing ends the report's modal loop; the capacity curve adapter then drops its
                // own registration of the child session.
                report.Close();
                // After unregistering and removal, later requests on this ID return NotSupported.
                // The FormClosed handler's second RemoveForm finds nothing left.
                _surfaceResolver.UnregisterInteraction(interactionId);
                RemoveForm(interactionId);
                return HostInteractionResult.Success(CapabilityId, AdapterName, new { session, closed = true },
                    "Hydrant Curve Report was closed.");
            });
        }

        if (!string.Equals(request.ElementId, "exportPdf", StringComparison.Ordinal))
        {
            var message = $"Unsupported Hydrant Curve Report command '{request.ElementId}'.";
            return HostInteractionResult.InvalidRequest(CapabilityId, message,
                FireFlowCapacityCurveInteractionArguments.DescribeUnknown(request.ElementId, true, true, message));
        }

        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                // The current session is checked against the authorized start. A non-null failure
                // is returned unchanged, and nothing is exported.
                var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(request, CreateSession(request.InteractionId, report));
                if (authorizationFailure is not null)
                {
                    return authorizationFailure;
                }

                // The path read from the arguments goes to the report. The path it returns is
                // recorded, so later sessions show it as lastExportPath.
                var filePath = report.ExportSemanticPdf(FireFlowCapacityCurveInteractionArguments.ReadExportPath(request.Arguments));
                lock (_gate)
                {
                    _lastExportPaths[NormalizeInteractionId(request.InteractionId)] = filePath;
                }

                return HostInteractionResult.Success(CapabilityId, AdapterName,
                    new { session = CreateSession(request.InteractionId, report), filePath, contentType = "application/pdf" },
                    "Hydrant Curve Report PDF was exported.");
            }
            catch (Exception exception)
            {
                // Any exception, including one from the authorization check or the export, becomes
                // NotReady with its message.
                return HostInteractionResult.NotReady(CapabilityId, "Hydrant Curve Report PDF export failed. " + exception.Message);
            }
        });
    }

    private HostInteractionSession CreateSession(
        string interactionId,
        frmSummaryReport report,
        IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null,
        bool includeDescriptions = false)
    {
        // Only the export path is read under the lock; the report's own values are read by the
        // caller.
        string? lastExportPath;
        lock (_gate)
        {
            _lastExportPaths.TryGetValue(NormalizeInteractionId(interactionId), out lastExportPath);
        }

        return CreateHydrantCurveReportSession(interactionId, report, lastExportPath, validationMessages, includeDescriptions);
    }

    /// <summary>
    /// Value elements are view-only and disabled; only the two command elements are enabled.
    /// </summary>
    private static HostInteractionElement ValueElement(string elementId, string displayName, object? value)
        => new()
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = "view",
            IsEnabled = false,
            IsVisible = true,
            Value = value
        };

    /// <summary>
    /// Descriptions are attached only when requested, as Open and GetState do. The flag passed is
    /// true for exportPdf's execute mode and false for close's view mode.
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
                ? FireFlowCapacityCurveInteractionArguments.DescribeReportCommand(elementId, mode == "execute")
                : null
        };

    private bool TryGetForm(string interactionId, out frmSummaryReport report)
    {
        // The resolver's registry is checked first, which covers the child session the capacity
        // curve adapter registered. A registered report is accepted as it is.
        if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registeredForm)
            && registeredForm is frmSummaryReport registeredReport)
        {
            report = registeredReport;
            return true;
        }

        lock (_gate)
        {
            // Forms recorded by Open count only while not disposed. A disposed entry stays in the
            // map until RemoveForm runs.
            if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out report) && !report.IsDisposed)
            {
                return true;
            }
        }

        // The null! value satisfies the non-nullable out parameter. Callers read report only after
        // a true result.
        report = null!;
        return false;
    }

    private void RemoveForm(string interactionId)
    {
        lock (_gate)
        {
            var normalizedInteractionId = NormalizeInteractionId(interactionId);
            _forms.Remove(normalizedInteractionId);
            _lastExportPaths.Remove(normalizedInteractionId);
        }
    }

    /// <summary>
    /// Runs at Normal priority and returns the action's result, so the caller waits for the
    /// dispatcher.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
        => ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, System.Windows.Threading.DispatcherPriority.Normal);

    /// <summary>
    /// Null becomes empty and surrounding whitespace is dropped, so " r1 " and "r1" address the
    /// same session.
    /// </summary>
    private static string NormalizeInteractionId(string interactionId) => interactionId?.Trim() ?? string.Empty;
}
