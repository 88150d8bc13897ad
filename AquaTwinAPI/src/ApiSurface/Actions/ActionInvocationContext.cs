/*
 * Carries the data for one action call: a correlation ID, a caller ID, an optional deadline, a
 * cancellation token, a task for dispatch release and an opaque host scope. The constructor
 * rejects blank IDs, trims them, and converts the deadline to UTC, so DeadlineUtc can be compared
 * directly with UTC clock values.
 */
namespace AquaTwinAPI.ApiSurface.Actions;

internal sealed class ActionInvocationContext
{
    internal const string TrustedInProcessCallerId = "trusted-in-process";

    internal ActionInvocationContext(
        string correlationId,
        string callerId,
        DateTimeOffset? deadlineUtc,
        CancellationToken cancellationToken,
        Task? dispatchReleased = null,
        object? hostExecutionScope = null)
    {
        // Null, empty or whitespace-only IDs throw ArgumentException. An ID of " abc " is stored
        // as "abc".
        if (string.IsNullOrWhiteSpace(correlationId))
        {
            throw new ArgumentException("Correlation ID is required.", nameof(correlationId));
        }

        CorrelationId = correlationId.Trim();

        if (string.IsNullOrWhiteSpace(callerId))
        {
            throw new ArgumentException("Caller ID is required.", nameof(callerId));
        }

        CallerId = callerId.Trim();
        DeadlineUtc = deadlineUtc?.ToUniversalTime();
        CancellationToken = cancellationToken;
        // A missing release task becomes an already-completed task, so awaiting DispatchReleased
        // returns at once when the caller gave none.
        DispatchReleased = dispatchReleased ?? Task.CompletedTask;
        HostExecutionScope = hostExecutionScope;
    }

    internal string CorrelationId { get; }

    internal string CallerId { get; }

    internal DateTimeOffset? DeadlineUtc { get; }

    internal CancellationToken CancellationToken { get; }

    internal Task DispatchReleased { get; }

    internal object? HostExecutionScope { get; }

    /// <summary>
    /// Builds a context for direct calls with the correlation ID "direct-" followed by 32 hex
    /// digits from a new GUID, the in-process caller ID and no deadline.
    /// </summary>
    internal static ActionInvocationContext CreateDirect(
        CancellationToken cancellationToken = default) =>
        new(
            "direct-" + Guid.NewGuid().ToString("N"),
            TrustedInProcessCallerId,
            deadlineUtc: null,
            cancellationToken);
}
