/*
 * Defines the data handed to a launched action job and the fixed set of job status strings.
 * ActionJobContext holds the action ID plus the launch's correlation ID, deadline, launch time and
 * cancellation token, with a separate token for the job itself. ActionJobStatus names nine
 * statuses, five of them terminal, and checks status strings by exact, case-sensitive comparison.
 */
namespace AquaTwinAPI.ApiSurface.Actions;

public sealed class ActionJobContext
{
    internal ActionJobContext(
        string actionId,
        string launchCorrelationId,
        DateTimeOffset? launchDeadlineUtc,
        DateTimeOffset launchedAtUtc,
        CancellationToken launchCancellationToken,
        CancellationToken cancellationToken)
    {
        ActionId = actionId;
        LaunchCorrelationId = launchCorrelationId;
        LaunchDeadlineUtc = launchDeadlineUtc;
        LaunchedAtUtc = launchedAtUtc;
        LaunchCancellationToken = launchCancellationToken;
        CancellationToken = cancellationToken;
    }

    public string ActionId { get; }

    public string LaunchCorrelationId { get; }

    public DateTimeOffset? LaunchDeadlineUtc { get; }

    public DateTimeOffset LaunchedAtUtc { get; }

    /// <summary>
    /// The launch token and the job token are stored separately, and nothing in this type links one
    /// to the other.
    /// </summary>
    public CancellationToken LaunchCancellationToken { get; }

    public CancellationToken CancellationToken { get; }
}

public static class ActionJobStatus
{
    public const string Queued = "queued";

    public const string Running = "running";

    public const string WaitingForUser = "waitingForUser";

    public const string WaitingForUserApproval = "waitingForUserApproval";

    public const string Completed = "completed";

    public const string Failed = "failed";

    public const string Cancelled = "cancelled";

    public const string Denied = "denied";

    public const string Expired = "expired";

    /// <summary>
    /// Returns true only for completed, failed, cancelled, denied and expired. Null or any other
    /// text returns false, including "Completed" with a capital letter.
    /// </summary>
    public static bool IsTerminal(string? status) =>
        string.Equals(status, Completed, StringComparison.Ordinal) ||
        string.Equals(status, Failed, StringComparison.Ordinal) ||
        string.Equals(status, Cancelled, StringComparison.Ordinal) ||
        string.Equals(status, Denied, StringComparison.Ordinal) ||
        string.Equals(status, Expired, StringComparison.Ordinal);

    /// <summary>
    /// Accepts the four non-terminal statuses in every case, and the terminal ones only when
    /// allowTerminal is true. For example, "failed" with allowTerminal false throws
    /// ArgumentException, and so does null.
    /// </summary>
    internal static void Validate(string? status, bool allowTerminal)
    {
        var known =
            string.Equals(status, Queued, StringComparison.Ordinal) ||
            string.Equals(status, Running, StringComparison.Ordinal) ||
            string.Equals(status, WaitingForUser, StringComparison.Ordinal) ||
            string.Equals(status, WaitingForUserApproval, StringComparison.Ordinal) ||
            (allowTerminal && IsTerminal(status));

        if (!known)
        {
            throw new ArgumentException($"Unknown action job status '{status}'.", nameof(status));
        }
    }
}
