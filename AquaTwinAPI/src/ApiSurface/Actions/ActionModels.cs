/*
 * Defines the handler contract, the request and result shapes passed through the gateway, and an
 * in-memory store of single-use confirmation tokens. Issue binds a random token to a trimmed
 * capability ID, a hash of canonicalised arguments, a hash of the target fingerprint and an
 * expiry. Consume removes the token and succeeds only when all three match the incoming request.
 * Both methods share one dictionary under a lock and purge expired entries before acting. Results
 * carry an outcome string, an optional message and payload, and provenance naming the capability
 * and, on success, the handler.
 */
using System.Text;
using System.Text.Json;

namespace AquaTwinAPI.ApiSurface.Actions;

/// <summary>
/// Each routed handler implements this; the gateway calls CanHandle to pick one, then one of the
/// five operations with the capability ID already trimmed.
/// </summary>
public interface IActionHandler
{
    bool CanHandle(string capabilityId);

    ActionResult Preview(ActionPreviewRequest request);

    ActionResult Confirm(ActionConfirmation request);

    ActionResult Run(ActionRunRequest request);

    ActionResult GetStatus(ActionStatusRequest request);

    ActionResult Cancel(ActionCancelRequest request);
}

public sealed class InMemoryActionPreviewStore : IActionPreviewStore
{
    /// <summary>
    /// Guards _entries; every read, write and purge runs inside this lock.
    /// </summary>
    private readonly object _gate = new();
    private readonly Dictionary<string, PreviewEntry> _entries = new(StringComparer.Ordinal);
    /// <summary>
    /// Clock source for both expiry stamps and purges; the internal constructor accepts any clock
    /// in place of the system time.
    /// </summary>
    private readonly Func<DateTimeOffset> _utcNow;

    public InMemoryActionPreviewStore()
        : this(() => DateTimeOffset.UtcNow)
    {
    }

    internal InMemoryActionPreviewStore(Func<DateTimeOffset> utcNow)
    {
        _utcNow = utcNow ?? throw new ArgumentNullException(nameof(utcNow));
    }

    /// <summary>
    /// Throws for a blank capability ID or a non-positive ttl rather than returning an error
    /// result.
    /// </summary>
    public ActionPreviewToken Issue(string capabilityId, JsonElement arguments, string targetFingerprint, TimeSpan ttl)
    {
        if (string.IsNullOrWhiteSpace(capabilityId))
        {
            throw new ArgumentException("Capability ID is required.", nameof(capabilityId));
        }

        if (ttl <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(ttl));
        }

        var now = _utcNow();
        var token = CreateToken();
        // A ttl of five minutes issued at now gives now + 5 min, and the entry is purged by the
        // first Issue or Consume at or after that instant.
        var expiresAt = now.Add(ttl);

        var normalizedCapabilityId = capabilityId.Trim();
        var entry = new PreviewEntry(
            normalizedCapabilityId,
            HashArguments(arguments),
            HashText(targetFingerprint),
            expiresAt);

        lock (_gate)
        {
            // Purging on issue keeps tokens that are never consumed from piling up in the
            // dictionary.
            RemoveExpired(now);
            _entries[token] = entry;
        }

        return new ActionPreviewToken
        {
            ConfirmationToken = token,
            ExpiresAt = expiresAt
        };
    }

    public ActionPreviewTokenConsumption Consume(
        string capabilityId,
        string confirmationToken,
        JsonElement arguments,
        string targetFingerprint)
    {
        if (string.IsNullOrWhiteSpace(confirmationToken))
        {
            return ActionPreviewTokenConsumption.Invalid("Action confirmation token is required.");
        }

        var now = _utcNow();
        // Trimmed as in Issue, so surrounding spaces do not cause a mismatch; null becomes empty,
        // which never matches because Issue rejects blank IDs.
        var normalizedCapabilityId = capabilityId?.Trim() ?? string.Empty;
        // Both hashes are computed before taking the lock, so the locked section only does lookups
        // and removals.
        var argumentHash = HashArguments(arguments);
        var targetHash = HashText(targetFingerprint);

        lock (_gate)
        {
            RemoveExpired(now);

            if (!_entries.TryGetValue(confirmationToken, out var entry))
            {
                return ActionPreviewTokenConsumption.Invalid("Action confirmation token is invalid or expired.");
            }

            // Removed before the match checks, so any attempt that finds the token spends it,
            // including one with wrong arguments or target.
            _entries.Remove(confirmationToken);

            // Ordinal comparison is case-sensitive, so a capability ID that differs only in case
            // is a mismatch.
            if (!string.Equals(entry.CapabilityId, normalizedCapabilityId, StringComparison.Ordinal)
                || !string.Equals(entry.ArgumentHash, argumentHash, StringComparison.Ordinal))
            {
                return ActionPreviewTokenConsumption.Invalid("Action confirmation token does not match the requested action.");
            }

            if (!string.Equals(entry.TargetHash, targetHash, StringComparison.Ordinal))
            {
                return ActionPreviewTokenConsumption.Invalid("Action confirmation token does not match the previewed action target.");
            }
        }

        return ActionPreviewTokenConsumption.Valid();
    }

    private void RemoveExpired(DateTimeOffset now)
    {
        // Materialised with ToList because removing keys while enumerating the dictionary would
        // throw; an entry expires once ExpiresAt is at or before now.
        var expired = _entries
            .Where(pair => pair.Value.ExpiresAt <= now)
            .Select(pair => pair.Key)
            .ToList();

        foreach (var token in expired)
        {
            _entries.Remove(token);
        }
    }

    private static string CreateToken()
    {
        // 32 random bytes give 44 Base64 characters with one '=' pad; trimming it and swapping '+'
        // and '/' yields a 43-character URL-safe token.
        var bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
        return Convert.ToBase64String(bytes)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    private static string HashArguments(JsonElement arguments)
    {
        // Object properties are sorted ordinally, so {"b":1,"a":2} and {"a":2,"b":1} give the same
        // hash, while array order still changes it.
        var canonicalValue = BuildCanonicalValue(arguments);

        // Keep the serializer deterministic across nested JsonElement values by using
        // the same canonicalization path for preview and confirm.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(canonicalValue);

        var hash = System.Security.Cryptography.SHA256.HashData(bytes);
        return Convert.ToHexString(hash);
    }

    private static string HashText(string value)
    {
        // A null fingerprint hashes the same as an empty string.
        var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        var hash = System.Security.Cryptography.SHA256.HashData(bytes);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Numbers that fit decimal use G29, which drops trailing zeros so 1.0 and 1 both become "1";
    /// numbers outside decimal range fall back to round-trip double text.
    /// </summary>
    private static object? BuildCanonicalValue(JsonElement element)
    {
        // A default JsonElement, as left by an unset Arguments property, has kind Undefined and
        // canonicalises to null, the same as explicit JSON null.
        return element.ValueKind switch
        {
            JsonValueKind.Object => element.EnumerateObject()
                .OrderBy(property => property.Name, StringComparer.Ordinal)
                .ToDictionary(property => property.Name, property => BuildCanonicalValue(property.Value), StringComparer.Ordinal),
            JsonValueKind.Array => element.EnumerateArray().Select(BuildCanonicalValue).ToList(),
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number => element.TryGetDecimal(out var decimalValue)
                ? new CanonicalNumber(decimalValue.ToString("G29", System.Globalization.CultureInfo.InvariantCulture))
                : new CanonicalNumber(element.GetDouble().ToString("R", System.Globalization.CultureInfo.InvariantCulture)),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null => null,
            JsonValueKind.Undefined => null,
            _ => null
        };
    }

    /// <summary>
    /// Holds only hashes of the arguments and target, not the values themselves.
    /// </summary>
    private sealed record PreviewEntry(
        string CapabilityId,
        string ArgumentHash,
        string TargetHash,
        DateTimeOffset ExpiresAt);

    /// <summary>
    /// Serialises as an object with a Value property, so the number 1 never collides with the
    /// string "1" in the hashed JSON.
    /// </summary>
    private sealed record CanonicalNumber(string Value);
}

public sealed class ActionPreviewRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    /// <summary>
    /// When left unset this is a default JsonElement whose kind is Undefined.
    /// </summary>
    public JsonElement Arguments { get; init; }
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
}

public sealed class ActionStatusRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string ActionId { get; init; } = string.Empty;
}

public sealed class ActionCancelRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public string ActionId { get; init; } = string.Empty;
}

/// <summary>
/// Strings stored in ActionResult.Outcome; the gateway itself produces notSupported, invalidRequest
/// and notReady.
/// </summary>
public static class ActionOutcome
{
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
}

public sealed class ActionResult
{
    /// <summary>
    /// The only factory that records a handler name in provenance; the others leave Handler empty.
    /// </summary>
    public static ActionResult Success(string capabilityId, string handler, object? payload, string? message = null)
    {
        return new ActionResult
        {
            Outcome = ActionOutcome.Success,
            Message = message,
            Payload = payload,
            Provenance = new ActionProvenance
            {
                CapabilityId = capabilityId,
                Handler = handler
            }
        };
    }

    public static ActionResult NotSupported(string capabilityId)
    {
        return new ActionResult
        {
            Outcome = ActionOutcome.NotSupported,
            Message = $"Action capability '{capabilityId}' is not supported.",
            Provenance = ActionProvenance.ForCapability(capabilityId)
        };
    }

    public static ActionResult InvalidRequest(string capabilityId, string message)
    {
        return new ActionResult
        {
            Outcome = ActionOutcome.InvalidRequest,
            Message = message,
            Provenance = ActionProvenance.ForCapability(capabilityId)
        };
    }

    public static ActionResult NotReady(string capabilityId, string message, object? payload = null)
    {
        return new ActionResult
        {
            Outcome = ActionOutcome.NotReady,
            Message = message,
            Payload = payload,
            Provenance = ActionProvenance.ForCapability(capabilityId)
        };
    }

    /// <summary>
    /// Defaults to success, so a result built directly without setting Outcome reports success.
    /// </summary>
    public string Outcome { get; init; } = ActionOutcome.Success;

    public string? Message { get; init; }

    public object? Payload { get; init; }

    public ActionProvenance Provenance { get; init; } = new();
}

public sealed class ActionProvenance
{
    public string CapabilityId { get; init; } = string.Empty;

    public string Handler { get; init; } = string.Empty;

    public static ActionProvenance ForCapability(string capabilityId)
    {
        return new ActionProvenance
        {
            CapabilityId = capabilityId
        };
    }
}

public sealed class ActionPreviewToken
{
    public string ConfirmationToken { get; init; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; init; }
}

/// <summary>
/// Message stays empty for a valid consumption and holds the reason when invalid.
/// </summary>
public sealed class ActionPreviewTokenConsumption
{
    public bool IsValid { get; init; }

    public string Message { get; init; } = string.Empty;

    public static ActionPreviewTokenConsumption Valid()
    {
        return new ActionPreviewTokenConsumption
        {
            IsValid = true
        };
    }

    public static ActionPreviewTokenConsumption Invalid(string message)
    {
        return new ActionPreviewTokenConsumption
        {
            IsValid = false,
            Message = message
        };
    }
}
