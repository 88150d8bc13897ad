namespace CyneTra.Mcp.Diagnostics;

/// <summary>
/// Sink abstraction for MCP diagnostic events.
/// </summary>
public interface IAquaTwinMcpDiagnostics
{
    /// <summary>
    /// Events carry a session fingerprint, never the raw session identifier.
    /// </summary>
    ValueTask WriteAsync(AquaTwinMcpDiagnosticEvent diagnosticEvent, CancellationToken cancellationToken);
}
