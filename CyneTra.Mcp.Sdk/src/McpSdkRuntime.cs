/*
 * Serves MCP sessions over streamable HTTP. POST, GET and DELETE requests are checked against the
 * runtime state and a registry of per-session objects, then either handed to the matching session
 * or answered with a JSON-RPC error envelope written through the response sink. Each public entry
 * point wraps a core method in ExecuteBoundaryAsync, so callers see only cancellation or a
 * sanitized shared failure. StartAsync moves the runtime from created to running and launches an
 * idle-session sweep plus a monitor that faults the runtime if the sweep dies. StopAsync and
 * DisposeAsync share one retryable stop task that cancels the sweep, stops every session and
 * completes Completion. The nested body stream records whether any bytes reached the client, which
 * decides whether a late failure can still become a clean error response.
 */
using System.Text.Json;
using System.Threading.Channels;
using CyneTra.Mcp.Sdk.Abstractions;
using McpProtocol = ModelContextProtocol.Protocol;

namespace CyneTra.Mcp.Sdk;

// Boundary diagnostic contract: every outer method is a literal delegation.
// It creates only the operation delegate, passes the original cancellation
// token, awaits the one core delegate-wrapper source of truth, and performs
// fixed shared-contract catch filters plus the shared bounded recorder with no
// logging.
internal sealed class McpSdkRuntime : IMcpSdkRuntime
{
    /// <summary>
    /// Content type used for POST responses that carry a body and for standalone GET event streams.
    /// </summary>
    private const string EventStreamContentType = "text/event-stream";
    private const string JsonContentType = "application/json";
    /// <summary>
    /// Only text a caller ever sees for an unexpected failure, so exception details never cross the
    /// boundary.
    /// </summary>
    private const string BoundaryFailureMessage = "The MCP SDK runtime could not complete the operation.";
    /// <summary>
    /// The only value ever stored in _lastError; health reports show this fixed text, never
    /// exception messages.
    /// </summary>
    private const string RecordedInternalFailureMessage =
        "The MCP SDK runtime encountered an internal failure.";

    /// <summary>
    /// Supplies the JSON depth cap, session limit, sweep interval, idle timeout and the
    /// unsolicited-SSE switch read throughout this class.
    /// </summary>
    private readonly McpSdkRuntimeOptions _options;
    private readonly JsonSerializerOptions _jsonOptions;
    /// <summary>
    /// Set to null once the runtime is fully released; TryCreateSession refuses to build sessions
    /// while it is null.
    /// </summary>
    private IMcpSdkToolHandler _toolHandler;
    /// <summary>
    /// Set to null after the final stop diagnostic; WriteDiagnosticAsync reads it once into a local
    /// so a concurrent clear cannot cause a null call.
    /// </summary>
    private IMcpSdkDiagnostics _diagnostics;
    /// <summary>
    /// Guards _sessions and _terminatingSessions together, so a registry check and a termination
    /// claim happen as one step.
    /// </summary>
    private readonly object _registrySync = new();
    /// <summary>
    /// Guards _stopTask and _cleanupOutcome, so stop callers and CleanupOutcome readers see a
    /// consistent pair.
    /// </summary>
    private readonly object _stopSync = new();
    /// <summary>
    /// Guards _lifecycleFailures, which sessions, the sweep and the stop path can all append to.
    /// </summary>
    private readonly object _lifecycleFailureSync = new();
    /// <summary>
    /// Keys are compared ordinally. CreateSessionId produces lowercase hex, so a client echoing the
    /// same id in uppercase passes IsValidSessionId but misses this lookup and gets 404.
    /// </summary>
    private readonly Dictionary<string, McpSdkSession> _sessions = new(StringComparer.Ordinal);
    /// <summary>
    /// Ids claimed for termination. Adding an id is the claim: DELETE, idle expiry and
    /// failed-initialization removal each proceed only if their Add succeeds. FindSession hides
    /// claimed ids from new requests.
    /// </summary>
    private readonly HashSet<string> _terminatingSessions = new(StringComparer.Ordinal);
    /// <summary>
    /// Exceptions gathered during cleanup, kept unique by reference; any entry turns a released
    /// stop into ReleasedWithFailure.
    /// </summary>
    private readonly List<Exception> _lifecycleFailures = [];
    /// <summary>
    /// Cancels the sweep loop. It is disposed only after the registry is empty, and never
    /// recreated, so a runtime cannot be restarted.
    /// </summary>
    private readonly CancellationTokenSource _runtimeStop = new();
    /// <summary>
    /// Runs continuations asynchronously so code awaiting Completion does not execute inline inside
    /// TrySetResult or TrySetException on the stop or failure path.
    /// </summary>
    private readonly TaskCompletionSource<bool> _completion =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Starts as NotReleased and stays so until a stop finishes; a stop in progress sets it to
    /// Pending.
    /// </summary>
    private McpSdkCleanupOutcome _cleanupOutcome = new(
        McpSdkCleanupState.NotReleased,
        "mcp.sdk.runtime.active",
        "The MCP SDK runtime still owns resources.");
    private Task _expiryTask;
    private Task _expiryMonitorTask;
    private Task<McpSdkCleanupOutcome> _stopTask;
    /// <summary>
    /// These flags let a retried StopCoreAsync skip steps that already succeeded: cancel once,
    /// observe each background task once, dispose the token source once.
    /// </summary>
    private bool _runtimeCancellationRequested;
    private bool _expiryObserved;
    private bool _expiryMonitorObserved;
    private bool _runtimeStopReleased;
    private string _lastError = string.Empty;
    /// <summary>
    /// Monotonic counters updated with Interlocked and read only by GetHealthCoreAsync.
    /// </summary>
    private long _totalSessionsCreated;
    private long _expiredSessions;
    private long _rejectedRequests;
    /// <summary>
    /// Transitions: StartAsync moves 0 to 1 by compare-exchange, StopCoreAsync writes 2,
    /// CompleteRuntime writes 3 or 4, and RecordFatalBackgroundFailure moves 1 to 4 only from
    /// running.
    /// </summary>
    private int _state; // 0 created, 1 running, 2 stopping, 3 stopped, 4 faulted.

    public McpSdkRuntime(
        McpSdkRuntimeOptions options,
        IMcpSdkToolHandler toolHandler,
        IMcpSdkDiagnostics diagnostics)
    {
        _options = options;
        _toolHandler = toolHandler;
        _diagnostics = diagnostics;
        // Copies the SDK's default serializer settings and applies the configured depth cap, the
        // same cap the raw JsonDocument parse uses, so both parse stages reject at the same
        // nesting.
        _jsonOptions = new JsonSerializerOptions(ModelContextProtocol.McpJsonUtilities.DefaultOptions)
        {
            MaxDepth = options.MaximumJsonDepth,
        };
    }

    public Task Completion => _completion.Task;
    /// <summary>
    /// Read under _stopSync because StopBoundaryCoreAsync and CompleteRuntime replace the outcome
    /// from other threads.
    /// </summary>
    public McpSdkCleanupOutcome CleanupOutcome
    {
        get
        {
            lock (_stopSync)
            {
                return _cleanupOutcome;
            }
        }
    }

    internal async ValueTask StartAsync(CancellationToken cancellationToken)
    {
        // Checked before the state change, so a cancelled start leaves the runtime in the created
        // state.
        cancellationToken.ThrowIfCancellationRequested();
        // Only a call that finds state 0 proceeds; a second start, or a start after stopping,
        // throws.
        if (Interlocked.CompareExchange(ref _state, 1, 0) != 0)
        {
            throw new InvalidOperationException("The MCP SDK runtime has already been started.");
        }

        // The sweep uses the runtime stop token, not the start token, so it outlives the start
        // call and ends only when stop cancels it.
        _expiryTask = ExpireSessionsAsync(_runtimeStop.Token);
        // Watches the sweep task so that its unexpected end while running becomes a fatal
        // background failure.
        _expiryMonitorTask = MonitorExpiryLoopAsync(_expiryTask);
        await WriteDiagnosticAsync(
            "information",
            "mcp.sdk.runtime.started",
            "Official MCP SDK runtime started.",
            string.Empty,
            string.Empty,
            cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Literal delegation; POST, GET and DELETE share one failure code, so a boundary failure does
    /// not reveal which verb failed.
    /// </summary>
    public ValueTask<McpSdkHttpResponse> HandlePostAsync(
        string sessionId,
        string protocolVersion,
        Stream requestBody,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken) =>
        ExecuteBoundaryAsync(
            () => HandlePostCoreAsync(
                sessionId, protocolVersion, requestBody, responseSink, correlationId, cancellationToken),
            cancellationToken,
            "mcp.sdk.runtime.requestBoundaryFailure");

    public ValueTask<McpSdkHttpResponse> HandleGetAsync(
        string sessionId,
        string protocolVersion,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken) =>
        ExecuteBoundaryAsync(
            () => HandleGetCoreAsync(sessionId, protocolVersion, responseSink, correlationId, cancellationToken),
            cancellationToken,
            "mcp.sdk.runtime.requestBoundaryFailure");

    public ValueTask<McpSdkHttpResponse> HandleDeleteAsync(
        string sessionId,
        string protocolVersion,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken) =>
        ExecuteBoundaryAsync(
            () => HandleDeleteCoreAsync(sessionId, protocolVersion, responseSink, correlationId, cancellationToken),
            cancellationToken,
            "mcp.sdk.runtime.requestBoundaryFailure");

    public ValueTask<McpSdkRuntimeHealth> GetHealthAsync(CancellationToken cancellationToken) =>
        ExecuteBoundaryAsync(
            () => GetHealthCoreAsync(cancellationToken),
            cancellationToken,
            "mcp.sdk.runtime.healthBoundaryFailure");

    /// <summary>
    /// Stop goes through the same boundary, so a caller's cancellation ends the wait without
    /// cancelling the shared cleanup.
    /// </summary>
    public ValueTask<McpSdkCleanupOutcome> StopAsync(CancellationToken cancellationToken) =>
        ExecuteBoundaryAsync(
            () => StopBoundaryCoreAsync(cancellationToken),
            cancellationToken,
            "mcp.sdk.runtime.stopBoundaryFailure");

    // IAsyncDisposable is idempotent (all through the serialized cleanup gate)
    // and awaits required cleanup. Unexpected internals are converted into a
    // sanitized shared failure, never raw exception text.
    public async ValueTask DisposeAsync()
    {
        // Calls the stop gate with no token; repeated disposal joins or reruns that same gate
        // rather than starting separate cleanup.
        try
        {
            await DisposeCoreAsync().ConfigureAwait(false);
        }
        catch (McpSdkRuntimeFailureException)
        {
            throw;
        }
        catch
        {
            RecordBoundaryFailure();
            throw CreateSharedRuntimeFailure("mcp.sdk.runtime.disposeBoundaryFailure", BoundaryFailureMessage);
        }
    }

    /// <summary>
    /// Checks run in a fixed order: arguments, running state, JSON parse, JSON-RPC shape, session
    /// resolution and protocol header, then dispatch to the session. Each early return goes through
    /// RejectAsync, which prepares headers and writes one error envelope.
    /// </summary>
    private async ValueTask<McpSdkHttpResponse> HandlePostCoreAsync(
        string sessionId,
        string protocolVersion,
        Stream requestBody,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(sessionId);
        ArgumentNullException.ThrowIfNull(protocolVersion);
        ArgumentNullException.ThrowIfNull(requestBody);
        ArgumentNullException.ThrowIfNull(responseSink);
        ArgumentNullException.ThrowIfNull(correlationId);
        // The body has not been parsed yet, so the 503 envelope carries no request id.
        if (Volatile.Read(ref _state) != 1)
        {
            return await RejectAsync(
                responseSink, null, 503, ModelContextProtocol.McpErrorCode.InternalError,
                "MCP SDK runtime is not running.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        McpProtocol.JsonRpcMessage message;
        JsonElement? toolArguments = null;
        try
        {
            // Malformed JSON or nesting deeper than MaximumJsonDepth throws JsonException here and
            // reaches the outer catch, producing ParseError rather than InvalidRequest.
            using var document = await JsonDocument.ParseAsync(
                requestBody,
                new JsonDocumentOptions { MaxDepth = _options.MaximumJsonDepth },
                cancellationToken).ConfigureAwait(false);
            // Arrays (batches) and scalar roots are rejected before deserialization.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return await RejectAsync(
                    responseSink, null, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                    "Invalid JSON-RPC request.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
            }

            try
            {
                // A JsonException here means valid JSON that is not a valid JSON-RPC message, so
                // it maps to InvalidRequest in the inner catch.
                message = JsonSerializer.Deserialize<McpProtocol.JsonRpcMessage>(document.RootElement, _jsonOptions);
                if (message is McpProtocol.JsonRpcRequest
                    {
                        Method: McpProtocol.RequestMethods.ToolsCall,
                    }
                    && document.RootElement.TryGetProperty("params", out var parameters)
                    && parameters.ValueKind == JsonValueKind.Object
                    && parameters.TryGetProperty("arguments", out var arguments))
                {
                    // The parsed document is disposed when the using scope ends, so the tools/call
                    // arguments element is cloned to stay valid while the session handles the
                    // call.
                    toolArguments = arguments.Clone();
                }
            }
            catch (JsonException)
            {
                return await RejectAsync(
                    responseSink, null, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                    "Invalid JSON-RPC request.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (JsonException)
        {
            return await RejectAsync(
                responseSink, null, 400, ModelContextProtocol.McpErrorCode.ParseError,
                "Parse error.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        // A deserializer that yields null is treated like any other invalid message.
        if (message is null)
        {
            return await RejectAsync(
                responseSink, null, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                "Invalid JSON-RPC request.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        // Null for notifications and responses; RejectAsync then sends an envelope with the
        // default id.
        var request = message as McpProtocol.JsonRpcRequest;
        var isInitialize = request is not null
            && string.Equals(request.Method, McpProtocol.RequestMethods.Initialize, StringComparison.Ordinal);
        var sessionCreated = false;
        McpSdkSession session;
        // An empty session id is allowed only for initialize, which always creates a new session.
        if (sessionId.Length == 0)
        {
            if (!isInitialize)
            {
                return await RejectAsync(
                    responseSink, request, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                    "A valid MCP session is required.", string.Empty, correlationId, cancellationToken).ConfigureAwait(false);
            }

            session = TryCreateSession();
            if (session is null)
            {
                // Re-reads the state to pick the status. While running, a null session means the
                // capacity check failed, giving 429; otherwise a stop has begun, giving 503. For
                // example, with MaximumSessions 10 and 10 registered sessions, initialize gets
                // 429.
                var running = Volatile.Read(ref _state) == 1;
                return await RejectAsync(
                    responseSink, request, running ? 429 : 503, ModelContextProtocol.McpErrorCode.InternalError,
                    running ? "MCP session capacity is exhausted." : "MCP SDK runtime is stopping.",
                    string.Empty, correlationId, cancellationToken).ConfigureAwait(false);
            }

            sessionId = session.SessionId;
            sessionCreated = true;
        }
        else
        {
            // The format check comes before the initialize check, so a malformed id yields the
            // identifier error and no session id is echoed.
            if (!IsValidSessionId(sessionId))
            {
                return await RejectAsync(
                    responseSink, request, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                    "Invalid MCP session identifier.", string.Empty, correlationId, cancellationToken).ConfigureAwait(false);
            }

            if (isInitialize)
            {
                return await RejectAsync(
                    responseSink, request, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                    "Initialize must create a new MCP session.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
            }

            session = FindSession(sessionId);
            if (session is null)
            {
                return await RejectAsync(
                    responseSink, request, 404, ModelContextProtocol.McpErrorCode.InvalidRequest,
                    "MCP session was not found or has expired.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
            }

            // An absent header is accepted; a supplied one must match the negotiated version, or
            // the default before negotiation.
            if (!IsProtocolHeaderValid(session, protocolVersion))
            {
                return await RejectAsync(
                    responseSink, request, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                    $"MCP-Protocol-Version must be {SessionProtocolVersion(session)} when supplied.",
                    sessionId, correlationId, cancellationToken, SessionProtocolVersion(session)).ConfigureAwait(false);
            }
        }

        // Stays null if a failure occurs before it is built. The catch blocks test
        // HasCommittedOutput with != false, which is true for null, so those early failures are
        // rethrown rather than rewritten.
        McpSdkResponseBodyStream trackedResponse = null;
        try
        {
            if (sessionCreated)
            {
                await WriteDiagnosticAsync(
                    "information", "mcp.sdk.session.created", "MCP session created.",
                    sessionId, correlationId, cancellationToken).ConfigureAwait(false);
            }
            // Provisional headers announce a 200 event stream and, for a new session, the session
            // header, before the session runs.
            var provisional = CreatePostResponse(200, session, sessionId, sessionCreated, bodyWritten: true);
            responseSink.Prepare(provisional);
            // For a new session, flushes are held back and the callback prepares headers again
            // just before the first byte. The session id is then exposed only if initialize
            // actually negotiated a version.
            trackedResponse = new McpSdkResponseBodyStream(
                responseSink.Body,
                () =>
                {
                    if (sessionCreated)
                    {
                        var sessionEstablished = session.NegotiatedProtocolVersion.Length > 0;
                        responseSink.Prepare(CreatePostResponse(
                            200,
                            session,
                            sessionEstablished ? sessionId : string.Empty,
                            sessionEstablished,
                            bodyWritten: true));
                    }
                },
                deferFlushUntilWrite: sessionCreated);
            // Returns whether the session wrote a response body; a notification or accepted
            // message may write none.
            var bodyWritten = await session.HandlePostAsync(
                message,
                trackedResponse,
                correlationId,
                cancellationToken,
                toolArguments).ConfigureAwait(false);
            // Existing sessions count as established. A new one counts only if initialize set a
            // negotiated version.
            var sessionEstablished = !sessionCreated || session.NegotiatedProtocolVersion.Length > 0;
            if (!sessionEstablished)
            {
                // A rejected initialize must not leave an orphan session, so it is removed and the
                // final response omits its id.
                await RemoveAndStopSessionAsync(sessionId, "initializationRejected", correlationId).ConfigureAwait(false);
            }
            // 200 when a body was written; otherwise 202 with no content type, for example for a
            // notification.
            var response = CreatePostResponse(
                bodyWritten ? 200 : 202,
                session,
                sessionEstablished ? sessionId : string.Empty,
                sessionCreated && sessionEstablished,
                bodyWritten);
            // Headers can be replaced only while nothing has been committed; after that the client
            // already holds the earlier headers.
            if (!trackedResponse.HasCommittedOutput)
            {
                responseSink.Prepare(response);
            }
            return response;
        }
        catch (OperationCanceledException)
        {
            // A cancelled initialize removes the half-created session. The exception is rethrown
            // for ExecuteBoundaryAsync to normalize.
            if (sessionCreated)
            {
                await RemoveAndStopSessionAsync(sessionId, "initializationCanceled", correlationId).ConfigureAwait(false);
            }

            throw;
        }
        catch (McpSdkSessionClosedException)
        {
            // Closure can race initialization after the HTTP response began.
            // Preserve the original failure unless no SDK output was committed,
            // then provide a deterministic normalized rejection.
            if (sessionCreated)
            {
                await RemoveAndStopSessionAsync(sessionId, "initializationClosed", correlationId).ConfigureAwait(false);
            }
            // Rethrows when bytes were committed or the body stream was never created. Only a
            // clean, unstarted response is rewritten as a 404.
            if (trackedResponse?.HasCommittedOutput != false)
            {
                throw;
            }

            return await RejectAsync(
                responseSink,
                request,
                404,
                ModelContextProtocol.McpErrorCode.InvalidRequest,
                "MCP session was closed.",
                sessionCreated ? string.Empty : sessionId,
                correlationId,
                cancellationToken,
                SessionProtocolVersion(session)).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            RecordError(exception);
            if (sessionCreated)
            {
                await RemoveAndStopSessionAsync(sessionId, "initializationFailed", correlationId).ConfigureAwait(false);
            }
            await WriteDiagnosticAsync(
                "error", "mcp.sdk.request.failed", "MCP SDK request processing failed.",
                sessionId, correlationId, CancellationToken.None).ConfigureAwait(false);
            // Any SDK bytes already committed cannot become a valid generic
            // response; preserve the original failure. An unprefaced error may
            // still receive the deterministic InternalError envelope.
            if (trackedResponse?.HasCommittedOutput != false)
            {
                throw;
            }

            return await RejectAsync(
                responseSink, request, 500, ModelContextProtocol.McpErrorCode.InternalError,
                "Internal MCP server error.", sessionCreated ? string.Empty : sessionId,
                correlationId, cancellationToken, SessionProtocolVersion(session)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Opens a standalone event stream for an existing session after the same state, id and
    /// protocol-header checks as POST.
    /// </summary>
    private async ValueTask<McpSdkHttpResponse> HandleGetCoreAsync(
        string sessionId,
        string protocolVersion,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(sessionId);
        ArgumentNullException.ThrowIfNull(protocolVersion);
        ArgumentNullException.ThrowIfNull(responseSink);
        ArgumentNullException.ThrowIfNull(correlationId);
        // The disabled check comes before the state check. It returns 405 with no body, counts the
        // request as rejected, and bypasses RejectAsync, so no envelope or diagnostic is written.
        if (!_options.EnableUnsolicitedSse)
        {
            Interlocked.Increment(ref _rejectedRequests);
            var disabledResponse = new McpSdkHttpResponse(
                405, string.Empty, string.Empty, "2025-11-25",
                McpSdkHttpResponseFeatures.None);
            responseSink.Prepare(disabledResponse);
            return disabledResponse;
        }

        if (Volatile.Read(ref _state) != 1)
        {
            return await RejectAsync(
                responseSink, null, 503, ModelContextProtocol.McpErrorCode.InternalError,
                "MCP SDK runtime is not running.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        if (!IsValidSessionId(sessionId))
        {
            return await RejectAsync(
                responseSink, null, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                "A valid MCP session is required.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        var session = FindSession(sessionId);
        if (session is null)
        {
            return await RejectAsync(
                responseSink, null, 404, ModelContextProtocol.McpErrorCode.InvalidRequest,
                "MCP session was not found or has expired.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        if (!IsProtocolHeaderValid(session, protocolVersion))
        {
            return await RejectAsync(
                responseSink, null, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                $"MCP-Protocol-Version must be {SessionProtocolVersion(session)} when supplied.",
                sessionId, correlationId, cancellationToken, SessionProtocolVersion(session)).ConfigureAwait(false);
        }

        // Headers are prepared before the session gets the raw sink body. The response value is
        // returned only after HandleGetAsync completes.
        var response = new McpSdkHttpResponse(
            200, EventStreamContentType, sessionId, SessionProtocolVersion(session),
            McpSdkHttpResponseFeatures.StreamableHttpHeaders
                | McpSdkHttpResponseFeatures.EventStream
                | McpSdkHttpResponseFeatures.StandaloneEventStream);
        responseSink.Prepare(response);
        await session.HandleGetAsync(responseSink.Body, cancellationToken).ConfigureAwait(false);
        return response;
    }

    /// <summary>
    /// Ends a session at the client's request. The session is first reserved under the registry
    /// lock, then stopped outside it, so concurrent requests cannot stop it twice.
    /// </summary>
    private async ValueTask<McpSdkHttpResponse> HandleDeleteCoreAsync(
        string sessionId,
        string protocolVersion,
        IMcpSdkHttpResponseSink responseSink,
        string correlationId,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(sessionId);
        ArgumentNullException.ThrowIfNull(protocolVersion);
        ArgumentNullException.ThrowIfNull(responseSink);
        ArgumentNullException.ThrowIfNull(correlationId);
        if (Volatile.Read(ref _state) != 1)
        {
            return await RejectAsync(
                responseSink, null, 503, ModelContextProtocol.McpErrorCode.InternalError,
                "MCP SDK runtime is not running.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        if (!IsValidSessionId(sessionId))
        {
            return await RejectAsync(
                responseSink, null, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                "A valid MCP session is required.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        var session = FindSession(sessionId);
        if (session is null)
        {
            return await RejectAsync(
                responseSink, null, 404, ModelContextProtocol.McpErrorCode.InvalidRequest,
                "MCP session was not found or has expired.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        // Captured once so the rejection envelopes and the 204 response report the same version.
        var negotiatedProtocolVersion = SessionProtocolVersion(session);
        if (!IsProtocolHeaderValid(session, protocolVersion))
        {
            return await RejectAsync(
                responseSink, null, 400, ModelContextProtocol.McpErrorCode.InvalidRequest,
                $"MCP-Protocol-Version must be {negotiatedProtocolVersion} when supplied.",
                sessionId, correlationId, cancellationToken, negotiatedProtocolVersion).ConfigureAwait(false);
        }

        bool terminationReserved;
        lock (_registrySync)
        {
            // The reservation succeeds only if the registry still maps the id to this same
            // instance and no other path has claimed it. Of two concurrent DELETEs, one proceeds
            // and the other gets 404.
            terminationReserved = _sessions.TryGetValue(sessionId, out var registeredSession)
                && ReferenceEquals(session, registeredSession)
                && _terminatingSessions.Add(sessionId);
        }
        if (!terminationReserved)
        {
            return await RejectAsync(
                responseSink, null, 404, ModelContextProtocol.McpErrorCode.InvalidRequest,
                "MCP session was not found or has expired.", sessionId, correlationId, cancellationToken).ConfigureAwait(false);
        }

        // Cancelling the request ends only the wait; the stop keeps running, and the reservation
        // is released only when StopAndRemoveSessionAsync sees the session released.
        var termination = await StopAndRemoveSessionAsync(sessionId, session)
            .WaitAsync(cancellationToken).ConfigureAwait(false);
        // Any failure or non-release returns 500; StopAndRemoveSessionAsync has already recorded
        // it as a fatal lifecycle event.
        if (termination.HasFailure || !termination.IsReleased)
        {
            return await RejectAsync(
                responseSink, null, 500, ModelContextProtocol.McpErrorCode.InternalError,
                "MCP session termination failed.", sessionId, correlationId,
                cancellationToken, negotiatedProtocolVersion).ConfigureAwait(false);
        }

        await WriteDiagnosticAsync(
            "information", "mcp.sdk.session.deleted", "MCP session terminated by client.",
            sessionId, correlationId, CancellationToken.None).ConfigureAwait(false);
        var response = new McpSdkHttpResponse(
            204, string.Empty, sessionId, negotiatedProtocolVersion, McpSdkHttpResponseFeatures.SessionTerminated);
        responseSink.Prepare(response);
        return response;
    }

    /// <summary>
    /// Builds a snapshot without awaiting anything. The session count is read under the registry
    /// lock, the counters with Interlocked, and the state as a name.
    /// </summary>
    private ValueTask<McpSdkRuntimeHealth> GetHealthCoreAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        int activeSessions;
        lock (_registrySync)
        {
            activeSessions = _sessions.Count;
        }

        // Reports the load context this assembly was loaded into, falling back to the default
        // context's name when none is returned.
        var loadContext = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(McpSdkRuntime).Assembly);
        // The three version fields come from this assembly, the System.Text.Json assembly and the
        // System.Threading.Channels assembly; a missing version becomes an empty string.
        return ValueTask.FromResult(new McpSdkRuntimeHealth(
            StateName(Volatile.Read(ref _state)),
            activeSessions,
            Interlocked.Read(ref _totalSessionsCreated),
            Interlocked.Read(ref _expiredSessions),
            Interlocked.Read(ref _rejectedRequests),
            Volatile.Read(ref _lastError),
            loadContext?.Name ?? nameof(System.Runtime.Loader.AssemblyLoadContext.Default),
            typeof(McpSdkRuntime).Assembly.GetName().Version?.ToString() ?? string.Empty,
            typeof(JsonSerializer).Assembly.GetName().Version?.ToString() ?? string.Empty,
            typeof(Channel).Assembly.GetName().Version?.ToString() ?? string.Empty));
    }

    // Single idempotent shutdown gate through the boundary wrapper. A stop that
    // did not release ownership is started again by the next caller.
    private async ValueTask<McpSdkCleanupOutcome> StopBoundaryCoreAsync(CancellationToken cancellationToken)
    {
        Task<McpSdkCleanupOutcome> stopTask;
        lock (_stopSync)
        {
            // A new stop task starts if none exists, or if the last one finished with an outcome
            // that does not report released. Concurrent callers otherwise await the same task.
            if (_stopTask is null || (_stopTask.IsCompleted && !_cleanupOutcome.IsReleased))
            {
                _cleanupOutcome = McpSdkCleanupOutcome.Pending;
                _stopTask = StopCoreAsync();
            }

            stopTask = _stopTask;
        }

        // WaitAsync lets the caller's token end only this caller's wait; the shared stop task
        // keeps running.
        return await stopTask.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    private async ValueTask DisposeCoreAsync()
    {
        // Disposal always waits for the full stop, using no token.
        var outcome = await StopBoundaryCoreAsync(CancellationToken.None).ConfigureAwait(false);
        if (outcome.HasFailure)
        {
            // Awaiting Completion surfaces whatever exception completed it. Only if that await
            // returns is the outcome's own code and message thrown.
            await Completion.ConfigureAwait(false);
            throw CreateSharedRuntimeFailure(outcome.FailureCode, outcome.Message);
        }
    }

    private async Task<McpSdkCleanupOutcome> StopCoreAsync()
    {
        // Set first so new POSTs get 503 and TryCreateSession refuses, while cleanup is in
        // progress.
        Interlocked.Exchange(ref _state, 2);
        try
        {
            if (!_runtimeCancellationRequested)
            {
                _runtimeCancellationRequested = true;
                try
                {
                    _runtimeStop.Cancel();
                }
                catch (Exception exception)
                {
                    RecordLifecycleFailure(exception);
                }
            }

            // Cancellation is the expected end of the sweep once stop is requested. Any other
            // exception is kept as a lifecycle failure, and the task is marked observed either way
            // so a retry does not await it again.
            if (!_expiryObserved && _expiryTask is not null)
            {
                try
                {
                    await _expiryTask.ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (_runtimeStop.IsCancellationRequested)
                {
                }
                catch (Exception exception)
                {
                    RecordLifecycleFailure(exception);
                }

                _expiryObserved = true;
            }
            else if (_expiryTask is null)
            {
                _expiryObserved = true;
            }

            if (!_expiryMonitorObserved && _expiryMonitorTask is not null)
            {
                try
                {
                    await _expiryMonitorTask.ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    RecordLifecycleFailure(exception);
                }

                _expiryMonitorObserved = true;
            }
            else if (_expiryMonitorTask is null)
            {
                _expiryMonitorObserved = true;
            }

            McpSdkSession[] sessions;
            lock (_registrySync)
            {
                // Snapshot under the lock, then stop outside it, because session stops are awaited
                // and other paths need the lock meanwhile.
                sessions = [.. _sessions.Values];
            }

            // All sessions stop concurrently with no token. Task.WhenAll preserves order, so
            // sessionOutcomes[index] belongs to sessions[index].
            var sessionStops = sessions
                .Select(session => session.StopAsync(CancellationToken.None).AsTask())
                .ToArray();
            var sessionOutcomes = sessionStops.Length == 0
                ? []
                : await Task.WhenAll(sessionStops).ConfigureAwait(false);
            for (var index = 0; index < sessions.Length; index++)
            {
                var session = sessions[index];
                var sessionOutcome = sessionOutcomes[index];
                foreach (var failure in sessionOutcome.Failures)
                {
                    RecordLifecycleFailure(failure);
                }

                if (sessionOutcome.IsReleased)
                {
                    lock (_registrySync)
                    {
                        // Removes every key that still maps to this exact instance, together with
                        // any termination claim on those keys.
                        var registered = _sessions
                            .Where(pair => ReferenceEquals(pair.Value, session))
                            .Select(pair => pair.Key)
                            .ToArray();
                        foreach (var sessionId in registered)
                        {
                            _sessions.Remove(sessionId);
                            _terminatingSessions.Remove(sessionId);
                        }
                    }
                }
            }

            bool sessionsReleased;
            lock (_registrySync)
            {
                // Claims are cleared only when the registry is empty. Otherwise claims on
                // unreleased sessions stay, keeping them hidden from lookup and expiry.
                sessionsReleased = _sessions.Count == 0;
                if (sessionsReleased)
                {
                    _terminatingSessions.Clear();
                }
            }
            // The token source is disposed only once no sessions remain registered.
            if (sessionsReleased && !_runtimeStopReleased)
            {
                try
                {
                    _runtimeStop.Dispose();
                    _runtimeStopReleased = true;
                }
                catch (Exception exception)
                {
                    RecordLifecycleFailure(exception);
                }
            }

            // Full release needs all four: empty registry, both background tasks observed, and the
            // token source disposed.
            var runtimeReleased = sessionsReleased
                && _expiryObserved
                && _expiryMonitorObserved
                && _runtimeStopReleased;
            if (runtimeReleased)
            {
                // Dropping the handler also makes any later TryCreateSession return null.
                _toolHandler = null;
            }

            var failures = LifecycleFailures();
            // Released when nothing failed; ReleasedWithFailure when release happened despite
            // recorded failures; NotReleased when any of the four conditions is missing.
            var outcome = runtimeReleased
                ? failures.Length == 0
                    ? McpSdkCleanupOutcome.Released
                    : new McpSdkCleanupOutcome(
                        McpSdkCleanupState.ReleasedWithFailure,
                        "mcp.sdk.runtime.cleanupReleasedWithFailure",
                        "The MCP SDK runtime released ownership after a cleanup failure.")
                : new McpSdkCleanupOutcome(
                    McpSdkCleanupState.NotReleased,
                    "mcp.sdk.runtime.cleanupNotReleased",
                    "The MCP SDK runtime could not conclusively release all owned work.");
            // Written before _diagnostics is cleared, so the final stop event still reaches the
            // sink.
            await WriteDiagnosticAsync(
                outcome.State == McpSdkCleanupState.Released ? "information" : "error",
                outcome.State == McpSdkCleanupState.Released
                    ? "mcp.sdk.runtime.stopped"
                    : "mcp.sdk.runtime.stopFailed",
                outcome.State == McpSdkCleanupState.Released
                    ? "Official MCP SDK runtime stopped."
                    : outcome.Message,
                string.Empty,
                string.Empty,
                CancellationToken.None).ConfigureAwait(false);
            if (runtimeReleased)
            {
                _diagnostics = null;
            }

            CompleteRuntime(outcome);
            return outcome;
        }
        catch (Exception exception)
        {
            RecordLifecycleFailure(exception);
            var outcome = new McpSdkCleanupOutcome(
                McpSdkCleanupState.NotReleased,
                "mcp.sdk.runtime.cleanupNotReleased",
                "The MCP SDK runtime could not conclusively release all owned work.");
            CompleteRuntime(outcome);
            return outcome;
        }
    }

    private McpSdkSession TryCreateSession()
    {
        // Under the registry lock the state, capacity and handler checks and the insert are
        // atomic. The count includes sessions claimed for termination but not yet removed.
        lock (_registrySync)
        {
            if (Volatile.Read(ref _state) != 1
                || _sessions.Count >= _options.MaximumSessions
                || _toolHandler is null)
            {
                return null;
            }

            string sessionId;
            do
            {
                // Repeats in the unlikely case of a random collision with a live id.
                sessionId = CreateSessionId();
            } while (_sessions.ContainsKey(sessionId));

            // Passes RecordFatalBackgroundFailure so the session can report its own background
            // failures as fatal to the runtime.
            var session = new McpSdkSession(sessionId, _options, _toolHandler, _jsonOptions, RecordFatalBackgroundFailure);
            _sessions.Add(sessionId, session);
            Interlocked.Increment(ref _totalSessionsCreated);
            return session;
        }
    }

    private McpSdkSession FindSession(string sessionId)
    {
        lock (_registrySync)
        {
            // A claimed id reads as not found even while its session is still registered and
            // stopping.
            return !_terminatingSessions.Contains(sessionId) && _sessions.TryGetValue(sessionId, out var session)
                ? session
                : null;
        }
    }

    /// <summary>
    /// Each pass waits first, then sweeps, so the first sweep happens one interval after start; for
    /// example, a SessionSweepIntervalMilliseconds of 5000 means a pass every 5 seconds. The
    /// cancelled delay throws OperationCanceledException, which is how stop ends the loop.
    /// </summary>
    private async Task ExpireSessionsAsync(CancellationToken cancellationToken)
    {
        var interval = TimeSpan.FromMilliseconds(_options.SessionSweepIntervalMilliseconds);
        while (!cancellationToken.IsCancellationRequested)
        {
            await Task.Delay(interval, cancellationToken).ConfigureAwait(false);
            // TickCount64 is a monotonic millisecond count, so idle checks are unaffected by
            // wall-clock changes.
            var now = Environment.TickCount64;
            List<(string SessionId, McpSdkSession Session)> expired = null;
            lock (_registrySync)
            {
                foreach (var pair in _sessions)
                {
                    if (!_terminatingSessions.Contains(pair.Key)
                        && pair.Value.IsIdle(now, _options.SessionIdleTimeoutMilliseconds))
                    {
                        // Claiming under the lock keeps a concurrent DELETE or
                        // failed-initialization path from stopping the same session.
                        if (!_terminatingSessions.Add(pair.Key))
                        {
                            continue;
                        }

                        expired ??= [];
                        expired.Add((pair.Key, pair.Value));
                        // Counted when the claim is made, before the stop is known to succeed.
                        Interlocked.Increment(ref _expiredSessions);
                    }
                }
            }

            if (expired is null)
            {
                continue;
            }

            // Expired sessions stop one after another, outside the lock. A pass with many
            // expirations delays the next sweep by their total stop time.
            foreach (var entry in expired)
            {
                await StopAndRemoveSessionAsync(entry.SessionId, entry.Session).ConfigureAwait(false);
                await WriteDiagnosticAsync(
                    "information", "mcp.sdk.session.expired", "Idle MCP session expired.",
                    entry.SessionId, string.Empty, CancellationToken.None).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Decides whether the sweep's end is fatal. It is not fatal when stop cancelled it, or when
    /// the runtime is no longer running. An end while still running, even without an exception,
    /// faults the runtime.
    /// </summary>
    private async Task MonitorExpiryLoopAsync(Task expiryTask)
    {
        Exception failure = null;
        try
        {
            await expiryTask.ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (_runtimeStop.IsCancellationRequested)
        {
            return;
        }
        catch (Exception exception)
        {
            failure = exception;
        }

        if (Volatile.Read(ref _state) != 1)
        {
            return;
        }

        RecordFatalBackgroundFailure(failure ?? new InvalidOperationException(
            "The MCP SDK session-expiry loop ended while the runtime was running."));
    }

    /// <summary>
    /// Any failure is recorded, but only the caller that moves state 1 to 4 faults Completion and
    /// cancels the stop token. Failures during stopping are just kept and later turn the stop
    /// outcome into ReleasedWithFailure or NotReleased.
    /// </summary>
    private void RecordFatalBackgroundFailure(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        RecordError(exception);
        lock (_lifecycleFailureSync)
        {
            if (!_lifecycleFailures.Contains(exception))
            {
                _lifecycleFailures.Add(exception);
            }
        }

        if (Interlocked.CompareExchange(ref _state, 4, 1) != 1)
        {
            return;
        }

        // This single transition owns the shutdown failure; Completion receives
        // the sanitized shared failure.
        _completion.TrySetException(CreateSharedRuntimeFailure(
            "mcp.sdk.runtime.backgroundFailure",
            "The MCP SDK runtime ended because owned background work failed."));
        try
        {
            _runtimeStop.Cancel();
        }
        catch (Exception cancelException)
        {
            RecordError(cancelException);
            lock (_lifecycleFailureSync)
            {
                _lifecycleFailures.Add(cancelException);
            }
        }
    }

    /// <summary>
    /// Used for sessions created by a POST that did not finish initialization. If the id is gone or
    /// already claimed by DELETE or expiry, this does nothing, so the session is never stopped
    /// twice.
    /// </summary>
    private async ValueTask RemoveAndStopSessionAsync(string sessionId, string reason, string correlationId)
    {
        McpSdkSession session;
        lock (_registrySync)
        {
            if (!_sessions.TryGetValue(sessionId, out session) || !_terminatingSessions.Add(sessionId))
            {
                session = null;
            }
        }

        if (session is null)
        {
            return;
        }

        await StopAndRemoveSessionAsync(sessionId, session).ConfigureAwait(false);
        await WriteDiagnosticAsync(
            "warning", "mcp.sdk.session.removed", $"MCP session removed: {reason}.",
            sessionId, correlationId, CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// The caller must already hold the termination claim on sessionId. Stop exceptions and
    /// reported failures become lifecycle failures. The claim is released only when the session
    /// reports release, and any failure or non-release faults the runtime.
    /// </summary>
    private async Task<McpSdkSessionCleanupOutcome> StopAndRemoveSessionAsync(
        string sessionId,
        McpSdkSession session)
    {
        McpSdkSessionCleanupOutcome outcome;
        try
        {
            outcome = await session.StopAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            RecordLifecycleFailure(exception);
            outcome = McpSdkSessionCleanupOutcome.NotReleased(exception);
        }

        foreach (var failure in outcome.Failures)
        {
            RecordLifecycleFailure(failure);
        }

        if (outcome.IsReleased)
        {
            lock (_registrySync)
            {
                // Removes the entry only if it is still this exact instance, so a different
                // session registered under the same id is left alone.
                if (_sessions.TryGetValue(sessionId, out var registeredSession)
                    && ReferenceEquals(session, registeredSession))
                {
                    _sessions.Remove(sessionId);
                }
                _terminatingSessions.Remove(sessionId);
            }
        }

        if (outcome.HasFailure || !outcome.IsReleased)
        {
            // Session cleanup failure is a fatal lifecycle event. Retain
            // exception metadata in memory only and surface only the shared
            // bounded recorder's fixed text.
            var failure = outcome.Failures.Count switch
            {
                0 => new InvalidOperationException("MCP SDK session cleanup did not conclusively release ownership."),
                1 => outcome.Failures[0],
                _ => new AggregateException("One or more MCP SDK session components failed to stop.", outcome.Failures),
            };
            RecordFatalBackgroundFailure(failure);
        }

        return outcome;
    }

    /// <summary>
    /// Every rejection goes through here: it increments the rejected counter, prepares headers,
    /// writes one JSON-RPC error and logs a warning. Notifications and unparsed bodies get the
    /// default id. Without a negotiated version, the default protocol version is reported.
    /// </summary>
    private async ValueTask<McpSdkHttpResponse> RejectAsync(
        IMcpSdkHttpResponseSink responseSink,
        McpProtocol.JsonRpcRequest request,
        int statusCode,
        ModelContextProtocol.McpErrorCode errorCode,
        string message,
        string sessionId,
        string correlationId,
        CancellationToken cancellationToken,
        string negotiatedProtocolVersion = null)
    {
        Interlocked.Increment(ref _rejectedRequests);
        var error = new McpProtocol.JsonRpcError
        {
            Id = request?.Id ?? default,
            Error = new McpProtocol.JsonRpcErrorDetail { Code = (int)errorCode, Message = message },
        };
        var response = new McpSdkHttpResponse(
            statusCode, JsonContentType, sessionId, negotiatedProtocolVersion ?? "2025-11-25",
            McpSdkHttpResponseFeatures.StreamableHttpHeaders
                | McpSdkHttpResponseFeatures.RetryAfter);
        responseSink.Prepare(response);
        // Serialized as the base message type so the SDK's polymorphic converter writes the full
        // error envelope.
        await JsonSerializer.SerializeAsync(
            responseSink.Body, (McpProtocol.JsonRpcMessage)error, _jsonOptions, cancellationToken).ConfigureAwait(false);
        await WriteDiagnosticAsync(
            "warning", "mcp.sdk.request.rejected", message, sessionId, correlationId,
            CancellationToken.None).ConfigureAwait(false);
        return response;
    }

    private async ValueTask WriteDiagnosticAsync(
        string severity,
        string eventId,
        string message,
        string sessionId,
        string correlationId,
        CancellationToken cancellationToken)
    {
        var diagnostics = _diagnostics;
        if (diagnostics is null)
        {
            return;
        }

        // The caller's token is passed through, but any exception, cancellation included, is
        // swallowed here.
        try
        {
            await diagnostics.WriteAsync(
                severity,
                eventId,
                message,
                sessionId,
                correlationId,
                cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // Diagnostics are secondary and must not mask or alter a protocol
            // failure. Secondary sink failures also do not change live state.
        }
    }

    private static bool IsProtocolHeaderValid(McpSdkSession session, string protocolVersion) =>
        protocolVersion.Length == 0
        || string.Equals(
            protocolVersion,
            SessionProtocolVersion(session),
            StringComparison.Ordinal);

    /// <summary>
    /// Before initialize negotiates a version, the session reports the same default string that
    /// RejectAsync uses.
    /// </summary>
    private static string SessionProtocolVersion(McpSdkSession session) =>
        session.NegotiatedProtocolVersion.Length == 0
            ? "2025-11-25"
            : session.NegotiatedProtocolVersion;

    private static McpSdkHttpResponse CreatePostResponse(
        int statusCode,
        McpSdkSession session,
        string sessionId,
        bool sessionCreated,
        bool bodyWritten)
    {
        // Example: a notification on an existing session has no body, so it gets status 202, no
        // content type and no features; a streamed reply gets the event-stream features and
        // content type.
        var features = bodyWritten
            ? McpSdkHttpResponseFeatures.EventStream | McpSdkHttpResponseFeatures.StreamableHttpHeaders
            : McpSdkHttpResponseFeatures.None;
        // The session header is sent only when the caller asks for it, which the POST path does
        // only for a newly established session.
        if (sessionCreated)
        {
            features |= McpSdkHttpResponseFeatures.SessionHeader;
        }

        return new McpSdkHttpResponse(
            statusCode,
            bodyWritten ? EventStreamContentType : string.Empty,
            sessionId,
            SessionProtocolVersion(session),
            features);
    }

    /// <summary>
    /// Accepts exactly 64 hexadecimal characters of either case, the length CreateSessionId
    /// produces from 32 bytes. Anything else is rejected before any registry lookup.
    /// </summary>
    private static bool IsValidSessionId(string sessionId)
    {
        if (sessionId.Length != 64)
        {
            return false;
        }

        foreach (var character in sessionId)
        {
            if ((character < '0' || character > '9')
                && (character < 'a' || character > 'f')
                && (character < 'A' || character > 'F'))
            {
                return false;
            }
        }

        return true;
    }

    private static string CreateSessionId()
    {
        // Fills 32 bytes from the cryptographic generator; the hex conversion yields 64 uppercase
        // characters, which are then lowered.
        Span<byte> bytes = stackalloc byte[32];
        System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    /// <summary>
    /// Cancellation is rethrown as a fresh exception tied to the caller's token only if that token
    /// was cancelled, so a cancellation from some other token is not reported as the caller's.
    /// Shared failures pass through unchanged, and anything else is replaced by the given code and
    /// fixed message.
    /// </summary>
    private async ValueTask<T> ExecuteBoundaryAsync<T>(
        Func<ValueTask<T>> operation,
        CancellationToken cancellationToken,
        string failureCode)
    {
        try
        {
            return await operation().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw cancellationToken.IsCancellationRequested
                ? new OperationCanceledException(cancellationToken)
                : new OperationCanceledException();
        }
        catch (McpSdkRuntimeFailureException)
        {
            throw;
        }
        catch
        {
            RecordBoundaryFailure();
            throw CreateSharedRuntimeFailure(failureCode, BoundaryFailureMessage);
        }
    }

    /// <summary>
    /// Only checks the argument; the exception's content is never stored, only the fixed message.
    /// </summary>
    private void RecordError(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        RecordBoundaryFailure();
    }

    private void RecordBoundaryFailure() =>
        Volatile.Write(ref _lastError, RecordedInternalFailureMessage);

    /// <summary>
    /// Kept unique by reference, so the same exception reported by a session outcome and again by a
    /// catch counts once.
    /// </summary>
    private void RecordLifecycleFailure(Exception exception)
    {
        RecordError(exception);
        lock (_lifecycleFailureSync)
        {
            if (!_lifecycleFailures.Contains(exception))
            {
                _lifecycleFailures.Add(exception);
            }
        }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so the stop path can inspect failures while other
    /// threads still append.
    /// </summary>
    private Exception[] LifecycleFailures()
    {
        lock (_lifecycleFailureSync)
        {
            return [.. _lifecycleFailures];
        }
    }

    private void CompleteRuntime(McpSdkCleanupOutcome outcome)
    {
        // Stored before Completion is set, so anyone observing Completion also sees this outcome
        // through CleanupOutcome.
        lock (_stopSync)
        {
            _cleanupOutcome = outcome;
        }

        // Only a full Released maps to the stopped state; ReleasedWithFailure and NotReleased both
        // fault the runtime. TrySet keeps an earlier background fault as Completion's result.
        if (outcome.State == McpSdkCleanupState.Released)
        {
            Interlocked.Exchange(ref _state, 3);
            _completion.TrySetResult(true);
        }
        else
        {
            Interlocked.Exchange(ref _state, 4);
            RecordError(CreateSharedRuntimeFailure(outcome.FailureCode, outcome.Message));
            _completion.TrySetException(CreateSharedRuntimeFailure(outcome.FailureCode, outcome.Message));
        }
    }

    private static McpSdkRuntimeFailureException CreateSharedRuntimeFailure(string failureCode, string message) =>
        new(failureCode, message);

    /// <summary>
    /// Any value outside 0 to 4 reports as unknown.
    /// </summary>
    private static string StateName(int state) => state switch
    {
        0 => "created",
        1 => "running",
        2 => "stopping",
        3 => "stopped",
        4 => "faulted",
        _ => "unknown",
    };

    // Records whether any response-body write or flush reached the underlying
    // stream. Pre-body initialize errors therefore remain normalized, while
    // post-body output fault propagation is fail-closed. When a session is
    // being created, flushes are deferred until the first body write, which
    // prepares the response again before any bytes are written.
    private sealed class McpSdkResponseBodyStream(
        Stream inner,
        Action prepareForWrite,
        bool deferFlushUntilWrite) : Stream
    {
        /// <summary>
        /// Wraps the sink body for one POST. Disposing the wrapper calls only the base Stream
        /// dispose and does not close the inner stream, which stays with the sink.
        /// </summary>
        private readonly Stream _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        private readonly Action _prepareForWrite = prepareForWrite
            ?? throw new ArgumentNullException(nameof(prepareForWrite));
        private readonly bool _deferFlushUntilWrite = deferFlushUntilWrite;
        /// <summary>
        /// _writeStarted guards the one-time header callback; _outputCommitted is the flag the POST
        /// catch blocks read through HasCommittedOutput.
        /// </summary>
        private int _writeStarted;
        private int _outputCommitted;

        public bool HasCommittedOutput => Volatile.Read(ref _outputCommitted) != 0;
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => _inner.CanWrite;
#pragma warning disable CA1065, CA1062, MA0129, MA0136, MA0137, MA0138 // Stream contract and interception requirement.
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
            // With deferral on, flushes before any write are dropped, so headers cannot go out
            // before the first-write callback updates them.
            if (_deferFlushUntilWrite && Volatile.Read(ref _writeStarted) == 0)
            {
                return;
            }

            // Marked committed before the inner flush, so even a failed flush counts as output the
            // client may have seen.
            Interlocked.Exchange(ref _outputCommitted, 1);
            _inner.Flush();
        }
        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            if (_deferFlushUntilWrite && Volatile.Read(ref _writeStarted) == 0)
            {
                return Task.CompletedTask;
            }

            Interlocked.Exchange(ref _outputCommitted, 1);
            return _inner.FlushAsync(cancellationToken);
        }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Headers are finalized before any bytes reach the inner stream.
            PrepareForFirstWrite();
            _inner.Write(buffer, offset, count);
        }
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            PrepareForFirstWrite();
            return _inner.WriteAsync(buffer, offset, count, cancellationToken);
        }
        /// <summary>
        /// Same prepare-then-write order for the memory-based overload.
        /// </summary>
        public ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            PrepareForFirstWrite();
            return _inner.WriteAsync(buffer, cancellationToken);
        }
#pragma warning restore CA1065, CA1062

        protected override void Dispose(bool disposing) =>
            base.Dispose(disposing);

        private void PrepareForFirstWrite()
        {
            // Only the first write runs the callback. If the callback throws, the committed flag
            // below is not set, so the failure can still be turned into a clean error response.
            if (Interlocked.CompareExchange(ref _writeStarted, 1, 0) == 0)
            {
                _prepareForWrite();
            }

            Interlocked.Exchange(ref _outputCommitted, 1);
        }
    }
}
