namespace CyneTra.Mcp.Sdk;

/// <summary>
/// Result of stopping one session: whether it let go of its SDK server and transport, and every
/// failure met on the way.
/// </summary>
internal sealed class McpSdkSessionCleanupOutcome
{
    private McpSdkSessionCleanupOutcome(bool isReleased, IReadOnlyList<Exception> failures)
    {
        IsReleased = isReleased;
        Failures = failures;
    }

    internal bool IsReleased { get; }

    internal IReadOnlyList<Exception> Failures { get; }

    internal bool HasFailure => Failures.Count > 0;

    internal static McpSdkSessionCleanupOutcome Released(IReadOnlyList<Exception> failures) =>
        new(true, failures ?? []);

    internal static McpSdkSessionCleanupOutcome NotReleased(Exception failure) =>
        new(false, [failure ?? throw new ArgumentNullException(nameof(failure))]);
}
