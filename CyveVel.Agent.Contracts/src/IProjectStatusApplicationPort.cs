using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

/// <summary>
/// The only port AquaTwinApplicationPorts requires, so every host must supply it.
/// </summary>
public interface IProjectStatusApplicationPort
{
    ValueTask<ApplicationJsonResult> GetCurrentProjectStatusAsync(
        ApplicationCallContext context,
        CancellationToken cancellationToken);
}
