/*
 * Port for host actions with four operations: preview, run with a confirmation token, and status
 * and cancel by action id. Each method takes a validated command, the per-call context and a
 * cancellation token, and returns bounded UTF-8 JSON.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

public interface IActionApplicationPort
{
    ValueTask<ApplicationJsonResult> PreviewAsync(
        ActionPreviewCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> RunAsync(
        ActionRunCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> GetStatusAsync(
        ActionStatusCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> CancelAsync(
        ActionCancelCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);
}
