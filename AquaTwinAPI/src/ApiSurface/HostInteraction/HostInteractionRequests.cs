/*
 * Request shapes passed to the host interaction gateway and adapters. Open is addressed by
 * capability and host kind; later element calls use an interaction ID taken from an earlier
 * result.
 */
using System.Text.Json;

namespace AquaTwinAPI.ApiSurface.HostInteraction;

public sealed class HostInteractionOpenRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string HostKind { get; init; } = string.Empty;

    /// <summary>
    /// Left unset, this is a default JsonElement whose ValueKind is Undefined.
    /// </summary>
    public JsonElement Arguments { get; init; }
}

public sealed class HostInteractionStateRequest
{
    public string InteractionId { get; init; } = string.Empty;
}

public sealed class HostInteractionSetElementRequest
{
    public string InteractionId { get; init; } = string.Empty;

    public string ElementId { get; init; } = string.Empty;

    public JsonElement Value { get; init; }
}

public sealed class HostInteractionInvokeElementRequest
{
    public string InteractionId { get; init; } = string.Empty;

    public string ElementId { get; init; } = string.Empty;

    public JsonElement Arguments { get; init; }
}
