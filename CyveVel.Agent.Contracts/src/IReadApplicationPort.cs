using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

public interface IReadApplicationPort
{
    /// <summary>
    /// JSON only. Readers that can also return an image implement IReadApplicationContentPort.
    /// </summary>
    ValueTask<ApplicationJsonResult> ReadAsync(
        ReadCapabilityCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);
}

/// <summary>
/// Capability adapters exposed to chat may return one bounded opaque image in
/// addition to the schema-stable JSON summary. Existing readers remain
/// JSON-only until they explicitly implement this interface.
/// </summary>
public interface IReadApplicationContentPort : IReadApplicationPort
{
    /// <summary>
    /// Takes the same command as ReadAsync, but the result may carry one PNG attachment.
    /// </summary>
    ValueTask<ApplicationReadResult> ReadContentAsync(
        ReadCapabilityCommand command,
        ApplicationCallContext context,
        CancellationToken cancellationToken);
}
