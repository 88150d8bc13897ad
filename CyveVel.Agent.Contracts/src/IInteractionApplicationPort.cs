/*
 * Port for host interactions. OpenAsync opens one from a capability id and host kind, and the
 * other three methods address an interaction by id to read its state, set an element's value or
 * invoke an element. Each of the four methods returns a bounded JSON result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

public interface IInteractionApplicationPort
{
    ValueTask<ApplicationJsonResult> OpenAsync(
        OpenInteractionCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> GetStateAsync(
        InteractionStateCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> SetElementAsync(
        SetInteractionElementCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> InvokeElementAsync(
        InvokeInteractionElementCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);
}
