/*
 * Connects a dashboard page hosted in WebView2 to the project data behind it. Requests from the
 * page carry a requestId and a capabilityId. Reads go through the AquaTwin API, a style library
 * service, map layer readers or `_readGateway`, and writes go through a style session or
 * `_viewerDataSource`. Results go back as web messages or injected scripts that carry the same
 * requestId, so the page can match each reply to its request. Most reads and writes first check
 * `_projectOpened` and use `_selectedProjectFolder` and `_projectType`. Branding and folder
 * pickers run dialogs on the UI thread and post the user's choice back to the page.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using AquaTwinAPI.Clients.AquaView;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.Application;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebHost;
using CyneTra.AssetModule;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace CyneTra.ArcGISProUI.AquaViewHost;

public partial class frmDashboardViewer : Form
{
    /// <summary>
    /// Throws unless three things match: the project folder open in ProjectService and the
    /// dashboard's selected folder, the active scenario and the metadata's scenario, and
    /// `_projectType` and the metadata domain. Both folders are first passed through
    /// ResolveApiProjectPath with the same project type, so they are compared in the same form.
    /// </summary>
    private void ValidateNativeGraphContext(AquaViewMapDisplayRunMetadataV1 metadata)
    {
        var activeProjectPath = ResolveApiProjectPath(
            ProjectService.GetInstance()?.GetProjectFolder(false) ?? "",
            _projectType);
        var requestedProjectPath = ResolveApiProjectPath(
            _selectedProjectFolder!,
            _projectType);

        // Both paths are made absolute and trailing separators are trimmed before a
        // case-insensitive compare, so "C:\Proj\" and "c:\proj" count as the same project. A blank
        // active path counts as no match, without being compared.
        var activeProject = !string.IsNullOrWhiteSpace(activeProjectPath) &&
                            string.Equals(
                                Path.GetFullPath(activeProjectPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                                Path.GetFullPath(requestedProjectPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                                StringComparison.OrdinalIgnoreCase);
        // GetActiveScenarioName already normalizes its value, and the metadata name is normalized
        // the same way, so a blank name on either side becomes "Base". A null metadata scenario
        // therefore matches an active scenario named "Base".
        var activeScenario = GetActiveScenarioName();
        var activeScenarioMatches = string.Equals(
            activeScenario,
            NormalizeScenarioName(metadata.ScenarioName),
            StringComparison.OrdinalIgnoreCase);

        if (!activeProject ||
            !activeScenarioMatches ||
            !string.Equals(_projectType, metadata.Domain, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "The active project or scenario has changed. Refresh the dashboard before opening a graph.");
        }
    }

    /// <summary>
    /// Extracts a string "category" and "message" from a viewer diagnostic. A missing or non-string
    /// message falls back to the whole element's JSON text, and a missing category becomes empty.
    /// JsonElement.TryGetProperty throws when the element is not an object, for example an array or
    /// a bare string. The catch handles that case by returning the serialized element under
    /// `rootSerialized`.
    /// </summary>
    private static object? TryBuildViewerDiagnosticDetails(JsonElement root)
    {
        try
        {
            var category = root.TryGetProperty("category", out var categoryElement) &&
                           categoryElement.ValueKind == JsonValueKind.String
                ? categoryElement.GetString() ?? string.Empty
                : string.Empty;
            var message = root.TryGetProperty("message", out var messageElement) &&
                          messageElement.ValueKind == JsonValueKind.String
                ? messageElement.GetString() ?? string.Empty
                : root.ToString();
            return new
            {
                category,
                message
            };
        }
        catch
        {
            return new { rootSerialized = root.ToString() };
        }
    }


    private async Task SendViewerSettingsAsync()
    {
        // Normalize is applied to the defaults before sending, so the page gets settings in the
        // same normalized shape it would get from any other source.
        var settings = AquaViewViewerSettings.Normalize(AquaViewViewerSettings.CreateDefault());
        var settingsJson = JsonSerializer.Serialize(settings, JsonOptions);
        // The settings are stored on `window.__pendingViewerSettings` as well as passed to
        // setViewerSettings. The call only happens if that function exists, so the stored value is
        // still there for a page script that has not defined it yet.
        var script = $"window.__pendingViewerSettings = {settingsJson}; " +
                     $"window.setViewerSettings && window.setViewerSettings({settingsJson});";
        await ExecuteScriptSafeAsync(script);
    }

    private static string? GetActiveScenarioName()
    {
        // A missing AssetService, registration info or scenario all lead to null here, which
        // NormalizeScenarioName turns into "Base".
        var scenarioName = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario;
        return NormalizeScenarioName(scenarioName);
    }

    /// <summary>
    /// Turns a scenario name into a form safe for a file name. Blank input becomes "Base", and
    /// other input is trimmed with each invalid file-name character replaced by an underscore. For
    /// example, "  Plan:A " becomes "Plan_A".
    /// </summary>
    private static string NormalizeScenarioName(string? scenarioName)
    {
        var normalized = string.IsNullOrWhiteSpace(scenarioName) ? "Base" : scenarioName.Trim();
        foreach (var invalid in Path.GetInvalidFileNameChars())
        {
            normalized = normalized.Replace(invalid, '_');
        }

        // This second check returns "Base" instead of a blank value if the replacement loop
        // somehow left nothing usable.
        return string.IsNullOrWhiteSpace(normalized) ? "Base" : normalized;
    }

    /// <summary>
    /// Pushes the network overlay configuration to the page. Any failure, whether in reading the
    /// payload, in normalizing it or in running the script, falls back to an empty asset list. The
    /// page therefore always receives some configuration.
    /// </summary>
    private async Task SendDashboardNetworkConfigAsync()
    {
        try
        {
            var payload = ReadRequiredApiPayload<AquaViewNetworkConfigPayload>("aquaview.networkAssets.read");
            var configJson = NormalizeDashboardNetworkConfigJson(payload.Json);
            // The JSON is Base64-encoded from UTF-8 bytes and decoded in the page with atob.
            // Quotes, backslashes or newlines in the JSON can then never end the single-quoted
            // script literal early.
            var encodedConfig = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(configJson));
            var script = $"window.__pendingNetworkOverlayConfig = atob('{encodedConfig}'); " +
                         $"if (window.setNetworkOverlayConfig) window.setNetworkOverlayConfig(window.__pendingNetworkOverlayConfig);";
            await ExecuteScriptSafeAsync(script);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[AquaView Dashboard] Network config unavailable: {ex.Message}");
            var encodedConfig = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"assets\":[]}"));
            var script = $"window.__pendingNetworkOverlayConfig = atob('{encodedConfig}'); " +
                         $"if (window.setNetworkOverlayConfig) window.setNetworkOverlayConfig(window.__pendingNetworkOverlayConfig);";
            await ExecuteScriptSafeAsync(script);
        }
    }

    /// <summary>
    /// Answers the page's loadNetworkAssets request. The request id is read before the try block so
    /// the catch can still reply to the same request. The API read runs on the thread pool, so a
    /// slow read does not hold up the caller's thread.
    /// </summary>
    private async Task SendNetworkAssetsAsync(JsonElement request)
    {
        var requestId = TryReadRequestId(request);
        try
        {
            var arguments = BuildNetworkRequestArguments(request);
            LogDashboardDiagnostic("network-assets-request", new { requestId, arguments });
            var result = await Task.Run(() => ReadApiResult(
                "aquaview.networkAssets.read",
                arguments));
            if (!IsSuccess(result) ||
                result.Payload is not AquaViewNetworkAssetsPayload payload)
            {
                Debug.WriteLine($"[AquaView Dashboard] Network assets unavailable: {result.Message}");
                LogDashboardDiagnostic("network-assets-response-unavailable", new { requestId, result.Message });
                // A "timed out" message returns with no reply at all, so the page gets no empty
                // asset list for that request. Every other failure is answered with an empty list.
                if (!string.IsNullOrWhiteSpace(result.Message) &&
                    result.Message.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return;
                }
                // The doubled braces give literal braces in the script. For request 7 the script
                // becomes `loadNetworkAssets(7, {"requestId":7,"assets":[]})`, which passes an
                // object literal, whereas the success path passes a string decoded by atob.
                var unavailableScript = $"window.loadNetworkAssets && window.loadNetworkAssets({requestId}, {{\"requestId\":{requestId},\"assets\":[]}});";
                await ExecuteScriptSafeAsync(unavailableScript);
                return;
            }

            // A blank payload is replaced by a minimal JSON object with the payload's own request
            // id and no assets, so the normalizing and summarizing steps always get valid JSON.
            var payloadJson = string.IsNullOrWhiteSpace(payload.Json)
                ? $"{{\"requestId\":{payload.RequestId},\"assets\":[]}}"
                : payload.Json;
            // The mapped length field is read once and used for both normalizing and summarizing,
            // so the payload sent and the cached summary use the same field.
            var mappedLengthField = GetDashboardPrimaryNetworkLengthField();
            payloadJson = NormalizeDashboardNetworkPayloadJson(payloadJson, mappedLengthField);
            var primarySummary = SummarizePrimaryNetworkAsset(payloadJson, mappedLengthField);
            // The cached summary is only overwritten when a new one is produced. A response
            // without a primary asset keeps the previous summary.
            if (primarySummary is not null)
            {
                _lastPrimaryNetworkSummary = primarySummary;
            }
            LogDashboardDiagnostic("network-assets-response", new
            {
                requestId = payload.RequestId,
                jsonLength = payloadJson.Length,
                assetCount = TryReadNetworkAssetCount(payloadJson),
                mappedLengthField,
                primarySummary
            });
            var encodedPayload = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(payloadJson));
            var script = $"window.loadNetworkAssets && window.loadNetworkAssets({payload.RequestId}, atob('{encodedPayload}'));";
            await ExecuteScriptSafeAsync(script);
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"[AquaView Dashboard] Network assets unavailable: {ex.Message}");
            var script = $"window.loadNetworkAssets && window.loadNetworkAssets({requestId}, {{\"requestId\":{requestId},\"assets\":[]}});";
            await ExecuteScriptSafeAsync(script);
        }
    }

    /// <summary>
    /// Central handler for page read requests, choosing a path by capabilityId. The style-library
    /// and map-contents reads post their own result objects directly. Network-asset reads, AquaView
    /// API capabilities and all other gateway capabilities produce a ReadResult. The frame read
    /// uses a hand-built envelope that carries transport timings, and every other result is posted
    /// as one message.
    /// </summary>
    private async Task SendAquaTwinReadResultAsync(JsonElement root)
    {
        // These timers and locals feed the transportPerformance block of frame reads.
        // workerQueueMs and apiReadMs are assigned inside the Task.Run lambda and read after it
        // has been awaited.
        var transportTimer = Stopwatch.StartNew();
        var receivedAtUnixMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        double workerQueueMs = 0;
        double apiReadMs = 0;
        var requestId = TryReadRequestId(root);
        var capabilityId = root.TryGetProperty("capabilityId", out var capabilityElement) &&
                           capabilityElement.ValueKind == JsonValueKind.String
            ? capabilityElement.GetString() ?? string.Empty
            : string.Empty;
        // The arguments are cloned so they stay valid once the message's JsonDocument is gone,
        // because they are used later inside Task.Run. When the request has no "arguments"
        // property, an empty object is used.
        var argumentsElementClone = root.TryGetProperty("arguments", out var argumentElement)
            ? argumentElement.Clone()
            : JsonDocument.Parse("{}").RootElement.Clone();

        if (string.Equals(
                capabilityId,
                "aquaview.mapDisplay.styleLibrary.read",
                StringComparison.Ordinal))
        {
            // When the project is not open, an Unavailable result is built directly and nothing is
            // queued on the thread pool.
            var libraryResult = _projectOpened
                ? await Task.Run(() => MapDisplayStyleLibraryService.Read(
                    _selectedProjectFolder!,
                    argumentsElementClone))
                : MapDisplayStyleLibraryResult.Unavailable(
                    "AquaTwin dashboard project is not ready.");
            await PostWebMessageSafeAsync(new
            {
                type = "aquaTwinReadResult",
                requestId,
                result = libraryResult
            });
            return;
        }

        if (capabilityId == "aquaview.mapDisplay.contents.read")
        {
            // The two branches yield different shapes, either the layer reader's result or a plain
            // not-ready object, and both are posted unchanged as `result`.
            var contents = _projectOpened
                ? await ArcGisMapDisplayOtherLayers.ReadAsync(argumentsElementClone)
                : new
                {
                    status = "not-ready",
                    message = "The dashboard project is not ready."
                };
            await PostWebMessageSafeAsync(new
            {
                type = "aquaTwinReadResult",
                requestId,
                result = contents
            });

            return;
        }

        ReadResult result;
        if (!_projectOpened)
        {
            // The provenance records which capability was refused and names this host and handler.
            // The reply is a normal read result with a not-ready outcome, not an error.
            result = ReadResult.NotReady(
                new { projectOpened = false },
                new ReadProvenance
                {
                    CapabilityId = capabilityId,
                    Source = "AquaViewArcGisDashboard",
                    Handler = "requestAquaTwinRead"
                },
                "AquaTwin dashboard project is not ready.");
        }
        else
        {
            try
            {
                var isValveCriticalityRead = string.Equals(
                    capabilityId,
                    "aquaview.valveCriticality.read",
                    StringComparison.Ordinal);
                // Valve criticality reads send staged progress to the page at 5, 25 and 80 percent
                // here, and at 95 percent after the branch.
                if (isValveCriticalityRead)
                {
                    await SendDashboardLoadingProgressAsync(
                        requestId,
                        capabilityId,
                        "Starting Valve Criticality load",
                        "Preparing Valve Criticality report request...",
                        5);
                }
                if (string.Equals(
                        capabilityId,
                        "aquaview.networkAssets.read",
                        StringComparison.Ordinal))
                {
                    var networkArguments = BuildNetworkRequestArguments(argumentsElementClone);
                    // Network assets requested through this generic channel use the same argument
                    // building as SendNetworkAssetsAsync. Their API result is then converted with
                    // ToDashboardNetworkReadResult, not ToReadResult.
                    result = await Task.Run(() => ToDashboardNetworkReadResult(ReadApiResult(
                        capabilityId,
                        networkArguments)));
                }
                else if (IsAquaViewCapability(capabilityId))
                {
                    var readArguments = BuildDashboardReadArguments(
                        capabilityId,
                        argumentsElementClone);
                    var apiArguments = ToArgumentDictionary(readArguments);
                    if (isValveCriticalityRead)
                    {
                        await SendDashboardLoadingProgressAsync(
                            requestId,
                            capabilityId,
                            "Reading Valve Criticality report",
                            "Reading pounded areas, customer counts, and network references...",
                            25);
                    }
                    var progressFailureLogged = false;
                    // A progress callback is only created for the geometry, run-metadata and
                    // statistics capabilities listed here. Every other capability passes null to
                    // ReadApiResult.
                    Action<string, int, int>? assetProgress = capabilityId is
                        "aquaview.sewerSimulation.geometry.read" or
                        "aquaview.mapDisplay.runMetadata.read" or
                        "aquaview.mapDisplay.staticGeometry.read" or
                        "aquaview.mapDisplay.staticGeometry3d.read" or
                        "aquaview.mapDisplay.statistics.read" or
                        "aquaview.mapDisplay.statistics.batch.read"
                        ? (assetType, loaded, total) =>
                        {
                            try
                            {
                                // The callback is a void Action, so it waits synchronously for the
                                // post to finish before returning to the reader.
                                PostWebMessageSafeAsync(new
                                {
                                    type = "aquaTwinReadProgress",
                                    requestId,
                                    capabilityId,
                                    assetType,
                                    loaded,
                                    total
                                }).GetAwaiter().GetResult();
                            }
                            catch (Exception ex)
                            {
                                // Only the first failed progress post is written to the dashboard
                                // diagnostic log, which keeps one failing read from flooding it.
                                // Every failure still goes to Debug output.
                                if (!progressFailureLogged)
                                {
                                    progressFailureLogged = true;
                                    LogDashboardDiagnostic("map-display-progress-post-error", new
                                    {
                                        requestId,
                                        capabilityId,
                                        ex.Message
                                    });
                                }
                                Debug.WriteLine($"[AquaView Dashboard] Map Display progress unavailable: {ex.Message}");
                            }
                        }
                        : null;
                    // workerQueueMs is the delay between queuing the work and a pool thread
                    // starting it, and apiReadMs is the API call alone. For example, queuing at 12
                    // ms and starting at 15 ms gives 3 ms of queue time.
                    var queuedAtMs = transportTimer.Elapsed.TotalMilliseconds;
                    result = await Task.Run(() =>
                    {
                        workerQueueMs = transportTimer.Elapsed.TotalMilliseconds - queuedAtMs;
                        var apiReadTimer = Stopwatch.StartNew();
                        var apiResult = ToReadResult(ReadApiResult(
                            capabilityId,
                            apiArguments,
                            assetProgress));
                        apiReadMs = apiReadTimer.Elapsed.TotalMilliseconds;
                        return apiResult;
                    });
                    if (isValveCriticalityRead)
                    {
                        await SendDashboardLoadingProgressAsync(
                            requestId,
                            capabilityId,
                            "Preparing dashboard layers",
                            "Preparing pounded area layer, labels, and customer type metrics...",
                            80);
                    }
                }
                else
                {
                    // Capabilities that are not AquaView API capabilities go through
                    // `_readGateway` with HostKind "arcgis". The total-length aggregate probe is
                    // logged before the read and the outcome after it.
                    var readArguments = BuildDashboardReadArguments(
                        capabilityId,
                        argumentsElementClone);
                    LogDashboardAggregateLengthProbe(
                        capabilityId,
                        readArguments,
                        _selectedProjectFolder!,
                        _projectType);
                    result = await Task.Run(() => _readGateway.Read(new ReadRequest
                    {
                        CapabilityId = capabilityId,
                        HostKind = "arcgis",
                        Arguments = readArguments
                    }));

                    LogDashboardAggregateLengthResult(capabilityId, readArguments, result);
                    // A total-length aggregate read whose outcome is anything but "success" is
                    // replaced by a fallback result. If building the fallback throws, the error is
                    // logged and rethrown, and the outer catch turns it into an InvalidRequest
                    // result.
                    if (IsDashboardTotalLengthAggregateRequest(capabilityId, readArguments) &&
                        !string.Equals(result.Outcome, "success", StringComparison.Ordinal))
                    {
                        try
                        {
                            result = BuildDashboardTotalLengthAggregateFallbackResult(capabilityId);
                        }
                        catch (Exception fallbackEx)
                        {
                            LogDashboardDiagnostic("dashboard-aggregate-length-fallback-error", new
                            {
                                fallbackEx.Message,
                                ExceptionType = fallbackEx.GetType().FullName
                            });
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception on the read paths becomes an InvalidRequest result carrying the
                // message, so the page still receives a reply for its requestId.
                result = ReadResult.InvalidRequest(capabilityId, ex.Message);
            }
        }

        // This step runs after every branch, so a valve criticality request gets the 95 percent
        // stage even when the project is not open or the read failed.
        if (string.Equals(
                capabilityId,
                "aquaview.valveCriticality.read",
                StringComparison.Ordinal))
        {
            await SendDashboardLoadingProgressAsync(
                requestId,
                capabilityId,
                "Loading Valve Criticality dashboard",
                "Preparing results for display...",
                95);
        }

        // Frame reads are posted as raw JSON so timing data can be added to the serialized result.
        // Serialization happens before switching to the UI thread, so its cost is measured apart
        // from the WebView write.
        if (capabilityId == "aquaview.mapDisplay.frame.read")
        {
            var beforeSerializeMs = transportTimer.Elapsed.TotalMilliseconds;
            var resultJson = JsonSerializer.Serialize(result, JsonOptions);
            var serializeMs = transportTimer.Elapsed.TotalMilliseconds - beforeSerializeMs;
            var dispatchAtMs = transportTimer.Elapsed.TotalMilliseconds;

            await RunOnUiThreadAsync(() =>
            {
                // When the WebView is not ready, the frame result is dropped and the page gets no
                // reply for this request.
                if (!_webViewReady || webView.CoreWebView2 is null)
                {
                    return Task.CompletedTask;
                }

                var sentAtUnixMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var performance = new
                {
                    uiBridgeMs = root.TryGetProperty("sentAtUnixMs", out var sentAtElement) &&
                                 sentAtElement.TryGetInt64(out var sentAtMs)
                        ? (double?)Math.Max(0L, receivedAtUnixMs - sentAtMs)
                        : (double?)null,
                    workerQueueMs,
                    apiReadMs,
                    resultSerializationMs = beforeSerializeMs,
                    serializeMs,
                    webViewWriteMs = transportTimer.Elapsed.TotalMilliseconds - dispatchAtMs,
                    hostCompletedAtUnixMs = sentAtUnixMs
                };
                var performanceJson = JsonSerializer.Serialize(performance, JsonOptions);
                // Dropping the last character removes the serialized object's closing brace so
                // another property can be added. For example, `{"outcome":"x"}` becomes
                // `{"outcome":"x","transportPerformance":{...}}`. This requires the result to
                // serialize as a JSON object.
                var resultJsonWithPerformance = resultJson[..^1] +
                    ",\"transportPerformance\":" + performanceJson + "}";
                // requestId is formatted with the invariant culture so the envelope holds a plain
                // JSON number.
                var envelope = "{\"type\":\"aquaTwinReadResult\",\"requestId\":" +
                    requestId.ToString(CultureInfo.InvariantCulture) +
                    ",\"result\":" + resultJsonWithPerformance + "}";
                webView.CoreWebView2.PostWebMessageAsJson(envelope);
                return Task.CompletedTask;
            }, false);
            return;
        }

        await PostWebMessageSafeAsync(new
        {
            type = "aquaTwinReadResult",
            requestId,
            result
        });
    }

    /// <summary>
    /// Handles page write requests. A closed project gives NotReady, and a style-library write
    /// posts its own result. The three waterUdf writes go to `_viewerDataSource`, and any other
    /// capability gets NotSupported. Every path posts an "aquaTwinWriteResult" message with the
    /// request's id.
    /// </summary>
    private async Task SendAquaTwinWriteResultAsync(JsonElement root)
    {
        var requestId = TryReadRequestId(root);
        var capabilityId = root.TryGetProperty("capabilityId", out var capabilityElement) &&
                           capabilityElement.ValueKind == JsonValueKind.String
            ? capabilityElement.GetString() ?? string.Empty
            : string.Empty;

        AquaViewReadResult result;
        if (!_projectOpened)
        {
            result = AquaViewReadResult.NotReady(
                capabilityId,
                nameof(frmDashboardViewer),
                "AquaTwin dashboard project is not ready.");
        }
        else if (string.Equals(
                     capabilityId,
                     "aquaview.mapDisplay.styleLibrary.write",
                     StringComparison.Ordinal))
        {
            try
            {
                var argumentsElement = root.TryGetProperty("arguments", out var argumentElement)
                    ? argumentElement.Clone()
                    : JsonDocument.Parse("{}").RootElement.Clone();
                // `_isClosing` is checked on the worker thread, just before the write. A style
                // session, when one is set and returns a result, takes precedence over writing
                // through the style library service. If the session is null or returns null, the
                // service is used.
                var libraryResult = await Task.Run(() =>
                    _isClosing
                        ? MapDisplayStyleLibraryResult.Unavailable("The dashboard is closing.")
                        : _automationStyleSession?.Write(argumentsElement)
                          ?? MapDisplayStyleLibraryService.Write(
                              _selectedProjectFolder!,
                              argumentsElement));
                await PostWebMessageSafeAsync(new
                {
                    type = "aquaTwinWriteResult",
                    requestId,
                    result = libraryResult
                });
                return;
            }
            catch (Exception ex)
            {
                await PostWebMessageSafeAsync(new
                {
                    type = "aquaTwinWriteResult",
                    requestId,
                    result = MapDisplayStyleLibraryResult.Error(ex.Message)
                });
                return;
            }
        }
        else if (!string.Equals(
                     capabilityId,
                     "aquaview.waterUdf.fieldMeasurements.write",
                     StringComparison.Ordinal) &&
                 !string.Equals(
                     capabilityId,
                     "aquaview.waterUdf.sequenceComment.write",
                     StringComparison.Ordinal) &&
                 !string.Equals(
                     capabilityId,
                     "aquaview.waterUdf.style.write",
                     StringComparison.Ordinal))
        {
            result = AquaViewReadResult.NotSupported(capabilityId);
        }
        else
        {
            try
            {
                // This element is not cloned because it is only read synchronously. GetRawText
                // runs before Task.Run, so only the deserialized request is captured by the
                // lambda.
                var argumentsElement = root.TryGetProperty("arguments", out var argumentElement)
                    ? argumentElement
                    : JsonDocument.Parse("{}").RootElement;
                if (string.Equals(
                        capabilityId,
                        "aquaview.waterUdf.style.write",
                        StringComparison.Ordinal))
                {
                    // A JSON null in the arguments deserializes to null and is replaced with an
                    // empty request, so the data source always receives an object.
                    var request = JsonSerializer.Deserialize<AquaViewWaterUdfStyleWriteRequest>(
                                      argumentsElement.GetRawText(),
                                      JsonOptions)
                                  ?? new AquaViewWaterUdfStyleWriteRequest();
                    result = await Task.Run(() => _viewerDataSource.SaveWaterUdfStyle(request));
                }
                else if (string.Equals(
                             capabilityId,
                             "aquaview.waterUdf.sequenceComment.write",
                             StringComparison.Ordinal))
                {
                    var request = JsonSerializer.Deserialize<AquaViewWaterUdfSequenceCommentWriteRequest>(
                                      argumentsElement.GetRawText(),
                                      JsonOptions)
                                  ?? new AquaViewWaterUdfSequenceCommentWriteRequest();
                    result = await Task.Run(() => _viewerDataSource.SaveWaterUdfSequenceComment(request));
                }
                else
                {
                    var request = JsonSerializer.Deserialize<AquaViewWaterUdfFieldMeasurementsWriteRequest>(
                                      argumentsElement.GetRawText(),
                                      JsonOptions)
                                  ?? new AquaViewWaterUdfFieldMeasurementsWriteRequest();
                    result = await Task.Run(() => _viewerDataSource.SaveWaterUdfFieldMeasurements(request));
                }
            }
            catch (Exception ex)
            {
                // A deserialization or save failure is reported as InvalidRequest with the
                // exception message, and it is still posted below.
                result = AquaViewReadResult.InvalidRequest(capabilityId, ex.Message);
            }
        }

        await PostWebMessageSafeAsync(new
        {
            type = "aquaTwinWriteResult",
            requestId,
            result
        });
    }

    private async Task SendDashboardLoadingProgressAsync(
        int requestId,
        string capabilityId,
        string stage,
        string message,
        int percent)
    {
        await PostWebMessageSafeAsync(new
        {
            type = "setDashboardLoadingProgress",
            requestId,
            capabilityId,
            stage,
            message,
            percent = Math.Max(0, Math.Min(100, percent))
        });
    }

    private async Task SendDashboardProjectCategoryAsync()
    {
        await PostWebMessageSafeAsync(new
        {
            type = "setDashboardProjectCategory",
            project = _projectType,
            showGproLicense = CyneTra.AssetModule.AssetModule.IsWaterProLicenseEligible()
        });
    }

    private async Task SendDashboardBrandingAsync()
    {
        // Both the configured logo path and a data URL for the logo are sent, so the page can show
        // the path and render the image.
        await PostWebMessageSafeAsync(new
        {
            type = "setDashboardBranding",
            logoPath = ResolveConfiguredDashboardLogoPath(),
            logoDataUrl = ResolveDashboardLogoDataUrl()
        });
    }

    private Task BrowseDashboardBrandingLogoAsync(JsonElement root)
    {
        // The dialog starts from the path the page sent, or from the configured logo path when the
        // page sent none.
        var currentLogoPath = root.TryGetProperty("logoPath", out var logoPathElement) &&
                              logoPathElement.ValueKind == JsonValueKind.String
            ? logoPathElement.GetString()?.Trim() ?? string.Empty
            : ResolveConfiguredDashboardLogoPath();

        return RunOnUiThreadAsync(async () =>
        {
            // The dialog is shown on the UI thread with the form as owner. An existing current
            // logo is preselected and its folder opened.
            using var dialog = new OpenFileDialog
            {
                Title = "Select Project Logo Image",
                Filter = "Image files (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files (*.*)|*.*",
                CheckFileExists = true,
                Multiselect = false,
                FileName = File.Exists(currentLogoPath) ? currentLogoPath : string.Empty
            };

            if (File.Exists(currentLogoPath))
            {
                dialog.InitialDirectory = Path.GetDirectoryName(currentLogoPath) ?? string.Empty;
            }

            // Cancelling posts nothing. A chosen file is only sent back to the page as a
            // selection, and storing it is left to SaveDashboardBrandingAsync.
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            await PostWebMessageSafeAsync(new
            {
                type = "setDashboardBrandingSelection",
                logoPath = dialog.FileName
            });
        }, false);
    }

    private Task BrowseDashboardExportFolderAsync(JsonElement root)
    {
        var currentDestinationFolder = root.TryGetProperty("destinationFolder", out var destinationFolderElement) &&
                                       destinationFolderElement.ValueKind == JsonValueKind.String
            ? destinationFolderElement.GetString()?.Trim() ?? string.Empty
            : string.Empty;

        return RunOnUiThreadAsync(async () =>
        {
            // OpenFileDialog is used as a folder picker. With a placeholder file name,
            // CheckFileExists off and ValidateNames off, the user can confirm a folder without
            // choosing a file.
            using var dialog = new OpenFileDialog
            {
                Title = "Select Dashboard Export Folder",
                CheckFileExists = false,
                CheckPathExists = true,
                ValidateNames = false,
                FileName = "Select Folder"
            };

            // The starting folder is the page's requested folder if it exists, otherwise the
            // selected project folder if it exists, and otherwise the dialog's default.
            var initialDirectory = Directory.Exists(currentDestinationFolder)
                ? currentDestinationFolder
                : Directory.Exists(_selectedProjectFolder!)
                    ? _selectedProjectFolder!
                    : string.Empty;
            if (!string.IsNullOrWhiteSpace(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }

            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            // The chosen folder is the directory part of the returned name. For example,
            // "C:\Exports\Select Folder" gives "C:\Exports".
            var selectedFolder = Path.GetDirectoryName(dialog.FileName) ?? string.Empty;
            if (string.IsNullOrWhiteSpace(selectedFolder))
            {
                return;
            }

            await PostWebMessageSafeAsync(new
            {
                type = "setDashboardExportFolderSelection",
                destinationFolder = selectedFolder
            });
        }, false);
    }

    /// <summary>
    /// Saves the logo path the page chose into the asset registration info and then resends
    /// branding so the page shows what is actually stored. An empty path is accepted and clears the
    /// logo. The in-memory value is restored when saving fails or throws, so it never differs from
    /// what was saved.
    /// </summary>
    private async Task SaveDashboardBrandingAsync(JsonElement root)
    {
        var assetService = AssetService.GetInstance();
        var regInfo = assetService?.AssetRegInfo;
        // Without a service or registration info, the error is only logged and no branding message
        // is sent back to the page.
        if (assetService is null || regInfo is null)
        {
            LogDashboardDiagnostic("dashboard-branding-unavailable", new
            {
                Message = "AssetService or AssetRegInfo was null."
            });
            return;
        }

        var selectedLogoPath = root.TryGetProperty("logoPath", out var logoPathElement) &&
                               logoPathElement.ValueKind == JsonValueKind.String
            ? logoPathElement.GetString()?.Trim() ?? string.Empty
            : string.Empty;
        var previousLogoPath = regInfo.LogoImage ?? string.Empty;

        try
        {
            // A path to a file that does not exist is refused before anything changes. Branding is
            // resent so the page reverts to the stored logo.
            if (!string.IsNullOrWhiteSpace(selectedLogoPath) && !File.Exists(selectedLogoPath))
            {
                LogDashboardDiagnostic("dashboard-branding-update-error", new
                {
                    Message = "Selected logo file does not exist.",
                    selectedLogoPath
                });
                await SendDashboardBrandingAsync();
                return;
            }

            regInfo.LogoImage = selectedLogoPath;
            var saved = assetService.SaveAssetRegInfo();
            if (!saved)
            {
                // When SaveAssetRegInfo returns false, the old path is restored so memory matches
                // the saved state, and the page is refreshed with it.
                regInfo.LogoImage = previousLogoPath;
                await SendDashboardBrandingAsync();
                return;
            }

            await SendDashboardBrandingAsync();
            LogDashboardDiagnostic("dashboard-branding-updated", new
            {
                regInfo.LogoImage
            });
        }
        catch (Exception ex)
        {
            regInfo.LogoImage = previousLogoPath;
            LogDashboardDiagnostic("dashboard-branding-update-error", new
            {
                ex.Message,
                ExceptionType = ex.GetType().FullName,
                selectedLogoPath
            });
            await SendDashboardBrandingAsync();
        }
    }
}
