using System.Threading;
using System.Threading.Tasks;

namespace CyveVel.Agent.Contracts;

/// <summary>
/// Unlike the other ports, these methods take no ApplicationCallContext. Tool names are plain
/// strings that this layer does not validate.
/// </summary>
public interface INativeGisBridgeApplicationPort
{
    ValueTask<ApplicationJsonResult> DiscoverAsync(
        ApplicationJsonPayload arguments,
        CancellationToken cancellationToken);

    /// <summary>
    /// Takes only a tool name, with no argument payload.
    /// </summary>
    ValueTask<ApplicationJsonResult> DescribeAsync(
        string tool,
        CancellationToken cancellationToken);

    /// <summary>
    /// Invokes a bounded SWMM/InfoWorks reader. Large READ bodies are owned by a
    /// hash-bound transient handle; they are not method results, journal values,
    /// FlatBuffer return entries, or project-file paths.
    /// </summary>
    ValueTask<ApplicationReadResult> InvokeAsync(
        string tool,
        ApplicationJsonPayload arguments,
        CancellationToken cancellationToken);
}

/// <summary>
/// Adapters that expose a bounded long-running SWMM/InfoWorks operation family.
/// Status, message, result, and cancel operations never launch syntheses.
/// </summary>
public interface INativeGisOperationApplicationPort : INativeGisBridgeApplicationPort
{
    /// <summary>
    /// Returns JSON only. The operation's output is fetched later through GetResultAsync, which may
    /// also carry an image.
    /// </summary>
    ValueTask<ApplicationJsonResult> StartAsync(
        string tool,
        ApplicationJsonPayload arguments,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> GetStatusAsync(
        string operationId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Offset is a long and limit an int; neither is range-checked at this layer.
    /// </summary>
    ValueTask<ApplicationJsonResult> GetMessagesAsync(
        string operationId,
        long offset,
        int limit,
        CancellationToken cancellationToken);

    ValueTask<ApplicationReadResult> GetResultAsync(
        string operationId,
        CancellationToken cancellationToken);

    ValueTask<ApplicationJsonResult> CancelAsync(
        string operationId,
        CancellationToken cancellationToken);
}
