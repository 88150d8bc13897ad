namespace CyneTra.Mcp.Diagnostics;

/// <summary>
/// Shape-safe event consumed by host-owned diagnostics sinks. The raw session and request identifiers stay in the
/// existing response contract; diagnostic sinks receive only a process-scoped fingerprint.
/// </summary>
public sealed record AquaTwinMcpDiagnosticEvent(
    string Severity,
    string EventId,
    string Message,
    string SessionFingerprint,
    string CorrelationId);
