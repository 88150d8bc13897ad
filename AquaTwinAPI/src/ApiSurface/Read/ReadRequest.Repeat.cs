/*
 * Read call input: a capability ID, an optional host kind, and JSON arguments for the handler.
 */
using System.Text.Json;

namespace AquaTwinAPI.ApiSurface.Read;

public sealed class ReadRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string? HostKind { get; init; }

    public JsonElement Arguments { get; init; }
}
