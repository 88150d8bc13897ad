/*
 * Exposes the Water UDF Dashboard viewer as a host interaction session. Each public entry point
 * first checks the capability or interaction id, then runs an async body on the WPF dispatcher and
 * blocks until that body yields a HostInteractionResult. The body finds the open
 * frmDashboardViewer, reads its JSON automation state and dispatches JSON commands to it. It then
 * polls the state every 150 ms until a predicate holds or a timeout passes. CreateSession turns
 * each state snapshot into a fixed list of elements, and the class keeps no instance state between
 * calls.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.AquaView;
using CyneTra.ArcGISProUI.AquaViewHost;

namespace CyneTra.ArcGISProUI.Mcp
{
    /// <summary>
    /// Binds the live UDF Dashboard to semantic host interaction.
    /// Every UI operation is marshalled to the ArcGIS UI thread and delegated to the
    /// Dashboard through its JSON automation bridge.
    /// </summary>
    internal sealed class ArcGisWaterUdfDashboardInteractionAdapter : IHostInteractionAdapter
    {
        /// <summary>
        /// Interaction id that GetState, SetElement and InvokeElement accept and that every session
        /// carries. It is separate from the capability id that Open checks.
        /// </summary>
        private const string InteractionId = "arcgis.aquaview.waterUdf.dashboard";
        /// <summary>
        /// Capability id that CanOpen checks and that every result reports, including the
        /// NotSupported results from the interaction-id checks.
        /// </summary>
        private const string SessionCapabilityId = "aquaview.waterUdf.dashboard.session";
        /// <summary>
        /// Bound for the first wait in Open, which only needs some readable state. Open's NotReady
        /// message quotes 30 seconds, so that text must change with this value.
        /// </summary>
        private static readonly TimeSpan BridgeTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Bound for waits on loadState reaching loaded or fallback, both in Open and after a
        /// refresh. Open's message quotes 90 seconds.
        /// </summary>
        private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(90);
        /// <summary>
        /// Timeout passed to WaitForOperationAsync. When it passes, that method throws instead of
        /// returning null.
        /// </summary>
        private static readonly TimeSpan OperationTimeout = TimeSpan.FromSeconds(90);

        /// <summary>
        /// True only for the session capability id with exact case and a host kind of arcgis in any
        /// case. For example, the session id with "ArcGIS" passes.
        /// </summary>
        public bool CanOpen(string capabilityId, string hostKind) =>
            string.Equals(capabilityId, SessionCapabilityId, StringComparison.Ordinal) &&
            string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Exact, case-sensitive match against the interaction id, which is different from the
        /// capability id.
        /// </summary>
        public bool CanHandleInteraction(string interactionId) =>
            string.Equals(interactionId, InteractionId, StringComparison.Ordinal);

        /// <summary>
        /// Brings the dashboard to a loaded water-udf state in four steps: reuse or launch the
        /// viewer, wait for the bridge, switch the template if needed, then wait for a terminal
        /// load state. Every NotReady path returns early, and only a loaded state that carries a
        /// udf object yields Success.
        /// </summary>
        public HostInteractionResult Open(HostInteractionOpenRequest request)
        {
            if (!CanOpen(request.CapabilityId, request.HostKind))
            {
                return HostInteractionResult.NotSupported(request.CapabilityId);
            }

            return RunOnUiThreadAsync(request.CancellationToken, async () =>
            {
                // An open window is reused, and the launcher runs only when none is found.
                var viewer = frmDashboardViewer.TryGetOpenViewer();
                if (viewer is null)
                {
                    var launch = ArcGisAquaViewLauncher.LaunchDashboard();
                    if (!launch.Opened)
                    {
                        return HostInteractionResult.NotReady(request.CapabilityId, launch.Message);
                    }

                    // The launcher reports only whether a window opened, so the viewer is fetched
                    // again. It can still be null, which the next check handles.
                    viewer = frmDashboardViewer.TryGetOpenViewer();
                }

                if (viewer is null)
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "The Dashboard window opened without an attachable viewer instance.");
                }

                // A non-null state means ReadStateAsync got an available, error-free envelope with
                // an object result, which shows the bridge answers.
                var state = await WaitForStateAsync(
                    viewer,
                    value => value is not null,
                    BridgeTimeout,
                    request.CancellationToken).ConfigureAwait(true);
                if (state is null)
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "The Dashboard semantic automation bridge did not become ready within 30 seconds.");
                }

                // openUdf is sent only when another template, or none, is selected, so a dashboard
                // already on water-udf is not reopened.
                if (!string.Equals(ReadString(state, "selectedTemplateId"), "water-udf", StringComparison.Ordinal))
                {
                    var dispatch = await DispatchAsync(viewer, BuildCommand("openUdf"), request.CancellationToken)
                        .ConfigureAwait(true);
                    // Without an operationId the operation wait is skipped, and the load-state
                    // wait below still covers the switch. A timed-out or failed operation throws
                    // out of Open rather than returning NotReady.
                    var operationId = ReadString(dispatch, "operationId") ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(operationId))
                    {
                        await WaitForOperationAsync(viewer, operationId, OperationTimeout, request.CancellationToken)
                            .ConfigureAwait(true);
                    }
                }

                // Waits until water-udf is selected and loadState is loaded or fallback; a loaded
                // state must also carry a udf object. For example, selectedTemplateId water-udf
                // with loadState loaded and no udf keeps polling, while the same snapshot with
                // loadState fallback returns at once.
                state = await WaitForStateAsync(
                    viewer,
                    value => string.Equals(ReadString(value, "selectedTemplateId"), "water-udf", StringComparison.Ordinal) &&
                        IsTerminalLoadState(ReadString(value, "loadState")) &&
                        (value?["udf"] is JsonObject || !string.Equals(ReadString(value, "loadState"), "loaded", StringComparison.Ordinal)),
                    LoadTimeout,
                    request.CancellationToken).ConfigureAwait(true);
                if (state is null)
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "The live UDF Dashboard did not finish loading within 90 seconds.");
                }

                // A fallback load ends here as NotReady, using loadError when present. It still
                // attaches a session, built without descriptions.
                if (!string.Equals(ReadString(state, "loadState"), "loaded", StringComparison.Ordinal))
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        ReadString(state, "loadError") ?? "The live UDF Dashboard is not ready.",
                        CreateSession(state));
                }

                // Only this result and GetState ask CreateSession for set schemas and command
                // descriptions.
                return HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                    CreateSession(state, true),
                    "The live Water UDF Dashboard is open and ready.");
            });
        }

        /// <summary>
        /// Reads one snapshot without waiting. It does not relaunch the window or retry the bridge.
        /// </summary>
        public HostInteractionResult GetState(HostInteractionStateRequest request)
        {
            if (!CanHandleInteraction(request.InteractionId))
            {
                return HostInteractionResult.NotSupported(SessionCapabilityId);
            }

            return RunOnUiThreadAsync(request.CancellationToken, async () =>
            {
                var viewer = frmDashboardViewer.TryGetOpenViewer();
                if (viewer is null)
                {
                    return HostInteractionResult.NotReady(
                        SessionCapabilityId,
                        "The Dashboard window is no longer open.");
                }

                var state = await ReadStateAsync(viewer).ConfigureAwait(true);
                return state is null
                    ? HostInteractionResult.NotReady(
                        SessionCapabilityId,
                        "The Dashboard semantic automation bridge is not ready.")
                    : HostInteractionResult.Success(
                        SessionCapabilityId,
                        nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                        CreateSession(state, true));
            });
        }

        public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
        {
            if (!CanHandleInteraction(request.InteractionId))
            {
                return HostInteractionResult.NotSupported(SessionCapabilityId);
            }

            // Each element id maps to one bridge command type. The mapping runs before any UI
            // work, so an unknown id returns InvalidRequest without entering the dispatcher.
            var commandType = request.ElementId switch
            {
                "zoneId" => "selectZone",
                "sequenceId" => "selectSequence",
                "statusFilter" => "setStatusFilter",
                "sequenceDetailView" => "setSequenceDetailView",
                "selectedAsset" => "selectAsset",
                "layerColor" => "setLayerColor",
                _ => string.Empty,
            };
            if (string.IsNullOrEmpty(commandType))
            {
                var message = $"Unsupported UDF Dashboard element '{request.ElementId}'.";
                // DescribeUnknownElement gets false here and true in InvokeElement, which
                // separates settable elements from commands.
                return HostInteractionResult.InvalidRequest(
                    SessionCapabilityId,
                    message,
                    WaterUdfDashboardInteractionArguments.DescribeUnknownElement(request.ElementId, false, message));
            }

            return RunOnUiThreadAsync(request.CancellationToken, async () =>
            {
                var viewer = frmDashboardViewer.TryGetOpenViewer();
                if (viewer is null)
                {
                    return HostInteractionResult.NotReady(
                        SessionCapabilityId,
                        "The Dashboard window is no longer open.");
                }

                JsonElement command;
                try
                {
                    // BuildSetCommand reports bad values by throwing InvalidOperationException
                    // with an ArgumentValidationError stored in Data. Only that shape is caught
                    // here, and any other exception propagates.
                    command = WaterUdfDashboardInteractionArguments.BuildSetCommand(
                        commandType,
                        request.ElementId,
                        request.Value);
                }
                catch (InvalidOperationException exception) when (
                    exception.Data[typeof(ArgumentValidationError)] is ArgumentValidationError error)
                {
                    return HostInteractionResult.InvalidRequest(
                        SessionCapabilityId,
                        exception.Message,
                        error);
                }

                var dispatch = await DispatchAsync(viewer, command, request.CancellationToken).ConfigureAwait(true);
                // ReadBoolean yields null for a missing or non-boolean flag, so anything other
                // than an explicit true counts as a rejection.
                if (ReadBoolean(dispatch, "accepted") != true)
                {
                    var message = ReadString(dispatch, "message") ?? "The Dashboard rejected the semantic update.";
                    return HostInteractionResult.InvalidRequest(
                        SessionCapabilityId,
                        message);
                }

                // The pause honours the token, so a cancel during it throws instead of returning a
                // result. The state read after it is a single attempt, not a poll.
                await Task.Delay(75, request.CancellationToken).ConfigureAwait(true);
                var state = await ReadStateAsync(viewer).ConfigureAwait(true);
                // When the follow-up read fails, the raw dispatch reply becomes the value instead
                // of a session.
                return HostInteractionResult.Success(
                    SessionCapabilityId,
                    nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                    state is not null ? CreateSession(state) : dispatch,
                    "The UDF Dashboard element was updated.");
            });
        }

        /// <summary>
        /// Runs one command element, and the order matters. A viewer and a readable state come
        /// first, then close and captureScreenshot go straight to the viewer. The guard runs for
        /// the remaining commands except refresh and mapTools, export and import run in this class,
        /// and the rest go through the bridge.
        /// </summary>
        public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
        {
            if (!CanHandleInteraction(request.InteractionId))
            {
                return HostInteractionResult.NotSupported(SessionCapabilityId);
            }

            return RunOnUiThreadAsync(request.CancellationToken, async () =>
            {
                var viewer = frmDashboardViewer.TryGetOpenViewer();
                if (viewer is null)
                {
                    return HostInteractionResult.NotReady(
                        SessionCapabilityId,
                        "The Dashboard window is no longer open.");
                }

                // This snapshot feeds the NotReady sessions and the authorization guard below.
                // close and captureScreenshot also require it, even though they dispatch nothing.
                var state = await ReadStateAsync(viewer).ConfigureAwait(true);
                if (state is null)
                {
                    return HostInteractionResult.NotReady(
                        SessionCapabilityId,
                        "The Dashboard semantic automation bridge is not ready.");
                }

                if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
                {
                    // No later state is checked after closing; success is reported once the
                    // viewer's close task ends.
                    await viewer.CloseDashboardAsync().ConfigureAwait(true);
                    return HostInteractionResult.Success(
                        SessionCapabilityId,
                        nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                        new { interactionId = InteractionId, closed = true },
                        "The Dashboard window was closed.");
                }

                if (string.Equals(request.ElementId, "captureScreenshot", StringComparison.Ordinal))
                {
                    try
                    {
                        // Checking the token before and after the capture means a cancel that
                        // arrives while capturing discards the image instead of returning it.
                        request.CancellationToken.ThrowIfCancellationRequested();
                        var pngBytes = await viewer.CaptureDashboardPngAsync().ConfigureAwait(true);
                        request.CancellationToken.ThrowIfCancellationRequested();
                        return HostInteractionResult.Success(
                            SessionCapabilityId,
                            nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                            new
                            {
                                interactionId = InteractionId,
                                screenshot = new
                                {
                                    mediaType = "image/png",
                                    fileExtension = ".png",
                                    byteCount = pngBytes.Length,
                                    capturedAtUtc = DateTimeOffset.UtcNow,
                                    dataBase64 = Convert.ToBase64String(pngBytes)
                                }
                            },
                            "The live UDF Dashboard screenshot was captured.");
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown so it reaches the caller as cancellation rather
                        // than being turned into a NotReady result by the general catch below.
                        throw;
                    }
                    catch (Exception exception)
                    {
                        // Any other capture failure becomes NotReady, carrying the exception text
                        // and the session from the earlier snapshot.
                        return HostInteractionResult.NotReady(
                            SessionCapabilityId,
                            "The live UDF Dashboard screenshot could not be captured. " + exception.Message,
                            CreateSession(state));
                    }
                }

                // mapTools is the only element id whose command type differs from its own name.
                var commandType = request.ElementId switch
                {
                    "refresh" => "refresh",
                    "mapTools" => "udfMapCommand",
                    "exportPackage" => "exportPackage",
                    "importFieldData" => "importFieldData",
                    "saveFieldMeasurements" => "saveFieldMeasurements",
                    "saveSequenceComment" => "saveSequenceComment",
                    "saveStyle" => "saveStyle",
                    _ => string.Empty,
                };
                if (string.IsNullOrEmpty(commandType))
                {
                    var message = $"Unsupported UDF Dashboard command '{request.ElementId}'.";
                    return HostInteractionResult.InvalidRequest(
                        SessionCapabilityId,
                        message,
                        WaterUdfDashboardInteractionArguments.DescribeUnknownElement(request.ElementId, true, message));
                }

                // The commands that reach the guard are exportPackage, importFieldData,
                // saveFieldMeasurements, saveSequenceComment and saveStyle, which are exactly
                // those CreateSession marks with mode execute. A non-null guard result is returned
                // unchanged.
                if (commandType is not ("refresh" or "udfMapCommand"))
                {
                    var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(
                        request,
                        CreateSession(state));
                    if (authorizationFailure is not null)
                    {
                        return authorizationFailure;
                    }
                }

                if (string.Equals(commandType, "exportPackage", StringComparison.Ordinal))
                {
                    // Only presence is checked here. Whether the folder can be written is left to
                    // the export call, whose exceptions become NotReady.
                    var destinationFolder = ReadArgumentString(request.Arguments, "destinationFolder") ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(destinationFolder))
                    {
                        return HostInteractionResult.InvalidRequest(
                            SessionCapabilityId,
                            "The exported Dashboard destinationFolder is required.",
                            WaterUdfDashboardInteractionArguments.DescribeFileFailure(
                                request.Arguments,
                                "destinationFolder",
                                "The exported Dashboard destinationFolder is required."));
                    }

                    try
                    {
                        // The export goes to the viewer directly, not through the automation
                        // bridge, so no operation polling follows.
                        var result = await viewer.ExportWaterUdfDashboardPackageAsync(destinationFolder).ConfigureAwait(true);
                        // The manifest path is formed from the output folder and a fixed file
                        // name; it is not checked for existence.
                        return HostInteractionResult.Success(
                            SessionCapabilityId,
                            nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                            new
                            {
                                interactionId = InteractionId,
                                package = new
                                {
                                    templateId = "water-udf",
                                    outputFolder = result.OutputFolder,
                                    indexPath = result.IndexPath,
                                    manifestPath = System.IO.Path.Combine(result.OutputFolder, "dashboard-manifest.json")
                                }
                            },
                            "The live Water UDF Dashboard package was exported.");
                    }
                    catch (Exception exception)
                    {
                        return HostInteractionResult.NotReady(
                            SessionCapabilityId,
                            "The Water UDF Dashboard package could not be exported. " + exception.Message,
                            CreateSession(state));
                    }
                }

                if (string.Equals(commandType, "importFieldData", StringComparison.Ordinal))
                {
                    // Unlike destinationFolder, this file must already exist on disk. A blank path
                    // and a missing file both give the same InvalidRequest.
                    var fieldDataPath = ReadArgumentString(request.Arguments, "fieldDataPath") ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(fieldDataPath) || !System.IO.File.Exists(fieldDataPath))
                    {
                        return HostInteractionResult.InvalidRequest(
                            SessionCapabilityId,
                            "An existing exported Dashboard fieldDataPath is required.",
                            WaterUdfDashboardInteractionArguments.DescribeFileFailure(
                                request.Arguments,
                                "fieldDataPath",
                                "An existing exported Dashboard fieldDataPath is required."));
                    }

                    try
                    {
                        // When there is no AssetService instance, the data folder is an empty
                        // string and is passed to Prepare as is.
                        var udfDataFolder = CyneTra.Application.AssetService.GetInstance()?.GetUDFDataPath(false) ?? string.Empty;
                        var service = new AquaTwinAPI.Clients.AquaView.UdfDashboardEditsImportService();
                        // Prepare builds the plan first, then Apply writes it with the flag false.
                        // That same false is what conflictOverwriteAllowed reports in the reply.
                        var plan = service.Prepare(fieldDataPath, udfDataFolder);
                        var result = service.Apply(plan, false);
                        // After the data changes, both combo boxes are refreshed and the current
                        // project is marked dirty. These calls run on the UI thread because the
                        // whole body does.
                        ComboUDFZone.UpdateCombo();
                        ComboUDFSequence.UpdateCombo();
                        ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
                        return HostInteractionResult.Success(
                            SessionCapabilityId,
                            nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                            new
                            {
                                interactionId = InteractionId,
                                fieldData = new
                                {
                                    fieldDataPath,
                                    sourceProjectFolder = plan.SourceProjectFolder,
                                    currentProjectFolder = plan.CurrentProjectFolder,
                                    sourceProjectDiffers = plan.SourceProjectDiffers,
                                    fieldMeasurementChanges = plan.FieldMeasurementChanges,
                                    commentChanges = plan.CommentChanges,
                                    alreadyCurrentCount = plan.AlreadyCurrentCount,
                                    conflicts = plan.Conflicts,
                                    skipped = plan.Skipped,
                                    changedZoneCount = result.ChangedZoneCount,
                                    conflictOverwriteAllowed = false
                                }
                            },
                            "The exported Water UDF Dashboard field data was imported.");
                    }
                    catch (Exception exception)
                    {
                        // A failure in prepare, apply or the refresh calls lands here, and steps
                        // that already ran are not undone.
                        return HostInteractionResult.NotReady(
                            SessionCapabilityId,
                            "The Water UDF Dashboard field data could not be imported. " + exception.Message,
                            CreateSession(state));
                    }
                }

                JsonElement command;
                try
                {
                    // Uses the same validation contract as BuildSetCommand in SetElement.
                    command = WaterUdfDashboardInteractionArguments.BuildInvokeCommand(commandType, request.Arguments);
                }
                catch (InvalidOperationException exception) when (
                    exception.Data[typeof(ArgumentValidationError)] is ArgumentValidationError error)
                {
                    return HostInteractionResult.InvalidRequest(
                        SessionCapabilityId,
                        exception.Message,
                        error);
                }

                // Only refresh, udfMapCommand, saveFieldMeasurements, saveSequenceComment and
                // saveStyle reach this dispatch.
                var dispatch = await DispatchAsync(viewer, command, request.CancellationToken).ConfigureAwait(true);
                if (ReadBoolean(dispatch, "accepted") != true)
                {
                    var message = ReadString(dispatch, "message") ?? "The Dashboard rejected the command.";
                    return HostInteractionResult.InvalidRequest(
                        SessionCapabilityId,
                        message);
                }

                // When the reply names an operation, state becomes the snapshot in which that
                // operation completed; a failed or timed-out operation throws out of this method.
                // Without an operationId, state stays the snapshot read before dispatch.
                var operationId = ReadString(dispatch, "operationId") ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(operationId))
                {
                    state = await WaitForOperationAsync(viewer, operationId, OperationTimeout, request.CancellationToken)
                        .ConfigureAwait(true);
                }

                if (string.Equals(commandType, "refresh", StringComparison.Ordinal))
                {
                    // refresh also waits for the reload to settle. If that wait times out, the ??
                    // keeps the earlier snapshot instead of null.
                    state = await WaitForStateAsync(
                        viewer,
                        value => IsTerminalLoadState(ReadString(value, "loadState")),
                        LoadTimeout,
                        request.CancellationToken).ConfigureAwait(true) ?? state;
                }

                return state is null
                    ? HostInteractionResult.NotReady(
                        SessionCapabilityId,
                        "The Dashboard command completed without readable semantic state.")
                    : HostInteractionResult.Success(
                        SessionCapabilityId,
                        nameof(ArcGisWaterUdfDashboardInteractionAdapter),
                        CreateSession(state),
                        "The UDF Dashboard command completed.");
            });
        }

        /// <summary>
        /// Carries the single projection switch into the element factories, which only read it.
        /// </summary>
        private readonly struct SessionProjectionOptions
        {
            public bool IncludeDescriptions { get; init; }
        }

        /// <summary>
        /// Turns one state snapshot into a fixed element list. It holds one view element with a
        /// copy of the whole state, six settable elements whose ids match SetElement's switch, and
        /// nine command elements whose ids match InvokeElement's cases. Missing udf or style
        /// sections yield null values rather than errors.
        /// </summary>
        private static HostInteractionSession CreateSession(
            JsonObject state,
            bool includeDescriptions = false)
        {
            var options = new SessionProjectionOptions
            {
                IncludeDescriptions = includeDescriptions
            };
            // Copies are taken so the session values share no nodes with the bridge state, and
            // selectedAsset is read from this copy.
            var workspace = CloneNode(state["udf"]);
            var style = CloneNode(state["style"]);
            return new HostInteractionSession
            {
                InteractionId = InteractionId,
                CapabilityId = SessionCapabilityId,
                HostKind = "arcgis",
                Elements = new[]
                {
                    ViewElement("dashboardState", "Dashboard state", CloneNode(state)),
                    SemanticElement("zoneId", "Selected zone", ReadNestedString(state, "udf", "selectedZoneId"), ref options),
                    SemanticElement("sequenceId", "Selected sequence", ReadNestedString(state, "udf", "selectedSequenceId"), ref options),
                    SemanticElement("statusFilter", "Sequence status filter", ReadNestedString(state, "udf", "statusFilter"), ref options),
                    SemanticElement("sequenceDetailView", "Sequence detail view", ReadNestedString(state, "udf", "sequenceDetailView"), ref options),
                    SemanticElement("selectedAsset", "Selected UDF asset", CloneNode(workspace?["selectedAsset"]), ref options),
                    SemanticElement("layerColor", "UDF layer color", style, ref options),
                    CommandElement("refresh", "Refresh live UDF Dashboard", "assist", ref options),
                    CommandElement("captureScreenshot", "Capture UDF Dashboard screenshot", "assist", ref options),
                    CommandElement("exportPackage", "Export real Water UDF Dashboard package", "execute", ref options),
                    CommandElement("importFieldData", "Import exported UDF Dashboard field data", "execute", ref options),
                    CommandElement("saveFieldMeasurements", "Save UDF field measurements", "execute", ref options),
                    CommandElement("saveSequenceComment", "Save UDF sequence comment", "execute", ref options),
                    CommandElement("mapTools", "UDF map tools", "assist", ref options),
                    CommandElement("saveStyle", "Save UDF Dashboard style", "execute", ref options),
                    CommandElement("close", "Close Dashboard", "assist", ref options)
                }
            };
        }

        /// <summary>
        /// View elements carry no set schema and no commands.
        /// </summary>
        private static HostInteractionElement ViewElement(string id, string name, object? value) => new()
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = "view",
            Value = value
        };

        /// <summary>
        /// The set schema is looked up only when descriptions are requested; otherwise it stays
        /// null.
        /// </summary>
        private static HostInteractionElement SemanticElement(
            string id,
            string name,
            object? value,
            ref SessionProjectionOptions options) => new()
            {
                ElementId = id,
                DisplayName = name,
                ElementType = "semanticUi",
                Mode = "assist",
                Value = value,
                SetValueSchema = options.IncludeDescriptions
                    ? WaterUdfDashboardInteractionArguments.GetValueSchema(id)
                    : null
            };

        /// <summary>
        /// Every command element supports only invoke. Mode execute is passed to DescribeCommand as
        /// true.
        /// </summary>
        private static HostInteractionElement CommandElement(
            string id,
            string name,
            string mode,
            ref SessionProjectionOptions options) => new()
            {
                ElementId = id,
                DisplayName = name,
                ElementType = "semanticUi",
                Mode = mode,
                SupportedCommands = new[] { "invoke" },
                CommandDescriptions = options.IncludeDescriptions
                    ? WaterUdfDashboardInteractionArguments.DescribeCommand(id, mode == "execute")
                    : null
            };

        /// <summary>
        /// Returns null unless the envelope is an object with available true and no error. A result
        /// that is not an object also gives null. For example, an envelope with available true and
        /// an object result returns that inner object, while one with available false returns null.
        /// </summary>
        private static async Task<JsonObject?> ReadStateAsync(frmDashboardViewer viewer)
        {
            var envelope = await viewer.ReadDashboardAutomationStateAsync().ConfigureAwait(true);
            if (envelope is not JsonObject objectEnvelope ||
                objectEnvelope["available"]?.GetValue<bool>() != true ||
                objectEnvelope["error"] is not null)
            {
                return null;
            }

            return objectEnvelope["result"] as JsonObject;
        }

        /// <summary>
        /// Turns every failure into the same shape as a command reply, with accepted false and a
        /// message, so callers only test accepted and read message. Cancellation is checked once
        /// before dispatch, and the bridge call itself gets no token.
        /// </summary>
        private static async Task<JsonObject> DispatchAsync(
            frmDashboardViewer viewer,
            JsonElement command,
            System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var envelope = await viewer.DispatchDashboardAutomationAsync(command).ConfigureAwait(true);
            if (envelope is not JsonObject objectEnvelope)
            {
                return new JsonObject { ["accepted"] = false, ["message"] = "The Dashboard semantic automation bridge returned no response." };
            }

            if (objectEnvelope["available"]?.GetValue<bool>() != true)
            {
                return new JsonObject { ["accepted"] = false, ["message"] = objectEnvelope["message"]?.GetValue<string>() ?? "The Dashboard semantic automation bridge is not ready." };
            }

            if (objectEnvelope["error"] is { } error)
            {
                return new JsonObject { ["accepted"] = false, ["message"] = error.GetValue<string>() };
            }

            // A reply object is passed through untouched, so acceptance depends on the dashboard
            // itself setting accepted to true.
            return objectEnvelope["result"] as JsonObject
                ?? new JsonObject { ["accepted"] = false, ["message"] = "The Dashboard command returned no result." };
        }

        /// <summary>
        /// The do-while reads at least once, even with a zero timeout, and unreadable snapshots
        /// reach the predicate as null. With 150 ms pauses, a 30 s timeout allows about 200 reads,
        /// fewer if the reads are slow. It returns the matching snapshot, or null once the deadline
        /// passes, and cancellation throws.
        /// </summary>
        private static async Task<JsonObject?> WaitForStateAsync(
            frmDashboardViewer viewer,
            Func<JsonObject?, bool> predicate,
            TimeSpan timeout,
            System.Threading.CancellationToken cancellationToken)
        {
            var deadline = DateTime.UtcNow + timeout;
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                var state = await ReadStateAsync(viewer).ConfigureAwait(true);
                if (predicate(state))
                {
                    return state;
                }

                await Task.Delay(150, cancellationToken).ConfigureAwait(true);
            }
            while (DateTime.UtcNow < deadline);

            return null;
        }

        /// <summary>
        /// Waits until the named operation reports completed or failed; an operation not yet listed
        /// keeps the poll going. Timeout and failure both throw InvalidOperationException, and a
        /// failure uses the operation's error text when present.
        /// </summary>
        private static async Task<JsonObject?> WaitForOperationAsync(
            frmDashboardViewer viewer,
            string operationId,
            TimeSpan timeout,
            System.Threading.CancellationToken cancellationToken)
        {
            var terminal = await WaitForStateAsync(
                viewer,
                state => FindOperation(state, operationId)?["status"]?.GetValue<string>() is "completed" or "failed",
                timeout,
                cancellationToken).ConfigureAwait(true);
            if (terminal is null)
            {
                throw new InvalidOperationException($"Dashboard operation '{operationId}' did not finish within {timeout.TotalSeconds:0} seconds.");
            }

            var operation = FindOperation(terminal, operationId);
            if (string.Equals(ReadString(operation, "status"), "failed", StringComparison.Ordinal))
            {
                throw new InvalidOperationException(ReadString(operation, "error") ?? $"Dashboard operation '{operationId}' failed.");
            }

            return terminal;
        }

        /// <summary>
        /// Returns the first object in operations whose operationId matches exactly. Non-object
        /// entries are skipped, and a missing or non-array operations field gives null.
        /// </summary>
        private static JsonObject? FindOperation(JsonObject? state, string operationId)
        {
            if (state?["operations"] is not JsonArray operations)
            {
                return null;
            }

            return operations.OfType<JsonObject>()
                .FirstOrDefault(operation => string.Equals(ReadString(operation, "operationId"), operationId, StringComparison.Ordinal));
        }

        /// <summary>
        /// For example, "openUdf" serializes to a JSON object with the single property type set to
        /// openUdf.
        /// </summary>
        private static JsonElement BuildCommand(string type)
            => JsonSerializer.SerializeToElement(new { type });

        /// <summary>
        /// Only these two values end a load wait; any other value, or null, keeps polling.
        /// </summary>
        private static bool IsTerminalLoadState(string? state)
            => state is "loaded" or "fallback";

        /// <summary>
        /// Yields null for a missing property and for a value that is not a string. For example, a
        /// loadState of 5 reads as null, not "5".
        /// </summary>
        private static string? ReadString(JsonObject? value, string propertyName)
            => value?[propertyName] is JsonValue jsonValue && jsonValue.TryGetValue<string>(out var stringValue)
                ? stringValue
                : null;

        private static string? ReadNestedString(JsonObject value, string objectName, string propertyName)
            => value[objectName] is JsonObject nested ? ReadString(nested, propertyName) : null;

        /// <summary>
        /// Missing or non-boolean values give null, which is why callers compare the result with
        /// true.
        /// </summary>
        private static bool? ReadBoolean(JsonObject? value, string propertyName)
            => value?[propertyName] is JsonValue jsonValue && jsonValue.TryGetValue<bool>(out var booleanValue)
                ? booleanValue
                : null;

        /// <summary>
        /// Non-object arguments, missing names and non-string values all give null.
        /// </summary>
        private static string? ReadArgumentString(JsonElement arguments, string propertyName)
        {
            return arguments.ValueKind == JsonValueKind.Object
                && arguments.TryGetProperty(propertyName, out var value)
                && value.ValueKind == JsonValueKind.String
                    ? value.GetString()
                    : null;
        }

        /// <summary>
        /// Round-trips through JSON text to get a detached deep copy. A JsonNode can have only one
        /// parent, so the copy can be placed elsewhere without conflict.
        /// </summary>
        private static JsonNode? CloneNode(JsonNode? value)
            => value is null ? null : JsonNode.Parse(value.ToJsonString());

        /// <summary>
        /// Runs the async body through ArcGisUiDispatcher at normal priority and blocks the calling
        /// thread until it finishes, which keeps the public methods synchronous. The
        /// ConfigureAwait(true) calls inside the bodies keep their continuations on the captured
        /// context.
        /// </summary>
        private static T RunOnUiThreadAsync<T>(System.Threading.CancellationToken cancellationToken, Func<Task<T>> action)
        {
            return ArcGisUiDispatcher.InvokeAsync(
                    System.Windows.Application.Current?.Dispatcher,
                    cancellationToken,
                    action,
                    DispatcherPriority.Normal)
                .GetAwaiter()
                .GetResult();
        }
    }
}
