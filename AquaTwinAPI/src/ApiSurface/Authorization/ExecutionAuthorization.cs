/*
 * Defines the data exchanged with a host approval authority: a request carrying the approval
 * operation id and preview, and a decision that is either approved or denied with a message.
 * DenyHostApprovalPort is a single shared IHostApprovalPort that denies every non-null request.
 * The capacity exception derives from InvalidOperationException, so handlers for that type also
 * catch it.
 */
using System.Threading;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Authorization;

internal sealed class ExecutionApprovalCapacityException(string message) : InvalidOperationException(message);

public sealed class HostApprovalRequest
{
    public string ApprovalOperationId { get; init; } = string.Empty;

    public ExecutionPreviewEnvelope ExecutionPreview { get; init; } = new();

    /// <summary>
    /// Keeps the cancellation token out of the serialized request.
    /// </summary>
    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }
}

public sealed class HostApprovalDecision
{
    public bool IsApproved { get; init; }

    public string Message { get; init; } = string.Empty;

    public static HostApprovalDecision Approved() => new()
    {
        IsApproved = true
    };

    /// <summary>
    /// Null or whitespace-only messages get the default text; any other message is trimmed.
    /// </summary>
    public static HostApprovalDecision Denied(string message) => new()
    {
        IsApproved = false,
        Message = string.IsNullOrWhiteSpace(message)
            ? "Host approval is required before execution."
            : message.Trim()
    };
}

internal sealed class DenyHostApprovalPort : IHostApprovalPort
{
    internal static DenyHostApprovalPort Instance { get; } = new();

    private DenyHostApprovalPort()
    {
    }

    public Task<HostApprovalDecision> RequestApprovalAsync(HostApprovalRequest request)
    {
        // The method is not async, so a null request throws synchronously rather than returning a
        // faulted task.
        ArgumentNullException.ThrowIfNull(request);
        return Task.FromResult(HostApprovalDecision.Denied(
            "The current host has not provided an approval authority for this action."));
    }
}
