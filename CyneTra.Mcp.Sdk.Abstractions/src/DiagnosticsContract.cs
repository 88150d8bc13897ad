/*
 * A diagnostics contract taking a severity, event id, message and optional session and correlation
 * ids, plus a shared no-op implementation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.Mcp.Sdk.Abstractions;

public interface IMcpSdkDiagnostics
{
    ValueTask WriteAsync(
        string severity,
        string eventId,
        string message,
        string? sessionId,
        string? correlationId,
        CancellationToken cancellationToken);
}

/// <summary>
/// Its WriteAsync discards every event and completes synchronously; the private constructor keeps
/// Instance the only instance.
/// </summary>
public sealed class McpSdkNullDiagnostics : IMcpSdkDiagnostics
{
    public static McpSdkNullDiagnostics Instance { get; } = new();

    private McpSdkNullDiagnostics()
    {
    }

    public ValueTask WriteAsync(
        string severity,
        string eventId,
        string message,
        string? sessionId,
        string? correlationId,
        CancellationToken cancellationToken) => ValueTask.CompletedTask;
}
