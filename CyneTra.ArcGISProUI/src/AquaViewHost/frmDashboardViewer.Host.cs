/*
 * Shows the AquaView page in a WebView2 control and answers its messages from the open project.
 * The constructor works out the project folder and adds the viewer to a static list. The Load
 * handler builds the WebView2 environment, injects the host context, attaches the embedded assets
 * and then navigates. After each navigation the page is sent its startup state in a fixed order.
 * Page messages are dispatched by their "type". Closing cancels exports in progress, and the
 * FormClosed handler removes the viewer from the list and disposes the web view.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.WebAssets;
using CyneTra.AquaView.WebHost;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    /// <summary>
    /// The AquaView dashboard window: the AquaView page in WebView2, on the UI thread that
    /// DashboardViewerThreadHost gives it, answering the page's messages from the open project.
    /// Every open viewer is known, so a launcher can reuse one and a project change can close all.
    /// </summary>
    public partial class frmDashboardViewer : Form
    {
        /// <summary>
        /// Becomes window.__AquaViewHostContext. It is serialized as JSON so that the injected
        /// script gets a quoted string literal.
        /// </summary>
        private const string HostContext = "arcgis";

        /// <summary>
        /// Web defaults give camelCase property names and case-insensitive property matching.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
        private static readonly object OpenViewersGate = new();
        /// <summary>
        /// Viewers may run on different UI threads, so every read or change of this list takes
        /// OpenViewersGate. An entry is added in the constructor and removed in the FormClosed
        /// handler.
        /// </summary>
        private static readonly List<frmDashboardViewer> OpenViewers = new();

        private readonly WebView2 webView;
        private readonly string _projectType;
        private readonly string? _selectedProjectFolder;
        private readonly bool _projectOpened;
        private readonly bool _mapDisplayAutomationOwned;
        private readonly string? _initialDashboardId;
        private readonly IReadGateway _readGateway = ReadGatewayFactory.CreateDefault();
        private readonly AquaViewDataSource _viewerDataSource = new();
        private readonly AquaViewGateway _viewerGateway;
        /// <summary>
        /// Cancelled once, when the form starts closing. The export frame loop checks its token
        /// before each frame.
        /// </summary>
        private readonly CancellationTokenSource _exportCancellation = new();
        private volatile bool _webViewReady;
        /// <summary>
        /// Volatile because TryGetOpenViewer reads it from whatever thread calls it, while it is
        /// set on the viewer's own thread.
        /// </summary>
        private volatile bool _isClosing;
        private string? _activeInspectionName;
        /// <summary>
        /// Replaced by ToDashboardNetworkReadResult each time a primary network summary can be
        /// built.
        /// </summary>
        private NetworkAssetSummary? _lastPrimaryNetworkSummary;

        /// <summary>
        /// projectPath is the project's .aprx file or its folder; the folder is what the page's
        /// reads and exports use.
        /// </summary>
        public frmDashboardViewer(string projectPath, string projectType, bool mapDisplayAutomationOwned = false,
            string? initialDashboardId = null)
        {
            // A null project type is stored as empty.
            _projectType = projectType ?? string.Empty;
            MapDisplayAutomationProjectPath = projectPath ?? string.Empty;
            // A folder path is kept as it is, and a file path gives its parent folder, so
            // "...\\Plant\\plant.aprx" gives "...\\Plant". A null path gives null.
            _selectedProjectFolder = Directory.Exists(projectPath) ? projectPath : Path.GetDirectoryName(projectPath);
            // True only when that folder exists, so a missing or null path leaves the project
            // unopened.
            _projectOpened = !string.IsNullOrWhiteSpace(_selectedProjectFolder) && Directory.Exists(_selectedProjectFolder);
            _mapDisplayAutomationOwned = mapDisplayAutomationOwned;
            _initialDashboardId = initialDashboardId;
            _viewerGateway = new AquaViewGateway(_viewerDataSource);

            Text = "AquaView Dashboard";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new System.Drawing.Size(1400, 900);
            webView = new WebView2 { Dock = DockStyle.Fill };
            Controls.Add(webView);
            Load += frmDashboardViewer_Load;
            FormClosing += frmDashboardViewer_FormClosing;
            FormClosed += frmDashboardViewer_FormClosed;
            // TrySetResult, because a second Disposed event must not throw.
            Disposed += (_, _) => _disposed.TrySetResult(true);
            // The viewer is registered when it is built, before its window loads, so
            // TryGetOpenViewer can already return it.
            lock (OpenViewersGate) OpenViewers.Add(this);
        }

        /// <summary>The viewer opened last that is still open, or null.</summary>
        internal static frmDashboardViewer? TryGetOpenViewer()
        {
            // LastOrDefault picks the viewer registered most recently, skipping those that are
            // disposed or already closing.
            lock (OpenViewersGate)
                return OpenViewers.LastOrDefault(viewer => !viewer.IsDisposed && !viewer._isClosing);
        }

        /// <summary>
        /// Closes every open viewer on its own UI thread, because what they show belongs to the
        /// project that is closing.
        /// </summary>
        internal static void CloseAllForProjectChange()
        {
            frmDashboardViewer[] viewers;
            // The list is copied under the lock, so Close calls, which remove entries under the
            // same lock, cannot change the list during iteration. It also means no BeginInvoke
            // happens while the lock is held.
            lock (OpenViewersGate) viewers = OpenViewers.ToArray();
            foreach (frmDashboardViewer viewer in viewers)
            {
                try
                {
                    // BeginInvoke needs a window handle. It posts Close to the viewer's own thread
                    // and does not wait for it.
                    if (!viewer.IsDisposed && viewer.IsHandleCreated)
                        viewer.BeginInvoke(new Action(viewer.Close));
                }
                catch (InvalidOperationException)
                {
                    // The window was destroyed meanwhile.
                }
            }
        }

        /// <summary>
        /// An async void handler has no caller to see its failures, so every exception is caught
        /// below.
        /// </summary>
        private async void frmDashboardViewer_Load(object? sender, EventArgs e)
        {
            try
            {
                // A per-user folder for the WebView2 profile data. It is created before the
                // environment is built on it.
                string userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "AquaTwin", "AquaView", "Dashboard", "WebView2");
                Directory.CreateDirectory(userDataFolder);
                var assetHost = new EmbeddedWebViewAssetHost(typeof(AquaViewWebAssetsAssemblyMarker).Assembly);
                // A null browser folder makes WebView2 use the installed runtime.
                var environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                // CoreWebView2 is null until this completes, so nothing below may run before it.
                await webView.EnsureCoreWebView2Async(environment);
                await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
                    "window.__AquaViewHostContext = " + JsonSerializer.Serialize(HostContext) + ";");
                assetHost.Attach(webView);
                // Ready before the handlers and the navigation, so the first page load is answered.
                _webViewReady = true;
                webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                webView.NavigationCompleted += WebView_NavigationCompleted;
                // Setting Source starts the navigation, and WebView_NavigationCompleted then runs
                // when it ends.
                webView.Source = assetHost.BuildAppUri();
            }
            catch (Exception ex)
            {
                LogDashboardDiagnostic("viewer-startup-error", new { error = ex.Message, stack = ex.ToString() });
                MapDisplayAutomationStartupError = "AquaView dashboard could not start: " + ex.Message;
                // A session that automation owns shows no dialog: its adapter reports the error.
                if (!_mapDisplayAutomationOwned)
                    MessageBox.Show(this, MapDisplayAutomationStartupError, "AquaView Dashboard",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Closing runs the closing handlers, so a viewer that failed to start is
                // unregistered too.
                Close();
            }
        }

        /// <summary>After each load the page gets the project, its settings and the network.</summary>
        private async void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // A failed navigation is only logged, and no state is sent to the page.
            if (!e.IsSuccess)
            {
                LogDashboardDiagnostic("viewer-navigation-failed", new { status = e.WebErrorStatus.ToString() });
                return;
            }
            try
            {
                // The sends run in this order. The first one that throws skips the rest, and the
                // failure is logged.
                await SendStartupStateAsync(false);
                await SendDashboardProjectCategoryAsync();
                await SendDashboardBrandingAsync();
                await SendViewerSettingsAsync();
                await SendDashboardNetworkConfigAsync();
            }
            catch (Exception ex)
            {
                LogDashboardDiagnostic("viewer-initial-state-error", new { error = ex.Message, stack = ex.ToString() });
            }
        }

        /// <summary>
        /// The page's messages are JSON strings with a "type"; types this host does not serve are
        /// ignored. A failing message is logged and does not close the viewer.
        /// </summary>
        private async void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string? messageType = null;
            try
            {
                // A message that was not posted as a string throws here, and it is logged by the
                // catch below.
                string json = e.TryGetWebMessageAsString();
                using JsonDocument document = JsonDocument.Parse(json);
                // The clone has its own copy of the data, so root stays usable across the awaits
                // below independent of the parsed document.
                JsonElement root = document.RootElement.Clone();
                // A message with no "type", or a type that is not a string, is dropped without
                // logging.
                if (!root.TryGetProperty("type", out JsonElement typeElement) || typeElement.ValueKind != JsonValueKind.String)
                    return;
                messageType = typeElement.GetString();
                switch (messageType)
                {
                    case "requestStartupState":
                        await SendStartupStateAsync(false);
                        break;
                    case "requestNetworkAssets":
                        await SendNetworkAssetsAsync(root);
                        break;
                    case "requestAquaTwinRead":
                        await SendAquaTwinReadResultAsync(root);
                        break;
                    case "requestAquaTwinWrite":
                        await SendAquaTwinWriteResultAsync(root);
                        break;
                    case "exportDashboardPackage":
                        await ExportDashboardPackageAsync(root);
                        break;
                    case "browseDashboardBrandingLogo":
                        await BrowseDashboardBrandingLogoAsync(root);
                        break;
                    case "browseDashboardExportFolder":
                        await BrowseDashboardExportFolderAsync(root);
                        break;
                    case "saveDashboardBranding":
                        await SaveDashboardBrandingAsync(root);
                        break;
                    case "jsDebug":
                    case "jsError":
                    case "reportStandaloneError":
                        // The log name is the type with a "viewer-" prefix, for example
                        // "viewer-jsError".
                        LogDashboardDiagnostic("viewer-" + messageType, TryBuildViewerDiagnosticDetails(root));
                        break;
                }
            }
            catch (Exception ex)
            {
                // messageType is still null when parsing failed, so the debug line shows
                // "unknown".
                Debug.WriteLine($"[AquaView Dashboard] Message {messageType ?? "unknown"} failed: {ex.Message}");
                LogDashboardDiagnostic("viewer-message-error", new { messageType, error = ex.Message, stack = ex.ToString() });
            }
        }

        /// <summary>Closing stops exports in progress; no script reaches the page afterwards.</summary>
        private void frmDashboardViewer_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // Set first, so TryGetOpenViewer stops returning this viewer at once.
            _isClosing = true;
            _exportCancellation.Cancel();
        }

        private void frmDashboardViewer_FormClosed(object? sender, FormClosedEventArgs e)
        {
            // Teardown order: the viewer is unregistered, the automation style session is ended,
            // the handlers are detached, and the web view is disposed last.
            _webViewReady = false;
            lock (OpenViewersGate) OpenViewers.Remove(this);
            EndMapDisplayAutomationStyleSession();
            // CoreWebView2 is still null when startup failed before initialization, so the handler
            // is removed only when it exists.
            if (webView.CoreWebView2 is not null)
                webView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
            webView.NavigationCompleted -= WebView_NavigationCompleted;
            webView.Dispose();
        }

        /// <summary>The page's request id, or 0 when the message has no numeric one.</summary>
        private static int TryReadRequestId(JsonElement root) =>
            root.ValueKind == JsonValueKind.Object
            && root.TryGetProperty("requestId", out JsonElement value)
            && value.ValueKind == JsonValueKind.Number
            && value.TryGetInt32(out int requestId)
                ? requestId
                : 0;

        /// <summary>
        /// value is 0 whenever false is returned. For example, a string "1.5" is rejected because
        /// only JSON numbers count.
        /// </summary>
        private static bool TryReadDouble(JsonElement element, string name, out double value)
        {
            value = 0;
            return element.ValueKind == JsonValueKind.Object
                && element.TryGetProperty(name, out JsonElement property)
                && property.ValueKind == JsonValueKind.Number
                && property.TryGetDouble(out value);
        }
    }
}
