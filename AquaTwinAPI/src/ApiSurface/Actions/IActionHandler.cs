using System.Text.Json;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.ApiSurface.Actions;

internal interface IActionExecutionAuthorizationReceipt
{
    bool TryConsume(
        string capabilityId,
        JsonElement arguments,
        out IExecutionAuthorizationTarget? preparedTarget,
        out ExecutionStartAuthorization? executionStart);
}

/// <summary>
/// One accepted workflow launch.
/// </summary>
internal interface IAcceptedWorkflowLaunch : IDisposable
{
    Task StartAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Marks this accepted launch as failed before it starts.
    /// </summary>
    void FailBeforeStart(Exception error);
}

public interface IActionHandler
{
    bool CanHandle(string capabilityId);

    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Confirm(ActionConfirmation request);

    ActionResult Run(ActionRunRequest request);
}

/// <summary>
/// Optional handler contract for handlers that create, inspect, and cancel host-owned jobs.
/// </summary>
public interface IActionJobHandler : IActionHandler
{
    ActionResult GetStatus(ActionStatusRequest request);

    ActionResult Cancel(ActionCancelRequest request);
}

/// <summary>
/// Optional hook that releases a job's in-process resources when the registry releases the job.
/// </summary>
public interface IActionJobReleaseHandler
{
    /// <summary>
    /// Called when the registry removes a job, under the job's gate, before its cancellation source
    /// is disposed.
    /// </summary>
    void ReleaseJob(ActionJobContext context);
}
