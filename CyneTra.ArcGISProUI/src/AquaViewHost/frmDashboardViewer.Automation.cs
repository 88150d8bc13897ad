using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebHost;
using Microsoft.Web.WebView2.Core;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    /// <summary>
    /// What the MCP adapters and the launcher call on a viewer. The page's state and commands are
    /// reached through its automation bridge, window.__aquaViewDashboardAutomation, by script; each
    /// call answers an envelope: {available:false, message} while the page or its bridge is not
    /// loaded, else {available:true, result} or {available:true, error}. Every call may come from
    /// any thread and runs its page work on the viewer's own UI thread.
    /// </summary>
    public partial class frmDashboardViewer : Form
    {
        private const string AutomationBridge = "window.__aquaViewDashboardAutomation";

        private readonly TaskCompletionSource<bool> _disposed = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private MapDisplayAutomationStyleSession? _automationStyleSession;

        /// <summary>The project path the viewer was opened with (the .aprx file or the folder).</summary>
        internal string MapDisplayAutomationProjectPath { get; }

        internal string MapDisplayAutomationDomain => _projectType;

        /// <summary>Set when the web view could not start; the viewer then closes.</summary>
        internal string? MapDisplayAutomationStartupError { get; private set; }

        /// <summary>What closing an automation-owned session did to the Map Display styles.</summary>
        internal MapDisplayStyleCleanupResult? MapDisplayAutomationStyleCleanup { get; private set; }

        internal Task<JsonNode?> ReadDashboardAutomationStateAsync() => InvokeAutomationBridgeAsync("getState()");

        internal Task<JsonNode?> DispatchDashboardAutomationAsync(JsonElement command) =>
            InvokeAutomationBridgeAsync("dispatch(" + command.GetRawText() + ")");

        internal Task<JsonNode?> ReadMapDisplayAutomationStateAsync() => InvokeAutomationBridgeAsync("getMapDisplayState()");

        internal Task<JsonNode?> DispatchMapDisplayAutomationAsync(JsonElement command) =>
            InvokeAutomationBridgeAsync("dispatchMapDisplay(" + command.GetRawText() + ")");

        internal Task<JsonNode?> ReadMapDisplayExportDefinitionAsync() =>
            InvokeAutomationBridgeAsync("getMapDisplayExportDefinition()");

        /// <summary>
        /// A closed or closing viewer answers null, which the adapters read as a bridge that is not
        /// ready.
        /// </summary>
        private Task<JsonNode?> InvokeAutomationBridgeAsync(string call)
        {
            string script = "(function(){var bridge=" + AutomationBridge + ";" +
                "if(!bridge)return{available:false,message:'The Dashboard automation bridge is not loaded.'};" +
                "try{return{available:true,result:bridge." + call + "};}" +
                "catch(e){return{available:true,error:String(e&&e.message||e)};}})()";
            return RunOnUiThreadAsync(async () =>
            {
                if (!_webViewReady || webView.CoreWebView2 is null)
                    return new JsonObject { ["available"] = false, ["message"] = "The Dashboard view is not ready." };
                return JsonNode.Parse(await webView.ExecuteScriptAsync(script));
            });
        }

        /// <summary>The host side of the Map Display: this window and the graph windows it owns.</summary>
        internal Task<JsonObject?> ReadMapDisplayNativeAutomationStateAsync() => RunOnUiThreadAsync(() =>
        {
            string[] graphs = OwnedForms.Where(form => !form.IsDisposed && !form.Modal).Select(form => form.Text).ToArray();
            return Task.FromResult<JsonObject?>(new JsonObject
            {
                ["windowVisible"] = Visible,
                ["automationOwned"] = _automationStyleSession is not null,
                ["graph"] = new JsonObject
                {
                    ["open"] = graphs.Length > 0,
                    ["titles"] = new JsonArray(graphs.Select(title => (JsonNode?)title).ToArray())
                }
            });
        });

        internal Task CloseMapDisplayAutomationGraphAsync() => RunOnUiThreadAsync(() =>
        {
            foreach (Form graph in OwnedForms.Where(form => !form.IsDisposed && !form.Modal).ToArray())
                graph.Close();
            return Task.CompletedTask;
        });

        /// <summary>
        /// Taken once the bridge answers in a session the automation launched: from then on every
        /// Map Display style it saves is put back when the session closes.
        /// </summary>
        internal Task BeginMapDisplayAutomationOwnershipAsync() => Task.Run(() =>
        {
            if (!_projectOpened)
                throw new InvalidOperationException("AquaTwin dashboard project is not ready.");
            Interlocked.CompareExchange(ref _automationStyleSession, new MapDisplayAutomationStyleSession(_selectedProjectFolder!), null);
        });

        internal async Task CloseMapDisplayAutomationAsync()
        {
            await CloseDashboardAsync().ConfigureAwait(true);
            EndMapDisplayAutomationStyleSession();
        }

        private void EndMapDisplayAutomationStyleSession()
        {
            MapDisplayAutomationStyleSession? session = Interlocked.Exchange(ref _automationStyleSession, null);
            if (session is not null)
                MapDisplayAutomationStyleCleanup = session.Restore();
        }

        /// <summary>Closes the window on its UI thread and waits (10 s at most) until it is disposed.</summary>
        internal async Task CloseDashboardAsync()
        {
            if (IsDisposed)
                return;
            try
            {
                BeginInvoke(new Action(Close));
            }
            catch (InvalidOperationException)
            {
                // No window handle: nothing is shown to close.
                return;
            }
            await Task.WhenAny(_disposed.Task, Task.Delay(TimeSpan.FromSeconds(10))).ConfigureAwait(true);
        }

        internal async Task<byte[]> CaptureDashboardPngAsync()
        {
            byte[]? png = await RunOnUiThreadAsync(async () =>
            {
                if (!_webViewReady || webView.CoreWebView2 is null)
                    return null;
                using var stream = new MemoryStream();
                await webView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
                return stream.ToArray();
            }).ConfigureAwait(true);
            return png ?? throw new InvalidOperationException("The Dashboard view is not ready for a screenshot.");
        }

        /// <summary>
        /// The launcher's Map Display button: brings the window forward and, once the page's bridge
        /// answers (30 s at most), opens the Map Display template.
        /// </summary>
        internal async Task OpenMapDisplayDashboardAsync()
        {
            await RunOnUiThreadAsync(() =>
            {
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;
                Activate();
                return Task.CompletedTask;
            }).ConfigureAwait(true);
            JsonElement command = JsonSerializer.SerializeToElement(new { type = "openDashboard", dashboardId = "map-display" });
            DateTime deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                if (IsDisposed || _isClosing)
                    throw new InvalidOperationException(MapDisplayAutomationStartupError ?? "The Dashboard closed before Map Display opened.");
                if (await DispatchDashboardAutomationAsync(command).ConfigureAwait(true) is JsonObject envelope &&
                    envelope["available"]?.GetValue<bool>() == true)
                {
                    JsonObject? result = envelope["result"] as JsonObject;
                    if (envelope["error"] is null && result?["accepted"]?.GetValue<bool>() == true)
                        return;
                    throw new InvalidOperationException(envelope["error"]?.ToString() ?? result?["message"]?.ToString() ??
                        "The Dashboard rejected Map Display.");
                }
                if (DateTime.UtcNow > deadline)
                    throw new InvalidOperationException("The Dashboard did not become ready to open Map Display.");
                await Task.Delay(250).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The adapters' export: the same collection and package as the page's export message, but
        /// without dialogs; failures are thrown to the caller.
        /// </summary>
        internal async Task<DashboardExportPackageResult> ExportDashboardPackageAsync(
            string dashboardId,
            string destinationFolder,
            JsonObject? dashboardData)
        {
            if (!_projectOpened)
                throw new InvalidOperationException("Open a dashboard project before exporting.");
            IProgress<DashboardExportProgressUpdate> progress = new InlineProgress<DashboardExportProgressUpdate>(update =>
                _ = SetViewerLoadingStateAsync("buffering", "Exporting dashboard package...", update.Message, update.Percent));
            try
            {
                progress.Report(new DashboardExportProgressUpdate("Collecting dashboard data", 10));
                object data = await Task.Run(() => BuildDashboardExportData(dashboardId, dashboardData, progress)).ConfigureAwait(true);
                return await Task.Run(() => new DashboardExportPackageService().Export(
                    new DashboardExportPackageRequest(destinationFolder, dashboardId, GetDashboardExportTitle(dashboardId),
                        _projectType, _selectedProjectFolder, DateTime.UtcNow, data),
                    (message, percent) => progress.Report(new DashboardExportProgressUpdate(message, percent)))).ConfigureAwait(true);
            }
            finally
            {
                await SetViewerLoadingStateAsync("idle", string.Empty).ConfigureAwait(true);
            }
        }

        internal Task<DashboardExportPackageResult> ExportWaterUdfDashboardPackageAsync(string destinationFolder) =>
            ExportDashboardPackageAsync("water-udf", destinationFolder, null);

        /// <summary>
        /// The page's run identity (its "pin": projectId, domain, scenarioId, runId, runRevision,
        /// geometryVersion) must still name the current run.
        /// </summary>
        internal Task ValidateMapDisplayAutomationPinAsync(JsonObject pin) => Task.Run(() => ReadPinnedMapDisplayMetadata(pin));

        internal Task<AquaViewMapDisplayPropertyResultV1> ReadMapDisplayAutomationPropertiesAsync(
            string assetKey,
            int timestepIndex,
            JsonObject runIdentity) => Task.Run(() =>
        {
            AquaViewMapDisplayRunMetadataV1 metadata = ReadPinnedMapDisplayMetadata(runIdentity);
            if (timestepIndex >= metadata.Timesteps.Count)
                throw new ArgumentException($"Timestep {timestepIndex} is not in the current run.");
            AquaViewMapDisplayTimestep timestep = metadata.Timesteps[timestepIndex];
            return ReadRequiredApiPayload<AquaViewMapDisplayPropertyResultV1>(
                "aquaview.mapDisplay.properties.read",
                new Dictionary<string, object?>
                {
                    ["payload"] = new AquaViewMapDisplayPropertyRequestV1(metadata.Contract, metadata.Version,
                        metadata.ProjectId, metadata.Domain, "automation-properties", 0, assetKey, metadata.ScenarioId,
                        metadata.RunId, metadata.RunRevision, metadata.GeometryVersion, timestep.Index,
                        timestep.TimestampUtc, true)
                });
        });

        private AquaViewMapDisplayRunMetadataV1 ReadPinnedMapDisplayMetadata(JsonObject pin)
        {
            AquaViewMapDisplayRunMetadataV1 metadata =
                ReadRequiredApiPayload<AquaViewMapDisplayRunMetadataV1>("aquaview.mapDisplay.runMetadata.read");
            foreach ((string name, string value) in new[]
                     {
                         ("projectId", metadata.ProjectId), ("domain", metadata.Domain),
                         ("scenarioId", metadata.ScenarioId), ("runId", metadata.RunId),
                         ("runRevision", metadata.RunRevision), ("geometryVersion", metadata.GeometryVersion)
                     })
            {
                if (!string.Equals(pin[name]?.ToString(), value, StringComparison.Ordinal))
                    throw new InvalidOperationException(
                        $"The Map Display run has changed ({name}). Refresh the dashboard first.");
            }
            return metadata;
        }
    }
}
