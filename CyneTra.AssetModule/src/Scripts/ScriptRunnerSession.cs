/*
 * Runs a script program through ArcGIS geoprocessing and relays its traffic over a per-run named
 * pipe that only the current user can open. A root run starts the toolbox's runner tool on the
 * geoprocessing thread. A child run queues its dispatch with its coordinator and reuses the root's
 * executor. Both start the relay before dispatching, so the pipe server is already waiting when
 * the runner connects. The relay reads newline-framed UTF-8 JSON under byte limits and answers
 * input prompts. It returns the parsed terminal payload, and any framing, ordering or size breach
 * faults it.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using ArcGIS.Desktop.Core.Geoprocessing;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

internal static partial class ScriptRunnerSession
{
    /// <summary>
    /// Writes no byte-order mark and throws on invalid byte sequences, so a malformed frame faults
    /// the relay instead of being decoded with replacement characters.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);
    /// <summary>
    /// 4 MiB cap on one incoming line from the runner, not counting the newline.
    /// </summary>
    private const int MaximumFrameBytes = 4194304;
    /// <summary>
    /// 32 KiB cap on one serialized answer frame sent back to the runner.
    /// </summary>
    private const int MaximumInputResponseFrameBytes = 32768;
    /// <summary>
    /// Reads lines from the pipe through a 4 KiB buffer. Bytes after a newline stay in the buffer
    /// for the next call, so this reader must stay the only consumer of the stream.
    /// </summary>
    private sealed class BoundedPipeReader(Stream stream)
    {
        private readonly byte[] buffer = new byte[4096];
        /// <summary>
        /// offset is the next unread byte in buffer, and count is how many bytes the last read
        /// filled; they are equal when the buffer is drained.
        /// </summary>
        private int offset;
        private int count;

        /// <summary>
        /// Returns one line without its newline or a trailing carriage return. It returns null on a
        /// clean end of stream between lines and throws if the stream ends mid-line.
        /// </summary>
        internal async Task<string?> ReadLineAsync(int maxBytes, CancellationToken token)
        {
            using var line = new MemoryStream();
            while (true)
            {
                if (offset == count)
                {
                    // A zero-byte read means the runner closed its end of the pipe.
                    count = await stream.ReadAsync(buffer, 0, buffer.Length, token);
                    offset = 0;
                    if (count == 0)
                    {
                        return line.Length == 0 ? null : throw new EndOfStreamException("Incomplete Pro runner message.");
                    }
                }

                var end = Array.IndexOf(buffer, (byte)'\n', offset, count - offset);
                // Only the bytes before the newline are copied; the newline itself is skipped
                // below.
                var copied = end < 0 ? count - offset : end - offset;
                // The limit is checked before copying, so an endless line fails as soon as it
                // passes maxBytes. For example, with maxBytes 10, a line of 10 bytes plus a
                // newline passes and an 11-byte line throws.
                if (line.Length + copied > maxBytes)
                {
                    throw new InvalidDataException("Pro runner message exceeds its size limit.");
                }

                line.Write(buffer, offset, copied);
                offset += copied;
                if (end >= 0)
                {
                    // Steps past the newline so the next call starts on the following line.
                    offset++;
                    var bytes = line.ToArray();
                    if (bytes.Length != 0 && bytes[^1] == '\r')
                    {
                        // A trailing carriage return is dropped so CRLF and LF framing decode the
                        // same.
                        Array.Resize(ref bytes, bytes.Length - 1);
                    }

                    return StrictUtf8.GetString(bytes);
                }
            }
        }
    }

    /// <summary>
    /// Root entry point: wraps RunCoreAsync in an API binding that lives for exactly the length of
    /// the run.
    /// </summary>
    internal static Task<ScriptRunnerExecution> RunAsync(
        string toolboxPath,
        ScriptExecutionSource source,
        string? inputsJson,
        string runId,
        CancellationToken stopToken,
        Action<Task<IGPResult>> executorStarted,
        Func<string, CancellationToken, Task<ScriptRuntimePromptAnswer>> requestInput,
        Action protocolFailure,
        Action<ScriptRunnerLog>? logReceived = null) => RunWithApiAsync(
            runId,
            stopToken,
            api => RunCoreAsync(
                toolboxPath,
                source,
                inputsJson,
                runId,
                stopToken,
                executorStarted,
                requestInput,
                protocolFailure,
                api,
                logReceived));

    /// <summary>
    /// Child entry point. The coordinator later claims the queued dispatch and runs it under the
    /// root's executor, and this side only relays the pipe and returns the payload.
    /// </summary>
    internal static Task<ScriptRunnerExecution> RunNestedAsync(
        ScriptRunCoordinator owner,
        ScriptRunCoordinator.ActiveRun run,
        ScriptExecutionSource source,
        string? inputsJson,
        Func<string, CancellationToken, Task<ScriptRuntimePromptAnswer>> requestInput) => RunWithApiAsync(
            run.RunId,
            run.StopToken,
            async api =>
            {
                // A child has no executor of its own, so it cannot run once the root's executor is
                // gone.
                if (run.Root.ExecutorTask is null)
                {
                    return new ScriptRunnerExecution(null, null, new InvalidOperationException(
                        "A child requires its live root GP executor."));
                }

                var pipeName = $"AquaTwin.ScriptRun.{run.RunId}";
                using var pipe = CreateCurrentUserPipe(pipeName);
                // relayStop is separate from the run's stop token so teardown can end the relay
                // without cancelling pending input requests.
                using var relayStop = new CancellationTokenSource();
                var relay = RelayAsync(
                    pipe,
                    run.RunId,
                    requestInput,
                    relayStop.Token,
                    run.StopToken,
                    api,
                    run.Details.AppendLog,
                    () => run.DispatchAcknowledged.TrySetResult());
                void CancelRelay()
                {
                    try
                    {
                        relayStop.Cancel();
                        // Disposing the pipe also breaks a pending WaitForConnectionAsync or read.
                        // Both objects may already be disposed by the using scopes or by
                        // RelayAsync, hence the catch.
                        pipe.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }

                using var stop = run.StopToken.Register(() =>
                {
                    // Only a run whose dispatch the owner could still withdraw tears down its
                    // relay here. Otherwise the relay keeps running so the runner's stop and
                    // terminal result still arrive.
                    if (owner.CancelUndispatched(run))
                    {
                        CancelRelay();
                    }
                });
                var rootExecutor = run.Root.ExecutorTask;
                // When the root executor ends, no child runner can connect or write any more, so
                // the relay is ended instead of waiting forever.
                rootExecutor?.ContinueWith(
                    _ => CancelRelay(),
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
                try
                {
                    source.DispatchValidated((programRoot, sourcePath) =>
                    {
                        // The tuple carries the same values, in the same order, as the root's
                        // RunScript call.
                        owner.QueueDispatch(run, (
                            sourcePath,
                            source.ExpectedSha256,
                            inputsJson,
                            run.RunId,
                            pipeName,
                            programRoot));
                        return true;
                    });

                    var payload = await relay.ConfigureAwait(false);
                    // InlineCompleted marks a child whose outcome is fully known here, with no
                    // separate executor result.
                    return new ScriptRunnerExecution(null, payload, null) { InlineCompleted = true };
                }
                catch (Exception exception)
                {
                    CancelRelay();
                    try
                    {
                        // Waits for the cancelled relay to finish so the pipe is not disposed
                        // while a read or write is still pending.
                        await relay.ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }

                    // Once the coordinator has claimed the dispatch the runner may be live, so the
                    // run is stopped and the root executor awaited before returning.
                    if (run.DispatchClaimed)
                    {
                        run.RequestStop();
                        try
                        {
                            await rootExecutor!.ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    return new ScriptRunnerExecution(null, null, exception) { InlineCompleted = !run.DispatchClaimed };
                }
            });

    /// <summary>
    /// A single-instance asynchronous pipe that only the current user may open, so no second
    /// client can take the run's pipe name.
    /// </summary>
    private static NamedPipeServerStream CreateCurrentUserPipe(string pipeName)
    {
        // The only access rule granted is full control for the current user's security identifier.
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User,
            PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
        // Max one instance, byte mode, and buffer sizes 0 so the system picks its defaults.
        return new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous, 0, 0, security);
    }

    /// <summary>
    /// Runs a root program: the runner tool of the packaged toolbox is started on the
    /// geoprocessing executor with the validated saved main, and talks back over the run's pipe
    /// (ready, input prompts, logs, terminal result). A relay protocol failure while the executor
    /// runs asks the run to stop.
    /// </summary>
    private static async Task<ScriptRunnerExecution> RunCoreAsync(
        string toolboxPath,
        ScriptExecutionSource source,
        string? inputsJson,
        string runId,
        CancellationToken stopToken,
        Action<Task<IGPResult>> executorStarted,
        Func<string, CancellationToken, Task<ScriptRuntimePromptAnswer>> requestInput,
        Action protocolFailure,
        ScriptApiRunBinding? api,
        Action<ScriptRunnerLog>? logReceived)
    {
        var pipeName = $"AquaTwin.ScriptRun.{runId}";
        using var pipe = CreateCurrentUserPipe(pipeName);
        using var relayStop = new CancellationTokenSource();
        // Starts the relay before the tool so the pipe server is already listening when the runner
        // connects.
        var relay = RelayAsync(pipe, runId, requestInput, relayStop.Token, stopToken, api, logReceived);
        void CancelRelay()
        {
            try
            {
                relayStop.Cancel();
                pipe.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }
        // Only a fault the relay reached on its own counts as a protocol failure. Faults that
        // follow CancelRelay are ignored because relayStop is cancelled first.
        _ = relay.ContinueWith(t => { if (!relayStop.IsCancellationRequested) protocolFailure(); },
            CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        Task<IGPResult> executor;
        try
        {
            // DispatchValidated hands over the program root and source path. If it throws, no tool
            // was started and the relay is torn down.
            executor = source.DispatchValidated((programRoot, sourcePath) => Geoprocessing.ExecuteToolAsync(
                Path.Combine(toolboxPath, "RunScript"),
                Geoprocessing.MakeValueArray(sourcePath, source.ExpectedSha256, inputsJson ?? "", runId, pipeName, programRoot),
                null, stopToken, null, GPExecuteToolFlags.GPThread));
        }
        catch (Exception exception)
        {
            CancelRelay();
            try { await relay.ConfigureAwait(false); } catch (Exception) { }
            return new ScriptRunnerExecution(null, null, exception);
        }
        // The caller receives the executor task as soon as it exists, before it completes.
        executorStarted(executor);
        IGPResult? result = null;
        Exception? error = null;
        // An executor failure is kept as the primary error, and the payload is still read
        // afterwards.
        try { result = await executor.ConfigureAwait(false); }
        catch (Exception exception) { error = exception; }
        // The runner is gone once its executor ends: a terminal message it wrote is still read,
        // then the relay is torn down so it cannot wait for a connection forever.
        await Task.WhenAny(relay, Task.Delay(TimeSpan.FromSeconds(2))).ConfigureAwait(false);
        CancelRelay();
        ScriptRunnerPayload? payload = null;
        try { payload = await relay.ConfigureAwait(false); }
        catch (Exception exception) when (!relay.IsCanceled) { error ??= exception is OperationCanceledException ? null : exception; }
        catch (Exception) { }
        return new ScriptRunnerExecution(result, payload, error);
    }

    internal static T DispatchValidated<T>(ScriptExecutionSource source, Func<string, string, T> dispatch) =>
        source.DispatchValidated(dispatch);

    /// <summary>
    /// The binding comes from an optional factory; when none is set the run proceeds with a null
    /// binding and the runner gets a null bootstrap.
    /// </summary>
    internal static async Task<ScriptRunnerExecution> RunWithApiAsync(
        string runId,
        CancellationToken stopToken,
        Func<ScriptApiRunBinding?, Task<ScriptRunnerExecution>> execute)
    {
        var api = ScriptApiRunBinding.Factory?.Invoke(runId);
        var registration = default(CancellationTokenRegistration);
        try
        {
            // Registered inside the try so the finally always disposes both the registration and
            // the binding.
            registration = stopToken.Register(() => api?.RequestStop());
            return await execute(api).ConfigureAwait(false);
        }
        finally
        {
            // Disposing the registration first waits out any stop callback in progress, so
            // RequestStop cannot run while or after the binding is disposed.
            registration.Dispose();
            if (api is not null)
            {
                await api.DisposeAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Answers the runner's ready message with exactly one newline-terminated frame.
    /// </summary>
    internal static async Task WriteReadyResponseAsync(
        NamedPipeServerStream pipe,
        string runId,
        ScriptApiRunBinding? api,
        CancellationToken token)
    {
        if (api is not null)
        {
            await api.WriteBootstrapAsync(pipe, runId, token).ConfigureAwait(false);
            return;
        }

        // Without a binding the frame keeps the same shape, so the runner always receives an
        // api_bootstrap frame.
        var bytes = StrictUtf8.GetBytes(JsonSerializer.Serialize(
            new { kind = "api_bootstrap", runId, bootstrap = (object?)null }) + "\n");
        await pipe.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
        await pipe.FlushAsync(token).ConfigureAwait(false);
    }

    /// <summary>
    /// Disposes the pipe on any failure, including cancellation, so the runner's side sees the pipe
    /// close instead of blocking, then rethrows.
    /// </summary>
    internal static async Task<ScriptRunnerPayload> RelayAsync(
        NamedPipeServerStream pipe,
        string runId,
        Func<string, CancellationToken, Task<ScriptRuntimePromptAnswer>> requestInput,
        CancellationToken relayToken,
        CancellationToken inputToken,
        ScriptApiRunBinding? api = null,
        Action<ScriptRunnerLog>? logReceived = null,
        Action? readyAccepted = null)
    {
        try
        {
            return await RelayCoreAsync(
                pipe,
                runId,
                requestInput,
                relayToken,
                inputToken,
                api,
                logReceived,
                readyAccepted).ConfigureAwait(false);
        }
        catch
        {
            pipe.Dispose();
            throw;
        }
    }

    private static async Task<ScriptRunnerPayload> RelayCoreAsync(
        NamedPipeServerStream pipe,
        string runId,
        Func<string, CancellationToken, Task<ScriptRuntimePromptAnswer>> requestInput,
        CancellationToken relayToken,
        CancellationToken inputToken,
        ScriptApiRunBinding? api,
        Action<ScriptRunnerLog>? logReceived,
        Action? readyAccepted)
    {
        // Only relayToken cancels the wait and reads; inputToken is passed only to requestInput.
        await pipe.WaitForConnectionAsync(relayToken);
        var reader = new BoundedPipeReader(pipe);
        // Prompt ids must run 1, 2, 3, … with no gaps or repeats.
        var expectedPromptId = 1L;
        var logs = new ScriptRunnerLogValidator(runId);
        var ready = false;

        while (true)
        {
            var line = await reader.ReadLineAsync(MaximumFrameBytes, relayToken);
            if (line is null)
            {
                throw new EndOfStreamException("The Pro runner disconnected before reporting its terminal result.");
            }

            // Depth 8 limits the envelope. The structured result travels as a string inside it and
            // is parsed separately in ParsePayload.
            using var messageDocument = JsonDocument.Parse(line, new JsonDocumentOptions { MaxDepth = 8 });
            var message = messageDocument.RootElement;
            var kind = RequiredString(message, "kind");
            // Every frame must carry this run's id, compared ordinally, so frames from another
            // run's runner are rejected.
            var messageRunId = RequiredString(message, "runId");
            if (!string.Equals(runId, messageRunId, StringComparison.Ordinal))
            {
                throw new InvalidDataException("The Pro runner sent a message for another run.");
            }

            if (kind == "ready")
            {
                if (ready)
                {
                    throw new InvalidDataException("The Pro runner sent multiple ready messages.");
                }

                await WriteReadyResponseAsync(pipe, runId, api, relayToken);
                ready = true;
                // Called only after the bootstrap is written, so the acknowledgement means the
                // runner has been answered.
                readyAccepted?.Invoke();
                continue;
            }

            if (!ready)
            {
                throw new InvalidDataException("The Pro runner sent data before its ready handshake.");
            }

            if (kind == "log")
            {
                var log = new ScriptRunnerLog(
                    runId,
                    message.GetProperty("sequence").GetInt64(),
                    RequiredString(message, "stream"),
                    RequiredString(message, "text"),
                    message.GetProperty("truncated").GetBoolean());
                logs.Accept(log);
                logReceived?.Invoke(log);
                continue;
            }
            if (kind == "input")
            {
                var promptId = message.GetProperty("promptId").GetInt64();
                var prompt = RequiredString(message, "prompt");
                // The counter advances before the comparison, so the next expected id is one past
                // the prompt just received.
                if (promptId != expectedPromptId++)
                {
                    throw new InvalidDataException("The Pro runner sent a stale or out-of-order prompt.");
                }

                if (StrictUtf8.GetByteCount(prompt) > 4096)
                {
                    throw new InvalidDataException("The Pro runner prompt exceeds 4 KiB.");
                }

                // This waits on the user with inputToken, so stopping the run can end the wait
                // even while relayToken stays live.
                var answer = await requestInput(prompt, inputToken);
                var bytes = SerializeInputResponseFrame(runId, promptId, answer);
                await pipe.WriteAsync(bytes, 0, bytes.Length, relayToken);
                await pipe.FlushAsync(relayToken);
                continue;
            }

            if (kind == "complete")
            {
                return ParsePayload(message);
            }

            // Any kind other than ready, log, input or complete ends the relay.
            throw new InvalidDataException("The Pro runner sent an unknown message.");
        }
    }

    internal static byte[] SerializeInputResponseFrame(
        string runId,
        long promptId,
        ScriptRuntimePromptAnswer answer)
    {
        // Only a Value answer carries text, and a null value is sent as empty.
        var value = answer.Kind == ScriptRuntimePromptKind.Value ? answer.Value ?? "" : "";
        if (StrictUtf8.GetByteCount(value) > 4096)
        {
            throw new InvalidDataException("The input response exceeds 4 KiB.");
        }

        // Any kind other than Value or Eof is sent as stop.
        var message = answer.Kind switch
        {
            ScriptRuntimePromptKind.Value => new { kind = "value", runId, promptId, value },
            ScriptRuntimePromptKind.Eof => new { kind = "eof", runId, promptId, value = "" },
            _ => new { kind = "stop", runId, promptId, value = "" },
        };
        var frame = StrictUtf8.GetBytes(JsonSerializer.Serialize(message) + "\n");
        if (frame.Length > MaximumInputResponseFrameBytes)
        {
            throw new InvalidDataException("The serialized input response exceeds 32 KiB.");
        }

        return frame;
    }

    /// <summary>
    /// Parses the complete frame. A structured result must be announced by hasResult, is at most
    /// 262,144 UTF-8 bytes, and is checked for depth.
    /// </summary>
    private static ScriptRunnerPayload ParsePayload(JsonElement message)
    {
        var outcome = RequiredString(message, "outcome");
        var hasResult = message.GetProperty("hasResult").GetBoolean();
        var resultRaw = message.GetProperty("resultJson").ValueKind == JsonValueKind.Null
            ? null
            : message.GetProperty("resultJson").GetString();
        JsonElement? result = null;
        if (hasResult)
        {
            if (resultRaw is null || StrictUtf8.GetByteCount(resultRaw) > 262_144)
            {
                throw new InvalidDataException("Structured result exceeds 256 KiB.");
            }

            using var resultDocument = JsonDocument.Parse(resultRaw, new JsonDocumentOptions { MaxDepth = 16 });
            ValidateJson(resultDocument.RootElement, 0);
            // Cloned so the result outlives the JsonDocument disposed at the end of this block.
            result = resultDocument.RootElement.Clone();
        }
        else if (resultRaw is not null)
        {
            throw new InvalidDataException("A result payload was sent without hasResult.");
        }

        var stdout = RequiredString(message, "stdout");
        var stderr = RequiredString(message, "stderr");
        var truncated = message.GetProperty("truncated").GetBoolean();
        var error = RequiredString(message, "error");
        // The limit applies to stdout and stderr combined. For example, 200,000 + 70,000 bytes is
        // 270,000, which is over 262,144 and rejected.
        if (StrictUtf8.GetByteCount(stdout) + StrictUtf8.GetByteCount(stderr) > 262_144)
        {
            throw new InvalidDataException("Captured stdout and stderr exceed 256 KiB.");
        }

        if (StrictUtf8.GetByteCount(error) > 4096)
        {
            throw new InvalidDataException("Runner error text exceeds 4 KiB.");
        }

        return new ScriptRunnerPayload(outcome, result, stdout, stderr, truncated, error);
    }

    /// <summary>
    /// The root is at depth 0, and each object property or array item adds one level.
    /// </summary>
    private static void ValidateJson(JsonElement value, int depth)
    {
        if (depth > 16)
        {
            throw new InvalidDataException("Structured result exceeds JSON depth 16.");
        }

        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                foreach (var property in value.EnumerateObject())
                {
                    ValidateJson(property.Value, depth + 1);
                }

                break;
            case JsonValueKind.Array:
                foreach (var item in value.EnumerateArray())
                {
                    ValidateJson(item, depth + 1);
                }

                break;
            case JsonValueKind.String:
            case JsonValueKind.Number:
            case JsonValueKind.True:
            case JsonValueKind.False:
            case JsonValueKind.Null:
                break;
            default:
                throw new InvalidDataException("Structured result contains a non-JSON value.");
        }
    }

    /// <summary>
    /// A missing property, or one that is not a JSON string (including null), throws; a string
    /// value is never returned as null.
    /// </summary>
    private static string RequiredString(JsonElement element, string name)
    {
        return element.TryGetProperty(name, out var property) && property.ValueKind == JsonValueKind.String
            ? property.GetString() ?? ""
            : throw new InvalidDataException($"The Pro runner message is missing {name}.");
    }
}

/// <summary>
/// Checks one run's log frames in order and keeps a running count of accepted text bytes; one
/// instance serves one relay.
/// </summary>
internal sealed class ScriptRunnerLogValidator(string runId)
{
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);
    private long sequence;
    private int bytes;
    private bool truncated;

    internal void Accept(ScriptRunnerLog log)
    {
        // Text size is counted in UTF-8 bytes, not characters.
        var logBytes = StrictUtf8.GetByteCount(log.Text);
        // The sequence starts at 0, so the first frame must be 1, and each later frame must be
        // exactly one higher. After a frame flagged truncated, no further log is accepted. Each
        // frame may hold up to 8,192 bytes and the run up to 262,144 in total. For example,
        // 260,000 bytes already accepted plus a 4,000-byte frame is 264,000 and fails. An empty
        // frame is allowed only when it carries the truncation flag.
        if (log.RunId != runId ||
            log.Sequence != sequence + 1 ||
            truncated ||
            log.Stream is not ("stdout" or "stderr") ||
            logBytes > 8192 ||
            bytes + logBytes > 256 * 1024 ||
            (logBytes == 0 && !log.Truncated))
        {
            throw new InvalidDataException("Invalid, stale, or oversized runner log frame.");
        }

        // State changes only after every check passes, so a rejected frame leaves the counters
        // unchanged.
        sequence = log.Sequence;
        bytes += logBytes;
        truncated = log.Truncated;
    }
}
