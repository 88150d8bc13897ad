/*
 * Decouples diagnostic writers from sinks: WriteAsync only enqueues a work item on one
 * process-wide bounded channel and returns at once, and a single background pump hands items to
 * their sinks one at a time in queue order. All instances share that queue and pump, so a slow
 * sink delays every instance's events. Each instance counts its own drops and sink failures with
 * interlocked updates.
 */
using System.Threading.Channels;

namespace CyneTra.Mcp.Diagnostics;

/// <summary>
/// Isolates built-in and host-owned sinks via a process-scoped LOSSY drop-newest queue: bursts beyond the
/// Capacity are silently dropped rather than back-pressuring the caller.
/// </summary>
internal sealed class SafeAquaTwinMcpDiagnostics : IAquaTwinMcpDiagnostics
{
    private readonly IAquaTwinMcpDiagnostics _inner;
    private long _droppedEvents;
    private long _sinkFailures;

    internal SafeAquaTwinMcpDiagnostics(IAquaTwinMcpDiagnostics inner)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    internal long DroppedEvents => Interlocked.Read(ref _droppedEvents);
    internal long SinkFailures => Interlocked.Read(ref _sinkFailures);

    public ValueTask WriteAsync(AquaTwinMcpDiagnosticEvent diagnosticEvent, CancellationToken cancellationToken)
    {
        // A null event or a full queue counts as a drop; the caller's token is not used and the
        // call never waits.
        if (diagnosticEvent is null ||
            !ProcessDiagnosticsDispatcher.TryWrite(new DiagnosticWorkItem(
                _inner,
                diagnosticEvent,
                () => Interlocked.Increment(ref _sinkFailures))))
        {
            Interlocked.Increment(ref _droppedEvents);
        }

        return ValueTask.CompletedTask;
    }

    private sealed record DiagnosticWorkItem(
        IAquaTwinMcpDiagnostics Sink,
        AquaTwinMcpDiagnosticEvent Event,
        Action RecordFailure);

    private static class ProcessDiagnosticsDispatcher
    {
        private const int Capacity = 256;
        /// <summary>
        /// Under FullMode Wait, TryWrite does not block but returns false once 256 items are
        /// queued, so the newest event is lost.
        /// </summary>
        private static readonly Channel<DiagnosticWorkItem> Events = Channel.CreateBounded<DiagnosticWorkItem>(
            new BoundedChannelOptions(Capacity)
            {
                SingleReader = true,
                SingleWriter = false,
                FullMode = BoundedChannelFullMode.Wait,
                AllowSynchronousContinuations = false,
            });
        /// <summary>
        /// Declared after Events so the channel exists when static initialization starts the pump.
        /// </summary>
        private static readonly Task Pump = PumpAsync();

        internal static bool TryWrite(DiagnosticWorkItem workItem)
        {
            _ = Pump;
            return Events.Writer.TryWrite(workItem);
        }

        private static async Task PumpAsync()
        {
            await foreach (var workItem in Events.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                try
                {
                    await workItem.Sink.WriteAsync(workItem.Event, CancellationToken.None).ConfigureAwait(false);
                }
                catch
                {
                    // Sink exceptions are swallowed and counted against the queuing instance, so
                    // the pump keeps running.
                    workItem.RecordFailure();
                }
            }
        }
    }
}
