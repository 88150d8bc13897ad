/*
 * Exposes a GIS bridge host as application ports in two modes: metadata and inline calls that
 * answer directly, and background operations that are started, polled for status, messages and
 * results, cancelled, and later expired. Every inline call and background operation takes one slot
 * from a shared capacity. Operations, tombstones of expired ids, pending tasks, the inline-call
 * count and the stopping flag are shared state guarded by one lock. Results, statuses and message
 * rows are held to UTF-8 byte bounds before they are delivered. Shutdown must finish successfully
 * before Dispose: it cancels every native call, waits for all pending work, then clears the
 * bridge.
 */
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Text;
using CyveVel.Agent.Contracts;
using CyneTra.ArcGISNative;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisBridgeApplicationPort : INativeGisOperationApplicationPort, INativeGisBridgeApplicationPort, IDisposable
{
    /// <summary>
    /// Buffer writer for Utf8JsonWriter that lets at most _limit bytes be committed through
    /// Advance. It may still hand out scratch space up to 6 × limit + 4096 bytes, because the
    /// writer can ask for more room than it ends up committing. Example: limit 1024 gives an
    /// allocation limit of 10240, and the first GetMemory(1) grows the empty array to 4096.
    /// </summary>
    private sealed class BoundedJsonBuffer : IBufferWriter<byte>
    {
        private readonly int _limit;
        private readonly int _allocationLimit;
        private int _written;
        private byte[] _buffer = [];
        public BoundedJsonBuffer(int limit)
        {
            // The upper bound caps the allocation limit near 24 MiB, and the checked arithmetic
            // can never overflow inside that range.
            if (limit is < 1 or > 4 * 1024 * 1024) throw new ArgumentOutOfRangeException(nameof(limit));
            _limit = limit; _allocationLimit = checked(6 * limit + 4096);
        }
        /// <summary>
        /// Only committed bytes count against the delivery limit, so a large reserved span is
        /// allowed but writing past the limit throws.
        /// </summary>
        public void Advance(int count) { if (count is < 0 || count > _limit - _written) throw Exceeded(); _written += count; }
        public Memory<byte> GetMemory(int sizeHint = 0)
        {
            sizeHint = Math.Max(1, sizeHint);
            // Throws before any allocation once a request could not fit even under the scratch
            // allowance.
            if (sizeHint > _allocationLimit - _written) throw Exceeded();
            if (sizeHint > _buffer.Length - _written)
                Array.Resize(ref _buffer, Math.Min(_allocationLimit, Math.Max(_written + sizeHint, Math.Max(4096, _buffer.Length * 2))));
            return _buffer.AsMemory(_written);
        }
        public Span<byte> GetSpan(int sizeHint = 0) => GetMemory(sizeHint).Span;
        public byte[] ToArray() => _buffer.AsSpan(0, _written).ToArray();
        private static InvalidOperationException Exceeded() => new("The JSON result exceeds its delivery byte bound.");
    }
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase };
    private readonly IArcGisBridgeHost _bridge;
    private readonly ArcGisOperationLimits _limits;
    private readonly Func<DateTimeOffset> _clock;
    private readonly CancellationTokenSource _stop = new();
    private readonly object _gate = new();
    private readonly HashSet<Task> _pending = [];
    private readonly Dictionary<string, Operation> _operations = new(StringComparer.Ordinal);
    private readonly Dictionary<string, DateTimeOffset> _expired = new(StringComparer.Ordinal);
    private readonly Timer _retentionTimer;
    private int _inlineCalls;
    private bool _stopping;
    private bool _disposed;
    private TaskCompletionSource<bool>? _shutdown;

    public ArcGisBridgeApplicationPort(
        IArcGisBridgeHost bridge,
        ArcGisOperationLimits? limits = null,
        Func<DateTimeOffset>? clock = null)
    {
        _bridge = bridge ?? throw new ArgumentNullException(nameof(bridge));
        // Limits are validated whether the caller supplied them or the defaults were used.
        _limits = limits ?? new ArcGisOperationLimits(32, 1024, 1024 * 1024, 4 * 1024 * 1024, null);
        _limits.Validate();
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        // Prunes under the lock once a minute, so retained operations expire even when no caller
        // touches the port.
        _retentionTimer = new(_ => { lock (_gate) { Prune(); } }, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
    }

    public ValueTask<ApplicationJsonResult> DiscoverAsync(ApplicationJsonPayload arguments, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The JSON is parsed before the try, so a malformed payload is not turned into a failure
        // envelope here.
        using var document = System.Text.Json.JsonDocument.Parse(arguments.Utf8Json);
        try
        {
            var values = new ArcGisBridgeArguments(document.RootElement);
            string? query = values.Has("query") ? values.Text("query") : null;
            int offset = values.Integer("offset", 0), limit = values.Integer("limit", 100);
            // Rejected paging becomes a failure envelope through the ArcGisBridgeException catch
            // below.
            if (offset < 0 || limit < 1) throw ArcGisBridge.Conversion("Paging requires offset >= 0 and limit >= 1.");
            // Fixed commands come first in the combined list, filtered by a case-insensitive
            // substring match on the name.
            object[] commands = [.. ArcGisBridgeTools.Commands
                .Where(tool => query is null || tool.Name.Contains(query, StringComparison.OrdinalIgnoreCase))
                .Select(tool => (object)new { tool.Name, tool.Description, kind = "command" })];
            // A catalog failure does not fail discovery; the commands are still returned and the
            // error goes out in the error field.
            var catalog = TryCatalog(out var catalogError);
            int total = commands.Length + (catalog?.Count(query) ?? 0);
            object[] page = [.. commands.Skip(offset).Take(limit),
                .. catalog?.Discover(query, Math.Max(0, offset - commands.Length), Math.Max(0, limit - Math.Max(0, commands.Length - offset))) ?? []];
            // Summed as long so that offset plus page length cannot overflow; nextOffset is null
            // once the page reaches totalMatches.
            long end = (long)offset + page.Length;
            return ValueTask.FromResult(DeliverMetadata("discover", new { returned = page, totalMatches = total, offset, limit, truncated = end < total, nextOffset = end >= total ? (long?)null : end, error = catalogError }));
        }
        catch (ArcGisBridgeException error) { return ValueTask.FromResult(Serialize(ArcGisBridge.Failure("discover", error.Phase, error.Code, error.Message))); }
        catch (Exception error) { return ValueTask.FromResult(Serialize(ArcGisBridge.Failure("discover", "discovery", "metadataUnavailable", error.Message))); }
    }
    public ValueTask<ApplicationJsonResult> DescribeAsync(string tool, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        try
        {
            var fixedTool = ArcGisBridgeTools.Commands.FirstOrDefault(item => item.Name == tool);
            // A fixed command of the same name takes precedence over a catalog entry.
            return ValueTask.FromResult(DeliverMetadata(tool, (object?)fixedTool ?? _bridge.Catalog().Describe(tool)));
        }
        catch (ArcGisBridgeException error) { return ValueTask.FromResult(Serialize(ArcGisBridge.Failure(tool, error.Phase, error.Code, error.Message))); }
        catch (Exception error) { return ValueTask.FromResult(Serialize(ArcGisBridge.Failure(tool, "description", "metadataUnavailable", error.Message))); }
    }
    public ValueTask<ApplicationReadResult> InvokeAsync(string tool, ApplicationJsonPayload arguments, CancellationToken token)
    {
        // The stopping check, slot check and registration share one lock, so shutdown cannot
        // snapshot pending work between admission and registration.
        lock (_gate)
        {
            if (_stopping) return ValueTask.FromResult(new ApplicationReadResult(Serialize(ArcGisBridge.Failure(tool, "invocation", "generationEnded", "The GIS bridge is stopping.")), null));
            token.ThrowIfCancellationRequested();
            // Inline calls count against the same capacity as retained operations, but TryOwnSlot
            // can only free room by evicting a completed operation.
            if (!TryOwnSlot()) return ValueTask.FromResult(new ApplicationReadResult(Serialize(ArcGisBridge.Failure(tool, "invocation", "operationCapacity", "All operation slots are owned by native calls or pending cancellation signals.")), null));
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The completion task is registered as pending so that shutdown drains this call and
            // Dispose refuses while it runs.
            _inlineCalls++; _pending.Add(completion.Task);
            return new(InvokeAndSettleAsync(tool, arguments, token, completion));
        }
    }
    private async Task<ApplicationReadResult> InvokeAndSettleAsync(string tool, ApplicationJsonPayload arguments, CancellationToken token, TaskCompletionSource<bool> completion)
    {
        try
        {
            // The call is cancelled either by the caller's token or by shutdown through _stop.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, _stop.Token);
            var result = await ArcGisBridge.InvokeAsync(tool, async () =>
            {
                System.Text.Json.JsonDocument document;
                try { document = System.Text.Json.JsonDocument.Parse(arguments.Utf8Json); }
                catch (System.Text.Json.JsonException error) { throw ArcGisBridge.Conversion(error.Message); }
                using (document) return await _bridge.InvokeAsync(tool, document.RootElement, linked.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);
            // Delivery is held to Serialize's default 4 MiB bound; the image is passed alongside
            // the JSON, not inside it.
            try { var json = Serialize(result); return new(json, result.ImageBytes is null ? null : new(result.ImageBytes, result.ImageMediaType)); }
            catch (Exception deliveryError)
            {
                // When the full result cannot be serialized, native metadata is kept without its
                // values, messages and return value, and the image is dropped.
                var error = ArcGisBridge.Failure(tool, "delivery", "resultDeliveryFailed", deliveryError.Message, result.Native is null ? null : result.Native with { Values = null, Messages = null, ReturnValue = null });
                return new(Serialize(error with { Result = new { outcome = result.Outcome, truncated = false } }), null);
            }
        }
        finally
        {
            // Releases the slot and pending entry before signalling completion, so a drain waiting
            // on this task sees the counts already settled.
            lock (_gate) { _inlineCalls--; _pending.Remove(completion.Task); }
            completion.TrySetResult(true);
        }
    }
    private ArcGisBridgeCatalog? TryCatalog(out ArcGisBridgeError? error)
    {
        try { error = null; return _bridge.Catalog(); }
        catch (Exception exception) { error = new ArcGisBridgeError("discovery", "metadataUnavailable", exception.Message); return null; }
    }

    /// <summary>
    /// byteLimit must be between 1 and 4 MiB or the buffer throws ArgumentOutOfRangeException;
    /// output that outgrows it throws InvalidOperationException.
    /// </summary>
    internal static ApplicationJsonResult Serialize(object value, int byteLimit = 4 * 1024 * 1024)
    {
        var buffer = new BoundedJsonBuffer(byteLimit);
        using var writer = new System.Text.Json.Utf8JsonWriter(buffer);
        System.Text.Json.JsonSerializer.Serialize(writer, value, JsonOptions);
        writer.Flush();
        return new(buffer.ToArray());
    }
    private static ApplicationJsonResult DeliverMetadata(string tool, object value)
    {
        // A result too large for 4 MiB is replaced by a small delivery-failure envelope.
        try { return Serialize(value); }
        catch (Exception error) { return Serialize(ArcGisBridge.Failure(tool, "delivery", "resultDeliveryFailed", error.Message)); }
    }

    public Task ShutdownAsync(CancellationToken token)
    {
        TaskCompletionSource<bool> completion;
        Task[]? pending = null;
        Operation[] signals = [];
        lock (_gate)
        {
            // Shutdown after Dispose is refused, but repeated shutdown calls before it share one
            // completion.
            if (_disposed) throw new ObjectDisposedException(nameof(ArcGisBridgeApplicationPort));
            _stopping = true;
            // Only the first call snapshots work and starts the drain; later calls just wait on
            // the same task.
            if (_shutdown is null)
            {
                _shutdown = new(TaskCreationOptions.RunContinuationsAsynchronously);
                pending = [.. _pending];
                signals = [.. _operations.Values.Where(operation => !operation.CancellationDisposed)];
                foreach (var operation in signals)
                {
                    // Each snapshotted operation takes a cancellation user, so its token source is
                    // not disposed while _stop cancellation runs through linked sources.
                    operation.CancellationUsers++;
                    // Running operations are reported as cancel-requested; completed ones are left
                    // as they are.
                    if (!operation.Completed.HasValue) operation.CancelRequested = true;
                }
            }
            completion = _shutdown;
        }
        if (pending is not null) _ = Task.Run(() => DrainAsync(pending, signals, completion));
        // The caller's token only limits this wait; the drain keeps running if the wait is
        // cancelled.
        return completion.Task.WaitAsync(token);
    }

    private async Task DrainAsync(Task[] pending, Operation[] signals, TaskCompletionSource<bool> completion)
    {
        try
        {
            // Cancelling _stop cancels every linked operation and inline token; callback
            // exceptions come back as AggregateException and are ignored so the drain continues.
            try { _stop.Cancel(); }
            catch (AggregateException) { }
            finally { lock (_gate) { foreach (var operation in signals) { operation.CancellationUsers--; DisposeCancellationIfSettled(operation); } } }
            await Task.WhenAll(pending).ConfigureAwait(false);
            // The bridge is cleared only after every snapshotted call and signal has settled.
            await _bridge.ClearAsync().ConfigureAwait(false);
            completion.TrySetResult(true);
        }
        catch (Exception error) { completion.TrySetException(error); }
    }

    public string Diagnostics()
    {
        lock (_gate) return $"native GIS calls/signals pending: {_pending.Count}; retained operations: {_operations.Count}; shutdown: {_shutdown?.Task.Status.ToString() ?? "not started"}";
    }

    public void Dispose()
    {
        lock (_gate)
        {
            // Dispose refuses while native calls, operations or cancellation signals are still
            // settling, or while a started shutdown has not completed successfully.
            if (_pending.Count != 0) throw new InvalidOperationException("Native GIS calls are still settling.");
            if (_shutdown is not null && !_shutdown.Task.IsCompletedSuccessfully)
                throw new InvalidOperationException("Native GIS shutdown still owns reference cleanup.");
            // With _disposed set, Missing reports every id as unavailable instead of expired.
            _stopping = true; _disposed = true; _operations.Clear(); _expired.Clear();
        }
        _retentionTimer.Dispose(); _stop.Dispose();
    }

    public ValueTask<ApplicationJsonResult> StartAsync(string tool, ApplicationJsonPayload arguments, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        System.Text.Json.JsonElement payload;
        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(arguments.Utf8Json);
            // Clone detaches the payload from the document being disposed, because the background
            // operation reads it later.
            payload = document.RootElement.Clone();
        }
        catch (System.Text.Json.JsonException error)
        {
            return ValueTask.FromResult(Serialize(ArcGisBridge.Failure(tool, "conversion", "invalidArguments", error.Message)));
        }
        lock (_gate)
        {
            if (_stopping) return ValueTask.FromResult(Serialize(ArcGisBridge.Failure(tool, "invocation", "generationEnded", "The GIS bridge is stopping.")));
            token.ThrowIfCancellationRequested();
            if (!TryOwnSlot()) return ValueTask.FromResult(Serialize(ArcGisBridge.Failure(tool, "invocation", "operationCapacity", "All operation slots are owned by native calls or pending cancellation signals.")));
            // The token source is linked to _stop, so shutdown cancels the operation as well as an
            // explicit CancelAsync.
            var operation = new Operation(Guid.NewGuid().ToString("N"), tool, _stop.Token, _clock());
            // The operation counts as pending from acceptance until ExecuteOperationAsync's
            // finally removes it.
            _operations.Add(operation.Id, operation); _pending.Add(operation.Completion.Task);
            // Runs on the thread pool so a synchronous native start does not block this call or
            // hold the lock.
            _ = Task.Run(() => ExecuteOperationAsync(operation, payload));
            return ValueTask.FromResult(Serialize(new { operationId = operation.Id, state = "accepted", operation.Accepted, lifetimeSeconds = _limits.Lifetime.TotalSeconds }));
        }
    }

    /// <summary>
    /// Must run under _gate. When full, it expires at most one operation: the earliest completed
    /// one with no cancellation users. Example: capacity 32 with 30 operations and 2 inline calls
    /// frees one slot if any such operation exists, and otherwise the caller gets
    /// operationCapacity.
    /// </summary>
    private bool TryOwnSlot()
    {
        Prune();
        if (_operations.Count + _inlineCalls >= _limits.Capacity)
        {
            var retained = _operations.Values.Where(item => item.Completed.HasValue && item.CancellationUsers == 0).OrderBy(item => item.Completed).FirstOrDefault();
            if (retained is not null) Expire(retained);
        }
        return _operations.Count + _inlineCalls < _limits.Capacity;
    }

    private async Task ExecuteOperationAsync(Operation operation, System.Text.Json.JsonElement payload)
    {
        try
        {
            // A host that reports progress gets an observer callback; a plain host is invoked
            // without one.
            var result = await ArcGisBridge.InvokeAsync(operation.Tool, () => _bridge is IArcGisBridgeProgressHost progressHost
                ? progressHost.InvokeAsync(operation.Tool, payload, operation.Cancellation.Token, update => Observe(operation, update))
                : _bridge.InvokeAsync(operation.Tool, payload, operation.Cancellation.Token)).ConfigureAwait(false);
            lock (_gate)
            {
                // Native results have their outcome recomputed from the native data.
                operation.Outcome = result.Native is null ? result.Outcome : ArcGisBridge.Native(result.Tool, result.Native).Outcome;
                operation.BridgeError = StatusError(result.BridgeError);
                // Terminal messages join the paged message queue behind any progress events, so
                // clients read them through GetMessagesAsync.
                if (result.Native?.Messages is not null)
                    foreach (var message in result.Native.Messages) AddMessage(operation, "terminal", message);
                // Messages are stripped from the retained result and MessagesPaged is set, so the
                // result does not repeat the queue.
                result = result.Native is null ? result : result with { Native = result.Native with { Messages = null }, MessagesPaged = true };
                operation.Result = DeliverOperationResult(result, out operation.DeliveryError);
            }
        }
        catch (Exception error)
        {
            lock (_gate)
            {
                // Only the exception type name is kept, which keeps the status small.
                operation.BridgeError = new("delivery", "resultDeliveryFailed", error.GetType().Name);
                operation.Result = new(Serialize(ArcGisBridge.Failure(operation.Tool, "delivery", "resultDeliveryFailed", error.GetType().Name)), null);
            }
        }
        finally
        {
            lock (_gate)
            {
                // Setting Completed also makes Observe ignore late progress updates and starts the
                // retention lifetime used by Prune.
                operation.Completed = _clock();
                // The token source is disposed now unless a cancellation signal or shutdown still
                // holds it.
                DisposeCancellationIfSettled(operation);
                _pending.Remove(operation.Completion.Task);
                operation.Completion.TrySetResult(true);
            }
        }
    }

    private ApplicationReadResult DeliverOperationResult(ArcGisBridgeResult result, out ArcGisBridgeError? deliveryError)
    {
        try
        {
            deliveryError = null;
            var imageBytes = result.ImageBytes?.Length ?? 0;
            // The image counts against the same budget as the JSON. With a 4 MiB bound and a 3 MiB
            // image, the JSON gets 1 MiB; an image at or over the bound leaves nothing and fails
            // here.
            if (imageBytes >= _limits.ResultBytes) throw new InvalidOperationException("The retained result exceeds its delivery byte bound.");
            var json = Serialize(result, _limits.ResultBytes - imageBytes);
            return new(json, result.ImageBytes is null ? null : new(result.ImageBytes, result.ImageMediaType));
        }
        catch (Exception)
        {
            deliveryError = new("delivery", "resultDeliveryFailed", "The native result could not be retained within the delivery bound.");
            // The fallback keeps native metadata without values, messages and return value, plus
            // the outcome and the paging flag.
            var native = result.Native is null ? null : result.Native with { Values = null, Messages = null, ReturnValue = null };
            var outcome = result.Native is null ? result.Outcome : ArcGisBridge.Native(result.Tool, result.Native).Outcome;
            var envelope = ArcGisBridge.Failure(result.Tool, "delivery", "resultDeliveryFailed", "The native result could not be retained within the delivery bound.", native)
                with { MessagesPaged = result.MessagesPaged, Result = new { outcome, truncated = false } };
            ApplicationJsonResult json;
            // Keep this identity-free for arbitrarily long foreign tool names; only oversized raw values remain invalid.
            try { json = Serialize(envelope, _limits.ResultBytes); }
            catch (InvalidOperationException) { json = Serialize(envelope with { Tool = "", Result = new { outcome, truncated = false, preserved = true } }, _limits.ResultBytes); }
            // No image is retained when the result falls back to the failure envelope.
            return new(json, null);
        }
    }

    /// <summary>
    /// Messages over 4096 UTF-8 bytes are replaced with fixed text, so status responses stay small.
    /// </summary>
    private static ArcGisBridgeError? StatusError(ArcGisBridgeError? error) => error is null ? null : error with
    {
        Message = Encoding.UTF8.GetByteCount(error.Message) <= 4096
            ? error.Message
            : "Bridge error text exceeds the status delivery bound. Retrieve the result if available."
    };

    private void Observe(Operation operation, ArcGisNativeUpdate update)
    {
        lock (_gate)
        {
            // Updates arriving after completion are dropped, so a finished status does not change.
            if (operation.Completed.HasValue) return;
            if (update.Progress.HasValue) operation.Progress = update.Progress;
            if (update.ProgressMessage is not null)
            {
                // Oversized progress text keeps the previous message and records an observation
                // error instead.
                if (Encoding.UTF8.GetByteCount(update.ProgressMessage) <= 4096) operation.ProgressMessage = update.ProgressMessage;
                else operation.ObservationError = new("delivery", "progressUnavailable", "Native progress text exceeds the delivery bound.");
            }
            if (update.Message is not null) AddMessage(operation, "event", update.Message);
        }
    }
    private sealed record MessageRow(long Offset, string Source, ArcGisNativeMessage Message);
    private void AddMessage(Operation operation, string source, ArcGisNativeMessage message)
    {
        // The offset is used up even if the row is dropped below, so offsets can have gaps that
        // Dropped accounts for.
        var row = new MessageRow(operation.NextOffset++, source, message);
        // Measures the row's JSON without text, so a huge text is rejected by its byte count
        // before it is fully serialized.
        var overhead = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(row with { Message = message with { Text = "" } }, JsonOptions).Length;
        if (Encoding.UTF8.GetByteCount(message.Text) > _limits.MessageBytes - overhead) { operation.Dropped++; return; }
        // The full size is checked again because JSON escaping can make the serialized text longer
        // than its raw UTF-8 bytes.
        var bytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(row, JsonOptions).Length;
        if (bytes > _limits.MessageBytes) { operation.Dropped++; return; }
        // Evicts the oldest rows until both the row count and the byte total fit. Example: with a
        // 1024-byte bound, 900 bytes held and a 200-byte row, the oldest rows go until at most 824
        // bytes remain. Each eviction counts as dropped.
        while (operation.Messages.Count >= _limits.MessageCapacity || operation.MessageBytes + bytes > _limits.MessageBytes)
        {
            var removed = operation.Messages.Dequeue();
            operation.MessageBytes -= removed.Bytes; operation.Dropped++;
        }
        operation.Messages.Enqueue((row, bytes)); operation.MessageBytes += bytes;
    }

    public ValueTask<ApplicationJsonResult> GetStatusAsync(string operationId, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        lock (_gate)
        {
            Prune();
            if (!_operations.TryGetValue(operationId, out var operation)) return ValueTask.FromResult(Missing(operationId));
            return ValueTask.FromResult(Serialize(new
            {
                operationId,
                state = operation.Completed.HasValue ? "completed" : "running",
                operation.Tool,
                operation.Accepted,
                operation.Completed,
                operation.CancelRequested,
                outcome = operation.Outcome == "bridgeFailed" ? null : operation.Outcome,
                error = operation.BridgeError,
                deliveryError = operation.DeliveryError,
                cancellationError = operation.CancellationError,
                progress = new { available = operation.Progress is not null || operation.ProgressMessage is not null, operation.Progress, operation.ProgressMessage, error = operation.ObservationError },
                firstOffset = operation.Messages.Count == 0 ? operation.NextOffset : operation.Messages.Peek().Row.Offset,
                nextOffset = operation.NextOffset,
                dropped = operation.Dropped,
                expiresAt = operation.Completed + _limits.Lifetime
            }));
        }
    }

    public ValueTask<ApplicationJsonResult> GetMessagesAsync(string operationId, long offset, int limit, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // Limit must be 1–100 and offset non-negative; both violations are reported under the
        // offset parameter name.
        if (offset < 0 || limit is < 1 or > 100) throw new ArgumentOutOfRangeException(nameof(offset));
        lock (_gate)
        {
            Prune();
            if (!_operations.TryGetValue(operationId, out var operation)) return ValueTask.FromResult(Missing(operationId));
            var rows = operation.Messages.Where(item => item.Row.Offset >= offset).Take(limit).Select(item => item.Row).ToArray();
            // The next offset is one past the last returned row. Example: retained offsets 5–9,
            // request offset 2 and limit 3 returns 5, 6 and 7 with next 8; request offset 12
            // returns nothing with next 12.
            long next = rows.Length == 0 ? Math.Max(offset, operation.NextOffset) : rows[^1].Offset + 1;
            return ValueTask.FromResult(Serialize(new
            {
                operationId,
                state = operation.Completed.HasValue ? "completed" : "running",
                offset,
                limit,
                returned = rows,
                nextOffset = next,
                truncated = operation.Messages.Any(item => item.Row.Offset >= next),
                firstOffset = operation.Messages.Count == 0 ? operation.NextOffset : operation.Messages.Peek().Row.Offset,
                dropped = operation.Dropped,
                complete = operation.Completed.HasValue
            }));
        }
    }

    public ValueTask<ApplicationReadResult> GetResultAsync(string operationId, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        lock (_gate)
        {
            Prune();
            if (!_operations.TryGetValue(operationId, out var operation))
                return ValueTask.FromResult(new ApplicationReadResult(Missing(operationId), null));
            // A completed operation returns its retained result, images included; otherwise a
            // running placeholder is returned.
            return ValueTask.FromResult(operation.Completed.HasValue && operation.Result is not null
                ? operation.Result
                : new ApplicationReadResult(Serialize(new { operationId, state = "running", available = false }), null));
        }
    }

    public ValueTask<ApplicationJsonResult> CancelAsync(string operationId, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var signalSettled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        Operation? operation;
        lock (_gate)
        {
            Prune();
            if (!_operations.TryGetValue(operationId, out operation)) return ValueTask.FromResult(Missing(operationId));
            // Repeat requests, completed operations and a stopping port are answered as ignored
            // without a new signal.
            bool ignored = operation.Completed.HasValue || operation.CancelRequested || _stopping;
            if (ignored) return ValueTask.FromResult(Serialize(new { operationId, state = operation.Completed.HasValue ? "completed" : "running", operation.CancelRequested, ignored = true }));
            operation.CancelRequested = true;
            // The cancellation user and pending entry keep the token source alive and make
            // shutdown and Dispose wait until the signal has run.
            operation.CancellationUsers++;
            _pending.Add(signalSettled.Task);
        }
        // Cancel runs on the thread pool because token callbacks can run synchronously inside
        // Cancel.
        _ = Task.Run(() => SignalCancellation(operation, signalSettled));
        // The reply is advisory; the native call may still finish with any outcome.
        return ValueTask.FromResult(Serialize(new { operationId, acceptedPending = true, advisory = true }));
    }

    private void SignalCancellation(Operation operation, TaskCompletionSource<bool> signalSettled)
    {
        try
        {
            operation.Cancellation.Cancel();
        }
        catch (Exception error)
        {
            // A failing cancellation callback is kept as a status error of its type name, and the
            // operation keeps running.
            lock (_gate) operation.CancellationError = new ArcGisBridgeError("cancellation", "cancellationSignalFailed", error.GetType().Name);
        }
        finally
        {
            lock (_gate)
            {
                operation.CancellationUsers--;
                DisposeCancellationIfSettled(operation);
                _pending.Remove(signalSettled.Task);
                signalSettled.TrySetResult(true);
            }
        }
    }

    /// <summary>
    /// Call under _gate. The source is disposed at most once, only after completion and after every
    /// signal holding it has released it.
    /// </summary>
    private static void DisposeCancellationIfSettled(Operation operation)
    {
        if (operation.Completed.HasValue && operation.CancellationUsers == 0 && !operation.CancellationDisposed)
        {
            operation.Cancellation.Dispose();
            operation.CancellationDisposed = true;
        }
    }

    /// <summary>
    /// An id removed by expiry reads as expired until its tombstone lapses; unknown ids read as
    /// unavailable.
    /// </summary>
    private ApplicationJsonResult Missing(string id) => Serialize(new { operationId = id, state = !_disposed && _expired.ContainsKey(id) ? "expired" : "unavailable" });
    /// <summary>
    /// Must run under _gate. Example with a 10-minute lifetime: an operation completed at t is
    /// removed by the first prune at or after t+10, and its tombstone lasts 10 minutes past that
    /// removal. Running operations and operations with cancellation users are never pruned.
    /// </summary>
    private void Prune()
    {
        var now = _clock();
        foreach (var item in _operations.Values.Where(item => item.CancellationUsers == 0 && item.Completed + _limits.Lifetime <= now).ToArray())
            Expire(item);
        foreach (var key in _expired.Where(pair => pair.Value <= now).Select(pair => pair.Key).ToArray()) _expired.Remove(key);
    }
    private void Expire(Operation operation)
    {
        _operations.Remove(operation.Id);
        // Tombstones are held to the operation capacity by dropping the one that lapses first.
        if (_expired.Count == _limits.Capacity) _expired.Remove(_expired.OrderBy(pair => pair.Value).First().Key);
        _expired[operation.Id] = _clock() + _limits.Lifetime;
    }

    /// <summary>
    /// State for one background operation. Every mutable field is read and written under the port's
    /// _gate, and the token source links to the port's stop token so shutdown cancels it too.
    /// </summary>
    private sealed class Operation(string id, string tool, CancellationToken stop, DateTimeOffset accepted)
    {
        public bool CancelRequested;
        /// <summary>
        /// Counts signals that still need the token source; it cannot be disposed until this is
        /// zero.
        /// </summary>
        public int CancellationUsers;
        public bool CancellationDisposed;
        public DateTimeOffset? Completed;
        public int? Progress;
        public string? ProgressMessage;
        public ArcGisBridgeError? ObservationError;
        public ApplicationReadResult? Result;
        public string? Outcome;
        public ArcGisBridgeError? BridgeError;
        public ArcGisBridgeError? DeliveryError;
        public ArcGisBridgeError? CancellationError;
        public TaskCompletionSource<bool> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Retained message rows with their serialized byte sizes, oldest first, so eviction can
        /// subtract exact bytes.
        /// </summary>
        public Queue<(MessageRow Row, int Bytes)> Messages { get; } = [];
        public int MessageBytes;
        /// <summary>
        /// NextOffset is the next offset to assign, and Dropped counts rows rejected or evicted.
        /// </summary>
        public long NextOffset, Dropped;
        public string Id { get; } = id;
        public string Tool { get; } = tool;
        public DateTimeOffset Accepted { get; } = accepted;
        public CancellationTokenSource Cancellation { get; } = CancellationTokenSource.CreateLinkedTokenSource(stop);
    }
}
