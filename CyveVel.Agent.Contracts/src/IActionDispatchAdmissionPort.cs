using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

/// <summary>
/// Optional action-port refinement for a host that can expose its exact queued
/// handoff. Successful completion means ownership was accepted before any host
/// side effect, so disconnect recovery must query operation history rather than
/// resend. Failure means an attempted execution was not accepted and can be
/// refused under the unavailable-outcome policy.
/// </summary>
public interface IActionDispatchAdmissionPort : IActionApplicationPort
{
    /// <summary>
    /// Besides the usual run inputs, it takes a caller-supplied dispatchReleased task. The result
    /// has the same JSON shape as RunAsync.
    /// </summary>
    ValueTask<ApplicationJsonResult> RunAfterDispatchAsync(
        ActionRunCommand command,
        ApplicationCallContext context,
        Task dispatchReleased,
        CancellationToken cancellationToken);
}
