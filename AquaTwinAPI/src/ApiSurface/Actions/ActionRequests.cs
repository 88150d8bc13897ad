/*
 * Defines the request shapes for previewing, confirming, running, querying and cancelling an
 * action. The serialized members carry the capability ID, the raw JSON arguments and either a
 * token or an action ID. Members marked JsonIgnore, such as cancellation tokens, the caller ID,
 * the authorization receipt and the job context, are skipped by JSON binding and can only be set
 * in code.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.ApiSurface.Actions;

public sealed class ActionPreviewRequest
{
    /// <summary>
    /// TrustedCallerId has no initializer, so it stays null unless it is set in an object
    /// initializer.
    /// </summary>
    [JsonIgnore]
    internal string TrustedCallerId { get; init; }

    [JsonIgnore]
    internal object? HostExecutionScope { get; init; }

    [JsonIgnore]
    internal bool IsExecutionRevalidation { get; init; }

    public string CapabilityId { get; init; } = string.Empty;

    public JsonElement Arguments { get; init; }

    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }
}

public sealed class ActionConfirmation
{
    public string CapabilityId { get; init; } = string.Empty;

    public string PreviewId { get; init; } = string.Empty;

    public string ConfirmationToken { get; init; } = string.Empty;

    public JsonElement Arguments { get; init; }
}

public sealed class ActionRunRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string ConfirmationToken { get; init; } = string.Empty;

    public JsonElement Arguments { get; init; }

    [JsonIgnore]
    public CancellationToken CancellationToken { get; init; }

    /// <summary>
    /// This receipt is what ActionExecutionAuthorizationGuard consumes. A run request deserialized
    /// from JSON never carries one, so such a request fails that guard until a receipt is attached
    /// in code.
    /// </summary>
    [JsonIgnore]
    internal IActionExecutionAuthorizationReceipt? AuthorizationReceipt { get; init; }

    [JsonIgnore]
    public ActionJobContext? JobContext { get; init; }
}

public sealed class ActionStatusRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string ActionId { get; init; } = string.Empty;

    [JsonIgnore]
    public ActionJobContext? JobContext { get; init; }
}

public sealed class ActionCancelRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string ActionId { get; init; } = string.Empty;

    [JsonIgnore]
    public ActionJobContext? JobContext { get; init; }
}
