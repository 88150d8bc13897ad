using CyneTra.Mcp.Sdk.Abstractions;

namespace CyneTra.Mcp.Diagnostics;

/// <summary>
/// Bridges SDK-island diagnostics to the host-owned diagnostics pipeline.
/// Sinks receive only a fingerprint of the session identifier.
/// </summary>
internal sealed class McpSdkDiagnosticsAdapter : IMcpSdkDiagnostics
{
    private readonly IAquaTwinMcpDiagnostics _inner;

    internal McpSdkDiagnosticsAdapter(IAquaTwinMcpDiagnostics inner)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    public ValueTask WriteAsync(
        string severity,
        string eventId,
        string message,
        string? sessionId,
        string correlationId,
        CancellationToken cancellationToken)
    {
        // The raw session identifier is swapped for its keyed fingerprint before reaching the
        // sink, and a null or empty one becomes an empty string. Other fields pass through
        // unchanged.
        return _inner.WriteAsync(
            new AquaTwinMcpDiagnosticEvent(
                severity,
                eventId,
                message,
                AquaTwinMcpDiagnosticIdentity.FingerprintSession(sessionId),
                correlationId),
            cancellationToken);
    }
}
