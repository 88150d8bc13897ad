/*
 * Holds the identity of one run's API endpoint and delivers it to the script over an authorized
 * control pipe. The constructor rejects malformed identifiers, WriteBootstrapAsync sends a single
 * newline-terminated JSON message once the run id, stop flag and peer check all pass, and disposal
 * stops the run and waits for its completion task.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.AssetModule.Scripts;
internal sealed class ScriptApiRunBinding : IAsyncDisposable
{
    private readonly string _pipeName;
    private readonly string _generation;
    private readonly string _nonce;
    private readonly Func<NamedPipeServerStream, bool> _authorizeControlPeer;
    private readonly Action _requestStop;
    /// <summary>
    /// 0 while active and 1 after the first RequestStop; written only through Interlocked.
    /// </summary>
    private int _stopped;

    internal static Func<string, ScriptApiRunBinding?>? Factory { get; set; }

    internal ScriptApiRunBinding(string runId, string pipeName, string generation, string nonce,
        Func<NamedPipeServerStream, bool> authorizeControlPeer, Action requestStop, Task completion)
    {
        // \A and \z anchor the whole string, so a trailing newline is rejected; null becomes ""
        // and fails.
        if (!System.Text.RegularExpressions.Regex.IsMatch(runId ?? "", "\\A[0-9a-f]{32}\\z"))
            throw new ArgumentException("A CP3 run identity is required.", nameof(runId));
        if (!System.Text.RegularExpressions.Regex.IsMatch(pipeName ?? "",
            "\\AAquaTwin\\.Api\\.[0-9a-f]{32}\\z"))
            throw new ArgumentException("A private host endpoint is required.", nameof(pipeName));
        RunId = runId; _pipeName = pipeName;
        _generation = Identity(generation, nameof(generation)); _nonce = Identity(nonce, nameof(nonce));
        _authorizeControlPeer = authorizeControlPeer ?? throw new ArgumentNullException(nameof(authorizeControlPeer));
        _requestStop = requestStop ?? throw new ArgumentNullException(nameof(requestStop));
        Completion = completion ?? throw new ArgumentNullException(nameof(completion));
    }
    internal string RunId { get; }
    internal Task Completion { get; }
    /// <summary>
    /// Exchange guarantees the stop callback runs at most once, even under concurrent calls.
    /// </summary>
    internal void RequestStop() { if (Interlocked.Exchange(ref _stopped, 1) == 0) _requestStop(); }

    internal async Task WriteBootstrapAsync(NamedPipeServerStream controlPipe, string runId,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (!StringComparer.Ordinal.Equals(RunId, runId)) throw new InvalidDataException("The bootstrap belongs to another run.");
        // A stopped binding refuses to bootstrap even an authorized peer.
        if (Volatile.Read(ref _stopped) != 0 || !_authorizeControlPeer(controlPipe))
            throw new UnauthorizedAccessException("The control channel is not authorized for this run.");
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(new
        {
            type = "api_bootstrap", runId = RunId,
            api = new { schemaVersion = 1, protocol = _pipeName, runId = RunId, generation = _generation, nonce = _nonce }
        });
        // The limit counts the trailing newline: 65,535 JSON bytes plus one gives 65,536 and
        // passes.
        if (bytes.Length + 1 > 65_536) throw new InvalidDataException("Bootstrap exceeds 64 KiB.");
        await controlPipe.WriteAsync(bytes, token).ConfigureAwait(false);
        // The newline byte frames the message for a line-based reader.
        await controlPipe.WriteAsync(new byte[] { 10 }.AsMemory(), token).ConfigureAwait(false);
        await controlPipe.FlushAsync(token).ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        Exception? failure = null;
        try { RequestStop(); } catch (Exception error) { failure = error; }
        // Cancellation of the completion task is treated as normal; a stop failure and a
        // completion failure are both kept in an AggregateException.
        try { await Completion.ConfigureAwait(false); } catch (OperationCanceledException) { }
        catch (Exception error) { failure = failure is null ? error : new AggregateException(failure, error); }
        // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
        if (failure is not null) ExceptionDispatchInfo.Capture(failure).Throw();
    }
    /// <summary>
    /// Rejects null, blank, values over 256 characters and any with leading or trailing whitespace,
    /// so " abc" fails; the null check short-circuits before Trim is called.
    /// </summary>
    private static string Identity(string value, string parameter)
    { if (!(!string.IsNullOrWhiteSpace(value) && value.Length <= 256) || value != value.Trim()) throw new ArgumentException("A bounded host identity is required.", parameter); return value; }
}
