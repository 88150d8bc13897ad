/*
 * Defines the terminal outcomes and the status snapshot for an execution approval operation.
 * ExecutionApprovalCompletion pairs a lowercase status ("completed", "failed" or "cancelled") with
 * a message. ExecutionApprovalSnapshot carries an operation's id, scope, resource, expiry, status,
 * message, preview and result, all set only at construction.
 */
namespace AquaTwinAPI.ApiSurface.Authorization;

internal sealed record ExecutionApprovalCompletion(string Status, string Message)
{
    internal static ExecutionApprovalCompletion Completed(string? message = null) =>
        new("completed", message ?? "Execution reached a successful terminal result.");

    internal static ExecutionApprovalCompletion Failed(string? message = null) =>
        new("failed", message ?? "Execution reached a failed terminal result.");

    internal static ExecutionApprovalCompletion Cancelled(string? message = null) =>
        new("cancelled", message ?? "Execution reached a cancelled terminal result.");
}

internal sealed class ExecutionApprovalSnapshot
{
    public string OperationId { get; init; } = string.Empty;

    public string AuthorizationScope { get; init; } = string.Empty;

    public string ResourceKey { get; init; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; init; }

    public string Status { get; init; } = string.Empty;

    public string Message { get; init; } = string.Empty;

    public ExecutionPreviewEnvelope? ExecutionPreview { get; init; }

    public object? Result { get; init; }

    /// <summary>
    /// A null id becomes empty and any other id is trimmed. Every field other than id, status and
    /// message keeps its default, so ExpiresAt is default(DateTimeOffset).
    /// </summary>
    public static ExecutionApprovalSnapshot Missing(string operationId)
    {
        return new ExecutionApprovalSnapshot
        {
            OperationId = operationId?.Trim() ?? string.Empty,
            Status = "failed",
            Message = "Execution approval operation was not found."
        };
    }
}
