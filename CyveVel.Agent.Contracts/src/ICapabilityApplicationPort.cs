/*
 * Port that answers a validated CapabilityDiscoveryCommand, in the caller's context, with a
 * bounded JSON result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

public interface ICapabilityApplicationPort
{
    ValueTask<ApplicationJsonResult> DiscoverCapabilitiesAsync(
        CapabilityDiscoveryCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);
}
