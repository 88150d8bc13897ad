/*
 * Exposes the ArcGIS Pro Dashboard window as a host interaction that can be opened, read, set and
 * invoked through JSON commands and state snapshots exchanged with the viewer. Every public entry
 * point except the two Can* checks runs its work on the WPF UI dispatcher and blocks the caller
 * until it finishes. Open finds or launches the viewer, waits for its semantic bridge, and
 * switches to the requested template. It records the template id so a later exportPackage knows
 * what to export. State reads and dispatches return envelopes that are reduced to a result object
 * or null, and waits poll that state until a predicate holds or a timeout passes. Each successful
 * result carries a session listing one view element, nine settable elements and four commands.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.AquaView;
using CyneTra.ArcGISProUI.AquaViewHost;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Live native semantic adapter for top-level Dashboard templates. The adapter
/// proxies only the existing Web UI automation boundary.
/// </summary>
internal sealed class ArcGisDashboardInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Identifier that GetState, SetElement and InvokeElement requests must match exactly; it is
    /// also echoed in every session and command payload.
    /// </summary>
    private const string InteractionId = "arcgis.aquaview.dashboard";
    private const string DashboardCapabilityId = "aquaview.dashboard.session";
    private const string AdapterName = nameof(ArcGisDashboardInteractionAdapter);

    /// <summary>
    /// The capability id must match exactly, but the host kind is compared case-insensitively, so
    /// "ArcGIS" and "arcgis" both qualify.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind) =>
        string.Equals(capabilityId, DashboardCapabilityId, StringComparison.Ordinal) &&
        string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);

    public bool CanHandleInteraction(string interactionId) =>
        string.Equals(interactionId, InteractionId, StringComparison.Ordinal);

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        // The id is checked before any UI work, so an unsupported template never launches or
        // touches the Dashboard window.
        string dashboardId = DashboardInteractionArguments.ReadDashboardId(
            request.Arguments);
        if (!DashboardInteractionArguments.IsSupportedDashboardId(dashboardId))
        {
            string message = $"Unsupported Dashboard '{dashboardId}'.";
            return HostInteractionResult.InvalidRequest(
                DashboardCapabilityId,
                message,
                DashboardInteractionArguments.DescribeOpenFailure(
                    request.Arguments,
                    message));
        }

        // Everything below runs on the UI dispatcher; the awaits use ConfigureAwait(true) so
        // continuations resume there, where the viewer is accessed.
        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            frmDashboardViewer? viewer =
                frmDashboardViewer.TryGetOpenViewer();
            // Remembers whether this call created the window, so the finally block closes only a
            // Dashboard it launched itself and leaves one the user already had open.
            bool launchedByInteraction = viewer is null;
            bool completed = false;
            if (viewer is null)
            {
                ArcGisAquaViewLaunchResult launch = ArcGisAquaViewLauncher.LaunchDashboard(false, null);
                if (!launch.Opened)
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        launch.Message);
                }
                // The launcher only reports success, so the open viewer is looked up again to get
                // an instance to drive.
                viewer = frmDashboardViewer.TryGetOpenViewer();
            }
            if (viewer is null)
            {
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "The Dashboard opened without an attachable viewer.");
            }
            // Holds an exception caught below so it can be rethrown with its original stack after
            // the finally block has awaited the close.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo? failure = null;
            try
            {
                // The predicate only requires a non-null state, because ReadStateAsync returns
                // null until the bridge reports itself available without error; this waits up to
                // BridgeTimeout, polling every 150 ms.
                JsonObject? state = await WaitForStateAsync(
                    viewer,
                    static value => value is not null,
                    BridgeTimeout,
                    request.CancellationToken).ConfigureAwait(true);
                if (state is null)
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "The Dashboard semantic bridge did not become ready within 30 seconds.");
                }

                // If the requested template is already selected, no openDashboard command is sent
                // and the code goes straight to waiting for it to load.
                if (!string.Equals(ReadString(state, "selectedTemplateId"), dashboardId, StringComparison.Ordinal))
                {
                    JsonObject dispatch = await DispatchAsync(
                        viewer,
                        JsonSerializer.SerializeToElement(new
                        {
                            type = "openDashboard",
                            dashboardId
                        }),
                        request.CancellationToken).ConfigureAwait(true);
                    if (!ReadBoolean(dispatch, "accepted").GetValueOrDefault())
                    {
                        return HostInteractionResult.NotReady(
                            request.CapabilityId,
                            ReadString(dispatch, "message") ??
                                "The Dashboard rejected the requested template.");
                    }

                    // A missing operationId is treated as empty, and the operation wait is then
                    // skipped; a failed or timed-out operation throws from WaitForOperationAsync
                    // and is caught below.
                    string operationId = ReadString(dispatch, "operationId") ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(operationId))
                    {
                        await WaitForOperationAsync(
                            viewer,
                            operationId,
                            OperationTimeout,
                            request.CancellationToken).ConfigureAwait(true);
                    }
                }

                // Waits until the selected template matches and its load state is terminal,
                // meaning either "loaded" or "fallback"; both stop the polling, and the branch
                // below separates them.
                state = await WaitForStateAsync(
                    viewer,
                    value => string.Equals(
                            ReadString(value, "selectedTemplateId"),
                            dashboardId,
                            StringComparison.Ordinal) &&
                        IsTerminalLoadState(ReadString(value, "loadState")),
                    LoadTimeout,
                    request.CancellationToken).ConfigureAwait(true);
                if (state is null)
                {
                    // A fresh state read is attached so the caller can see how far loading got
                    // when LoadTimeout ran out.
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        $"The '{dashboardId}' Dashboard did not finish loading within 120 seconds.",
                        new
                        {
                            dashboardId,
                            currentState = await ReadStateAsync(viewer).ConfigureAwait(true)
                        });
                }
                // A "fallback" load state ends up here and is reported as not ready, using the
                // page's loadError text when it has one.
                if (!string.Equals(
                        ReadString(state, "loadState"),
                        "loaded",
                        StringComparison.Ordinal))
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        ReadString(state, "loadError") ??
                            $"The '{dashboardId}' Dashboard is not ready.",
                        CreateSession(state));
                }

                // Only a fully loaded template is recorded as the export target, and setting
                // completed keeps the finally block from closing the window.
                _dashboardId = dashboardId;
                completed = true;
                return HostInteractionResult.Success(
                    request.CapabilityId,
                    ArcGisDashboardInteractionAdapter.AdapterName,
                    CreateSession(state, includeDescriptions: true),
                    $"The live '{dashboardId}' Dashboard is open and ready.");
            }
            catch (Exception exception)
            {
                // Catching here instead of letting the exception escape lets the finally block
                // await the close first; every early NotReady return above also passes through
                // that block.
                failure = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception);
            }
            finally
            {
                // For example, if this call launched the viewer and the template loaded as
                // "fallback", the NotReady result is returned only after the window has been
                // closed again.
                if (launchedByInteraction && !completed)
                {
                    await viewer.CloseDashboardAsync().ConfigureAwait(true);
                }
            }

            // Rethrows the captured exception with its original stack; RunOnUiThreadAsync then
            // surfaces it to the blocked caller.
            failure?.Throw();
            throw new InvalidOperationException("The Dashboard open flow ended without a result.");
        });
    }

    /// <summary>
    /// Reads the live state on every call and keeps no cached snapshot; descriptions are included
    /// so callers can discover value schemas and command help.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!CanHandleInteraction(request.InteractionId))
        {
            return HostInteractionResult.NotSupported(DashboardCapabilityId);
        }

        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            frmDashboardViewer? viewer = frmDashboardViewer.TryGetOpenViewer();
            if (viewer is null)
            {
                return HostInteractionResult.NotReady(
                    DashboardCapabilityId,
                    "The Dashboard window is no longer open.");
            }
            JsonObject? state = await ReadStateAsync(viewer).ConfigureAwait(true);
            return state is null
                ? HostInteractionResult.NotReady(
                    DashboardCapabilityId,
                    "The Dashboard semantic bridge is not ready.")
                : HostInteractionResult.Success(
                    DashboardCapabilityId,
                    AdapterName,
                    CreateSession(
                        state,
                        includeDescriptions: true));
        });
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!CanHandleInteraction(request.InteractionId))
        {
            return HostInteractionResult.NotSupported(DashboardCapabilityId);
        }

        // These element ids must stay in step with the property mapping in BuildSetCommand and the
        // elements listed in CreateSession; an id missing here is rejected before any UI work.
        string? commandType = request.ElementId switch
        {
            "cctvPipeScore" => "setCctvPipeScore",
            "cctvDefectScore" => "setCctvDefectScore",
            "valveSortField" => "setValveSortField",
            "valvePounds" => "setValvePounds",
            "valveOnlySelected" => "setValveOnlySelected",
            "sewerConduitMetric" => "setSewerConduitMetric",
            "sewerPipeSize" => "setSewerPipeSize",
            "sewerPump" => "setSewerPump",
            "sewerJunctionStatus" => "setSewerJunctionStatus",
            _ => null
        };
        if (commandType is null)
        {
            string message =
                $"Unsupported Dashboard element '{request.ElementId}'.";
            return HostInteractionResult.InvalidRequest(
                DashboardCapabilityId,
                message,
                DashboardInteractionArguments.DescribeUnknownElement(
                    request.ElementId,
                    false,
                    message));
        }

        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            frmDashboardViewer? viewer = frmDashboardViewer.TryGetOpenViewer();
            if (viewer is null)
            {
                return HostInteractionResult.NotReady(
                    DashboardCapabilityId,
                    "The Dashboard window is no longer open.");
            }
            // The raw request value is forwarded as JSON without local validation, so the
            // Dashboard page decides whether the value is acceptable and reports that through
            // accepted and message.
            JsonObject dispatch = await DispatchAsync(
                viewer,
                BuildSetCommand(commandType, request.ElementId, request.Value),
                request.CancellationToken).ConfigureAwait(true);
            if (!ReadBoolean(dispatch, "accepted").GetValueOrDefault())
            {
                return HostInteractionResult.InvalidRequest(
                    DashboardCapabilityId,
                    ReadString(dispatch, "message") ??
                        "The Dashboard rejected the semantic update.");
            }
            // A short pause before reading back lets the page apply the update, so the returned
            // session has a chance to show the new value.
            await Task.Delay(75, request.CancellationToken).ConfigureAwait(true);
            JsonObject? state = await ReadStateAsync(viewer).ConfigureAwait(true);
            // If the bridge is not ready for the read-back, the accepted dispatch response is
            // returned in place of a session.
            return HostInteractionResult.Success(
                DashboardCapabilityId,
                AdapterName,
                state is null ? dispatch : CreateSession(state));
        });
    }

    public HostInteractionResult InvokeElement(
        HostInteractionInvokeElementRequest request)
    {
        if (!CanHandleInteraction(request.InteractionId))
        {
            return HostInteractionResult.NotSupported(DashboardCapabilityId);
        }

        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            frmDashboardViewer? viewer = frmDashboardViewer.TryGetOpenViewer();
            if (viewer is null)
            {
                return HostInteractionResult.NotReady(
                    DashboardCapabilityId,
                    "The Dashboard window is no longer open.");
            }
            // A ready bridge is required before any command, including close, so a window whose
            // bridge is not available cannot be closed through this path.
            JsonObject? state = await ReadStateAsync(viewer).ConfigureAwait(true);
            if (state is null)
            {
                return HostInteractionResult.NotReady(
                    DashboardCapabilityId,
                    "The Dashboard semantic bridge is not ready.");
            }

            // Commands are matched in a fixed order: close, captureScreenshot, exportPackage, then
            // refresh; any other id is rejected as unsupported.
            if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
            {
                await viewer.CloseDashboardAsync().ConfigureAwait(true);
                return HostInteractionResult.Success(
                    DashboardCapabilityId,
                    AdapterName,
                    new { interactionId = InteractionId, closed = true });
            }
            if (string.Equals(request.ElementId, "captureScreenshot", StringComparison.Ordinal))
            {
                // The PNG is returned inline as base64 together with its byte length and a UTC
                // capture time; nothing is written to disk.
                byte[] pngBytes = await viewer.CaptureDashboardPngAsync().ConfigureAwait(true);
                return HostInteractionResult.Success(
                    DashboardCapabilityId,
                    AdapterName,
                    new
                    {
                        interactionId = InteractionId,
                        screenshot = new
                        {
                            mimeType = "image/png",
                            fileExtension = ".png",
                            byteLength = pngBytes.Length,
                            capturedAtUtc = DateTimeOffset.UtcNow,
                            base64 = Convert.ToBase64String(pngBytes)
                        }
                    });
            }
            // Export is the only command with mode "execute", and it alone goes through the
            // authorization guard, which is given the current session.
            if (string.Equals(request.ElementId, "exportPackage", StringComparison.Ordinal))
            {
                HostInteractionResult? authorizationFailure =
                    HostInteractionExecutionGuard.RequireAuthorizedStart(
                        request,
                        CreateSession(state));
                if (authorizationFailure is not null)
                {
                    return authorizationFailure;
                }
                // A missing folder argument becomes an empty string so that null and
                // whitespace-only input fail the same check.
                string destinationFolder =
                    DashboardInteractionArguments.ReadDestinationFolder(request.Arguments) ?? string.Empty;
                if (string.IsNullOrWhiteSpace(destinationFolder))
                {
                    return HostInteractionResult.InvalidRequest(
                        DashboardCapabilityId,
                        "The export destinationFolder is required.",
                        DashboardInteractionArguments.DescribeExportFailure(
                            request.Arguments,
                            "The export destinationFolder is required."));
                }
                try
                {
                    // Exports the template recorded by the last successful Open on this adapter
                    // instance, not the one currently selected in the window; before any
                    // successful Open this is the empty string.
                    CyneTra.AquaView.WebHost.DashboardExportPackageResult result =
                        await viewer.ExportDashboardPackageAsync(
                            _dashboardId,
                            destinationFolder,
                            null).ConfigureAwait(true);
                    return HostInteractionResult.Success(
                        DashboardCapabilityId,
                        AdapterName,
                        new
                        {
                            interactionId = InteractionId,
                            package = new
                            {
                                dashboardId = _dashboardId,
                                outputFolder = result.OutputFolder,
                                indexPath = result.IndexPath,
                                manifestPath = System.IO.Path.Combine(result.OutputFolder, "dashboard-manifest.json")
                            }
                        });
                }
                catch (Exception exception)
                {
                    // Export failures are reported as not ready, with the exception message
                    // appended and the current session attached, and are not rethrown.
                    return HostInteractionResult.NotReady(
                        DashboardCapabilityId,
                        $"The '{_dashboardId}' Dashboard package could not be exported. {exception.Message}",
                        CreateSession(state));
                }
            }

            if (!string.Equals(request.ElementId, "refresh", StringComparison.Ordinal))
            {
                string message = $"Unsupported Dashboard command '{request.ElementId}'.";
                return HostInteractionResult.InvalidRequest(
                    DashboardCapabilityId,
                    message,
                    DashboardInteractionArguments.DescribeUnknownElement(
                        request.ElementId,
                        true,
                        message));
            }
            JsonObject dispatch = await DispatchAsync(
                viewer,
                JsonSerializer.SerializeToElement(new { type = request.ElementId }),
                request.CancellationToken).ConfigureAwait(true);
            if (!ReadBoolean(dispatch, "accepted").GetValueOrDefault())
            {
                return HostInteractionResult.InvalidRequest(
                    DashboardCapabilityId,
                    ReadString(dispatch, "message") ?? "The Dashboard rejected refresh.");
            }
            // When the refresh reports an operation, the state is updated to the one in which that
            // operation reached "completed"; a failed or timed-out operation throws instead.
            string operationId = ReadString(dispatch, "operationId") ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(operationId))
            {
                state = await WaitForOperationAsync(
                    viewer,
                    operationId,
                    OperationTimeout,
                    request.CancellationToken).ConfigureAwait(true);
            }
            // A timeout waiting for "loaded" yields null, and the ?? keeps the previous state, so
            // refresh still succeeds with the last known snapshot.
            state = await WaitForStateAsync(
                viewer,
                value => string.Equals(ReadString(value, "loadState"), "loaded", StringComparison.Ordinal),
                LoadTimeout,
                request.CancellationToken).ConfigureAwait(true) ?? state;
            return HostInteractionResult.Success(
                DashboardCapabilityId,
                AdapterName,
                CreateSession(state));
        });
    }

    /// <summary>
    /// Builds the element list from a state snapshot; includeDescriptions adds value schemas and
    /// command help, which Open and GetState request and the SetElement and InvokeElement paths
    /// leave out.
    /// </summary>
    private HostInteractionSession CreateSession(
        JsonObject state,
        bool includeDescriptions = false)
    {
        // Selection values come from state.dashboard.selection; when that path is missing, every
        // settable element gets a null value.
        var selection = state["dashboard"]?["selection"] as JsonObject;
        return new HostInteractionSession
        {
            InteractionId = InteractionId,
            CapabilityId = DashboardCapabilityId,
            HostKind = "arcgis",
            Elements = new HostInteractionElement[]
            {
                ViewElement("dashboardState", "Dashboard state", CloneNode(state)),
                SetElement(
                    "cctvPipeScore",
                    "CCTV pipe-inspection score",
                    CloneNode(selection?["pipeInspectionScore"])),
                SetElement("cctvDefectScore", "CCTV defect score", CloneNode(selection?["defectScore"])),
                SetElement("valveSortField", "Valve Criticality sort field", CloneNode(selection?["sortField"])),
                SetElement("valvePounds", "Selected pounded areas", CloneNode(selection?["poundIds"])),
                SetElement("valveOnlySelected", "Only show selected pounded areas", CloneNode(selection?["onlyShowSelected"])),
                SetElement("sewerConduitMetric", "Selected sewer conduit metric", CloneNode(selection?["conduitMetric"])),
                SetElement("sewerPipeSize", "Selected sewer pipe size", CloneNode(selection?["pipeSizeInches"])),
                SetElement("sewerPump", "Selected sewer pump", CloneNode(selection?["pumpId"])),
                SetElement("sewerJunctionStatus", "Selected sewer junction status", CloneNode(selection?["junctionStatus"])),
                CommandElement("refresh", "Refresh live Dashboard", "assist"),
                CommandElement("captureScreenshot", "Capture Dashboard screenshot", "assist"),
                CommandElement("exportPackage", "Export real Dashboard package", "execute"),
                CommandElement("close", "Close Dashboard", "assist")
            }
        };

        // A local function that captures includeDescriptions; calls inside CreateSession resolve
        // to it, not to the public SetElement method with the request parameter.
        HostInteractionElement SetElement(
            string id,
            string name,
            object? value) => new()
            {
                ElementId = id,
                DisplayName = name,
                ElementType = "semanticUi",
                Mode = "assist",
                Value = value,
                SetValueSchema = includeDescriptions
                    ? DashboardInteractionArguments.GetValueSchema(id)
                    : null
            };

        // The boolean passed to DescribeCommand is true only when the mode is "execute", which in
        // this list is exportPackage alone.
        HostInteractionElement CommandElement(
            string id,
            string name,
            string mode) => new()
            {
                ElementId = id,
                DisplayName = name,
                ElementType = "semanticUi",
                Mode = mode,
                SupportedCommands = new[] { "invoke" },
                CommandDescriptions = includeDescriptions
                    ? DashboardInteractionArguments.DescribeCommand(id, mode == "execute")
                    : null
            };
    }

    private static HostInteractionElement ViewElement(string id, string name, object? value) => new()
    {
        ElementId = id,
        DisplayName = name,
        ElementType = "semanticUi",
        Mode = "view",
        Value = value
    };

    /// <summary>
    /// Wraps the value under the property name the page expects; for example, sewerPipeSize with
    /// value 12 becomes {"type":"setSewerPipeSize","pipeSizeInches":12}, and both CCTV ids share
    /// the "score" property.
    /// </summary>
    private static JsonElement BuildSetCommand(
        string type,
        string elementId,
        JsonElement value)
    {
        var command = new JsonObject { ["type"] = type };
        string propertyName = elementId switch
        {
            "cctvPipeScore" or "cctvDefectScore" => "score",
            "valveSortField" => "sortField",
            "valvePounds" => "poundIds",
            "valveOnlySelected" => "onlyShowSelected",
            "sewerConduitMetric" => "metric",
            "sewerPipeSize" => "pipeSizeInches",
            "sewerPump" => "pumpId",
            "sewerJunctionStatus" => "status",
            _ => elementId
        };
        // Reparsing the raw text turns the JsonElement into a node; a JSON null value produces a
        // null node, so the property is written as null.
        command[propertyName] = JsonNode.Parse(value.GetRawText());
        return JsonSerializer.SerializeToElement(command);
    }

    /// <summary>
    /// Returns the inner result only when the envelope is an object whose "available" is true and
    /// whose "error" is absent or null; in every other case it returns null, which callers treat as
    /// the bridge not being ready.
    /// </summary>
    private static async Task<JsonObject?> ReadStateAsync(frmDashboardViewer viewer)
    {
        JsonNode? envelope = await viewer.ReadDashboardAutomationStateAsync()
            .ConfigureAwait(true);
        var objectEnvelope = envelope as JsonObject;
        return objectEnvelope is { } &&
            (objectEnvelope["available"]?.GetValue<bool>() ?? false) &&
            objectEnvelope["error"] is null
                ? objectEnvelope["result"] as JsonObject
                : null;
    }

    /// <summary>
    /// Normalizes every outcome into an object with "accepted" and usually "message", so callers
    /// only need to check accepted; unavailable bridges, error strings and empty results all become
    /// accepted false.
    /// </summary>
    private static async Task<JsonObject> DispatchAsync(
        frmDashboardViewer viewer,
        JsonElement command,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        JsonNode? envelope = await viewer.DispatchDashboardAutomationAsync(command)
            .ConfigureAwait(true);
        var objectEnvelope = envelope as JsonObject;
        if (objectEnvelope is null || objectEnvelope["available"]?.GetValue<bool>() != true)
        {
            return new JsonObject
            {
                ["accepted"] = false,
                ["message"] = "The Dashboard semantic bridge is not ready."
            };
        }

        JsonNode? error = objectEnvelope["error"];
        return error is not null
            ? new JsonObject { ["accepted"] = false, ["message"] = error.GetValue<string>() }
            : objectEnvelope["result"] as JsonObject ?? new JsonObject
            {
                ["accepted"] = false,
                ["message"] = "The Dashboard command returned no result."
            };
    }

    /// <summary>
    /// The do-while reads at least once even with a zero timeout; the predicate may receive null
    /// while the bridge is down. Cancellation throws rather than returning null, and a timeout
    /// returns null.
    /// </summary>
    private static async Task<JsonObject?> WaitForStateAsync(
        frmDashboardViewer viewer,
        Func<JsonObject?, bool> predicate,
        TimeSpan timeout,
        CancellationToken cancellationToken)
    {
        DateTime deadline = DateTime.UtcNow + timeout;
        do
        {
            cancellationToken.ThrowIfCancellationRequested();
            JsonObject? state = await ReadStateAsync(viewer).ConfigureAwait(true);
            if (predicate(state))
            {
                return state;
            }
            // Polling every 150 ms means a 30-second timeout gives roughly 200 reads at most,
            // fewer when reads themselves take time.
            await Task.Delay(150, cancellationToken).ConfigureAwait(true);
        }
        while (DateTime.UtcNow < deadline);
        return null;
    }

    /// <summary>
    /// Waits until the named operation reports "completed" or "failed", returning the state seen at
    /// that moment; a timeout or a "failed" status throws InvalidOperationException, using the
    /// operation's error text when present.
    /// </summary>
    private static async Task<JsonObject> WaitForOperationAsync(
        frmDashboardViewer viewer,
        string operationId,
        TimeSpan timeout,
        CancellationToken cancellationToken)
    {
        JsonObject? terminal = await WaitForStateAsync(viewer, state =>
        {
            JsonObject? operation = FindOperation(state, operationId);
            return operation?["status"]?.GetValue<string>() is "completed" or "failed";
        }, timeout, cancellationToken).ConfigureAwait(true);
        if (terminal is null)
        {
            throw new InvalidOperationException($"Dashboard operation '{operationId}' timed out.");
        }
        // The operation is looked up again in the returned snapshot because the predicate's lookup
        // is not kept.
        JsonObject? operation = FindOperation(terminal, operationId);
        if (string.Equals(ReadString(operation, "status"), "failed", StringComparison.Ordinal))
        {
            throw new InvalidOperationException(ReadString(operation, "error") ?? $"Dashboard operation '{operationId}' failed.");
        }
        return terminal;
    }

    /// <summary>
    /// Scans the state's "operations" array, skipping non-object entries, and returns the first
    /// entry with a matching operationId, or null.
    /// </summary>
    private static JsonObject? FindOperation(JsonObject? state, string operationId)
    {
        var operations = state?["operations"] as JsonArray;
        return operations?.OfType<JsonObject>().FirstOrDefault(operation =>
            string.Equals(ReadString(operation, "operationId"), operationId, StringComparison.Ordinal));
    }

    /// <summary>
    /// "fallback" counts as terminal so waits end early, but only "loaded" counts as ready.
    /// </summary>
    private static bool IsTerminalLoadState(string? state) =>
        state is "loaded" or "fallback";

    /// <summary>
    /// Returns null when the property is missing, is not a JSON value, or holds a non-string such
    /// as a number.
    /// </summary>
    private static string? ReadString(JsonObject? value, string propertyName) =>
        value?[propertyName] is JsonValue node && node.TryGetValue<string>(out string? text)
            ? text
            : null;

    /// <summary>
    /// Same rule as ReadString for booleans; callers use GetValueOrDefault, so a missing or
    /// non-boolean "accepted" counts as false.
    /// </summary>
    private static bool? ReadBoolean(JsonObject value, string propertyName) =>
        value[propertyName] is JsonValue node && node.TryGetValue<bool>(out bool result)
            ? result
            : null;

    /// <summary>
    /// Serializes the node and parses the text back into a detached copy; null stays null.
    /// </summary>
    private static JsonNode? CloneNode(JsonNode? value) =>
        value is null ? null : JsonNode.Parse(value.ToJsonString());

    /// <summary>
    /// Despite its name this is synchronous: it queues the action on the application's dispatcher
    /// at Normal priority and blocks until the task finishes, returning its value or rethrowing its
    /// exception.
    /// </summary>
    private static T RunOnUiThreadAsync<T>(
        CancellationToken cancellationToken,
        Func<Task<T>> action) =>
        ArcGisUiDispatcher.InvokeAsync(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                action,
                System.Windows.Threading.DispatcherPriority.Normal)
            .GetAwaiter()
            .GetResult();

    /// <summary>
    /// The 30-second and 120-second values here match the durations quoted in Open's timeout
    /// messages, so a change here should be made there too.
    /// </summary>
    private static readonly TimeSpan BridgeTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(120);
    private static readonly TimeSpan OperationTimeout = TimeSpan.FromSeconds(120);
    /// <summary>
    /// Written only by a fully successful Open and read by exportPackage; it is per adapter
    /// instance and is not cleared when the Dashboard is closed.
    /// </summary>
    private string _dashboardId = string.Empty;
}
