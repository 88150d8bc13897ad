/*
 * Default sink that writes each event as one System.Diagnostics.Trace line with severity, event
 * id, correlation id, session fingerprint and message, using one shared instance behind a private
 * constructor.
 */
using System.Diagnostics;

namespace CyneTra.Mcp.Diagnostics;

/// <summary>
/// Minimal in-process default sink.
/// </summary>
public sealed class TraceAquaTwinMcpDiagnostics : IAquaTwinMcpDiagnostics
{
    private TraceAquaTwinMcpDiagnostics()
    {
    }

    public static TraceAquaTwinMcpDiagnostics Instance { get; } = new();

    public ValueTask WriteAsync(AquaTwinMcpDiagnosticEvent diagnosticEvent, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(diagnosticEvent);

        // A cancelled token throws before anything is written.
        cancellationToken.ThrowIfCancellationRequested();
        Trace.WriteLine(
            $"[{diagnosticEvent.Severity}] {diagnosticEvent.EventId} " +
            $"correlation={diagnosticEvent.CorrelationId} " +
            $"sessionFingerprint={diagnosticEvent.SessionFingerprint} " +
            diagnosticEvent.Message);
        return ValueTask.CompletedTask;
    }
}
