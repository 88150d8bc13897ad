/*
 * Declares authorization ports: a target that receives a preview envelope, confirmation token and
 * expiry, a source of execution-context snapshots that may return null, and an asynchronous host
 * approval request.
 */
namespace AquaTwinAPI.ApiSurface.Authorization;

public interface IExecutionAuthorizationTarget
{
    object GetAuthorizationTarget();

    void SetExecutionAuthorization(
        ExecutionPreviewEnvelope executionPreview,
        string confirmationToken,
        DateTimeOffset expiresAt);
}

public interface IExecutionContextAuthority
{
    ExecutionContextSnapshot? Capture();
}

public interface IHostApprovalPort
{
    Task<HostApprovalDecision> RequestApprovalAsync(HostApprovalRequest request);
}
