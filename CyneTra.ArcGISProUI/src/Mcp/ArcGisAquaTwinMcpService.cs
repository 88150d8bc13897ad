/*
 * Hosts one MCP HTTP listener at a time for the ArcGIS add-in, pairing each server with an
 * attachment acquired from the shared application host and releasing the two together. A
 * single-slot semaphore serializes TryStartAsync, StopAsync and DisposeAsync, while State,
 * IsRunning and LastError read volatile fields without it. A failed start or stop keeps the server
 * and attachment published when the server reports it still owns its application generation, so a
 * later stop can finish the release. Disposal moves through Active, Disposing and Disposed and
 * reuses the stop path that StopAsync uses.
 */
using CyveVel.Agent.Contracts;
using CyneTra.Mcp.Server;
using System.Runtime.ExceptionServices;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.Domain.SecondaryData;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Outcome of a stop: whether the listener was running beforehand, plus the message of any failure
/// recovered from after the server and attachment were still released.
/// </summary>
internal sealed class ArcGisMcpStopResult
{
    private ArcGisMcpStopResult(bool wasRunning, string? warning)
    {
        WasRunning = wasRunning;
        Warning = warning;
    }

    internal bool WasRunning { get; }
    internal string? Warning { get; }
    /// <summary>
    /// A result counts as clean exactly when Warning is null, empty or only whitespace.
    /// </summary>
    internal bool IsClean => string.IsNullOrWhiteSpace(Warning);

    internal static ArcGisMcpStopResult Clean(bool wasRunning) => new(wasRunning, null);

    internal static ArcGisMcpStopResult Recovered(
        bool wasRunning,
        Exception failure)
    {
        return new ArcGisMcpStopResult(wasRunning, failure.Message);
    }
}

internal sealed class ArcGisAquaTwinMcpService : IAsyncDisposable
{
    /// <summary>
    /// Stored as an int in _lifecycleState so it can be read with Volatile and switched with
    /// Interlocked.CompareExchange; it only moves forward from Active to Disposing to Disposed.
    /// </summary>
    private enum HostLifecycleState
    {
        Active,
        Disposing,
        Disposed
    }

    /// <summary>
    /// MustRetain is true when disposing the server failed and it still owns its generation; the
    /// attachment is then left undisposed, and the caller must publish both so a later stop can
    /// finish.
    /// </summary>
    private sealed record UnpublishedCleanupResult(
        Exception? Failure,
        bool MustRetain);

    private ArcGisAquaTwinMcpService()
        : this(ports => new AquaTwinMcpHttpServer(ports))
    {
    }

    /// <summary>
    /// Stop budget that DisposeAsync always uses, and that StopAsync uses when the caller's token
    /// can never be canceled.
    /// </summary>
    private static readonly TimeSpan DefaultHostStopDeadline = TimeSpan.FromSeconds(45);

    public static ArcGisAquaTwinMcpService Instance { get; } = new();

    /// <summary>
    /// Single-entry gate, so only one of start, stop or dispose reads or replaces _server and
    /// _attachment at a time.
    /// </summary>
    private readonly SemaphoreSlim _lifecycleGate = new(1, 1);
    internal ArcGisAquaTwinMcpService(
        Func<AquaTwinApplicationPorts, AquaTwinMcpHttpServer> createServer)
    {
        _createServer = createServer
            ?? throw new ArgumentNullException(nameof(createServer));
    }

    private readonly Func<AquaTwinApplicationPorts, AquaTwinMcpHttpServer> _createServer;
    /// <summary>
    /// Volatile so State, IsRunning and RequiresStop can be read outside the gate; it is written
    /// only while the gate is held.
    /// </summary>
    private volatile AquaTwinMcpHttpServer? _server;
    private SharedApplicationLifetime<ArcGisAquaTwinApplicationComposition>.Attachment? _attachment;
    private ArcGisAquaTwinApplicationComposition? _composition => _attachment?.Composition;
    private volatile string? _lastError;
    private int _lifecycleState;

    public bool IsRunning => State == AquaTwinMcpServerState.Running;
    public bool IsTransitioning => State is AquaTwinMcpServerState.Starting
        or AquaTwinMcpServerState.Stopping;
    public bool RequiresStop => _server is not null;
    /// <summary>
    /// Disposal states override the server's own state, so callers see Stopping during DisposeAsync
    /// even before StopCoreAsync runs; an Active service with no published server reports Stopped.
    /// </summary>
    public AquaTwinMcpServerState State => LifecycleState switch
    {
        HostLifecycleState.Disposing => AquaTwinMcpServerState.Stopping,
        HostLifecycleState.Disposed => AquaTwinMcpServerState.Disposed,
        _ => _server?.State ?? AquaTwinMcpServerState.Stopped
    };
    public string Url => _server?.Url ?? "http://localhost:48217/mcp";
    public string? LastError => _lastError;
    public AiAutomationMode? ActiveAutomationMode => _composition?.AutomationMode;

    /// <summary>
    /// Starts the ArcGIS host-owned MCP listener.
    /// </summary>
    public async Task<McpServerStartResult> TryStartAsync(
        CancellationToken cancellationToken = default)
    {
        // Waits with the caller's token only; unlike StopAsync, no default deadline applies here.
        await _lifecycleGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Checked after acquiring the gate so that a disposal that began while this call was
            // waiting is still seen.
            ThrowIfNotActive();
            if (_server?.IsRunning == true)
            {
                _lastError = null;
                return McpServerStartResult.AlreadyRunning(Url);
            }

            // A published server that is not running, such as one retained after a failed start or
            // stop, must be released through StopAsync first; no second generation is acquired on
            // top of it.
            if (_server is not null)
            {
                _lastError = $"MCP server is {_server.State}; stop and release that generation before starting another.";
                return McpServerStartResult.Failed(
                    Url,
                    _lastError,
                    McpServerStartFailureCategory.ListenerUnavailable);
            }

            // Each start attempt acquires its own attachment; each path below either disposes it
            // or publishes it alongside the server.
            SharedApplicationLifetime<ArcGisAquaTwinApplicationComposition>.Attachment attachment =
                ArcGisAquaTwinApplicationComposition.Host.Acquire();
            AquaTwinMcpHttpServer server;
            try
            {
                server = _createServer(attachment.Composition.Ports);
            }
            catch
            {
                attachment.Dispose();
                throw;
            }

            McpServerStartResult result;
            try
            {
                result = await server.TryStartAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception startFailure)
            {
                // Cleanup runs before the start failure is rethrown; when cleanup also fails, the
                // AggregateException message carries both failures into LastError.
                UnpublishedCleanupResult cleanup = await TryReleaseUnpublishedServerAsync(
                        server,
                        attachment)
                    .ConfigureAwait(false);
                _lastError = cleanup.Failure is null
                    ? startFailure.Message
                    : new AggregateException(startFailure, cleanup.Failure).Message;
                if (cleanup.MustRetain)
                {
                    _server = server;
                    _attachment = attachment;
                }

                // Rethrows the original start exception with its stack trace preserved; the next
                // throw is never reached and only gives the catch block an exit the language
                // accepts.
                ExceptionDispatchInfo.Capture(startFailure).Throw();
                throw new InvalidOperationException("Unreachable MCP start failure path.");
            }

            if (result.IsSuccess)
            {
                _attachment = attachment;
                _server = server;
                _lastError = null;
                return result;
            }

            _lastError = result.ErrorMessage;
            // A server that is already Disposing is left to finish its own teardown, so it and the
            // attachment stay published instead of being disposed a second time here.
            if (server.State == AquaTwinMcpServerState.Disposing)
            {
                _attachment = attachment;
                _server = server;
                return result;
            }

            UnpublishedCleanupResult failedStartCleanup = await TryReleaseUnpublishedServerAsync(
                    server,
                    attachment)
                .ConfigureAwait(false);
            if (failedStartCleanup.MustRetain)
            {
                _server = server;
                _attachment = attachment;
            }

            if (failedStartCleanup.Failure is null)
                return result;

            // The start error becomes the aggregate's message with the cleanup failure as its
            // inner exception, and the result is re-categorized as ListenerUnavailable.
            _lastError = new AggregateException(
                result.ErrorMessage ?? "MCP server failed to start.",
                failedStartCleanup.Failure).Message;
            return McpServerStartResult.Failed(
                result.Url,
                _lastError,
                McpServerStartFailureCategory.ListenerUnavailable);
        }
        finally
        {
            _lifecycleGate.Release();
        }
    }

    /// <summary>
    /// Stops the ArcGIS host-owned listener and releases its application generation.
    /// </summary>
    public async Task<ArcGisMcpStopResult> StopAsync(
        CancellationToken cancellationToken = default)
    {
        using CancellationTokenSource? defaultDeadline = cancellationToken.CanBeCanceled
            ? null
            : new CancellationTokenSource(DefaultHostStopDeadline);
        // Example: StopAsync() with the default token gets a 45-second limit covering both the
        // gate wait and the stop; a cancelable caller token replaces that limit entirely.
        CancellationToken effectiveCancellationToken =
            defaultDeadline?.Token ?? cancellationToken;
        await _lifecycleGate.WaitAsync(effectiveCancellationToken).ConfigureAwait(false);
        try
        {
            return await StopCoreAsync(effectiveCancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _lifecycleGate.Release();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Only the first call moves Active to Disposing; a concurrent second call also continues,
        // waits on the gate, and returns once it sees Disposed.
        if (!BeginDisposing())
            return;

        using var deadline = new CancellationTokenSource(DefaultHostStopDeadline);
        // If the gate wait or the stop exceeds the deadline, an exception escapes and the state
        // stays Disposing, so TryStartAsync keeps refusing and a later DisposeAsync tries again.
        await _lifecycleGate.WaitAsync(deadline.Token).ConfigureAwait(false);
        try
        {
            if (LifecycleState == HostLifecycleState.Disposed)
                return;

            await StopCoreAsync(deadline.Token).ConfigureAwait(false);
            // Disposed is written only after StopCoreAsync returns without throwing.
            Volatile.Write(ref _lifecycleState, (int)HostLifecycleState.Disposed);
        }
        finally
        {
            _lifecycleGate.Release();
        }
    }

    private async Task<ArcGisMcpStopResult> StopCoreAsync(
        CancellationToken effectiveCancellationToken)
    {
        // Both are captured before stopping because the composition is reached through
        // _attachment, which is released at the end.
        AquaTwinMcpHttpServer? server = _server;
        ArcGisAquaTwinApplicationComposition? composition = _composition;
        if (server is null)
        {
            _lastError = null;
            return ArcGisMcpStopResult.Clean(wasRunning: false);
        }

        // Sampled before the stop so the result reports the state the stop interrupted.
        bool wasRunning = server.State == AquaTwinMcpServerState.Running;
        Exception? operationalFailure = null;
        try
        {
            await server.StopAsync(effectiveCancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
            when (effectiveCancellationToken.IsCancellationRequested)
        {
            // When the deadline expires, the server and attachment stay published, LastError gets
            // geoprocessing ownership diagnostics, and the cancellation propagates.
            _lastError = "MCP host stop deadline expired. GP ownership: "
                + (composition?.GeoprocessingStopDiagnostics() ?? "unavailable");
            throw;
        }
        catch (Exception exception)
        {
            operationalFailure = exception;
            _lastError = exception.Message;
            // A stop failure is recoverable only if the server has let go of its generation;
            // otherwise the aggregate is thrown with the server and attachment still published,
            // and disposal below is skipped.
            if (server.OwnsGeneration)
            {
                var transitionFailure = new AggregateException(
                    "MCP server failed its bounded stop and still owns its application generation. The host transition must be canceled; late cleanup remains server-owned.",
                    operationalFailure);
                _lastError = transitionFailure.Message
                    + " GP ownership: "
                    + (composition?.GeoprocessingStopDiagnostics() ?? "unavailable");
                ExceptionDispatchInfo.Capture(transitionFailure).Throw();
            }
        }

        try
        {
            await server.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception disposeFailure)
        {
            // The first failure, whether from stop or from disposal, is the one reported in a
            // Recovered result.
            operationalFailure ??= disposeFailure;
            if (server.OwnsGeneration)
            {
                // The aggregate lists only the disposal failure when the stop succeeded, and both
                // failures otherwise.
                var transitionFailure = ReferenceEquals(operationalFailure, disposeFailure)
                    ? new AggregateException(
                        "MCP server disposal failed while its application generation remained owned. The host transition must be canceled; retry after late cleanup completes.",
                        disposeFailure)
                    : new AggregateException(
                        "MCP server disposal failed while its application generation remained owned. The host transition must be canceled; retry after late cleanup completes.",
                        operationalFailure,
                        disposeFailure);
                _lastError = transitionFailure.Message
                    + " GP ownership: "
                    + (composition?.GeoprocessingStopDiagnostics() ?? "unavailable");
                ExceptionDispatchInfo.Capture(transitionFailure).Throw();
            }
        }

        // Reached when stop and dispose both succeeded, or when each failure came with the server
        // no longer owning its generation; clearing both references lets a later start acquire a
        // new generation.
        _attachment?.Dispose();
        _attachment = null;
        _server = null;
        if (operationalFailure is null)
        {
            _lastError = null;
            return ArcGisMcpStopResult.Clean(wasRunning);
        }

        _lastError = operationalFailure.Message;
        return ArcGisMcpStopResult.Recovered(wasRunning, operationalFailure);
    }

    /// <summary>
    /// Disposes a server that was never published, then its attachment, unless disposal failed
    /// while the server still owns its generation.
    /// </summary>
    private static async Task<UnpublishedCleanupResult> TryReleaseUnpublishedServerAsync(
        AquaTwinMcpHttpServer server,
        SharedApplicationLifetime<ArcGisAquaTwinApplicationComposition>.Attachment attachment)
    {
        Exception? cleanupFailure = null;
        try
        {
            await server.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            cleanupFailure = exception;
            if (server.OwnsGeneration)
            {
                return new UnpublishedCleanupResult(
                    cleanupFailure,
                    MustRetain: true);
            }
        }

        attachment.Dispose();
        return new UnpublishedCleanupResult(cleanupFailure, MustRetain: false);
    }

    private HostLifecycleState LifecycleState
        => (HostLifecycleState)Volatile.Read(ref _lifecycleState);

    private bool BeginDisposing()
    {
        // Loops again only when the compare-exchange loses a race because the state changed
        // between the read and the exchange.
        while (true)
        {
            HostLifecycleState state = LifecycleState;
            switch (state)
            {
                case HostLifecycleState.Disposed:
                    return false;
                case HostLifecycleState.Disposing:
                    return true;
                default:
                    if (Interlocked.CompareExchange(
                            ref _lifecycleState,
                            (int)HostLifecycleState.Disposing,
                            (int)HostLifecycleState.Active)
                        == (int)HostLifecycleState.Active)
                    {
                        return true;
                    }
                    break;
            }
        }
    }

    private void ThrowIfNotActive()
    {
        // Only TryStartAsync checks this; StopAsync still runs during and after disposal and
        // returns a clean result once no server is published.
        if (LifecycleState != HostLifecycleState.Active)
        {
            throw new ObjectDisposedException(
                nameof(ArcGisAquaTwinMcpService),
                "The ArcGIS MCP service is disposing or disposed.");
        }
    }
}
