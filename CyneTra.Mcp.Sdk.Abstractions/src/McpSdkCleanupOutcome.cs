/*
 * Records how a runtime's cleanup ended, as a state plus a failure code and message. The
 * constructor requires Pending and Released to carry empty details, and ReleasedWithFailure and
 * NotReleased to carry non-blank ones. IsolationBoundaryFailure accepts either. IsReleased and
 * HasFailure group the states for callers.
 */
using System;

namespace CyneTra.Mcp.Sdk.Abstractions;

public enum McpSdkCleanupState
{
    Pending,
    Released,
    ReleasedWithFailure,
    NotReleased,
    IsolationBoundaryFailure
}

public sealed class McpSdkCleanupOutcome
{
    /// <summary>
    /// Shared instances for the two detail-free states, so callers need not build them.
    /// </summary>
    public static McpSdkCleanupOutcome Pending { get; } = new(
        McpSdkCleanupState.Pending,
        string.Empty,
        string.Empty);

    public static McpSdkCleanupOutcome Released { get; } = new(
        McpSdkCleanupState.Released,
        string.Empty,
        string.Empty);

    public McpSdkCleanupOutcome(
        McpSdkCleanupState state,
        string failureCode = "",
        string message = "")
    {
        ArgumentNullException.ThrowIfNull(failureCode);
        ArgumentNullException.ThrowIfNull(message);
        if ((state is McpSdkCleanupState.Pending or McpSdkCleanupState.Released)
            && (failureCode.Length != 0 || message.Length != 0)) {
            throw new ArgumentException(
                "A clean release cannot carry failure details.",
                nameof(state));
        }
        // Both the code and the message must be non-blank; for example, ReleasedWithFailure with
        // code "x" and message " " throws.
        if (state is McpSdkCleanupState.ReleasedWithFailure or McpSdkCleanupState.NotReleased
            && (string.IsNullOrWhiteSpace(failureCode) || string.IsNullOrWhiteSpace(message))) {
            throw new ArgumentException(
                "A failed cleanup outcome requires a stable code and message.",
                nameof(state));
        }

        State = state;
        FailureCode = failureCode;
        Message = message;
    }

    public McpSdkCleanupState State { get; }

    public string FailureCode { get; }

    public string Message { get; }

    /// <summary>
    /// ReleasedWithFailure counts as both released and failed, while IsolationBoundaryFailure
    /// counts as neither.
    /// </summary>
    public bool IsReleased => State is McpSdkCleanupState.Released
        or McpSdkCleanupState.ReleasedWithFailure;

    public bool HasFailure => State is McpSdkCleanupState.ReleasedWithFailure
        or McpSdkCleanupState.NotReleased;
}
