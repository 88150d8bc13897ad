/*
 * Exposes an ArcGIS Pro dashboard viewer as a host-interaction session for its Map Display
 * template. Open checks the arguments, the loaded AquaTwin project and its domain, and the current
 * ArcGIS project. It then attaches to an open dashboard or launches one of its own, and polls the
 * bridge until Map Display reports a ready first frame. GetState and InvokeElement then act on the
 * viewer that Open remembered. The `_viewer` and `_owned` fields are the session state that each
 * of these methods shares: Open sets them, and close and every failed open clear them. Each public
 * call is run on the WPF application dispatcher, and the calling thread waits for its result.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebHost;
using CyneTra.ArcGISProUI.AquaViewHost;
using ArcGIS.Desktop.Core;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisMapDisplayDashboardInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// The only interaction id that CanHandleInteraction accepts; it is also stamped into every
    /// session that CreateSession builds.
    /// </summary>
    private const string Id = "arcgis.aquaview.mapDisplay.dashboard";
    private const string Capability = "aquaview.mapDisplay.dashboard.session";
    /// <summary>
    /// Held weakly, so this adapter does not keep a closed form alive; Viewer() also treats a
    /// disposed form as gone.
    /// </summary>
    private WeakReference<frmDashboardViewer>? _viewer;
    /// <summary>
    /// True only when Open launched the dashboard itself. It decides whether close is allowed and
    /// whether OpenFailure closes the viewer.
    /// </summary>
    private bool _owned;

    /// <summary>
    /// The capability must match exactly (ordinal), while the host kind is compared ignoring case,
    /// so "ArcGIS" is also accepted.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
        => capabilityId == Capability && string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);
    public bool CanHandleInteraction(string interactionId) => interactionId == Id;

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        MapDisplayDashboardOpenOptions options;
        // Argument errors surface as ArgumentException and become InvalidRequest before any UI
        // work is queued.
        try { options = MapDisplayDashboardInteractionArguments.ReadOpen(request.Arguments); }
        catch (ArgumentException ex) { return HostInteractionResult.InvalidRequest(Capability, ex.Message); }

        return OnUi(request.CancellationToken, async () =>
        {
            var project = CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo;
            if (project == null) return NotOpened("No AquaTwin project is loaded.");
            // Any project that is not water is treated as sewer.
            var domain = project.IsWater() ? "water" : "sewer";
            // A null requested domain places no constraint on the project.
            if (options.Domain != null && options.Domain != domain) return NotOpened("The current AquaTwin project domain does not match the requested test project.");
            // When no ArcGIS project is open, this is the empty string, and MatchesProjectPath
            // decides whether that passes.
            var arcProject = ArcGIS.Desktop.Core.Project.Current?.URI?.ToString() ?? string.Empty;
            if (!MapDisplayDashboardInteractionArguments.MatchesProjectPath(options.ProjectPath, arcProject)) return NotOpened("The current ArcGIS project does not match projectPath. This operation never switches projects.");

            frmDashboardViewer? viewer = frmDashboardViewer.TryGetOpenViewer();
            // This refusal happens before `_viewer` is set, so the user's dashboard is neither
            // recorded nor closed.
            if (viewer != null && options.RequireNewViewer) return NotOpened("A Dashboard is already open. A regression-owned session will not attach to or close a user's existing Dashboard.");
            bool owned = viewer == null;
            if (owned)
            {
                // The launch is flagged as automation-owned, so the viewer it creates belongs to
                // this session.
                ArcGisAquaViewLaunchResult launch = ArcGisAquaViewLauncher.LaunchDashboard(mapDisplayAutomationOwned: true);
                if (!launch.Opened) return HostInteractionResult.NotReady(Capability, launch.Message);
                viewer = launch.DashboardViewer;
            }
            if (viewer == null) return HostInteractionResult.NotReady(Capability, "No attachable Dashboard viewer became available.");
            // The fields are set before the checks below, because OpenFailure reads `_owned` to
            // decide whether to close the viewer it was given.
            _viewer = new WeakReference<frmDashboardViewer>(viewer); _owned = owned;

            // When projectPath is omitted, the viewer must match the current ArcGIS project
            // instead. This also rejects an existing user dashboard that belongs to another
            // project.
            if (!MapDisplayDashboardInteractionArguments.MatchesProjectPath(options.ProjectPath ?? arcProject, viewer.MapDisplayAutomationProjectPath) || viewer.MapDisplayAutomationDomain != domain)
                return await OpenFailure(viewer, "The Dashboard belongs to another project or domain.");

            try
            {
                // One deadline covers both polling loops. For example, with TimeoutSeconds = 30,
                // if the first loop takes 10 s, the ready loop has only about 20 s left.
                var deadline = DateTime.UtcNow.AddSeconds(options.TimeoutSeconds);
                JsonObject? state = null;
                // Polls every 150 ms. A reported startup error ends the wait at once, and
                // cancellation throws into the catch below.
                while (DateTime.UtcNow < deadline)
                {
                    request.CancellationToken.ThrowIfCancellationRequested();
                    string? loadError = viewer.MapDisplayAutomationStartupError;
                    if (!string.IsNullOrEmpty(loadError)) return await OpenFailure(viewer, loadError);
                    state = Result(await viewer.ReadDashboardAutomationStateAsync());
                    if (state != null) break;
                    await Task.Delay(150, request.CancellationToken);
                }
                if (state == null) return await OpenFailure(viewer, "The Dashboard bridge did not become ready before the load timeout.");
                // Ownership is claimed only once the bridge answers, and only for a viewer this
                // session launched.
                if (owned)
                {
                    await viewer.BeginMapDisplayAutomationOwnershipAsync();
                }

                // An attached user dashboard showing another template is left as it is. Only an
                // owned viewer is switched to Map Display.
                if (Text(state, "selectedTemplateId") != "map-display")
                {
                    if (!owned) return HostInteractionResult.NotReady(Capability, "The existing Dashboard is not Map Display. Open a separate test-owned session after closing it yourself.");
                    var dispatch = await viewer.DispatchDashboardAutomationAsync(JsonSerializer.SerializeToElement(new { openDashboard = "map-display" }));
                    var dispatchResult = Result(dispatch);
                    // Only a literal true counts as accepted. A missing result or a false value
                    // closes an owned viewer and reports the dashboard's message.
                    if (dispatchResult?["accepted"]?.GetValue<bool>() != true) return await OpenFailure(viewer, Text(dispatchResult, "message") ?? "The Dashboard rejected Map Display.");
                }

                JsonObject? readyState = null;
                // Waits for the ready flag. A loadError reported in the state stops the wait
                // early, and it is returned as the failure message.
                while (DateTime.UtcNow < deadline)
                {
                    request.CancellationToken.ThrowIfCancellationRequested();
                    JsonNode readyEnvelope = await viewer.ReadMapDisplayAutomationStateAsync();
                    readyState = Result(readyEnvelope);
                    if (readyState?["ready"]?.GetValue<bool>() == true) break;
                    string? loadError = Text(readyState, "loadError");
                    if (!string.IsNullOrEmpty(loadError)) return await OpenFailure(viewer, loadError);
                    await Task.Delay(150, request.CancellationToken);
                }
                if (readyState?["ready"]?.GetValue<bool>() != true) return await OpenFailure(viewer, "Map Display did not present a ready first frame before the load timeout. Results may be missing or rendering failed.");
                // The loop can only reach here with ready true, so readyState is non-null. Setting
                // native on payload changes the same object that is passed to CreateSession.
                JsonObject payload = readyState!;
                payload["native"] = await viewer.ReadMapDisplayNativeAutomationStateAsync();
                return Success(CreateSession(readyState), "Map Display is ready; no simulation was run.");
            }
            catch (Exception ex)
            {
                // Any exception, including cancellation, goes through OpenFailure, which closes an
                // owned viewer and clears the session.
                return await OpenFailure(viewer, ex.Message);
            }
        });
    }

    /// <summary>
    /// Other interaction ids get NotSupported without touching the dispatcher.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request)
        => CanHandleInteraction(request.InteractionId) ? OnUi(request.CancellationToken, async () =>
        {
            frmDashboardViewer? viewer = Viewer();
            if (viewer == null) return HostInteractionResult.NotReady(Capability, "This Map Display session is no longer open.");
            JsonObject? state = await ReadState(viewer);
            return state == null ? HostInteractionResult.NotReady(Capability, "The Map Display bridge is not ready.") : Success(CreateSession(state));
        }) : HostInteractionResult.NotSupported(Capability);
    /// <summary>
    /// Always rejects; state changes go through the dispatch element only.
    /// </summary>
    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
        => HostInteractionResult.InvalidRequest(Capability, "Use the documented dispatch semantic command element; no raw state assignment is supported.");
    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
        => CanHandleInteraction(request.InteractionId) ? OnUi(request.CancellationToken, async () =>
        {
            frmDashboardViewer? viewer = Viewer();
            if (viewer == null) return HostInteractionResult.NotReady(Capability, "This Map Display session is no longer open.");
            try
            {
                // close and closeGraph run before the bridge state is read, so they still work
                // when the bridge is not ready.
                if (request.ElementId == "close")
                {
                    if (!_owned) return HostInteractionResult.InvalidRequest(Capability, "This session did not create the Dashboard and cannot close it.");
                    await viewer.CloseMapDisplayAutomationAsync();
                    // The cleanup result is read after closing and returned in the payload. The
                    // session fields are then cleared, so later calls report the session as
                    // closed.
                    var cleanup = viewer.MapDisplayAutomationStyleCleanup;
                    _viewer = null; _owned = false;
                    return Success(new { closed = true, disposed = viewer.IsDisposed, stylesRestored = cleanup?.StylesRestored == true, cleanup });
                }
                if (request.ElementId == "closeGraph")
                {
                    await viewer.CloseMapDisplayAutomationGraphAsync();
                    JsonObject? graphState = await viewer.ReadMapDisplayNativeAutomationStateAsync();
                    return Success(new { graph = graphState?["graph"] });
                }
                // The remaining elements need a ready bridge. ArgumentException from the argument
                // readers becomes InvalidRequest, and any other exception becomes NotReady.
                JsonObject? current = await ReadState(viewer);
                if (current == null) return HostInteractionResult.NotReady(Capability, "The Map Display bridge is not ready.");
                switch (request.ElementId)
                {
                    case "dispatch":
                        JsonElement command = MapDisplayDashboardInteractionArguments.ReadCommand(request.Arguments);
                        var dispatchEnvelope = Result(await viewer.DispatchMapDisplayAutomationAsync(command));
                        bool accepted = dispatchEnvelope?["accepted"]?.GetValue<bool>() == true;
                        if (!accepted) return HostInteractionResult.InvalidRequest(Capability, Text(dispatchEnvelope, "message") ?? "The Map Display rejected the semantic command.");
                        // This is non-null here, because accepted can only be true when Result
                        // returned an object.
                        JsonObject dispatchPayload = dispatchEnvelope!;
                        JsonObject? after = await ReadState(viewer);
                        // If the state cannot be read after the dispatch, the session falls back
                        // to the state read before it.
                        return Success(new { request = dispatchPayload, session = CreateSession(after ?? current) });
                    case "captureScreenshot":
                        byte[] png = await viewer.CaptureDashboardPngAsync();
                        // The PNG is returned inline as base64, together with its byte count and
                        // the capture time.
                        return Success(new { image = new { mimeType = "image/png", extension = ".png", byteCount = png.Length, capturedAtUtc = DateTimeOffset.UtcNow, data = Convert.ToBase64String(png) } });
                    case "readAssetProperties":
                        JsonElement arguments = request.Arguments;
                        JsonElement key = default;
                        int timestep = 0;
                        // Only the keys assetKey and timestepIndex are allowed. assetKey must be a
                        // non-blank string of at most 2048 characters, and timestepIndex must fit
                        // Int32 and be at least 0. For example,
                        // {"assetKey":"A1","timestepIndex":3} passes, while 3.5, -1 or any extra
                        // key fails.
                        bool valid = arguments.ValueKind == JsonValueKind.Object
                            && !arguments.EnumerateObject().Any(item => item.Name is not ("assetKey" or "timestepIndex"))
                            && arguments.TryGetProperty("assetKey", out key) && key.ValueKind == JsonValueKind.String
                            && !string.IsNullOrWhiteSpace(key.GetString()) && key.GetString()!.Length <= 2048
                            && arguments.TryGetProperty("timestepIndex", out JsonElement index) && index.ValueKind == JsonValueKind.Number && index.TryGetInt32(out timestep) && timestep >= 0;
                        if (!valid) return HostInteractionResult.InvalidRequest(Capability, "Supply assetKey and a nonnegative integer timestepIndex.");
                        // The pin in the current state identifies the run, and the properties are
                        // read against that run.
                        JsonObject runIdentity = current["pin"] as JsonObject ?? throw new InvalidOperationException("The dashboard run identity is unavailable.");
                        AquaViewMapDisplayPropertyResultV1 properties = await viewer.ReadMapDisplayAutomationPropertiesAsync(key.GetString()!, timestep, runIdentity);
                        return Success(new { properties });
                    case "exportPackage":
                        // A non-null result from the guard means the start is not authorized, and
                        // that result is returned as it is.
                        HostInteractionResult? started = HostInteractionExecutionGuard.RequireAuthorizedStart(request, CreateSession(current));
                        if (started != null) return started;
                        string destination = MapDisplayDashboardInteractionArguments.ReadDestination(request.Arguments);
                        // Relative destinations are rejected, so the output location does not
                        // depend on the process working directory.
                        if (!Path.IsPathFullyQualified(destination)) return HostInteractionResult.InvalidRequest(Capability, "destinationFolder must be absolute.");
                        JsonObject? definition = Result(await viewer.ReadMapDisplayExportDefinitionAsync());
                        if (definition == null) return HostInteractionResult.NotReady(Capability, "The current Map Display export definition is unavailable.");
                        // The pin from the state read before the export is validated first, so the
                        // package is tied to the run that was observed.
                        await viewer.ValidateMapDisplayAutomationPinAsync(current["pin"] as JsonObject ?? throw new InvalidOperationException("The dashboard run identity is unavailable."));
                        DashboardExportPackageResult export = await viewer.ExportDashboardPackageAsync("map-display", destination, definition);
                        // The manifest path is built here from the output folder, not returned by
                        // the export.
                        return Success(new { package = new { templateId = "map-display", outputFolder = export.OutputFolder, index = export.IndexPath, manifest = Path.Combine(export.OutputFolder, "dashboard-manifest.json") } });
                    default:
                        return HostInteractionResult.InvalidRequest(Capability, "Unsupported Map Display session element.");
                }
            }
            catch (ArgumentException ex) { return HostInteractionResult.InvalidRequest(Capability, ex.Message); }
            catch (Exception ex) { return HostInteractionResult.NotReady(Capability, ex.Message); }
        }) : HostInteractionResult.NotSupported(Capability);

    /// <summary>
    /// Only an owned viewer is closed, so a user's dashboard stays open. The session is cleared in
    /// every case, and the payload reports disposal and style cleanup.
    /// </summary>
    private async Task<HostInteractionResult> OpenFailure(frmDashboardViewer viewer, string message)
    {
        if (_owned) await viewer.CloseMapDisplayAutomationAsync();
        MapDisplayStyleCleanupResult? cleanup = viewer.MapDisplayAutomationStyleCleanup;
        _viewer = null; _owned = false;
        return HostInteractionResult.NotReady(Capability, message, new { disposed = viewer.IsDisposed, cleanup });
    }

    /// <summary>
    /// Returns null once the form has been collected or disposed, and callers treat that as a
    /// closed session.
    /// </summary>
    private frmDashboardViewer? Viewer() => _viewer?.TryGetTarget(out var viewer) == true && !viewer.IsDisposed ? viewer : null;
    /// <summary>
    /// Returns null when the bridge envelope has no usable result. Otherwise it adds the native
    /// state under the key native.
    /// </summary>
    private static async Task<JsonObject?> ReadState(frmDashboardViewer viewer)
    {
        JsonObject? state = Result(await viewer.ReadMapDisplayAutomationStateAsync());
        if (state != null) state["native"] = await viewer.ReadMapDisplayNativeAutomationStateAsync();
        return state;
    }
    /// <summary>
    /// Builds a view-only state element plus six invokable elements; only exportPackage is marked
    /// as an execute element.
    /// </summary>
    private static HostInteractionSession CreateSession(JsonObject state) => new()
    {
        InteractionId = Id,
        CapabilityId = Capability,
        HostKind = "arcgis",
        Elements =
        [
            new HostInteractionElement { ElementId = "mapDisplayState", DisplayName = "Map Display state", ElementType = "semanticUi", Mode = "view", Value = state },
            Element("dispatch"), Element("captureScreenshot"), Element("readAssetProperties"), Element("closeGraph"), Element("exportPackage", execute: true), Element("close")
        ]
    };
    /// <summary>
    /// The display name repeats the id. Mode is "execute" or "assist", and command descriptions
    /// come from the arguments helper.
    /// </summary>
    internal static HostInteractionElement Element(string id, bool execute = false) => new()
    {
        ElementId = id, DisplayName = id, ElementType = "semanticUi", Mode = execute ? "execute" : "assist",
        SupportedCommands = ["invoke"],
        CommandDescriptions = MapDisplayDashboardInteractionArguments.DescribeCommand(id, execute)
    };
    /// <summary>
    /// Unwraps a bridge envelope. It requires an object with available true, no error and an object
    /// result. For example, {"available":true,"result":{...}} yields the inner object, while
    /// {"available":false} or an error yields null.
    /// </summary>
    private static JsonObject? Result(JsonNode? envelope)
        => envelope is JsonObject root && root["available"]?.GetValue<bool>() == true && root["error"] == null ? root["result"] as JsonObject : null;
    /// <summary>
    /// Returns null when the value is missing or is not a JSON string.
    /// </summary>
    private static string? Text(JsonObject? value, string key) => value?[key] is JsonValue v && v.TryGetValue<string>(out string? s) ? s : null;
    private static HostInteractionResult Success(object payload, string? message = null) => HostInteractionResult.Success(Capability, nameof(ArcGisMapDisplayDashboardInteractionAdapter), payload, message);
    /// <summary>
    /// Used for refusals made before any viewer is recorded, so nothing has to be closed.
    /// </summary>
    private static HostInteractionResult NotOpened(string message) => HostInteractionResult.NotReady(Capability, message, new { owned = true });
    /// <summary>
    /// Waits on the task from ArcGisUiDispatcher.InvokeAsync, which runs the action at Normal
    /// priority on the application dispatcher, so each public method returns synchronously.
    /// </summary>
    private static T OnUi<T>(CancellationToken token, Func<Task<T>> action) => ArcGisUiDispatcher.InvokeAsync(System.Windows.Application.Current?.Dispatcher, token, action, DispatcherPriority.Normal).GetAwaiter().GetResult();
}
