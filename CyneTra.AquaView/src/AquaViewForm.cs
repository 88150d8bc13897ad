/*
 * Hosts a WebView2 browser control in a Windows Forms window and acts as the native side of a
 * flood viewer web page. It opens project folders or single flood, network and terrain sources,
 * keeps the loaded data in fields, and pushes it to the page by running JavaScript calls such as
 * window.loadFloodFrame. Messages from the page arrive through WebMessageReceived, are handed to a
 * work queue, parsed as JSON, classified by capability and routed to per-area handlers. Scripts
 * sent to the page go through ExecuteScriptSafeAsync, which drops them until initialization
 * finishes and again after close or a blocking process failure. Session state (mode, selected
 * folders, loaded paths, settings) lives in shared fields that the loaders set in a fixed order,
 * and project-mode settings are written back to a per-project state file, while failures go to the
 * crash reporter with a snapshot of that state.
 */
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AquaView;

internal sealed class AquaViewForm : Form
{
    /// <summary>
    /// Upper bound on distinct mesh cells plotted in one 2D graph; valid IDs beyond the first 20
    /// are dropped before the series are built.
    /// </summary>
    private const int StandaloneGraphMeshLimit = 20;
    /// <summary>
    /// Together with the next constant this defines the window of delivered frames the page keeps
    /// cached: frames from current-2 to current+6 survive EvictStandaloneFrameCacheAsync and all
    /// others are evicted. For current frame 10 that keeps frames 8 through 16.
    /// </summary>
    private const int StandaloneFrameEvictionBack = 2;
    private const int StandaloneFrameEvictionForward = 6;
    /// <summary>
    /// Environment variables gating the frame-artifact path. Each counts as enabled unless set to 0
    /// or false in any case, so an unset variable means enabled; see
    /// IsDisabledStandaloneFloodFrameArtifactFlagValue.
    /// </summary>
    private const string StandaloneFloodFrameArtifactsFlag = "AQUAVIEW_STANDALONE_FRAME_ARTIFACTS";
    private const string StandaloneFloodFrameArtifactsOnlyFlag = "AQUAVIEW_STANDALONE_FRAME_ARTIFACTS_ONLY";
    /// <summary>
    /// Camel-case options for payloads the page reads by camel-case names; several other
    /// serializations in this class use default options and either keep C# property casing or spell
    /// lower-case anonymous member names explicitly.
    /// </summary>
    private static readonly JsonSerializerOptions JsSerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };
    private readonly WebView2 _webView;
    private readonly StandaloneCrashReporter _standaloneCrashReporter;
    private readonly AquaViewStandaloneGraphCapability _standaloneGraphCapability;
    /// <summary>
    /// Network assets from the most recent import, keyed by asset ID ignoring case; rebuilt
    /// wholesale by SetStandaloneNetworkImport and served to the page on request.
    /// </summary>
    private readonly Dictionary<string, StandaloneNetworkAsset> _networkAssets = new(StringComparer.OrdinalIgnoreCase);
    private readonly StandaloneRecentItemsStore _recentItemsStore = new();
    /// <summary>
    /// Indices of frames already pushed to the page; used to tell the page which cached frames to
    /// drop when the view moves away from them or a new document loads.
    /// </summary>
    private readonly HashSet<int> _standaloneDeliveredFrameIndices = [];
    /// <summary>
    /// Incoming page messages are handed to this queue instead of being handled inline in the event
    /// handler.
    /// </summary>
    private readonly SerializedAsyncWorkQueue _hostMessageQueue = new();
    /// <summary>
    /// Currently loaded flood model; null before any flood data is loaded and after the session is
    /// reset or cleared. Frame values for graphs and pushes are read from it.
    /// </summary>
    private AquaViewStandaloneModel? _document;
    /// <summary>
    /// Encoded mesh geometry built once per flood load and reused for every frame push, so each
    /// frame push only encodes per-cell values.
    /// </summary>
    private StandaloneStaticMeshPayload? _standaloneStaticMeshPayload;
    /// <summary>
    /// Local tile server for the current tiles folder; replaced on every terrain status refresh and
    /// stopped on close or when terrain is cleared.
    /// </summary>
    private TerrainTileHttpServer? _terrainTileServer;
    private StandaloneGraphSettingsData _standaloneGraphSettings = StandaloneGraphSettingsData.CreateDefault();
    private AquaViewViewerSettings _viewerSettings = AquaViewViewerSettings.CreateDefault();
    /// <summary>
    /// Project selection: the folder the user picked, the resolved project folder, the resolved
    /// root and the scenario. All are set together by LoadStandaloneScenarioAsync and cleared
    /// together when a manual session begins or the project is closed.
    /// </summary>
    private string? _selectedFolderPath;
    private string? _selectedProjectFolder;
    private string? _selectedAquaViewRoot;
    private string? _selectedScenarioRoot;
    private string? _selectedScenarioName;
    /// <summary>
    /// Paths of the sources currently shown. _loadedNetworkPath stays null when the network came
    /// embedded in the flood file.
    /// </summary>
    private string? _loadedFloodPath;
    private string? _loadedNetworkPath;
    private string? _loadedTerrainPath;
    private string? _loadedTerrainTilesPath;
    /// <summary>
    /// Startup-screen draft: sources picked on the startup screen with their summaries, validated
    /// but not loaded until StartStartupManualSessionAsync runs.
    /// </summary>
    private string? _startupDraftFloodPath;
    private object? _startupDraftFloodSummary;
    private string? _startupDraftNetworkPath;
    private object? _startupDraftNetworkSummary;
    private string? _startupDraftTerrainPath;
    private object? _startupDraftTerrainSummary;
    /// <summary>
    /// Raw network overlay config JSON from the last import; when null or blank an empty asset list
    /// is sent instead.
    /// </summary>
    private string? _networkConfigJson;
    /// <summary>
    /// Project state returned by the session store on the last load or persist, handed back to it
    /// on the next persist.
    /// </summary>
    private AquaViewStandaloneProjectState? _standaloneProjectState;
    /// <summary>
    /// True only between successful WebView2 initialization and form close or a blocking process
    /// failure; ExecuteScriptSafeAsync drops scripts while false.
    /// </summary>
    private bool _webViewReady;
    /// <summary>
    /// Last startup-screen visibility, reused whenever SendStartupStateAsync is called without an
    /// explicit value.
    /// </summary>
    private bool _startupVisible = true;
    private StandaloneSessionMode _sessionMode = StandaloneSessionMode.None;

    public AquaViewForm(StandaloneCrashReporter standaloneCrashReporter)
    {
        // Required because every failure path in this form logs or reports through this reporter.
        ArgumentNullException.ThrowIfNull(standaloneCrashReporter);

        Text = "AquaView";
        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = new Size(1280, 820);
        Size = new Size(1600, 980);
        _standaloneCrashReporter = standaloneCrashReporter;

        // The icon is optional: when app.ico is absent next to the executable the default form
        // icon stays.
        var iconPath = Path.Combine(AppContext.BaseDirectory, "app.ico");
        if (File.Exists(iconPath))
        {
            Icon = new Icon(iconPath);
        }

        _webView = new WebView2
        {
            Dock = DockStyle.Fill
        };
        // The graph helper gets lambdas rather than values, so it always reads and writes the
        // current graph settings field and sees the latest loaded paths and scenario name when it
        // builds initial directories and export names. Its scripts go through the same guarded
        // ExecuteScriptSafeAsync as the form's.
        _standaloneGraphCapability = new AquaViewStandaloneGraphCapability(
            this,
            () => _standaloneGraphSettings,
            settings => _standaloneGraphSettings = settings,
            PersistStandaloneProjectState,
            GetStandaloneGraphSettingsPath,
            () => GetInitialDirectory(_loadedFloodPath, _selectedScenarioRoot, _selectedProjectFolder, _selectedFolderPath),
            () => AquaViewStandaloneGraphExport.BuildExportBaseName(_selectedScenarioName, _loadedFloodPath),
            script => ExecuteScriptSafeAsync(script),
            JsSerializerOptions);

        Controls.Add(_webView);
        // WebView2 initialization happens in the Load handler, after the control has been added to
        // the form here.
        Load += AquaViewForm_Load;
        FormClosed += AquaViewForm_FormClosed;
    }

    /// <summary>
    /// async void event handler: an exception from bootstrap would otherwise escape the handler, so
    /// it is caught and reported as a startup failure with an error popup.
    /// </summary>
    private async void AquaViewForm_Load(object? sender, EventArgs e)
    {
        try
        {
            var bootstrapResult = await AquaViewWebViewBootstrap.InitializeAsync(new AquaViewWebViewBootstrapOptions(
                _webView,
                "standalone",
                StandaloneWebViewBootstrap.GetUserDataFolder()));

            // Marked ready before navigation starts so the scripts sent from
            // WebView_NavigationCompleted are not dropped by ExecuteScriptSafeAsync.
            _webViewReady = true;

            // Handlers are attached before Source is set, so the message, failure and
            // navigation-completed events of the first page load all reach them.
            _webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            _webView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
            _webView.NavigationCompleted += WebView_NavigationCompleted;
            _webView.Source = bootstrapResult.AppUri;
        }
        catch (Exception ex)
        {
            ReportStandaloneException("host-startup", ex, "Failed to start AquaView.", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Stops the tile server, blocks any further scripts, detaches the WebView2 handlers and
    /// disposes the control.
    /// </summary>
    private void AquaViewForm_FormClosed(object? sender, FormClosedEventArgs e)
    {
        StopTerrainTileServer();
        _webViewReady = false;
        // CoreWebView2 is null when initialization never completed, in which case no handlers were
        // attached.
        if (_webView.CoreWebView2 is not null)
        {
            _webView.CoreWebView2.WebMessageReceived -= CoreWebView2_WebMessageReceived;
            _webView.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
            _webView.NavigationCompleted -= WebView_NavigationCompleted;
        }
        _webView.Dispose();
    }

    /// <summary>
    /// Runs after each navigation. On failure it reports the error status and stops; on success it
    /// pushes the full initial host state in order: host context, terrain and artifact
    /// capabilities, empty panel, network config, terrain status, graph and viewer settings, and
    /// finally the visible startup screen.
    /// </summary>
    private async void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        if (!e.IsSuccess)
        {
            ReportStandaloneIssue(
                "webview-navigation",
                $"WebView2 navigation failed: {e.WebErrorStatus}.",
                "AquaView web content failed to load.",
                contextJson: SerializeCrashContext(new
                {
                    e.NavigationId,
                    ErrorStatus = e.WebErrorStatus.ToString(),
                    Source = _webView.Source?.ToString(),
                }));
            return;
        }

        // Sets the context both as a window global and through setHostContext when the page
        // defines it.
        await ExecuteScriptSafeAsync("window.__AquaViewHostContext = 'standalone'; if (window.setHostContext) window.setHostContext('standalone');");
        await SendStandaloneTerrainCapabilityAsync();
        await SendStandaloneFloodFrameArtifactCapabilityAsync();
        await SendStandalonePanelStateAsync("none");
        await SendStandaloneNetworkConfigAsync();
        await SendStandaloneTerrainStatusAsync(false);
        await _standaloneGraphCapability.SendSettingsAsync();
        await SendViewerSettingsAsync();
        await SendStartupStateAsync(visible: true);
    }

    private void CoreWebView2_ProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
    {
        // The process description is used when present, else the failure kind names the problem.
        var message = string.IsNullOrWhiteSpace(e.ProcessDescription)
            ? $"WebView2 process failed: {e.ProcessFailedKind}."
            : $"WebView2 process failed: {e.ProcessDescription}.";

        var contextJson = SerializeCrashContext(new
        {
            e.ProcessDescription,
            ProcessFailedKind = e.ProcessFailedKind.ToString(),
            Reason = e.Reason.ToString(),
            ExitCode = e.ExitCode,
            FrameInfosCount = e.FrameInfosForFailedProcess?.Count ?? 0,
        });

        var details = $"Kind={e.ProcessFailedKind}; Reason={e.Reason}; ExitCode={e.ExitCode}";
        // Only browser or renderer exits show a blocking popup and stop further scripts; any other
        // failure kind is only appended to the log.
        if (ShouldShowBlockingWebViewProcessFailure(e.ProcessFailedKind))
        {
            _webViewReady = false;
            ReportStandaloneIssue(
                "webview-process",
                message,
                "AquaView web content process failed.",
                details,
                contextJson: contextJson);
        }
        else
        {
            _standaloneCrashReporter.AppendLog(CreateStandaloneCrashRecord("webview-process", message, details, contextJson));
        }
    }

    /// <summary>
    /// Returns true for exactly two kinds, BrowserProcessExited and RenderProcessExited, and false
    /// for every other kind.
    /// </summary>
    private static bool ShouldShowBlockingWebViewProcessFailure(CoreWebView2ProcessFailedKind processFailedKind)
        => processFailedKind switch
        {
            CoreWebView2ProcessFailedKind.BrowserProcessExited => true,
            CoreWebView2ProcessFailedKind.RenderProcessExited => true,
            _ => false,
        };

    /// <summary>
    /// Copies the message text out of the event args and queues its handling; Capture returning
    /// null means there is nothing to handle. As an async void handler it catches everything and
    /// reports with host message type unknown.
    /// </summary>
    private async void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            var queuedMessage = QueuedWebViewMessage.Capture(e.TryGetWebMessageAsString);
            if (queuedMessage is null)
            {
                return;
            }

            await _hostMessageQueue.Enqueue(() => HandleWebMessageReceivedAsync(queuedMessage));
        }
        catch (Exception ex)
        {
            ReportStandaloneException("host-message", ex, "AquaView host message failed.", hostMessageType: "unknown");
        }
    }

    /// <summary>
    /// Parses the raw JSON, reads the message type and dispatches it; a missing or blank type is
    /// ignored. Any exception from parsing or from the handler, including those thrown by the
    /// Require helpers on malformed input, is reported with the type and the full raw JSON as
    /// context.
    /// </summary>
    private async Task HandleWebMessageReceivedAsync(QueuedWebViewMessage queuedMessage)
    {
        string? messageType = null;
        var rawMessageJson = queuedMessage.Json;
        try
        {
            using var message = JsonDocument.Parse(rawMessageJson);
            var root = message.RootElement;
            messageType = AquaViewHostCommandContract.GetMessageType(root);
            if (string.IsNullOrWhiteSpace(messageType))
            {
                return;
            }

            await HandleStandaloneCommandByCapabilityAsync(messageType, root);
        }
        catch (Exception ex)
        {
            ReportStandaloneException(
                "host-webmessage",
                ex,
                "AquaView host message failed.",
                hostMessageType: messageType,
                contextJson: SerializeCrashContext(new
                {
                    HostMessageType = messageType,
                    RawMessageJson = rawMessageJson,
                }));
        }
    }

    /// <summary>
    /// Routes by the capability the classifier assigns to the type. A capability without a case
    /// here does nothing, and within Diagnostics only reportStandaloneError acts.
    /// </summary>
    private async Task HandleStandaloneCommandByCapabilityAsync(string messageType, JsonElement root)
    {
        switch (AquaViewHostCommandClassifier.Classify(messageType))
        {
            case AquaViewHostCommandCapability.ProjectSession:
                await HandleStandaloneProjectSessionCommandAsync(messageType, root);
                break;
            case AquaViewHostCommandCapability.ViewerSettings:
                await SaveViewerSettingsAsync(root);
                break;
            case AquaViewHostCommandCapability.Frame:
                await HandleStandaloneFrameCommandAsync(root);
                break;
            case AquaViewHostCommandCapability.NetworkAssets:
                await SendStandaloneNetworkAssetsAsync(root);
                break;
            case AquaViewHostCommandCapability.Terrain:
                await HandleStandaloneTerrainCommandAsync(messageType);
                break;
            case AquaViewHostCommandCapability.Graph:
                await HandleStandaloneGraphCommandAsync(messageType, root);
                break;
            case AquaViewHostCommandCapability.Diagnostics:
                if (messageType == "reportStandaloneError")
                {
                    ReportStandaloneViewerError(root);
                }
                break;
        }
    }

    /// <summary>
    /// Startup variants come from the startup screen and keep it in front on failure, standalone
    /// variants come from the data panel and can keep that panel open; unknown types are ignored.
    /// </summary>
    private async Task HandleStandaloneProjectSessionCommandAsync(string messageType, JsonElement root)
    {
        switch (messageType)
        {
            case "openStartupProjectFolder":
                await SelectStandaloneProjectFolderAsync("openStartupProjectFolder");
                break;
            case "openStartupRecent":
                await OpenStartupRecentFromMessageAsync(root);
                break;
            case "openStandaloneRecent":
                await OpenStandaloneRecentFromMessageAsync(root);
                break;
            case "removeStartupRecent":
                await RemoveStartupRecentFromMessageAsync(root);
                break;
            case "removeStandaloneRecent":
                await RemoveStandaloneRecentFromMessageAsync(root);
                break;
            case "enterStartupManualMode":
                await SendStartupStateAsync(visible: true);
                break;
            case "selectStartupFloodData":
                await SelectStartupFloodDataAsync();
                break;
            case "selectStartupNetworkData":
                await SelectStartupNetworkDataAsync();
                break;
            case "selectStartupTerrainData":
                await SelectStartupTerrainDataAsync();
                break;
            case "startStartupManualSession":
                await StartStartupManualSessionAsync();
                break;
            case "loadStandaloneFloodData":
                await LoadStandaloneFloodDataFromMessageAsync(root);
                break;
            case "loadStandaloneNetworkData":
                await LoadStandaloneNetworkDataFromMessageAsync(root);
                break;
            case "loadStandaloneTerrainData":
                await LoadStandaloneTerrainDataFromMessageAsync(root);
                break;
            case "selectStandaloneData":
                // Same folder picker as the startup command, but the data panel stays open
                // afterwards.
                await SelectStandaloneProjectFolderAsync("selectStandaloneData", keepDataPanelVisible: true);
                break;
            case "selectStandaloneFloodData":
                await SelectStandaloneFloodDataAsync();
                break;
            case "selectStandaloneNetworkData":
                await SelectStandaloneNetworkDataAsync();
                break;
            case "selectStandaloneTerrainData":
                await SelectStandaloneTerrainDataAsync();
                break;
            case "closeStandaloneProject":
                await CloseStandaloneProjectAsync();
                break;
        }
    }

    /// <summary>
    /// Frames are only sent when an index could be read from the message; otherwise the message is
    /// ignored.
    /// </summary>
    private async Task HandleStandaloneFrameCommandAsync(JsonElement root)
    {
        var frameIndex = AquaViewHostCommandContract.TryGetFrameIndex(root, false);
        if (frameIndex.HasValue)
        {
            await SendFrameAsync(frameIndex.Value);
        }
    }

    private async Task HandleStandaloneTerrainCommandAsync(string messageType)
    {
        switch (messageType)
        {
            case "requestTerrainGeneration":
                await SendStandaloneTerrainStatusAsync(promptWhenMissing: true);
                break;
            case "clearTerrainCache":
                await ClearStandaloneTerrainSelectionAsync();
                break;
        }
    }

    private async Task HandleStandaloneGraphCommandAsync(string messageType, JsonElement root)
    {
        switch (messageType)
        {
            case "open2DGraph":
                await OpenStandalone2DGraphAsync(root);
                break;
            case "requestStandaloneGraphSettings":
                await _standaloneGraphCapability.SendSettingsAsync();
                break;
            case "saveStandaloneGraphSettings":
                await _standaloneGraphCapability.SaveSettingsAsync(root);
                break;
            case "exportStandaloneGraphCsv":
                await _standaloneGraphCapability.ExportCsvAsync(root);
                break;
            case "exportStandaloneGraphPng":
                await _standaloneGraphCapability.ExportPngAsync(root);
                break;
        }
    }

    /// <summary>
    /// Opened from the startup screen: a failed open leaves the startup screen visible.
    /// </summary>
    private async Task OpenStartupRecentFromMessageAsync(JsonElement root)
    {
        var id = AquaViewHostCommandContract.RequireRecentItemId(root);
        await OpenRecentItemAsync(id, startupVisibleOnFailure: true);
    }

    /// <summary>
    /// Opened from the data panel: a failed open hides the startup screen, and success keeps the
    /// data panel open.
    /// </summary>
    private async Task OpenStandaloneRecentFromMessageAsync(JsonElement root)
    {
        var id = AquaViewHostCommandContract.RequireRecentItemId(root);
        await OpenRecentItemAsync(id, startupVisibleOnFailure: false, keepDataPanelVisible: true);
    }

    /// <summary>
    /// Removal from the startup screen forces it visible; the standalone variant below keeps the
    /// current visibility.
    /// </summary>
    private async Task RemoveStartupRecentFromMessageAsync(JsonElement root)
    {
        var id = AquaViewHostCommandContract.RequireRecentItemId(root);
        _recentItemsStore.Remove(id);
        await SendStartupStateAsync(visible: true);
    }

    private async Task RemoveStandaloneRecentFromMessageAsync(JsonElement root)
    {
        var id = AquaViewHostCommandContract.RequireRecentItemId(root);
        _recentItemsStore.Remove(id);
        await SendStartupStateAsync();
    }

    /// <summary>
    /// RequirePath takes a label for the source kind; the loader then throws if the file does not
    /// exist.
    /// </summary>
    private async Task LoadStandaloneFloodDataFromMessageAsync(JsonElement root)
    {
        var path = AquaViewHostCommandContract.RequirePath(root, "Flood data");
        await LoadStandaloneFloodDataAsync(path);
    }

    private async Task LoadStandaloneNetworkDataFromMessageAsync(JsonElement root)
    {
        var path = AquaViewHostCommandContract.RequirePath(root, "Network data");
        await LoadStandaloneNetworkDataAsync(path);
    }

    private async Task LoadStandaloneTerrainDataFromMessageAsync(JsonElement root)
    {
        var path = AquaViewHostCommandContract.RequirePath(root, "Terrain data");
        await LoadStandaloneTerrainDataAsync(path);
    }

    /// <summary>
    /// Starts the dialog in the current selection, then the project and scenario roots, then the
    /// loaded source paths, whichever exists first. Cancel or an empty selection returns quietly;
    /// any failure while opening is reported as a warning with the chosen and initial paths as
    /// context.
    /// </summary>
    private async Task SelectStandaloneProjectFolderAsync(string hostMessageType, bool keepDataPanelVisible = false)
    {
        var initialDirectory = GetInitialDirectory(_selectedFolderPath, _selectedProjectFolder, _selectedAquaViewRoot, _selectedScenarioRoot, _loadedFloodPath, _loadedNetworkPath, _loadedTerrainPath);
        string? selectedPath = null;
        using var dialog = new FolderBrowserDialog
        {
            Description = "Select an AquaTwin project folder or the AquaView folder.",
            SelectedPath = initialDirectory,
            ShowNewFolderButton = false
        };

        try
        {
            Debug.WriteLine($"[AquaView Standalone] Selecting project folder command={hostMessageType}, keepDataPanelVisible={keepDataPanelVisible}, initialDirectory={initialDirectory}");
            if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                Debug.WriteLine($"[AquaView Standalone] Project folder selection canceled command={hostMessageType}");
                return;
            }

            selectedPath = dialog.SelectedPath;
            Debug.WriteLine($"[AquaView Standalone] Project folder selected command={hostMessageType}, path={selectedPath}");
            await OpenStandaloneFolderAsync(selectedPath, keepDataPanelVisible);
            Debug.WriteLine($"[AquaView Standalone] Project folder opened command={hostMessageType}, path={selectedPath}");
        }
        catch (Exception ex)
        {
            ReportStandaloneException(
                "standalone-open-folder",
                ex,
                "Selected project folder could not be opened.",
                MessageBoxIcon.Warning,
                hostMessageType,
                SerializeCrashContext(new
                {
                    HostMessageType = hostMessageType,
                    SelectedPath = selectedPath,
                    InitialDirectory = initialDirectory,
                    KeepDataPanelVisible = keepDataPanelVisible,
                }));
        }
    }

    /// <summary>
    /// Passes no preferred scenario, so the one saved in the project state file is tried first.
    /// </summary>
    private async Task OpenStandaloneFolderAsync(string selectedFolder, bool keepDataPanelVisible = false)
    {
        await OpenStandaloneFolderAsync(selectedFolder, preferredScenarioName: null, keepDataPanelVisible);
    }

    /// <summary>
    /// Opens a project: resolves the root and its scenarios, picks a scenario, loads it, records it
    /// in the recent list, hides the startup screen and sets the panel. A loading overlay shows the
    /// whole time and the finally block returns it to idle, including when scenario selection is
    /// cancelled or loading throws.
    /// </summary>
    private async Task OpenStandaloneFolderAsync(string selectedFolder, string? preferredScenarioName, bool keepDataPanelVisible = false)
    {
        await SetViewerLoadingStateAsync("startup", "Opening AquaView project...");
        try
        {
            // Any startup draft is discarded before resolving, even if the folder then turns out
            // to be invalid.
            ClearStartupManualDraft();
            if (!AquaViewProjectPaths.TryResolveAquaViewRoot(selectedFolder, out var aquaViewRoot, out var projectFolder))
            {
                throw new InvalidOperationException("Selected folder is neither an AquaTwin project with AquaView data nor an AquaView folder.");
            }

            var scenarioPaths = AquaViewProjectPaths.GetScenarioDirectories(aquaViewRoot);
            if (scenarioPaths.Count == 0)
            {
                throw new InvalidOperationException("The selected folder does not contain any AquaView scenarios.");
            }

            // An explicit scenario from a recent item wins; otherwise the last opened scenario
            // saved in the project state file is tried.
            preferredScenarioName ??= AquaViewStandaloneProjectState.ReadData(
                AquaViewProjectPaths.GetStandaloneProjectStatePath(aquaViewRoot))?.LastOpenedScenario;

            var scenarioRoot = TryResolvePreferredScenarioRoot(scenarioPaths, preferredScenarioName);
            // No preferred scenario or no folder matching it: a single scenario is used directly,
            // several ask the user to choose.
            if (string.IsNullOrWhiteSpace(scenarioRoot))
            {
                scenarioRoot = scenarioPaths.Count == 1
                    ? scenarioPaths[0]
                    : SelectStandaloneScenarioPath(scenarioPaths);
            }

            // The user cancelled the scenario dialog; nothing has been loaded yet, so the previous
            // session stays.
            if (string.IsNullOrWhiteSpace(scenarioRoot))
            {
                return;
            }

            await LoadStandaloneScenarioAsync(selectedFolder, projectFolder, aquaViewRoot, scenarioRoot);
            // The recent entry uses the scenario name set while loading, which may come from the
            // manifest, falling back to the scenario folder name.
            _recentItemsStore.AddOrUpdateProjectFolderRecent(
                selectedFolder,
                aquaViewRoot,
                _selectedScenarioName ?? Path.GetFileName(scenarioRoot),
                AquaViewStandaloneStartupPayloadBuilder.BuildProjectRecentLabel(selectedFolder, _selectedScenarioName ?? Path.GetFileName(scenarioRoot)));
            await SendStartupStateAsync(visible: false);
            await SendStandalonePanelStateAsync(ResolveStandalonePanelStateAfterWorkspaceNavigation(keepDataPanelVisible));
        }
        finally
        {
            await SetViewerLoadingStateAsync("idle", string.Empty);
        }
    }

    /// <summary>
    /// Returns null when the dialog closes without OK.
    /// </summary>
    private string? SelectStandaloneScenarioPath(IReadOnlyList<string> scenarioPaths)
    {
        using var selectionForm = new StandaloneScenarioSelectionForm(scenarioPaths);
        return selectionForm.ShowDialog(this) == DialogResult.OK
            ? selectionForm.SelectedScenarioPath
            : null;
    }

    /// <summary>
    /// Compares folder names with the normalized preferred name, ignoring case, and takes the first
    /// match. Returns null for a blank name or no match, letting the caller fall back to selection.
    /// </summary>
    private static string? TryResolvePreferredScenarioRoot(IReadOnlyList<string> scenarioPaths, string? preferredScenarioName)
    {
        if (string.IsNullOrWhiteSpace(preferredScenarioName))
        {
            return null;
        }

        var normalizedScenario = AquaViewProjectPaths.NormalizeScenarioName(preferredScenarioName);
        return scenarioPaths.FirstOrDefault(path => string.Equals(Path.GetFileName(path), normalizedScenario, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Switches to a manual session before the dialog opens, so cancelling still leaves the project
    /// selection cleared while loaded sources stay. The dialog pre-fills the current flood file
    /// name and starts in the folder of the first loaded source whose folder exists.
    /// </summary>
    private async Task SelectStandaloneFloodDataAsync()
    {
        await BeginManualSessionAsync();

        using var dialog = new OpenFileDialog
        {
            Title = "Select AquaView Flood Data JSON",
            Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
            FileName = string.IsNullOrWhiteSpace(_loadedFloodPath) ? string.Empty : Path.GetFileName(_loadedFloodPath),
            InitialDirectory = GetInitialDirectory(_loadedFloodPath, _loadedNetworkPath, _loadedTerrainPath),
        };

        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.FileName))
        {
            return;
        }

        await LoadStandaloneFloodDataAsync(dialog.FileName);
    }

    private async Task SelectStandaloneNetworkDataAsync()
    {
        await BeginManualSessionAsync();

        using var dialog = new OpenFileDialog
        {
            Title = "Select AquaView Network Data JSON",
            Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
            FileName = string.IsNullOrWhiteSpace(_loadedNetworkPath) ? string.Empty : Path.GetFileName(_loadedNetworkPath),
            InitialDirectory = GetInitialDirectory(_loadedNetworkPath, _loadedFloodPath, _loadedTerrainPath),
        };

        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.FileName))
        {
            return;
        }

        await LoadStandaloneNetworkDataAsync(dialog.FileName);
    }

    /// <summary>
    /// Terrain is chosen as a folder; the loader resolves the terrain root and tiles folder from
    /// it.
    /// </summary>
    private async Task SelectStandaloneTerrainDataAsync()
    {
        await BeginManualSessionAsync();

        using var dialog = new FolderBrowserDialog
        {
            Description = "Select the terrain cache folder containing tiles/{z}/{x}/{y}.png",
            SelectedPath = GetInitialDirectory(_loadedTerrainPath, _loadedFloodPath, _loadedNetworkPath),
            ShowNewFolderButton = false,
        };

        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.SelectedPath))
        {
            return;
        }

        await LoadStandaloneTerrainDataAsync(dialog.SelectedPath);
    }

    /// <summary>
    /// Startup-screen picks only validate and summarize a source for the draft; nothing is loaded
    /// into the session. The flood file is fully deserialized and checked by
    /// ReadStandaloneFloodModelAsync, so an invalid file throws before the draft changes.
    /// </summary>
    private async Task SelectStartupFloodDataAsync()
    {
        using var dialog = new OpenFileDialog
        {
            Title = "Select AquaView Flood Data JSON",
            Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
            FileName = string.IsNullOrWhiteSpace(_startupDraftFloodPath) ? string.Empty : Path.GetFileName(_startupDraftFloodPath),
            InitialDirectory = GetInitialDirectory(_startupDraftFloodPath, _loadedFloodPath, _startupDraftNetworkPath, _loadedNetworkPath, _startupDraftTerrainPath, _loadedTerrainPath),
        };

        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.FileName))
        {
            return;
        }

        await SetViewerLoadingStateAsync("startup", "Loading flood data...");
        try
        {
            var model = await ReadStandaloneFloodModelAsync(dialog.FileName);
            // The draft changes only after the read succeeded; on failure the previous draft stays
            // and the exception reaches the message handler's report.
            _startupDraftFloodPath = dialog.FileName;
            _startupDraftFloodSummary = AquaViewStandaloneStartupPayloadBuilder.BuildFloodSourceSummary(model);
            await SendStartupStateAsync(visible: true);
        }
        finally
        {
            await SetViewerLoadingStateAsync("idle", string.Empty);
        }
    }

    private async Task SelectStartupNetworkDataAsync()
    {
        using var dialog = new OpenFileDialog
        {
            Title = "Select AquaView Network Data JSON",
            Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
            FileName = string.IsNullOrWhiteSpace(_startupDraftNetworkPath) ? string.Empty : Path.GetFileName(_startupDraftNetworkPath),
            InitialDirectory = GetInitialDirectory(_startupDraftNetworkPath, _loadedNetworkPath, _startupDraftFloodPath, _loadedFloodPath, _startupDraftTerrainPath, _loadedTerrainPath),
        };

        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.FileName))
        {
            return;
        }

        await SetViewerLoadingStateAsync("startup", "Loading network data...");
        try
        {
            var json = await File.ReadAllTextAsync(dialog.FileName);
            // Parsing validates the network JSON and yields its summary; the parsed assets are not
            // kept.
            var parsed = AquaViewStandaloneNetworkImportStore.ParseJson(
                json,
                Path.GetFileNameWithoutExtension(dialog.FileName));
            _startupDraftNetworkPath = dialog.FileName;
            _startupDraftNetworkSummary = AquaViewStandaloneNetworkImportStore.BuildSourceSummary(parsed);
            await SendStartupStateAsync(visible: true);
        }
        finally
        {
            await SetViewerLoadingStateAsync("idle", string.Empty);
        }
    }

    private async Task SelectStartupTerrainDataAsync()
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Select the terrain cache folder containing tiles/{z}/{x}/{y}.png",
            SelectedPath = GetInitialDirectory(_startupDraftTerrainPath, _loadedTerrainPath, _startupDraftFloodPath, _loadedFloodPath, _startupDraftNetworkPath, _loadedNetworkPath),
            ShowNewFolderButton = false,
        };

        if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.SelectedPath))
        {
            return;
        }

        await SetViewerLoadingStateAsync("startup", "Loading terrain data...");
        try
        {
            // The draft stores the resolved terrain root, which can differ from the folder the
            // user picked.
            var terrainDescriptor = AquaViewStandaloneTerrainStore.ResolveFromPath(dialog.SelectedPath);
            _startupDraftTerrainPath = terrainDescriptor.TerrainRootPath;
            _startupDraftTerrainSummary = AquaViewStandaloneTerrainStore.BuildSourceSummary(terrainDescriptor);
            await SendStartupStateAsync(visible: true);
        }
        finally
        {
            await SetViewerLoadingStateAsync("idle", string.Empty);
        }
    }

    /// <summary>
    /// Turns the startup draft into a session. Flood data is required: without a draft flood path
    /// the startup state is only re-sent.
    /// </summary>
    private async Task StartStartupManualSessionAsync()
    {
        if (string.IsNullOrWhiteSpace(_startupDraftFloodPath))
        {
            await SendStartupStateAsync(visible: true);
            return;
        }

        await SetViewerLoadingStateAsync("startup", "Loading manual session...");
        try
        {
            // Draft paths are copied to locals, and the draft is cleared only after every load
            // succeeded, so a failed load leaves the draft on the startup screen for another try.
            var draftFloodPath = _startupDraftFloodPath;
            var draftNetworkPath = _startupDraftNetworkPath;
            var draftTerrainPath = _startupDraftTerrainPath;

            await BeginManualSessionAsync(clearLoadedSources: true);
            // The flood file may supply an embedded network only when no separate network file was
            // picked; otherwise the picked file is loaded next.
            await LoadStandaloneFloodDataAsync(draftFloodPath, manageViewerLoading: false, allowEmbeddedNetwork: string.IsNullOrWhiteSpace(draftNetworkPath));

            if (!string.IsNullOrWhiteSpace(draftNetworkPath))
            {
                await LoadStandaloneNetworkDataAsync(draftNetworkPath, manageViewerLoading: false);
            }

            if (!string.IsNullOrWhiteSpace(draftTerrainPath))
            {
                await LoadStandaloneTerrainDataAsync(draftTerrainPath, manageViewerLoading: false);
            }

            ClearStartupManualDraft();
            await SendStartupStateAsync(visible: false);
            await SendStandalonePanelStateAsync("none");
        }
        finally
        {
            await SetViewerLoadingStateAsync("idle", string.Empty);
        }
    }

    /// <summary>
    /// Returns the first usable candidate: an existing directory as is, otherwise the folder of a
    /// path whose folder exists; blank candidates are skipped. With candidates null then
    /// runs\a.json and an existing runs folder, the result is runs. Falls back to the user's
    /// Documents folder when nothing matches.
    /// </summary>
    private static string GetInitialDirectory(params string?[] candidates)
    {
        foreach (var candidate in candidates)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                continue;
            }

            if (Directory.Exists(candidate))
            {
                return candidate;
            }

            var parent = Path.GetDirectoryName(candidate);
            if (!string.IsNullOrWhiteSpace(parent) && Directory.Exists(parent))
            {
                return parent;
            }
        }

        return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }

    /// <summary>
    /// Looks the ID up among the store's valid items, ignoring case. A missing item is removed and
    /// a message box shown; an item that fails to open is also removed and the exception reported.
    /// In both cases the startup visibility is set from startupVisibleOnFailure before the popup
    /// appears.
    /// </summary>
    private async Task OpenRecentItemAsync(string id, bool startupVisibleOnFailure = true, bool keepDataPanelVisible = false)
    {
        var item = _recentItemsStore.LoadValidItems().FirstOrDefault(entry => string.Equals(entry.Id, id, StringComparison.OrdinalIgnoreCase));
        if (item is null)
        {
            _recentItemsStore.Remove(id);
            await SendStartupStateAsync(visible: startupVisibleOnFailure);
            MessageBox.Show("That recent item is no longer available.", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        try
        {
            // Project entries reopen the folder with their saved scenario as the preferred one;
            // other entries rebuild a manual session from stored source paths.
            if (item.EntryType == StandaloneRecentEntryType.ProjectFolder)
            {
                await OpenStandaloneFolderAsync(item.SelectedFolderPath, item.ScenarioName, keepDataPanelVisible);
            }
            else
            {
                await RestoreManualRecentAsync(item);
                await SendStartupStateAsync(visible: false);
                await SendStandalonePanelStateAsync(ResolveStandalonePanelStateAfterWorkspaceNavigation(keepDataPanelVisible));
            }
        }
        catch (Exception ex)
        {
            _recentItemsStore.Remove(id);
            await SendStartupStateAsync(visible: startupVisibleOnFailure);
            ReportStandaloneException(
                "host-open-recent",
                ex,
                "That recent item could not be opened and was removed.",
                MessageBoxIcon.Warning,
                contextJson: SerializeCrashContext(new
                {
                    Id = id,
                    item.EntryType,
                }));
        }
    }

    /// <summary>
    /// data keeps the data panel open, none closes panels.
    /// </summary>
    private static string ResolveStandalonePanelStateAfterWorkspaceNavigation(bool keepDataPanelVisible)
        => keepDataPanelVisible ? "data" : "none";

    /// <summary>
    /// Turns a page-side error report into a log entry and popup, defaulting the source to
    /// viewer-js and the message to a generic text when missing; the stack becomes details and the
    /// context property is kept as raw JSON.
    /// </summary>
    private void ReportStandaloneViewerError(JsonElement root)
    {
        var source = AquaViewHostCommandContract.TryGetString(root, "source");
        var sourceLabel = string.IsNullOrWhiteSpace(source) ? "viewer-js" : source;

        var viewerMessage = AquaViewHostCommandContract.TryGetString(root, "message");
        var message = string.IsNullOrWhiteSpace(viewerMessage) ? "Standalone viewer error" : viewerMessage;

        var stack = AquaViewHostCommandContract.TryGetString(root, "stack");
        var contextJson = AquaViewHostCommandContract.TryGetRawPropertyText(root, "context");

        ReportStandaloneIssue(
            sourceLabel,
            message,
            "AquaView viewer error.",
            stack,
            hostMessageType: "reportStandaloneError",
            contextJson: contextJson);
    }

    /// <summary>
    /// Logs the exception with its full ToString as details and shows a popup with the heading and
    /// the exception message.
    /// </summary>
    private void ReportStandaloneException(
        string source,
        Exception ex,
        string popupHeading,
        MessageBoxIcon popupIcon = MessageBoxIcon.Error,
        string? hostMessageType = null,
        string? contextJson = null)
    {
        _standaloneCrashReporter.Report(
            CreateStandaloneCrashRecord(source, ex.Message, ex.ToString(), contextJson, hostMessageType),
            this,
            BuildCrashPopupMessage(popupHeading, ex.Message),
            "AquaView",
            popupIcon);
    }

    private void ReportStandaloneIssue(
        string source,
        string message,
        string popupHeading,
        string? details = null,
        MessageBoxIcon popupIcon = MessageBoxIcon.Error,
        string? hostMessageType = null,
        string? contextJson = null)
    {
        _standaloneCrashReporter.Report(
            CreateStandaloneCrashRecord(source, message, details, contextJson, hostMessageType),
            this,
            BuildCrashPopupMessage(popupHeading, message),
            "AquaView",
            popupIcon);
    }

    /// <summary>
    /// Snapshots the current session mode, selection and loaded paths into the record, so each log
    /// entry shows what was open when the failure happened.
    /// </summary>
    private StandaloneCrashRecord CreateStandaloneCrashRecord(
        string source,
        string message,
        string? details = null,
        string? contextJson = null,
        string? hostMessageType = null)
    {
        return new StandaloneCrashRecord
        {
            Source = source,
            Message = message,
            Details = details,
            ContextJson = contextJson,
            HostMessageType = hostMessageType,
            SessionMode = _sessionMode.ToString(),
            SelectedFolderPath = _selectedFolderPath,
            ProjectFolderPath = _selectedProjectFolder,
            AquaViewRootPath = _selectedAquaViewRoot,
            ScenarioRootPath = _selectedScenarioRoot,
            ScenarioName = _selectedScenarioName,
            FloodPath = _loadedFloodPath,
            NetworkPath = _loadedNetworkPath,
            TerrainPath = _loadedTerrainPath,
        };
    }

    /// <summary>
    /// Example: heading Could not open terrain data. with an empty detail yields the heading, a
    /// blank line, See the standalone log for details., a blank line and Log: followed by the log
    /// path.
    /// </summary>
    private string BuildCrashPopupMessage(string heading, string detail)
    {
        var normalizedDetail = string.IsNullOrWhiteSpace(detail) ? "See the standalone log for details." : detail;
        return $"{heading}\n\n{normalizedDetail}\n\nLog: {_standaloneCrashReporter.LogPath}";
    }

    /// <summary>
    /// A null context stays null so records without context carry no JSON.
    /// </summary>
    private static string? SerializeCrashContext(object? context)
    {
        if (context is null)
        {
            return null;
        }

        return JsonSerializer.Serialize(context, JsSerializerOptions);
    }

    /// <summary>
    /// Rebuilds a manual session from a recent entry. The flood file must still exist or a
    /// FileNotFoundException is thrown before anything changes, which makes the caller drop the
    /// entry; missing network or terrain paths are skipped without error. The entry's display label
    /// becomes the window title.
    /// </summary>
    private async Task RestoreManualRecentAsync(StandaloneRecentItem item)
    {
        if (string.IsNullOrWhiteSpace(item.FloodPath) || !File.Exists(item.FloodPath))
        {
            throw new FileNotFoundException("Manual-session flood data file was not found.", item.FloodPath);
        }

        await BeginManualSessionAsync(clearLoadedSources: true);
        await LoadStandaloneFloodDataAsync(item.FloodPath, manageViewerLoading: false, titleOverride: item.DisplayLabel);

        if (!string.IsNullOrWhiteSpace(item.NetworkPath) && File.Exists(item.NetworkPath))
        {
            await LoadStandaloneNetworkDataAsync(item.NetworkPath, manageViewerLoading: false);
        }

        if (!string.IsNullOrWhiteSpace(item.TerrainPath) && Directory.Exists(item.TerrainPath))
        {
            await LoadStandaloneTerrainDataAsync(item.TerrainPath, manageViewerLoading: false);
        }
    }

    /// <summary>
    /// Loads one scenario. The manifest, file paths and flood file are all checked before any field
    /// changes, so those failures leave the previous session intact. Then the selection fields are
    /// set, settings loaded for the scenario, old network and terrain cleared, source info sent,
    /// and finally flood, network and terrain loaded.
    /// </summary>
    private async Task LoadStandaloneScenarioAsync(string selectedFolder, string projectFolder, string aquaViewRoot, string scenarioRoot)
    {
        var manifestPath = AquaViewProjectPaths.GetScenarioManifestPathFromScenarioRoot(scenarioRoot);
        var manifest = AquaViewScenarioManifest.ReadData(manifestPath)
            ?? throw new InvalidOperationException($"Scenario manifest was not found or could not be read: {manifestPath}");

        // The scenario name comes from the manifest when set, else from the scenario folder name,
        // and is normalized either way.
        var scenarioName = AquaViewProjectPaths.NormalizeScenarioName(
            string.IsNullOrWhiteSpace(manifest.ScenarioName)
                ? Path.GetFileName(scenarioRoot)
                : manifest.ScenarioName);
        // Manifest entries override the default file names flood-data.json and network.json.
        var floodPath = ResolveScenarioFilePath(scenarioRoot, manifest.FloodDataFile, "flood-data.json");
        var networkPath = ResolveScenarioFilePath(scenarioRoot, manifest.NetworkFile, "network.json");
        var terrainDescriptor = AquaViewStandaloneTerrainStore.ResolveFromScenario(
            scenarioRoot,
            manifest.Terrain?.RootPath,
            manifest.Terrain?.TilesPath);

        if (!File.Exists(floodPath))
        {
            throw new FileNotFoundException("Scenario flood data file was not found.", floodPath);
        }

        _selectedFolderPath = Path.GetFullPath(selectedFolder);
        _selectedProjectFolder = Path.GetFullPath(projectFolder);
        _selectedAquaViewRoot = Path.GetFullPath(aquaViewRoot);
        _selectedScenarioRoot = Path.GetFullPath(scenarioRoot);
        _selectedScenarioName = scenarioName;
        // Project mode and scenario name must be set before the settings loaders, since
        // LoadStandaloneProjectScenarioState returns null outside project mode or without a name.
        _sessionMode = StandaloneSessionMode.Project;
        LoadStandaloneGraphSettings();
        LoadViewerSettings();
        // Persisted here so the project state records this scenario and its settings as soon as it
        // is selected, and again at the end once the sources are loaded.
        PersistStandaloneProjectState();
        // Drops the previous session's network and terrain before the new flood loads, so a
        // scenario without these sources shows none.
        ClearStandaloneNetworkImport(clearLoadedPath: true);
        await SendStandaloneSourceInfoAsync("network", string.Empty);
        await SendStandaloneNetworkConfigAsync();

        StopTerrainTileServer();
        _loadedTerrainPath = null;
        _loadedTerrainTilesPath = null;
        await SendStandaloneSourceInfoAsync("terrain", string.Empty);

        await SendStandaloneSourceInfoAsync(
            "project",
            _selectedFolderPath,
            AquaViewStandaloneStartupPayloadBuilder.BuildProjectSourceSummary(_selectedFolderPath, _selectedProjectFolder, _selectedAquaViewRoot));
        await SendStandaloneSourceInfoAsync(
            "scenario",
            scenarioName,
            AquaViewStandaloneStartupPayloadBuilder.BuildScenarioSourceSummary(_selectedScenarioRoot, manifest));
        await SendViewerSettingsAsync();

        // Embedded networks are not used for scenarios; the network comes only from the scenario's
        // network file.
        await LoadStandaloneFloodDataAsync(floodPath, manageViewerLoading: false, allowEmbeddedNetwork: false, titleOverride: scenarioName);
        if (File.Exists(networkPath))
        {
            await LoadStandaloneNetworkDataAsync(networkPath, manageViewerLoading: false);
        }
        else
        {
            ClearStandaloneNetworkImport(clearLoadedPath: true);
            await SendStandaloneSourceInfoAsync("network", string.Empty);
            await SendStandaloneNetworkConfigAsync();
        }

        // Terrain is loaded only when both the terrain root and its tiles folder exist; otherwise
        // the status says no terrain was found.
        if (Directory.Exists(terrainDescriptor.TerrainRootPath) && Directory.Exists(terrainDescriptor.TilesPath))
        {
            await LoadStandaloneTerrainDataAsync(terrainDescriptor, manageViewerLoading: false);
        }
        else
        {
            await ClearStandaloneTerrainSelectionAsync("No terrain data was found for the selected scenario.");
        }

        PersistStandaloneProjectState();

        Text = $"AquaView - {scenarioName}";
    }

    /// <summary>
    /// Deserializes with case-insensitive property names and rejects files whose trimmed format is
    /// neither aquaview-standalone nor aquaview-flood-data in any case, or that lack mesh, metadata
    /// or at least one frame. No form state is touched, so callers can validate a file without side
    /// effects.
    /// </summary>
    private static async Task<AquaViewStandaloneModel> ReadStandaloneFloodModelAsync(string path)
    {
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("Flood data file was not found.", path);
        }

        using var stream = File.OpenRead(path);
        var model = await JsonSerializer.DeserializeAsync<AquaViewStandaloneModel>(
            stream,
            new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
            }) ?? throw new InvalidOperationException("Selected file could not be read.");

        var format = model.Format?.Trim();
        var isSupportedFormat =
            string.Equals(format, "aquaview-standalone", StringComparison.OrdinalIgnoreCase)
            || string.Equals(format, "aquaview-flood-data", StringComparison.OrdinalIgnoreCase);
        if (!isSupportedFormat)
        {
            throw new InvalidOperationException("Selected file is not a supported AquaView flood JSON export.");
        }

        if (model.Mesh is null || model.Metadata is null || model.Frames is null || model.Frames.Count == 0)
        {
            throw new InvalidOperationException("Flood data JSON is missing required mesh or frame data.");
        }

        return model;
    }

    /// <summary>
    /// Loads flood data and makes it current. Validation happens first; then in order: evict cached
    /// frames, build the static mesh payload, keep the model, rebuild max depths, update source
    /// info and graph settings, optionally apply an embedded network, and push artifacts, metadata
    /// and frame 0 before updating the recent list. manageViewerLoading false lets callers that
    /// already show a loading overlay avoid a nested one.
    /// </summary>
    private async Task LoadStandaloneFloodDataAsync(string path, bool manageViewerLoading = true, bool allowEmbeddedNetwork = true, string? titleOverride = null)
    {
        if (manageViewerLoading)
        {
            await SetViewerLoadingStateAsync("startup", "Loading flood data...");
        }

        try
        {
            var model = await ReadStandaloneFloodModelAsync(path);
            // All delivered frame indices are evicted from the page cache up front, before the new
            // mesh payload is built.
            await EvictStandaloneFrameCacheAsync(0, clearAll: true);
            ArgumentNullException.ThrowIfNull(model.Mesh);
            // The static payload is built before ReleaseStaticMeshGeometry is called on the mesh;
            // from then on frame pushes take geometry from the payload.
            _standaloneStaticMeshPayload = AquaViewStandalonePayloadEncoding.BuildStaticMeshPayload(model.Mesh);
            AquaViewStandalonePayloadEncoding.ReleaseStaticMeshGeometry(model.Mesh);
            _document = model;
            // Replaces each frame's MaxDepths with per-cell maxima across all frames before
            // anything is sent.
            EnsureGlobalMaxDepths(_document);
            _loadedFloodPath = path;
            Text = "AquaView - " + (titleOverride ?? Path.GetFileNameWithoutExtension(path));
            await SendStandaloneSourceInfoAsync(
                "flood",
                path,
                AquaViewStandaloneStartupPayloadBuilder.BuildFloodSourceSummary(model));
            // Graph settings loaded for a project scenario are kept; in any other case they reset
            // to defaults for the new file.
            if (_sessionMode != StandaloneSessionMode.Project || string.IsNullOrWhiteSpace(_selectedScenarioRoot) || !AquaViewProjectPaths.IsScenarioDirectory(_selectedScenarioRoot))
            {
                _standaloneGraphSettings = StandaloneGraphSettingsData.CreateDefault();
            }

            await _standaloneGraphCapability.SendSettingsAsync();
            // An embedded network is used only when allowed and no network file is loaded; its
            // path argument is null so _loadedNetworkPath stays empty, and its config reaches the
            // page through SendLoadedDocumentMetadataAsync below. Without an object or array
            // config, any previous import is cleared and the network source shown as empty.
            if (allowEmbeddedNetwork && string.IsNullOrWhiteSpace(_loadedNetworkPath))
            {
                if (model.Network?.Config.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                {
                    var parsed = SetStandaloneNetworkImport(
                        model.Network.Config.GetRawText(),
                        null,
                        Path.GetFileNameWithoutExtension(path));
                    await SendStandaloneSourceInfoAsync(
                        "network",
                        "Embedded in flood data",
                        AquaViewStandaloneNetworkImportStore.BuildSourceSummary(parsed));
                }
                else
                {
                    ClearStandaloneNetworkImport(clearLoadedPath: false);
                    await SendStandaloneSourceInfoAsync("network", string.Empty);
                }
            }

            // Order here: artifact capability, static geometry artifacts, document metadata, then
            // frame 0, which needs the static mesh payload built above.
            await SendStandaloneFloodFrameArtifactCapabilityAsync();
            await SendStandaloneFloodRenderArtifactsAsync();
            await SendLoadedDocumentMetadataAsync();
            await SendFrameAsync(0);
            await PersistManualSessionRecentAsync();
        }
        finally
        {
            if (manageViewerLoading)
            {
                await SetViewerLoadingStateAsync("idle", string.Empty);
            }
        }
    }

    /// <summary>
    /// Reads and parses the network file, replaces the current assets and pushes the config. When
    /// no flood document is loaded and the file has bounds, the view is moved to them; with flood
    /// data loaded the view is left alone.
    /// </summary>
    private async Task LoadStandaloneNetworkDataAsync(string path, bool manageViewerLoading = true)
    {
        if (manageViewerLoading)
        {
            await SetViewerLoadingStateAsync("startup", "Loading network data...");
        }

        try
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Network data file was not found.", path);
            }

            var json = await File.ReadAllTextAsync(path);
            var parsed = SetStandaloneNetworkImport(json, path, Path.GetFileNameWithoutExtension(path));

            await SendStandaloneSourceInfoAsync(
                "network",
                path,
                AquaViewStandaloneNetworkImportStore.BuildSourceSummary(parsed));
            await SendStandaloneNetworkConfigAsync();
            if (_document is null && parsed.Bounds is not null)
            {
                await FocusBoundsAsync(parsed.Bounds);
            }

            await PersistManualSessionRecentAsync();
        }
        finally
        {
            if (manageViewerLoading)
            {
                await SetViewerLoadingStateAsync("idle", string.Empty);
            }
        }
    }

    /// <summary>
    /// Accepts a folder or a file path; a path that is neither throws. The descriptor resolution
    /// decides the terrain root and the tiles folder.
    /// </summary>
    private async Task LoadStandaloneTerrainDataAsync(string path, bool manageViewerLoading = true)
    {
        if (manageViewerLoading)
        {
            await SetViewerLoadingStateAsync("startup", "Loading terrain data...");
        }

        try
        {
            if (!Directory.Exists(path) && !File.Exists(path))
            {
                throw new DirectoryNotFoundException("Terrain cache path was not found: " + path);
            }

            var terrainDescriptor = AquaViewStandaloneTerrainStore.ResolveFromPath(path);
            await LoadStandaloneTerrainDataAsync(terrainDescriptor, manageViewerLoading: false);
        }
        finally
        {
            if (manageViewerLoading)
            {
                await SetViewerLoadingStateAsync("idle", string.Empty);
            }
        }
    }

    /// <summary>
    /// Stores the resolved paths, sends source info and then refreshes terrain status, which starts
    /// the tile server when the tiles folder exists.
    /// </summary>
    private async Task LoadStandaloneTerrainDataAsync(ResolvedTerrainDescriptor terrainDescriptor, bool manageViewerLoading)
    {
        if (manageViewerLoading)
        {
            await SetViewerLoadingStateAsync("startup", "Loading terrain data...");
        }

        try
        {
            _loadedTerrainPath = terrainDescriptor.TerrainRootPath;
            _loadedTerrainTilesPath = terrainDescriptor.TilesPath;
            await SendStandaloneSourceInfoAsync(
                "terrain",
                terrainDescriptor.TerrainRootPath,
                AquaViewStandaloneTerrainStore.BuildSourceSummary(terrainDescriptor));
            await SendStandaloneTerrainStatusAsync(false);
            await PersistManualSessionRecentAsync();
        }
        finally
        {
            if (manageViewerLoading)
            {
                await SetViewerLoadingStateAsync("idle", string.Empty);
            }
        }
    }

    /// <summary>
    /// Parses the JSON and replaces the whole asset dictionary; assets sharing an ID, compared
    /// ignoring case, keep the last one. A null or blank sourcePath leaves _loadedNetworkPath as it
    /// was, which is how embedded networks avoid recording a file.
    /// </summary>
    private StandaloneNetworkImport SetStandaloneNetworkImport(string json, string? sourcePath, string fallbackAssetName)
    {
        var parsed = AquaViewStandaloneNetworkImportStore.ParseJson(json, fallbackAssetName);
        _networkAssets.Clear();
        foreach (var asset in parsed.Assets)
        {
            _networkAssets[asset.Id] = asset;
        }

        _networkConfigJson = parsed.ConfigJson;
        if (!string.IsNullOrWhiteSpace(sourcePath))
        {
            _loadedNetworkPath = sourcePath;
        }

        return parsed;
    }

    /// <summary>
    /// clearLoadedPath false keeps the recorded network file path while dropping its assets and
    /// config.
    /// </summary>
    private void ClearStandaloneNetworkImport(bool clearLoadedPath)
    {
        _networkAssets.Clear();
        _networkConfigJson = null;
        if (clearLoadedPath)
        {
            _loadedNetworkPath = null;
        }
    }

    /// <summary>
    /// Tells the page real data is loaded: frame count, bounds or null, global max depth and the
    /// worst-frame payload. Depth uses the invariant culture so the JS literal keeps a dot
    /// separator. The ready range is 0 to TotalFrames-1, clamped so TotalFrames 0 gives 0 to 0;
    /// TotalFrames comes from metadata, not the frame list.
    /// </summary>
    private async Task SendLoadedDocumentMetadataAsync()
    {
        if (_document?.Metadata is null)
        {
            return;
        }

        var boundsJson = _document.Metadata.Bounds.ValueKind is JsonValueKind.Object or JsonValueKind.Array
            ? _document.Metadata.Bounds.GetRawText()
            : "null";
        var totalFrames = _document.Metadata.TotalFrames;
        var maxDepth = _document.Metadata.GlobalMaxDepth.ToString(CultureInfo.InvariantCulture);
        var worstFrameJson = JsonSerializer.Serialize(AquaViewStandaloneStartupPayloadBuilder.BuildWorstFramePayload(_document));

        await ExecuteScriptSafeAsync($"window.setUsingRealData && window.setUsingRealData(true, {totalFrames}, {boundsJson}, {maxDepth}, {worstFrameJson});");
        await ExecuteScriptSafeAsync("window.setDepthScaleMax && window.setDepthScaleMax(" + maxDepth + ");");
        await ExecuteScriptSafeAsync($"window.setReadyRange && window.setReadyRange(0, {Math.Max(0, totalFrames - 1)});");
        // Network config and terrain status are re-sent after the metadata, which also delivers
        // any embedded network config set during the flood load.
        await SendStandaloneNetworkConfigAsync();
        await SendStandaloneTerrainStatusAsync(false);
    }

    /// <summary>
    /// Base64 wraps the JSON so quotes and backslashes cannot end the single-quoted JS literal
    /// early; the page decodes it with atob. The decoded text is stored on window before the setter
    /// runs, so it stays there even when setNetworkOverlayConfig is not defined yet.
    /// </summary>
    private async Task SendStandaloneNetworkConfigAsync()
    {
        var networkConfigJson = string.IsNullOrWhiteSpace(_networkConfigJson) ? "{\"assets\":[]}" : _networkConfigJson;
        var encodedConfig = Convert.ToBase64String(Encoding.UTF8.GetBytes(networkConfigJson));
        await ExecuteScriptSafeAsync(
            "window.__pendingNetworkOverlayConfig = atob('" + encodedConfig + "'); " +
            "if (window.setNetworkOverlayConfig) window.setNetworkOverlayConfig(window.__pendingNetworkOverlayConfig);");
    }

    /// <summary>
    /// Builds a response to the page's asset request from the current assets; the request ID and
    /// payload JSON are inserted into the script as given.
    /// </summary>
    private async Task SendStandaloneNetworkAssetsAsync(JsonElement request)
    {
        var response = AquaViewStandaloneNetworkImportStore.BuildAssetResponse(request, _networkAssets.Values);
        await ExecuteScriptSafeAsync(
            $"window.loadNetworkAssets && window.loadNetworkAssets({response.RequestId}, {response.PayloadJson});");
    }

    /// <summary>
    /// Without both a terrain root and a tiles path the status is unavailable, with a message
    /// chosen by whether a prompt was asked for and whether a scenario is selected. A missing tiles
    /// folder gives failed. Otherwise any running server is replaced by a new one on the tiles
    /// folder, bounds are read from the scenario manifest or from manifest.json in the terrain
    /// root, and ready is sent with the server URL.
    /// </summary>
    private async Task SendStandaloneTerrainStatusAsync(bool promptWhenMissing)
    {
        if (string.IsNullOrWhiteSpace(_loadedTerrainPath) || string.IsNullOrWhiteSpace(_loadedTerrainTilesPath))
        {
            await SetTerrainStatusAsync(
                "unavailable",
                promptWhenMissing
                    ? "Choose an AquaTwin project or AquaView folder from the Data window."
                    : string.IsNullOrWhiteSpace(_selectedScenarioRoot) ? "No scenario selected." : "No terrain data was found for the selected scenario.",
                tileUrl: string.Empty,
                boundsJson: "null");
            return;
        }

        var terrainRoot = _loadedTerrainPath;
        var tilesPath = _loadedTerrainTilesPath;
        if (!Directory.Exists(tilesPath))
        {
            StopTerrainTileServer();
            await SetTerrainStatusAsync("failed", "Terrain cache folder must contain a tiles directory.", tileUrl: string.Empty, boundsJson: "null");
            return;
        }

        try
        {
            StopTerrainTileServer();
            _terrainTileServer = new TerrainTileHttpServer(tilesPath);
            var baseUrl = await _terrainTileServer.StartAsync();
            var manifestPath = !string.IsNullOrWhiteSpace(_selectedScenarioRoot)
                ? AquaViewProjectPaths.GetScenarioManifestPathFromScenarioRoot(_selectedScenarioRoot)
                : Path.Combine(terrainRoot, "manifest.json");
            var boundsJson = AquaViewStandaloneTerrainStore.ReadBoundsJson(manifestPath);
            var message = "Terrain ready: " + Path.GetFileName(terrainRoot);
            await SetTerrainStatusAsync("ready", message, baseUrl, boundsJson);
        }
        catch (Exception ex)
        {
            // Failures stop the new server, are reported with the paths as context, and the page
            // gets a failed status carrying the exception message.
            StopTerrainTileServer();
            ReportStandaloneException(
                "host-terrain-status",
                ex,
                "Could not open terrain data.",
                contextJson: SerializeCrashContext(new
                {
                    PromptWhenMissing = promptWhenMissing,
                    LoadedTerrainPath = _loadedTerrainPath,
                    LoadedTerrainTilesPath = _loadedTerrainTilesPath,
                }));
            await SetTerrainStatusAsync("failed", "Could not open terrain data: " + ex.Message, tileUrl: string.Empty, boundsJson: "null");
        }
    }

    private static string BuildStandaloneTerrainCapabilityScript()
    {
        // Fixed capability values, sent once after each successful navigation.
        var payload = JsonSerializer.Serialize(new
        {
            Enabled = false,
            CanGenerate = true,
            CacheCleanup = true,
        }, JsSerializerOptions);
        return "window.setTerrainCapability && window.setTerrainCapability(" + payload + ");";
    }

    private async Task SendStandaloneTerrainCapabilityAsync()
        => await ExecuteScriptSafeAsync(BuildStandaloneTerrainCapabilityScript());

    /// <summary>
    /// Capability payload sent only when the artifacts flag is enabled; it names loadFloodFrame as
    /// the legacy frame callback.
    /// </summary>
    private static string BuildStandaloneFloodFrameArtifactCapabilityScript()
    {
        var payload = JsonSerializer.Serialize(new
        {
            Version = 1,
            StaticArtifacts = true,
            FrameArtifacts = true,
            ArtifactOnly = false,
            LegacyFrameCallback = "loadFloodFrame",
        }, JsSerializerOptions);
        return "window.setFloodFrameArtifactCapability && window.setFloodFrameArtifactCapability(" + payload + ");";
    }

    private static bool ShouldSendStandaloneFloodFrameArtifactCapability()
    {
        var value = Environment.GetEnvironmentVariable(StandaloneFloodFrameArtifactsFlag);
        return !IsDisabledStandaloneFloodFrameArtifactFlagValue(value);
    }

    private static bool ShouldUseStandaloneFloodFrameArtifactsOnly()
    {
        var value = Environment.GetEnvironmentVariable(StandaloneFloodFrameArtifactsOnlyFlag);
        return !IsDisabledStandaloneFloodFrameArtifactFlagValue(value);
    }

    /// <summary>
    /// Only 0 or false, in any case, disable. Unset, empty, 1, true or any other text leave the
    /// feature enabled.
    /// </summary>
    private static bool IsDisabledStandaloneFloodFrameArtifactFlagValue(string? value)
        => string.Equals(value, "0", StringComparison.OrdinalIgnoreCase)
           || string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Legacy loadFloodFrame sends are skipped only when both flags are enabled and a static mesh
    /// exists. With neither variable set both flags count as enabled, so by default only the
    /// artifact path sends frames; setting the artifacts-only variable to 0 brings loadFloodFrame
    /// back.
    /// </summary>
    private static bool ShouldSuppressStandaloneLegacyFloodFrameSend(
        bool frameArtifactsEnabled,
        bool artifactOnlyEnabled,
        bool staticMeshAvailable)
        => frameArtifactsEnabled && artifactOnlyEnabled && staticMeshAvailable;

    /// <summary>
    /// Prints &lt;unset&gt; for a null or empty value.
    /// </summary>
    private static string BuildStandaloneFloodFrameArtifactFlagPerfLog(string? value, bool enabled)
        => string.Format(
            CultureInfo.InvariantCulture,
            "[AquaView Perf] frameArtifacts flag {0} enabled={1}",
            string.IsNullOrEmpty(value) ? "<unset>" : value,
            enabled ? "true" : "false");

    /// <summary>
    /// Logs to the page console whether the three artifact callbacks are defined, using typeof.
    /// </summary>
    private static string BuildStandaloneFloodFrameArtifactCallbackProbeScript()
        => "console.debug('[AquaView Perf] artifact callbacks capability=' + typeof window.setFloodFrameArtifactCapability + ' static=' + typeof window.setFloodRenderArtifacts + ' frame=' + typeof window.loadFloodFrameArtifact);";

    /// <summary>
    /// Logs the flag state and probes the page callbacks on every call; the capability itself is
    /// sent only when enabled.
    /// </summary>
    private async Task SendStandaloneFloodFrameArtifactCapabilityAsync()
    {
        var flagValue = Environment.GetEnvironmentVariable(StandaloneFloodFrameArtifactsFlag);
        var enabled = ShouldSendStandaloneFloodFrameArtifactCapability();
        Debug.WriteLine(BuildStandaloneFloodFrameArtifactFlagPerfLog(flagValue, enabled));
        await ExecuteScriptSafeAsync(BuildStandaloneFloodFrameArtifactCallbackProbeScript());

        if (!enabled)
        {
            return;
        }

        await ExecuteScriptSafeAsync(BuildStandaloneFloodFrameArtifactCapabilityScript());
    }

    private static string BuildStandaloneFloodRenderArtifactsScript(StandaloneStaticMeshPayload staticMesh)
    {
        ArgumentNullException.ThrowIfNull(staticMesh);
        var payload = StandaloneFloodFrameArtifactPayloadBuilder.BuildStaticArtifacts(staticMesh);
        var payloadJson = JsonSerializer.Serialize(payload, JsSerializerOptions);

        return BuildStandaloneFloodRenderArtifactsInvocationScript(payloadJson);
    }

    private static string BuildStandaloneFloodRenderArtifactsInvocationScript(string payloadJson)
        => "window.setFloodRenderArtifacts && window.setFloodRenderArtifacts(" + payloadJson + ");";

    private static string BuildStandaloneFloodRenderArtifactsPerfLog(
        string geometryId,
        int payloadBytes,
        double serializeMs,
        double scriptMs)
        => string.Format(
            CultureInfo.InvariantCulture,
            "[AquaView Perf] setFloodRenderArtifacts geometryId={0} payloadBytes={1} serializeMs={2:F2} scriptMs={3:F2}",
            geometryId,
            payloadBytes,
            serializeMs,
            scriptMs);

    /// <summary>
    /// Sends the static geometry artifacts once per flood load, timing serialization and script
    /// execution separately. Skipped when the flag is disabled or no static mesh payload exists.
    /// </summary>
    private async Task SendStandaloneFloodRenderArtifactsAsync()
    {
        if (!ShouldSendStandaloneFloodFrameArtifactCapability())
        {
            Debug.WriteLine("[AquaView Perf] setFloodRenderArtifacts skipped reason=flag-disabled");
            return;
        }

        if (_standaloneStaticMeshPayload is null)
        {
            Debug.WriteLine("[AquaView Perf] setFloodRenderArtifacts skipped reason=no-static-mesh");
            return;
        }

        var serializeStopwatch = Stopwatch.StartNew();
        var payload = StandaloneFloodFrameArtifactPayloadBuilder.BuildStaticArtifacts(_standaloneStaticMeshPayload);
        var payloadJson = JsonSerializer.Serialize(payload, JsSerializerOptions);
        serializeStopwatch.Stop();

        var scriptStopwatch = Stopwatch.StartNew();
        await ExecuteScriptSafeAsync(BuildStandaloneFloodRenderArtifactsInvocationScript(payloadJson));
        scriptStopwatch.Stop();

        // The UTF-8 size of the JSON is measured after sending and used only for the log line.
        var payloadBytes = Encoding.UTF8.GetByteCount(payloadJson);
        Debug.WriteLine(BuildStandaloneFloodRenderArtifactsPerfLog(
            payload.GeometryId,
            payloadBytes,
            serializeStopwatch.Elapsed.TotalMilliseconds,
            scriptStopwatch.Elapsed.TotalMilliseconds));
    }

    private static string BuildStandaloneFloodFrameArtifactScript(StandaloneFloodFrameArtifactPayload payload)
    {
        ArgumentNullException.ThrowIfNull(payload);
        var payloadJson = JsonSerializer.Serialize(payload, JsSerializerOptions);
        return BuildStandaloneFloodFrameArtifactInvocationScript(payloadJson);
    }

    private static string BuildStandaloneFloodFrameArtifactInvocationScript(string payloadJson)
        => "window.loadFloodFrameArtifact && window.loadFloodFrameArtifact(" + payloadJson + ");";

    private static string BuildStandaloneFloodFrameArtifactPerfLog(
        int frameIndex,
        string geometryId,
        int payloadBytes,
        double serializeMs,
        double scriptMs)
        => string.Format(
            CultureInfo.InvariantCulture,
            "[AquaView Perf] loadFloodFrameArtifact frame={0} geometryId={1} payloadBytes={2} serializeMs={3:F2} scriptMs={4:F2}",
            frameIndex,
            geometryId,
            payloadBytes,
            serializeMs,
            scriptMs);

    /// <summary>
    /// Wraps one frame's already-encoded arrays into an artifact tagged with the static mesh's
    /// geometry ID and mesh count, plus the current display mode, and sends it to
    /// loadFloodFrameArtifact. Gated the same way as the static artifacts.
    /// </summary>
    private async Task SendStandaloneFloodFrameArtifactAsync(
        int frameIndex,
        string? timestamp,
        string depthsBase64,
        string velocitiesBase64,
        string anglesBase64,
        string maxDepthsBase64,
        string fallbackTimestamp)
    {
        if (!ShouldSendStandaloneFloodFrameArtifactCapability())
        {
            Debug.WriteLine($"[AquaView Perf] loadFloodFrameArtifact skipped frame={frameIndex} reason=flag-disabled");
            return;
        }

        if (_standaloneStaticMeshPayload is null)
        {
            Debug.WriteLine($"[AquaView Perf] loadFloodFrameArtifact skipped frame={frameIndex} reason=no-static-mesh");
            return;
        }

        // The geometry ID is derived from the same static payload sent in
        // SendStandaloneFloodRenderArtifactsAsync, linking each frame artifact to that geometry.
        var geometryId = StandaloneFloodFrameArtifactPayloadBuilder.BuildGeometryId(_standaloneStaticMeshPayload);
        var payload = StandaloneFloodFrameArtifactPayloadBuilder.BuildFrameArtifact(
            frameIndex,
            timestamp,
            _standaloneStaticMeshPayload.MeshCount,
            geometryId,
            depthsBase64,
            velocitiesBase64,
            anglesBase64,
            maxDepthsBase64,
            _viewerSettings.Symbology?.DisplayMode,
            fallbackTimestamp);

        var serializeStopwatch = Stopwatch.StartNew();
        var payloadJson = JsonSerializer.Serialize(payload, JsSerializerOptions);
        serializeStopwatch.Stop();

        var scriptStopwatch = Stopwatch.StartNew();
        await ExecuteScriptSafeAsync(BuildStandaloneFloodFrameArtifactInvocationScript(payloadJson));
        scriptStopwatch.Stop();

        var payloadBytes = Encoding.UTF8.GetByteCount(payloadJson);

        Debug.WriteLine(BuildStandaloneFloodFrameArtifactPerfLog(
            payload.FrameIndex,
            payload.GeometryId,
            payloadBytes,
            serializeStopwatch.Elapsed.TotalMilliseconds,
            scriptStopwatch.Elapsed.TotalMilliseconds));
    }

    /// <summary>
    /// Stops the tile server, clears both terrain paths and tells the page terrain is unavailable
    /// with the given message.
    /// </summary>
    private async Task ClearStandaloneTerrainSelectionAsync(string message = "Terrain data cleared.")
    {
        StopTerrainTileServer();
        _loadedTerrainPath = null;
        _loadedTerrainTilesPath = null;
        await SendStandaloneSourceInfoAsync("terrain", string.Empty);
        await SetTerrainStatusAsync("unavailable", message, tileUrl: string.Empty, boundsJson: "null");
    }

    /// <summary>
    /// Can be called with no server running; the null-conditional skips Stop and the field ends up
    /// null either way.
    /// </summary>
    private void StopTerrainTileServer()
    {
        _terrainTileServer?.Stop();
        _terrainTileServer = null;
    }

    /// <summary>
    /// Strings go through JsonSerializer so they become quoted, escaped JS literals; a missing
    /// target frame becomes null.
    /// </summary>
    private async Task SetViewerLoadingStateAsync(string state, string message, int? targetFrame = null)
    {
        var targetFrameLiteral = targetFrame?.ToString(CultureInfo.InvariantCulture) ?? "null";
        var script = $"window.setViewerLoadingState && window.setViewerLoadingState({JsonSerializer.Serialize(state)}, {JsonSerializer.Serialize(message)}, {targetFrameLiteral});";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// boundsJson is inserted raw, so callers pass JSON text or the literal null.
    /// </summary>
    private async Task SetTerrainStatusAsync(string state, string message, string tileUrl, string boundsJson)
    {
        var script = $"window.setTerrainStatus && window.setTerrainStatus({JsonSerializer.Serialize(state)}, {JsonSerializer.Serialize(message)}, {JsonSerializer.Serialize(tileUrl)}, {boundsJson});";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// summary is serialized with default options, so its property names keep their C# casing,
    /// unlike payloads using JsSerializerOptions.
    /// </summary>
    private async Task SendStandaloneSourceInfoAsync(string sourceType, string path, object? summary = null)
    {
        var summaryJson = summary is null ? "null" : JsonSerializer.Serialize(summary);
        var script = $"window.setStandaloneSourceInfo && window.setStandaloneSourceInfo({JsonSerializer.Serialize(sourceType)}, {JsonSerializer.Serialize(path)}, {summaryJson});";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// Builds per-frame series for the requested cells and opens the graph in the page. Requires
    /// flood data with at least one frame. IDs are kept only inside the mesh ID range, deduplicated
    /// in request order and cut to the limit; if none remain the user is asked to select a cell.
    /// </summary>
    private async Task OpenStandalone2DGraphAsync(JsonElement root)
    {
        if (_document?.Mesh is null || _document.Frames is null || _document.Frames.Count == 0)
        {
            MessageBox.Show("Flood data must be loaded before opening the 2D graph.", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var requestedMeshIds = GetRequestedMeshIds(root);
        var meshIds = requestedMeshIds
            .Where(meshId => meshId >= 0 && meshId < _document.Mesh.MeshIds.Length)
            .Distinct()
            .Take(StandaloneGraphMeshLimit)
            .ToArray();

        if (meshIds.Length == 0)
        {
            MessageBox.Show("Select at least one mesh cell before opening the 2D graph.", "AquaView", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        var frameCount = _document.Frames.Count;
        // Each label array gets exactly one entry per frame; blanks take that frame's entry from
        // Timeline.Labels, or an empty string.
        var labels = NormalizeTimelineLabels(_document.Timeline?.Labels, frameCount, GetTimelineLabel);
        var clockLabels = NormalizeTimelineLabels(_document.Timeline?.ClockLabels, frameCount, GetTimelineLabel);
        var dateTimeLabels = NormalizeTimelineLabels(_document.Timeline?.DateTimeLabels, frameCount, GetTimelineLabel);
        // Missing or non-finite elapsed hours become index+1.
        var elapsedHours = NormalizeElapsedHours(_document.Timeline?.ElapsedHours, frameCount);
        var payload = new
        {
            meshLimit = StandaloneGraphMeshLimit,
            wasLimited = requestedMeshIds.Distinct().Count() > meshIds.Length,
            meshIds,
            timeline = new
            {
                labels,
                clockLabels,
                dateTimeLabels,
                elapsedHours,
            },
            units = new
            {
                outputPrecision = _document.Metadata?.OutputPrecision ?? 2,
                flowPrecision = _document.Metadata?.FlowPrecision ?? 2,
                parameterUnits = _document.Metadata?.ParameterUnits ?? new AquaViewStandaloneParameterUnits(),
            },
            series = meshIds.Select(meshId => new
            {
                meshId,
                elevation = GetMeshElevation(meshId),
                depths = _document.Frames.Select(frame => GetFrameValue(frame.Depths, meshId)).ToArray(),
                velocities = _document.Frames.Select(frame => GetFrameValue(frame.Velocities, meshId)).ToArray(),
                outflows = _document.Frames.Select(frame => GetFrameValue(frame.Outflows, meshId)).ToArray(),
                infiltrations = _document.Frames.Select(frame => GetFrameValue(frame.Infiltrations, meshId)).ToArray(),
                rainfalls = _document.Frames.Select(frame => GetFrameValue(frame.Rainfalls, meshId)).ToArray(),
                evaporations = _document.Frames.Select(frame => GetFrameValue(frame.Evaporations, meshId)).ToArray(),
                maxDepths = _document.Frames.Select(frame => GetFrameValue(frame.MaxDepths, meshId)).ToArray(),
            }).ToArray(),
        };

        // Graph settings are re-sent before the graph opens.
        await _standaloneGraphCapability.SendSettingsAsync();
        var script = "window.openStandalone2DGraph && window.openStandalone2DGraph(" + JsonSerializer.Serialize(payload, JsSerializerOptions) + ");";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// Replaces viewer settings from the message and persists them; a failed persist throws and the
    /// message handler reports it.
    /// </summary>
    private async Task SaveViewerSettingsAsync(JsonElement root)
    {
        _viewerSettings = AquaViewViewerSettingsStore.ParseHostMessage(root);
        await PersistViewerSettingsAsync();
    }

    /// <summary>
    /// Starts from defaults, then prefers graph settings saved in the project state for this
    /// scenario, else reads the scenario's graph settings file; outside a valid scenario the path
    /// passed to LoadOrDefault is null.
    /// </summary>
    private void LoadStandaloneGraphSettings()
    {
        _standaloneGraphSettings = StandaloneGraphSettingsData.CreateDefault();
        var state = LoadStandaloneProjectScenarioState();
        if (state?.GraphSettings is not null)
        {
            _standaloneGraphSettings = AquaViewStandaloneGraphSettingsStore.Normalize(state.GraphSettings);
            return;
        }

        _standaloneGraphSettings = AquaViewStandaloneGraphSettingsStore.LoadOrDefault(GetStandaloneGraphSettingsPath());
    }

    /// <summary>
    /// Same precedence as graph settings: project state first, then the scenario's viewer settings
    /// file if it exists, else defaults.
    /// </summary>
    private void LoadViewerSettings()
    {
        _viewerSettings = AquaViewViewerSettings.CreateDefault();
        var projectState = LoadStandaloneProjectScenarioState();
        if (projectState?.ViewerSettings is not null)
        {
            _viewerSettings = AquaViewViewerSettings.Normalize(projectState.ViewerSettings);
            return;
        }

        var path = GetViewerSettingsPath();
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return;
        }

        _viewerSettings = AquaViewViewerSettingsStore.LoadOrDefault(path);
    }

    /// <summary>
    /// Runs the synchronous persist on the thread pool. PersistStandaloneProjectState reports
    /// success outside project mode, so this throws only in project mode when the state path is
    /// unavailable or the store returns false.
    /// </summary>
    private async Task PersistViewerSettingsAsync()
    {
        var saved = await Task.Run(PersistStandaloneProjectState);
        if (!saved)
        {
            var statePath = GetStandaloneProjectStatePath();
            throw new InvalidOperationException("Could not save viewer settings to '" + (statePath ?? "standalone project state") + "'.");
        }
    }

    /// <summary>
    /// Null unless a scenario root is selected and recognized as a scenario directory.
    /// </summary>
    private string? GetStandaloneGraphSettingsPath()
    {
        if (string.IsNullOrWhiteSpace(_selectedScenarioRoot) || !AquaViewProjectPaths.IsScenarioDirectory(_selectedScenarioRoot))
        {
            return null;
        }

        return AquaViewProjectPaths.GetScenarioGraphSettingsPathFromScenarioRoot(_selectedScenarioRoot);
    }

    private string? GetViewerSettingsPath()
    {
        if (string.IsNullOrWhiteSpace(_selectedScenarioRoot) || !AquaViewProjectPaths.IsScenarioDirectory(_selectedScenarioRoot))
        {
            return null;
        }

        return AquaViewProjectPaths.GetViewerSettingsPathFromScenarioRoot(_selectedScenarioRoot);
    }

    /// <summary>
    /// Null when no root is selected or the folder no longer exists.
    /// </summary>
    private string? GetStandaloneProjectStatePath()
    {
        if (string.IsNullOrWhiteSpace(_selectedAquaViewRoot) || !Directory.Exists(_selectedAquaViewRoot))
        {
            return null;
        }

        return AquaViewProjectPaths.GetStandaloneProjectStatePath(_selectedAquaViewRoot);
    }

    /// <summary>
    /// Outside project mode or without a scenario name this clears the cached project state and
    /// returns null. Otherwise it asks the store for this scenario's state, passing the settings
    /// file paths and current manual sources; the store's out parameter replaces the cached project
    /// state.
    /// </summary>
    private AquaViewStandaloneScenarioState? LoadStandaloneProjectScenarioState()
    {
        if (_sessionMode != StandaloneSessionMode.Project || string.IsNullOrWhiteSpace(_selectedScenarioName))
        {
            _standaloneProjectState = null;
            return null;
        }

        var projectStatePath = GetStandaloneProjectStatePath();
        if (string.IsNullOrWhiteSpace(projectStatePath))
        {
            _standaloneProjectState = null;
            return null;
        }

        var manualSources = BuildCurrentManualSources();
        return AquaViewStandaloneProjectSessionStore.LoadScenarioState(
            projectStatePath,
            _selectedScenarioName,
            GetViewerSettingsPath(),
            GetStandaloneGraphSettingsPath(),
            manualSources,
            out _standaloneProjectState);
    }

    /// <summary>
    /// Returns true without writing when there is no project scenario, false when the state path is
    /// unavailable, else the store's result. Writes viewer settings, graph settings and loaded
    /// source paths for the current scenario and refreshes the cached state through the out
    /// parameter.
    /// </summary>
    private bool PersistStandaloneProjectState()
    {
        if (_sessionMode != StandaloneSessionMode.Project || string.IsNullOrWhiteSpace(_selectedScenarioName))
        {
            return true;
        }

        var projectStatePath = GetStandaloneProjectStatePath();
        if (string.IsNullOrWhiteSpace(projectStatePath))
        {
            return false;
        }

        var manualSources = BuildCurrentManualSources();
        return AquaViewStandaloneProjectSessionStore.PersistScenarioState(
            projectStatePath,
            _selectedScenarioName,
            _standaloneProjectState,
            _viewerSettings,
            _standaloneGraphSettings,
            manualSources,
            out _standaloneProjectState);
    }

    private AquaViewStandaloneManualSources BuildCurrentManualSources()
    {
        return AquaViewStandaloneProjectSessionStore.BuildManualSources(
            _loadedFloodPath,
            _loadedNetworkPath,
            _loadedTerrainPath);
    }

    /// <summary>
    /// Accepts numbers that fit in an int and strings that parse as invariant integers; anything
    /// else is skipped. For [3, "7", "x", 2.5] the result is [3, 7]. A missing or non-array meshIds
    /// gives an empty list.
    /// </summary>
    private static IEnumerable<int> GetRequestedMeshIds(JsonElement root)
    {
        if (!root.TryGetProperty("meshIds", out var meshIdsElement) || meshIdsElement.ValueKind != JsonValueKind.Array)
        {
            return Array.Empty<int>();
        }

        var meshIds = new List<int>();
        foreach (var item in meshIdsElement.EnumerateArray())
        {
            if (item.ValueKind == JsonValueKind.Number && item.TryGetInt32(out var meshId))
            {
                meshIds.Add(meshId);
                continue;
            }

            if (item.ValueKind == JsonValueKind.String && int.TryParse(item.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedMeshId))
            {
                meshIds.Add(parsedMeshId);
            }
        }

        return meshIds;
    }

    /// <summary>
    /// A missing elevation array or an out-of-range ID gives 0.
    /// </summary>
    private float GetMeshElevation(int meshId)
    {
        if (_document?.Mesh?.Elevations is null || meshId < 0 || meshId >= _document.Mesh.Elevations.Length)
        {
            return 0f;
        }

        return _document.Mesh.Elevations[meshId];
    }

    private static float GetFrameValue(float[]? values, int meshId)
    {
        return values is not null && meshId >= 0 && meshId < values.Length ? values[meshId] : 0f;
    }

    /// <summary>
    /// Produces exactly expectedLength entries. With values [a, blank] and three frames, the result
    /// is a, fallback(1), fallback(2).
    /// </summary>
    private static string[] NormalizeTimelineLabels(string[]? values, int expectedLength, Func<int, string> fallback)
    {
        var normalized = new string[expectedLength];
        for (var index = 0; index < expectedLength; index++)
        {
            normalized[index] = values is not null && index < values.Length && !string.IsNullOrWhiteSpace(values[index])
                ? values[index]
                : fallback(index);
        }

        return normalized;
    }

    /// <summary>
    /// Example: values [0.5, NaN] for three frames give [0.5, 2, 3]; the fallback counts hours from
    /// 1.
    /// </summary>
    private static double[] NormalizeElapsedHours(double[]? values, int expectedLength)
    {
        var normalized = new double[expectedLength];
        for (var index = 0; index < expectedLength; index++)
        {
            normalized[index] = values is not null && index < values.Length && double.IsFinite(values[index])
                ? values[index]
                : index + 1;
        }

        return normalized;
    }

    private async Task EnterStandaloneManualModeAsync()
    {
        await BeginManualSessionAsync();
        await SendStartupStateAsync(visible: false);
        await SendStandalonePanelStateAsync("data");
    }

    /// <summary>
    /// Resets every session field to the no-project state, then tells the page: cached frames
    /// evicted, session reset, all five source infos cleared, empty network config, terrain
    /// unavailable, default settings, no panel, startup screen shown and loading idle.
    /// </summary>
    private async Task CloseStandaloneProjectAsync()
    {
        _sessionMode = StandaloneSessionMode.None;
        _selectedFolderPath = null;
        _selectedProjectFolder = null;
        _selectedAquaViewRoot = null;
        _selectedScenarioRoot = null;
        _selectedScenarioName = null;
        _standaloneProjectState = null;
        _document = null;
        _standaloneStaticMeshPayload = null;
        _loadedFloodPath = null;
        ClearStandaloneNetworkImport(clearLoadedPath: true);
        StopTerrainTileServer();
        _loadedTerrainPath = null;
        _loadedTerrainTilesPath = null;
        _standaloneGraphSettings = StandaloneGraphSettingsData.CreateDefault();
        _viewerSettings = AquaViewViewerSettings.CreateDefault();

        Text = "AquaView";
        ClearStartupManualDraft();

        await EvictStandaloneFrameCacheAsync(0, clearAll: true);
        // The pending flag is set on window alongside the call, so the reset is recorded even when
        // resetStandaloneSession is not defined yet.
        await ExecuteScriptSafeAsync("window.__pendingResetStandaloneSession = true; window.resetStandaloneSession && window.resetStandaloneSession();");
        await SendStandaloneSourceInfoAsync("project", string.Empty);
        await SendStandaloneSourceInfoAsync("scenario", string.Empty);
        await SendStandaloneSourceInfoAsync("flood", string.Empty);
        await SendStandaloneSourceInfoAsync("network", string.Empty);
        await SendStandaloneSourceInfoAsync("terrain", string.Empty);
        await SendStandaloneNetworkConfigAsync();
        await SendStandaloneTerrainStatusAsync(false);
        await _standaloneGraphCapability.SendSettingsAsync();
        await SendViewerSettingsAsync();
        await SendStandalonePanelStateAsync("none");
        await SendStartupStateAsync(visible: true);
        await SetViewerLoadingStateAsync("idle", string.Empty);
    }

    /// <summary>
    /// Switches to manual mode and clears the project selection and cached project state. With
    /// clearLoadedSources it also drops the flood document, network import and terrain and pushes
    /// the empty states; otherwise the loaded sources stay and carry into the manual session.
    /// </summary>
    private async Task BeginManualSessionAsync(bool clearLoadedSources = false)
    {
        _sessionMode = StandaloneSessionMode.Manual;
        _selectedFolderPath = null;
        _selectedProjectFolder = null;
        _selectedAquaViewRoot = null;
        _selectedScenarioRoot = null;
        _selectedScenarioName = null;
        _standaloneProjectState = null;
        await SendStandaloneSourceInfoAsync("project", string.Empty);
        await SendStandaloneSourceInfoAsync("scenario", string.Empty);

        if (clearLoadedSources)
        {
            _document = null;
            _loadedFloodPath = null;
            ClearStandaloneNetworkImport(clearLoadedPath: true);
            await SendStandaloneSourceInfoAsync("flood", string.Empty);
            await SendStandaloneSourceInfoAsync("network", string.Empty);
            StopTerrainTileServer();
            _loadedTerrainPath = null;
            _loadedTerrainTilesPath = null;
            await SendStandaloneSourceInfoAsync("terrain", string.Empty);
            await SendStandaloneNetworkConfigAsync();
            await SendStandaloneTerrainStatusAsync(false);
        }
    }

    /// <summary>
    /// Sends visibility, the store's valid recent items and the startup draft. The payload is
    /// stored on window as pending state and passed to setStartupState when defined; a null visible
    /// resends the last value.
    /// </summary>
    private async Task SendStartupStateAsync(bool? visible = null)
    {
        if (visible is not null)
        {
            _startupVisible = visible.Value;
        }

        var recentItems = _recentItemsStore.LoadValidItems()
            .Select(AquaViewStandaloneStartupPayloadBuilder.BuildStartupRecentPayload)
            .ToArray();

        var payloadJson = JsonSerializer.Serialize(new
        {
            visible = _startupVisible,
            recentItems,
            startupManualDraft = AquaViewStandaloneStartupPayloadBuilder.BuildStartupManualDraftPayload(
                _startupDraftFloodPath,
                _startupDraftFloodSummary,
                _startupDraftNetworkPath,
                _startupDraftNetworkSummary,
                _startupDraftTerrainPath,
                _startupDraftTerrainSummary),
        });

        var script = $"window.__pendingStartupState = {payloadJson}; window.setStartupState && window.setStartupState({payloadJson});";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// Stored on window as pending state as well, so the panel choice is kept when the setter is
    /// not defined yet.
    /// </summary>
    private async Task SendStandalonePanelStateAsync(string panel)
    {
        var panelJson = JsonSerializer.Serialize(panel);
        var script = $"window.__pendingStandalonePanelState = {panelJson}; window.setStandalonePanelState && window.setStandalonePanelState({panelJson});";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// Settings are normalized before sending, so the page gets normalized values even when the
    /// stored settings were not.
    /// </summary>
    private async Task SendViewerSettingsAsync()
    {
        var settingsJson = JsonSerializer.Serialize(AquaViewViewerSettings.Normalize(_viewerSettings), JsSerializerOptions);
        var script = $"window.__pendingViewerSettings = {settingsJson}; window.setViewerSettings && window.setViewerSettings({settingsJson});";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// Only manual sessions with a loaded flood file are recorded; the entry uses the flood file
    /// name without extension as its label plus the current network and terrain paths, then the
    /// startup state is re-sent so the recent list refreshes.
    /// </summary>
    private async Task PersistManualSessionRecentAsync()
    {
        if (_sessionMode != StandaloneSessionMode.Manual || string.IsNullOrWhiteSpace(_loadedFloodPath))
        {
            return;
        }

        var displayLabel = Path.GetFileNameWithoutExtension(_loadedFloodPath);
        _recentItemsStore.AddOrUpdateManualSessionRecent(_loadedFloodPath, _loadedNetworkPath, _loadedTerrainPath, displayLabel);
        await SendStartupStateAsync();
    }

    private async Task FocusBoundsAsync(StandaloneDataBounds bounds)
    {
        // Lower-case names are spelled out because this serialization uses default options.
        var boundsJson = JsonSerializer.Serialize(new
        {
            minLon = bounds.MinLon,
            maxLon = bounds.MaxLon,
            minLat = bounds.MinLat,
            maxLat = bounds.MaxLat,
        });
        var script = "window.focusBounds && window.focusBounds(" + boundsJson + ");";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// Pushes one frame. Ignored without a document or static mesh, or for an index outside the
    /// frame list. The four per-cell arrays are base64-encoded once and shared by the legacy and
    /// artifact sends; the index is recorded as delivered before sending, and the cache around it
    /// is trimmed last.
    /// </summary>
    private async Task SendFrameAsync(int frameIndex)
    {
        if (_document?.Frames is null || _standaloneStaticMeshPayload is null)
        {
            return;
        }

        if (frameIndex < 0 || frameIndex >= _document.Frames.Count)
        {
            return;
        }

        var staticMesh = _standaloneStaticMeshPayload;
        var frame = _document.Frames[frameIndex];
        var depthsBase64 = AquaViewStandalonePayloadEncoding.EncodeFloatArray(frame.Depths);
        var velocitiesBase64 = AquaViewStandalonePayloadEncoding.EncodeFloatArray(frame.Velocities);
        var anglesBase64 = AquaViewStandalonePayloadEncoding.EncodeFloatArray(frame.Angles);
        var maxDepthsBase64 = AquaViewStandalonePayloadEncoding.EncodeFloatArray(frame.MaxDepths);
        var timestampLabel = GetTimelineLabel(frame.Index);
        _standaloneDeliveredFrameIndices.Add(frameIndex);

        // staticMeshAvailable is true here because the check above already returned when the
        // payload was missing.
        var suppressLegacyFrameSend = ShouldSuppressStandaloneLegacyFloodFrameSend(
            ShouldSendStandaloneFloodFrameArtifactCapability(),
            ShouldUseStandaloneFloodFrameArtifactsOnly(),
            staticMeshAvailable: true);

        if (suppressLegacyFrameSend)
        {
            Debug.WriteLine($"[AquaView Perf] loadFloodFrame skipped frame={frameIndex} reason=artifact-only");
        }
        else
        {
            // The legacy payload carries the static polygon, ring offset and centroid arrays with
            // every frame.
            var responsePayload = StandaloneFloodFramePayloadBuilder.Build(
                frame.Index,
                frame.Timestamp,
                staticMesh.MeshCount,
                depthsBase64,
                velocitiesBase64,
                anglesBase64,
                maxDepthsBase64,
                staticMesh.PolygonCoords,
                staticMesh.RingOffsets,
                staticMesh.CentroidCoords,
                _viewerSettings.Symbology?.DisplayMode,
                timestampLabel);
            var serializeStopwatch = Stopwatch.StartNew();
            var payloadJson = JsonSerializer.Serialize(responsePayload);
            serializeStopwatch.Stop();

            var scriptStopwatch = Stopwatch.StartNew();
            var script = "window.loadFloodFrame && window.loadFloodFrame(" + payloadJson + ");";
            await ExecuteScriptSafeAsync(script);
            scriptStopwatch.Stop();

            var payloadBytes = Encoding.UTF8.GetByteCount(payloadJson);
            Debug.WriteLine(
                $"[AquaView Perf] loadFloodFrame frame={frameIndex} payloadBytes={payloadBytes} serializeMs={serializeStopwatch.Elapsed.TotalMilliseconds:F2} scriptMs={scriptStopwatch.Elapsed.TotalMilliseconds:F2}");
        }

        await SendStandaloneFloodFrameArtifactAsync(
            frame.Index,
            frame.Timestamp,
            depthsBase64,
            velocitiesBase64,
            anglesBase64,
            maxDepthsBase64,
            timestampLabel);
        await EvictStandaloneFrameCacheAsync(frameIndex);
    }

    /// <summary>
    /// clearAll evicts every delivered index. Otherwise indices outside max(0, current-2) to
    /// current+6 are evicted: with current 1 and delivered {0, 5, 9} the window is 0 to 7, so only
    /// 9 goes. Nothing is sent when nothing qualifies.
    /// </summary>
    private async Task EvictStandaloneFrameCacheAsync(int currentFrame = 0, bool clearAll = false)
    {
        List<int> indicesToEvict;
        if (clearAll)
        {
            indicesToEvict = _standaloneDeliveredFrameIndices.ToList();
            _standaloneDeliveredFrameIndices.Clear();
        }
        else
        {
            var minFrame = Math.Max(0, currentFrame - StandaloneFrameEvictionBack);
            var maxFrame = currentFrame + StandaloneFrameEvictionForward;
            indicesToEvict = _standaloneDeliveredFrameIndices.Where(index => index < minFrame || index > maxFrame).ToList();

            foreach (var index in indicesToEvict)
            {
                _standaloneDeliveredFrameIndices.Remove(index);
            }
        }

        if (indicesToEvict.Count == 0)
        {
            return;
        }

        var evictJson = JsonSerializer.Serialize(indicesToEvict);
        var script = "window.evictFrameCache && window.evictFrameCache(" + evictJson + ");";
        await ExecuteScriptSafeAsync(script);
    }

    /// <summary>
    /// Empty when there is no label array or the index falls outside it.
    /// </summary>
    private string GetTimelineLabel(int frameIndex)
    {
        if (_document?.Timeline?.Labels is null)
        {
            return string.Empty;
        }

        return frameIndex >= 0 && frameIndex < _document.Timeline.Labels.Length
            ? _document.Timeline.Labels[frameIndex]
            : string.Empty;
    }

    /// <summary>
    /// Builds one array of per-cell maxima over every frame's Depths and MaxDepths and assigns it
    /// to every frame. Its length is the longest Depths or MaxDepths array; non-finite values are
    /// skipped and entries start at 0, so cells never above 0 stay 0. Example: depths [0.2, 1.0]
    /// and [0.5, 0.3] give [0.5, 1.0].
    /// </summary>
    private static void EnsureGlobalMaxDepths(AquaViewStandaloneModel document)
    {
        if (document.Frames is null || document.Frames.Count == 0)
            return;

        int meshCount = 0;
        foreach (var frame in document.Frames)
        {
            if (frame.Depths is not null && frame.Depths.Length > meshCount)
                meshCount = frame.Depths.Length;
            if (frame.MaxDepths is not null && frame.MaxDepths.Length > meshCount)
                meshCount = frame.MaxDepths.Length;
        }

        if (meshCount == 0)
            return;

        var globalMaxDepths = new float[meshCount];

        foreach (var frame in document.Frames)
        {
            if (frame.Depths is not null)
            {
                var len = Math.Min(meshCount, frame.Depths.Length);
                for (var i = 0; i < len; i++)
                {
                    var depth = frame.Depths[i];
                    if (float.IsFinite(depth) && depth > globalMaxDepths[i])
                        globalMaxDepths[i] = depth;
                }
            }
            if (frame.MaxDepths is not null)
            {
                var len = Math.Min(meshCount, frame.MaxDepths.Length);
                for (var i = 0; i < len; i++)
                {
                    var depth = frame.MaxDepths[i];
                    if (float.IsFinite(depth) && depth > globalMaxDepths[i])
                        globalMaxDepths[i] = depth;
                }
            }
        }

        foreach (var frame in document.Frames)
        {
            // Intentionally share the same backing array across all frames to keep memory
            // usage low; do not mutate MaxDepths in place after EnsureGlobalMaxDepths.
            frame.MaxDepths = globalMaxDepths;
        }
    }

    /// <summary>
    /// Uses the manifest entry trimmed, or the default name when blank, and resolves it against the
    /// scenario root through ResolveContainedPath.
    /// </summary>
    private static string ResolveScenarioFilePath(string scenarioRoot, string? configuredPath, string defaultFileName)
    {
        var relativePath = string.IsNullOrWhiteSpace(configuredPath)
            ? defaultFileName
            : configuredPath.Trim();

        return AquaViewStandaloneScenarioPaths.ResolveContainedPath(scenarioRoot, relativePath, "file");
    }

    /// <summary>
    /// Central gate for page scripts: returns without running anything before initialization, after
    /// close and after a blocking process failure. Script results are discarded.
    /// </summary>
    private async Task ExecuteScriptSafeAsync(string script)
    {
        if (!_webViewReady || _webView.CoreWebView2 is null)
        {
            return;
        }

        await _webView.CoreWebView2.ExecuteScriptAsync(script);
    }

    private Task PostWebMessageSafeAsync(object payload)
    {
        if (!_webViewReady || _webView.CoreWebView2 is null)
        {
            return Task.CompletedTask;
        }

        var json = JsonSerializer.Serialize(payload, JsSerializerOptions);
        _webView.CoreWebView2.PostWebMessageAsJson(json);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Clears all six draft fields; called when a folder opens, after a draft becomes a session,
    /// and when the project closes.
    /// </summary>
    private void ClearStartupManualDraft()
    {
        _startupDraftFloodPath = null;
        _startupDraftFloodSummary = null;
        _startupDraftNetworkPath = null;
        _startupDraftNetworkSummary = null;
        _startupDraftTerrainPath = null;
        _startupDraftTerrainSummary = null;
    }

    /// <summary>
    /// None before anything is opened and after close, Project once a scenario loads, Manual once a
    /// manual load or draft session starts.
    /// </summary>
    private enum StandaloneSessionMode
    {
        None,
        Project,
        Manual,
    }
}
