/*
 * Carries a read call's capability ID, optional host kind and JSON arguments; the caller ID and
 * cancellation token are set in code and never travel through JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.Read;

public sealed class ReadRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string? HostKind { get; init; }

    public JsonElement Arguments { get; init; }

    [JsonIgnore]
    internal string? TrustedCallerId { get; init; }

    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }
}
