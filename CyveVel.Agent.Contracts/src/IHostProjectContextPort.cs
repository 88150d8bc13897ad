/*
 * Port that returns the host's current project as a HostProjectContextSnapshot object rather than
 * as JSON.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

public interface IHostProjectContextPort
{
    ValueTask<HostProjectContextSnapshot> GetCurrentProjectContextAsync(
        ApplicationCallContext context,
        CancellationToken cancellationToken);
}
